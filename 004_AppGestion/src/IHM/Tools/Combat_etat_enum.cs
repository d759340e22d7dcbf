namespace AppGestion.IHM.Tools
{
    /// <summary>
    /// Etat d'un combat (combat.etat) : FIN quand son résultat est enregistré (Combat.Save met 1).
    /// </summary>
    public enum Combat_etat_enum
    {
        FIN = 1,
    }
}
