/*
 * Keeps the competitions and the individual and team events received from the server, merged by
 * id. Each time events are read, it rebuilds the matching view list from the merged events.
 */
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Organisation;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Compétitions et épreuves (message ORGANISATION)
    /// </summary>
    public class DonneesOrganisation
    {
        public Liste<Competition> Competitions { get; } = new Liste<Competition>();
        public Liste<Epreuve> Epreuves { get; } = new Liste<Epreuve>();
        public Liste<Epreuve_Equipe> EpreuveEquipes { get; } = new Liste<Epreuve_Equipe>();
        public Liste<vue_epreuve> vepreuves { get; } = new Liste<vue_epreuve>();
        public Liste<vue_epreuve_equipe> vepreuves_equipe { get; } = new Liste<vue_epreuve_equipe>();

        /// <summary>
        /// La première compétition lue devient la compétition en cours de DC
        /// </summary>
        public void lecture_competitions(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(Competitions, element, "competition", o => o.id);
            // The first element of the merged list is taken, and it may be one held from an
            // earlier read. If the list is empty, the current DC.competition is kept.
            DC.competition = Competitions.FirstOrDefault() ?? DC.competition;
        }

        public void lecture_epreuves(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(Epreuves, element, "epreuve", o => o.id);
            // The view list is cleared and refilled under its SyncRoot lock, so code that also
            // takes this lock never sees the list half rebuilt. Every view is created anew rather
            // than merged.
            using (TimedLock.Lock(vepreuves.SyncRoot))
            {
                vepreuves.Clear();
                vepreuves.AddRange(Epreuves.Select(o => new vue_epreuve(o)));
            }
        }

        public void lecture_epreuves_equipe(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(EpreuveEquipes, element, "epreuve_equipe", o => o.id);
            // Runs the same rebuild for the team event views, under the team view list's own lock.
            using (TimedLock.Lock(vepreuves_equipe.SyncRoot))
            {
                vepreuves_equipe.Clear();
                vepreuves_equipe.AddRange(EpreuveEquipes.Select(o => new vue_epreuve_equipe(o)));
            }
        }
    }
}
