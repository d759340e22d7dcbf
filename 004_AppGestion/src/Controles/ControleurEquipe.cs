/*
 * Keeps the team-competition window in step with the database. It holds shared caches: event
 * views, team event views, teams, all judoka views and per-event judoka lists. Each change loads
 * fresh data through a short-lived JudoEntities built from DialogControleur.DC.ChaineConnexion. It
 * then edits the shared caches under a TimedLock on their SyncRoot and queues control refreshes
 * with Dispatcher.BeginInvoke. The control passed as c gets Normal priority and the others a lower
 * one. Database writes and client notifications through GestionClients come last, and server
 * events such as new entries or finished fights are first sent to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Tools.Outils;
using AppGestion.IHM.Equipes.Accueil.Judokas;
using AppGestion.IHM.Equipes.Epreuves.Classement;
using AppGestion.IHM.Equipes.Epreuves.Inscription;
using AppGestion.IHM.Equipes.Epreuves.Tirage;
using AppGestion.IHM.Equipes.Epreuves.Tirage.Poule;
using AppGestion.IHM.Equipes.Epreuves.Tirage.Tableau;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using AppGestion.noyau.Export;
using AppGestion.IHM;
using SannerBarcode.Tools;
using AppGestion.IHM.Equipes.Deroulement;
using AppGestion.IHM.Tools.Deroulement;

namespace AppGestion.Controles
{
    public class ControleurEquipe : DialogControleur
    {
        /// <summary>
        /// Cached event views, kept in the order set by the property setter below.
        /// </summary>
        private IList<vue_epreuve> _vepreuves = new List<vue_epreuve>();
        /// <summary>
        /// Inscription control that receives scanned licence numbers; the two setters below keep at
        /// most one of this and _liste_control_activ non-null.
        /// </summary>
        private InscriptionControl _epreuve_control_activ = null;
        /// <summary>
        /// Judoka list control that receives scanned licence numbers when it is the active target.
        /// </summary>
        private ListeJudoka _liste_control_activ = null;
        /// <summary>
        /// Time of the last progress update shown by MI_Dert, used to throttle redraws.
        /// </summary>
        private DateTime _ref = DateTime.Now;

        public ControleurEquipe()
        { }

        public override IList<vue_epreuve> vepreuves
        {
            get => _vepreuves;
            set
            {
                // Sorts on every assignment: sexe descending, then anneeMin descending, then
                // poidsMin and poidsMax ascending. For example, two events with the same sexe and
                // anneeMin 2010 and 2012 give the 2012 event first. ToList stores a new list, so
                // later edits to the assigned collection are not seen here.
                _vepreuves = value
                .OrderByDescending(o => o.sexe)
                .ThenByDescending(o => o.anneeMin)
                .ThenBy(o => o.poidsMin)
                .ThenBy(o => o.poidsMax)
                .ToList();
            }
        }

        public InscriptionControl InscriptionActive
        {
            get => _epreuve_control_activ;
            set
            {
                // Selecting an inscription control clears the list control, so the next scan goes
                // only to this one.
                _epreuve_control_activ = value;
                _liste_control_activ = null;
            }
        }

        public ListeJudoka ListeJudokaActive
        {
            get => _liste_control_activ;
            set
            {
                // Selecting the list control clears the inscription control, so scans are never
                // sent to both.
                _liste_control_activ = value;
                _epreuve_control_activ = null;
            }
        }

        public override void Scan_ScanCompleted(object sender, ScanCompletedRoutedEventArgs e)
        {
            // The scanner is stopped before the result is parsed, so a failed parse still leaves
            // it stopped.
            _scanner.Stop();
            string num_licence = "";

            // Only the part matched by RegexLicence is kept as the licence number; a scan with no
            // match shows an alert and returns before anything is stored or searched.
            if (OutilsTools.RegexLicence.IsMatch(e.Result))
            {
                var result = OutilsTools.RegexLicence.Match(e.Result);
                num_licence = result.Value;
            }
            else
            {
                string title = "Opération non implémenté !";
                string message = "Aucun numéro de licence n'a été trouvé !";
                LogTools.Alert(title, message, "OK");
                return;
            }

            // The raw scan is kept as _lastResultScan only when it splits into exactly six fields
            // on ';', meaning five separators. A scan with a licence but another field count is
            // still searched, yet it does not replace the last result.
            if (e.Result.Split(';').Count() == 6)
            {
                this._lastResultScan = e.Result;
            }

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The licence is written into the active control's search box and its search runs.
                // If neither control is active, the parsed licence is dropped.
                if (_liste_control_activ != null)
                {
                    _liste_control_activ.TBNumLicence.Text = num_licence;
                    _liste_control_activ.Rechercher(num_licence);
                }
                else if (_epreuve_control_activ != null)
                {
                    _epreuve_control_activ.TBNumLicence.Text = num_licence;
                    _epreuve_control_activ.Rechercher(num_licence);
                }
            }
        }

        public override void SetPesee()
        {
            // Binds the weighing indicator and its stable or unstable markers to DC.Pesee, first
            // on the judoka list and then on the inscription control of every team event, so each
            // view shows the same live weight.
            ListeJudoka listJudoka = windows_equipe.GetListeJudoka();
            listJudoka.numericIndicator.DataContext = DC.Pesee;
            listJudoka.RectStable.DataContext = DC.Pesee;
            listJudoka.RectNotStable.DataContext = DC.Pesee;

            foreach (vue_epreuve_equipe vep in vepreuves_equipe)
            {
                var epreuve = windows_equipe.GetEpreuveInscription(vep);
                epreuve.numericIndicator.DataContext = DC.Pesee;
                epreuve.RectStable.DataContext = DC.Pesee;
                epreuve.RectNotStable.DataContext = DC.Pesee;
            }
        }

        public override void server_OnInscription(object sender, Judoka judoka)
        {
            // Raised by the server off the UI thread, so the update is sent to the UI dispatcher
            // at Background priority. A null control means no view is treated as the caller.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                Update_Judoka(new List<Judoka> { judoka }, null);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Merges the refreshed rows in list_new_vj for the given judokas into liste and returns
        /// true if any row was added, replaced or removed. A null id_epreuve means the global list,
        /// where every refreshed judoka is added. A value means one event's list, and judokas of
        /// other events are filtered out or moved out. A judoka missing from list_new_vj is left as
        /// it is.
        /// </summary>
        public bool UpdateListeJudoka(int? id_epreuve, IList<vue_judoka> liste, ICollection<vue_judoka> list_new_vj, ICollection<Judoka> judokas)
        {
            bool update = false;

            foreach (Judoka judoka in judokas)
            {
                vue_judoka new_vj = list_new_vj.FirstOrDefault(o => o.id == judoka.id);
                vue_judoka old_vj = liste.FirstOrDefault(o => o.id == judoka.id);

                if (new_vj == null)
                {
                    // supprimé d'AC cotoyage
                }
                else if (old_vj == null)
                {
                    // A new row joins an event list only if its idepreuve_equipe equals that
                    // event's id; the global list (null id) takes every new row.
                    if (!id_epreuve.HasValue || new_vj.idepreuve_equipe == id_epreuve)
                    {
                        liste.Add(new_vj);
                        update = true;
                    }
                }
                else
                {
                    // In an event list, a judoka moved to another event is removed, which needs
                    // both old and new idepreuve_equipe to be non-zero. Example: for id_epreuve 5,
                    // old 5 and new 7 removes the row, but old 5 and new 0 falls through to an
                    // in-place replace.
                    if (id_epreuve.HasValue && new_vj.idepreuve_equipe != old_vj.idepreuve_equipe && new_vj.idepreuve_equipe != 0 && old_vj.idepreuve_equipe != 0)
                    {
                        liste.Remove(old_vj);
                        update = true;
                    }
                    else
                    {
                        // Replacing at the same index keeps the row's position in the list and in
                        // any view bound to it.
                        int index = liste.IndexOf(old_vj);
                        liste[index] = new_vj;
                        update = true;
                    }
                }
            }

            //Mise à jour des detail de l'epreuve avec le nombre judoka et le nombre d'participant
            vue_epreuve vEpreuve = DC.vepreuves.FirstOrDefault(o => o.id == id_epreuve);
            if (vEpreuve != null)
            {
                int nbjudoka = vEpreuve.nbjudoka;
                int nbparticipant = vEpreuve.nbparticipant;
                vEpreuve.nbjudoka = nbjudoka;
                vEpreuve.nbparticipant = nbparticipant;
            }

            // Callers use the result to skip UI refreshes when nothing changed.
            return update;
        }

        /// <summary>
        /// Removes judokas in this order: each event's cache and inscription rows, the global
        /// vjudokas cache and the list rows, then the database. Clients are notified last. The
        /// control in c gets its removal at Normal priority and the others at Render.
        /// </summary>
        public override void Remove_Judoka(ICollection<vue_judoka> judokas, System.Windows.Controls.UserControl c)
        {
            foreach (vue_epreuve_equipe vep in vepreuves_equipe)
            {
                var inscription = windows_equipe.GetEpreuveInscription(vep);

                foreach (vue_judoka judoka in judokas)
                {
                    // Each event's cached judokas are found by the inscription control's
                    // Epreuve.id and matched by judoka id, so rows already gone are skipped.
                    vue_judoka vjudoka = vjudokas_epreuve[inscription.Epreuve.id].FirstOrDefault(o => o.id == judoka.id);
                    if (vjudoka != null)
                    {
                        vjudokas_epreuve[inscription.Epreuve.id].Remove(vjudoka);
                    }
                }
                // Row removal from the bound ItemsSource is queued on the control's own
                // dispatcher; the delegate runs later and reads the same judokas collection.
                inscription.Dispatcher.BeginInvoke((c == inscription) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                    new DispatcherOperationCallback(delegate
                    {
                        foreach (vue_judoka judoka in judokas)
                        {
                            var row = inscription.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                            if (row != null)
                            {
                                inscription.ItemsSource.Remove(row);
                            }
                        }

                        return null;
                    }), null);
            }

            // The shared vjudokas list is edited only while holding its SyncRoot through
            // TimedLock, the same lock used by Update_Judoka, Update_Equipe and Update_Epreuve.
            using (TimedLock tl = TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    vue_judoka vjudoka = vjudokas.FirstOrDefault(o => o.id == judoka.id);
                    if (vjudoka != null)
                    {
                        vjudokas.Remove(vjudoka);
                    }
                }
            }

            ListeJudoka listJudokas = windows_equipe.GetListeJudoka();
            listJudokas.Dispatcher.BeginInvoke((c == listJudokas) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate
                {
                    foreach (vue_judoka judoka in judokas)
                    {
                        var row = listJudokas.ItemsSource.FirstOrDefault(o => o.id == judoka.id);
                        if (row != null)
                        {
                            listJudokas.ItemsSource.Remove(row);
                        }
                    }
                    return null;
                }), null);

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (vue_judoka judoka in judokas)
                {
                    // The judoka's EpreuveJudoka link is removed before the judoka. Both deletions
                    // for every judoka are committed together by the single SaveChanges below.
                    EpreuveJudoka eJ = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == judoka.id);
                    if (eJ != null)
                    {
                        DC.EpreuveJudoka.Remove(eJ);
                    }

                    Judoka j1 = DC.Judoka.FirstOrDefault(o => o.id == judoka.id);
                    if (j1 != null)
                    {
                        DC.Judoka.Remove(j1);
                    }
                }
                DC.SaveChanges();
            }
            // Clients are told to reload teams only after the deletions are saved.
            DialogControleur.DC.GestionClients.UpdateEquipes();
        }

        /// <summary>
        /// Removing a team first removes its judokas through Remove_Judoka, which commits those
        /// deletions itself. Then the team rows are taken from the inscription and list controls
        /// and the equipes cache, and the teams are deleted in a second SaveChanges.
        /// </summary>
        public override void Remove_Equipe(ICollection<Equipe> vequipes, System.Windows.Controls.UserControl c)
        {
            List<vue_judoka> judokas = new List<vue_judoka>();

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (Equipe eq in vequipes)
                {
                    // Members are read from the vue_judoka view by team id before anything is
                    // deleted, because the team rows are still needed for this query.
                    judokas.AddRange(DC.vue_judoka.Where(o => o.equipe == eq.id).ToList());
                }
            }

            Remove_Judoka(judokas, c);

            foreach (vue_epreuve_equipe vep in vepreuves_equipe)
            {
                var inscription = windows_equipe.GetEpreuveInscription(vep);

                inscription.Dispatcher.BeginInvoke((c == inscription) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate
                {
                    foreach (Equipe eq in vequipes)
                    {
                        var row = inscription.ItemsSourceEquipe.FirstOrDefault(o => o.id == eq.id);
                        if (row != null)
                        {
                            inscription.ItemsSourceEquipe.Remove(row);
                        }
                    }
                    return null;
                }), null);
            }

            // The team cache is edited under its SyncRoot lock; teams already absent are skipped.
            using (TimedLock tl = TimedLock.Lock((equipes as System.Collections.ICollection).SyncRoot))
            {
                foreach (Equipe eq in vequipes)
                {
                    Equipe equipe = equipes.FirstOrDefault(o => o.id == eq.id);
                    if (equipe != null)
                    {
                        equipes.Remove(equipe);
                    }
                }
            }

            ListeJudoka listJudokas = windows_equipe.GetListeJudoka();
            listJudokas.Dispatcher.BeginInvoke((c == listJudokas) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate
                {
                    foreach (Equipe equipe in vequipes)
                    {
                        var row = listJudokas.ItemsSourceEquipe.FirstOrDefault(o => o.id == equipe.id);
                        if (row != null)
                        {
                            listJudokas.ItemsSourceEquipe.Remove(row);
                        }
                    }
                    return null;
                }), null);

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (Equipe equipe in vequipes)
                {
                    // Each team is reloaded by id in this context, so only tracked entities are
                    // removed and ids already deleted are skipped.
                    Equipe edbEquipe = DC.Equipe.FirstOrDefault(o => o.id == equipe.id);
                    if (edbEquipe != null)
                    {
                        DC.Equipe.Remove(edbEquipe);
                    }
                }
                DC.SaveChanges();
            }
            DialogControleur.DC.GestionClients.UpdateEquipes();
        }

        /// <summary>
        /// Updates teams in memory, the UI and the database. It takes one snapshot of all judoka
        /// views and the stored team rows, updates each event's cached judokas and team rows in
        /// place, then the global caches and the list control. It queues draw and ranking
        /// refreshes, then copies the edited values into the database.
        /// </summary>
        public override void Update_Equipe(ICollection<Equipe> equipeToUpdate, System.Windows.Controls.UserControl c)
        {
            List<vue_judoka> tout_vjudoka = null;
            List<Equipe> listEquipeToUpdate = new List<Equipe>();

            IDictionary<int, List<Judoka>> dico_equipe_judoka = new Dictionary<int, List<Judoka>>();

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // One snapshot of the whole vue_judoka view is reused for every event and team
                // below instead of one query per pair.
                tout_vjudoka = DC.vue_judoka.ToList();
                foreach (Equipe eq in equipeToUpdate)
                {
                    // A team id not found in the database is left out of listEquipeToUpdate, so no
                    // later step touches it. Its member list is still added to dico_equipe_judoka.
                    Equipe equipe = DC.Equipe.FirstOrDefault(o => o.id == eq.id);
                    if (equipe != null)
                    {
                        listEquipeToUpdate.Add(equipe);
                    }
                    // Dictionary.Add throws on a repeated key, so equipeToUpdate must not hold the
                    // same team id twice.
                    dico_equipe_judoka.Add(eq.id, DC.Judoka.Where(o => o.equipe == eq.id).ToList());
                }
            }

            foreach (vue_epreuve_equipe vep in vepreuves_equipe)
            {
                var inscription = windows_equipe.GetEpreuveInscription(vep);

                foreach (Equipe equipe in listEquipeToUpdate)
                {
                    List<vue_judoka> vjudokas_equipe = null;
                    List<vue_judoka> vjudokas_equipe_epreuve = null;
                    vjudokas_equipe = tout_vjudoka.Where(o => o.equipe == equipe.id).ToList();
                    // Holds the rows of this event's cached judokas that belong to the team; each
                    // is replaced at its own index by the refreshed row with the same id.
                    vjudokas_equipe_epreuve = vjudokas_epreuve[inscription.Epreuve.id].Where(o => o.equipe == equipe.id).ToList();

                    foreach (vue_judoka oldVJEpreuve in vjudokas_equipe_epreuve)
                    {
                        vue_judoka newVJEpreuve = vjudokas_equipe.FirstOrDefault(o => o.id == oldVJEpreuve.id);
                        // If the judoka is no longer in the refreshed view, the existing row is
                        // left untouched; removal is handled by Remove_Judoka.
                        if (newVJEpreuve == null)
                            continue;
                        int index = vjudokas_epreuve[inscription.Epreuve.id].IndexOf(oldVJEpreuve);
                        vjudokas_epreuve[inscription.Epreuve.id][index] = newVJEpreuve;
                    }
                }

                foreach (Equipe equipe in listEquipeToUpdate)
                {
                    // Team rows in the inscription control's ItemsSourceEquipe are replaced on the
                    // calling thread; only the control redraw is queued.
                    var row = inscription.ItemsSourceEquipe.FirstOrDefault(o => o.id == equipe.id);
                    if (row != null)
                    {
                        int index = inscription.ItemsSourceEquipe.IndexOf(row);
                        inscription.ItemsSourceEquipe[index] = equipe;
                    }
                }

                inscription.Dispatcher.BeginInvoke((c == inscription) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate
                {
                    inscription.UpdateControlForEquipe();
                    return null;
                }), null);
            }

            // The equipes cache gets the database-loaded team object at the same index, under the
            // cache's lock.
            using (TimedLock tl = TimedLock.Lock((equipes as System.Collections.ICollection).SyncRoot))
            {
                foreach (Equipe eq in listEquipeToUpdate)
                {
                    Equipe nf = equipes.FirstOrDefault(o => o.id == eq.id);
                    if (nf != null)
                    {
                        int index = equipes.IndexOf(nf);
                        equipes[index] = eq;
                    }
                }
            }

            bool update = false;

            // The global judoka cache (null event id) is merged with each team's member list under
            // the vjudokas lock.
            using (TimedLock tl1 = TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                foreach (Equipe eq in listEquipeToUpdate)
                {
                    update = UpdateListeJudoka(null, vjudokas, tout_vjudoka, dico_equipe_judoka[eq.id]);
                }
            }

            // Every phase of every team event gets its draw and ranking controls refreshed. The
            // phases are read here, while each queued delegate opens its own context when it runs.
            foreach (vue_epreuve_equipe vepeq in vepreuves_equipe)
            {
                List<Phase> phases = null;

                // The context stays open only while the draw and ranking refreshes are queued. The
                // queued delegates run later and open their own context.
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    phases = DC.Phase.Where(o => o.epreuve == vepeq.id).ToList();

                    foreach (Phase phase in phases)
                    {
                        TirageControl cTirage = windows_equipe.GetEpreuveTirage(vepeq, phase);
                        if (cTirage != null)
                        {
                            // A control other than the caller is refreshed at Background priority
                            // here, lower than the Render priority used for inscription and list
                            // updates.
                            cTirage.Dispatcher.BeginInvoke((c == cTirage) ? System.Windows.Threading.DispatcherPriority.Normal : System.Windows.Threading.DispatcherPriority.Background,
                                new System.Windows.Threading.DispatcherOperationCallback(delegate
                                {
                                    using (JudoEntities DCTirage = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                                    {
                                        cTirage.UpdateAffichageTirage(DCTirage);
                                    }
                                    // Only the refresh for the calling control clears the busy
                                    // indicator, so it stays shown until that control is redrawn.
                                    if (c == cTirage)
                                    {
                                        DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                                    }
                                    return null;
                                }), null);
                        }

                        ClassementControl cClassement = windows_equipe.GetEpreuveClassement(vepeq, phase);
                        if (cClassement != null)
                        {
                            cClassement.Dispatcher.BeginInvoke((c == cClassement) ? DispatcherPriority.Normal : DispatcherPriority.Background,
                                new DispatcherOperationCallback(delegate
                                {
                                    using (JudoEntities DCClassement = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                                    {
                                        cClassement.UpdateAffichageClassement(DCClassement);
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

            // The list control's team rows are replaced on the calling thread, and its redraw is
            // queued like the inscription controls.
            ListeJudoka listJudokas = windows_equipe.GetListeJudoka();
            foreach (Equipe eq in listEquipeToUpdate)
            {
                var row = listJudokas.ItemsSourceEquipe.FirstOrDefault(o => o.id == eq.id);
                if (row != null)
                {
                    int index = listJudokas.ItemsSourceEquipe.IndexOf(row);
                    listJudokas.ItemsSourceEquipe[index] = eq;
                }
            }
            listJudokas.Dispatcher.BeginInvoke((c == listJudokas) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate
                {
                    listJudokas.UpdateControlForEquipe();
                    if (c == listJudokas)
                    {
                        DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                    }
                    return null;
                }), null);

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                foreach (Equipe equipe in listEquipeToUpdate)
                {
                    Equipe edb = DC.Equipe.FirstOrDefault(o => o.id == equipe.id);
                    if (edb != null)
                    {
                        // SetValues copies the scalar values of the in-memory team onto the entity
                        // loaded in this context, so only existing rows are updated when
                        // SaveChanges runs.
                        DC.Entry(edb).CurrentValues.SetValues(equipe);
                    }
                }
                DC.SaveChanges();
            }

            DialogControleur.DC.GestionClients.UpdateEquipes();
        }

        /// <summary>
        /// Reloads all judoka views and teams, then merges the given judokas into each event's
        /// cached list and the global list. Only controls whose lists changed are redrawn. Callers
        /// pass c as null for server-driven updates.
        /// </summary>
        public override void Update_Judoka(ICollection<Judoka> judokas, System.Windows.Controls.UserControl c)
        {
            ICollection<vue_judoka> tout_vjudoka = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                tout_vjudoka = DC.vue_judoka.ToList();
                // The equipes cache is replaced by a new collection of every team in the database.
                equipes = new System.Collections.ObjectModel.ObservableCollection<Equipe>(DC.Equipe.ToList());
            }

            foreach (vue_epreuve_equipe vep in vepreuves_equipe)
            {
                var inscription = windows_equipe.GetEpreuveInscription(vep);
                // Each inscription control gets its own copy of the team list, so removing a row
                // in one control does not change another.
                inscription.ItemsSourceEquipe = new ObservableCollection<Equipe>(equipes);

                bool update = UpdateListeJudoka(inscription.Epreuve.id, vjudokas_epreuve[inscription.Epreuve.id], tout_vjudoka, judokas);

                // An event whose list did not change is not redrawn, which leaves its formula
                // control untouched too.
                if (!update)
                    continue;

                inscription.Dispatcher.BeginInvoke((c == inscription) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                        new DispatcherOperationCallback(delegate
                        {
                            inscription.UpdateControl();
                            // After an entry change the event's formula control is reinitialised
                            // and enabled again, in the same queued delegate as the inscription
                            // redraw.
                            windows_equipe.GetEpreuveFormule(inscription.Epreuve).InitialisationControl();
                            windows_equipe.EnableFormule(inscription.Epreuve);
                            if (c == inscription)
                            {
                                DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                            }
                            return null;
                        }), null);
            }

            ListeJudoka listJudokas = windows_equipe.GetListeJudoka();
            listJudokas.ItemsSourceEquipe = new ObservableCollection<Equipe>(equipes);

            bool u = false;
            // The global judoka list is merged under its lock; the list control is redrawn only if
            // that merge reports a change.
            using (TimedLock tl = TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                u = UpdateListeJudoka(null, vjudokas, tout_vjudoka, judokas);
            }

            if (u)
            {
                listJudokas.Dispatcher.BeginInvoke((c == listJudokas) ? DispatcherPriority.Normal : DispatcherPriority.Render,
                              new DispatcherOperationCallback(delegate
                              {
                                  listJudokas.UpdateControl();
                                  if (c == listJudokas)
                                  {
                                      DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
                                  }
                                  return null;
                              }), null);
            }

            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                // The animation window's entry display is refreshed every time, whether or not any
                // list changed.
                windows_equipe.AnimationWin.UpdateInscription();
            }, DispatcherPriority.Normal);

            DialogControleur.DC.GestionClients.UpdateEquipes();
        }

        /// <summary>
        /// Uses the caller's context. The team event is found through the event's
        /// id_epreuve_equipe, the event lists are refreshed, and ModifyEpreuve runs with false to
        /// keep the event shown. The export control is reset, clients get the new organisation, and
        /// the video export is regenerated.
        /// </summary>
        public override void Update_EditEpreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            var vep = vepreuves_equipe.FirstOrDefault(o => o.id == epreuve.id_epreuve_equipe);
            windows_equipe.GetListeEpreuvesByAccueil().UpdateControls(DC);
            windows_equipe.GetListeEpreuves().ModifyEpreuve(vep, false, DC);
            windows_equipe.GetAcceuil().Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();

            ExportVideo.GenereAll();
        }

        public override void Delete_Epreuve(vue_epreuve epreuve, JudoEntities DC)
        {
            // Same sequence as Update_EditEpreuve except that ModifyEpreuve gets true, marking the
            // event as deleted in the event list.
            var vep = vepreuves_equipe.FirstOrDefault(o => o.id == epreuve.id_epreuve_equipe);

            windows_equipe.GetListeEpreuvesByAccueil().UpdateControls(DC);
            windows_equipe.GetListeEpreuves().ModifyEpreuve(vep, true, DC);
            windows_equipe.GetAcceuil().Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();

            ExportVideo.GenereAll();
        }

        public override void Update_Epreuve(vue_epreuve epreuve, Phase phase)
        {
            // With a phase given, only that phase of the event control is updated. Without one,
            // the whole event control is rebuilt on its "Inscription" view and the organisation is
            // sent to clients.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                //Mise à jour des vues epreuves equipes
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // Modification de l'epreuve
                    windows_equipe.GetListeEpreuvesByAccueil().UpdateControls(DC);
                }
                var vep = vepreuves_equipe.FirstOrDefault(o => o.id == epreuve.id_epreuve_equipe);
                if (phase != null)
                {
                    windows_equipe.GetEpreuve(vep).UpdatePhase(phase);
                }
                else
                {
                    windows_equipe.GetEpreuve(vep).InitControls(vep, "Inscription");
                    DialogControleur.DC.GestionClients.UpdateOrganisation();
                }
            }, DispatcherPriority.Background);

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ExportVideo.GenereAll();
            }
        }

        /// <summary>
        /// Full reload from the given context: team events by anneeMin descending, events in the
        /// same order as the vepreuves setter applies, then teams and judoka views under their
        /// locks. After that every main control is reinitialised and clients and video export are
        /// updated.
        /// </summary>
        public override void Update_Epreuve(JudoEntities DC)
        {
            vepreuves_equipe = DC.vue_epreuve_equipe.OrderByDescending(o => o.anneeMin).ToList();
            vepreuves = DC.vue_epreuve.OrderByDescending(o => o.sexe)
                                      .ThenByDescending(o => o.anneeMin)
                                      .ThenBy(o => o.poidsMin)
                                      .ThenBy(o => o.poidsMax)
                                      .ToList();
            using (TimedLock tl = TimedLock.Lock((equipes as System.Collections.ICollection).SyncRoot))
            {
                equipes = new ObservableCollection<Equipe>(DC.Equipe.ToList());
            }

            using (TimedLock tl = TimedLock.Lock((vjudokas as System.Collections.ICollection).SyncRoot))
            {
                vjudokas = DC.vue_judoka.ToList();
            }

            windows_equipe.GetListeEpreuves().UpdateControls(DC);
            windows_equipe.GetListeJudoka().InitialisationControl();
            windows_equipe.GetListeEpreuvesByAccueil().UpdateControls(DC);
            windows_equipe.GetAcceuil().Export.InitialisationControl();
            DialogControleur.DC.GestionClients.UpdateOrganisation();

            ExportVideo.GenereAll();
        }

        public override void server_OnCombatTermine(object sender, IList<Combat> combats)
        {
            // Finished fights arrive from the server, so they are handled on the UI thread. An
            // empty list does nothing; otherwise pools are recalculated through Update_Combat and
            // each fight is applied to the schedule view.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    if (combats.Count > 0)
                    {
                        Update_Combat(combats, DC, true);

                        foreach (Combat c in combats)
                        {
                            Update_Deroulement(c, DC);
                        }
                    }
                }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Applies fights to pool draws only: duplicates by id are dropped and only phases with
        /// typePhase 1 are updated. Unlike Update_Combat, it does no export or client notification.
        /// </summary>
        public void Update_CatePoids(IList<Combat> combats, JudoEntities DC)
        {
            if (combats.Count == 0)
                return;

            IList<Combat> new_combats = new List<Combat>();
            // Removes duplicate fight ids while keeping first-seen order; for example ids 3, 3, 5
            // become 3, 5.
            foreach (Combat c in combats)
            {
                if (new_combats.Count(o => o.id == c.id) == 0)
                {
                    new_combats.Add(c);
                }
            }

            // Fights are grouped by phase. A phase missing from the database, from the cached team
            // events, or without a draw control is skipped.
            foreach (int id in new_combats.Select(o => o.phase).Distinct().ToList())
            {
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == id);
                if (phase == null)
                    continue;

                vue_epreuve_equipe vep1 = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);

                if (vep1 == null)
                    continue;

                TirageControl tirage = windows_equipe.GetEpreuveTirage(vep1, phase);
                if (tirage == null)
                    continue;

                if (phase.typePhase == 1)
                {
                    TiragePouleControl poule = tirage._poule;
                    foreach (Combat c1 in new_combats.Where(o => o.phase == id))
                    {
                        poule.UpdateCombat(c1);
                    }
                }
            }
        }

        /// <summary>
        /// Deduplicates the fights and, when updatePoule is set, adds the fights returned by
        /// OutilsTirage.Update_Poule. Each affected phase's draw is then updated and its results
        /// exported. Each mat and the clients are updated, and the video export is regenerated.
        /// </summary>
        public override void Update_Combat(IList<Combat> combats, JudoEntities DC, bool updatePoule)
        {
            if (combats.Count == 0)
                return;

            IList<Combat> new_combats = new List<Combat>();
            foreach (Combat c in combats)
            {
                if (new_combats.Count(o => o.id == c.id) == 0)
                {
                    new_combats.Add(c);
                }
            }

            if (updatePoule)
            {
                // Update_Poule gets the original list and its result is merged without duplicating
                // ids already present.
                IList<Combat> c_combats = OutilsTirage.Update_Poule(combats, DC);

                foreach (Combat c in c_combats)
                {
                    if (new_combats.Count(o => o.id == c.id) == 0)
                    {
                        new_combats.Add(c);
                    }
                }
            }

            // For each distinct phase, typePhase 1 fights go to the pool draw and typePhase 2
            // fights to the table draw. Results are exported even for other phase types, once the
            // controls are found.
            foreach (int id in new_combats.Select(o => o.phase).Distinct().ToList())
            {
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == id);
                if (phase == null)
                    continue;

                vue_epreuve_equipe vep1 = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);

                if (vep1 == null)
                    continue;

                TirageControl tirage = windows_equipe.GetEpreuveTirage(vep1, phase);
                if (tirage == null)
                    continue;

                if (phase.typePhase == 1)
                {
                    TiragePouleControl poule = tirage._poule;
                    foreach (Combat c1 in new_combats.Where(o => o.phase == id))
                    {
                        poule.UpdateCombat(c1);
                    }
                }
                else if (phase.typePhase == 2)
                {
                    TirageTableauControl tableau = tirage._tableau;
                    foreach (Combat c1 in new_combats.Where(o => o.phase == id))
                    {
                        tableau.UpdateCombat(c1, DC);
                    }
                }
                DialogControleur.DC.GestionExportation.GenereResultat(vep1, phase);
            }

            // Each distinct mat is notified and its export regenerated, but tapis id 0 is skipped.
            // A final null-mat update then sends the whole list to clients.
            foreach (int id in new_combats.Select(o => o.tapis).Distinct().ToList())
            {
                if (id != 0)
                {
                    DialogControleur.DC.GestionClients.UpdateCombat(id, new_combats);
                    DialogControleur.DC.GestionExportation.GenereTapis(id);
                }
            }
            DialogControleur.DC.GestionClients.UpdateCombat(null, new_combats);
            if (updatePoule)
            {
                // The phase list is sent to clients only when pools were recalculated.
                DialogControleur.DC.GestionClients.UpdatePhases();
            }

            ExportVideo.GenereAll();
        }

        public override void Update_Deroulement()
        {
            // Replaces the schedule control with a new DeroulementControl built with false.
            windows_equipe.Deroulement = new DeroulementControl(false);
        }

        /// <summary>
        /// Finds the finished or updated fight on every mat of the schedule. A fight with no winner
        /// only has its row refreshed. A fight with a winner is removed from the mat, and its group
        /// counts are recomputed.
        /// </summary>
        public override void Update_Deroulement(Combat combat, JudoEntities DC)
        {
            DeroulementControl deroulement = windows_equipe.GetDeroulement();
            if (deroulement == null)
                return;

            foreach (DecoupageTapis tapis in deroulement.liste_decoupage)
            {
                vue_combat combat_groupe = tapis.combats.FirstOrDefault(o => o.combat_id == combat.id);

                if (combat_groupe == null)
                    continue;

                if (combat.vainqueur == null)
                {
                    combat_groupe.Update(combat);
                }
                else
                {
                    // On supprime le combat dans la vue accueil cotoyage
                    tapis.combats.Remove(combat_groupe);
                    tapis.SetListeCombats();

                    // On met à jour la liste des groupes
                    using (TimedLock tl = TimedLock.Lock((tapis.liste_superGroupe as System.Collections.ICollection).SyncRoot))
                    {
                        foreach (SuperGroupe sg in tapis.liste_superGroupe)
                        {
                            vue_groupe groupe = sg.groupes.FirstOrDefault(o => o.groupe_id == combat_groupe.combat_groupe);

                            if (groupe == null)
                                continue;
                            // The count is taken from the fights still on this mat for the same
                            // combat_groupe, after the finished fight was removed. A group is
                            // dropped once nb_combats_restant is 0.
                            groupe.nb_combats_restant1 = tapis.combats.Count(o => o.combat_groupe == combat_groupe.combat_groupe);
                            if (groupe.nb_combats_restant == 0)
                                sg.groupes.Remove(groupe);
                        }

                        // ToList takes a snapshot before removal because the collection cannot be
                        // changed while it is being enumerated; super groups with no groups left
                        // are removed.
                        foreach (SuperGroupe sg in tapis.liste_superGroupe.Where(o => o.groupes.Count == 0).ToList())
                        {
                            tapis.liste_superGroupe.Remove(sg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the view of phase1 in every event of every team event and recounts its fights from
        /// the database. A phase view not present in an event is skipped.
        /// </summary>
        public override void UpdatePhase(Phase phase1, JudoEntities DC)
        {
            foreach (vue_epreuve_equipe ep1 in DialogControleur.DC.vepreuves_equipe)
            {
                foreach (vue_epreuve ep in DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == ep1.id))
                {
                    vue_epreuve_phase phase = ep.phases.FirstOrDefault(o => o.id == phase1.id);
                    if (phase == null)
                        continue;

                    if (phase.type_phase == 1)
                    {
                        var combats1 = DC.Combat.Where(o => o.phase == phase.id).ToList();

                        // Pool phase: nbcombattotal counts all fights of the phase and nbcombat
                        // those without a winner.
                        phase.nbcombattotal = combats1.Count(o => o.phase == phase.id);
                        phase.nbcombat = combats1.Count(o => o.phase == phase.id && o.vainqueur == null);
                        phase.valid = phase1 == null ? -1 : phase1.etat;
                    }
                    else if (phase.type_phase == 2)
                    {
                        var combats1 = DC.Combat.Where(o => o.phase == phase.id).ToList();

                        phase.nbcombattotal = combats1.Count(o => o.phase == phase.id);
                        // Table phase: fights with no winner whose reference starts with "1" count
                        // in nbcombat, and the other fights with no winner count in nbcombatRep.
                        // For example, open fights "1-2" and "2-1" give nbcombat 1 and nbcombatRep
                        // 1.
                        phase.nbcombat = combats1.Count(o => o.phase == phase.id && o.vainqueur == null && o.reference.StartsWith("1"));
                        phase.nbcombatRep = combats1.Count(o => o.phase == phase.id && !o.reference.StartsWith("1") && o.vainqueur == null);
                        phase.valid = phase1 == null ? -1 : phase1.etat;
                    }
                }
            }
        }

        public override void UpdateClassement(Phase phase1, JudoEntities DC)
        {
            // Reloads the judokas of the phase's event and runs them through Update_Judoka with no
            // calling control, so every changed view is redrawn at the lower priority.
            ICollection<Judoka> judokas1 = DC.GetJudokaEpreuve(phase1.epreuve).ToList();
            Update_Judoka(judokas1, null);

            ExportVideo.GenereAll();
        }

        public override void MI_Dert(int index, int maximum, string info1)
        {
            // Calls less than 30 ms after the last shown update are dropped, except the final one
            // (index equal to maximum), which must always arrive to hide the indicator.
            if ((DateTime.Now - _ref).TotalMilliseconds < 30 && index != maximum)
                return;
            _ref = DateTime.Now;

            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                if (index != maximum)
                {
                    // Progress uses the dark theme with a determinate bar; the percentage is
                    // integer division, so index 3 of 8 shows 300 / 8 = 37.
                    Telerik.Windows.Controls.StyleManager.SetTheme(DialogControleur.windows_equipe.RadBusyIndicator1, new Telerik.Windows.Controls.Expression_DarkTheme());
                    DialogControleur.windows_equipe.RadBusyIndicator1.IsIndeterminate = false;
                    DialogControleur.windows_equipe.RadBusyIndicator1.IsBusy = true;
                    DialogControleur.windows_equipe.RadBusyIndicator1.BusyContent = info1;
                    DialogControleur.windows_equipe.RadBusyIndicator1.ProgressValue = index * 100 / maximum;
                }
                else
                    DialogControleur.windows_equipe.RadBusyIndicator1.IsBusy = false;
            }, DispatcherPriority.Background);
            // App.DoEvents lets the UI process the queued progress update while the caller keeps
            // running.
            App.DoEvents();
        }

        /// <summary>
        /// Shows or hides the indeterminate busy indicator with the Windows8 theme and forces a
        /// refresh of it; the queued delegates above call this with false to end the busy state.
        /// </summary>
        public override void MI_In(bool IsBysy, string info1)
        {
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                Telerik.Windows.Controls.StyleManager.SetTheme(DialogControleur.windows_equipe.RadBusyIndicator1, new Telerik.Windows.Controls.Windows8Theme());
                DialogControleur.windows_equipe.RadBusyIndicator1.IsIndeterminate = true;
                DialogControleur.windows_equipe.RadBusyIndicator1.IsBusy = IsBysy;
                DialogControleur.windows_equipe.RadBusyIndicator1.BusyContent = info1;
                AppGestion.noyau.Tools.Outils.Refresh(DialogControleur.windows_equipe.RadBusyIndicator1);
            }, DispatcherPriority.Background);
            App.DoEvents();
        }
    }
}
