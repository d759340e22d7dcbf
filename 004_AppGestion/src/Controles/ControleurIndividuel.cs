/*
 * Routes individual-mode events to the windows_individuel screens. These events are barcode scans,
 * judoka inscriptions and finished fights pushed by the server, and edits of epreuves and phases.
 * Most handlers follow the same sequence: read fresh rows through a short-lived JudoEntities built
 * from DC.ChaineConnexion, and merge them into the cached lists vjudokas and vjudokas_epreuve
 * under a TimedLock on their SyncRoot. They then queue control refreshes with
 * Dispatcher.BeginInvoke. Finally they notify clients through GestionClients and regenerate
 * exports with ExportVideo.GenereAll. A control refresh gets Normal priority when that control is
 * the originating one passed as c, and a lower priority otherwise. MI_Dert and MI_In drive
 * RadBusyIndicator1 for progress feedback.
 */
using AppGestion.IHM.Individuel.Epreuves.Classement;
using AppGestion.IHM.Individuel.Epreuves.Inscription;
using AppGestion.IHM.Individuel.Epreuves.Tirage;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Telerik.Windows.Controls;
using Tools.Outils;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;
using SannerBarcode.Tools;
using AppGestion.noyau.Export;

namespace AppGestion.Controles
{
    /// <summary>
    /// Individual-competition specialisation of DialogControleur; it overrides the controller hooks
    /// and works on the windows_individuel window.
    /// </summary>
    public class ControleurIndividuel : DialogControleur
    {
        /// <summary>
        /// Epreuve cache whose setter keeps it sorted; the loops in SetPesee, Remove_Judoka,
        /// Update_Judoka and the edit handlers visit the epreuves in this order.
        /// </summary>
        private IList<vue_epreuve> _vepreuves = new List<vue_epreuve>();

        /// <summary>
        /// At most one of these two fields is non-null after either property setter runs.
        /// Scan_ScanCompleted uses whichever one is set to decide where a scanned licence goes.
        /// </summary>
        private IHM.Individuel.Epreuves.Inscription.InscriptionControl _epreuve_control_activ = null;
        private IHM.Individuel.Accueil.Judokas.ListeJudoka _liste_control_activ = null;


        public ControleurIndividuel() : base() { }

        public override IList<vue_epreuve> vepreuves
        {
            get { return _vepreuves; }
            set
            {
                // Sort keys are sexe descending, then anneeMin descending, then poidsMin and
                // poidsMax ascending. So epreuves with anneeMin 2010 and 2008 and equal sexe come
                // out 2010 first, and ties are broken by the lighter poidsMin. A null value makes
                // OrderByDescending throw ArgumentNullException.
                _vepreuves = value.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList();
            }
        }


        public IHM.Individuel.Epreuves.Inscription.InscriptionControl InscriptionActive
        {
            get { return _epreuve_control_activ; }
            set
            {
                _epreuve_control_activ = value;
                // Clearing the list target makes an inscription control the only scan target.
                _liste_control_activ = null;
            }
        }

        public IHM.Individuel.Accueil.Judokas.ListeJudoka ListeJudokaActive
        {
            get { return _liste_control_activ; }
            set
            {
                _liste_control_activ = value;
                // Clearing the inscription target makes the judoka list the only scan target.
                _epreuve_control_activ = null;
            }
        }




        /// <summary>
        /// Stops the scanner before any check, so an unreadable scan also leaves it stopped. The
        /// licence number is the first match of OutilsTirage's RegexLicence in the raw result. That
        /// number is written into the active control's search box and a search is run.
        /// </summary>
        public override void Scan_ScanCompleted(object sender, ScanCompletedRoutedEventArgs e)
        {
            _scanner.Stop();

            string numlicence = "";

            if (OutilsTools.RegexLicence.IsMatch(e.Result))
            {
                System.Text.RegularExpressions.Match match = OutilsTools.RegexLicence.Match(e.Result);
                // Match returns only the first occurrence when the scanned text holds several
                // candidates.
                numlicence = match.Value;
            }
            else
            {
                string message = "Opération non implémenté !";
                string detail = "Aucun numéro de licence n'a été trouvé !";
                // With no licence found the user is alerted and nothing is searched or stored.
                LogTools.Alert(message, detail, "OK");
                return;
            }

            // Only a result with exactly five semicolons, such as "a;b;c;d;e;f", is kept as
            // _lastResultScan; any other layout leaves the previous value.
            if(e.Result.Split(';').Count() == 6)
            {
                _lastResultScan = e.Result;
            }

            using (JudoEntities entities = new JudoEntities(DC.ChaineConnexion))
            {
                // The judoka list is checked first, but the two setters already keep at most one
                // target set; with neither set the scan is dropped.
                if (_liste_control_activ != null)
                {
                    _liste_control_activ.TBNumLicence.Text = numlicence;
                    _liste_control_activ.Rechercher(numlicence);
                }
                else if (_epreuve_control_activ != null)
                {
                    _epreuve_control_activ.TBNumLicence.Text = numlicence;
                    _epreuve_control_activ.Rechercher(numlicence);
                }
            }
        }

        /// <summary>
        /// Binds the weighing indicators to DC.Pesee, on the judoka list and on the inscription
        /// control of every cached epreuve. Epreuves added to vepreuves later are not bound until
        /// this runs again.
        /// </summary>
        public override void SetPesee()
        {
            IHM.Individuel.Accueil.Judokas.ListeJudoka listeJudokas = OutilsNavigation.GetListeJudoka(windows_individuel);

            listeJudokas.numericIndicator.DataContext = DC.Pesee;
            listeJudokas.RectStable.DataContext = DC.Pesee;
            listeJudokas.RectNotStable.DataContext = DC.Pesee;

            foreach (vue_epreuve vepreuve in vepreuves)
            {
                IHM.Individuel.Epreuves.Inscription.InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_individuel, vepreuve);

                inscription.RectStable.DataContext = DC.Pesee;
                inscription.RectNotStable.DataContext = DC.Pesee;
            }
        }

        public override void server_OnInscription(object sender, Judoka judoka)
        {
            // Server events may arrive off the UI thread, so the update is marshalled at DataBind
            // priority. Passing null as the control gives every refresh the lower priority.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                Update_Judoka(new List<Judoka>() { judoka }, null);
            }, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Merges fresh rows into liste for the given judokas only and reports whether anything
        /// changed. A judoka with no fresh row is skipped. A judoka missing from liste is added
        /// when there is no epreuve filter or its new idepreuve equals id_epreuve. A judoka already
        /// present is removed when filtering and both old and new idepreuve are nonzero and differ.
        /// Otherwise the old row is replaced in place. liste must be a List&lt;vue_judoka&gt; at
        /// runtime for the FindIndex cast.
        /// </summary>
        public bool UpdateListeJudoka(int? id_epreuve, IList<vue_judoka> liste,  ICollection<vue_judoka> list_new_vj, ICollection<Judoka> judokas)
        {
            bool isUpdate = false;
            foreach (Judoka judoka in judokas)
            {
                vue_judoka new_vj = list_new_vj.FirstOrDefault(o => o.id == judoka.id);
                vue_judoka old_vj = liste.FirstOrDefault(o => o.id == judoka.id);

                // The judoka has no row in the fresh vue_judoka snapshot, so liste is left
                // unchanged for it.
                if (new_vj == null)
                    continue;

                if (old_vj == null)
                {
                    if (!id_epreuve.HasValue || new_vj.idepreuve == id_epreuve)
                    {
                        liste.Add(new_vj);
                        isUpdate = true;
                    }

                }
                else
                {
                    // Example: with id_epreuve 5, a judoka moved from epreuve 5 to 7 is removed.
                    // One moved from 5 to 0 falls to the replace branch and stays in the list with
                    // idepreuve 0.
                    if (id_epreuve.HasValue && new_vj.idepreuve != old_vj.idepreuve && new_vj.idepreuve != 0 && old_vj.idepreuve != 0)
                    {
                        liste.Remove(old_vj);
                        isUpdate = true;
                    }
                    else
                    {
                        int n = liste.IndexOf(old_vj);
                        // The index is looked up by id rather than by reference so the fresh row
                        // lands exactly where the cached one was, keeping list order.
                        int i = ((List<vue_judoka>)liste).FindIndex(o => o.id == old_vj.id);
                        liste[i] = new_vj;
                        isUpdate = true;
                    }
                }
            }

            vue_epreuve temp = DC.vepreuves.FirstOrDefault(o => o.id == id_epreuve);

            if(temp!=null)
            {
                int j_temp = temp.nbjudoka;
                int p_temp = temp.nbparticipant;

                temp.nbjudoka = j_temp;
                temp.nbparticipant = p_temp;
            }
           

            // True as soon as one judoka was added, removed or replaced; callers skip the UI
            // refresh when false.
            return isUpdate;
        }


        /// <summary>
        /// Removes the judokas everywhere, in this order: per-epreuve caches and inscription
        /// controls, the global cache and judoka list, then the database, then client notification.
        /// Cache changes are synchronous, but control changes are queued and may run after the
        /// database delete.
        /// </summary>
        public override void Remove_Judoka(ICollection<vue_judoka> judokas, UserControl c)
        {
            foreach (vue_epreuve vepreuve in vepreuves)
            {
                IHM.Individuel.Epreuves.Inscription.InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_individuel, vepreuve);

                foreach (vue_judoka judoka in judokas)
                {
                    // vjudokas_epreuve is indexed by the inscription control's epreuve id, so
                    // every cached epreuve needs an entry there.
                    vue_judoka vj = vjudokas_epreuve[inscription.Epreuve.id].FirstOrDefault(o => o.id == judoka.id);
                    if (vj != null)
                    {
                        vjudokas_epreuve[inscription.Epreuve.id].Remove(vj);
                    }
                }

                // The originating control is updated at Normal priority and the others at Render.
                // The queued delegate reads judokas when it runs, so the caller should not change
                // that collection afterwards.
                inscription.Dispatcher.BeginInvoke(c == inscription ? DispatcherPriority.Normal : DispatcherPriority.Render, new DispatcherOperationCallback(delegate
                {
                    foreach (vue_judoka judoka in judokas)
                    {
                        vue_judoka j = inscription.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                        if (j != null)
                        {
                            inscription.ItemsSource.Remove(j);
                        }
                    }
                    return null;
                }), null);
            }

            IHM.Individuel.Accueil.Judokas.ListeJudoka listJudokas = OutilsNavigation.GetListeJudoka(windows_individuel);

            // The lock on vjudokas' SyncRoot serialises this removal with the merges done under
            // the same lock in Update_Judoka and Update_Epreuve.
            using (TimedLock.Lock(((System.Collections.ICollection)vjudokas).SyncRoot))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    vue_judoka j = vjudokas.FirstOrDefault(o => o.id == judoka.id);
                    if (j != null)
                    {
                        vjudokas.Remove(j);
                    }
                }
            }

            listJudokas.Dispatcher.BeginInvoke(c == listJudokas ? DispatcherPriority.Normal : DispatcherPriority.Render, new DispatcherOperationCallback(delegate
            {
                foreach (vue_judoka judoka in judokas)
                {
                    vue_judoka j = listJudokas.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                    if (j != null)
                    {
                        listJudokas.ItemsSource.Remove(j);
                    }
                }
                return null;
            }), null);

            // The local context is named DC and hides the static member, which is why the
            // connection string is read through DialogControleur.DC.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    // Only the first EpreuveJudoka row linking the judoka is looked up; it is
                    // marked for deletion before the Judoka row and both go in the single
                    // SaveChanges below.
                    EpreuveJudoka epreuve_judoka = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == judoka.id);

                    if(epreuve_judoka!=null)
                    {
                        DC.EpreuveJudoka.Remove(epreuve_judoka);
                    }

                    Judoka j = DC.Judoka.FirstOrDefault(o => o.id == judoka.id);

                    if (j != null)
                    {
                        DC.Judoka.Remove(j);
                    }
                }

                DC.SaveChanges();
            }

            DialogControleur.DC.GestionClients.UpdateJudokas();
        }

        public override void Remove_Equipe(ICollection<Equipe> equipes, UserControl c)
        {

        }


        public override void Update_Equipe(ICollection<Equipe> equipes, UserControl c)
        {

        }


        /// <summary>
        /// Reloads the whole vue_judoka view once and merges it, for the given judokas only, into
        /// every per-epreuve cache and then the global cache. It queues refreshes only for controls
        /// whose list changed. It then refreshes every tirage and classement control of every
        /// phase, and updates the animation window and the clients.
        /// </summary>
        public override void Update_Judoka(ICollection<Judoka> judokas, UserControl c)
        {
            ICollection<vue_judoka> new_vjudoka = new List<vue_judoka>();

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // One snapshot taken before any merge, so all controls are updated from the same
                // database state.
                new_vjudoka = DC.vue_judoka.ToList();
            }

            foreach (vue_epreuve vepreuve in vepreuves)
            {
                IHM.Individuel.Epreuves.Inscription.InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_individuel, vepreuve);

                // The control's own epreuve id is the filter, so only judokas entered in that
                // epreuve are added to its list.
                bool u = UpdateListeJudoka(inscription.Epreuve.id, vjudokas_epreuve[inscription.Epreuve.id], new_vjudoka, judokas);
                if (!u)
                    continue;

                inscription.Dispatcher.BeginInvoke(c == inscription ? DispatcherPriority.Normal : DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    inscription.UpdateControl();
                    OutilsNavigation.GetEpreuveFormule(windows_individuel, inscription.Epreuve).InitialisationControl();
                    OutilsNavigation.EnableFormule(windows_individuel, inscription.Epreuve);

                    // Only the originating control closes the busy indicator, after its own
                    // refresh, and only if the indicator is still showing.
                    if (c == inscription && windows_individuel.RadBusyIndicator1.IsBusy)
                    {
                        DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                    }
                    return null;
                }), null);
            }


            IHM.Individuel.Accueil.Judokas.ListeJudoka listJudokas = OutilsNavigation.GetListeJudoka(windows_individuel);
            bool isUpdate_vjudokas = false;
            using (TimedLock.Lock(((System.Collections.ICollection)vjudokas).SyncRoot))
            {
                // Null filter: the global list takes every judoka that has a fresh row, whatever
                // its epreuve.
                isUpdate_vjudokas = UpdateListeJudoka(null, vjudokas, new_vjudoka, judokas);
            }

            if (isUpdate_vjudokas)
            {
                listJudokas.Dispatcher.BeginInvoke(c == listJudokas ? DispatcherPriority.Normal : DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                {
                    listJudokas.UpdateControl();
                    if (c == listJudokas)
                    {
                        DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                    }
                    return null;
                }), null);
            }

            foreach (vue_epreuve vep in vepreuves)
            {
                ICollection<Phase> phases = null;

                // A context per epreuve, used only to list its phases; the queued delegates cannot
                // use it because it is disposed by the time they run.
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    phases = DC.Phase.Where(o => o.epreuve == vep.id).ToList();

                    foreach (Phase phase in phases)
                    {
                    TirageControl cTirage = OutilsNavigation.GetEpreuveTirage(windows_individuel, vep, phase);
                        if (cTirage != null)
                        {
                            cTirage.Dispatcher.BeginInvoke(c == cTirage ? DispatcherPriority.Normal : DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                            {
                                // Each queued refresh opens its own context because it runs later,
                                // after the enclosing using block has disposed DC.
                                using (JudoEntities DC2 = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                                {
                                    cTirage.UpdateAffichageTirage(DC2);
                                }
                                if (c == cTirage)
                                {
                                    DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                                }
                                return null;
                            }), null);
                        }

                    ClassementControl cClassement = OutilsNavigation.GetEpreuveClassement(windows_individuel, vep, phase);
                        if (cClassement != null)
                        {
                            cClassement.Dispatcher.BeginInvoke(c == cClassement ? DispatcherPriority.Normal : DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                        {
                            using (JudoEntities DC2 = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                            {
                                cClassement.UpdateAffichageClassement(DC2);
                            }
                            if (c == cClassement)
                            {
                                DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                            }
                            return null;
                        }), null);
                        }
                    }
                }
            }

            // Queued at Normal priority, so the animation window updates after the originating
            // control's refresh already in the queue.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                windows_individuel.AnimationWin.UpdateInscription();
            }, System.Windows.Threading.DispatcherPriority.Normal);

            DialogControleur.DC.GestionClients.UpdateJudokas();
        }

        /// <summary>
        /// Applies an edit of one epreuve using the caller's open context, so the caller owns DC
        /// and its lifetime. Lists, judoka list, context menus and export panel are rebuilt before
        /// clients are told and exports regenerated.
        /// </summary>
        public override void Update_EditEpreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            OutilsNavigation.GetListeEpreuvesByAccueil(windows_individuel).UpdateControls(DC);
            OutilsNavigation.GetListeEpreuves(windows_individuel).ModifyEpreuve(epreuve, false, DC);
            OutilsNavigation.GetListeJudoka(windows_individuel).InitialisationControl();

            foreach (vue_epreuve vepreuve in vepreuves)
            {
                OutilsNavigation.GetEpreuveInscription(windows_individuel, vepreuve).CreerContextMenu(DC);
            }

            OutilsNavigation.GetAcceuil(windows_individuel).Export.InitialisationControl();

            DialogControleur.DC.GestionClients.UpdateOrganisation();
            ExportVideo.GenereAll();
        }

        /// <summary>
        /// Same sequence as Update_EditEpreuve; the only difference is the true flag passed to
        /// ModifyEpreuve for a deleted epreuve.
        /// </summary>
        public override void Delete_Epreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            OutilsNavigation.GetListeEpreuvesByAccueil(windows_individuel).UpdateControls(DC);
            OutilsNavigation.GetListeEpreuves(windows_individuel).ModifyEpreuve(epreuve, true, DC);
            OutilsNavigation.GetListeJudoka(windows_individuel).InitialisationControl();

            foreach (vue_epreuve vepreuve in vepreuves)
            {
                OutilsNavigation.GetEpreuveInscription(windows_individuel, vepreuve).CreerContextMenu(DC);
            }

            OutilsNavigation.GetAcceuil(windows_individuel).Export.InitialisationControl();

            DialogControleur.DC.GestionClients.UpdateOrganisation();
            ExportVideo.GenereAll();
        }

        /// <summary>
        /// With a phase, only that phase of the epreuve control is updated. Without one, the whole
        /// epreuve control is reinitialised on its "Inscription" view and the clients receive the
        /// organisation again.
        /// </summary>
        public override void Update_Epreuve(vue_epreuve epreuve, Phase phase)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsNavigation.GetListeEpreuvesByAccueil(windows_individuel).UpdateControls(DC);
            }

            if (phase != null)
            {
                var epreuve_control = OutilsNavigation.GetEpreuve(windows_individuel, epreuve);
                epreuve_control.UpdatePhase(phase);
            }
            else
            {
                OutilsNavigation.GetEpreuve(windows_individuel, epreuve).InitControls(epreuve, "Inscription");
                DialogControleur.DC.GestionClients.UpdateOrganisation();
            }


            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ExportVideo.GenereAll();
            }
        }


        /// <summary>
        /// Full reload from the caller's context: epreuves are re-read sorted, and the setter sorts
        /// them again. The global judoka cache is replaced wholesale, not merged, and then every
        /// list control is reinitialised.
        /// </summary>
        public override void Update_Epreuve(JudoEntities DC)
        {
            vepreuves = DC.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList() as IList<vue_epreuve>;

            using (TimedLock.Lock(((System.Collections.ICollection)vjudokas).SyncRoot))
            {
                // The lock taken is the SyncRoot of the list being replaced, so code locking the
                // new list afterwards uses a different object.
                vjudokas = DC.vue_judoka.ToList();
            }



            OutilsNavigation.GetListeJudoka(windows_individuel).InitialisationControl();


            OutilsNavigation.GetListeEpreuves(windows_individuel).UpdateControls(DC);
            OutilsNavigation.GetListeEpreuvesByAccueil(windows_individuel).UpdateControls(DC);

            OutilsNavigation.GetAcceuil(windows_individuel).Export.InitialisationControl();

            DialogControleur.DC.GestionClients.UpdateOrganisation();
            ExportVideo.GenereAll();
        }


        public override void server_OnCombatTermine(object sender, IList<Combat> combats)
        {
            // All combat updates run on the UI thread at Normal priority with one context shared
            // by Update_Combat and every Update_Deroulement call.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Update_Combat(combats, DC, true);

                    foreach(Combat c in combats)
                    {
                        Update_Deroulement(c, DC);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }


        /// <summary>
        /// Pushes finished or changed fights to the draw controls, then runs the result exports,
        /// the per-tapis client updates and exports, and a global client update. updatePoule adds
        /// the fights returned by OutilsTirage.Update_Poule to the set.
        /// </summary>
        public override void Update_Combat(IList<Combat> combats, JudoEntities DC, bool updatePoule)
        {
            // An empty list returns before any export or client notification.
            if (combats.Count == 0)
                return;

            IList<Combat> combats_tap = new List<Combat>();

            // Deduplicates by id keeping the first occurrence; input ids 3, 3, 8 give combats_tap
            // with 3 and 8.
            foreach (Combat c in combats)
            {
                if (combats_tap.Count(o => o.id == c.id) == 0)
                    combats_tap.Add(c);
            }

          

            if (updatePoule)
            {
                // Update_Poule gets the original list, duplicates included; only fights whose id
                // is not yet in combats_tap are appended.
                foreach (Combat c in OutilsTirage.Update_Poule(combats, DC))
                {
                    if (combats_tap.Count(o => o.id == c.id) == 0)
                        combats_tap.Add(c);
                }
            }

            // Each phase is handled once. It is skipped silently when it is not in the database,
            // when its epreuve is not in the cached vepreuves, or when no tirage control exists
            // for it.
            foreach (int id in combats_tap.Select(o => o.phase).Distinct().ToList())
            {
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == id);

                if (phase == null)
                    continue;

                vue_epreuve vepreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);

                if (vepreuve == null)
                    continue;
                               

                TirageControl cTirage = OutilsNavigation.GetEpreuveTirage(windows_individuel, vepreuve, phase);

                if (cTirage == null)
                    continue;

                // The phase type picks the sub-control: the poule view takes the fight alone, the
                // tableau view also gets the context.
                if (phase.typePhase == (int)PhaseDataAccessLayer.Ty_Phase.POULE)
                {
                    IHM.Individuel.Epreuves.Tirage.Poule.TiragePouleControl tp = cTirage._poule;

                    foreach (Combat combat in combats_tap.Where(o => o.phase == id))
                    {
                        tp.UpdateCombat(combat);
                    }

                }
                else if (phase.typePhase == (int)PhaseDataAccessLayer.Ty_Phase.TABLEAU)
                {
                    IHM.Individuel.Epreuves.Tirage.Tableau.TirageTableauControl t = cTirage._tableau;
                    foreach (Combat combat in combats_tap.Where(o => o.phase == id))
                    {
                        t.UpdateCombat(combat, DC);

                    }
                }
                // The result export runs once per handled phase, after all its fights are applied.
                DialogControleur.DC.GestionExportation.GenereResultat(vepreuve, phase);
            }

            foreach (int id_tapis in combats_tap.Select(o => o.tapis).Distinct())
            {
                // Tapis 0 gets no per-tapis update or export; those fights still reach the global
                // update below.
                if (id_tapis != 0)
                {
                    DialogControleur.DC.GestionClients.UpdateCombat(id_tapis, combats_tap);
                    DialogControleur.DC.GestionExportation.GenereTapis(id_tapis);
                }
            }

            DialogControleur.DC.GestionClients.UpdateCombat(null, combats_tap);
            ExportVideo.GenereAll();
        }


        public override void Update_Deroulement()
        {
            // Replaces the window's Deroulement with a new DeroulementControl built with false,
            // dropping the previous control and its lists.
            windows_individuel.Deroulement = new IHM.Individuel.Deroulement.DeroulementControl(false);
        }


        /// <summary>
        /// Updates the running-order view for one fight in every decoupage that lists it. A fight
        /// with no vainqueur is refreshed in place. A decided fight is removed, its group's
        /// remaining count is recomputed, and empty groups and supergroups are dropped.
        /// </summary>
        public override void Update_Deroulement(Combat combat, JudoEntities DC)
        {
            IHM.Individuel.Deroulement.DeroulementControl dc = OutilsNavigation.GetDeroulement(windows_individuel);
            if (dc == null)
                return;

            foreach (IHM.Tools.Deroulement.DecoupageTapis decoupage in dc.liste_decoupage)
            {
                vue_combat combat_groupe = decoupage.combats.FirstOrDefault(o => o.combat_id == combat.id);

                if (combat_groupe == null)
                    continue;

                if (!combat.vainqueur.HasValue)
                {
                    combat_groupe.Update(combat);
                }
                else
                {
                    decoupage.combats.Remove(combat_groupe);
                    decoupage.SetListeCombats();

                    // The supergroup list is locked while groups are counted and removed,
                    // serialising with other code locking the same SyncRoot.
                    using (TimedLock.Lock(((System.Collections.ICollection)decoupage.liste_superGroupe).SyncRoot))
                    {
                        foreach (IHM.Tools.Deroulement.SuperGroupe sg in decoupage.liste_superGroupe)
                        {
                            vue_groupe groupe = sg.groupes.FirstOrDefault(o => o.groupe_id == combat_groupe.combat_groupe);

                            if (groupe == null)
                                continue;

                            // The remaining count is the number of fights of that group still in
                            // the decoupage after the removal above; the removal test below reads
                            // nb_combats_restant.
                            groupe.nb_combats_restant1 = decoupage.combats.Count(o => o.combat_groupe == combat_groupe.combat_groupe);

                            if (groupe.nb_combats_restant == 0)
                            {
                                sg.groupes.Remove(groupe);
                            }
                        }

                        // ToList takes a copy first because removing from liste_superGroupe while
                        // enumerating it directly would throw InvalidOperationException.
                        foreach (IHM.Tools.Deroulement.SuperGroupe grp in decoupage.liste_superGroupe.Where(o => o.groupes.Count == 0).ToList())
                        {
                            decoupage.liste_superGroupe.Remove(grp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the fight counters on the cached phase that has phase1's id, in every cached
        /// epreuve that contains it. The phase's fights are loaded once per match and counted in
        /// memory.
        /// </summary>
        public override void UpdatePhase(Phase phase1, JudoEntities DC)
        {
            foreach (vue_epreuve vepreuve in DialogControleur.DC.vepreuves)
            {
                vue_epreuve_phase phase = vepreuve.phases.FirstOrDefault(o => o.id == phase1.id);
                if (phase == null)
                    continue;

                if (phase.type_phase == (int)PhaseDataAccessLayer.Ty_Phase.POULE)
                {
                    var temp = DC.Combat.Where(o => o.phase == phase.id).ToList();
                    phase.nbcombattotal = temp.Count(o => o.phase == phase.id);
                    // In a poule, every fight without a vainqueur counts as remaining.
                    phase.nbcombat = temp.Count(o => o.phase == phase.id && !o.vainqueur.HasValue);
                    phase.valid = (int)(phase1 == null ? -1 : phase1.etat);
                }
                else if (phase.type_phase == (int)PhaseDataAccessLayer.Ty_Phase.TABLEAU)
                {
                    var temp = DC.Combat.Where(o => o.phase == phase.id).ToList();
                    phase.nbcombattotal = temp.Count(o => o.phase == phase.id);
                    // In a tableau the remaining fights are split by reference. Example:
                    // unfinished fights "1A" and "2B" give nbcombat 1 and nbcombatRep 1.
                    phase.nbcombat = temp.Count(o => o.phase == phase.id && !o.vainqueur.HasValue && o.reference.StartsWith("1"));
                    phase.nbcombatRep = temp.Count(o => o.phase == phase.id && !o.reference.StartsWith("1") && !o.vainqueur.HasValue);
                    phase.valid = (int)(phase1 == null ? -1 : phase1.etat);
                }
            }
        }


        /// <summary>
        /// Refreshes every judoka entered in the phase's epreuve through Update_Judoka with no
        /// originating control, then regenerates exports.
        /// </summary>
        public override void UpdateClassement(Phase phase1, JudoEntities DC)
        {
            ICollection<Judoka> judokas = DC.GetJudokaEpreuve(phase1.epreuve).ToList();
            Update_Judoka(judokas, null);
            ExportVideo.GenereAll();
        }

        /// <summary>
        /// Time of the last progress update shown; MI_Dert uses it to throttle.
        /// </summary>
        DateTime _ref = DateTime.Now;

        public override void MI_Dert(int index, int maximum, string info1)
        {
            // Calls within 30 ms of the last shown update are dropped, except the final one where
            // index equals maximum, so the indicator always closes.
            if ((DateTime.Now - _ref).TotalMilliseconds < 30 && index != maximum)
                return;

            _ref = DateTime.Now;

            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                if (index != maximum)
                {
                    StyleManager.SetTheme(windows_individuel.RadBusyIndicator1, new Expression_DarkTheme());
                    windows_individuel.RadBusyIndicator1.IsIndeterminate = false;
                    windows_individuel.RadBusyIndicator1.IsBusy = true;
                    windows_individuel.RadBusyIndicator1.BusyContent = info1;
                    // Integer percentage: index 50 of maximum 200 gives 25. maximum must be
                    // nonzero unless index equals it, or the division throws.
                    windows_individuel.RadBusyIndicator1.ProgressValue = index * 100 / maximum;

                    
                }
                else
                {
                    // Reaching maximum hides the indicator instead of showing 100%.
                    windows_individuel.RadBusyIndicator1.IsBusy = false;
                }
            }, System.Windows.Threading.DispatcherPriority.Background);

            
            App.DoEvents();
        }

        /// <summary>
        /// Shows or hides the busy indicator in indeterminate mode with the Windows8 theme; MI_Dert
        /// switches to determinate mode with the dark theme. Update_Judoka calls it with false to
        /// close the indicator after the originating control refreshes.
        /// </summary>
        public override void MI_In(bool IsBysy, string info1)
        {
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                StyleManager.SetTheme(windows_individuel.RadBusyIndicator1, new Windows8Theme());
                windows_individuel.RadBusyIndicator1.IsIndeterminate = true;
                
                windows_individuel.RadBusyIndicator1.IsBusy = IsBysy;
                windows_individuel.RadBusyIndicator1.BusyContent = info1;

                noyau.Tools.Outils.Refresh(windows_individuel.RadBusyIndicator1);
            }, System.Windows.Threading.DispatcherPriority.Background);
            

            App.DoEvents();
        }
    }
}
