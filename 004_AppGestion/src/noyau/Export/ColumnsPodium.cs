/*
 * Lists five podium column identifiers, Classement through Club, whose declaration order gives
 * their integer values 0 to 4.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsPodium
    {
        Classement,
        Nom_Prenom,
        Dept_n,
        Ligue,
        Club
    }
}
