/*
 * Maps a sector's id, name and short name to and from a "secteur" XML element. LoadXml accepts the
 * names either as child elements or as attributes, while ToXml always writes them as child
 * elements with the id as an ID attribute.
 */
using System.Data.Entity;
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    public class Secteur
    {
        public string id
        { get; set; }

        public string nom
        { get; set; }

        public string nomCourt
        { get; set; }
        /// <summary>
        /// The child element is preferred for each name, and a blank or missing element falls back
        /// to the attribute of the same name.
        /// </summary>
        public void LoadXml(XElement xsecteur)
        {
            id = XMLTools.LectureString(xsecteur.Attribute("ID"));
            nom = XMLTools.LectureString(xsecteur.Element("nom"));
            if (string.IsNullOrWhiteSpace(nom))
            {
                nom = XMLTools.LectureString(xsecteur.Attribute("nom"));
            }
            nomCourt = XMLTools.LectureString(xsecteur.Element("nomCourt"));
            if (string.IsNullOrWhiteSpace(nomCourt))
            {
                nomCourt = XMLTools.LectureString(xsecteur.Attribute("nomCourt"));
            }
        }
        /// <summary>
        /// id and nom must be non-null, since ToString is called on both. A null nomCourt is
        /// written as an empty element.
        /// </summary>
        public XElement ToXml()
        {
            XElement rencElt = new XElement("secteur");
            rencElt.SetAttributeValue("ID", id.ToString());
            rencElt.Add(new XElement("nom", nom.ToString()));
            rencElt.Add(new XElement("nomCourt", nomCourt == null ? "" : nomCourt.ToString()));
            return rencElt;
        }

    }
}
