// Stand-in for the federation's web API (a remote server that can't be had here): answers the requests of Tools.Outils.ApiTools from the XML files of a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FederationApi
{
    /// <summary>
    /// Serveur HTTP de l'API, sur les fichiers du dossier :
    /// GET competitions?structure= (competitions.xml), GET competitions/{id}/inscriptions (competition_{id}.xml),
    /// GET clubs (clubs.xml), GET structures/{comité}/judokas (licencies.xml et clubs.xml),
    /// GET categoriesPoids?discipline= (categoriesPoids.xml), POST structures/{structure}/resultats (gardé dans resultats/).
    /// Les identifiants envoyés ne sont pas vérifiés.
    /// </summary>
    public class ServeurApi
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dossier;
        private readonly string _racine;

        /// <param name="adresse">préfixe écouté, terminé par '/' (ex. http://127.0.0.1:5080/)</param>
        public ServeurApi(string dossier, string adresse)
        {
            _dossier = dossier;
            _racine = new Uri(adresse).AbsolutePath;
            _listener.Prefixes.Add(adresse);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext contexte;
                    try
                    {
                        contexte = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return; // serveur arrêté
                    }
                    _ = Task.Run(() => Repond(contexte));
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Repond(HttpListenerContext contexte)
        {
            HttpListenerRequest requete = contexte.Request;
            string[] chemin = requete.Url.AbsolutePath.Substring(_racine.Length).Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string route = requete.HttpMethod + " " + string.Join("/", chemin.Select((o, i) => chemin.Length == 3 && i == 1 ? "*" : o));
            XDocument reponse = null;
            int statut = 200;
            try
            {
                switch (route)
                {
                    case "GET competitions":
                        reponse = Competitions(requete.QueryString["structure"]);
                        break;
                    case "GET competitions/*/inscriptions":
                        reponse = Charge("competition_" + int.Parse(chemin[1]) + ".xml");
                        break;
                    case "GET clubs":
                        reponse = Charge("clubs.xml");
                        break;
                    case "GET structures/*/judokas":
                        reponse = Licencies(chemin[1]);
                        break;
                    case "GET categoriesPoids":
                        reponse = CategoriesPoids(requete.QueryString["discipline"]);
                        break;
                    case "POST structures/*/resultats":
                        GardeResultats(chemin[1], requete.InputStream);
                        break;
                    default:
                        statut = 404;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(route + " : " + ex.Message);
                statut = ex is FileNotFoundException ? 404 : 400;
            }

            contexte.Response.StatusCode = statut;
            if (reponse != null)
            {
                byte[] octets = Encoding.UTF8.GetBytes(reponse.ToString());
                contexte.Response.ContentType = "application/xml; charset=utf-8";
                contexte.Response.OutputStream.Write(octets, 0, octets.Length);
            }
            contexte.Response.Close();
        }

        private XDocument Charge(string fichier)
        {
            return XDocument.Load(Path.Combine(_dossier, fichier));
        }

        /// <summary>
        /// Compétitions dont l'attribut structure est la structure demandée
        /// </summary>
        private XDocument Competitions(string structure)
        {
            XDocument doc = Charge("competitions.xml");
            doc.Root.Elements("competition").Where(o => (string)o.Attribute("structure") != structure).Remove();
            return doc;
        }

        /// <summary>
        /// Licenciés des clubs du comité, et ces clubs (racine licencies, comme le lit judokas.xsd de 004)
        /// </summary>
        private XDocument Licencies(string comite)
        {
            XElement[] clubs = Charge("clubs.xml").Root.Elements("club").Where(o => (string)o.Attribute("comite") == comite).ToArray();
            var judokas = Charge("licencies.xml").Root.Elements("judoka").Where(o => clubs.Any(c => (string)c.Attribute("ID") == (string)o.Attribute("club")));
            return new XDocument(new XElement("licencies", new XElement("judokas", judokas), new XElement("clubs", clubs)));
        }

        /// <summary>
        /// Catégories de poids de la discipline seulement
        /// </summary>
        private XDocument CategoriesPoids(string discipline)
        {
            XDocument doc = Charge("categoriesPoids.xml");
            doc.Descendants("categoriePoids").Where(o => !string.Equals((string)o.Attribute("discipline"), discipline, StringComparison.OrdinalIgnoreCase)).Remove();
            return doc;
        }

        /// <summary>
        /// Le document envoyé (qui doit être du XML) est gardé dans resultats/{structure}_{horodatage}.xml
        /// </summary>
        private void GardeResultats(string structure, Stream contenu)
        {
            XDocument doc = XDocument.Load(contenu);
            string dossier = Path.Combine(_dossier, "resultats");
            Directory.CreateDirectory(dossier);
            doc.Save(Path.Combine(dossier, Path.GetFileName(structure) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml"));
        }
    }
}
