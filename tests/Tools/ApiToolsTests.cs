using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.Tools;
using AppPrint.Export;
using FederationApi;
using KernelImpl;
using Tools.Enum;
using Tools.Outils;
using Xunit;

namespace Tests.Tools
{
    /// <summary>
    /// L'API de la fédération (remplacée par stubs/FederationApi sur 127.0.0.1, sur une copie de ses données)
    /// </summary>
    public sealed class ServeurApiFixture : IDisposable
    {
        public string Dossier { get; } = Directory.CreateTempSubdirectory().FullName;
        private readonly ServeurApi _serveur;

        public ServeurApiFixture()
        {
            foreach (string fichier in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "federation")))
            {
                File.Copy(fichier, Path.Combine(Dossier, Path.GetFileName(fichier)));
            }
            int port = Tests.Tools.ReseauTests.PortLibre();
            NetworkTools.MelnerixApi_URL = "http://127.0.0.1:" + port + "/api/";
            _serveur = new ServeurApi(Dossier, NetworkTools.MelnerixApi_URL);
            _serveur.Start();
            Directory.CreateDirectory(ConstantFile.Data_dir);
        }

        public void Dispose()
        {
            _serveur.Stop();
        }
    }

    public class ApiToolsTests : IClassFixture<ServeurApiFixture>
    {
        private readonly ServeurApiFixture _api;

        public ApiToolsTests(ServeurApiFixture api)
        {
            _api = api;
        }

        private static Structure Comite(string nom)
        {
            return LectureStructures.GetStructures().Single(o => o.nom == nom);
        }

        /// <summary>
        /// NewCompetition : les compétitions de la structure choisie, lues par LectureEvent
        /// </summary>
        [Fact]
        public void Competitions_DeLaStructureSeulement()
        {
            XmlDocument doc = ApiTools.GetCompetitionsAsync("login", "mdp", Comite("Paris").id).GetAwaiter().GetResult();
            Assert.Equal(new[] { "Championnat de Paris seniors" }, LectureEvent.GetEventsFromCompetitions(doc).Select(o => o.nom));
        }

        /// <summary>
        /// Les inscriptions sont enregistrées dans un fichier que NewCompetition vérifie puis charge ; une compétition inconnue échoue
        /// </summary>
        [Fact]
        public void Inscriptions_EnregistreesDansUnFichierDeCompetition()
        {
            string fichier = ApiTools.GetInscriptionAsync(null, null, 1).GetAwaiter().GetResult();
            OutilsChargement.VerifieFormat(fichier);
            Assert.Equal(2, XDocument.Load(fichier).Descendants("judoka").Count());
            Assert.ThrowsAny<Exception>(() => ApiTools.GetInscriptionAsync(null, null, 99).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Le fichier des clubs est écrit avec la date que MiseAJourDataBD lit
        /// </summary>
        [Fact]
        public void Clubs_FichierEcrit()
        {
            File.Delete(ConstantFile.Extra_ClubsFile);
            ApiTools.GetListeClubsAsync(null, null, false).GetAwaiter().GetResult();
            XDocument doc = XDocument.Load(ConstantFile.Extra_ClubsFile);
            DateTime.ParseExact(doc.Element("clubs").Attribute("date").Value, "u", null);
            Assert.Equal(3, doc.Descendants("club").Count());
        }

        /// <summary>
        /// NewCompetition demande les licenciés d'un comité sous l'identifiant sans ses quatre premiers caractères ;
        /// le document rendu porte ses licenciés et passe judokas.xsd
        /// </summary>
        [Fact]
        public void Licencies_DuComite_ValidesPourLeSchema()
        {
            XmlDocument doc = ApiTools.GetJudokasAsync(null, null, Comite("Paris").id.Substring(4)).GetAwaiter().GetResult();
            XmlSchemaSet schema = new XmlSchemaSet();
            using (Stream xsd = typeof(LectureStructures).Assembly.GetManifestResourceStream(typeof(LectureStructures).Assembly.GetManifestResourceNames().Single(o => o.EndsWith(ConstantResource.XSDJudokas))))
            {
                schema.Add("", XmlReader.Create(xsd));
            }
            XMLTools.ToXDocument(doc).Validate(schema, (o, e) => throw e.Exception);
            Assert.NotEmpty(doc.SelectNodes("descendant::judokas/judoka"));
        }

        /// <summary>
        /// Les catégories de poids d'une discipline, enregistrées dans data/data où elles remplacent celles embarquées
        /// </summary>
        [Fact]
        public void CategoriesPoids_DUneDiscipline()
        {
            string enregistre = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data", ConstantFile.FilePoids);
            XmlDocument judo = ApiTools.GetListeCategoriesPoidsAsync(null, null, CompetitionDisciplineEnum.JUDO, true).GetAwaiter().GetResult();
            Assert.True(File.Exists(enregistre));
            File.Delete(enregistre);
            Assert.NotEmpty(judo.GetElementsByTagName("categoriePoids"));
        }

        /// <summary>
        /// 001 : l'export vers l'extranet envoie les résultats, que l'API garde
        /// </summary>
        [Fact]
        public void Extranet_ResultatsGardes()
        {
            JudoData DC = Tests.AppPrint.ExportTests.Competition();
            Exportation export = new Exportation { Type = ExportEnum.ToExtranet, Competition = DC.competition, Login = "login", Mdp = "mdp", Structure = Comite("Paris").id, MI2 = (b, s) => { } };
            export.Exporter(DC);
            string recu = Directory.GetFiles(Path.Combine(_api.Dossier, "resultats"), "IDF-75_*.xml").Single();
            Assert.Contains("MARTIN", File.ReadAllText(recu));
        }
    }
}
