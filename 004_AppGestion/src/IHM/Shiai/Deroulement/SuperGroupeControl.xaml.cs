/*
 * Shows the groups of one SuperGroupe in a ListBox wired for Telerik drag and drop. A drag packs
 * the selected groups into a GroupeDraggedItem under the key "ID", along with where the clicked
 * group sits within its mat. Entering or leaving the list flips IsInTapis and toggles a green
 * highlight. A drop sets dropInSuperGroupe and adds any groups not already present. A double-click
 * opens DecoupagePhase for the group's phase and refreshes the DeroulementControl when the window
 * returns true. The handlers rely on _supergroupe, which is only set once Loaded has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AppGestion.noyau.model;
using System.Collections.ObjectModel;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.Tools;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;
using AppGestion.Controles;
using Tools.Outils;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace AppGestion.IHM.Shiai.Deroulement
{
	/// <summary>
	/// Logique d'interaction pour SuperGroupeControl.xaml
	/// </summary>
	public partial class SuperGroupeControl : UserControl
    {
        /// <summary>
        /// Taken from GridSuperGroupe.Tag in UserControl_Loaded_1; stays null before that.
        /// </summary>
        private SuperGroupe _supergroupe = null;
        public SuperGroupeControl()
        {
            this.InitializeComponent();

            ListBoxDragDrop.SetBehavior(this.Groupes, new SuperGroupeDragDropBehavior()
            {
                AllowReorder = true
            });
            // handledEventsToo lets this handler run even when the reorder behavior has already
            // handled the event.
            DragDropManager.AddDragInitializeHandler(this.Groupes, OnDragInitializeGroupes, handledEventsToo: true);

            // Registered on the whole control rather than only the list, so a drop anywhere on it
            // adds the groups.
            DragDropManager.AddDropHandler(this, this.OnDrop, handledEventsToo: true);
            DragDropManager.AddDragEnterHandler(this.Groupes, this.OnDragEnterGroupes);
            DragDropManager.AddDragLeaveHandler(this.Groupes, this.OnDragLeaveGroupes);
        }

        private void OnDragInitializeGroupes(object sender, DragInitializeEventArgs args)
        {
            IDragPayload data = args.Data as IDragPayload;
            vue_groupe groupe = (args.OriginalSource as FrameworkElement).DataContext as vue_groupe;
            // The payload carries every selected group, sorted by label: selecting B then A gives
            // [A, B]. The index fields below describe only the clicked group.
            List<vue_groupe> liste = (args.Source as ListBox).SelectedItems.Cast<vue_groupe>().OrderBy(o => o.groupe_libelle).ToList();

            // Both indexes stay 0 when the clicked group is not found in any super group of its
            // mat.
            int indexSuperGroupe = 0;
            int indexGroupe = 0;

            DeroulementControl deroulement = OutilsNavigation.GetDeroulement(DialogControleur.windows_shiai);
            // The mat is found from the clicked group's mat number; if none matches, no payload
            // is set.
            DecoupageTapis decoupage = deroulement.liste_decoupage.FirstOrDefault(o => o.numero == groupe.groupe_tapis);
            if (decoupage != null)
            {
                using (TimedLock.Lock(((System.Collections.ICollection)decoupage.liste_superGroupe).SyncRoot))
                {
                    // The scan does not stop at a match, so if several super groups hold the
                    // group, the last one wins.
                    for (int i = 0; i < decoupage.liste_superGroupe.Count; i++)
                    {
                        int index =
                                decoupage.liste_superGroupe.ElementAt(i).groupes.IndexOf(groupe);
                        if (index != -1)
                        {
                            indexSuperGroupe = i;
                            indexGroupe = index;
                        }

                    }
                }   
            }
            // When no mat matches, the drag carries no "ID" payload, so the drop and enter
            // handlers ignore it.
            if (decoupage == null)
            {
                return;
            }
            // IsInTapis starts true and is only flipped while the pointer is over a group list.
            data.SetData("ID", new GroupeDraggedItem()
            {
                groupes = liste,
                dropInSuperGroupe = false,
                dropCompleted = false,
                IsInTapis = true,
                indexSuperGroupe = indexSuperGroupe,
                indexGroupe = indexGroupe,
                tapis = decoupage.numero,
            });
            args.Data = data;
        }

        private void OnDrop(object sender, DragEventArgs args)
        {
            // The highlight is cleared first, so it disappears even when the drop is then ignored.
            Groupes.Background = new SolidColorBrush()
            {
                Color = Colors.Transparent
            };
            GroupeDraggedItem groupeDraggedItem = null;
            // Reading the payload can throw for drags from other sources; any exception simply
            // aborts the drop.
            try
            {
                groupeDraggedItem = args.Data.GetData("ID") as GroupeDraggedItem;
            }
            catch
            {
                return;
            }

            if (groupeDraggedItem == null)
            {
                return;
            }

            // The flag is written back into the payload so that later handlers of the same drag
            // can see the drop landed in a super group.
            groupeDraggedItem.dropInSuperGroupe = true;
            args.Data.SetData("ID", groupeDraggedItem);

            if (groupeDraggedItem.groupes == null)
            {
                return;
            }
            foreach (vue_groupe groupe in groupeDraggedItem.groupes)
            {
                // Duplicates are skipped by groupe_id: dropping groups 5 and 7 into a super group
                // that already holds 5 adds only 7.
                if (_supergroupe.groupes.Count(o => o.groupe_id == groupe.groupe_id) == 0)
                {
                        _supergroupe.groupes.Add(groupe);
                }
            }
        }
        private void OnDragEnterGroupes(object sender, DragEventArgs e)
        {
            GroupeDraggedItem groupeDraggedItem = e.Data.GetData("ID") as GroupeDraggedItem;
            if (groupeDraggedItem == null)
            {
                return;
            }
            // While over this list, the dragged groups count as being outside the mat; leaving the
            // list sets the flag back.
            groupeDraggedItem.IsInTapis = false;
            e.Data.SetData("ID", groupeDraggedItem);
            Groupes.Background = new SolidColorBrush()
            {
                Color = Colors.LightGreen
            };
        }

        private void OnDragLeaveGroupes(object sender, DragEventArgs e)
        {
            Groupes.Background = new SolidColorBrush()
            {
                Color = Colors.Transparent
            };
            GroupeDraggedItem groupeDraggedItem = e.Data.GetData("ID") as GroupeDraggedItem;
            if (groupeDraggedItem == null)
            {
                return;
            }
            groupeDraggedItem.IsInTapis = true;
            e.Data.SetData("ID", groupeDraggedItem);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            _supergroupe = this.GridSuperGroupe.Tag as SuperGroupe;
        }

        private void Groupes_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // GetIndexBypoint returns the item count when no item lies under the pointer, which
            // ends the handler here.
            int index = GetIndexBypoint<vue_groupe>(sender as ListBox, e);
            if (index >= (_supergroupe.groupes).Count())
            {
                return;
            }

            int phase_id = (_supergroupe.groupes).ElementAt(index).phase_id;
            Phase phase = null;

            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                phase = entities.Phase.FirstOrDefault(p => p.id == phase_id);
            }

            DecoupagePhase win = new DecoupagePhase(phase);

            // The main window is hidden by a storyboard while the modal dialog is open, and shown
            // again afterwards.
            DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            win.ShowDialog();
            DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
            // DialogResult stays null when the dialog is closed without validating, so the view is
            // refreshed only after Valider.
            if (win.DialogResult != null && win.DialogResult.Value == true)
            {
                DeroulementControl deroulement = OutilsNavigation.GetDeroulement(DialogControleur.windows_shiai);
                deroulement.UpdateDecoupage(phase);
            }
             

        }

        /// <summary>
        /// Walks the item containers in order and returns the first index whose pointer Y, measured
        /// from that item's top, is below the item's height. It returns the count when no item
        /// matches. Containers that are not generated are skipped. With 20-pixel items and a click
        /// 50 pixels below the first item's top, Y is 50, then 30, then 10, so the result is 2. The
        /// ItemsSource must be an ObservableCollection&lt;T&gt;, or the cast throws.
        /// </summary>
        private static int GetIndexBypoint<T>(ListBox list, MouseButtonEventArgs args)
        {
            int count = ((ObservableCollection<T>)list.ItemsSource).Count;
            int index = 0;
            bool found = false;
            while (!found)
            {
                if (index == count)
                    found = true;
                else
                {
                    ListBoxItem item = list.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                    if (item != null)
                    {
                        var point = args.GetPosition(item);
                        if (((point.Y < 0) || (point.Y < item.ActualHeight)))
                        {
                            found = true;
                        }
                        else
                            index++;

                    }
                    else
                        index++;
                }
            }
            return index;
        }
    }



}
