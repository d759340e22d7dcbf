/*
 * Column identifiers for team judoka exports; with no explicit values they run from Date = 0 to
 * Pays = 25, so inserting or reordering members shifts every later value.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsEquipeJudoka
    {
        Date,
        Competition,
        C_Age,
        Epreuve1,
        Epreuve2,
        ID,
        Licence,
        Nom,
        Prenom,
        Date_Naissance,
        Grade,
        Sexe,
        E_1,
        Poids,
        Present,
        Classement,
        Qualifie,
        Id_Club,
        Nom_Club_Court,
        Nom_Club,
        Nom_Equipe,
        Num_Comite,
        Nom_Comite,
        Nom_Ligue_Court,
        Nom_Ligue,
        Pays
    }
}
