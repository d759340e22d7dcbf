using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace AppGestion.noyau.LectureFile
{
    /// <summary>
    /// Compétition proposée par l'extranet pour une structure
    /// </summary>
    public class Event
    {
        public string id { get; set; }
        public string nom { get; set; }
        public DateTime date { get; set; }
    }

    public static class LectureEvent
    {
        /// <summary>
        /// Compétitions de la réponse de ApiTools.GetCompetitionsAsync (éléments "competition", attributs id, nom, date) ;
        /// une liste vide quand l'appel a échoué (document null).
        /// </summary>
        public static IList<Event> GetEventsFromCompetitions(XmlDocument doc)
        {
            IList<Event> events = new List<Event>();
            if (doc == null)
            {
                return events;
            }
            foreach (XmlElement element in doc.GetElementsByTagName("competition"))
            {
                DateTime date;
                DateTime.TryParse(element.GetAttribute("date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                events.Add(new Event { id = element.GetAttribute("id"), nom = element.GetAttribute("nom"), date = date });
            }
            return events;
        }
    }
}
