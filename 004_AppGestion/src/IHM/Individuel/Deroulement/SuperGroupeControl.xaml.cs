/*
 * Lets the user build a super group by dragging groups from a mat into this control's Groupes list
 * box, and opens a phase's split dialog on double-click. A drag started in Groupes stores a
 * GroupeDraggedItem under the key "ID". That item holds the selected groups, their mat number and
 * their position among that mat's super groups. While the pointer is over the list, the enter and
 * leave handlers toggle its IsInTapis flag and a green highlight. The drop handler marks the
 * payload as dropped and appends the groups to the super group taken from GridSuperGroupe's Tag on
 * Loaded.
 */
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using DragEventHandler = Telerik.Windows.DragDrop.DragEventHandler;

namespace AppGestion.IHM.Individuel.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour SuperGroupeControl.xaml
    /// </summary>
    public partial class SuperGroupeControl : UserControl
    {
        private SuperGroupe _supergroupe = null;
        public SuperGroupeControl()
        {
            this.InitializeComponent();
            var dragDropBehavior = new SuperGroupeDragDropBehavior
            {
                AllowReorder = true
            };
            ListBoxDragDrop.SetBehavior(this.Groupes, (ListBoxDragDropBehavior)dragDropBehavior);
            // Passing true makes the handler run even when the list box has already marked the
            // event handled, so a payload is built on each drag start.
            DragDropManager.AddDragInitializeHandler(this.Groupes, new DragInitializeEventHandler(this.OnDragInitializeGroupes), true);
            // Registered on the whole control rather than only the list, and for handled events
            // too, so a drop anywhere on it adds the groups.
            DragDropManager.AddDropHandler(this, new DragEventHandler(this.OnDrop), true);
            DragDropManager.AddDragEnterHandler(this.Groupes, new DragEventHandler(this.OnDragEnterGroupes), false);
            DragDropManager.AddDragLeaveHandler(this.Groupes, new DragEventHandler(this.OnDragLeaveGroupes), false);
        }

        /// <summary>
        /// Drag
        /// </summary>
        private void OnDragInitializeGroupes(object sender, DragInitializeEventArgs args)
        {
            var DragData = args.Data as IDragPayload;
            // The payload carries every selected group sorted by label, while the position lookup
            // below uses only the group under the pointer.
            var draggedGroupe = ((args.Source as ListBox).SelectedItems.Cast<vue_groupe>().OrderBy(o => o.groupe_libelle)).ToList();
            var groupe = (args.OriginalSource as FrameworkElement).DataContext as vue_groupe;
            int indexSuperGroupe = 0;
            int indexGroupe = 0;
            var deroulementControl = noyau.Tools.OutilsNavigation.GetDeroulement(Controles.DialogControleur.windows_individuel);
            // The mat is found by matching its numero to the group's groupe_tapis; with no match
            // decoupage stays null.
            var decoupage = deroulementControl.liste_decoupage.FirstOrDefault(o => o.numero == groupe.groupe_tapis);
            if (decoupage != null)
            {
                using (global::Tools.Outils.TimedLock.Lock(((System.Collections.IList)decoupage.liste_superGroupe).SyncRoot))
                {
                    for (int i = 0; i < decoupage.liste_superGroupe.Count; i++)
                    {
                        // The loop does not stop at a match, so if the group sits in several super
                        // groups the last one wins; with no match both indexes stay 0.
                        int index = decoupage.liste_superGroupe.ElementAt(i).groupes.IndexOf(groupe);
                        if (index != -1)
                        {
                            indexSuperGroupe = i;
                            indexGroupe = index;
                        }
                    }
                }
            }
            // A group whose mat is not in the list gets no payload, since the drop could not move
            // its bouts.
            if (decoupage == null)
            {
                return;
            }
            GroupeDraggedItem datagroup = new GroupeDraggedItem();
            datagroup.groupes = draggedGroupe;
            // The payload starts as not yet dropped and as still over a mat; the enter, leave and
            // drop handlers update these flags.
            datagroup.dropInSuperGroupe = false;
            datagroup.dropCompleted = false;
            datagroup.IsInTapis = true;
            datagroup.indexSuperGroupe = indexSuperGroupe;
            datagroup.indexGroupe = indexGroupe;
            datagroup.tapis = (decoupage.numero);
            DragData.SetData("ID", datagroup);
            args.Data = DragData;
        }

        /// <summary>
        /// Drop
        /// </summary>
        private void OnDrop(object sender, DragEventArgs args)
        {
            this.Groupes.Background = new SolidColorBrush
            {
                Color = Colors.Transparent
            };
            GroupeDraggedItem data = null;
            try
            {
                // Any failure reading the payload, such as data that is not a DataObject, ends the
                // drop with no change.
                data = ((DataObject)args.Data).GetData("ID") as GroupeDraggedItem;
            }
            catch
            {
                return;
            }
            if (data == null) { return; }
            // Writing the flag back under "ID" lets the drag source see that the groups landed in
            // a super group.
            data.dropInSuperGroupe = true;
            ((DataObject)args.Data).SetData("ID", data);
            if (data.groupes == null) { return; }
            foreach (var groupe in data.groupes)
            {
                // Groups are matched by groupe_id, so dragging a group already in the super group
                // adds no duplicate.
                if (_supergroupe.groupes.Count(o => o.groupe_id == groupe.groupe_id) == 0)
                {
                    _supergroupe.groupes.Add(groupe);
                }
            }

        }

        private void OnDragEnterGroupes(object sender, DragEventArgs e)
        {
            var data = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
            if (data == null) { return; }
            // Clearing IsInTapis while the pointer is over this list marks the groups as leaving
            // their mat; the leave handler sets it back.
            data.IsInTapis = false;
            ((DataObject)e.Data).SetData("ID", data);
            this.Groupes.Background = new SolidColorBrush
            {
                Color = Colors.LightGreen
            };
        }
        private void OnDragLeaveGroupes(object sender, DragEventArgs e)
        {
            this.Groupes.Background = new SolidColorBrush
            {
                Color = Colors.Transparent
            };

            var data = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
            if (data == null) { return; }
            data.IsInTapis = true;
            ((DataObject)e.Data).SetData("ID", data);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Drops and double-clicks read this field, so Tag must hold a SuperGroupe by the time
            // Loaded fires.
            _supergroupe = (this.GridSuperGroupe.Tag) as SuperGroupe;

        }

        private void Groupes_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            int index = GetIndexBypoint<vue_groupe>(sender as ListBox, e);
            // An index equal to the item count means the click fell below every item, so nothing
            // opens.
            if (index >= _supergroupe.groupes.Count) { return; }
            var groupe = _supergroupe.groupes.ElementAt(index);
            var phase_id = groupe.phase_id;
            Phase phase = null;
            using (JudoEntities je = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                phase = je.Phase.FirstOrDefault(p => p.id == phase_id);
            }
            DecoupagePhase d = new DecoupagePhase(phase);
            Controles.DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            d.ShowDialog();
            Controles.DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
            // Only a dialog closed with true makes the schedule recompute its split for that
            // phase.
            if (d.DialogResult != null && d.DialogResult == true)
            {
                var deroulement = noyau.Tools.OutilsNavigation.GetDeroulement(Controles.DialogControleur.windows_individuel);
                deroulement.UpdateDecoupage(phase);
            }
        }
        /// <summary>
        /// Returns the index of the first item whose bottom edge is not above the pointer, or the
        /// item count when the pointer is below them all. Example: items 20 high and a click 45
        /// below the top of the first give Y values of 45, 25, then 5, so the result is 2.
        /// </summary>
        static int GetIndexBypoint<T>(ListBox list, MouseButtonEventArgs args)
        {
            int count = (list.ItemsSource as System.Collections.ObjectModel.ObservableCollection<T>).Count();
            int index = 0;
            bool bfind = false;
            while (!bfind)
            {
                if (index == count) { bfind = true; }
                else
                {
                    // Items without a generated container are skipped as if the pointer were below
                    // them.
                    if (!(list.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem lbi))
                    {
                        index++;
                        continue;
                    }
                    Point point = args.GetPosition(lbi);
                    // Y is measured from the top of this item, so a value at or past its height
                    // means the pointer lies lower down.
                    if (point.Y >= 0 && point.Y >= lbi.ActualHeight)
                    {
                        index++;
                    }
                    else bfind = true;
                }
            }
            return index;
        }

    }
}
