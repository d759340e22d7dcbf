/*
 * Writes the schedule of one mat back to the database and then triggers client updates and
 * exports. AddWork queues a mat number under a mutex, skipping numbers already waiting, and sets
 * the event. The worker removes numbers in order, calls WaitableIncrement on the BlockingCounter,
 * and starts Exporter on OutilsTools.Factory. Exporter copies times and mats from
 * OutilsDeroulement.GetTapis into the Groupe_Combats and Combat rows and saves them. For a
 * non-zero mat it then queues work on GestionClients and GestionExportation, and it ends by
 * calling WaitableDecrement.
 */
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Tools.Outils;

namespace AppGestion.Controles
{
    public class GestionDeroulement
    {
        #region Life and death

        /// <summary>
        /// Count given to the BlockingCounter: WaitableIncrement is called before each Exporter
        /// task starts and WaitableDecrement when it ends.
        /// </summary>
        private static int NB_TASK = 2;
        #endregion

        /// <summary>
        /// Queue entry holding only a mat number; equality for deduplication is by numero.
        /// </summary>
        public class SaveTapis
        {
            public int numero { get; set; }
        }


        /// <summary>
        /// Travail à effectué
        /// </summary>
        private BackgroundWorker _programmationWorker = new BackgroundWorker();

        /// <summary>
        /// Verrou
        /// </summary>
        readonly System.Threading.Mutex _lock_list_modif = new System.Threading.Mutex();

        /// <summary>
        /// Contrôle du nombre de taches simultanées
        /// </summary>
        readonly BlockingCounter _semaphore = new BlockingCounter(NB_TASK);

        /// <summary>
        /// Set by AddWork and reset by the worker only under the mutex while the queue is empty, so
        /// a freshly queued number is not missed.
        /// </summary>
        public System.Threading.ManualResetEvent _modif_event = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Modifications à faire
        /// </summary>
        private List<SaveTapis> _list_modif = new List<SaveTapis>();

        /// <summary>
        /// Classe de gestion du travail à faire
        /// </summary>
        public GestionDeroulement()
        {
            _programmationWorker.WorkerReportsProgress = false;
            _programmationWorker.WorkerSupportsCancellation = true;
            _programmationWorker.DoWork += new DoWorkEventHandler(Programmation_DoWork);
            _programmationWorker.RunWorkerAsync();
        }


        /// <summary>
        /// Ajout d'un travail
        /// </summary>
        public void AddWork(int numero)
        {
            // Ajout dans la liste
            _lock_list_modif.WaitOne();
            {
                SaveTapis sauveg = null;
                // A number still waiting in the queue is not added twice. A number the worker has
                // already taken out can be queued again, so one mat may be processed by two
                // overlapping tasks.
                sauveg = _list_modif.FirstOrDefault(o => o.numero == numero);
                if (sauveg == null)
                {
                    // Ajout dans la liste
                    SaveTapis fileExport = new SaveTapis()
                    {
                        numero = numero,
                    };
                    _list_modif.Add(fileExport);

                    // The event is only set when an entry was actually added; a duplicate call
                    // changes nothing.
                    _modif_event.Set();
                }
            }
            _lock_list_modif.ReleaseMutex();
        }


        /// <summary>
        /// Travail à effectué
        /// </summary>
        private void Programmation_DoWork(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // Count is read without the mutex, but the entry itself is taken and removed under
                // it.
                while (_list_modif.Count > 0)
                {
                    // Nb taches
                    _semaphore.WaitableIncrement(-1);

                    // Modification du _liste_message
                    _lock_list_modif.WaitOne();
                    SaveTapis save = _list_modif.ElementAt(0);
                    _list_modif.RemoveAt(0);
                    _lock_list_modif.ReleaseMutex();


                    if (save != null)
                    {
                        // The entry is copied to a local before the lambda, so each task exports
                        // its own mat.
                        OutilsTools.Factory.StartNew(() => Exporter(save));
                    }
                }

                if (worker.CancellationPending) return;

                _lock_list_modif.WaitOne();
                if (_list_modif.Count == 0)
                    _modif_event.Reset();
                _lock_list_modif.ReleaseMutex();
                _modif_event.WaitOne();
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Exportation des tapis vers le serveur
        /// </summary>
        protected internal void Exporter(SaveTapis save)
        {
            // A fresh context per task, disposed after the finally block has called
            // WaitableDecrement.
            using (JudoEntities judoEf = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                try
                {
                    // Every group and combat row is loaded once, and each lookup below searches
                    // these in-memory lists instead of querying per item.
                    List<Groupe_Combats> liste_groupe_bdd = judoEf.Groupe_Combats.ToList();
                    List<Combat> listecombat_bdd = judoEf.Combat.ToList();

                    DecoupageTapis decoupage = OutilsDeroulement.GetTapis(save.numero);

                    // Modifier les horaires début et fin des groupes
                    using (TimedLock.Lock(((System.Collections.ICollection)decoupage.liste_superGroupe).SyncRoot))
                    {
                        foreach (SuperGroupe super in decoupage.liste_superGroupe)
                        {
                            foreach (vue_groupe groupe in super.groupes)
                            {
                                // Groups with no matching database row are skipped without error.
                                Groupe_Combats bdd = liste_groupe_bdd.FirstOrDefault(o => o.id == groupe.groupe_id);
                                if (bdd == null)
                                    continue;

                                // Combats BDD
                                List<vue_combat> listebdd = decoupage.combats.Where(o => o.combat_groupe == groupe.groupe_id).ToList();

                                // Start and end come from the earliest and latest
                                // combat_programmation of the group's combats. Combats programmed
                                // at t1 < t2 < t3 give horaire_debut t1 and horaire_fin t3; a
                                // group with no combats gets the current time for both.
                                bdd.horaire_debut = listebdd.Count() > 0 ? listebdd.Min(o => o.combat_programmation) : System.DateTime.Now;
                                bdd.horaire_fin = listebdd.Count() > 0 ? listebdd.Max(o => o.combat_programmation) : System.DateTime.Now;
                                bdd.tapis = groupe.groupe_tapis;
                            }
                        }
                    }

                    // Each collection's SyncRoot is held with TimedLock while it is iterated, so
                    // other code locking the same SyncRoot cannot change it during the copy.
                    using (TimedLock.Lock(((System.Collections.ICollection)decoupage.combats).SyncRoot))
                    {
                        foreach (vue_combat combat in decoupage.combats)
                        {
                            Combat bdd = listecombat_bdd.FirstOrDefault(o => o.id == combat.combat_id);
                            if (bdd == null)
                                continue;

                            bdd.programmation = combat.combat_programmation;
                            bdd.tapis = combat.combat_tapis;
                        }
                    }

                    // All group and combat changes are committed together. If an earlier step
                    // throws, nothing is saved, and the client updates and exports below are
                    // skipped.
                    judoEf.SaveChanges();

                    // Mise à jour des tapis existants
                    if (save.numero != 0)
                    {
                        // Mise à jour des tapis
                        DialogControleur.DC.GestionClients.UpdateTapis(save.numero);
                        // Two requests are queued: combats for this mat, then UPDATE_TAPIS_COMBATS
                        // with a null mat.
                        DialogControleur.DC.GestionClients.UpdateTapis(null);
                        DialogControleur.DC.GestionExportation.GenereTapis(save.numero);
                    }

                    // Runs for every mat number, including 0, after the save.
                    noyau.Export.ExportVideo.GenereAll();
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed; the finally block still calls
                    // WaitableDecrement.
                    LogTools.Trace(e, LogTools.Level.ERROR);
                }
                finally
                {
                    // Préviens la fin du thread
                    _semaphore.WaitableDecrement(-1);
                }
            }
        }
    }
}
