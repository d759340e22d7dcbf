/*
 * Builds a flat copy of a participant's draw, placement and score fields, adding an etat value
 * read from the shared judoka view list. That list is searched under a timed lock on its SyncRoot.
 * In team competitions the search matches on the team instead of the judoka.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System.Linq;
using Tools.Outils;

namespace AppGestion.noyau.Struct
{
    public class ParticipantStruct
    {
        public ParticipantStruct()
        {
        }

        public ParticipantStruct(Participant p)
        {
            vue_judoka j = null;
            // The lock is held across both searches, so other code that locks the same SyncRoot
            // cannot change the list between them.
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
            {
                j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == p.judoka);
                // In team competitions p.judoka is compared with the view rows' equipe field, and
                // the first matching row replaces the result of the id search.
                if (DialogControleur.DC.competition.IsEquipe())
                    j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == p.judoka);
            }
            judoka = p.judoka;
            phase = p.phase;
            ranking = p.ranking;
            classementAvant = p.classementAvant;
            classementFinal = p.classementFinal;
            qualifie = p.qualifie;
            position = p.position;
            ordreTirage = p.ordreTirage;
            poule = p.poule;
            positionOriginal = p.positionOriginal;
            nbVictoires = p.nbVictoires;
            nbVictoiresInd = p.nbVictoiresInd;
            cumulPoints = p.cumulPoints;
            cumulPointsGRCH = p.cumulPointsGRCH;
            // When no row matched, etat is 0.
            etat = j?.etat ?? 0;
        }

        public int judoka { get; set; }
        public int phase { get; set; }
        public int ranking { get; set; }
        public int classementAvant { get; set; }
        public int classementFinal { get; set; }
        public bool qualifie { get; set; }
        public int position { get; set; }
        public int ordreTirage { get; set; }
        public int poule { get; set; }
        public int positionOriginal { get; set; }
        public int nbVictoires { get; set; }

        public int nbVictoiresInd { get; set; }

        public int cumulPoints { get; set; }

        public int cumulPointsGRCH { get; set; }

        public int etat { get; set; }
    }
}
