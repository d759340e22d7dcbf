/*
 * Shows one pool of a draw as a list of participants. While the phase state is 2 or less, the user
 * can reorder participants and move them between pools by drag and drop. The owner must give
 * ListPoule an ObservableCollection as ItemsSource before calling Draw, which fills it from the
 * database. After each drop and each completed drag, a list turns pink when its size matches
 * neither of the two allowed pool sizes, and white otherwise.
 */
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage.Poule
{
    public partial class PouleControl : UserControl, IAffichageCombatControl
    {
        /// <summary>
        /// Propriétés
        /// </summary>
        private int numero { get; set; }
        /// <summary>
        /// Allowed pool sizes, worked out by the owning draw control; a pool of either size is
        /// accepted.
        /// </summary>
        private int nbJudokaPoule1 { get; set; }
        private int nbJudokaPoule2 { get; set; }

        /// <summary>
        /// Variables privées
        /// </summary>
        private Phase _phase = null;

        /// <summary>
        /// poule is the pool number shown in the title, and Draw uses it to pick the participants.
        /// </summary>
        public PouleControl(Phase phase, int poule, int nb1, int nb2)
        {
            InitializeComponent();

            _phase = phase;
            numero = poule;
            Title.Text = "POULE " + poule.ToString();
            nbJudokaPoule1 = nb1;
            nbJudokaPoule2 = nb2;

            Margin = new Thickness() { Left = 5, Bottom = 10, Right = 5, Top = 0 };

            // Above state 2 the list stays read-only: no drag visual, behavior or handlers are
            // set.
            if (phase.etat <= 2)
            {
                //Gestion du drag and drop
                ListPoule.DragVisualProvider = new ScreenshotDragVisualProvider();
                ListPoule.DragDropBehavior = new ListBoxDragDropBehavior() { AllowReorder = true };
                ListPoule.AllowDrop = true;
                // The last argument registers the handler for events already marked handled, so
                // the size check still runs after the drag behavior has handled the drop.
                DragDropManager.AddDropHandler(ListPoule, OnDrop, true);
                DragDropManager.AddDragDropCompletedHandler(ListPoule, OnDragCompleted);
            }
        }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            int count = ((IList)(sender as Telerik.Windows.Controls.RadListBox).ItemsSource).Count;
            // Example with allowed sizes 4 and 3: a list of 5 or 2 turns pink, a list of 3 or 4
            // turns white.
            if (count != nbJudokaPoule1 && count != nbJudokaPoule2)
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.LightPink };
            }
            else
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.White };
            }
        }

        /// <summary>
        /// Met à jour l'affichage des participants dans la liste
        /// </summary>
        public void UpdateAffichageParticipants()
        {
            ObservableCollection<ParticipantPouleStruct> curobc = (ObservableCollection<ParticipantPouleStruct>)ListPoule.ItemsSource;
            // Clearing and then resetting the same collection makes the list rebuild every item,
            // refreshing what each one displays.
            ListPoule.ItemsSource = null;
            ListPoule.ItemsSource = curobc;
        }

        /// <summary>
        /// Fonctions d'événements graphiques
        /// </summary>
        public void OnDragCompleted(object sender, DragDropCompletedEventArgs args)
        {
            // Same size check as OnDrop, run on the list the item was dragged from, so the pool
            // that lost a participant is recoloured too.
            int count = ((IList)(sender as Telerik.Windows.Controls.RadListBox).ItemsSource).Count;
            if (count != nbJudokaPoule1 && count != nbJudokaPoule2)
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.LightPink };
            }
            else
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.White };
            }
        }

        /// <summary>
        /// Affiche les poules
        /// </summary>
        /// <param name="DC"></param>
        public void Draw(JudoEntities DC)
        {
            ICollection<Participant> listPart = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            // Participants come in position order; those at position 0 are skipped, and the rest
            // are appended to the current collection.
            foreach (Participant par in listPart.Where(o => o.poule == numero).OrderBy(o=>o.position))
            {
                if (par.position != 0)
                {
                    vue_judoka judo = par.Judoka1;
                    ParticipantPouleStruct struc = new ParticipantPouleStruct();
                    struc.participant = par;
                    struc.phase = _phase;
                    (ListPoule.ItemsSource as ObservableCollection<ParticipantPouleStruct>).Add(struc);
                }
            }
        }

    }
}
