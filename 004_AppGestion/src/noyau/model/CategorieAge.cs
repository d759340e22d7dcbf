/*
 * Age category covering birth years anneeMin to anneeMax. LoadXml reads the attributes of a
 * categorieAge element, and ToXml writes the same six attributes back under the same names, so an
 * element written by ToXml loads back to the same values.
 */
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Catégorie d'âge (années de naissance anneeMin à anneeMax). Elément "categorieAge"
    /// </summary>
    public partial class CategorieAge
    {
        public int id { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        public int ordre { get; set; }
        public string nom { get; set; }
        public string remoteId { get; set; }

        public void LoadXml(XElement xcate)
        {
            id = XMLTools.LectureInt(xcate.Attribute("id"));
            nom = XMLTools.LectureString(xcate.Attribute("nom"));
            remoteId = XMLTools.LectureString(xcate.Attribute("remoteId"));
            anneeMin = XMLTools.LectureInt(xcate.Attribute("anneeMin"));
            anneeMax = XMLTools.LectureInt(xcate.Attribute("anneeMax"));
            ordre = XMLTools.LectureInt(xcate.Attribute("ordre"));
        }

        /// <summary>
        /// SetAttributeValue leaves out an attribute whose value is null, so a null nom or remoteId
        /// is not written at all.
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("categorieAge");
            xe.SetAttributeValue("id", id);
            xe.SetAttributeValue("nom", nom);
            xe.SetAttributeValue("remoteId", remoteId);
            xe.SetAttributeValue("anneeMin", anneeMin);
            xe.SetAttributeValue("anneeMax", anneeMax);
            xe.SetAttributeValue("ordre", ordre);
            return xe;
        }

        /// <summary>
        /// Lists and combo boxes that show the object directly display its name.
        /// </summary>
        public override string ToString()
        {
            return nom;
        }
    }
}
