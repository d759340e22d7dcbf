/*
 * A WPF user control shows one tapis's DecoupageTapis: its super groups of groups, its list of
 * combats, and a count and estimated duration of those combats. Dragging groups moves them between
 * super groups or tapis, and their combats move with them; dragging combats reorders them or moves
 * them between tapis and gives them a new programming time. The drop handler on the target sets
 * dropCompleted on the payload stored under "ID", and the completed handler on the source reads
 * that flag to either restore or remove the dragged items. After each change the control calls
 * OutilsDeroulement.ModificationGroupes or ModificationCombats, then EnvoieDeroulement, and
 * refreshes its summary. Buttons open the export and print dialogs, and XML import and export run
 * on background workers.
 */
using AppGestion.IHM.Individuel.Epreuves;
using AppGestion.IHM.Tools;
using AppGestion.IHM.Tools.Converter;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using AppGestion.Controles;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace AppGestion.IHM.Individuel.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour TapisControl.xaml
    /// </summary>
    public partial class TapisControl : UserControl
    {
        #region Variables

        /// <summary>
        /// Set from DataContext when it changes, and null until then. Every drag, drop and button
        /// handler dereferences it, so these handlers need a DecoupageTapis as DataContext first.
        /// </summary>
        DecoupageTapis _context = null;

        #endregion

        #region Constructeurs
        public TapisControl()
        {
            InitializeComponent();
            // The final true makes the drop handler run even after another handler has marked the
            // event handled. The drop logic depends on that, because it sets the dropCompleted
            // flag the source reads later.
            DragDropManager.AddDropHandler(Groupes, OnDropGroupes, true);
            DragDropManager.AddDragDropCompletedHandler(Groupes, OnDragCompletedGroupes);
            DragDropManager.AddDragEnterHandler(Groupes, OnDragEnterGroupes);
            DragDropManager.AddDragLeaveHandler(Groupes, OnDragLeaveGroupes);

            // The behaviour's AllowReorder lets combats be moved within this list as well as onto
            // another tapis's list. The handlers below patch the list before and after its
            // changes.
            DragDropManager.SetBehavior(Combats, new TapisCombatDragDropBehavior() { AllowReorder = true });

            DragDropManager.AddDragInitializeHandler(Combats, OnDragInitializeCombats, true);
            DragDropManager.AddDropHandler(Combats, OnDropCombats, true);
            DragDropManager.AddDragDropCompletedHandler(Combats, OnDragCompletedCombats);
            DragDropManager.AddDragEnterHandler(Combats, OnDragEnterCombats);
            DragDropManager.AddDragLeaveHandler(Combats, OnDragLeaveCombats);

        }

        #endregion

        #region Méthodes Privées de tri

        /// <summary>
        /// Does nothing unless Combats is bound to an ObservableCollection&lt;vue_combat&gt;, so
        /// the labels keep their old text until the binding exists.
        /// </summary>
        private void InitialiseCombats()
        {
            ObservableCollection<vue_combat> combats = Combats.ItemsSource as ObservableCollection<vue_combat>;
             
            if (combats != null)
            {
                // Each combat counts for one and a half times its combat_temps. The sum is divided
                // by 60 to give minutes, then split into hours and leftover minutes, both
                // truncated. Example: a sum of 5400 gives 90 minutes, shown as "1h. 30mn.".
                double dDureeTotale = combats.Sum(o => o.combat_temps * 1.5);
                double dMin = dDureeTotale / 60.0;
                int iHeures = (int)(dMin / 60);
                int iMinutes = (int)(dMin - (60 * iHeures));
                TextBlockNbCombats.Text = "Nombre de combats : " + combats.Count.ToString() ;
                TextBlockNbTemps.Text = "Temps estimé : " + iHeures.ToString() + "h. " + iMinutes.ToString() + "mn.";
            }
        }

        #endregion

        #region Gestionnaire d'événements
        private void Groupes_Loaded(object sender, RoutedEventArgs e)
        {
            // The height follows the parent DeroulementControl, minus a 20 unit margin, both now
            // and on every later resize.
            DeroulementControl dc = OutilsNavigation.GetDeroulement(DialogControleur.windows_individuel);
            this.Height = dc.ActualHeight - 20;

            dc.SizeChanged += parent_SizeChanged;
            InitialiseCombats();
        }

        void parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Height = ((DeroulementControl)sender).ActualHeight - 20;
        }

        # region Draggged Groupe

        /// <summary>
        /// Runs on the drag source once the drag ends, whether it was dropped or cancelled.
        /// gdi.indexSuperGroupe and indexGroupe locate where the groups were taken from in this
        /// tapis's liste_superGroupe.
        /// </summary>
        private void OnDragCompletedGroupes(object sender, DragDropCompletedEventArgs args)
        {
            GroupeDraggedItem gdi = null;
            try
            {
                // A payload without a GroupeDraggedItem, or one that throws on read, ends the
                // handler with nothing changed.
                gdi = ((IDragPayload)args.Data).GetData("ID") as GroupeDraggedItem;
            }
            catch
            {
                return;
            }
            if (gdi == null)
                return;
            
            using (global::Tools.Outils.TimedLock.Lock(((ICollection)_context.liste_superGroupe).SyncRoot))
            {
                // When no drop set dropCompleted, any dragged group missing from its original
                // super group is reinserted at its recorded index. This puts back what the drag
                // took out.
                foreach (vue_groupe grp in gdi.groupes)
                {
                    if ((!gdi.dropCompleted) && (!_context.liste_superGroupe.ElementAt(gdi.indexSuperGroupe).groupes.Contains(grp)))
                    {
                        _context.liste_superGroupe.ElementAt(gdi.indexSuperGroupe).groupes.Insert(gdi.indexGroupe, grp);
                    }
                }

                // When the drop succeeded, the groups are taken out of their original super group.
                // indexSuperGroupe may have been shifted by OnDropGroupes so that it still points
                // at that super group.
                foreach (vue_groupe grp in gdi.groupes)
                {
                    if (gdi.dropCompleted && (_context.liste_superGroupe.ElementAt(gdi.indexSuperGroupe).groupes.Contains(grp)))
                    {
                        _context.liste_superGroupe.ElementAt(gdi.indexSuperGroupe).groupes.Remove(grp);
                    }
                }

                // Iterates over a ToList copy because super groups emptied by the moves above are
                // removed from the same list during the loop.
                foreach (SuperGroupe sg in _context.liste_superGroupe.ToList())
                {
                    if (sg.groupes.Count == 0)
                    {
                        _context.liste_superGroupe.Remove(sg);
                    }
                }
            }

            OutilsDeroulement.ModificationGroupes(_context.numero);
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
            InitialiseCombats();
        }

        /// <summary>
        /// Runs on the target list. It decides the super group index under the cursor and either
        /// wraps the dragged groups in a new super group there or leaves them to a super group
        /// drop. Then it moves their combats to this tapis.
        /// </summary>
        private void OnDropGroupes(object sender, DragEventArgs args)
        {
            Groupes.Background = new SolidColorBrush { Color = Colors.Transparent };
            GroupeDraggedItem gdi = null;
            try
            {
                gdi = ((DataObject)args.Data).GetData("ID") as GroupeDraggedItem;
            }
            catch
            {
                return;
            }
            // dropCompleted guards against handling the same payload twice.
            if (gdi == null || gdi.dropCompleted)
                return;

            // The flag is written back into the payload so that OnDragCompletedGroupes, on the
            // source, removes the groups instead of restoring them.
            gdi.dropCompleted = true;
            ((DataObject)args.Data).SetData("ID", gdi);

            int index = GetIndexBypoint<SuperGroupe>(Groupes, args);
            // Groupes.Tag holds this control's tapis number as text; int.Parse throws if it is
            // missing or not a number.
            int nb_tap = int.Parse(Groupes.Tag.ToString());
            // Dropping onto the super group the groups came from, on the same tapis, inserts the
            // new super group just after it. Example: taken from index 2 and dropped at 2, the
            // insert goes to 3.
            if (gdi.tapis == nb_tap && index == gdi.indexSuperGroupe)
            {
                index++;
            }

            if (!gdi.dropInSuperGroupe)
            {
                SuperGroupe sg = new SuperGroupe();
                foreach (vue_groupe grp in gdi.groupes)
                {
                    sg.groupes.Add(grp);
                }
                using (global::Tools.Outils.TimedLock.Lock(((ICollection)_context.liste_superGroupe).SyncRoot))
                {
                    _context.liste_superGroupe.Insert(index, sg);
                    // An insert at or before the source super group pushes the source down one
                    // place, so the stored index is raised to match. Example: source at 2 and
                    // insert at 1 make the source index 3, so the completed handler still removes
                    // from the right super group.
                    if (gdi.tapis == nb_tap && index <= gdi.indexSuperGroupe)
                    {
                        gdi.indexSuperGroupe++;
                        ((DataObject)args.Data).SetData("ID", gdi);
                    }
                }
            }

            foreach (vue_groupe groupe in gdi.groupes)
            {
                // Each group's tapis is switched to this one, then every combat of that group is
                // moved from the old tapis's combat list to this control's list.
                int old_Tapis = groupe.groupe_tapis;
                groupe.groupe_tapis = nb_tap;

                DeroulementControl dc = OutilsNavigation.GetDeroulement(DialogControleur.windows_individuel);

                // The old tapis is found by number among the parent's liste_decoupage.
                DecoupageTapis dc_old_Tapis = dc.liste_decoupage.FirstOrDefault(o => o.numero == old_Tapis);

                DecoupageTapis dc_new_Tapis = _context;

                // Both combat lists are locked together because combats leave one and enter the
                // other inside the same step.
                using (global::Tools.Outils.TimedLock.Lock(((ICollection)dc_old_Tapis.combats).SyncRoot))
                using (global::Tools.Outils.TimedLock.Lock(((ICollection)dc_new_Tapis.combats).SyncRoot))
                {
                    // The matching combats are copied with ToList before removal, so the source
                    // collection is not changed while it is being enumerated.
                    IList<vue_combat> combats = dc_old_Tapis.combats.Where(o => o.combat_groupe == groupe.groupe_id).ToList();

                    foreach (vue_combat combat in combats)
                    {
                        dc_old_Tapis.combats.Remove(combat);
                        combat.combat_tapis = nb_tap;
                        dc_new_Tapis.combats.Add(combat);
                    }

                    // The group's remaining combat count is recomputed from this tapis's list
                    // after the move.
                    groupe.nb_combats_restant1 = _context.combats.Where(o => o.combat_groupe == groupe.groupe_id).Count();
                }
            }

            OutilsDeroulement.ModificationGroupes(_context.numero);
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
            InitialiseCombats();
        }

        private void OnDragEnterGroupes(object sender, DragEventArgs e)
        {
            // Background colour shows what a drop would do: coral when the payload holds no
            // GroupeDraggedItem, green when its IsInTapis is set, transparent otherwise.
            GroupeDraggedItem gdi = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
            if (gdi == null)
            {
                Groupes.Background = new SolidColorBrush { Color = Colors.LightCoral };
            }
            else if (gdi.IsInTapis)
            {
                Groupes.Background = new SolidColorBrush { Color = Colors.LightGreen };
            }
            else
            {
                Groupes.Background = new SolidColorBrush { Color = Colors.Transparent };
            }
        }

        private void OnDragLeaveGroupes(object sender, DragEventArgs e)
        {
            Groupes.Background = new SolidColorBrush { Color = Colors.Transparent };
        }

        #endregion

        #region Draggged Combats

        /// <summary>
        /// Records each selected combat together with its current index in this tapis's combat
        /// list. OnDragCompletedCombats needs those indices to put combats back if the drop does
        /// not complete.
        /// </summary>
        private void OnDragInitializeCombats(object sender, DragInitializeEventArgs args)
        {
            IDragPayload payload = args.Data as IDragPayload;
            CombatDraggedItem cdi = new CombatDraggedItem();
            // Combats are collected in SelectedItems order, so cdi.combats and cdi.index stay
            // parallel: entry k of one goes with entry k of the other.
            foreach (vue_combat combat in ((ListBox)sender).SelectedItems)
            {
                cdi.combats.Add(combat);
                cdi.index.Add(_context.combats.IndexOf(combat));
            }

            cdi.dropCompleted = false;
            payload.SetData("ID", cdi);
            args.Data = payload;
        }

        /// <summary>
        /// Runs on the source list after a combat drag ends. It restores or removes the dragged
        /// combats, then refreshes the remaining combat counts of their groups on this tapis.
        /// </summary>
        private void OnDragCompletedCombats(object sender, DragDropCompletedEventArgs args)
        {
            int tapis;
            CombatDraggedItem cdi = null;
            try
            {
                cdi = ((IDragPayload)args.Data).GetData("ID") as CombatDraggedItem;
            }
            catch
            {
                return;
            }

            if (cdi == null)
                return;

            if (!cdi.dropCompleted)
            {
                // The drag was not accepted: bouts dropped by the reorder behaviour are put back
                // at their recorded positions. Each index is used as stored, so the bouts are
                // inserted in ascending order of their recorded positions.
                foreach (int i in Enumerable.Range(0, cdi.combats.Count).OrderBy(k => cdi.index.ElementAt(k)))
                {
                    if (!_context.combats.Contains(cdi.combats.ElementAt(i)))
                    {
                        _context.combats.Insert(cdi.index.ElementAt(i), cdi.combats.ElementAt(i));
                    }
                }
            }

            if (cdi.dropCompleted)
            {
                for (int i = 0; i < cdi.combats.Count; i++)
                {
                    // After a completed drop, each dragged combat is removed from this tapis's
                    // list; Remove does nothing for a combat that is not in it.
                    _context.combats.Remove(cdi.combats.ElementAt(i));
                }
            }

            // The tapis whose groups are refreshed is this control's own, read from Groupes.Tag.
            tapis = int.Parse(Groupes.Tag.ToString());

            foreach (vue_combat combat in cdi.combats)
            {
                DeroulementControl dc = OutilsNavigation.GetDeroulement(DialogControleur.windows_individuel);
                DecoupageTapis tapis_target = dc.liste_decoupage.FirstOrDefault(o => o.numero == tapis);
                if (tapis_target != null)
                {
                    using (global::Tools.Outils.TimedLock.Lock(((ICollection)tapis_target.liste_superGroupe).SyncRoot))
                    {
                        foreach (SuperGroupe sg in tapis_target.liste_superGroupe)
                        {
                            foreach (vue_groupe groupe in sg.groupes.Where(o => o.groupe_id == combat.combat_groupe))
                            {
                                // The count is taken from tapis_target.combats after the restore
                                // or removal above, so it reflects the final state of the list.
                                groupe.nb_combats_restant1 = tapis_target.combats.Where(o => o.combat_groupe == groupe.groupe_id).Count();
                            }
                        }
                    }
                }
            }

            OutilsDeroulement.ModificationCombats(_context.numero);
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
            InitialiseCombats();
        }

        /// <summary>
        /// Runs on the target list. It marks the payload completed, then gives each dropped combat
        /// a programming time taken from its neighbour in this tapis's list, and assigns it to this
        /// tapis.
        /// </summary>
        private void OnDropCombats(object sender, DragEventArgs args)
        {
            Combats.Background = new SolidColorBrush { Color = Colors.Transparent };
            CombatDraggedItem cdi = ((DataObject)args.Data).GetData("ID") as CombatDraggedItem;
            if (cdi == null || cdi.dropCompleted)
                return;

            cdi.dropCompleted = true;
            ((DataObject)args.Data).SetData("ID", cdi);
            int tapis = 0;
            int new_tapis = int.Parse(Groupes.Tag.ToString());
            foreach (vue_combat o in cdi.combats)
            {
                tapis = o.combat_tapis;
                int index = _context.combats.IndexOf(o);
                // A combat at the top takes the time of the combat after it. When it is the only
                // combat it takes the current time, and anywhere else it takes the time of the
                // combat before it. Example: a combat at index 3 copies the time of index 2.
                if (index == 0 && _context.combats.Count > 1)
                {
                    o.combat_programmation = _context.combats.ElementAt(index + 1).combat_programmation;
                }
                else if (index == 0 && _context.combats.Count == 1)
                {
                    o.combat_programmation = DateTime.Now;
                }
                else
                {
                    o.combat_programmation = _context.combats.ElementAt(index - 1).combat_programmation;
                }
                o.combat_tapis = int.Parse(Groupes.Tag.ToString());
            }

            OutilsDeroulement.ModificationCombats(_context.numero);
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
            InitialiseCombats();
        }

        private void OnDragEnterCombats(object sender, DragEventArgs e)
        {
            // Coral marks a payload without combats; any CombatDraggedItem shows green.
            CombatDraggedItem cdi = ((DataObject)e.Data).GetData("ID") as CombatDraggedItem;
            if (cdi == null)
            {
                Combats.Background = new SolidColorBrush { Color = Colors.LightCoral };
            }
            else
                Combats.Background = new SolidColorBrush { Color = Colors.LightGreen };
        }

        private void OnDragLeaveCombats(object sender, DragEventArgs e)
        {
            Combats.Background = new SolidColorBrush { Color = Colors.Transparent };
        }

        #endregion

        private void ButExport_Click(object sender, RoutedEventArgs e)
        {
            // The four export and print buttons differ only in Tapis (null, or this tapis's
            // number) and Print. The main window is hidden by the "StoryboardCache" animation
            // while the modal dialog is open, then shown again.
            ExportControl aw = new ExportControl(4);
            aw.Epreuve = null;
            aw.Phase = null;
            aw.Tapis = null;
            aw.Print = false;
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            aw.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
        }

        private void ButExportTapis_Click(object sender, RoutedEventArgs e)
        {
            ExportControl aw = new ExportControl(4);
            aw.Epreuve = null;
            aw.Phase = null;
            aw.Tapis = _context.numero;
            aw.Print = false;
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            aw.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");

        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            ExportControl aw = new ExportControl(4);

            aw.Epreuve = null;
            aw.Phase = null;
            aw.Tapis = null;
            aw.Print = true;

            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            aw.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");

        }

        private void PrintButtonTapis_Click(object sender, RoutedEventArgs e)
        {
            ExportControl aw = new ExportControl(4);

            aw.Epreuve = null;
            aw.Phase = null;
            aw.Tapis = _context.numero;
            aw.Print = true;

            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            aw.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");

        }

        /// <summary>
        /// Shared by import and export. It runs after the worker ends, even after an early return,
        /// so the loading indicator is always switched off here. Any exception thrown in the work
        /// method is shown as an alert.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null)
            {
                global::Tools.Outils.LogTools.Alert(args.Error.Message, "Erreur", "OK");
            }
        }

        /// <summary>
        /// This runs on a BackgroundWorker thread and shows its file dialog through the dispatcher. The file is valid only
        /// if it contains a "serverjudo" element; otherwise an alert is shown and nothing is saved.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker bw = (sender as BackgroundWorker);
            // The loading indicator and the file dialog are UI objects, so both are run through
            // Dispatcher.Invoke from the worker thread.
            Dispatcher.Invoke(new Action(() => DialogControleur.DC.MI_In(true, "Chargement ...")));

            OpenFileDialog dialog = new OpenFileDialog
            {
                DefaultExt = ".xml",
                Filter = "Fichier de sauvegarde |*.xml"
            };
            // Dispatcher.Invoke returns the dialog result as object; the cast back to bool? lets a
            // cancelled or closed dialog fall through with nothing read.
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dialog.ShowDialog())) == true)
            {

                string _uri_fichier = dialog.FileName;
                using (FileStream sr = new FileStream(_uri_fichier, FileMode.Open))
                {
                    XDocument doc = XDocument.Load(sr);
                    IList<int> list_joueur = new List<int>();
                    IList<Combat> list_combat = new List<Combat>();
                    var elements = doc.Descendants("serverjudo").FirstOrDefault();
                    if (elements == null)
                    {
                        const string message = "Le format de fichier est incorect !";
                        const string caption = "Imporation";
                        global::Tools.Outils.LogTools.Alert(message, caption, "OK");
                        return;
                    }

                    // When a server is running, the results are saved through its TraitementCS.
                    // Otherwise a new TraitementCS with no server and a context on ChaineConnexion
                    // is used for the save.
                    if (DialogControleur.DC.GestionClients.Server != null)
                    {
                        DialogControleur.DC.GestionClients.Server.TraitementCS.SaveResultatCombats(elements);
                    }
                    else
                    {
                        using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            new AppGestion.Server.Communication.TraitementCS(null).SaveResultatCombats(elements, entities, ref list_combat, ref list_joueur);
                        }
                    }



                }
            }
        }

        /// <summary>
        /// The import runs on a BackgroundWorker so reading the file and saving to the database
        /// happen off the UI thread.
        /// </summary>
        private void ButImporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Importer;
            bw.RunWorkerCompleted += RunWorkerCompleted;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// The XML is built from the database before the save dialog opens, so a cancelled dialog
        /// discards a finished export.
        /// </summary>
        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker bw = (sender as BackgroundWorker);
            Dispatcher.Invoke(new Action(() => DialogControleur.DC.MI_In(true, "Chargement ...")));

            XDocument doc = null;
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                doc = AppGestion.Server.Communication.Common.ExportCS(entities);
            }

            SaveFileDialog dialog = new SaveFileDialog
            {
                DefaultExt = ".xml",
                Filter = "Fichier de sauvegarde |*.xml"
            };
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dialog.ShowDialog())) == true)
            {
                string _uri_fichier = dialog.FileName;
                // FileMode.Create overwrites any existing file at the chosen path.
                using (FileStream sr = new FileStream(_uri_fichier, FileMode.Create))
                {
                    doc.Save(sr);
                }
            }
        }

        private void ButExporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Exporter;
            bw.RunWorkerCompleted += RunWorkerCompleted;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        private void ButSynchro_Click(object sender, RoutedEventArgs e)
        {
            // Sends this tapis's deroulement on demand, without any change to the lists first.
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
        }

        private void ButVisible_Click_1(object sender, RoutedEventArgs e)
        {
            // Shows the collapsible grid and swaps which of the two toggle buttons is visible;
            // ButColapse_Click_1 does the reverse.
            GridColapsable.Visibility = Visibility.Visible;
            ButColapse.Visibility = Visibility.Visible;
            ButVisible.Visibility = Visibility.Hidden;
        }

        private void ButColapse_Click_1(object sender, RoutedEventArgs e)
        {
            GridColapsable.Visibility = Visibility.Hidden;
            ButColapse.Visibility = Visibility.Hidden;
            ButVisible.Visibility = Visibility.Visible;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        // Handlers are attached to each new context so that its change events resend the
        // deroulement and refresh the combat summary.
        _context = this.DataContext as DecoupageTapis;
        if (_context != null)
        {
        _context.OnContextChanged += new DecoupageTapis.OnContextChangedHandler(OnContextChanged);
        _context.OnListeCombatsChanged += new DecoupageTapis.OnListeCombatsChangedHandler(OnListeCombatsChanged);
        }

        // The tapis numbered 0 gets a different layout: the title, combat list and combat control
        // are hidden, the button panel is shown, and the grid rows are resized.
        if (_context != null && _context.numero == 0)
        {
        GridDeroulement.RowDefinitions[0].Height = new GridLength(2, GridUnitType.Auto);
        GridDeroulement.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
        GridDeroulement.RowDefinitions[3].Height = new GridLength(2, GridUnitType.Auto);
        PanelTitle.Visibility = Visibility.Hidden;
        Combats.Visibility = Visibility.Hidden;
        ControlCombat.Visibility = Visibility.Hidden;
        PanelButton.Visibility = Visibility.Visible;

        // For that layout, super groups are grouped by the epreuve of their first group through
        // EpreuveConverter. They are sorted by that group's sex label, then minimum weight, then
        // group label.
        ICollectionView collectionView = CollectionViewSource.GetDefaultView(_context.liste_superGroupe);
        if (collectionView != null && collectionView.CanGroup == true)
        {
        collectionView.GroupDescriptions.Clear();
        PropertyGroupDescription groupDescription = new PropertyGroupDescription("groupes[0].epreuve_id", new EpreuveConverter());
        collectionView.GroupDescriptions.Add(groupDescription);
        }
        if (collectionView != null && collectionView.CanSort == true)
        {
        collectionView.SortDescriptions.Clear();
        SortDescription sortDescription = new SortDescription("groupes[0].epreuve_libsexe", ListSortDirection.Ascending);
        collectionView.SortDescriptions.Add(sortDescription);
        sortDescription = new SortDescription("groupes[0].epreuve_poidsMin", ListSortDirection.Ascending);
        collectionView.SortDescriptions.Add(sortDescription);
        sortDescription = new SortDescription("groupes[0].groupe_libelle", ListSortDirection.Ascending);
        collectionView.SortDescriptions.Add(sortDescription);
        }
        }
            }

        /// <summary>
        /// Both handlers follow this control's _context; OnListeCombatsChanged only recomputes the
        /// count and duration labels.
        /// </summary>
        private void OnContextChanged(object sender)
        {
            OutilsDeroulement.EnvoieDeroulement(_context.numero);
        }

        private void OnListeCombatsChanged(object sender)
        {
            InitialiseCombats();
        }

    #endregion
    
    #region Méthodes static Privées

        // Check to see if the mouse is over a particular target
        private static bool IsMouseOverTarget(Visual target, Point point)
        {
            // The bounds are in the target's own coordinates, so the point must be given relative
            // to the target.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            return bounds.Contains(point);
        }

        // Determine the index (index to insert) sync to the given point.
        private static int GetIndexBypoint<T>(ItemsControl list, DragEventArgs args)
        {
            int count = (list.ItemsSource as ObservableCollection<T>).Count;
            int index = 0;
            bool found = false;
            while (!found)
            {
                if (index == count)
                {
                    found = true;
                }
                else
                {
                    ContentPresenter element = list.ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;
                    if (element == null)
                        continue;

                    Point relativePoint = args.GetPosition(element);
                    // Y below zero means the cursor is above this item, which also selects this
                    // index.
                    if (relativePoint.Y < 0 || relativePoint.Y < element.ActualHeight / 2.0)
                    {
                        found = true;
                    }
                    else
                        index++;
                }
            }
            return index;
        }
        #endregion

    }
}
