/*
 * Individual variant of the column set, numbered Date = 0 to Pays = 24; compared with the team set
 * it drops Epreuve1 and Nom_Equipe and adds GR_CH.
 */
namespace AppGestion.noyau.Export
{
    public enum ColumnsIndJudoka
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
        E_1,
        Poids,
        Present,
        GR_CH,
        Classement,
        Qualifie,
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
