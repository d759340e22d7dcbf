/*
 * Describes a belt level: name, an order kept as a string, a remote id and two colours. It
 * converts to and from a "ceinture" XML element, and ToXml and LoadXml use the same attribute
 * names, so an exported element can be read back. ToString returns the name for display.
 */
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    public class Ceintures
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string ordre { get; set; }
        public string remoteId { get; set; }

        public string couleur1 { get; set; }

        public string couleur2 { get; set; }

        public override string ToString()
        {
            return nom;
        }

        public XElement ToXml()
        {
            XElement xbranche = new XElement("ceinture");
            xbranche.SetAttributeValue("id", id.ToString());
            // nom and ordre must be non-null because ToString is called on them. A null remoteId
            // or colour simply leaves that attribute out.
            xbranche.SetAttributeValue("nom", nom.ToString());
            xbranche.SetAttributeValue("ordre", ordre.ToString());
            xbranche.SetAttributeValue("remoteId", remoteId);
            xbranche.SetAttributeValue("couleur1", couleur1);
            xbranche.SetAttributeValue("couleur2", couleur2);
            return xbranche;
        }

        public void LoadXml(XElement xinfo)
        {
            id = XMLTools.LectureInt(xinfo.Attribute("id"));
            remoteId = XMLTools.LectureString(xinfo.Attribute("remoteId"));
            nom = XMLTools.LectureString(xinfo.Attribute("nom"));
            ordre = XMLTools.LectureString(xinfo.Attribute("ordre"));
            couleur1 = XMLTools.LectureString(xinfo.Attribute("couleur1"));
            couleur2 = XMLTools.LectureString(xinfo.Attribute("couleur2"));
        }
    }
}
