using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Tools.Outils
{
    /// <summary>
    /// Recherche des judokas dans la liste XML des licenciés (éléments judoka : licence, nom, prenom...)
    /// </summary>
    public static class RechercheXmlTools
    {
        private const string Majuscules = "ABCDEFGHIJKLMNOPQRSTUVWXYZÀÂÄÇÉÈÊËÎÏÔÖÙÛÜ";
        private const string Minuscules = "abcdefghijklmnopqrstuvwxyzàâäçéèêëîïôöùûü";

        /// <summary>
        /// Nombre de judokas de la liste (0 sans liste)
        /// </summary>
        public static int CountJudokaXml(XmlDocument liste)
        {
            return liste?.SelectNodes("//judoka").Count ?? 0;
        }

        /// <summary>
        /// Texte de recherche nettoyé : sans espaces superflus ni guillemets
        /// </summary>
        public static string traiteChaine(string chaine)
        {
            return Regex.Replace((chaine ?? "").Replace("\"", ""), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Requête XPath des judokas dont le nom, le prénom ou la licence contient chaque mot de l'expression (sans tenir compte de la casse)
        /// </summary>
        public static string getRequeteXpath(string expression)
        {
            string[] mots = traiteChaine(expression).ToLower().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (mots.Length == 0)
            {
                return "//judoka";
            }
            return "//judoka[" + string.Join(" and ", mots.Select(m => "(" + string.Join(" or ", new[] { "@nom", "@prenom", "@licence" }
                .Select(a => "contains(translate(" + a + ",'" + Majuscules + "','" + Minuscules + "'),\"" + m + "\")")) + ")")) + "]";
        }

        public static XmlNodeList RechercheXml(XmlDocument liste, string requete)
        {
            return liste.SelectNodes(requete);
        }
    }
}
