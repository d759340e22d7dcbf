/*
 * Assigns each participant of a phase to a numbered pool place and returns a map from judoka id to
 * place. LanceTirage orders and numbers the participants through the base class. It then either
 * derives places from each participant's serie2 value, or asks TiragePlacementPoule.Decoupe for a
 * split, retrying with new orders and a lower limit until a split is found. The groups it gets are
 * matched, largest first, against the per-pool place lists built by CalculePlacesPoule.
 */
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.Tirage.Poule
{
    public class TiragePoule : TirageAuSort, ITirageAuSort
    {
        public TiragePoule(ICollection<Participant> participants, Phase phase, OutilsTools.MontreInformation2 MI, EchelonEnum? ecartement_choisi, JudoEntities DC) : base(participants, phase, MI, ecartement_choisi, DC)
        {
        }

        /// <summary>
        /// Returns judoka id → place. Side effects: _participants is reordered and every
        /// ordreTirage is rewritten as 1..n. In the serie2 mode, phase.nbPoules is also
        /// overwritten.
        /// </summary>
        public IDictionary<int, int> LanceTirage(EchelonEnum? ecartement_choisi, Phase phase)
        {
            if (_mt != null)
                _mt.Invoke(true, "début du tirage");

            // Numbering follows the order OrdonnerList returns, so its first participant gets
            // ordreTirage 1.
            _participants = OrdonnerList();

            int nbjudoka = _participants.Count();

            int numero = 0;
            foreach (var job in _participants)
            {
                job.ordreTirage = ++numero;
            }

            // A null ecartement_choisi falls back to INTERVALLEPOULE, but Decoupe still receives
            // the raw nullable value.
            var choix = EchelonEnum.INTERVALLEPOULE;

            if (ecartement_choisi != null)
                choix = (EchelonEnum)ecartement_choisi;

            IDictionary<int, int> req;

            if (choix == EchelonEnum.POULEPLACECLASSEMENT)
            {
                req = PoulePlaceClassement(phase);
            }
            else
            {
                // x is the limit handed to Decoupe, starting at 7. y counts retries at the current
                // x.
                int x = 7;
                int y = 0;
                bool end = false;
                List<TiragePlacementPoule> Taops = new List<TiragePlacementPoule>();
                // Each pass starts over from one group holding every participant. The loop ends
                // only when Decoupe returns a non-null list.
                while (!end)
                {
                    end = true;
                    Taops.Clear();
                    TiragePlacementPoule opl = new TiragePlacementPoule();
                    foreach (TirageParticipant pl in _participants)
                    {
                        opl.Participants.Add(pl);
                    }
                    Taops.Add(opl);

                    App.DoEvents();

                    List<TiragePlacementPoule> lttpp = new List<TiragePlacementPoule>();

                    foreach (TiragePlacementPoule tiragePP in Taops)
                    {

                        IList<TiragePlacementPoule> L = tiragePP.Decoupe(ecartement_choisi, x, phase.nbPoules);
                        // On failure the order is redrawn and renumbered up to 50 times at the
                        // same x. The next failure instead resets y and lowers x by one, so x goes
                        // 7, 6, 5… until a split succeeds.
                        if (L == null)
                        {
                            end = false;
                            if (y < 50)
                            {
                                _participants = OrdonnerList();
                                numero = 0;
                                foreach (var job in _participants) job.ordreTirage = ++numero;
                                y++;
                            }
                            else
                            {
                                y = 0;
                                x--;
                            }
                            // The break abandons this pass so it restarts from a single full
                            // group.
                            break;
                        }
                        foreach (var i in L)
                        {
                            lttpp.Add(i);
                        }

                    }
                    Taops.Clear();
                    Taops = lttpp;
                }

                req = new Dictionary<int, int>();

                IDictionary<int, List<int>> listp = CalculePlacesPoule(nbjudoka, phase.nbPoules);

                // Groups are consumed largest first, one per pool key, in the key order of listp,
                // which is the order in which CalculePlacesPoule first met each pool number.
                Taops = Taops.OrderByDescending(o => o.Participants.Count()).ToList();
                foreach(int numpoule in listp.Keys)
                {
                    TiragePlacementPoule tiragePP = Taops.ElementAt(0);
                    Taops.RemoveAt(0);
                    y = 0;
                    // The pool's places go in list order to the group's participants by index. A
                    // judoka already present in req keeps the first place it got.
                    foreach(int place in listp[numpoule])
                    {
                        if(!req.ContainsKey(tiragePP.Participants.ElementAt(y).judoka))
                        {
                            req.Add(tiragePP.Participants.ElementAt(y).judoka,place);
                        }
                        y++;
                    }
                }

            }
            return req;
        }

        /// <summary>
        /// Treats each distinct serie2 value, sorted ascending, as one pool and sets phase.nbPoules
        /// to their count. Within a pool, the i-th matching participant in _participants order gets
        /// CalculePosition(value, i, count). For example, serie2 values {1, 2} give 2 pools.
        /// </summary>
        private IDictionary<int, int> PoulePlaceClassement(Phase phase)
        {
            IDictionary<int, int> resultat = new Dictionary<int, int>();
            var listplacepoule = _participants.Select(o => o.serie2).OrderBy(o => o).Distinct().ToList();
            phase.nbPoules = listplacepoule.Count;

            foreach (var place in listplacepoule)
            {
                int i = 0;
                foreach (var participant in _participants.Where(o => o.serie2 == place))
                {
                    if (!resultat.ContainsKey(participant.judoka))
                        resultat.Add(participant.judoka, OutilsTirageCalcul.CalculePosition(place, i, listplacepoule.Count));
                    i++;
                }
               
            }
            return resultat;
        }

        /// <summary>
        /// Builds the list of used places grouped by pool number. FormatPoules sizes a grid of
        /// fp.nbpoules × fp.tailleComplet places, then the nbPlaces − nbjudoka surplus places are
        /// removed.
        /// </summary>
        private IDictionary<int,List<int>> CalculePlacesPoule(int nbjudoka, int nbPoules)
        {
            FormatPoules fp = new FormatPoules();
            fp.CalculeTaillePoules(nbjudoka, nbPoules);

            int nbPlaces = fp.nbpoules * fp.tailleComplet;
            
            List<int> lplaces = new List<int>();
            for (int x = 1; x <= nbPlaces; x++)
            {
                lplaces.Add(x);
            }

            for (int i = 0; i < (nbPlaces - nbjudoka); i++)
            {
                // The tested value equals ceil(nbjudoka / nbPoules) for positive inputs and does
                // not change inside the loop. When it is even, places are removed upward starting
                // at nbPlaces − nbPoules + 1: 10 judokas, 3 pools and 12 places removes 10 and 11.
                // When it is odd, the highest places are dropped: 7 judokas, 3 pools and 9 places
                // removes 9, then 8.
                if ((Math.Floor(((nbjudoka - 1.0) / nbPoules)) + 1) % 2 == 0)
                {
                    lplaces.Remove((nbPlaces - nbPoules) + i + 1);
                }
                else
                {
                    lplaces.RemoveAt(lplaces.Count() - 1);
                }
            }


            // Pool numbers come from CalculeNumeroPoule, and keys are created in order of first
            // appearance.
            IDictionary<int, List<int>> parPoules = new Dictionary<int, List<int>>();
            foreach (int place in lplaces)
            {
                int numeroPoule = OutilsTirageCalcul.CalculeNumeroPoule(place, nbPoules);
                if (!parPoules.ContainsKey(numeroPoule))
                {
                    parPoules.Add(numeroPoule,new List<int>());
                }
                parPoules[numeroPoule].Add(place);
            }

            return parPoules;
        }
    }
}
