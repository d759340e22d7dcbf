/*
 * Lists eleven column identifiers, Licence through Points_RGC, whose declaration order gives their
 * integer values 0 to 10.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsRGC
    {
        Licence,
        Nom,
        Prenom,
        Sexe,
        Naissance,
        Club,
        Comite,
        Grade,
        Categorie,
        Jujitsu,
        Points_RGC
    }
}
