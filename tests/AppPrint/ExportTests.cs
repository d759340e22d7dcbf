/*
 * Builds a one-event competition in a JudoData from an inline valeur document and runs the exports
 * on it. Competition calls the JudoData readers; Exporte runs an Exportation for the single event
 * and returns the PDF path, whose .html sibling holds the page. Other tests read back the Excel
 * workbook built from ExportXML, merge two HTML pages into one PDF, and fetch pages from the local
 * mini-site over HTTP. The class sits in the "Exportation" collection, so its tests never run
 * alongside the other members of that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using AppPrint.Controles;
using AppPrint.Export;
using iTextSharp.text.pdf;
using KernelImpl;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using OfficeOpenXml;
using Xunit;

namespace Tests.AppPrint
{
    /// <summary>
    /// Exports de 001 sur une petite compétition : une épreuve, une poule finie de deux judokas
    /// (MARTIN bat DURAND), classement final MARTIN 1er, DURAND 2e
    /// Les exports écrivent dans le dossier du site : ces tests et ceux de 004 ne tournent pas en même temps.
    /// </summary>
    [Collection("Exportation")]
    public class ExportTests
    {
        internal static JudoData Competition()
        {
            XElement v = XElement.Parse(@"<valeur>
  <clubs><club ID='C1' comite='75' ligue='IDF'><nomCourt>JCP</nomCourt><nom>Judo Club Paris</nom></club></clubs>
  <competitions><competition ID='1' RemoteID='R1' type='2' tapis='1' date='01032024'><titre>Open Test</titre><lieu>Paris</lieu></competition></competitions>
  <epreuves><epreuve ID='10' nom='Seniors -73' sexe='M' competition='1'/></epreuves>
  <judokas><judoka ID='5' nom='MARTIN' prenom='Paul' sexe='M' club='C1' present='true' poidsM='72500'/>
    <judoka ID='6' nom='DURAND' prenom='Jean' sexe='M' club='C1' present='true' poidsM='71000'/></judokas>
  <epreuvejudokas><epreuvejudoka id='7' judoka='5' epreuve='10' etat='4'/><epreuvejudoka id='8' judoka='6' epreuve='10' etat='4'/></epreuvejudokas>
  <phases><phase id='20' epreuve='10' libelle='Poule unique' typePhase='1' etat='5' suivant='0'/></phases>
  <participants><participant ID='1' judoka='5' phase='20' poule='1' position='1' classementFinal='1' nbVictoires='1' cumulPoints='10'/>
    <participant ID='2' judoka='6' phase='20' poule='1' position='2' classementFinal='2'/></participants>
  <combats><combat id='30' numero='1' reference='P1' phase='20' epreuve='10' tapis='1' vainqueur='5'>
    <score judoka='5' score='100' penalite='0' kinza='0' etat='1' nbvictoire='1'/><score judoka='6' score='0' penalite='0' kinza='0' etat='1' nbvictoire='0'/></combat></combats>
</valeur>");
            JudoData DC = new JudoData();
            // Readers follow the references in the document: clubs and the competition first, then
            // events, entries and judokas, then phases, participants and fights.
            DC.Structures.lecture_clubs(v);
            DC.Organisation.lecture_competitions(v, DC);
            DC.Organisation.lecture_epreuves(v, DC);
            DC.Participants.lecture_epreuves_judokas(v, DC);
            DC.Participants.lecture_judokas(v, DC);
            DC.Deroulement.lecture_phases(v);
            DC.Deroulement.lecture_participants(v);
            DC.Deroulement.lecture_combats(v, DC);
            return DC;
        }

        internal static string Exporte(JudoData DC, ExportEnum type)
        {
            Exportation export = new Exportation { Type = type, Competition = DC.competition, ForceRegeneration = true, Background = true };
            // Only the one epreuve in the data is exported; Single fails if reading produced none
            // or several.
            export.Epreuves.Add(DC.Organisation.vepreuves.Single());
            // Exporter returns the path of the PDF it wrote.
            return export.Exporter(DC);
        }

        /// <summary>
        /// Chaque feuille de style : la page HTML porte les noms et le résultat attendu, et le PDF est écrit
        /// </summary>
        [Theory]
        [InlineData(ExportEnum.ParticipantEpreuve, "Judo Club Paris")]
        [InlineData(ExportEnum.RepartitionPouleEpreuve, "Poule 1")]
        [InlineData(ExportEnum.FeuilleCombat, "(JCP)")]
        [InlineData(ExportEnum.ResultatPouleEpreuve, "<td>100</td>")]
        [InlineData(ExportEnum.ClassementFinalEpreuve, "<td>2</td>")]
        [InlineData(ExportEnum.ClassementPouleEpreuve, "<td>10</td>")]
        [InlineData(ExportEnum.DiplomeEpreuve, "Classé(e) 2")]
        [InlineData(ExportEnum.ParticipationEpreuve, "Attestation de participation")]
        [InlineData(ExportEnum.RapportSportif, "<td>2</td>")]
        public void Exporter_PageHtmlEtPdf(ExportEnum type, string resultat)
        {
            string pdf = Exporte(Competition(), type);
            // The page sits next to the PDF: dropping the four characters ".pdf" and adding
            // ".html" gives its path.
            string html = File.ReadAllText(pdf.Substring(0, pdf.Length - 4) + ".html");
            Assert.Contains("MARTIN", html);
            Assert.Contains("DURAND", html);
            // Each type has its own marker: the score 100 in the pool result, rank 2 in the final
            // ranking, the short club name in brackets on the fight sheet.
            Assert.Contains(resultat, html);
            // The PDF must open with iTextSharp and have at least one page.
            Assert.True(new PdfReader(pdf).NumberOfPages >= 1);
        }

        /// <summary>
        /// Le classeur de la compétition : une ligne par inscrit, classé d'après le classement final, club lu dans ServerData
        /// </summary>
        [Fact]
        public void ExportXLS_ClasseurRelu()
        {
            using (ExcelPackage classeur = Classeur(Competition()))
            {
                ExcelWorksheet feuille = classeur.Workbook.Worksheets["Judokas"];
                // The headers in row 1 become a list, so cells are found by column name rather
                // than position.
                List<string> colonnes = Enumerable.Range(1, feuille.Dimension.End.Column).Select(c => feuille.Cells[1, c].Value?.ToString()).ToList();
                // IndexOf is zero-based while EPPlus cells are one-based, hence the +1.
                string Cellule(int ligne, string colonne) => feuille.Cells[ligne, colonnes.IndexOf(colonne) + 1].Value?.ToString();
                // One header row plus one row per entrant: two entrants give 3 rows.
                Assert.Equal(3, feuille.Dimension.End.Row);
                // Row 2 is the entrant ranked 1st, with club name and event name filled in.
                Assert.Equal(("MARTIN", "1", "Judo Club Paris", "Seniors -73"), (Cellule(2, "Nom"), Cellule(2, "Classement"), Cellule(2, "Nom_Club"), Cellule(2, "Epreuve1")));
                Assert.Equal(("DURAND", "2"), (Cellule(3, "Nom"), Cellule(3, "Classement")));
            }
        }

        /// <summary>
        /// Le classeur de la compétition, exporté comme 004 l'exporte (clubs lus dans ServerData), puis relu
        /// </summary>
        internal static ExcelPackage Classeur(JudoData DC)
        {
            // The controller is created without running a constructor, and only ServerData is set
            // on it.
            DialogControleur.DC = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(DialogControleur));
            DialogControleur.DC.ServerData = DC;
            // A new temporary subdirectory keeps each workbook apart from earlier runs.
            string fichier = Directory.CreateTempSubdirectory().FullName + "/competition.xlsx";
            // ExportCompetition builds the competition XML, and exportation writes it as xlsx. The
            // caller disposes the returned package.
            ExportXLS.exportation(ExportXML.ExportCompetition(DC, null), fichier);
            return new ExcelPackage(new FileInfo(fichier));
        }

        [Fact]
        public void ToPDF_DeuxPagesHtml_UnPdfDeDeuxPages()
        {
            string dossier = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(dossier + "/a.html", "<html><body><p>MARTIN Paul</p></body></html>");
            // The second page is a bare fragment without html or body, and it must still become a
            // page.
            File.WriteAllText(dossier + "/b.html", "<p>DURAND Jean</p>");
            // The list holds the paths without extension while the files are a.html and b.html;
            // the PDF has one page per entry, in list order.
            string pdf = new ExportPDF_EVO { Regenere = true, Background = true }.ToPDF(new List<string> { dossier + "/a", dossier + "/b" });
            PdfReader lecteur = new PdfReader(pdf);
            Assert.Equal(2, lecteur.NumberOfPages);
            // Page content streams are decoded as ASCII to find each page's text.
            Assert.Contains("MARTIN Paul", Encoding.ASCII.GetString(lecteur.GetPageContent(1)));
            Assert.Contains("DURAND Jean", Encoding.ASCII.GetString(lecteur.GetPageContent(2)));
        }

        /// <summary>
        /// Le mini-site local sert la page d'accueil de la compétition et la page exportée qu'elle cite
        /// </summary>
        [Fact]
        public void MiniSite_SertLaPageExportee()
        {
            JudoData DC = Competition();
            string pdf = Exporte(DC, ExportEnum.ParticipantEpreuve);
            // default_competition is set to the competition name before the site is generated.
            ExportTools.default_competition = DC.competition.nom;
            GestionSite site = new GestionSite();
            site.GenereAll();
            // Port and address are set before StartSite, so the server listens on a free loopback
            // port.
            site.MiniSite.ServerHTTP.Port = Tests.Tools.ReseauTests.PortLibre();
            site.MiniSite.ServerHTTP.IpAddress = IPAddress.Loopback;
            site.MiniSite.StartSite();
            try
            {
                HttpClient client = new HttpClient();
                // The home URL is built from host, port and the name run through TraiteChaine.
                string url = ExportTools.GetURLSiteLocal("127.0.0.1", site.MiniSite.ServerHTTP.Port, OutilsTools.TraiteChaine(DC.competition.nom));
                string accueil = client.GetStringAsync(url).Result;
                // The home page must link to the exported page by its path relative to the export
                // directory, with forward slashes.
                string lien = Path.GetRelativePath(ExportTools.getDirectory(), pdf.Substring(0, pdf.Length - 4) + ".html").Replace("\\", "/");
                Assert.Contains(lien, accueil);
                Assert.Contains("MARTIN", client.GetStringAsync(url + lien).Result);
                // A page that was never exported must give 404.
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync(url + "absente.html").Result.StatusCode);
            }
            finally
            {
                // The site is stopped in finally, so a failed assertion does not leave it
                // listening.
                site.MiniSite.StopSite();
            }
        }
    }
}
