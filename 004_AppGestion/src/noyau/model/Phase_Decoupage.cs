/*
 * Maps one phase's three integer split settings (finales, tableau, poule) to and from a
 * "phasedecoupage" XML element. LoadXml fills the properties from attributes, and ToXml writes
 * them back under the same attribute names, so the two methods round-trip each other.
 */
using System.Data.Entity;
using Tools.Outils;
using System.Windows;
using AppGestion.Controles;
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    public class Phase_Decoupage
    {

        public int id
        { get; set; }

        public int phase
        { get; set; }

        public int decoupage_finales
        { get; set; }

        public int decoupage_tableau
        { get; set; }

        public int decoupage_poule
        { get; set; }

        /// <summary>
        /// Each value comes from a same-named attribute, apart from the three split settings, which
        /// are read from finales, tableau and poule. A missing or unreadable attribute yields 0.
        /// </summary>
        public void LoadXml(XElement xinfo)
        {
            id = XMLTools.LectureInt(xinfo.Attribute("id"), 0);
            phase = XMLTools.LectureInt(xinfo.Attribute("phase"), 0);
            decoupage_finales = XMLTools.LectureInt(xinfo.Attribute("finales"), 0);
            decoupage_tableau = XMLTools.LectureInt(xinfo.Attribute("tableau"), 0);
            decoupage_poule = XMLTools.LectureInt(xinfo.Attribute("poule"), 0);
        }
        public XElement ToXml()
        {
            XElement nodePhase = new XElement("phasedecoupage");
            // The element also carries a phasedecoupage attribute equal to id, which LoadXml does
            // not read back.
            nodePhase.SetAttributeValue("phasedecoupage", id);
            nodePhase.SetAttributeValue("id", id);
            nodePhase.SetAttributeValue("phase", phase);
            nodePhase.SetAttributeValue("finales", decoupage_finales);
            nodePhase.SetAttributeValue("poule", decoupage_poule);
            nodePhase.SetAttributeValue("tableau", decoupage_tableau);

            return nodePhase;
        }

    }
}
