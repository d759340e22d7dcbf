/*
 * Widest column set, 30 members from Date = 0 to Rattrapage = 29, containing every name of the
 * other sets; shared names differ in value, for example ID is 5 here but 4 in ColumnsIndJudoka.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsJudoka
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
        GR_CH,
        NbCombat,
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
        Pays,
        Poule,
        Rattrapage
    }
}
