/*
 * Shows one slot of a bracket bout as a one-item Telerik list box named Combat. Draw resolves the
 * sheet, the bout and the participant for slot 1 or 2 and binds them. DrawScore then fills the
 * public _score panel with the result of the earlier bout that fed this slot. Draw must run before
 * DrawScore, because only Draw sets _feuille and _combat, and DrawScore returns early while
 * _feuille is null. When the phase is in state 2 at construction, the list box accepts drag and
 * drop and turns light pink once it holds more than two items.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.DragDrop.Behaviors;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Tableau
{
    /// <summary>
    /// Interaction logic for CombatTableauControl.xaml
    /// </summary>
    public partial class CombatTableauControl : UserControl, IAffichageCombatControl
    {
        Phase _phase = null;
        Feuille _feuille = null;
        Combat _combat = null;
        /// <summary>
        /// Slot within the bout: 1 reads participant1, or the winner in a final, and 2 reads
        /// participant2. Any other value leaves the bound list empty.
        /// </summary>
        int _position = 0;
        /// <summary>
        /// Reference of a sheet. When set, Draw replaces the given sheet with the sheet of this
        /// reference in the phase, and slot 1 shows the winner of its bout.
        /// </summary>
        string _finale = null;
        public static int hauteur = 50;
        /// <summary>
        /// Shared by every instance; Draw sets each control's Width to it.
        /// </summary>
        public static int largeur1 = 200;
        /// <summary>
        /// Sheet level on which drops are allowed; Draw compares it with the sheet's niveau.
        /// </summary>
        int? _niveauDropPossible = null;

        /// <summary>
        /// Created in the constructor and filled by DrawScore; this class never adds it to its own
        /// visual tree.
        /// </summary>
        public WrapPanel _score = null;


        public CombatTableauControl(Phase phase, int? niveau, int position, string finale)
        {
            InitializeComponent();
            _phase = phase;
            _position = position;
            _finale = finale;
            _niveauDropPossible = niveau;

            _score = null;
            _score = new WrapPanel();
            _score.Orientation = Orientation.Horizontal;
            // Drag and drop is wired only when the phase is in state 2. Draw later narrows
            // AllowDrop by state and level, but the handlers stay attached.
            if (phase != null && phase.etat == 2)
            {
                Combat.DragVisualProvider = new ScreenshotDragVisualProvider();
                Combat.DragDropBehavior = new ListBoxDragDropBehavior { AllowReorder = true };
                Combat.AllowDrop = true;
                // The true argument makes OnDrop run even for drops already marked handled, such
                // as those handled by the list box behavior.
                Telerik.Windows.DragDrop.DragDropManager.AddDropHandler(Combat, OnDrop, true);
                Telerik.Windows.DragDrop.DragDropManager.AddDragDropCompletedHandler(Combat, OnDragCompleted);
            }
        }

        public void UpdateAffichageParticipants()
        {
            // Detaching and reattaching the same collection makes the list rebuild its items. The
            // cast throws if ItemsSource holds another collection type.
            var source = (ObservableCollection<CombatParticipantStruct>)Combat.ItemsSource;
            Combat.ItemsSource = null;
            Combat.ItemsSource = source;
        }

        private void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs args)
        {
            // Recolours after each drop. With more than two items the list turns light pink, e.g.
            // three items after a third judoka is dropped onto a two-item list. With two or fewer
            // it turns white.
            int count = ((IList)(sender as Telerik.Windows.Controls.RadListBox).ItemsSource).Count;
            if (count > 2)
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
            else
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }

        /// <summary>
        /// Applies the same colouring as OnDrop when a drag completes, so the list is also
        /// recoloured after an item is dragged away from it.
        /// </summary>
        public void OnDragCompleted(object sender, Telerik.Windows.DragDrop.DragDropCompletedEventArgs args)
        {
            int count = ((IList)(sender as Telerik.Windows.Controls.RadListBox).ItemsSource).Count;
            if (count > 2)
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.LightPink };
            }
            else
            {
                (sender as Telerik.Windows.Controls.RadListBox).Background = new SolidColorBrush { Color = Colors.White };
            }
        }

        /// <summary>
        /// Binds a one-item collection describing this control's slot. phase2, combat and feuille
        /// replace the stored values, and participants is searched for the entry whose judoka and
        /// phase match.
        /// </summary>
        public void Draw(Phase phase2, Combat combat, Feuille feuille, IList<Participant> participants)
        {
            ObservableCollection<CombatParticipantStruct> liste = new ObservableCollection<CombatParticipantStruct>();
            this.Width = CombatTableauControl.largeur1;

            _phase = phase2;
            _feuille = feuille;
            _combat = combat;

            // The context is disposed at the end of this block, so the sheet lookup and getCombat1
            // must happen inside it.
            using (var theDB = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_finale != null)
                {
                    // In a final the passed sheet is replaced. If no sheet has that reference in
                    // phase2, _feuille becomes null and nothing is bound.
                    _feuille = theDB.Feuille.FirstOrDefault(o => o.reference == _finale && o.phase == phase2.id);
                }
                if (_feuille != null)
                {
                    // Drops are allowed only before state 3 and only on the level given at
                    // construction. For example, with niveau 2, a sheet at level 3 refuses drops.
                    if (_phase.etat < 3)
                    {
                        Combat.AllowDrop = _feuille.niveau == _niveauDropPossible ? true : false;
                    }
                    else
                    {
                        Combat.AllowDrop = false;
                    }

                    if (_combat == null)
                    {
                        _combat = _feuille.getCombat1(theDB);
                    }

                    // With no bout the method returns before setting ItemsSource, so the previous
                    // binding stays.
                    if (_combat == null)
                    {
                        return;
                    }

                    Participant theParticipant = null;
                    switch (_position)
                    {
                        case 1:
                            // In a final, slot 1 looks up the winner's participant record. With no
                            // winner yet, theParticipant stays null, though judoka is still
                            // participant1.
                            if (_finale != null)
                            {
                                if (_combat.vainqueur != null && _combat.participant1 == _combat.vainqueur)
                                {
                                    theParticipant = participants.FirstOrDefault(governing => governing.judoka == _combat.participant1 && governing.phase == _feuille.phase);
                                }
                                else if (_combat.vainqueur != null && _combat.participant2 == _combat.vainqueur)
                                {
                                    theParticipant = participants.FirstOrDefault(governing => governing.judoka == _combat.participant2 && governing.phase == _feuille.phase);
                                }
                            }
                            else
                            {
                                if (_combat != null && _combat.participant1 != null)
                                {
                                    theParticipant = participants.FirstOrDefault(governing => governing.judoka == _combat.participant1 && governing.phase == _feuille.phase);
                                }
                            }

                            // An entry is added even without a matching participant, so slot 1
                            // still shows one item carrying the bout and the judoka.
                            if (theParticipant != null)
                            {
                                liste.Add(new CombatParticipantStruct { participant = theParticipant,
                                    combat = _combat,
                                    judoka =  _combat.participant1,
                                    position = _position,
                                    phase = _phase});
                            }
                            else
                            {
                                liste.Add(new CombatParticipantStruct { participant = null,
                                    combat = _combat,
                                    judoka = _combat.participant1,
                                    position = _position,
                                    phase = _phase});
                            }

                            break;
                        case 2:
                            if (_combat.participant2 != null)
                            {
                                theParticipant = participants.FirstOrDefault(governing => governing.judoka == _combat.participant2 && governing.phase == _feuille.phase);
                                liste.Add(new CombatParticipantStruct {participant = theParticipant,
                                    combat = _combat,
                                    judoka = _combat.participant2,
                                    position = _position,
                                    phase = _phase});
                            }
                            else
                            {
                                liste.Add(new CombatParticipantStruct { participant = null,
                                    combat = _combat,
                                    judoka = _combat.participant2,
                                    position = _position,
                                    phase = _phase});
                            }

                            break;
                    }
                    // For a position other than 1 or 2 this binds an empty list.
                    this.Combat.ItemsSource = liste;
                }
            }
        }

        /// <summary>
        /// Fills _score with the result of the earlier bout that feeds this slot. That bout is
        /// found through ref1 for slot 1 and through ref2 otherwise.
        /// </summary>
        public void DrawScore(IList<Feuille> feuilles, IList<Combat> combats)
        {
            if (_score == null || _feuille == null)
            {
                return;
            }
            var theRef = _feuille != null ? (_position == 1 ? _feuille.ref1 : _feuille.ref2) : _feuille.reference;
            // The earlier sheet must be in the same phase. Lookups use the passed lists, not the
            // database.
            var theFeuillePrecedente = feuilles.FirstOrDefault(o => o.reference == theRef && o.phase == _feuille.phase);
            if (theFeuillePrecedente == null)
                return;
            Combat theCombat = combats.FirstOrDefault(o => o.id == theFeuillePrecedente.combat);
            // No score is drawn until the earlier bout has a winner, or when its repechage value
            // differs from this sheet's. In those cases the panel keeps its previous children.
            if (theCombat == null || theCombat.vainqueur == null || theFeuillePrecedente.repechage != _feuille.repechage)
                return;

            // A virtual bout still gets its score text, but the panel is hidden.
            if (theCombat.virtuel)
            {
                _score.Visibility = Visibility.Collapsed;
            }
            else
            {
                _score.Visibility = Visibility.Visible;
            }
            // Clearing first keeps repeated calls from stacking scores. The panel then reads
            // winner score, slash, loser score from t1, t2 and t3.
            _score.Children.Clear();
            
            var t1 = new TextBlock();
            t1.Style = this.Resources["ScoreTextStyle"] as System.Windows.Style;
            _score.Children.Add(t1);

            var t2 = new TextBlock();
            t2.Text = "/";
            t2.Style = this.Resources["ScoreTextStyle"] as System.Windows.Style;
            _score.Children.Add(t2);

            var t3 = new TextBlock();
            t3.Style = this.Resources["ScoreTextStyle"] as System.Windows.Style;
            _score.Children.Add(t3);

            // Outside a final, the score comes from the earlier bout. In a final it comes from
            // this control's own bout, while the earlier bout still drives the winner and
            // visibility checks above.
            if (_finale == null && theCombat.vainqueur != null)
            {
                t1.Text = theCombat.GetScoreVainqueur();
                t3.Text = theCombat.GetScorePerdant();
            }
            else
            {
                t1.Text = _combat.GetScoreVainqueur();
                t3.Text = _combat.GetScorePerdant();
            }
        }
    }
}
