/*
 * A WPF user control that shows the groups of one super group and lets groups be dragged into it
 * or out of it with Telerik drag and drop. When a drag starts in the list, the selected groups and
 * the position of the pressed group within its tapis are stored in a GroupeDraggedItem under the
 * key "ID". Entering and leaving the list flip that item's IsInTapis flag and highlight the list,
 * and a drop marks the item and appends groups not already present. The super group comes from the
 * grid's Tag on Loaded, so drops and double-clicks depend on Loaded having run first.
 */
namespace AppGestion.IHM.Equipes.Deroulement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Controles;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using Tools;
    using noyau.model;
    using System.Windows.Input;
    using AppGestion.IHM;
    using System.Windows;
    using noyau.Tools;
    using Telerik.Windows.Data;
    using System.Collections.ObjectModel;
    using IHM.Tools.Deroulement;
    using Telerik.Windows.DragDrop.Behaviors;
    using Telerik.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Logique d'interaction pour SuperGroupeControl.xaml
    /// </summary>
    public partial class SuperGroupeControl : UserControl
    {
        /// <summary>
        /// Null until UserControl_Loaded_1 reads it from GridSuperGroupe.Tag.
        /// </summary>
        private SuperGroupe _supergroupe = null;

        public SuperGroupeControl()
        {
            InitializeComponent();

            Telerik.Windows.DragDrop.Behaviors.DragDrop<ListBoxDragDropHelper, ListBoxDragDropBehavior, DragDropState>.SetBehavior(Groupes, new SuperGroupeDragDropBehavior() { AllowReorder = true });
            // The final true makes the handler run even when the behavior has already marked the
            // event handled, so the payload is always filled in.
            DragDropManager.AddDragInitializeHandler(this.Groupes, OnDragInitializeGroupes, true);
            DragDropManager.AddDropHandler(this, OnDrop, true);

            DragDropManager.AddDragEnterHandler(Groupes, OnDragEnterGroupes);
            DragDropManager.AddDragLeaveHandler(Groupes, OnDragLeaveGroupes);
        }

        /// <summary>
        /// Lors du début du drag and drop depuis la liste des groupes ne pouvant pas évoluer dans un tapis
        /// </summary>
        private void OnDragInitializeGroupes(object sender, DragInitializeEventArgs args)
        {
            IDragPayload payload = args.Data as IDragPayload;
            vue_groupe groupe = ((FrameworkElement)args.OriginalSource).DataContext as vue_groupe;
            List<vue_groupe> groupes = (((FrameworkElement)args.Source as ListBox).SelectedItems).Cast<vue_groupe>().ToList();
            // Both indexes stay 0 when the pressed group is not found in any super group of its
            // tapis.
            int superGroupeIndex = 0;
            int groupeIndex = 0;
            DeroulementControl deroule = OutilsNavigation.GetDeroulement(DialogControleur.windows_equipe);
            // The tapis is the decoupage whose numero equals the pressed group's groupe_tapis.
            DecoupageTapis currentTapis = deroule.liste_decoupage.FirstOrDefault(o => o.numero == groupe.groupe_tapis);

            if (currentTapis != null)
            {
                // The super group collection is locked while it is scanned so its count and
                // elements stay consistent during the loop.
                using (global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)currentTapis.liste_superGroupe).SyncRoot))
                {
                    // The loop does not stop at the first match, so if the group sits in several
                    // super groups the last one found gives the indexes.
                    for (int superGroupeCounter = 0; superGroupeCounter < currentTapis.liste_superGroupe.Count; superGroupeCounter++)
                    {
                        int searchGroupeCounter = currentTapis.liste_superGroupe.ElementAt(superGroupeCounter).groupes.IndexOf(groupe);
                        if (searchGroupeCounter != -1)
                        {
                            superGroupeIndex = superGroupeCounter;
                            groupeIndex = searchGroupeCounter;
                        }
                    }
                }
            }

            GroupeDraggedItem item = new GroupeDraggedItem();
            item.groupes = groupes;
            item.dropInSuperGroupe = false;
            item.dropCompleted = false;
            // The item starts as being in the tapis; OnDragEnterGroupes clears this flag while the
            // pointer is over this list.
            item.IsInTapis = true;
            item.indexSuperGroupe = superGroupeIndex;
            item.indexGroupe = groupeIndex;
            if (currentTapis != null)
                item.tapis = currentTapis.numero;

            // "ID" is the key every handler in this control uses to read and write the dragged
            // item.
            payload.SetData("ID", item);
            args.Data = payload;
        }

        /// <summary>
        /// Lorsque l'utilisateur releve le bouton de la souris lors du drag and drop
        /// </summary>
        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            Groupes.Background = new SolidColorBrush() { Color = Colors.Transparent };

            // Drags that carry no GroupeDraggedItem are ignored.
            GroupeDraggedItem item = ((DataObject)args.Data).GetData("ID") as GroupeDraggedItem;
            if (item == null)
                return;

            // The flag is set and written back before the null check on groupes, so the drag
            // source sees the drop even when there are no groups to add.
            item.dropInSuperGroupe = true;
            ((DataObject)args.Data).SetData("ID", item);

            if (item.groupes == null)
                return;

            // Groups are matched by groupe_id, so dropping ids 4 and 7 on a super group that
            // already holds 7 adds only 4.
            foreach (vue_groupe groupe in item.groupes)
                if (_supergroupe.groupes.Count(o => o.groupe_id == groupe.groupe_id) == 0)
                    _supergroupe.groupes.Add(groupe);
        }

        private void OnDragEnterGroupes(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            GroupeDraggedItem item = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
            if (item == null)
                return;

            item.IsInTapis = false;
            ((DataObject)e.Data).SetData("ID", item);

            Groupes.Background = new SolidColorBrush() { Color = Colors.LightGreen };
        }

        private void OnDragLeaveGroupes(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            Groupes.Background = new SolidColorBrush() { Color = Colors.Transparent };

            GroupeDraggedItem item = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
            if (item == null)
                return;

            item.IsInTapis = true;
            ((DataObject)e.Data).SetData("ID", item);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            _supergroupe = this.GridSuperGroupe.Tag as SuperGroupe;
        }

        private void Groupes_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // The index equals the item count when the click is below the last item, which the
            // next check rejects.
            int index = GetIndexBypoint<vue_groupe>(sender as ListBox, e);
            if (index >= _supergroupe.groupes.Count)
                return;
            int idphase = _supergroupe.groupes.ElementAt(index).phase_id;
            AppGestion.noyau.model.Phase phase = null;
            
            // The phase is loaded through a short-lived context built from the controller's
            // connection string and disposed before the dialog opens.
            using (noyau.model.JudoEntities ctx = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                phase = ctx.Phase.FirstOrDefault(p => p.id == idphase);
            }

            DecoupagePhase window = new DecoupagePhase(phase);
            // The team window is hidden by a storyboard while the modal dialog is open and shown
            // again after it closes.
            Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            window.ShowDialog();
            Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");

            // The whole deroulement is reinitialised only when the dialog returned true.
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                DeroulementControl deroulement = OutilsNavigation.GetDeroulement(DialogControleur.windows_equipe);
                deroulement.InitialisationControl();
            }
        }

        /// <summary>
        /// Walks the item containers in order and returns the first one whose bottom edge is below
        /// the cursor; indexes with no generated container are skipped. With three items 20 high
        /// and the cursor 45 below the first item's top, item 0 gives Y 45 and item 1 gives Y 25,
        /// while item 2 gives Y 5, under 20, so 2 is returned. ItemsSource must be an
        /// ObservableCollection of T.
        /// </summary>
        static int GetIndexBypoint<T>(ListBox list, MouseButtonEventArgs args)
        {
            int ItemsCount = (list.ItemsSource as ObservableCollection<T>).Count;
            int index = 0;
            bool stop = false;

            while (!stop)
            {
                if (index == ItemsCount)
                {
                    stop = true;
                    continue;
                }
                ListBoxItem item = list.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item == null)
                {
                    index++;
                    continue;
                }

                var mousePos = args.GetPosition(item);
                if (mousePos.Y < 0 || mousePos.Y < item.ActualHeight)
                    stop = true;
                else
                    index++;

            }

            return index;
        }
    }
}
