/*
 * Links a judoka to an event with state, ranking, series, observation and points, and exports that
 * link as XML.
 */
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    public class EpreuveJudoka
    {
        public int epreuve { get; set; }
        public int judoka { get; set; }
        public int etat { get; set; }
        public int classement { get; set; }
        public int id { get; set; }
        public int serie { get; set; }
        public int serie2 { get; set; }
        public int observation { get; set; }
        public int points { get; set; }

        /// <summary>
        /// Every field is written as an attribute holding its integer text, so classement 3 becomes
        /// classement="3"; the id is included, so the element carries the row's own key as well as
        /// both links.
        /// </summary>
        public XElement ToXml()
        {
            XElement t = new XElement("epreuvejudoka");
            t.SetAttributeValue("id", id.ToString());
            t.SetAttributeValue("judoka", judoka.ToString());
            t.SetAttributeValue("classement", classement.ToString());
            t.SetAttributeValue("serie", serie.ToString());
            t.SetAttributeValue("serie2", serie2.ToString());
            t.SetAttributeValue("etat", etat.ToString());
            t.SetAttributeValue("epreuve", epreuve.ToString());
            t.SetAttributeValue("observation", observation.ToString());
            t.SetAttributeValue("points", points.ToString());
          
            return t;
        }
    }
}
