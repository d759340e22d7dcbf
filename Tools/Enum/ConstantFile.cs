using System;
using System.IO;

namespace Tools.Enum
{
    /// <summary>
    /// Dossiers et noms des fichiers de données du programme (un seul dossier racine sous les données locales de l'utilisateur)
    /// </summary>
    public static class ConstantFile
    {
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// Dossier racine des données (se termine par un séparateur)
        /// </summary>
        public static readonly string Data_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JudoCompetition") + Sep;

        // Extensions
        public const string ExtensionXML = ".xml";
        public const string ExtensionTXT = ".txt";

        // Noms des fichiers de sauvegarde (sans extension)
        public const string FileStructures = "structures";
        public const string FileCategories = "categories";
        public const string FileLogos = "logos";
        public const string FileOrganisation = "organisation";
        public const string FileEquipes = "equipes";
        public const string FileJudokas = "judokas";
        public const string FilePhases = "phases";
        public const string FileCombats = "combats";
        public const string FileCombatsRealises = "combats_realises";
        public const string FileTapis = "tapis";
        public const string FileJudoTV = "judotv";
        public const string FileInscription = "inscription";
        public const string FilePeseeAll = "pesee_all";
        public const string FileCSAll = "cs_all";
        public const string FileParams = "params";

        // Fichiers de référence (nom avec extension)
        public const string FileAges = "categoriesAges.xml";
        public const string FilePoids = "categoriesPoids.xml";

        // Dossiers sans séparateur final (les appelants ajoutent "/")
        public static readonly string SavePeseeDirectory = Data_dir + "pesee";
        public static readonly string SaveCSDirectory = Data_dir + "commissaire";
        public static readonly string Params_dir = Data_dir + "params";
        public static readonly string ExportSite_dir = Data_dir + "site";

        // Dossiers avec séparateur final (les appelants ajoutent le nom du fichier)
        public static readonly string BD_dir = Data_dir + "bd" + Sep;
        public static readonly string Export_dir = Data_dir + "export" + Sep;
        public static readonly string ExportStyleDiplome_dir = Data_dir + "diplomes" + Sep;
        public static readonly string Logo_tmp_dir = Data_dir + "logos" + Sep + "tmp" + Sep;
        public static readonly string Logo1_dir = Data_dir + "logos" + Sep + "logo1" + Sep;
        public static readonly string Logo2_dir = Data_dir + "logos" + Sep + "logo2" + Sep;
        public static readonly string Logo3_dir = Data_dir + "logos" + Sep + "sponsors" + Sep;
        public static readonly string Webcam_tmp_dir = Data_dir + "webcam" + Sep;
        public static readonly string MediaFlags_dir = Data_dir + "media" + Sep + "flags" + Sep;
        public static readonly string MediaSon_dir = Data_dir + "media" + Sep + "sons" + Sep;
        public static readonly string MediaVideo_dir = Data_dir + "media" + Sep + "videos" + Sep;

        // Fichiers
        public static readonly string Extra_JudokasFile = Data_dir + "extra_judokas.xml";
        public static readonly string Extra_ClubsFile = Data_dir + "extra_clubs.xml";
        public static readonly string RecentFiles = Data_dir + "recents.txt";

        /// <summary>
        /// Dossier de la base ouverte (fixé à l'ouverture du fichier .mdf)
        /// </summary>
        public static string DirectorySave = BD_dir;

        /// <summary>
        /// Dossier des fichiers JudoTV (paramètre du logiciel)
        /// </summary>
        public static string ExportJudoTV = Data_dir + "JudoTV" + Sep;
    }
}
