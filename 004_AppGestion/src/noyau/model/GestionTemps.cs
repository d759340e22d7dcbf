/*
 * Holds the timing settings for one age category and sex: fight time, recovery time, the
 * score-related times, golden score time and final recovery time. LoadXml and ToXml map the
 * properties to attributes, several of which use names that differ from the property names. Both
 * methods must use the same names for a saved element to load again.
 */
namespace AppGestion.noyau.model
{
    using System;
    using System.Xml.Linq;
    using global::Tools.Outils;

    public class GestionTemps
    {
        public int CateAge { get; set; }
        public bool sexe { get; set; }
        public int tempsCombat { get; set; }
        public int tempsRecuperation { get; set; }
        public int tempsHippon { get; set; }
        public int tempsWazaAri { get; set; }
        public int tempsYuko { get; set; }
        public int goldenScore { get; set; }
        public string discipline { get; set; }
        public int tempsRecupFinal { get; set; }

        public void LoadXml(XElement xgestion)
        {
            CateAge = XMLTools.LectureInt(xgestion.Attribute("cateAge"), 0);
            // sexe is true only when the attribute reads as 1. Any other value, including the
            // default 0, gives false, and ToXml writes "1" or "0" to match.
            sexe = (XMLTools.LectureInt(xgestion.Attribute("sexe"), 0) == 1) ? true : false;
            // The attribute names tempsCombats, tempsRecup, tempsWaza and tempsGolden differ from
            // their properties and must match ToXml.
            tempsCombat = XMLTools.LectureInt(xgestion.Attribute("tempsCombats"), 0);
            tempsRecuperation = XMLTools.LectureInt(xgestion.Attribute("tempsRecup"), 0);
            tempsHippon = XMLTools.LectureInt(xgestion.Attribute("tempsHippon"), 0);
            tempsWazaAri = XMLTools.LectureInt(xgestion.Attribute("tempsWaza"), 0);
            tempsYuko = XMLTools.LectureInt(xgestion.Attribute("tempsYuko"), 0);
            goldenScore = XMLTools.LectureInt(xgestion.Attribute("tempsGolden"), 0);
            discipline = XMLTools.LectureString(xgestion.Attribute("discipline"));
            tempsRecupFinal = XMLTools.LectureInt(xgestion.Attribute("tempsRecupFinal"), 0);
        }

        public XElement ToXml()
        {
            XElement xgestion = new XElement("gestionTemps");
            xgestion.SetAttributeValue("cateAge", CateAge.ToString());
            xgestion.SetAttributeValue("sexe", (sexe) ? "1" : "0");
            xgestion.SetAttributeValue("tempsCombats", tempsCombat.ToString());
            xgestion.SetAttributeValue("tempsRecup", tempsRecuperation.ToString());
            xgestion.SetAttributeValue("tempsHippon", tempsHippon.ToString());
            xgestion.SetAttributeValue("tempsWaza", tempsWazaAri.ToString());
            xgestion.SetAttributeValue("tempsYuko", tempsYuko.ToString());
            xgestion.SetAttributeValue("tempsGolden", goldenScore.ToString());
            // discipline is written as it is; if it is null, SetAttributeValue leaves the
            // attribute out.
            xgestion.SetAttributeValue("discipline", discipline);
            xgestion.SetAttributeValue("tempsRecupFinal", tempsRecupFinal.ToString());
            return xgestion;
        }
    }
}
