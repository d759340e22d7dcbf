/*
 * Keeps, for one mat, the ordered list of pending combats and that mat's groups gathered into
 * super groups, and tells listeners about changes. UpdateTapis rebuilds both lists from the full
 * data and interleaves the combats of pools that share a group. UpdateDecoupage later strips one
 * phase out of the existing lists and raises OnContextChanged when something was removed. Each
 * rewrite takes a timed lock on the SyncRoot of the collection it changes.
 */
using AppGestion.noyau;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Deroulement
{
    public class DecoupageTapis
    {
        public delegate void OnContextChangedHandler(object sender);
        public delegate void OnListeCombatsChangedHandler(object sender);

        public event OnContextChangedHandler OnContextChanged;
        public event OnListeCombatsChangedHandler OnListeCombatsChanged;

        /// <summary>
        /// Mat number; UpdateTapis keeps only combats and groups whose tapis equals it, and 0
        /// switches the grouping from start time to epreuve.
        /// </summary>
        public int numero { get; set; }

        private ObservableCollection<SuperGroupe> _liste_superGroupe = new ObservableCollection<SuperGroupe>();
        public ObservableCollection<SuperGroupe> liste_superGroupe
        {
            get { return _liste_superGroupe; }
            set { _liste_superGroupe = value; }
        }

        private ObservableCollection<vue_combat> _combats = new ObservableCollection<vue_combat>();
        public ObservableCollection<vue_combat> combats
        {
            get { return _combats; }
            set{ _combats = value; }
        }



        public DecoupageTapis(int tapis)
        {
            numero = tapis;
        }


        /// <summary>
        /// Rebuilds both lists as new collections, so code still holding a previous instance keeps
        /// the old contents.
        /// </summary>
        public void UpdateTapis(List<vue_groupe> groupes, ICollection<vue_combat> liste_combats)
        {
            // Pending combats are those on this mat with no winner yet and a phase_etat of at
            // least 3; Sort relies on vue_combat's own ordering.
            List<vue_combat> cl = liste_combats.Where(o =>o.combat_tapis==numero && ! o.combat_vaiqueur.HasValue && o.phase_etat>=3).ToList();
            cl.Sort();
            using (TimedLock.Lock(((System.Collections.ICollection)combats).SyncRoot))
            {
                _combats = new ObservableCollection<vue_combat>(cl);
            }
            using (TimedLock.Lock(((System.Collections.ICollection)liste_superGroupe).SyncRoot))
            {
                _liste_superGroupe = new ObservableCollection<SuperGroupe>();
                SuperGroupe sg = null;
                DateTime ladate = DateTime.MinValue;
                int ladisc = 0;

                List<vue_groupe> lg = groupes
                    .Where(o => o.groupe_tapis == numero)
                    .OrderBy(o => o.groupe_debut).ToList();
                // Mat 0 orders its groups by epreuve instead of start time, matching the
                // epreuve-based split below.
                if(numero==0)
                {
                    lg = groupes
                    .Where(o => o.groupe_tapis == numero)
                    .OrderBy(o => o.epreuve_id).ToList();
                }
                foreach (vue_groupe groupe in lg)
                {
                    // Only groups in phase_etat 3 are placed, and those with no remaining combat
                    // are left out.
                    if (groupe.phase_etat != 3)
                        continue;
                    groupe.nb_combats_restant1= _combats.Count(o => o.combat_groupe == groupe.groupe_id);
                    if(groupe.nb_combats_restant==0)
                    {
                        continue;
                    }
                    // For pool phases (phase_type 1) with several combat_reference values, the
                    // group's combats are reordered so pools alternate, reusing the slots the
                    // group already held in the list.
                    if (groupe.phase_type==1 && _combats.Where(o => o.combat_groupe == groupe.groupe_id).Select(o => o.combat_reference).Distinct().Count() > 1)
                    {
                        List<int> inds = new List<int>();
                        foreach (vue_combat vc in _combats.Where(o => o.combat_groupe == groupe.groupe_id))
                        {
                            inds.Add(_combats.IndexOf(vc));
                        }
                        List<string> poules = _combats.Where(o => o.combat_groupe == groupe.groupe_id).Select(o => o.combat_reference).Distinct().ToList();
                        List<vue_combat> vcs = _combats.Where(o => o.combat_groupe == groupe.groupe_id).ToList();
                        List<vue_combat> ncs = new List<vue_combat>();
                        int index_poule = 0;
                        List<int?> judokaIds = new List<int?>();
                        // Round robin over pools: the current pool gives combats in order until
                        // one repeats a judoka of the current run or the pool runs dry, then the
                        // next pool starts a fresh run. Example: pool A has a1 (1 v 2), a2 (3 v
                        // 4), a3 (1 v 3) and pool B has b1; the order becomes a1, a2, b1, a3.
                        while (vcs.Count > 0)
                        {
                            vue_combat tmp = null;
                            if (poules.Count == 1)
                            {
                                tmp = vcs.FirstOrDefault();
                                ncs.Add(tmp);
                                vcs.Remove(tmp);
                                continue;

                                //traiter le cas ou il n'y a qu'une seule poule, on traite pas les autres boucles
                            }
                            tmp = vcs.FirstOrDefault(o => o.combat_reference == poules.ElementAt(index_poule));
                            if(tmp == null)
                            {
                                index_poule = (index_poule + 1) % poules.Count;
                                judokaIds = new List<int?>();
                                continue;
                            }
                            if (judokaIds.Contains(tmp.judoka1_id) || judokaIds.Contains(tmp.judoka2_id))
                            {
                                index_poule = (index_poule + 1) % poules.Count;
                                judokaIds = new List<int?>();
                                continue;
                            }
                            judokaIds.Add(tmp.judoka1_id);
                            judokaIds.Add(tmp.judoka2_id);
                            ncs.Add(tmp);
                            vcs.Remove(tmp);
                        }
                        int compt = 0;
                        // The reordered combats are moved one by one into the positions collected
                        // in inds, which follow the list's original order.
                        foreach (vue_combat v in ncs)
                        {
                            _combats.Move(_combats.IndexOf(v), inds.ElementAt(compt));
                            compt += 1;
                        }
                        //On classe les combats pour alterner les poules)
                    }

                    // A new super group starts on mat 0 when the epreuve changes, and on other
                    // mats when a group starts after the end time of the group that opened the
                    // current one. Example: G1 09:00–10:00 sets ladate to 10:00, G2 starting 09:30
                    // joins, G3 starting 10:30 opens the next.
                    if ((numero==0 && groupe.epreuve_id != ladisc) || (numero!=0 && ladate < groupe.groupe_debut))
                    {
                        ladisc = groupe.epreuve_id.Value;
                        // A null end time sets the bound to DateTime.MinValue, so the next group
                        // with any later start opens a new super group.
                        ladate = groupe.groupe_fin ?? DateTime.MinValue;

                        if (sg != null)
                        {
                            _liste_superGroupe.Add(sg);
                        }
                        sg = new SuperGroupe();
                    }
                    sg.groupes.Add(groupe);
                }
                // The last super group being built is only added here, after the loop.
                if( sg!=null)
                {
                    _liste_superGroupe.Add(sg);
                }
            }
        }

        /// <summary>
        /// Removes every group and combat of the given phase; a super group is dropped when all of
        /// its groups belong to the phase, which also holds for an empty one.
        /// </summary>
        public void UpdateDecoupage(Phase phase)
        {
            bool update = false;
            List<SuperGroupe> lsg = new List<SuperGroupe>();
            using (TimedLock.Lock(((System.Collections.ICollection)liste_superGroupe).SyncRoot))
            {
                // Matches are collected first and removed after each loop, since changing an
                // ObservableCollection while enumerating it throws.
                foreach (SuperGroupe sg in liste_superGroupe)
                {
                    List<vue_groupe> lvg = new List<vue_groupe>();
                    foreach(vue_groupe group in sg.groupes)
                    {
                        if (group.phase_id == phase.id)
                        {
                            lvg.Add(group);
                            update = true;
                        }
                    }
                    if(lvg.Count== sg.groupes.Count)
                    {
                        lsg.Add(sg);
                    }
                    foreach(vue_groupe vg in lvg)
                    {
                        sg.groupes.Remove(vg);
                    }
                }
                foreach (SuperGroupe sg in lsg)
                {
                    liste_superGroupe.Remove(sg);
                }
            }
            using (TimedLock.Lock(((System.Collections.ICollection)combats).SyncRoot))
            {
                List<vue_combat> combs = new List<vue_combat>();
                foreach (vue_combat comb in combats)
                {
                    if (comb.phase_id == phase.id)
                    {
                        combs.Add(comb);
                        update = true;
                    }
                }
                foreach (vue_combat c in combs)
                {
                    combats.Remove(c);
                }
            }
            // Listeners are notified only if at least one group or combat was removed.
            if (update)
            {
                SetDeroulement();
            }
        }

        /// <summary>
        /// Raises OnContextChanged with this mat as sender.
        /// </summary>
        public void SetDeroulement()
        {

            OnContextChanged(this);
        }
        /// <summary>
        /// Raises OnListeCombatsChanged when it has subscribers.
        /// </summary>
        public void SetListeCombats()
        {
            if (OnListeCombatsChanged != null)
            {
                OnListeCombatsChanged(this);
            }
        }
    }
}
