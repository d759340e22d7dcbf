using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using AppGestion.noyau.Export;
using KernelImpl;
using Tools.Enum;
using OfficeOpenXml;
using Tools.Export;
using Xunit;

namespace Tests.AppGestion
{
    /// <summary>
    /// Exports de 004 : la compétition lue comme la lisent les clients, rendue par les classes de 001
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Élément valeur tel que l'écrit le serveur (Common.ExportCS) : 2 tapis, un combat à venir
        /// et un combat joué sur le tapis 1
        /// </summary>
        private static readonly XElement Valeur = XElement.Parse(
            "<valeur><clubs><club ID='C1' nom='Judo Club' ligue='L1'/></clubs>" +
            "<ligues><ligue ID='L1' nom='Ligue Une' nomCourt='LU'/></ligues>" +
            "<competitions><competition ID='1' tapis='2' type='2' date='14122026'><titre>Open de test</titre><lieu>Dojo</lieu></competition></competitions>" +
            "<epreuves><epreuve ID='5' nom='Seniors -73' competition='1'/></epreuves>" +
            "<judokas><judoka ID='11' nom='MARTIN' prenom='Paul' club='C1'/><judoka ID='12' nom='DURAND' prenom='Luc' club='C1'/>" +
            "<judoka ID='13' nom='PETIT' prenom='Jean' club='C1'/></judokas>" +
            "<combats><combat id='100' niveau='1' epreuve='5' tapis='1'><score judoka='11'/><score judoka='12'/></combat>" +
            "<combat id='101' niveau='1' epreuve='5' tapis='1' vainqueur='13'><score judoka='13'/><score judoka='12'/></combat></combats></valeur>");

        [Fact]
        public void JudoTV_UnFichierParTapis_CombatsAVenir()
        {
            JudoData data = ExportWorker.LectureJudoData(Valeur);
            string dossier = Path.Combine(Path.GetTempPath(), "judotv_" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dossier);
            global::AppPrint.Export.ExportVideo.ExportDirectory = dossier;

            global::AppPrint.Export.ExportVideo.GenereElement3_Individuel(data);

            string[] tapis1 = File.ReadAllLines(dossier + "tapis 01.txt");
            Assert.StartsWith("Open de test", tapis1[0]);
            Assert.Equal(2, tapis1.Length);
            Assert.Contains("MARTIN", tapis1[1]);
            Assert.Contains("DURAND", tapis1[1]);
            Assert.Contains("LU", tapis1[1]);
            Assert.Contains("-73kg", tapis1[1]);
            Assert.DoesNotContain("PETIT", tapis1[1]);
            Assert.Single(File.ReadAllLines(dossier + "tapis 02.txt"));
        }

        /// <summary>
        /// Le tableur de la compétition lue : MARTIN 1er, DURAND 2e, PETIT absent après eux
        /// </summary>
        [Fact]
        public void Tableur_ReluAvecEPPlus()
        {
            XElement valeur = XElement.Parse(
                "<valeur><clubs><club ID='C1' nom='Judo Club' nomCourt='JC' ligue='L1'/></clubs><ligues><ligue ID='L1' nom='Ligue Une' nomCourt='LU'/></ligues>" +
                "<competitions><competition ID='1' tapis='1' type='2' date='14122026'><titre>Open de test</titre><lieu>Dojo</lieu></competition></competitions>" +
                "<epreuves><epreuve ID='5' nom='Seniors -73' competition='1'/></epreuves>" +
                "<judokas><judoka ID='11' nom='MARTIN' prenom='Paul' club='C1' present='true'/><judoka ID='12' nom='DURAND' prenom='Luc' club='C1' present='true'/>" +
                "<judoka ID='13' nom='PETIT' prenom='Jean' club='C1' present='false'/></judokas>" +
                "<epreuvejudokas><epreuvejudoka id='1' judoka='11' epreuve='5'/><epreuvejudoka id='2' judoka='12' epreuve='5'/><epreuvejudoka id='3' judoka='13' epreuve='5'/></epreuvejudokas>" +
                "<phases><phase id='20' epreuve='5' typePhase='1' etat='5' suivant='0'/></phases>" +
                "<participants><participant ID='1' judoka='12' phase='20' classementFinal='2'/><participant ID='2' judoka='11' phase='20' classementFinal='1'/></participants></valeur>");
            JudoData data = ExportWorker.LectureJudoData(valeur);
            // Sans son constructeur (son GestionExport et ses sites lancent des fils) : seules les données servent ici
            global::AppPrint.Controles.DialogControleur.DC = (global::AppPrint.Controles.DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(global::AppPrint.Controles.DialogControleur));
            global::AppPrint.Controles.DialogControleur.DC.ServerData = data;
            string fichier = Path.Combine(Path.GetTempPath(), "tableur_" + Guid.NewGuid().ToString("N") + ".xlsx");

            global::AppPrint.Export.ExportXLS.exportation(global::AppPrint.Export.ExportXML.ExportCompetition(data, null), fichier);

            using (ExcelPackage package = new ExcelPackage(new FileInfo(fichier)))
            {
                ExcelWorksheet feuille = package.Workbook.Worksheets["Judokas"];
                int nom = Enumerable.Range(1, feuille.Dimension.End.Column).First(c => feuille.Cells[1, c].Text == "Nom");
                int classement = Enumerable.Range(1, feuille.Dimension.End.Column).First(c => feuille.Cells[1, c].Text == "Classement");
                Assert.Equal(4, feuille.Dimension.End.Row);
                Assert.Equal(new[] { "MARTIN", "DURAND", "PETIT" }, new[] { 2, 3, 4 }.Select(l => feuille.Cells[l, nom].Text));
                Assert.Equal(new[] { "1", "2" }, new[] { 2, 3 }.Select(l => feuille.Cells[l, classement].Text));
                Assert.Equal("Judo Club", feuille.Cells[2, Enumerable.Range(1, feuille.Dimension.End.Column).First(c => feuille.Cells[1, c].Text == "Nom_Club")].Text);
            }
        }

        /// <summary>
        /// Chaque export proposé par une page devient un document que Exportation sait faire, un
        /// tableur ou le fichier XML de la compétition
        /// </summary>
        [Fact]
        public void TypesDesPages_DocumentsConnus()
        {
            ExportEnum[] connus = { ExportEnum.ParticipantGroupes, ExportEnum.PeseeClub, ExportEnum.ParticipantEpreuve, ExportEnum.PeseeEpreuve,
                ExportEnum.RepartitionPouleEpreuve, ExportEnum.RepartitionPouleCompetition, ExportEnum.RepartitionRepartition, ExportEnum.FeuilleCombat,
                ExportEnum.ResultatShiaijo, ExportEnum.ResultatPouleEpreuve, ExportEnum.ResultatPouleShiaijoEpreuve, ExportEnum.ResultatTableauEpreuve,
                ExportEnum.ResultatAll, ExportEnum.ClassementFinalEpreuve, ExportEnum.ClassementFinalCompetition, ExportEnum.ClassementPouleEpreuve,
                ExportEnum.DiplomeEpreuve, ExportEnum.ParticipationEpreuve, ExportEnum.Dispatch, ExportEnum.RapportAdmin, ExportEnum.RapportSportif,
                ExportEnum.RapportSelection, ExportEnum.GradeChampion, ExportEnum.Excel, ExportEnum.ExportErreurFile, ExportEnum.ToExtranet,
                ExportEnum.COMPETITION_XML };
            CompetitionTypeEnum[] types = { CompetitionTypeEnum.Individuel, CompetitionTypeEnum.Equipe, CompetitionTypeEnum.SHIAI };
            var pages = types.SelectMany(t => new int?[] { null, 1, 4, 2 }.SelectMany(f => new[] { TypePhaseEnum.Poule, TypePhaseEnum.ELIMINATOIRE }
                .SelectMany(p => ExportTools.GetExportItem(t, f, p))));
            foreach (var item in pages)
            {
                Assert.Contains(ExportWorker.TypeExportation((ExportEnum)item.Value, false), connus);
            }
            Assert.Equal(ExportEnum.ParticipationEpreuve, ExportWorker.TypeExportation(ExportEnum.DIPLOME_EPREUVE, true));
            Assert.Equal(ExportEnum.DiplomeEpreuve, ExportWorker.TypeExportation(ExportEnum.DIPLOME_EPREUVE, false));
        }
    }
}
