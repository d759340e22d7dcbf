/*
 * Shows the participants of one pool in a RadListBox. While the phase state is 2 or less, the user
 * can reorder them and move them between pools by drag and drop. After a drop or a finished drag,
 * the list turns light pink when its count matches neither allowed pool size, and white otherwise.
 * Draw fills the ObservableCollection that the caller must already have set as ItemsSource, and
 * UpdateAffichageParticipants rebinds that collection to refresh the display.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using AppGestion.noyau.model;
using AppGestion.noyau.Struct;

using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour PouleControl.xaml
    /// </summary>
    public partial class PouleControl : UserControl, IAffichageCombatControl
    {
        private Phase _phase = null;

        private int numero { get; set; }
        private int nbJudokaPoule1 { get; set; }
        private int nbJudokaPoule2 { get; set; }


        public PouleControl(Phase phase, int poule, int nb1, int nb2)
        {
            InitializeComponent();

            this._phase = phase;

            this.numero = poule;
            this.Title.Text = "POULE " + poule.ToString();

            this.nbJudokaPoule1 = nb1;
            this.nbJudokaPoule2 = nb2;

            Margin = new Thickness { Left = 5, Bottom = 10, Right = 5, Top = 0 };

            // In later states the list is read-only: no drag visual, reorder behaviour or drop
            // handlers are attached.
            if (phase.etat <= 2)
            {
                this.ListPoule.DragVisualProvider = new ScreenshotDragVisualProvider();

                this.ListPoule.DragDropBehavior = new ListBoxDragDropBehavior { AllowReorder = true };
                this.ListPoule.AllowDrop = true;

                // Passing true also delivers drops that the list's own drag-drop behaviour has
                // already marked handled.
                Telerik.Windows.DragDrop.DragDropManager.AddDropHandler(this.ListPoule, OnDrop, true);
                Telerik.Windows.DragDrop.DragDropManager.AddDragDropCompletedHandler(this.ListPoule, OnDragCompleted);
            }
        }


        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            int size = (sender as RadListBox).ItemsSource.Cast<ParticipantPouleStruct>().Count();
            // With allowed sizes 4 and 3, a list holding 5 participants turns pink, while one
            // holding 3 or 4 turns white.
            if (size != nbJudokaPoule1 && size != nbJudokaPoule2)
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
            else
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }

        public void UpdateAffichageParticipants()
        {
            // Setting ItemsSource to null and back to the same collection makes the list
            // regenerate its items, so the display refreshes without the contents changing.
            System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct> bis = (this.ListPoule.ItemsSource as System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct>);
            this.ListPoule.ItemsSource = null;
            this.ListPoule.ItemsSource = bis;
        }

        public void OnDragCompleted(object sender, Telerik.Windows.DragDrop.DragDropCompletedEventArgs args)
        {
            // Same check as OnDrop, run on the source list when a drag ends, so the list that lost
            // an item is recoloured too.
            int size = (sender as RadListBox).ItemsSource.Cast<ParticipantPouleStruct>().Count();
            if (size != nbJudokaPoule1 && size != nbJudokaPoule2)
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
            else
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }


        public void Draw(JudoEntities DC)
        {
            // Loads every participant of the phase, then keeps this pool's participants in
            // position order; entries at position 0 are left out of the list.
            var tab = DC.Participant.Where(o => o.phase == _phase.id).ToList();

            foreach (var participant in tab.Where(o => o.poule == numero).OrderBy(o => o.position))
            {
                if (participant.position != 0)
                {
                    var judoka = participant.Judoka1;
                    ParticipantPouleStruct aStruct = new ParticipantPouleStruct();
                    aStruct.participant = participant;
                    aStruct.phase = _phase;

                    (this.ListPoule.ItemsSource as System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct>).Add(aStruct);

                }

            }

        }
    }
}
