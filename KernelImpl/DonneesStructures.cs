/*
 * Keeps the clubs, committees, sectors, leagues and countries received from the server, merging
 * each kind into its own list through LectureXml.Fusionne with a key chosen per kind. The separate
 * Lecture methods instead return freshly read lists and leave the stored ones untouched.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using KernelImpl.Noyau.Structures;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Clubs, comités, secteurs, ligues et pays (message STRUCTURE)
    /// </summary>
    public class DonneesStructures
    {
        public Liste<Club> Clubs { get; } = new Liste<Club>();
        public Liste<Comite> Comites { get; } = new Liste<Comite>();
        public Liste<Secteur> Secteurs { get; } = new Liste<Secteur>();
        public Liste<Ligue> Ligues { get; } = new Liste<Ligue>();
        public Liste<Pays> LesPays { get; } = new Liste<Pays>();

        public void lecture_clubs(XElement element)
        {
            LectureXml.Fusionne(Clubs, element, "club", o => o.id);
        }

        /// <summary>
        /// Un comité est identifié par son id et sa ligue
        /// </summary>
        public void lecture_comites(XElement element)
        {
            // The key joins id and ligue with a bar, so committee 12 of league 3 is keyed "12|3",
            // and the same id under another league stays a separate entry.
            LectureXml.Fusionne(Comites, element, "comite", o => o.id + "|" + o.ligue);
        }

        public void lecture_secteurs(XElement element)
        {
            LectureXml.Fusionne(Secteurs, element, "secteur", o => o.id);
        }

        public void lecture_ligues(XElement element)
        {
            LectureXml.Fusionne(Ligues, element, "ligue", o => o.id);
        }

        public void lecture_pays(XElement element)
        {
            // Countries are matched on code rather than on id, so two entries that share a code
            // merge into one.
            LectureXml.Fusionne(LesPays, element, "pays", o => o.code);
        }

        public IList<Club> LectureClubs(XElement element, OutilsTools.MontreInformation1 MI)
        {
            // MI is handed to LectureXml.Lire as it is. The result is a new list, and the stored
            // Clubs list is not changed.
            return LectureXml.Lire<Club>(element, "club", MI);
        }

        public IList<Comite> LectureComites(XElement element, OutilsTools.MontreInformation1 MI)
        {
            return LectureXml.Lire<Comite>(element, "comite", MI);
        }

        public IList<Ligue> LectureLigues(XElement element, OutilsTools.MontreInformation1 MI)
        {
            return LectureXml.Lire<Ligue>(element, "ligue", MI);
        }
    }
}
