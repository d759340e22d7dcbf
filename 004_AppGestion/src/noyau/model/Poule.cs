/*
 * Turns a pool of a phase into a "poule" element, writing each integer property as an attribute of
 * the same name.
 */
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Poule d'une phase. Elément "poule"
    /// </summary>
    public partial class Poule
    {
        public int id { get; set; }
        public int numero { get; set; }
        public int phase { get; set; }
        public int etat { get; set; }
        public int nbparticipant { get; set; }

        /// <summary>
        /// Integers are never null, so all five attributes are always present, zero included.
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("poule");
            xe.SetAttributeValue("id", id);
            xe.SetAttributeValue("numero", numero);
            xe.SetAttributeValue("phase", phase);
            xe.SetAttributeValue("etat", etat);
            xe.SetAttributeValue("nbparticipant", nbparticipant);
            return xe;
        }
    }
}
