/*
 * Declares two enums of export column names, where each member's value follows from its position,
 * so inserting or reordering members shifts every later value.
 */
namespace AppPrint.Export
{
    using log4net;

    using OfficeOpenXml;
    using OfficeOpenXml.Style;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// Values start at the default 0, so Competition is 0 and Date is 25.
    /// </summary>
    public enum ColumnsJudoka
    {
        Competition,
        C_Age,
        Epreuve1,
        Epreuve2,
        Licence,
        Nom,
        Prenom,
        Date_Naissance,
        Grade,
        Sexe,
        Id_Club,
        Nom_Club_Court,
        Nom_Club, 
        Num_Comite, 
        Nom_Comite,
        Nom_Ligue_Court,
        Nom_Ligue,
        E_1,
        ID,
        Present,
        Classement, 
        Qualifie, 
        GR_CH,
        Poids,
        Pays,
        Date,

    }

    public enum ColumnsOther
    {
        /// <summary>
        /// Starting at 1 shifts the following members, so Grade is 11.
        /// </summary>
        ID = 1,
        Licence,
        Present,
        Sexe,
        Nom,
        Prenom,
        Date_Naissance,
        Nom_Club,
        Num_Comite,
        Nom_Ligue,
        Grade,
    }
}
