/*
 * Shiai column set, Date = 0 to Pays = 24; it has no E_1, Classement or Qualifie, and places Poule
 * = 15 and Rattrapage = 16 before the club columns.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsShaiJudoka
    {
        Date,
        Competition,
        C_Age,
        Epreuve2,
        ID,
        Licence,
        Nom,
        Prenom,
        Date_Naissance,
        Grade,
        Sexe,
        Poids,
        Present,
        GR_CH,
        NbCombat,
        Poule,
        Rattrapage,
        Id_Club,
        Nom_Club_Court,
        Nom_Club,
        Num_Comite,
        Nom_Comite,
        Nom_Ligue_Court,
        Nom_Ligue,
        Pays
    }
}
