/*
 * Plans the running order and start times of the fights on one mat, and computes a summary of how
 * many fights a table can hold. ModificationGroupes and ModificationCombats both find the mat
 * through GetTapis and start from the earliest group start given by GetDebutMin. They then give
 * each fight a start time and move the clock on by 1.5 times that fight's duration.
 * ModificationGroupes first cuts each group into batches with GetDecoupeGroupe and interleaves the
 * groups of a super group batch by batch. Fights that belong to no group (GetAutreCombats) are
 * slotted in once their time is reached. The collections are edited under TimedLock on their
 * SyncRoot, and EnvoieDeroulement queues mats for the GestionDeroulement worker.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Deroulement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using AppGestion.noyau.model;
using Tools.Enum;
using System.Windows.Threading;

namespace AppGestion.noyau.Tools
{
    public static class OutilsDeroulement
    {



        /// <summary>
        /// Returns the maximum fight count (direct table plus repechage), the table level from
        /// CalculeNiveau, and nbQualifie passed through unchanged; repechage fights are only
        /// counted when at least one repechage level is non-zero.
        /// </summary>
        static public (int NbCombatMax, int niveau, int nbQualif) RemplirBilan(int nbJudokas, int niveauRepechage, int niveauRepeches, int nbQualifie)
        {
            int nbCombatDirect = nbJudokas;
            int NbCombatMax = OutilsTirageCalcul.CalculeNbCombatsTableauDirect(nbCombatDirect);
            int niveau = OutilsTirageCalcul.CalculeNiveau(nbCombatDirect);
            int nbComabtRepechage = 0;

            if (niveauRepechage != 0 || niveauRepeches != 0)
            {
                // A value of 1000 in either parameter is replaced relative to the computed level:
                // niveau for the repeches level, niveau - 1 for the repechage level.
                int niveauRepeches_local = niveauRepeches == 1000 ? niveau : niveauRepeches;
                int niveauRepechage_local = niveauRepechage == 1000 ? niveau - 1 : niveauRepechage;
                nbComabtRepechage = OutilsTirageCalcul.CalculeNbCombatMaxRepechage(niveauRepeches_local, niveauRepechage_local);
                // When the repechage spans exactly the last two levels, the gap CalculeJmax(n) - n
                // is subtracted from the repechage count.
                if (niveauRepeches_local == niveau && niveauRepechage_local == niveau - 1)
                {
                    nbComabtRepechage -= OutilsTirageCalcul.CalculeJmax(nbCombatDirect) - nbCombatDirect;
                }
                // The subtraction above can drive the count negative, so it is floored at zero
                // before being added to the direct count.
                if (nbComabtRepechage < 0)
                {
                    nbComabtRepechage = 0;
                }
            }
            int nbCombatMax = nbComabtRepechage + NbCombatMax;
            return (nbCombatMax, niveau, nbQualifie);
        }

        /// <summary>
        /// Reschedules every fight on the mat so that the groups of each super group alternate
        /// batch by batch, then reorders the mat's fight collection by the new times. Does nothing
        /// if the mat is not found.
        /// </summary>
        static public void ModificationGroupes(int numtapis)
        {
            DecoupageTapis tapis = GetTapis(numtapis);
            if (tapis == null)
            {
                return;
            }
            using (global::Tools.Outils.TimedLock lock1 = global::Tools.Outils.TimedLock.Lock(((ICollection)tapis.liste_superGroupe).SyncRoot))
            using (global::Tools.Outils.TimedLock lock2 = global::Tools.Outils.TimedLock.Lock(((ICollection)tapis.combats).SyncRoot))
            {
                // Fights outside any group keep their own times until the running clock reaches
                // them; each is removed once placed so it is scheduled only once.
                var listeautre = GetAutreCombats(tapis);
                var dateDebut = GetDebutMin(tapis);
                foreach (SuperGroupe superGroupe in tapis.liste_superGroupe)
                {
                    var liste = superGroupe.groupes.ToList();
                    for (int j = 0; j < liste.Count; j++)
                    {
                        var indexOld = superGroupe.groupes.IndexOf(liste[j]);
                        superGroupe.groupes.Move(indexOld, j);
                    }
                    int nbgroupe = superGroupe.groupes.Count;
                    // Keys are group indexes 0..nbgroupe-1, each mapping to that group's ordered
                    // batches; nbcombatmax is the largest batch count, or 0 when there are no
                    // groups.
                    var combatsDetaille = GetDecoupeGroupe(superGroupe, tapis);
                    var nbcombatmax = combatsDetaille.Values.Select(o => o.Count).DefaultIfEmpty(0).Max();
                    // Round i takes batch i of group 0, then group 1, and so on; a group with
                    // fewer batches is skipped in later rounds. With 240-second fights, each
                    // placement moves dateDebut on by 360 seconds.
                    for (int i = 0; i < nbcombatmax; i++)
                    {
                        for (int j = 0; j < nbgroupe; j++)
                        {
                            if (combatsDetaille[j].Count > i)
                            {
                                // Before each batch, any pending non-group fight already due at or
                                // before the clock is placed first, pushing the batch later.
                                var listcombat = listeautre.Where(o => o.combat_programmation <= dateDebut).ToList();
                                foreach (var item in listcombat)
                                {
                                    listeautre.Remove(item);
                                    item.combat_programmation = dateDebut;
                                    dateDebut = dateDebut.Add(TimeSpan.FromSeconds(item.combat_temps * 1.5));
                                }
                                foreach (var combat in combatsDetaille[j].ElementAt(i))
                                {
                                    var comb = tapis.combats.FirstOrDefault(o => o.combat_id == combat.combat_id);
                                    comb.combat_programmation = dateDebut;
                                    dateDebut = dateDebut.Add(TimeSpan.FromSeconds(comb.combat_temps * 1.5));
                                }
                            }
                        }
                    }
                }
                // Move keeps the same collection instance while sorting it by the new start times.
                var list = tapis.combats.OrderBy(x => x.combat_programmation).ToList();
                for (int j = 0; j < list.Count; j++)
                {
                    var indexOld = tapis.combats.IndexOf(list[j]);
                    tapis.combats.Move(indexOld, j);
                }
            }
        }


        /// <summary>
        /// Splits each group's fights into batches that can run back to back. Direct-table fights
        /// start a new batch whenever combat_niveau changes. Pool fights start one when either
        /// judoka already fights in the current batch. Fights of any other phase type are dropped.
        /// </summary>
        static private IDictionary<int, List<List<vue_combat>>> GetDecoupeGroupe(SuperGroupe supergroupe, DecoupageTapis tapis)
        {
            IDictionary<int, List<List<vue_combat>>> dict = new Dictionary<int, List<List<vue_combat>>>();
            var nbgroupe = supergroupe.groupes.Count;
            for (int k = 0; k < nbgroupe; k++)
            {
                List<List<vue_combat>> listeProfondeur = new List<List<vue_combat>>();
                List<vue_combat> listprofondeur = new List<vue_combat>();

                // Fights keep the mat collection's order unless the group is a pool, in which case
                // they are sorted by combat_numero.
                var combats = tapis.combats.Where(o => o.combat_groupe == supergroupe.groupes.ElementAt(k).groupe_id).ToList();
                var groupe = supergroupe.groupes.ElementAtOrDefault(k);
                if (groupe != null)
                {
                    if (groupe.phase_type == PhaseType.poule)
                    {
                        combats = combats.OrderBy(o => o.combat_numero).ToList();
                    }
                }

                List<int?> idListe = new List<int?>();
                // The sentinel start value ensures that the first direct-table fight always opens
                // a batch.
                var niveauActuel = -1000;
                while (combats.Count > 0)
                {
                    var current = combats.ElementAt(0);
                    combats.RemoveAt(0);

                    if (current.phase_type == PhaseType.tableauDirect)
                    {
                        if (niveauActuel != current.combat_niveau)
                        {
                            if (listprofondeur.Count > 0)
                            {
                                listeProfondeur.Add(listprofondeur);
                            }
                            listprofondeur = new List<vue_combat>();
                            niveauActuel = current.combat_niveau;
                        }
                        listprofondeur.Add(current);
                    }
                    else if (current.phase_type == PhaseType.poule)
                    {
                        // Example: pool fights A-B, C-D, A-C give batches [A-B, C-D] and [A-C],
                        // because A is already busy in the first batch.
                        if (idListe.Contains(current.judoka1_id) || idListe.Contains(current.judoka2_id))
                        {
                            if (listprofondeur.Count > 0)
                            {
                                listeProfondeur.Add(listprofondeur);
                            }
                            listprofondeur = new List<vue_combat>();
                            idListe = new List<int?>();
                        }
                        idListe.Add(current.judoka1_id);
                        idListe.Add(current.judoka2_id);
                        listprofondeur.Add(current);
                    }
                }
                // The last open batch is flushed here; a group with no kept fights maps to an
                // empty list.
                if (listprofondeur.Count > 0)
                {
                    listeProfondeur.Add(listprofondeur);
                }
                dict.Add(k, listeProfondeur);
            }
            return dict;
        }

        /// <summary>
        /// Returns a copy of the mat's fights minus every fight whose combat_groupe matches a group
        /// of any super group on this mat.
        /// </summary>
        static private List<vue_combat> GetAutreCombats(DecoupageTapis tapis)
        {
            var listeautre = tapis.combats.ToList();
            foreach (SuperGroupe superGroupe in tapis.liste_superGroupe)
            {
                foreach (var groupe in superGroupe.groupes)
                {
                    foreach (var combat in tapis.combats.Where(o => o.combat_groupe == groupe.groupe_id))
                    {
                        listeautre.Remove(combat);
                    }
                }
            }
            return listeautre;
        }

        /// <summary>
        /// Earliest non-null groupe_debut over all groups of the mat; if none is set, the schedule
        /// starts at the current local time.
        /// </summary>
        static private DateTime GetDebutMin(DecoupageTapis tapis)
        {
            DateTime dateDebut = DateTime.MaxValue;
            foreach (SuperGroupe supergroupe in tapis.liste_superGroupe)
            {
                foreach (vue_groupe g in supergroupe.groupes)
                {
                    if (g.groupe_debut != null && g.groupe_debut < dateDebut)
                    {
                        dateDebut = (DateTime)g.groupe_debut;
                    }
                }
            }
            if (dateDebut == DateTime.MaxValue) { dateDebut = DateTime.Now; }
            return dateDebut;
        }


        /// <summary>
        /// Picks the Deroulement of the team, individual or shiai window from the competition type
        /// and returns the cut with the matching mat number. Returns null for another type or an
        /// unknown mat.
        /// </summary>
        static public DecoupageTapis GetTapis(int numtapis)
        {
            DecoupageTapis tapis = null;
            switch ((global::Tools.Enum.CompetitionTypeEnum)DialogControleur.DC.competition.type)
            {
                case global::Tools.Enum.CompetitionTypeEnum.e:
                    tapis = OutilsNavigation.GetDeroulement(DialogControleur.windows_equipe).liste_decoupage.FirstOrDefault(o => o.numero == numtapis);
                    break;
                case global::Tools.Enum.CompetitionTypeEnum.i:
                    tapis = OutilsNavigation.GetDeroulement(DialogControleur.windows_individuel).liste_decoupage.FirstOrDefault(o => o.numero == numtapis);
                    break;
                case global::Tools.Enum.CompetitionTypeEnum.s:
                    tapis = OutilsNavigation.GetDeroulement(DialogControleur.windows_shiai).liste_decoupage.FirstOrDefault(o => o.numero == numtapis);
                    break;
            }
            return tapis;
        }

        /// <summary>
        /// Places all fights of the mat back to back in their current collection order, starting at
        /// the earliest group start, with no grouping or interleaving.
        /// </summary>
        static public void ModificationCombats(int numtapis)
        {
            DecoupageTapis tapis = GetTapis(numtapis);
            if (tapis == null)
            {
                return;
            }
            var dateDebut = GetDebutMin(tapis);

            using (global::Tools.Outils.TimedLock lock2 = global::Tools.Outils.TimedLock.Lock(((ICollection)tapis.combats).SyncRoot))
            {
                foreach (var c in tapis.combats)
                {
                    c.combat_programmation = dateDebut;
                    dateDebut = dateDebut.Add(TimeSpan.FromSeconds(c.combat_temps * 1.5));
                }
            }
        }


        /// <summary>
        /// With a mat number, queues only that mat; otherwise queues every index from 0 through
        /// nbTapis inclusive, which is nbTapis + 1 entries.
        /// </summary>
        static public void EnvoieDeroulement(int? tapis = null)
        {
            if (tapis != null)
            {
                DialogControleur.DC.GestionDeroulement.AddWork((int)tapis);
            }
            else
            {
                for (int i = 0; i <= DialogControleur.DC.competition.nbTapis; i++)
                {
                    DialogControleur.DC.GestionDeroulement.AddWork(i);
                }
            }
        }
    }
}
