/*
 * Turns a country into a "pays" element whose attributes mirror the properties one for one, and
 * shows the country as text by its nom.
 */
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Pays ; les judokas le désignent par son code numérique. Elément "pays"
    /// </summary>
    public partial class Pays
    {
        public int id { get; set; }
        public int code { get; set; }
        public string abr2 { get; set; }
        public string abr3 { get; set; }
        public string AbrF { get; set; }
        public string nom { get; set; }

        /// <summary>
        /// The key is written as ID, in uppercase. Null abbreviations or a null nom are left out as
        /// attributes rather than written empty.
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("pays");
            xe.SetAttributeValue("ID", id);
            xe.SetAttributeValue("code", code);
            xe.SetAttributeValue("abr2", abr2);
            xe.SetAttributeValue("abr3", abr3);
            xe.SetAttributeValue("AbrF", AbrF);
            xe.SetAttributeValue("nom", nom);
            return xe;
        }

        public override string ToString()
        {
            return nom;
        }
    }
}
