/*
 * Splits one draw table, a range of positions with its participants, into two half-tables and
 * decides which half each participant joins. Decoupe computes the two position ranges, then drains
 * this instance's participant list through a fixed order of passes: seeded participants, then
 * those with a serie2 value, then groups sharing Ecartement2 or Ecartement1, then everyone left.
 * Each pass removes a participant from _participants and hands it to PlaceParticipant, which
 * appends it to list1 or list2 through a cascade of rules switched on by how high regle is. The
 * halves are filled only if their sizes end within one of each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using Tools.Enum;
using AppGestion.noyau.Tools;

namespace AppGestion.noyau.Tirage.Tableau
{
    public class TiragePlacementTableau
    {
        /// <summary>
        /// Inclusive bounds: Decoupe counts _positionMax - _positionMin + 1 positions.
        /// </summary>
        private int _positionMin;
        private int _positionMax;
        private List<int> _positions;
        /// <summary>
        /// Participants still waiting to be placed; Decoupe removes every one of them, so after a
        /// call this list is empty whatever the result.
        /// </summary>
        private IList<TirageParticipant> _participants = new List<TirageParticipant>();
        /// <summary>
        /// Distinct Ecartement1 and Ecartement2 values, captured by Decoupe before any participant
        /// is removed, so the late passes of PlaceAutre still visit every value.
        /// </summary>
        private List<string> _ecartement1 = new List<string>();
        private List<string> _ecartement2 = new List<string>();

        public TiragePlacementTableau(int min, int max)
        {
            _positionMin = min;
            _positionMax = max;
        }

        /// <summary>
        /// With this constructor _positionMin and _positionMax stay 0.
        /// </summary>
        public TiragePlacementTableau(List<int> positions)
        {
            _positions = positions;
        }

        public int PositionMin
        {
            get { return _positionMin; }
        }

        public int PositionMax
        {
            get { return _positionMax; }
        }

        public List<int> Positions
        {
            get { return _positions; }
        }

        /// <summary>
        /// Returns the instance's own list, so participants added through it are the ones Decoupe
        /// distributes.
        /// </summary>
        public IList<TirageParticipant> Participants
        {
            get { return _participants; }
        }

        /// <summary>
        /// Returns the two half-tables with their participants, or null when the placement rules
        /// leave one half more than one participant larger than the other. regle is a level: 2 and
        /// above places seeded participants, 3 and above places serie2 participants, 4 and above
        /// balances Ecartement1, 7 and above also balances Ecartement2. serie_aleatoire decides
        /// whether seeding starts in a random half or always in the first.
        /// </summary>
        public IList<TiragePlacementTableau> Decoupe(EchelonEnum? ecartement_choisi, int regle, bool serie_aleatoire)
        {
            IList<TiragePlacementTableau> listTableaux = new List<TiragePlacementTableau>();

            int positionMin1 = _positionMin;
            // The first half gets the rounded-down half of the positions: 1..8 gives 1..4 and
            // 5..8, 1..7 gives 1..3 and 4..7, so the second half takes the odd extra position.
            int positionMax1 = _positionMin + (_positionMax - _positionMin + 1) / 2 - 1;
            TiragePlacementTableau tableau1 = new TiragePlacementTableau(positionMin1, positionMax1);

            int positionMin2 = _positionMin + (_positionMax - _positionMin + 1) / 2;
            int positionMax2 = _positionMax;
            TiragePlacementTableau tableau2 = new TiragePlacementTableau(positionMin2, positionMax2);

            listTableaux.Add(tableau1);
            listTableaux.Add(tableau2);

            // Captured here because the Place methods remove participants from _participants as
            // they go.
            _ecartement1 = _participants.Select(o => o.Ecartement1).Distinct().ToList();
            _ecartement2 = _participants.Select(o => o.Ecartement2).Distinct().ToList();


            IList<TirageParticipant> list1 = new List<TirageParticipant>();
            IList<TirageParticipant> list2 = new List<TirageParticipant>();

            // PlaceTeteSerie and the last tie-break in PlaceParticipant treat 1 as the first half
            // and any other value as the second.
            int demiTabDep = OutilsTirageCalcul.GetRandom(2, 1);

            if (regle >= 2)
                PlaceTeteSerie(serie_aleatoire ? demiTabDep : 1, ref list1, ref list2);

            if (regle >= 3)
                PlaceE1(demiTabDep, regle, ref list1, ref list2);

            PlaceAutre(demiTabDep, regle, ref list1, ref list2);

            // Checked after _participants is fully drained, so a null result still leaves this
            // instance without participants.
            if (list1.Count - list2.Count < -1 || list1.Count - list2.Count > 1)
                return null;

            foreach (TirageParticipant p in list1)
                tableau1._participants.Add(p);

            foreach (TirageParticipant p in list2)
                tableau2._participants.Add(p);

            return listTableaux;
        }


        /// <summary>
        /// Deals seeded participants in position order in the pattern A, B, B, A, A, B, B, A…,
        /// where A is demiTabDep. tabcpt starts at 1 so the first seed lands alone in A, and each
        /// later switch happens after two additions. With A = 1: seeds 1 and 2 go to different
        /// halves, 3 and 4 also split, and so on.
        /// </summary>
        private void PlaceTeteSerie(int demiTabDep, ref IList<TirageParticipant> list1, ref IList<TirageParticipant> list2)
        {
            int tabencours = demiTabDep;
            int tabcpt = 1;

            IList<TirageParticipant> listserie = _participants.Where(o => o.serie != 0).OrderBy(o => o.position).ToList();
            while (listserie.Count > 0)
            {
                TirageParticipant part = listserie.FirstOrDefault();
                listserie.RemoveAt(0);
                // Matched by judoka rather than by reference, so the placed participant leaves the
                // pending list and no later pass sees it again.
                _participants.Remove(_participants.FirstOrDefault(o => o.judoka == part.judoka));

                if (tabcpt == 2)
                {
                    tabcpt = 0;
                    tabencours = tabencours == 1 ? 2 : 1;
                }
                if (tabencours == 1)
                    list1.Add(part);
                else
                    list2.Add(part);
                tabcpt++;
            }
        }

        /// <summary>
        /// Places participants with no seed but a nonzero serie2, one serie2 value at a time, in
        /// position order within each value. Each is placed with serie2 = true so PlaceParticipant
        /// applies its serie2 rules first.
        /// </summary>
        private void PlaceE1(int demiTabDep, int regle, ref IList<TirageParticipant> list1, ref IList<TirageParticipant> list2)
        {
            IDictionary<TirageParticipant, bool> dicosens = new Dictionary<TirageParticipant, bool>();
            foreach (var ut in _participants.Where(o => o.serie == 0 && o.serie2 != 0))
                dicosens.Add(ut, false);

            IList<int> listSerie2 = _participants.Where(o => o.serie == 0 && o.serie2 != 0).Select(o => o.serie2).Distinct().ToList().Where(o => o != 0).ToList();

            foreach (var serie2 in listSerie2)
            {
                IList<TirageParticipant> listsort = new List<TirageParticipant>();
                foreach (var p in _participants.Where(o => o.serie2 == serie2).OrderBy(o => o.position))
                {
                    int count1 = list1.Count(o => o.Ecartement1 == p.Ecartement1);
                    int count2 = list2.Count(o => o.Ecartement1 == p.Ecartement1);

                    if (regle < 8)
                    {
                        // serie2 % 2 + 1 is the partner value: 1 pairs with 2, 2 pairs with 1, 3
                        // pairs with 2.
                        bool l1ok = list1.Count(o => o.Ecartement1 == p.Ecartement1 && o.serie2 == serie2 % 2 + 1) == 0;
                        bool l2ok = list2.Count(o => o.Ecartement1 == p.Ecartement1 && o.serie2 == serie2 % 2 + 1) == 0;
                        bool allok = _participants.Count(o => o.Ecartement1 == p.Ecartement1 && o.serie2 == serie2 % 2 + 1) == 0;
                        // Below level 8, a participant whose serie2 is not 1 and who has no
                        // partner-series participant with the same Ecartement1 anywhere, placed or
                        // pending, is left in _participants for PlaceAutre.
                        if (serie2 != 1 && l1ok && l2ok && allok)
                            continue;
                    }

                    // Participants whose Ecartement1 already sits in exactly one half are moved to
                    // the front so they are placed while the halves are still open; inserting at 0
                    // reverses their order among themselves.
                    if ((count1 > 0 && count2 == 0) || (count2 > 0 && count1 == 0))
                        listsort.Insert(0, p);
                    else
                        listsort.Add(p);
                }

                // listsort is finished before any removal, so _participants is not changed while
                // the loop above still enumerates it.
                while (listsort.Count > 0)
                {
                    TirageParticipant current = listsort.FirstOrDefault();
                    listsort.RemoveAt(0);
                    _participants.Remove(_participants.FirstOrDefault(o => o.judoka == current.judoka));
                    PlaceParticipant(current, demiTabDep, regle, true, ref list1, ref list2);
                }
            }
        }

        /// <summary>
        /// Runs four group passes and then places whatever remains in list order. The first two
        /// passes only handle Ecartement2, then Ecartement1, values already present in a half and
        /// unequal between halves. The last two revisit every value captured by Decoupe.
        /// </summary>
        private void PlaceAutre(int demiTabDep, int regle, ref IList<TirageParticipant> list1, ref IList<TirageParticipant> list2)
        {
            List<string> ecart = null;
            if (regle >= 7)
            {
                ecart = list1.Select(o => o.Ecartement2).Concat(list2.Select(o => o.Ecartement2)).Distinct().ToList();
                foreach (var ecart1 in ecart)
                {
                    if (list1.Count(o => o.Ecartement2 == ecart1) == list2.Count(o => o.Ecartement2 == ecart1))
                        continue;

                    List<TirageParticipant> listsort = _participants.Where(o => o.Ecartement2 == ecart1).ToList();
                    var totallist = list1.Count(o => o.Ecartement2 == ecart1) + list2.Count(o => o.Ecartement2 == ecart1) + listsort.Count;
                    var diff = list1.Count(o => o.Ecartement2 == ecart1) - list2.Count(o => o.Ecartement2 == ecart1);
                    diff = diff < 0 ? -diff : diff;
                    // When the group's total is odd and the pending members outnumber the gap, the
                    // last pending member is held back for a later pass. Example: 2 placed in
                    // list1, 1 in list2, 2 pending: total 5, gap 1 < 2, so only one is placed now.
                    if ((totallist % 2 == 1) && (diff < listsort.Count))
                        listsort.RemoveAt(listsort.Count - 1);

                    while (listsort.Count > 0)
                    {
                        var participant = listsort.FirstOrDefault();
                        listsort.RemoveAt(0);
                        _participants.Remove(_participants.FirstOrDefault(o => o.judoka == participant.judoka));
                        PlaceParticipant(participant, demiTabDep, regle, false, ref list1, ref list2);
                    }
                }
            }

            if (regle >= 4)
            {
                ecart = list1.Select(o => o.Ecartement1).Concat(list2.Select(o => o.Ecartement1)).Distinct().ToList();
                foreach (var ecart1 in ecart)
                {
                    if (list1.Count(o => o.Ecartement1 == ecart1) == list2.Count(o => o.Ecartement1 == ecart1))
                        continue;

                    List<TirageParticipant> listsort = _participants.Where(o => o.Ecartement1 == ecart1).ToList();
                    var totallist = list1.Count(o => o.Ecartement1 == ecart1) + list2.Count(o => o.Ecartement1 == ecart1) + listsort.Count;
                    var diff = list1.Count(o => o.Ecartement1 == ecart1) - list2.Count(o => o.Ecartement1 == ecart1);
                    diff = diff < 0 ? -diff : diff;
                    if (totallist % 2 == 1 && (diff < listsort.Count))
                        listsort.RemoveAt(listsort.Count - 1);

                    while (listsort.Count > 0)
                    {
                        var participant = listsort.FirstOrDefault();
                        listsort.RemoveAt(0);
                        _participants.Remove(_participants.FirstOrDefault(o => o.judoka == participant.judoka));
                        PlaceParticipant(participant, demiTabDep, regle, false, ref list1, ref list2);
                    }
                }
            }

            // No skip for already balanced values here, so groups not yet seen in either half are
            // spread as well, with the same hold-back rule.
            if (regle >= 7)
            {
                foreach (var ecart2 in _ecartement2)
                {
                    List<TirageParticipant> listsort = _participants.Where(o => o.Ecartement2 == ecart2).ToList();
                    var totallist = list1.Count(o => o.Ecartement2 == ecart2) + list2.Count(o => o.Ecartement2 == ecart2) + listsort.Count;
                    var diff = list1.Count(o => o.Ecartement2 == ecart2) - list2.Count(o => o.Ecartement2 == ecart2);
                    diff = diff < 0 ? -diff : diff;
                    if (totallist % 2 == 1 && diff < listsort.Count)
                        listsort.RemoveAt(listsort.Count - 1);

                    while (listsort.Count > 0)
                    {
                        var participant = listsort.FirstOrDefault();
                        listsort.RemoveAt(0);
                        _participants.Remove(_participants.FirstOrDefault(o => o.judoka == participant.judoka));
                        PlaceParticipant(participant, demiTabDep, regle, false, ref list1, ref list2);
                    }
                }
            }

            if (regle >= 4)
            {
                foreach (var ecart1 in _ecartement1)
                {
                    List<TirageParticipant> listsort = _participants.Where(o => o.Ecartement1 == ecart1).ToList();
                    var totallist = list1.Count(o => o.Ecartement1 == ecart1) + list2.Count(o => o.Ecartement1 == ecart1) + listsort.Count;
                    var diff = list1.Count(o => o.Ecartement1 == ecart1) - list2.Count(o => o.Ecartement1 == ecart1);
                    diff = diff < 0 ? -diff : diff;
                    if (totallist % 2 == 1 && diff < listsort.Count)
                        listsort.RemoveAt(listsort.Count - 1);

                    while (listsort.Count > 0)
                    {
                        var participant = listsort.FirstOrDefault();
                        listsort.RemoveAt(0);
                        _participants.Remove(_participants.FirstOrDefault(o => o.judoka == participant.judoka));
                        PlaceParticipant(participant, demiTabDep, regle, false, ref list1, ref list2);
                    }
                }
            }


            // Held-back and unmatched participants end up here, each still going through every
            // rule of PlaceParticipant.
            while (_participants.Count > 0)
            {
                TirageParticipant part = _participants.FirstOrDefault();
                _participants.RemoveAt(0);
                PlaceParticipant(part, demiTabDep, regle, false, ref list1, ref list2);

            }
        }

        /// <summary>
        /// Appends participant to one of the two lists, returning at the first rule that tells the
        /// halves apart; when a rule finds the halves equal, the next one decides. The rules
        /// guarded by serie2 are only used for participants coming from PlaceE1.
        /// </summary>
        private void PlaceParticipant(TirageParticipant participant, int demiTabDep, int regle, bool serie2, ref IList<TirageParticipant> list1, ref IList<TirageParticipant> list2)
        {
            if (serie2)
            {
                if (regle >= 3)
                {
                    // A partner-series participant with the same Ecartement1 already in one half
                    // sends this participant to the other half; list1 is checked first when both
                    // halves contain one.
                    int ecar1liste1 = list1.Count(o => o.Ecartement1 == participant.Ecartement1 && o.serie2 == participant.serie2 % 2 + 1);
                    int ecar1liste2 = list2.Count(o => o.Ecartement1 == participant.Ecartement1 && o.serie2 == participant.serie2 % 2 + 1);

                    if (ecar1liste1 > 0)
                    {
                        list2.Add(participant);
                        return;
                    }

                    if (ecar1liste2 > 0)
                    {
                        list1.Add(participant);
                        return;
                    }
                }

                if (regle >= 6)
                {
                    // Goes to the half with fewer seeded participants from the same Ecartement1.
                    int ecar1liste1 = list1.Count(o => o.Ecartement1 == participant.Ecartement1 && o.serie != 0);
                    int ecar1liste2 = list2.Count(o => o.Ecartement1 == participant.Ecartement1 && o.serie != 0);

                    if (ecar1liste1 < ecar1liste2)
                    {
                        list1.Add(participant);
                        return;
                    }

                    if (ecar1liste1 > ecar1liste2)
                    {
                        list2.Add(participant);
                        return;
                    }
                }

                if (regle >= 5)
                {
                    // Balances the count of serie2 == 1 participants across the halves.
                    int ecar1liste1 = list1.Count(o => o.serie2 == 1);
                    int ecar1liste2 = list2.Count(o => o.serie2 == 1);
                    if (ecar1liste1 < ecar1liste2)
                    {
                        list1.Add(participant);
                        return;
                    }
                    if (ecar1liste1 > ecar1liste2)
                    {
                        list2.Add(participant);
                        return;
                    }
                }
            }

            IList<TirageParticipant> ecartlist1 = null,
                                    ecartlist2 = null;

            // Goes to the half with fewer participants sharing its Ecartement2, then, at level 4
            // and above, its Ecartement1.
            if (regle >= 7)
            {
                ecartlist1 = list1.Where(o => o.Ecartement2 == participant.Ecartement2).ToList();
                ecartlist2 = list2.Where(o => o.Ecartement2 == participant.Ecartement2).ToList();

                if (ecartlist1.Count < ecartlist2.Count)
                {
                    list1.Add(participant);
                    return;
                }
                if (ecartlist1.Count > ecartlist2.Count)
                {
                    list2.Add(participant);
                    return;
                }
            }

            if (regle >= 4)
            {
                ecartlist1 = list1.Where(o => o.Ecartement1 == participant.Ecartement1).ToList();
                ecartlist2 = list2.Where(o => o.Ecartement1 == participant.Ecartement1).ToList();

                if (ecartlist1.Count < ecartlist2.Count)
                {
                    list1.Add(participant);
                    return;
                }
                if (ecartlist1.Count > ecartlist2.Count)
                {
                    list2.Add(participant);
                    return;
                }
            }

            // Overall size only counts after the group rules, which is how the size check in
            // Decoupe can fail.
            if (list1.Count < list2.Count)
            {
                list1.Add(participant);
                return;
            }

            if (list1.Count > list2.Count)
            {
                list2.Add(participant);
                return;
            }


            // Goes to the half with fewer positive serie participants, then fewer serie2 == 1
            // participants.
            int p1 = list1.Count(o => o.serie > 0);
            int p2 = list2.Count(o => o.serie > 0);
            if (p1 > p2)
            {
                list2.Add(participant);
                return;
            }

            if (p2 > p1)
            {
                list1.Add(participant);
                return;
            }

            p1 = list1.Count(o => o.serie2 == 1);
            p2 = list2.Count(o => o.serie2 == 1);
            if (p1 > p2)
            {
                list2.Add(participant);
                return;
            }

            if (p2 > p1)
            {
                list1.Add(participant);
                return;
            }

            // Full tie: the half drawn in Decoupe wins.
            if (demiTabDep == 1)
                list1.Add(participant);
            else
                list2.Add(participant);
        }

    }
}
