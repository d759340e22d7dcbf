using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using AppGestion.Controles;
using AppGestion.noyau.Export;
using KernelImpl;
using Tools.Enum;
using Tools.Export;
using Xunit;

namespace Tests.AppGestion
{
    /// <summary>
    /// Exports de 004 : la compétition lue comme la lisent les clients, rendue par les classes de 001
    /// </summary>
    [Collection("Exportation")]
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
        /// Chaque export proposé par une page devient un document que Exportation produit ; le tableur et le
        /// fichier XML de la compétition, que ExportWorker fait lui-même, et l'envoi à l'extranet (API) à part
        /// </summary>
        [Fact]
        public void TypesDesPages_DocumentsProduits()
        {
            CompetitionTypeEnum[] types = { CompetitionTypeEnum.Individuel, CompetitionTypeEnum.Equipe, CompetitionTypeEnum.SHIAI };
            var pages = types.SelectMany(t => new int?[] { null, 1, 4, 2 }.SelectMany(f => new[] { TypePhaseEnum.Poule, TypePhaseEnum.ELIMINATOIRE }
                .SelectMany(p => ExportTools.GetExportItem(t, f, p))));
            ExportEnum[] aPart = { ExportEnum.Excel, ExportEnum.COMPETITION_XML, ExportEnum.ToExtranet };
            foreach (ExportEnum type in pages.Select(o => ExportWorker.TypeExportation((ExportEnum)o.Value, false)).Distinct().Except(aPart))
            {
                Assert.True(Tests.AppPrint.ExportTests.Exporte(Tests.AppPrint.ExportTests.Competition(), type) != "", type.ToString());
            }
            Assert.Equal(ExportEnum.ParticipationEpreuve, ExportWorker.TypeExportation(ExportEnum.DIPLOME_EPREUVE, true));
        }

        /// <summary>
        /// L'envoi FTP du site exporté saute un fichier qu'il ne peut pas lire et rend la main
        /// </summary>
        [Fact]
        public void EnvoiFtp_FichierIllisible_Saute()
        {
            string avant = ExportTools.default_competition;
            ExportTools.default_competition = "Open de test";
            try
            {
                DialogControleur dc = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(ControleurIndividuel));
                string absent = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
                Assert.True(Task.Run(() => dc.UploadFTPFile2(absent, "ftp://127.0.0.1:1/", "", "")).Wait(5000));
            }
            finally
            {
                ExportTools.default_competition = avant;
            }
        }
    }
}
