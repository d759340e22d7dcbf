/*
 * Holds the settings of a team event and copies them to and from one XML element, with one
 * attribute per property. LoadXml reads the attributes into the properties and ToXml writes the
 * same attributes back, so the two methods must use the same attribute names and date pattern for
 * a saved element to load again unchanged.
 */
namespace AppGestion.noyau.model
{
    using System;
    using System.Xml.Linq;
    using global::Tools.Outils;

    public class Epreuve_Equipe
    {
        public int id { get; set; }
        public String libelle { get; set; }
        public int type { get; set; }
        public DateTime debut { get; set;}
        public DateTime fin { get; set; }
        public String remoteID { get; set; }
        public int competition { get; set; }

        ///OPTIONS
        public int ceintureMin { get; set; }
        public int ceintureMax { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        public int categorieAge { get; set; }
        public int epreuveRef { get; set; }

        public void LoadXml(XElement xrencontre)
        {
            // Every integer read passes 0 to LectureInt as the default, and each date read passes
            // DateTime.Now.
            id = XMLTools.LectureInt(xrencontre.Attribute("id"), 0);
            libelle = XMLTools.LectureString(xrencontre.Attribute("libelle"));
            type = XMLTools.LectureInt(xrencontre.Attribute("type"), 0);
            // Dates use the "ddMMyyyy" pattern that ToXml writes: day 5 of month 3 gives "05",
            // then "03", then the four year digits, with no separators.
            debut = XMLTools.LectureDate(xrencontre.Attribute("debut"), "ddMMyyyy", DateTime.Now);
            fin = XMLTools.LectureDate(xrencontre.Attribute("fin"), "ddMMyyyy", DateTime.Now);
            remoteID = XMLTools.LectureString(xrencontre.Attribute("remoteID"));
            competition = XMLTools.LectureInt(xrencontre.Attribute("competition"), 0);
            categorieAge = XMLTools.LectureInt(xrencontre.Attribute("categorieAge"), 0);
            // The belt bounds are stored under the attribute names gradeMin and gradeMax rather
            // than the property names, and ToXml writes the same two names.
            ceintureMin = XMLTools.LectureInt(xrencontre.Attribute("gradeMin"), 0);
            ceintureMax = XMLTools.LectureInt(xrencontre.Attribute("gradeMax"), 0);
            anneeMin = XMLTools.LectureInt(xrencontre.Attribute("anneeMin"), 0);
            anneeMax = XMLTools.LectureInt(xrencontre.Attribute("anneeMax"), 0);
            epreuveRef = XMLTools.LectureInt(xrencontre.Attribute("epreuveRef"), 0);
        }

        public XElement ToXml()
        {
            // LoadXml never checks the element name, so any element carrying these attributes
            // loads, not only "epreuve_equipe".
            XElement equipe = new XElement("epreuve_equipe");
            equipe.SetAttributeValue("id", id);
            equipe.SetAttributeValue("libelle", libelle);
            equipe.SetAttributeValue("type", type);
            equipe.SetAttributeValue("debut", debut.ToString("ddMMyyyy"));
            equipe.SetAttributeValue("fin", fin.ToString("ddMMyyyy"));
            equipe.SetAttributeValue("remoteID", remoteID);
            equipe.SetAttributeValue("competition", competition);
            equipe.SetAttributeValue("categorieAge", categorieAge);
            equipe.SetAttributeValue("gradeMin", ceintureMin);
            equipe.SetAttributeValue("gradeMax", ceintureMax);
            equipe.SetAttributeValue("anneeMin", anneeMin);
            equipe.SetAttributeValue("anneeMax", anneeMax);
            equipe.SetAttributeValue("epreuveRef", epreuveRef);
            return equipe;
        }
    }
}
