/*
 * Names of files embedded in the program, kept as constants so the code that opens a resource uses
 * one agreed spelling.
 */
namespace Tools.Enum
{
    /// <summary>
    /// Noms des ressources embarquées du programme (voir ResourcesTools.GetAssembyResource)
    /// </summary>
    public static class ConstantResource
    {
        public const string XSDCompetitions = "competitions.xsd";
        public const string XSDJudokas = "judokas.xsd";
        public const string MaskXLS = "mask.xlsx";
        public const string MaskCSV = "mask.csv";
        public const string CateAge = "categoriesAges.xml";
        public const string CatePoids = "categoriesPoids.xml";
        public const string GestionTemps = "gestionTemps.xml";
        public const string Grades = "grades.xml";
        public const string Ligues = "ligues.xml";
        public const string Comites = "comites.xml";
        /// <summary>
        /// The database and its update script are embedded resources like the data files and are
        /// looked up by these names.
        /// </summary>
        public const string Data_Base = "Judo.mdf";
        public const string Data_Update = "update.sql";
    }
}
