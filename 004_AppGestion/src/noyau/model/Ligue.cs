/*
 * Reads and writes a league. On reading it accepts both the ID and id spellings of the key, and
 * names given either as child elements or as attributes. On writing it always puts ID as an
 * attribute and the two names as elements.
 */
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Ligue (région). Elément "ligue" (ID, code en attributs ; nom, nomCourt en éléments)
    /// </summary>
    public partial class Ligue
    {
        public string id { get; set; }
        public string code { get; set; }
        public string nom { get; set; }
        public string nomCourt { get; set; }

        public void LoadXml(XElement xligue)
        {
            id = XMLTools.LectureString(xligue.Attribute("ID"));
            // The lowercase id is tried only when ID is missing or empty. An ID made only of
            // spaces is kept as it is.
            if (string.IsNullOrEmpty(id))
            {
                id = XMLTools.LectureString(xligue.Attribute("id"));
            }
            code = XMLTools.LectureString(xligue.Attribute("code"));
            // Les noms sont lus en éléments, à défaut en attributs
            nom = XMLTools.LectureString(xligue.Element("nom"));
            // Names are tested with IsNullOrWhiteSpace, so a blank nom element also falls back to
            // the nom attribute.
            if (string.IsNullOrWhiteSpace(nom))
            {
                nom = XMLTools.LectureString(xligue.Attribute("nom"));
            }
            nomCourt = XMLTools.LectureString(xligue.Element("nomCourt"));
            if (string.IsNullOrWhiteSpace(nomCourt))
            {
                nomCourt = XMLTools.LectureString(xligue.Attribute("nomCourt"));
            }
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("ligue");
            xe.SetAttributeValue("ID", id);
            xe.SetAttributeValue("code", code);
            // A null nom or nomCourt still produces an empty element here, whereas a null
            // attribute value is simply dropped.
            xe.Add(new XElement("nom", nom));
            xe.Add(new XElement("nomCourt", nomCourt));
            return xe;
        }

        public override string ToString()
        {
            return nom;
        }
    }
}
