/*
 * Reads, writes and logs application settings. The settings file holds four lines in fixed order:
 * the JudoTV export flag, the JudoTV directory, the mini-site flag and the combat flag, with "1"
 * meaning true. ReadParams parses these lines. SaveParam rewrites them from the current controller
 * state but keeps the stored combat flag.
 */
using AppGestion.Controles;
using System;
using System.IO;
using Tools.Enum;
using Tools.Outils;
using Tools.Struct;

namespace AppGestion.noyau.Tools
{
    public static class OutilsParams
    {
        /// <summary>
        /// A missing file is created empty and a default ParamStruct is returned. Lines missing
        /// from an existing file read as null: the flags become false, except the mini-site flag,
        /// which becomes true, and the directory becomes null.
        /// </summary>
        public static ParamStruct ReadParams()
        {
            ParamStruct ps = new ParamStruct();
            string filename = ConstantFile.Params_dir + "/" + ConstantFile.FileParams + ConstantFile.ExtensionTXT;

            if (!File.Exists(filename))
            {
                using (File.Create(filename)) { }
                return ps;
            }

            bool jtvb = false;
            string jtvs = "";
            bool minisite = true;
            bool combat = false;

            using (StreamReader sr = new StreamReader(filename))
            {
                string ws;

                ws = sr.ReadLine();
                jtvb = (ws == "1");
                ws = sr.ReadLine();
                jtvs = ws;
                ws = sr.ReadLine();
                minisite = (ws == null ||  ws == "1");
                ws = sr.ReadLine();
                combat = (ws == "1");
            }

            ps.judotv_actif = jtvb;
            ps.judotv_directory = jtvs;
            ps.minisite_actif = minisite;
            ps.combat_actif = combat;

            return ps;
        }

        /// <summary>
        /// Logs the settings before writing. The directory line comes from
        /// ConstantFile.ExportJudoTV, while both flags come from DialogControleur.DC, whose
        /// GestionJudoTV and Site must already be set.
        /// </summary>
        public static void SaveParam()
        {
            LogParams();

            string filename = ConstantFile.Params_dir + "/" + ConstantFile.FileParams + ConstantFile.ExtensionTXT;

            // FileMode.Truncate throws if the file does not exist. ReadParams creates the file
            // first. The combat flag is kept from the value already stored in the file.
            ParamStruct existant = ReadParams();
            using (FileStream fs = new FileStream(filename, FileMode.Truncate, FileAccess.Write))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.WriteLine(DialogControleur.DC.GestionJudoTV.ExportActif ? "1" : "0");
                sw.WriteLine(ConstantFile.ExportJudoTV);
                sw.WriteLine(DialogControleur.DC.Site.MiniSite.Actif ? "1" : "0");
                sw.WriteLine(existant.combat_actif ? "1" : "0");
            }
        }

        /// <summary>
        /// Builds a multi-line summary of the current competition and export settings. It traces
        /// the summary at INFORM level as the message of an ApplicationException.
        /// DialogControleur.DC.competition must be set.
        /// </summary>
        public static void LogParams()
        {
            string chaine = "";
            chaine += "NOM DE LA COMPETITION : " + DialogControleur.DC.competition.nom + System.Environment.NewLine;
            chaine += "LIEU DE LA COMPETITION : " + DialogControleur.DC.competition.lieu + System.Environment.NewLine;
            chaine += "DATE DE LA COMPETITION : " + DialogControleur.DC.competition.date.ToShortDateString() + System.Environment.NewLine;
            chaine += "NB TAPIS DE LA COMPETITION : " + DialogControleur.DC.competition.nbTapis + System.Environment.NewLine;
            chaine += "COULEUR1 DE LA COMPETITION : " + DialogControleur.DC.competition.couleur1 + System.Environment.NewLine;
            chaine += "COULEUR2 DE LA COMPETITION : " + DialogControleur.DC.competition.couleur2 + System.Environment.NewLine;
            chaine += "Affiche Kinzas : " + DialogControleur.DC.competition.afficheKinzas + System.Environment.NewLine;
            chaine += "Affiche Animation vainqueur: " + DialogControleur.DC.competition.afficheAnimationVainqueur + System.Environment.NewLine;
            chaine += "Durée Animation vainqueur: " + DialogControleur.DC.competition.dureeAnimationVainqueur + System.Environment.NewLine;
            chaine += "GENERATION JUDOTV : " + (DialogControleur.DC.GestionJudoTV.ExportActif ? " OUI" : " NON") + System.Environment.NewLine;
            chaine += "DOSSIER JUDOTV : " + ConstantFile.ExportJudoTV + System.Environment.NewLine;
            chaine += "GENERATION MINI-SITE : " + (DialogControleur.DC.Site.MiniSite.Actif ? " OUI" : " NON") + System.Environment.NewLine;

            Exception e = new ApplicationException(chaine);
            LogTools.Trace(e, LogTools.Level.INFORM);
        }
    }
}
