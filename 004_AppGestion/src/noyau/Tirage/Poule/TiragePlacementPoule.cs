/*
 * Splits a set of draw participants into a given number of pools. Decoupe creates one empty
 * working list per pool and then places participants in stages set by the rule level regle. Seeded
 * participants go out first in a serpentine order (PlaceTeteSerie), then the unseeded ones
 * carrying a serie2 value (PlaceE1), then everyone else (PlaceAutre). Each stage removes what it
 * places from this instance's participant list, so that list is empty once Decoupe returns. Every
 * single placement except the seeds goes through PlaceParticipant, which narrows the candidate
 * pools by successive spreading criteria and falls back to the smallest pool.
 */
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Enum;

namespace AppGestion.noyau.Tirage.Poule
{
    /// <summary>
    /// Serves both as the drawing engine, whose own participant list is the input of Decoupe, and
    /// as the result type, where each pool is a new instance whose Participants hold that pool's
    /// members.
    /// </summary>
    public class TiragePlacementPoule
    {
        /// <summary>
        /// Participants still to be placed; the placement steps remove each entry as they assign
        /// it, so Decoupe consumes this list.
        /// </summary>
        private IList<TirageParticipant> _participants = new List<TirageParticipant>();
        /// <summary>
        /// Distinct Ecartement1 values of all participants, captured at the start of Decoupe before
        /// any removal, so PlaceAutre's later passes still see values whose participants were
        /// already placed.
        /// </summary>
        private List<string> _ecartement1 = new List<string>();
        /// <summary>
        /// Distinct Ecartement2 values, captured at the same moment and for the same reason as
        /// _ecartement1.
        /// </summary>
        private List<string> _ecartement2 = new List<string>();

        public TiragePlacementPoule()
        {
        }

        /// <summary>
        /// Returns the live list rather than a copy; adding through it is the only way to fill an
        /// instance, both before Decoupe and when Decoupe fills each result pool.
        /// </summary>
        public IList<TirageParticipant> Participants 
        { 
            get { return _participants; } 
        }

        /// <summary>
        /// Returns nbPoule pools, or null when the largest and smallest pool differ by more than
        /// one participant. regle works as a cumulative level: 2 and above adds seed placement, 3
        /// and above adds second-series placement, and thresholds 4 to 7 inside the other methods
        /// switch on further spreading criteria. With nbPoule of zero an exception is thrown, at
        /// the latest when the smallest pool size is taken.
        /// </summary>
        public IList<TiragePlacementPoule> Decoupe(EchelonEnum? ecartement_choisi, int regle, int nbPoule)
        {
            IList<TiragePlacementPoule> lstTiragePoule = new List<TiragePlacementPoule>();
            // Working lists, one per pool, indexed like lstTiragePoule; every placement method
            // adds to them by index.
            IList<IList<TirageParticipant>> lists = new List<IList<TirageParticipant>>();
            for (int i = 0; i < nbPoule; i++)
            {
                TiragePlacementPoule tiragePlacementPoule = new TiragePlacementPoule();
                lstTiragePoule.Add(tiragePlacementPoule);
                lists.Add((IList<TirageParticipant>)new List<TirageParticipant>());
            }
            _ecartement1 = _participants.Select(o => o.Ecartement1).Distinct().ToList();
            _ecartement2 = _participants.Select(o => o.Ecartement2).Distinct().ToList();
            // Random starting pool index for the seed serpentine.
            int demiTabDep = OutilsTirageCalcul.GetRandom(nbPoule, 0);
            // Seeds are placed first, so later criteria, such as the check in PlaceParticipant for
            // a seeded participant of the same Ecartement1, see them already in the pools.
            if (regle>=2){ PlaceTeteSerie(demiTabDep, ref lists); }
            if (regle>= 3){ PlaceE1(regle, ref lists); }
            PlaceAutre(regle, ref lists);

            int min = lists.Min(o => o.Count);
            int max = lists.Max(o => o.Count);
            // Sizes 5,4,3 give 5 - 3 = 2 and null; sizes 4,4,3 are accepted.
            if ((max - min) < -1 || (max - min) > 1) { return null; }
            else
            {
                // Larger pools come first; OrderByDescending is stable, so pools of equal size
                // keep their index order.
                lists = lists.OrderByDescending(o => o.Count).ToList();
                for (int i = 0; i < nbPoule; i++)
                {
                    foreach (TirageParticipant participant in lists.ElementAt(i))
                    {
                        lstTiragePoule.ElementAt(i).Participants.Add(participant);
                    }
                }
                return lstTiragePoule;
            }
        }

        /// <summary>
        /// Places every participant still unplaced. Up to four balancing passes run first, each
        /// handling groups that share an Ecartement2 value (regle 7 and above) or an Ecartement1
        /// value (regle 4 and above). The first two passes cover only values already unevenly
        /// spread over the pools, and the last two cover every value seen at the start of Decoupe.
        /// A final loop then places whatever remains, in list order.
        /// </summary>
        private void PlaceAutre(int regle, ref IList<IList<TirageParticipant>> lists)
        {
            // Pool count, used below as the modulus that rounds each group.
            int lenght = lists.Count;
            List<string> inter = new List<string>();

            if (regle >= 7)
            {
                inter = new List<string>();
                foreach (IList<TirageParticipant> list in lists)
                {
                    // Collects the distinct Ecartement2 values already present in any pool.
                    inter = inter.Concat(
                        list.Select(o => o.Ecartement2)
                        ).Distinct().ToList();
                }

                foreach (string ecart1 in inter)
                {
                    int min = lists.Min(o => o.Where(q => q.Ecartement2 == ecart1).Count());
                    int max = lists.Max(o => o.Where(q => q.Ecartement2 == ecart1).Count());
                    // Values already spread evenly over all pools are left for the later passes.
                    if (min == max) { continue; }
                    else
                    {
                        // Separate snapshot of the unplaced members of this group, so removing
                        // from _participants below does not disturb it.
                        List<TirageParticipant> add = _participants
                            .Where(o => o.Ecartement2 == ecart1)
                            .ToList();
                        // eff is the group's full size, placed plus unplaced.
                        int eff = lists
                            .Sum(q => q.Where(o => o.Ecartement2 == ecart1).Count())
                            + add.Count;
                        // Dropping the last eff % lenght candidates places just enough to bring
                        // the group's placed count to a multiple of the pool count. For example,
                        // with 3 pools, 2 placed and 3 unplaced, eff is 5 and 5 % 3 is 2, so one
                        // is placed and the group reaches 3. The dropped ones stay in
                        // _participants for later passes.
                        if (eff % lenght != 0)
                        {
                            for (int j = 0; j < (eff % lenght); j++)
                            {
                                // If fewer are unplaced than the remainder, add empties and
                                // nothing of this group is placed here.
                                if (add.Count > 0) { add.RemoveAt(add.Count - 1); }
                            }
                        }
                        while (add.Count > 0)
                        {
                            TirageParticipant participant = add.FirstOrDefault();
                            add.RemoveAt(0);

                            // Removes the first unplaced entry with the same judoka, so no later
                            // pass places this participant again.
                            _participants.Remove(
                                _participants.FirstOrDefault(o => o.judoka == participant.judoka)
                                );
                            // With serie2 false, only the Ecartement and pool-size criteria of
                            // PlaceParticipant apply.
                            PlaceParticipant(participant, regle, false, ref lists);


                        }
                    }
                }

            }
            // Same uneven-value pass on Ecartement1, run after the Ecartement2 pass so groups
            // placed there already count here.
            if (regle >= 4)
            {
                inter = new List<string>();
                foreach (IList<TirageParticipant> list in lists)
                {
                    inter = inter.Concat(
                        list.Select(o => o.Ecartement1)
                        ).Distinct().ToList();
                }

                foreach (string ecart1 in inter)
                {
                    int min = lists.Min(o => o.Where(q => q.Ecartement1 == ecart1).Count());
                    int max = lists.Max(o => o.Where(q => q.Ecartement1 == ecart1).Count());
                    if (min == max) { continue; }
                    else
                    {
                        List<TirageParticipant> add = _participants
                            .Where(o => o.Ecartement1 == ecart1)
                            .ToList();
                        int eff = lists
                            .Sum(q => q.Where(o => o.Ecartement1 == ecart1).Count())
                            + add.Count;
                        if (eff % lenght != 0)
                        {
                            for (int j = 0; j < (eff % lenght); j++)
                            {
                                if (add.Count > 0) { add.RemoveAt(add.Count - 1); }
                            }
                        }
                        while (add.Count > 0)
                        {
                            TirageParticipant participant = add.FirstOrDefault();
                            add.RemoveAt(0);

                            _participants.Remove(
                                _participants.FirstOrDefault(o => o.judoka == participant.judoka)
                                );
                            PlaceParticipant(participant, regle, false, ref lists);


                        }
                    }
                }
            }

            // Runs over every Ecartement2 value known at the start, including values already
            // balanced or not yet in any pool, with the same rounding to a multiple of the pool
            // count.
            if (regle >= 7)
            {
                foreach (string ecart1 in _ecartement2)
                {
                    List<TirageParticipant> add = _participants
                        .Where(o => o.Ecartement2 == ecart1)
                        .ToList();
                    int eff = lists
                        .Sum(q => q.Where(o => o.Ecartement2 == ecart1).Count())
                        + add.Count;
                    if (eff % lenght != 0)
                    {
                        for (int j = 0; j < (eff % lenght); j++)
                        {
                            if (add.Count > 0) { add.RemoveAt(add.Count - 1); }
                        }
                    }
                    while (add.Count > 0)
                    {
                        TirageParticipant participant = add.FirstOrDefault();
                        add.RemoveAt(0);

                        _participants.Remove(
                            _participants.FirstOrDefault(o => o.judoka == participant.judoka)
                            );
                        PlaceParticipant(participant, regle, false, ref lists);


                    }
                }
            }

            // Same all-values pass on Ecartement1.
            if (regle >= 4)
            {
                foreach (string ecart1 in _ecartement1)
                {
                    List<TirageParticipant> add = _participants
                        .Where(o => o.Ecartement1 == ecart1)
                        .ToList();
                    int eff = lists
                        .Sum(q => q.Where(o => o.Ecartement1 == ecart1).Count())
                        + add.Count;
                    if (eff % lenght != 0)
                    {
                        for (int j = 0; j < (eff % lenght); j++)
                        {
                            if (add.Count > 0) { add.RemoveAt(add.Count - 1); }
                        }
                    }
                    while (add.Count > 0)
                    {
                        TirageParticipant participant = add.FirstOrDefault();
                        add.RemoveAt(0);

                        _participants.Remove(
                            _participants.FirstOrDefault(o => o.judoka == participant.judoka)
                            );
                        PlaceParticipant(participant, regle, false, ref lists);


                    }
                }

            }

            // Places whatever the rounding held back, one by one, so _participants is empty on
            // return.
            while (_participants.Count > 0)
            {
                TirageParticipant participant = _participants.FirstOrDefault();
                _participants.RemoveAt(0);

                PlaceParticipant(participant, regle, false, ref lists);

            }
        }

        /// <summary>
        /// Places the unseeded participants that carry a serie2 value, one serie2 value at a time
        /// in order of first appearance and each group in position order. They go to
        /// PlaceParticipant with serie2 set, which turns on the second-series criteria.
        /// </summary>
        private void PlaceE1(int regle, ref IList<IList<TirageParticipant>> lists)
        {
            int lenght = lists.Count;
            List<int> goodLists = new List<int>();
            for (int i = 0; i < lenght; i++)
            {
                goodLists.Add(i);
            }

            List<int> goodList = new List<int>();
            IDictionary<TirageParticipant, bool> participantInsert = new Dictionary<TirageParticipant, bool>();
            IList<IList<TirageParticipant>> listes = lists;
            foreach (TirageParticipant participant in _participants.Where(o => o.serie == 0 && o.serie2 != 0))
            {
                participantInsert.Add(participant, false);
            }
            // Distinct values in order of first appearance, not sorted, so the order of groups
            // follows the order of _participants.
            IList<int> serie2Value = _participants.Where(o => o.serie == 0 && o.serie2 != 0).Select(o => o.serie2).Distinct().ToList();
            foreach (int e in serie2Value.Where(o => o != 0))
            {
                IList<TirageParticipant> list = new List<TirageParticipant>();
                // This lazy query over _participants is only read inside the loop, and removals
                // happen after it, so the list is not changed while being enumerated.
                foreach (TirageParticipant p in _participants.Where(o => o.serie2 == e).OrderBy(o => o.position))
                {
                    // For values other than 1, a participant is held back for PlaceAutre when its
                    // Ecartement1 has nobody with the paired value e % 2 + 1, neither in a pool
                    // nor still unplaced; e = 2 pairs with 1, e = 3 with 2, e = 4 with 1.
                    if (e != 1)
                    {
                        if (goodLists.Where(c => listes.ElementAt(c).Where(o => o.Ecartement1 == p.Ecartement1 && o.serie2 == e % 2 + 1).Count() != 0).Count() == 0 && _participants.Where(o => o.Ecartement1 == p.Ecartement1 && o.serie2 == e % 2 + 1).Count() == 0)
                        {
                            continue;
                        }
                    }


                    // Participants whose Ecartement1 is already unevenly spread go to the front
                    // and are placed first. Inserting at index 0 reverses their position order
                    // among themselves. The check reads the pools before any of this group is
                    // placed.
                    if (lists.Max(o => o.Where(q => q.Ecartement1 == p.Ecartement1).Count()) != lists.Min(o => o.Where(q => q.Ecartement1 == p.Ecartement1).Count()))
                    {
                        list.Insert(0, p);
                    }
                    else
                    {
                        list.Add(p);
                    }
                }
                while (list.Count > 0)
                {
                    TirageParticipant participant = list.FirstOrDefault();
                    list.RemoveAt(0);

                    _participants.Remove(
                        _participants.FirstOrDefault(o => o.judoka == participant.judoka)
                        );
                    // true turns on the serie2 criteria in PlaceParticipant.
                    PlaceParticipant(participant, regle, true, ref lists);


                }
            }
        }

        /// <summary>
        /// Deals seeded participants (serie not 0), in position order, over the pools in a circular
        /// serpentine starting at demiTabDep. It goes forward around the ring until it is back at
        /// the start, then backward until it is back again. For example, 4 pools starting at 1 give
        /// 1,2,3,0,0,3,2,1,2,3,0,0,...
        /// </summary>
        private void PlaceTeteSerie(int demiTabDep, ref IList<IList<TirageParticipant>> lists)
        {
            int lenght = lists.Count;
            int indListe = demiTabDep;
            bool montant = true;

            IList<TirageParticipant> depart = _participants.Where(o => o.serie != 0).OrderBy(o => o.position).ToList();
            while (depart.Count > 0)
            {
                TirageParticipant tirage = depart.FirstOrDefault();
                depart.RemoveAt(0);

                _participants.Remove(
                    _participants.FirstOrDefault(o => o.judoka == tirage.judoka)
                    );

                lists.ElementAt(indListe).Add(tirage);

                // With one pool the index never moves, so every seed goes to that pool.
                if (lists.Count > 1)
                {
                    if (montant)
                    {
                        ++indListe;
                        indListe %= lenght;
                        // A full forward round is done: turn back and step one pool back, so the
                        // next seed lands again in the pool just filled (0 in the example).
                        if (indListe == demiTabDep)
                        {
                            montant = false;
                            --indListe;
                            if (indListe < 0) { indListe = lists.Count - 1; }
                        }
                    }
                    else
                    {
                        // Wraps below zero to the last pool; the modulo after it leaves an
                        // in-range index unchanged.
                        --indListe;
                        if (indListe < 0) { indListe = lists.Count - 1; }
                        indListe %= lenght;
                        // Back at the start while going backward: the next seed goes to the start
                        // pool and the direction turns forward.
                        if (indListe == demiTabDep)
                        {
                            montant = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one pool for participant by narrowing goodLists, the candidate indexes, through
        /// criteria enabled by regle and serie2. Each criterion collects the candidates to drop in
        /// goodList and is applied only if at least one candidate survives. As soon as exactly one
        /// is left, the participant is added there and the method returns. Otherwise the last step
        /// prefers the smallest pools and takes the lowest remaining index; with no pools the
        /// participant is added nowhere.
        /// </summary>
        private void PlaceParticipant(TirageParticipant participant, int regle, bool serie2, ref IList<IList<TirageParticipant>> lists)
        {
            int lenght = lists.Count;
            List<int> goodLists = new List<int>();
            for (int i = 0; i < lenght; i++)
            {
                goodLists.Add(i);
            }
            List<int> goodList = new List<int>();

            if (serie2)
            {
                if (regle >= 3)
                {
                    goodList = new List<int>();
                    foreach (int o in goodLists)
                    {
                        // Drops pools already holding someone of the same Ecartement1 with the
                        // paired serie2 value (serie2 % 2 + 1, so 1 pairs with 2 and 2 with 1).
                        int presByDept = lists.ElementAt(o).Count(p => p.Ecartement1 == participant.Ecartement1 && p.serie2 == participant.serie2 % 2 + 1);
                        if (presByDept > 0)
                        {
                            goodList.Add(o);
                        }
                    }
                    // Equal counts would mean every candidate is dropped, so the criterion is then
                    // ignored; the same test guards each criterion below.
                    if (goodList.Count != goodLists.Count)
                    {
                        foreach (int g in goodList)
                        {
                            goodLists.Remove(g);
                        }
                        if (goodLists.Count == 1)
                        {
                            lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                            return;
                        }
                    }
                }


                if (regle >= 6)
                {
                    goodList = new List<int>();
                    foreach (int o in goodLists)
                    {
                        // Drops pools holding a seeded participant of the same Ecartement1.
                        int presByDept = lists.ElementAt(o).Count(p => p.Ecartement1 == participant.Ecartement1 && p.serie != 0);
                        if (presByDept > 0)
                        {
                            goodList.Add(o);
                        }
                    }
                    if (goodList.Count != goodLists.Count)
                    {
                        foreach (int g in goodList)
                        {
                            goodLists.Remove(g);
                        }
                        if (goodLists.Count == 1)
                        {
                            lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                            return;
                        }
                    }
                }
                if (regle >= 5)
                {
                    // max and min are taken over all pools, not only the candidates. If this
                    // serie2 value counts 2,1,1 over pools 0 to 2, pool 0 is dropped when it is
                    // still a candidate.
                    int max = lists.Max(o => o.Count(p => p.serie2 == participant.serie2));
                    int min = lists.Min(o => o.Count(p => p.serie2 == participant.serie2));
                    if (min != max)
                    {
                        goodList = new List<int>();
                        foreach (int o in goodLists)
                        {
                            int presByE = lists.ElementAt(o).Count(p => p.serie2 == participant.serie2);
                            if (presByE == max)
                            {
                                goodList.Add(o);
                            }
                        }
                        if (goodList.Count != goodLists.Count)
                        {
                            foreach (int g in goodList)
                            {
                                goodLists.Remove(g);
                            }
                            if (goodLists.Count == 1)
                            {
                                lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                                return;
                            }
                        }
                    }
                }
            }
            if (regle >= 7)
            {
                // Keeps only candidates at the lowest Ecartement2 count across all pools; if no
                // candidate is at that minimum, every candidate would be dropped and the criterion
                // is ignored.
                int max = lists.Max(o => o.Count(p => p.Ecartement2 == participant.Ecartement2));
                int min = lists.Min(o => o.Count(p => p.Ecartement2 == participant.Ecartement2));
                if (min != max)
                {
                    goodList = new List<int>();
                    foreach (int o in goodLists)
                    {
                        int presByDept = lists.ElementAt(o).Count(p => p.Ecartement2 == participant.Ecartement2);
                        if (presByDept != min)
                        {
                            goodList.Add(o);
                        }
                    }
                    if (goodList.Count != goodLists.Count)
                    {
                        foreach (int g in goodList)
                        {
                            goodLists.Remove(g);
                        }
                        if (goodLists.Count == 1)
                        {
                            lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                            return;
                        }
                    }
                }
            }
            if (regle >= 4)
            {
                // Same minimum-count rule for Ecartement1, applied after Ecartement2.
                int max = lists.Max(o => o.Count(p => p.Ecartement1 == participant.Ecartement1));
                int min = lists.Min(o => o.Count(p => p.Ecartement1 == participant.Ecartement1));
                if (min != max)
                {
                    goodList = new List<int>();
                    foreach (int o in goodLists)
                    {
                        int presByDept = lists.ElementAt(o).Count(p => p.Ecartement1 == participant.Ecartement1);
                        if (presByDept != min)
                        {
                            goodList.Add(o);
                        }
                    }
                    if (goodList.Count != goodLists.Count)
                    {
                        foreach (int g in goodList)
                        {
                            goodLists.Remove(g);
                        }
                        if (goodLists.Count == 1)
                        {
                            lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                            return;
                        }
                    }
                }
            }
            // goodLists is empty only when there are no pools.
            if (goodLists.Count > 0)
            {
                int max = lists.Max(o => o.Count);
                int min = lists.Min(o => o.Count);
                // With sizes 4,3,3 and all pools as candidates, pool 0 is dropped and the
                // participant goes to pool 1.
                if (min != max)
                {
                    goodList = new List<int>();
                    foreach (int o in goodLists)
                    {
                        int eff = lists.ElementAt(o).Count();
                        if (eff != min)
                        {
                            goodList.Add(o);
                        }
                    }
                    if (goodList.Count != goodLists.Count)
                    {
                        foreach (int g in goodList)
                        {
                            goodLists.Remove(g);
                        }
                    }
                }

                if (goodLists.Count > 0)
                {
                    // goodLists stays in ascending order, so ties go to the lowest pool index.
                    lists.ElementAt(goodLists.FirstOrDefault()).Add(participant);
                }
            }
        }
    }
}
