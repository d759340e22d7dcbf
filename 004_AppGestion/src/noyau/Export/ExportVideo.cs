using System.IO;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools.Enum;

namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Fichiers JudoTV : ceux de AppPrint.Export.ExportVideo (un fichier texte par tapis), écrits sur
    /// la compétition de la base dans le dossier ConstantFile.ExportJudoTV
    /// </summary>
    public static class ExportVideo
    {
        /// <summary>
        /// Demande de mise à jour : GestionJudoTV écrit competition.xml et les fichiers des tapis
        /// </summary>
        public static void GenereAll()
        {
            DialogControleur.DC.GestionJudoTV.AddWork();
        }

        public static void GenereElement3_Individuel(JudoEntities DC)
        {
            Directory.CreateDirectory(ConstantFile.ExportJudoTV);
            AppPrint.Export.ExportVideo.ExportDirectory = ConstantFile.ExportJudoTV;
            AppPrint.Export.ExportVideo.GenereElement3_Individuel(ExportWorker.LectureJudoData(DC));
        }

        public static void GenereElement3_Equipe(JudoEntities DC)
        {
            Directory.CreateDirectory(ConstantFile.ExportJudoTV);
            AppPrint.Export.ExportVideo.ExportDirectory = ConstantFile.ExportJudoTV;
            AppPrint.Export.ExportVideo.GenereElement3_Equipe(ExportWorker.LectureJudoData(DC));
        }
    }
}
