using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Tools.Outils
{
    /// <summary>
    /// Lecture des attributs XML avec valeur par défaut quand l'attribut manque ou n'a pas le format attendu
    /// </summary>
    public static class XMLTools
    {
        public static string LectureString(XAttribute attribut)
        {
            return attribut?.Value ?? "";
        }

        public static string LectureString(XElement element)
        {
            return element?.Value ?? "";
        }

        /// <summary>
        /// "true" (toute casse) ou "1" : vrai ; sinon faux
        /// </summary>
        public static bool LectureBool(XAttribute attribut)
        {
            string v = LectureString(attribut).Trim();
            return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static int LectureInt(XAttribute attribut, int defaut = 0)
        {
            return LectureInt(attribut?.Value, defaut);
        }

        public static int LectureInt(XmlAttribute attribut, int defaut = 0)
        {
            return LectureInt(attribut?.Value, defaut);
        }

        private static int LectureInt(string valeur, int defaut)
        {
            return int.TryParse(valeur, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaut;
        }

        /// <summary>
        /// Entier, ou null si l'attribut manque ou n'est pas un entier
        /// </summary>
        public static int? LectureNullableInt(XAttribute attribut)
        {
            return int.TryParse(attribut?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : null;
        }

        /// <summary>
        /// Réel écrit avec un point ou une virgule
        /// </summary>
        public static double LectureDouble(XAttribute attribut, double defaut)
        {
            return double.TryParse(attribut?.Value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : defaut;
        }

        /// <summary>
        /// Date au format donné (ex : "ddMMyyyy")
        /// </summary>
        public static DateTime LectureDate(XAttribute attribut, string format, DateTime defaut = default)
        {
            return LectureDate(attribut?.Value, format, defaut);
        }

        public static DateTime LectureDate(XmlAttribute attribut, string format, DateTime defaut = default)
        {
            return LectureDate(attribut?.Value, format, defaut);
        }

        public static DateTime LectureDate(string valeur, string format, DateTime defaut = default)
        {
            return DateTime.TryParseExact(valeur?.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : defaut;
        }

        /// <summary>
        /// Heure du jour au format donné (ex : "HHmmss"), 0 si absente ou invalide
        /// </summary>
        public static TimeSpan LectureTime(XAttribute attribut, string format)
        {
            return LectureDate(attribut, format, DateTime.MinValue).TimeOfDay;
        }

        /// <summary>
        /// Poids écrit avec un point ou une virgule, partie entière (0 si invalide)
        /// </summary>
        public static int LecturePoids(string valeur)
        {
            return double.TryParse(valeur?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? (int)v : 0;
        }

        public static XmlDocument ToXmlDocument(this XDocument document)
        {
            XmlDocument resultat = new XmlDocument();
            using (XmlReader lecteur = document.CreateReader())
            {
                resultat.Load(lecteur);
            }
            return resultat;
        }

        public static XDocument ToXDocument(this XmlDocument document)
        {
            using (XmlNodeReader lecteur = new XmlNodeReader(document))
            {
                return XDocument.Load(lecteur);
            }
        }
    }
}
