using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Comité (département), rattaché à une ligue et à un secteur ; la clé est id et ligue.
    /// Elément "comite" (ID, code, ligue, secteur en attributs ; nom en élément)
    /// </summary>
    public partial class Comite
    {
        public string id { get; set; }
        public string code { get; set; }
        public string ligue { get; set; }
        public string secteur { get; set; }
        public string nom { get; set; }

        public void LoadXml(XElement xcomite)
        {
            id = XMLTools.LectureString(xcomite.Attribute("ID"));
            if (string.IsNullOrEmpty(id))
            {
                id = XMLTools.LectureString(xcomite.Attribute("id"));
            }
            code = XMLTools.LectureString(xcomite.Attribute("code"));
            ligue = XMLTools.LectureString(xcomite.Attribute("ligue"));
            secteur = XMLTools.LectureString(xcomite.Attribute("secteur"));
            // Le nom est lu en élément, à défaut en attribut
            nom = XMLTools.LectureString(xcomite.Element("nom"));
            if (string.IsNullOrWhiteSpace(nom))
            {
                nom = XMLTools.LectureString(xcomite.Attribute("nom"));
            }
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("comite");
            xe.SetAttributeValue("ID", id);
            xe.SetAttributeValue("code", code);
            xe.SetAttributeValue("ligue", ligue);
            xe.SetAttributeValue("secteur", secteur);
            xe.Add(new XElement("nom", nom));
            return xe;
        }

        public override string ToString()
        {
            return nom;
        }
    }
}
