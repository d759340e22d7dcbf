/*
 * Shows the participants of one pool in a list box and lets them be dragged while the phase state
 * is 2 or lower. Draw fills the list from the phase's participants with this pool number. It needs
 * ItemsSource to already be an ObservableCollection<ParticipantPouleStruct> set by the caller.
 * After each drop or finished drag, the list turns white when its item count equals one of the two
 * accepted pool sizes, and light pink otherwise. UpdateAffichageParticipants rebinds the same
 * collection so the items are drawn again.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.DragDrop;
using Telerik.Windows;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Interaction logic for PouleControl.xaml
    /// </summary>
    public partial class PouleControl : UserControl, IAffichageCombatControl
    {
        /// <summary>
        /// Pool number shown in the title and used by Draw to pick this pool's participants.
        /// </summary>
        int numero { get; set; }
        AppGestion.noyau.model.Phase _phase = null;
        /// <summary>
        /// The two accepted pool sizes; a list whose count equals either one is drawn white.
        /// </summary>
        int nbJudokaPoule1 { get; set; }
        int nbJudokaPoule2 { get; set; }


        public PouleControl(AppGestion.noyau.model.Phase phase, int poule, int nb1, int nb2)
        {
            InitializeComponent();
            
            _phase = phase;
            this.numero = poule;
            this.Title.Text = "POULE " + poule.ToString();
            nbJudokaPoule1 = nb1;
            nbJudokaPoule2 = nb2;

            this.Margin = new System.Windows.Thickness { Left = 5, Bottom = 10, Right = 5, Top = 0 };

            // Above state 2 the list gets no drag behavior and no handlers, so it only displays
            // its items.
            if (_phase.etat <= 2)
            {
                ListPoule.DragVisualProvider = new ScreenshotDragVisualProvider();
                ListPoule.DragDropBehavior = new ListBoxDragDropBehavior { AllowReorder = true };
                ListPoule.AllowDrop = true;
                // The last argument makes the handler run even for drop events already marked
                // handled, such as those the list box behavior handles.
                DragDropManager.AddDropHandler(ListPoule, OnDrop, true);
                DragDropManager.AddDragDropCompletedHandler(ListPoule, OnDragCompleted);
            }
       }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            // Counts items after the drop. For example, with sizes 4 and 3, a count of 5 gives a
            // pink background and a count of 3 gives white.
            int nb = ((System.Collections.IList)((RadListBox)sender).ItemsSource).Count;
            if (nb == nbJudokaPoule1 || nb == nbJudokaPoule2)
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.White };

            }
            else
            {
                
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
        }

        /// <summary>
        /// Same check for the completed drag, so the list an item left is recolored as well as the
        /// one it reached.
        /// </summary>
        public void OnDragCompleted(object sender, DragDropCompletedEventArgs args)
        {
            int nb = ((System.Collections.IList)((RadListBox)sender).ItemsSource).Count;
            if (nb == nbJudokaPoule1 || nb == nbJudokaPoule2)
            {
                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.White };

            }
            else
            {

                (sender as RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
        }

        public void Draw(JudoEntities DC)
        {
            // Loads the whole phase once, then filters by pool in memory, ordered by position.
            ICollection<Participant> lstParticipantPoule = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            foreach (Participant participantpoule in lstParticipantPoule.Where(o => o.poule == numero).OrderBy(o=>o.position))
            {
                // Participants at position 0 are left out of the list.
                if (participantpoule.position != 0)
                {
                    ParticipantPouleStruct struct1 = new ParticipantPouleStruct { participant = participantpoule, phase = _phase };
                    ((ObservableCollection<ParticipantPouleStruct>)this.ListPoule.ItemsSource).Add(struct1);
                }
            }
        }

        public void UpdateAffichageParticipants()
        {
            ObservableCollection<ParticipantPouleStruct> lesParticipants = (ObservableCollection<ParticipantPouleStruct>)this.ListPoule.ItemsSource;
            // Setting null first forces the list to drop its items and rebuild them from the same
            // collection.
            this.ListPoule.ItemsSource = null;
            this.ListPoule.ItemsSource = lesParticipants;
        }

    }
}
