/*
 * A WPF user control showing one side (position 1 or 2) of a bracket fight as a Telerik list box
 * of CombatParticipantStruct items. The constructor enables drag-and-drop only for phases in state
 * 2, and the drop handlers tint the list pink when it holds more than two items. Draw resolves the
 * sheet and fight from the database, picks this position's fighter and binds a fresh one-item
 * collection. UpdateAffichageParticipants re-binds that same collection to refresh its display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Tableau {
    /// <summary>
    /// Logique d'interaction pour CombatTableauControl.xaml
    /// </summary>
    public partial class CombatTableauControl : UserControl, IAffichageCombatControl {
        /// <summary>
        /// Static, so shared by every instance; largeur1 becomes the control's Width in Draw.
        /// </summary>
        public static int hauteur = 50;
        public static int largeur1 = 200;


        private Phase _phase = null;
        private Feuille _feuille = null;
        private Combat _combat = null;
        private readonly int _position = 0;
        private readonly string _finale = null;
        /// <summary>
        /// Sheet level at which drops are accepted; Draw compares it with the sheet's niveau to set
        /// AllowDrop.
        /// </summary>
        private int? _niveauDropPossible = null;

        public WrapPanel _score = null;

        /// <summary>
        /// A non-null finale makes Draw look the sheet up by this reference and show the fight's
        /// winner instead of participant1.
        /// </summary>
        public CombatTableauControl(Phase phase, int? niveau, int position, string finale)
        {
            InitializeComponent();
            _phase = phase;
            _position = position;
            _finale = finale;
            _niveauDropPossible = niveau;
            _score = null;

            _score = new WrapPanel { Orientation = Orientation.Horizontal };
            
            // A null phase or any state other than 2 leaves the list box without drag-drop
            // handlers.
            if (phase != null && phase.etat == 2) {
                Combat.DragVisualProvider = new ScreenshotDragVisualProvider();
                Combat.DragDropBehavior = new ListBoxDragDropBehavior { AllowReorder = true };
                Combat.AllowDrop = true;
                // The final true registers the handler for already-handled events too, so it still
                // runs after the list box behavior has processed the drop.
                DragDropManager.AddDropHandler(Combat, OnDrop, true);
                DragDropManager.AddDragDropCompletedHandler(Combat, OnDragCompleted);

            }
       }
        

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args) {
            // Assumes the sender is a RadListBox whose ItemsSource is an ICollection; with 3 items
            // it turns LightPink, with 2 or fewer White.
            int nb = ((sender as Telerik.Windows.Controls.RadListBox).ItemsSource as ICollection).Count;
            if (nb > 2) {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush {Color = Colors.LightPink};
            } else {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }
        /// <summary>
        /// Applies the same colour rule once the drag finishes, so the list the item left is
        /// recoloured as well.
        /// </summary>
        public void OnDragCompleted(Object sender, DragDropCompletedEventArgs args) {
            int nb = ((sender as Telerik.Windows.Controls.RadListBox).ItemsSource as ICollection).Count;
            if (nb > 2) {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            } else {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }


        public void UpdateAffichageParticipants() {
            ObservableCollection<CombatParticipantStruct> itemsSource = Combat.ItemsSource as ObservableCollection<CombatParticipantStruct>;
            // Clearing first makes the list box rebuild its items, which reassigning the same
            // reference alone would not trigger.
            Combat.ItemsSource = null;
            Combat.ItemsSource = itemsSource;
        }

        public void Draw(Phase phase2, Combat combat, Feuille feuille, IList<Participant> participants) {
            ObservableCollection<CombatParticipantStruct> combatParticipants = new ObservableCollection<CombatParticipantStruct>();


            Width = largeur1;

            _phase = phase2;
            _feuille = feuille;
            _combat = combat;

            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // The sheet passed in is replaced by the phase's sheet with this reference; if
                // none exists, nothing is bound.
                if (_finale != null) {
                    _feuille = ctx.Feuille.FirstOrDefault(o => o.reference == _finale && o.phase == phase2.id);
                }
                if (_feuille != null) {

                    // Drops are allowed only before state 3 and only on the sheet whose level
                    // equals the constructor's niveau.
                    if (_phase.etat < 3) {
                        Combat.AllowDrop = (_feuille.niveau == _niveauDropPossible);
                    } else {
                        Combat.AllowDrop = false;
                    }

                    if (_combat == null) {
                        // Any exception from getCombat1 is swallowed; _combat then stays null and
                        // the return below keeps the previous ItemsSource unchanged.
                        try {
                            _combat = _feuille.getCombat1(ctx);
                        } catch {

                        }
                    }
                    if (_combat == null) {
                        return;
                    }
                    Participant participant = null;

                    // A position other than 1 or 2 adds nothing, so an empty collection is bound.
                    switch (_position) {
                        case 1:
                        if (_finale != null) {
                            // For a finale, whichever side equals vainqueur is shown; with no
                            // winner yet participant stays null. The struct's judoka is still
                            // participant1 even when participant2 won.
                            if ((_combat.vainqueur != null) && (_combat.participant1!=null) && (_combat.participant1 == _combat.vainqueur)) {
                                participant = participants.FirstOrDefault(o => o.judoka == _combat.participant1 && o.phase == _feuille.phase);
                            }else if ((_combat.vainqueur != null) && (_combat.participant2 != null) && (_combat.participant2 == _combat.vainqueur)) {
                                participant = participants.FirstOrDefault(o => o.judoka == _combat.participant2 && o.phase == _feuille.phase);
                            }
                        } else if (_combat.participant1!=null) {
                            participant = participants.FirstOrDefault(o => o.judoka == _combat.participant1 && o.phase == _feuille.phase);
                        }
                        // An entry is added whether or not a Participant was found, so position 1
                        // always binds exactly one item, possibly with a null participant.
                        if (participant != null) {
                                combatParticipants.Add(new CombatParticipantStruct{participant =  participant, combat = _combat, judoka = _combat.participant1, position = _position, phase = _phase});
                            }
                        else {
                                combatParticipants.Add(new CombatParticipantStruct { participant = null, combat = _combat, judoka = _combat.participant1, position = _position, phase = _phase });
                            }
                        break;

                        case 2:
                        // Position 2 also always adds one item; participant comes from the lookup,
                        // or is null when participant2 is null.
                        if (_combat.participant2!=null) {
                            participant = participants.FirstOrDefault(o => o.judoka == _combat.participant2 && o.phase == _feuille.phase);
                            combatParticipants.Add(new CombatParticipantStruct{participant =  participant, combat = _combat, judoka = _combat.participant2, position = _position, phase = _phase});
                        }else {
                            combatParticipants.Add(new CombatParticipantStruct{participant =  null, combat = _combat, judoka = _combat.participant2, position = _position, phase = _phase});
                        }
                        break;
                    }
                    // Each Draw binds a new collection, so UpdateAffichageParticipants works on
                    // the latest one.
                    Combat.ItemsSource = combatParticipants;
                }
            }
        }
    }
}
