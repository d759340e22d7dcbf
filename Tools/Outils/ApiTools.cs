using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Tools.Enum;

namespace Tools.Outils
{
    /// <summary>
    /// Appels à l'API web de la fédération (adresse : NetworkTools.MelnerixApi_URL ; réponses XML).
    /// Identifiants (authentification basique) envoyés seulement s'ils sont renseignés.
    /// </summary>
    public static class ApiTools
    {
        private static HttpClient _client;

        private static HttpClient Client
        {
            get { return _client ??= new HttpClient { BaseAddress = new Uri(NetworkTools.MelnerixApi_URL) }; }
        }

        /// <summary>
        /// Compétitions de la structure
        /// </summary>
        public static Task<XmlDocument> GetCompetitionsAsync(string login, string mdp, string structure)
        {
            return GetXmlAsync(login, mdp, "competitions?structure=" + Uri.EscapeDataString(structure ?? ""));
        }

        /// <summary>
        /// Télécharge les inscriptions de la compétition dans un fichier XML ; retourne son nom
        /// </summary>
        public static async Task<string> GetInscriptionAsync(string login, string mdp, int competitionId)
        {
            XmlDocument doc = await GetXmlAsync(login, mdp, "competitions/" + competitionId + "/inscriptions");
            string fichier = ConstantFile.Data_dir + "competition_" + competitionId + ConstantFile.ExtensionXML;
            doc.Save(fichier);
            return fichier;
        }

        /// <summary>
        /// Télécharge la liste des clubs dans ConstantFile.Extra_ClubsFile (sauf si elle date du jour, sans force)
        /// </summary>
        public static async Task GetListeClubsAsync(string login, string mdp, bool force)
        {
            if (!force && File.Exists(ConstantFile.Extra_ClubsFile) && File.GetLastWriteTime(ConstantFile.Extra_ClubsFile).Date == DateTime.Today)
            {
                return;
            }
            XmlDocument doc = await GetXmlAsync(login, mdp, "clubs");
            doc.Save(ConstantFile.Extra_ClubsFile);
        }

        /// <summary>
        /// Licenciés de la structure (comité)
        /// </summary>
        public static Task<XmlDocument> GetJudokasAsync(string login, string mdp, string structure)
        {
            return GetXmlAsync(login, mdp, "structures/" + Uri.EscapeDataString(structure ?? "") + "/judokas");
        }

        /// <summary>
        /// Catégories de poids de la discipline ; enregistre : les écrit dans data/data du programme, où elles remplacent celles embarquées
        /// </summary>
        public static async Task<XmlDocument> GetListeCategoriesPoidsAsync(string login, string mdp, CompetitionDisciplineEnum discipline, bool enregistre)
        {
            XmlDocument doc = await GetXmlAsync(login, mdp, "categoriesPoids?discipline=" + discipline);
            if (enregistre)
            {
                string dossier = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data");
                Directory.CreateDirectory(dossier);
                doc.Save(Path.Combine(dossier, ConstantFile.FilePoids));
            }
            return doc;
        }

        /// <summary>
        /// Envoie les résultats de la compétition (XML) sur l'extranet de la structure
        /// </summary>
        public static void ExportToExtranet(string login, string mdp, string structure, XmlDocument resultats)
        {
            HttpRequestMessage requete = Requete(HttpMethod.Post, login, mdp, "structures/" + Uri.EscapeDataString(structure) + "/resultats");
            requete.Content = new StringContent(resultats.OuterXml, Encoding.UTF8, "application/xml");
            using (HttpResponseMessage reponse = Client.Send(requete))
            {
                reponse.EnsureSuccessStatusCode();
            }
        }

        private static async Task<XmlDocument> GetXmlAsync(string login, string mdp, string chemin)
        {
            using (HttpResponseMessage reponse = await Client.SendAsync(Requete(HttpMethod.Get, login, mdp, chemin)))
            {
                reponse.EnsureSuccessStatusCode();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(await reponse.Content.ReadAsStringAsync());
                return doc;
            }
        }

        private static HttpRequestMessage Requete(HttpMethod methode, string login, string mdp, string chemin)
        {
            HttpRequestMessage requete = new HttpRequestMessage(methode, chemin);
            if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(mdp))
            {
                requete.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + mdp)));
            }
            return requete;
        }
    }
}
