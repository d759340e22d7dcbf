/*
 * Keeps a competition window's screens in step with the database. When judokas, events, phases or
 * combats change, it reloads rows through short-lived JudoEntities contexts, refreshes the cached
 * view lists (vjudokas, vjudokas_epreuve, vepreuves) and queues the matching refresh on each
 * control's dispatcher. A caller that starts a change passes its own control as c, so that control
 * is refreshed at Normal priority and the others at Background. Server events (a new registration,
 * finished combats) are first moved onto the UI thread and then follow the same Update_* paths,
 * which end by notifying connected clients. Long jobs, such as building a catch-up pool, run on a
 * BackgroundWorker and report through MI_In and MI_Dert, which drive the window's busy indicator.
 */
using AppGestion.IHM;
using AppGestion.IHM.Shiai.Accueil;
using AppGestion.IHM.Shiai.Accueil.Epreuves;
using AppGestion.IHM.Shiai.Accueil.Judokas;
using AppGestion.IHM.Shiai.Deroulement;
using AppGestion.IHM.Shiai.Epreuves.Inscription;
using AppGestion.IHM.Shiai.Epreuves.Tirage;
using AppGestion.IHM.Shiai.Epreuves.Tirage.Poule;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using SannerBarcode.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Tools;
using Tools.Outils;
using static AppGestion.noyau.Tools.OutilsInscription;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace AppGestion.Controles
{
    public class ControleurShiai : DialogControleur
    {
        /// <summary>
        /// Event view rows kept sorted by sexe, highest value first, by the property setter below;
        /// every per-event loop in this class walks this list.
        /// </summary>
        private IList<vue_epreuve> _vepreuves = new List<vue_epreuve>();
        /// <summary>
        /// At most one of this field and _liste_control_activ is non-null, because each property
        /// setter clears the other; a barcode scan is routed to whichever one was set last.
        /// </summary>
        private InscriptionControl _epreuve_control_activ = null;
        private ListeJudoka _liste_control_activ = null;
        /// <summary>
        /// Time of the last busy-indicator update made by MI_Dert, used to skip updates that come
        /// less than 30 ms apart.
        /// </summary>
        private DateTime _ref = DateTime.Now;

        public ControleurShiai()
            : base()
        {
        }

        public override IList<vue_epreuve> vepreuves
        {
            get { return _vepreuves; }
            set
            {
                // LINQ ordering is stable, so a list already sorted by sexe and then by name keeps
                // its name order within each sexe after this sort. Update_Epreuve(JudoEntities)
                // relies on this.
                _vepreuves = value.OrderByDescending(o => o.sexe)
                    .ToList();
            }
        }

        public InscriptionControl InscriptionActive
        {
            get { return _epreuve_control_activ; }
            set
            {
                _epreuve_control_activ = value;
                // Setting the registration control clears the judoka list, so a later scan cannot
                // be sent to both.
                _liste_control_activ = null;
            }
        }

        public ListeJudoka ListeJudokaActive
        {
            get { return _liste_control_activ; }
            set
            {
                _liste_control_activ = value;
                // Same exclusivity in the other direction: choosing the judoka list drops the
                // active registration control.
                _epreuve_control_activ = null;
            }
        }

        #region scanner
        public override void Scan_ScanCompleted(object sender, ScanCompletedRoutedEventArgs e)
        {
            // The scanner is stopped before the result is parsed, so a second scan cannot arrive
            // while this one is being handled.
            _scanner.Stop();
            string licence = "";
            // Only the substring matched by RegexLicence is used as the licence number. A scan
            // without a match shows an alert and returns without touching any control.
            if (OutilsTools.RegexLicence.IsMatch(e.Result))
            {
                Match match = OutilsTools.RegexLicence.Match(e.Result);
                licence = match.Value;
            }
            else
            {
                string titre = "Opération non implémenté !";
                string info1 = "Aucun numéro de licence n'a été trouvé !";
                LogTools.Alert(titre, info1, "OK");
                return;
            }
            // The raw scan is kept in _lastResultScan only when it splits into exactly six
            // semicolon-separated fields, for example "a;b;c;d;e;f".
            if (e.Result.Split(';').Count() == 6)
            {
                _lastResultScan = e.Result;
            }
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The licence goes into the search box of the active target and triggers its
                // search there. If neither target is set, the scan ends with no visible effect.
                if (_liste_control_activ != null)
                {
                    _liste_control_activ.TBNumLicence.Text = licence;
                    _liste_control_activ.Rechercher(licence);                    
                }
                else if(_epreuve_control_activ !=null)
                {
                    _epreuve_control_activ.TBNumLicence.Text = licence;
                    _epreuve_control_activ.Rechercher(licence);
                }
            }
        }
        #endregion

        /// <summary>
        /// Binds the stable and not-stable indicator rectangles of the judoka list and of every
        /// event's registration control to the same DC.Pesee object, so all of them follow one
        /// scale state.
        /// </summary>
        public override void SetPesee()
        {
            ListeJudoka listJudokas = OutilsNavigation.GetListeJudoka(windows_shiai);
            listJudokas.RectStable.DataContext = DC.Pesee;
            listJudokas.RectNotStable.DataContext = DC.Pesee;
            foreach (vue_epreuve epreuve in vepreuves)
            {
                InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_shiai, epreuve);
                inscription.RectStable.DataContext = DC.Pesee;
                inscription.RectNotStable.DataContext = DC.Pesee;
            }
        }

        public override void server_OnInscription(object sender, Judoka judoka)
        {
            // Registration events arrive off the UI thread, so the refresh is posted to the
            // application dispatcher. Passing a null control makes every queued refresh inside
            // Update_Judoka run at Background priority.
            OutilsTools.ExecOnUiThread(Application.Current, delegate ()
            {
                Update_Judoka(new List<Judoka>() { judoka },null);
            }, DispatcherPriority.Background);            
        }

        /// <summary>
        /// Merges freshly loaded view rows (list_new_vj) for the given judokas into a cached list.
        /// A null id_epreuve means the global list, which accepts any judoka; otherwise only rows
        /// of that event are added. Returns true when at least one row was added, replaced or
        /// removed, so the caller can skip a UI refresh when nothing changed.
        /// </summary>
        public bool UpdateListeJudoka(int? id_epreuve, IList<vue_judoka> liste, ICollection<vue_judoka> list_new_vj ,ICollection<Judoka> judokas)
        {
            bool update = false;

            foreach (Judoka judoka in judokas)
            {
                vue_judoka new_vj = list_new_vj.FirstOrDefault(o => o.id == judoka.id);
                vue_judoka vj = liste.FirstOrDefault(o => o.id == judoka.id);
                // A judoka with no fresh row, for example one no longer in the view, leaves the
                // cached list untouched.
                if (new_vj == null)
                {
                    //on ne fait rien
                }
                else if (vj == null)
                {
                    // A fresh row is added only to the global list or to the list of its own
                    // event. Example: id_epreuve 5 with new_vj.idepreuve 8 is not added.
                    if (!id_epreuve.HasValue || id_epreuve == new_vj.idepreuve )
                    { 
                        // Combat points are computed before the row goes into the list, so bound
                        // controls never show a row without them.
                        new_vj.CalculeCombatPoint();
                        liste.Add(new_vj);
                        update = true;
                    }
                }
                else
                {
                    // Removal needs both event ids to be non-zero and different. Example:
                    // id_epreuve 5, cached idepreuve 5, fresh idepreuve 8 removes the row. A fresh
                    // idepreuve of 0 falls through to the in-place replacement instead.
                    if (id_epreuve.HasValue && new_vj.idepreuve != vj.idepreuve && new_vj.idepreuve != 0 && vj.idepreuve != 0)
                    {
                        liste.Remove(vj);
                        update = true;
                    }
                    else
                    {                        
                        new_vj.CalculeCombatPoint();
                        int index = liste.IndexOf(vj);
                        // The row is replaced at the same index rather than removed and added
                        // again, so its position in the list is kept.
                        liste[index] = new_vj;
                        update = true;
                    }
                }
            }
            // When id_epreuve is null, no event matches and this step is skipped.
            vue_epreuve ep = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == id_epreuve);
            if (ep != null)
            {
                // Each count is read and written back unchanged so that the setters run again; the
                // values themselves do not change.
                var nb1 = ep.nbjudoka;
                var nb2 = ep.nbparticipant;
                ep.nbjudoka = nb1;
                ep.nbparticipant = nb2;
            }
            return update;
        }

        /// <summary>
        /// Removes the judokas in four stages: the per-event caches, each registration control's
        /// items (queued on its dispatcher), the global cache under its lock, and then the
        /// database. The database stage uses one context and one SaveChanges, and clients are
        /// notified last.
        /// </summary>
        public override void Remove_Judoka(ICollection<vue_judoka> judokas, UserControl c)
        {
            foreach (vue_epreuve epreuve in vepreuves)
            {   
                InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_shiai, epreuve);
                foreach (vue_judoka judoka in judokas)
                {
                    // vjudokas_epreuve is indexed by event id, so every event shown in vepreuves
                    // needs an entry there, or this lookup fails.
                    vue_judoka del = vjudokas_epreuve[inscription.Epreuve.id].FirstOrDefault(o => o.id == judoka.id);
                    if (del != null)
                    {
                        vjudokas_epreuve[inscription.Epreuve.id].Remove(del);
                    }
                }
                // The control that asked for the removal gets Normal priority and the other
                // controls get Background. This matches the pattern used by Update_Judoka.
                inscription.Dispatcher.BeginInvoke((c == inscription ? DispatcherPriority.Normal : DispatcherPriority.Background), new DispatcherOperationCallback(delegate
                {
                    foreach (vue_judoka judoka in judokas)
                    {
                        vue_judoka vj = inscription.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                        if (vj != null)
                        {
                            inscription.ItemsSource.Remove(vj);
                        }
                    }
                    return null;
                }), null);
            }

            ListeJudoka listJudokas = OutilsNavigation.GetListeJudoka(windows_shiai);
            // The global cache is edited only while its SyncRoot is held, as in Update_Judoka,
            // Update_Epreuve and AddPouleWork, which also read or replace it.
            using (TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    vue_judoka del = vjudokas.FirstOrDefault(o => { return o.id == judoka.id; });
                    if (del != null)
                    {
                        vjudokas.Remove(del);
                    }
                }
            }
            listJudokas.Dispatcher.BeginInvoke((c == listJudokas ? DispatcherPriority.Normal : DispatcherPriority.Background), new DispatcherOperationCallback(delegate
            {
                foreach (vue_judoka judoka in judokas)
                {
                    vue_judoka vj = listJudokas.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                    if (vj != null)
                    {
                        listJudokas.ItemsSource.Remove(vj);
                    }
                }
                return null;
            }), null);
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    // FirstOrDefault takes one EpreuveJudoka row per judoka. The registration row
                    // is marked for removal before the judoka row, and both are deleted by the
                    // single SaveChanges below.
                    EpreuveJudoka inscri = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == judoka.id);
                    if (inscri != null)
                    {
                        DC.EpreuveJudoka.Remove(inscri);
                    }
                    Judoka j = DC.Judoka.FirstOrDefault(o => o.id == judoka.id);
                    if (j != null)
                    {
                        DC.Judoka.Remove(j);
                    }
                }
                DC.SaveChanges();
            }
            DC.GestionClients.UpdateJudokas();
        }

        public override void Remove_Equipe(ICollection<Equipe> equipes, UserControl c)
        {  
        }

        public override void Update_Equipe(ICollection<Equipe> equipes, UserControl c)
        {
        }

        /// <summary>
        /// Reloads the whole vue_judoka view once and reuses it for every cached list. It then
        /// refreshes each event's registration control, the global judoka list, the draw control of
        /// every phase and the animation window, and ends by notifying clients. The busy indicator
        /// is switched off by whichever refresh belongs to the calling control c.
        /// </summary>
        public override void Update_Judoka(ICollection<Judoka> judokas, UserControl c)
        {
            ICollection<vue_judoka> list_new_vj = null;

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            { 
                list_new_vj = DC.vue_judoka.ToList();
            }

            foreach (vue_epreuve epreuve in vepreuves)
            {
                InscriptionControl inscription = OutilsNavigation.GetEpreuveInscription(windows_shiai, epreuve);

                // The merge runs on the calling thread. Only the UI refresh is queued, and it is
                // skipped entirely when the merge reports no change for that event.
                bool update = UpdateListeJudoka(inscription.Epreuve.id, vjudokas_epreuve[inscription.Epreuve.id], list_new_vj, judokas);
                if (!update)
                {
                    continue;
                }       

                inscription.Dispatcher.BeginInvoke((c == inscription ? DispatcherPriority.Normal : DispatcherPriority.Background), new DispatcherOperationCallback(delegate
                {
                    inscription.UpdateControl(judokas.ToList());                    
                    // The indicator is cleared only if this control started the update and the
                    // window still shows it as busy, so a refresh triggered by another control
                    // leaves the indicator alone.
                    if (c == inscription && windows_shiai.RadBusyIndicator1.IsBusy)
                    {
                        DC.MI_In(false, "Mise à jour IHM ...");
                    }
                    return null;
                }), null);
            }

            ListeJudoka listJudokas = OutilsNavigation.GetListeJudoka(windows_shiai);

            bool updateListe = false;
            using (TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                // A null event id makes the merge accept judokas of every event into the global
                // list.
                updateListe = UpdateListeJudoka(null, vjudokas, list_new_vj, judokas);
            }
            if (updateListe)
            {
                listJudokas.Dispatcher.BeginInvoke((c == listJudokas ? DispatcherPriority.Normal : DispatcherPriority.Background), new DispatcherOperationCallback(delegate
                {
                    listJudokas.UpdateControl();
                    if (c == listJudokas)
                    {
                        DC.MI_In(false, "Mise à jour IHM ...");
                    }
                    return null;
                }), null);
            }            
            
            foreach(vue_epreuve vep in vepreuves)
            {
                IList<Phase> phases = null;
                // The context stays open until the draw controls' dispatched updates have been
                // queued. Each callback opens its own context.
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    phases = DC.Phase.Where(o => o.epreuve == vep.id).ToList();
                    foreach (Phase phase in phases)
                    {
                        // A phase whose draw control cannot be found returns null and is skipped.
                        TirageControl cTirage = OutilsNavigation.GetEpreuveTirage(windows_shiai, vep, phase);

                        if (cTirage != null)
                        {                            
                            cTirage.Dispatcher.BeginInvoke((c == cTirage ? DispatcherPriority.Normal : DispatcherPriority.Background),
                                new DispatcherOperationCallback(delegate
                                {
                                    using (JudoEntities DCT = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                                    {
                                        cTirage.UpdateAffichageTirage(DCT);
                                    }
                                    if (c == cTirage)
                                    {
                                        DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                                    }
                                    return null;
                                }), null);
                        }
                    }
                }
            }

            // The animation window is refreshed after all control updates have been queued at
            // Normal or Background priority; it is queued at Normal priority itself.
            OutilsTools.ExecOnUiThread(Application.Current, delegate ()
            {
                windows_shiai.AnimationWin.UpdateInscription();
            }, DispatcherPriority.Normal);
            DC.GestionClients.UpdateJudokas();
        }

        /// <summary>
        /// Rebuilds every piece of the UI that shows the list of events after an event has been
        /// edited: the home list, the event tree, the context menus of the judoka list and of each
        /// registration control, and the export panel. Connected clients receive the new
        /// organisation at the end.
        /// </summary>
        public override void Update_EditEpreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            OutilsNavigation.GetListeEpreuvesByAccueil(windows_shiai).UpdateControls(DC);
            OutilsNavigation.GetListeEpreuves(windows_shiai).ModifyEpreuve(epreuve, false, DC);
            OutilsNavigation.GetListeJudoka(windows_shiai).CreerContextMenu(DC);
            foreach (vue_epreuve ep in vepreuves)
            {
                OutilsNavigation.GetEpreuveInscription(windows_shiai, ep).CreerContextMenu();
            }

            OutilsNavigation.GetAcceuil(windows_shiai).Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();
        }

        /// <summary>
        /// Follows the same steps as Update_EditEpreuve. The only difference is the true flag
        /// passed to ModifyEpreuve, which marks this event as deleted.
        /// </summary>
        public override void Delete_Epreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            OutilsNavigation.GetListeEpreuvesByAccueil(windows_shiai).UpdateControls(DC);
            OutilsNavigation.GetListeEpreuves(windows_shiai).ModifyEpreuve(epreuve, true, DC);
            OutilsNavigation.GetListeJudoka(windows_shiai).CreerContextMenu(DC);
            foreach (vue_epreuve ep in vepreuves)
            {
                OutilsNavigation.GetEpreuveInscription(windows_shiai, ep).CreerContextMenu();
            }

            OutilsNavigation.GetAcceuil(windows_shiai).Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();
        }

        /// <summary>
        /// With a phase, only that phase of the event's control is refreshed. Without one, the
        /// event control is rebuilt on its registration view and clients receive the organisation
        /// again.
        /// </summary>
        public override void Update_Epreuve(vue_epreuve epreuve, Phase phase)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsNavigation.GetListeEpreuvesByAccueil(windows_shiai).UpdateControls(DC);
            }
                // From here on, DC is no longer the local context, which has been disposed, but
                // the shared controller object used for client notification.
                if (phase != null)
            {
               OutilsNavigation.GetEpreuve(windows_shiai, epreuve).UpdatePhase(phase);
            }
            else
            {
                OutilsNavigation.GetEpreuve(windows_shiai, epreuve).InitControls(epreuve, "Inscription");
                DC.GestionClients.UpdateOrganisation();
            }            
        }

        /// <summary>
        /// Reloads all events and all judoka view rows from the given context and recomputes each
        /// judoka's combat points while the cache lock is held. It then rebuilds the judoka list,
        /// the event tree, the home list and the export panel.
        /// </summary>
        public override void Update_Epreuve(JudoEntities DC)
        {
            // The name ordering survives because the vepreuves setter sorts again by sexe only,
            // and that sort is stable.
            vepreuves = DC.vue_epreuve.OrderByDescending(o => o.sexe)
                .ThenBy(o => o.nom)
                .ToList();
            using (TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                vjudokas = DC.vue_judoka.ToList();
                foreach (vue_judoka jud in vjudokas)
                {
                    jud.CalculeCombatPoint();
                }
            }
            OutilsNavigation.GetListeJudoka(windows_shiai).InitialisationControl();
            // MI_Dert is passed as the progress callback, so building the event tree can drive the
            // determinate busy indicator.
            OutilsNavigation.GetListeEpreuves(windows_shiai).InitTree(DC,MI_Dert);

            OutilsNavigation.GetListeEpreuvesByAccueil(windows_shiai).UpdateControls(DC);

            OutilsNavigation.GetAcceuil(windows_shiai).Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();
        }
        public override void server_OnCombatTermine(object sender, IList<Combat> combats)
        {
            // Finished combats are handled on the UI thread at Background priority with one shared
            // context: first Update_Combat with the whole batch, then one schedule update per
            // combat.
            OutilsTools.ExecOnUiThread(Application.Current, delegate ()
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Update_Combat(combats, DC, true);
                    foreach(Combat combat in combats)
                    {
                        Update_Deroulement(combat, DC);
                    }
                }
            }, DispatcherPriority.Background);
        }
        /// <summary>
        /// Handles a batch of combats in three passes: it recomputes points for every judoka
        /// involved, refreshes the pool view and result export of every phase involved, and pushes
        /// the combats to each mat's clients. An empty batch returns before any work.
        /// </summary>
        public override void Update_Combat(IList<Combat> combats, JudoEntities DC,bool updatePoule)
        {
            if (combats.Count == 0)
                return;
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
            {
                // Both participant columns are merged and deduplicated, so each judoka is
                // recomputed once. Example: combats 1 vs 2 and 2 vs 3 give ids 1, 2 and 3. Empty
                // participant slots (null) are skipped.
                foreach (int? i in combats.Select(o => o.participant1).Concat(combats.Select(o => o.participant2)).Distinct().ToList())
                {
                    if (!i.HasValue)
                        continue;
                    int id = i.Value;
                    vue_judoka vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == id);
                    if (vj == null)
                        continue;
                    vj.CalculeCombatPoint();
                }
            }
            // Each distinct phase is processed once. A missing phase, event or draw control skips
            // only that phase.
            foreach (int id in combats.Select(o => o.phase).Distinct().ToList())
            {
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == id);
                if (phase == null)
                    continue;
                vue_epreuve epreuve = DC.vue_epreuve.FirstOrDefault(o => o.id == phase.epreuve);
                if (epreuve == null)
                    continue;               
                TirageControl cTirage = OutilsNavigation.GetEpreuveTirage(windows_shiai, epreuve,phase);

                if (cTirage == null)
                    continue;

                TiragePouleControl cPoule = cTirage._poule;
                foreach (Combat combat in combats)
                {
                    cPoule.UpdateCombat(combat);
                }                
                DialogControleur.DC.GestionExportation.GenereResultat(epreuve, phase);
            }

            // A mat number of 0 is skipped. Each other distinct mat gets its own client update and
            // exported mat sheet.
            foreach (int tapis in combats.Select(o => o.tapis).Distinct())
            {
                if (tapis != 0)
                {
                    DialogControleur.DC.GestionClients.UpdateCombat(tapis, combats);
                    DialogControleur.DC.GestionExportation.GenereTapis(tapis);
                }
            }
            // After the per-mat updates, the whole batch is sent once more with a null mat,
            // followed by one JudoTV work request.
            DialogControleur.DC.GestionClients.UpdateCombat(null, combats);
            DialogControleur.DC.GestionJudoTV.AddWork();
        }

        public override void Update_Deroulement()
        {
            // Replaces the schedule control with a new instance, so none of the previous control's
            // split lists carry over.
            windows_shiai.Deroulement = new DeroulementControl(false);
        }

        /// <summary>
        /// Reflects one combat in every mat split that lists it. An unfinished combat (no winner)
        /// is updated in place. A finished combat is removed, and the group and super-group counts
        /// are shrunk to match.
        /// </summary>
        public override void Update_Deroulement(Combat combat, JudoEntities DC)
        {
            DeroulementControl deroulement = OutilsNavigation.GetDeroulement(windows_shiai);
            if (deroulement == null)
                return;
            foreach (DecoupageTapis decoupage in deroulement.liste_decoupage)
            {
                vue_combat combat_groupe = decoupage.combats.FirstOrDefault(o => o.combat_id == combat.id);
                if (combat_groupe == null)
                    continue;
                if (combat.vainqueur == null) //récupération combat non commençé si pb survenu entre 2 dans les poules
                {
                    combat_groupe.Update(combat);                    
                }
                else
                {
                    decoupage.combats.Remove(combat_groupe);
                    // The split's combat list is rebuilt right after the removal, so it no longer
                    // includes the finished combat before the groups are recounted.
                    decoupage.SetListeCombats();                   
                    using (TimedLock.Lock(((System.Collections.ICollection)(decoupage).liste_superGroupe).SyncRoot))
                    {
                        foreach (SuperGroupe superGroupe in decoupage.liste_superGroupe)
                        {
                            vue_groupe groupe = superGroupe.groupes.FirstOrDefault(o => o.groupe_id == combat_groupe.combat_groupe);
                            if (groupe == null)
                                continue;
                            // The remaining count is taken again from the split's current combats
                            // that belong to the same group. Example: a group with three combats
                            // listed before this one finished is recounted as 2.
                            groupe.nb_combats_restant1 = decoupage.combats.Count(o => o.combat_groupe == combat_groupe.combat_groupe);
                            if (groupe.nb_combats_restant == 0)
                            {
                                superGroupe.groupes.Remove(groupe);
                            }
                        }
                        // ToList takes a snapshot of the empty super-groups first, because
                        // removing items from the collection being enumerated would throw.
                        foreach(SuperGroupe superGroupe in decoupage.liste_superGroupe.Where(o => o.groupes.Count == 0).ToList())
                        {
                            decoupage.liste_superGroupe.Remove(superGroupe);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recounts combats for the phase in every event that contains it. For each phase type,
        /// nbcombattotal counts all combats and the other fields count only those without a winner.
        /// Phase types other than 1 and 2 are left unchanged.
        /// </summary>
        public override void UpdatePhase(Phase phase1, JudoEntities DC)
        {
            foreach(vue_epreuve vep in DialogControleur.DC.vepreuves)
            {
                vue_epreuve_phase phase = vep.phases.FirstOrDefault(o => o.id == phase1.id);
                if (phase == null)
                    continue;
                if (phase.type_phase == 1)
                {
                    List<Combat> combats = DC.Combat.Where(o => o.phase == phase.id)
                        .ToList();
                    phase.nbcombattotal = combats.Count(o => (o.phase == phase.id));
                    phase.nbcombat = combats.Count(o => (o.phase == phase.id && o.vainqueur == null));
                }
                else if (phase.type_phase == 2)
                {
                    List<Combat> combats = DC.Combat.Where(o => o.phase == phase.id)
                            .ToList();
                
                    phase.nbcombattotal = combats.Count(o => o.phase == phase.id);
                    // For type 2, combats without a winner are split by the first character of
                    // their reference. Example: "1-4" is counted in nbcombat and "2-1" in
                    // nbcombatRep.
                    phase.nbcombat = combats.Count(o => (o.phase == phase.id && o.vainqueur == null && o.reference.StartsWith("1")));
                    phase.nbcombatRep = combats.Count(o => (o.phase == phase.id && !o.reference.StartsWith("1") && o.vainqueur == null));
                }
            }
        }
        /// <summary>
        /// Reloads every judoka of the phase's event and sends them through the full Update_Judoka
        /// path with no calling control, so every refresh runs at Background priority.
        /// </summary>
        public override void UpdateClassement(Phase phase1, JudoEntities DC)
        {
            ICollection<Judoka> participant = DC.GetJudokaEpreuve(phase1.epreuve).ToList();
            Update_Judoka(participant, null);
        }
        
        /// <summary>
        /// Runs the pool creation on a worker thread so the UI stays responsive. The judoka list
        /// travels as the only element of an object array and comes back through
        /// import_RunWorkerCompleted.
        /// </summary>
        public void AddPouleRattrapage(IList<vue_judoka> judokas)
        {
            BackgroundWorker import = new BackgroundWorker();
            import.DoWork += new DoWorkEventHandler(AddPouleWork);
            import.RunWorkerCompleted += new RunWorkerCompletedEventHandler(import_RunWorkerCompleted);
            import.WorkerReportsProgress = false;
            import.WorkerSupportsCancellation = true;
            import.RunWorkerAsync(new object[] { judokas });
        }
        /// <summary>
        /// Runs after the worker finishes: it reloads events and the judoka cache, then refreshes
        /// the judokas the worker registered and hides the busy indicator. When the worker returned
        /// early, Result is null and an empty list is used instead.
        /// </summary>
        private void import_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                DialogControleur.DC.Update_Epreuve(DC);
                DialogControleur.DC.Update_Judoka(args.Result as ICollection<Judoka> ?? new List<Judoka>(), null);
                DialogControleur.DC.MI_In(false, "Création de la poule de rattrapage ...");
            }
        }
        /// <summary>
        /// Creates a new catch-up event, then copies each chosen judoka and registers the copy in
        /// that event as present. The registered judokas are returned through args.Result.
        /// </summary>
        private void AddPouleWork(Object s, DoWorkEventArgs args)
        {
            IList<vue_judoka> judokas = (args.Argument as object[]).ElementAt(0) as IList<vue_judoka>;
            ICollection<Judoka> list = new List<Judoka>();
            // An empty selection returns before any database work, leaving Result null.
            if (judokas.Count() == 0)
                return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                DialogControleur.DC.MI_In(true, "Création de la poule de rattrapage ...");

                Epreuve epreuve = new Epreuve();
                epreuve.competition = DialogControleur.DC.competition.id;
                epreuve.remoteID = "0";
                DC.Epreuve.Add(epreuve);
                // The number is one more than the count of stored events whose name already
                // contains the prefix. Example: two existing catch-up events give "RATTRAPAGE
                // N°3".
                epreuve.nom = "RATTRAPAGE N°" + (DC.Epreuve.Count(o=>o.nom.Contains("RATTRAPAGE N°")) + 1);
                epreuve.anneeMax = System.DateTime.Today.Year;
                epreuve.anneeMin = 1900;
                // When no age category has remoteId "S", 0 is used.
                epreuve.categorieAge = DialogControleur.DC.cateAges.FirstOrDefault(o=>o.remoteId=="S")?.id ?? 0;
                epreuve.categoriePoids = 0;
                epreuve.ceintureMax = 0;
                epreuve.ceintureMin = 0;
                epreuve.debut = System.DateTime.Today;
                epreuve.fin = System.DateTime.Today;
                epreuve.poidsMax = 0;
                epreuve.poidsMin = 0;
                // The sexe of the new event comes from the first selected judoka only.
                epreuve.sexe = judokas.FirstOrDefault().sexe ? 1 : 0;
                
                // Saving here assigns the new event's id, which the lookup in vepreuves below
                // relies on.
                DC.SaveChanges();
                
                DialogControleur.DC.updateCompetition();
                // The events list is reloaded so that it includes the new event before the
                // registrations are built.
                DialogControleur.DC.vepreuves = new System.Collections.ObjectModel.ObservableCollection<vue_epreuve>( DC.vue_epreuve.OrderByDescending(o => o.sexe)
                    .ThenByDescending(o => o.anneeMin)
                    .ThenBy(o => o.poidsMin)
                    .ThenBy(o => o.poidsMax)
                    .ToList());
                DialogControleur.DC.MI_In(true, "Création de la poule de rattrapage ...");
                foreach (vue_judoka old_vj in judokas)
                {
                    // A copy of the stored judoka is added rather than the original being moved,
                    // and it is saved at once so that its new id exists for the view lookup.
                    Judoka judoka = DC.Judoka.FirstOrDefault(o => o.id == old_vj.id).Copy();
                    DC.Judoka.Add(judoka);
                    DC.SaveChanges();

                    vue_judoka vj = null;
                    using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
                    {
                        // The copy's view row is taken from the cache when present; otherwise it
                        // is read from the view and added to the cache under the same lock.
                        vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == judoka.id);
                        if (vj == null)
                        {
                            vj = DC.vue_judoka.FirstOrDefault(o => o.id == judoka.id);
                            DialogControleur.DC.vjudokas.Add(vj);
                        }
                    }
                    // The registration settings are built from the original judoka's view row,
                    // while the copy's view row is the one being registered.
                    SetInscriptionStruct str = new SetInscriptionStruct(old_vj);
                    str.epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o=>o.id == epreuve.id);
                    str.present = true;
                    judoka = OutilsInscription.SetInscription(vj, str, null, DC, true, true);
                    DC.SaveChanges();
                    list.Add(judoka);
                }
            }
            args.Result = list;
        }

        /// <summary>
        /// Drives the determinate busy indicator. Calls that come less than 30 ms after the
        /// previous shown update are dropped, except the final one (index equal to maximum), which
        /// always gets through and hides the indicator.
        /// </summary>
        public override void MI_Dert(int index, int maximum, string info1)
        {
            if ((DateTime.Now - _ref).TotalMilliseconds < 30)
            {                
                if (index != maximum)
                    return;
            }
            _ref = DateTime.Now;
            OutilsTools.ExecOnUiThread(Application.Current, delegate ()
            {
                if (index != maximum)
                {
                    StyleManager.SetTheme(windows_shiai.RadBusyIndicator1, new Expression_DarkTheme());
                    windows_shiai.RadBusyIndicator1.IsIndeterminate = false;
                    windows_shiai.RadBusyIndicator1.IsBusy = true;                    
                    windows_shiai.RadBusyIndicator1.BusyContent = info1;
                    // The percentage is computed in integer arithmetic before the cast. Example:
                    // index 7 of maximum 20 gives 700 / 20 = 35, and index 1 of 3 gives 33.
                    windows_shiai.RadBusyIndicator1.ProgressValue = (double)(index * 100 / maximum);
                }
                else
                {
                    windows_shiai.RadBusyIndicator1.IsBusy = false;
                }

            }, DispatcherPriority.Normal);
            // Lets the UI process pending work, so the indicator repaints even when the caller is
            // running on the UI thread.
            App.DoEvents();   
        }

        /// <summary>
        /// Shows or hides the indeterminate busy indicator with the given text. It uses a different
        /// theme from MI_Dert's progress mode, so the two modes look different.
        /// </summary>
        public override void MI_In(bool IsBysy, string info1)
        {
            OutilsTools.ExecOnUiThread(Application.Current, delegate ()
            {
                StyleManager.SetTheme(windows_shiai.RadBusyIndicator1, new Windows8Theme());
                windows_shiai.RadBusyIndicator1.IsIndeterminate = true;
                windows_shiai.RadBusyIndicator1.IsBusy = IsBysy;
                windows_shiai.RadBusyIndicator1.BusyContent = info1;
                Outils.Refresh(windows_shiai.RadBusyIndicator1);
            }, DispatcherPriority.Normal);
            App.DoEvents();
        }
    }
}
