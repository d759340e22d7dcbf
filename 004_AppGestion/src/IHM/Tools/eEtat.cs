namespace AppGestion.IHM.Tools
{
    /// <summary>
    /// Etat d'une phase (phase.etat) lu par l'écran d'une épreuve : 0 en attente de la phase précédente
    /// (ni tirage ni classement), 5 terminée (son classement peut être établi).
    /// </summary>
    public enum eEtat
    {
        Attente = 0,
        Termine = 5,
    }
}
