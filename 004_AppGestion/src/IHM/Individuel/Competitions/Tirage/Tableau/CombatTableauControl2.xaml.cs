/*
 * Shows one participant slot of a bracket cell and the score of the bout that led into it. The
 * constructor fixes the slot position and an optional final-sheet reference. Draw resolves the
 * sheet and bout from the database, picks the judoka for the slot and binds a
 * CombatParticipantStruct to the border and text blocks. DrawScore then fills the public _score
 * panel from the given sheets and bouts, so it needs _feuille and, for final cells, _combat from
 * an earlier Draw. A double-click opens the score entry dialog and pushes changed bouts back
 * through DialogControleur.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Epreuves.Tirage;
using AppGestion.IHM.Individuel.Epreuves.Tirage.Tableau;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Individuel.Competitions.Tirage.Tableau
{
    public partial class CombatTableauControl2 : UserControl, IAffichageCombatControl
    {
        public static int hauteur = 37;
        public static int largeur1 = 200;
        /// <summary>
        /// Last struct bound by SetDataContext; stays null until InitControl runs.
        /// </summary>
        private CombatParticipantStruct? _dataSource;

        public CombatParticipantStruct? DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }


        private Phase _phase = null;
        private int _position = 0;
        private Feuille _feuille = null;
        private Combat _combat = null;
        /// <summary>
        /// Reference of a sheet; when set, Draw looks that sheet up and slot 1 shows its winner
        /// instead of its first participant.
        /// </summary>
        private string _finale = null;
        /// <summary>
        /// Created empty by the constructor and refilled by each DrawScore call.
        /// </summary>
        public WrapPanel _score = null;
        /// <summary>
        /// Judoka id chosen by Draw from the bout, used to find the matching Participant by its
        /// judoka field.
        /// </summary>
        private int? _judoka = null;
        private Participant _participant = null;

        public CombatTableauControl2(Phase phase, int? niveau, int position, string finale)
        {
            InitializeComponent();
            _phase = phase;
            _position = position;
            _finale = finale;
            _score = null;
            _score = new WrapPanel { Orientation = Orientation.Horizontal };
        }

        /// <summary>
        /// Copies the current fields into a new struct and binds it, so it only reflects what the
        /// last Draw stored.
        /// </summary>
        public void InitControl()
        {
            CombatParticipantStruct ps = new CombatParticipantStruct
            {
                participant = _participant,
                combat = _combat,
                phase = _phase,
                position = _position,
                judoka = _judoka
            };
            SetDataContext(ps);
        }

        /// <summary>
        /// The border and both text blocks get the same struct, so their bindings all resolve
        /// against one value.
        /// </summary>
        private void SetDataContext(CombatParticipantStruct ps)
        {
            DataSource = ps;
            BorderMain.DataContext = ps;
            TextBlockNom.DataContext = ps;
            TextBlockClub.DataContext = ps;
        }

        private void ResetDataContext()
        {
            DataSource = null;
            BorderMain.DataContext = null;
            TextBlockNom.DataContext = null;
            TextBlockClub.DataContext = null;
        }
        /// <summary>
        /// Clearing and then restoring DataContext makes the bindings read the struct again even
        /// though it is unchanged; DataSource.Value throws InvalidOperationException if InitControl
        /// has never run.
        /// </summary>
        public void UpdateAffichageParticipants()
        {
            CombatParticipantStruct ps = DataSource.Value;
            ResetDataContext();
            SetDataContext(ps);
        }

        public void Draw(Phase phase2, Combat combat, Feuille feuille, IList<Participant> participants)
        {
            Width = CombatTableauControl.largeur1;
            _phase = phase2;
            _feuille = feuille;
            _combat = combat;
            // Uses the judoka from a previous Draw; it is replaced below once the bout gives the
            // slot's judoka.
            _participant = participants.FirstOrDefault(o => o.judoka == _judoka);

            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_finale != null)
                {
                    // For final cells the sheet passed in is replaced by the one in this phase
                    // whose reference equals _finale.
                    _feuille = ctx.Feuille.FirstOrDefault(o => o.reference == _finale && o.phase == phase2.id);
                }

                if (_feuille != null)
                {
                    if (_combat == null)
                    {
                        // Without a bout from the caller, the sheet's own bout is read with the
                        // same context.
                        _combat = _feuille.getCombat1(ctx);
                    }

                    if (_combat == null)
                    {
                        // Without a bout the method returns before InitControl, so the previous
                        // binding stays on screen.
                        return;
                    }

                    switch (_position)
                    {
                        // Slot 1 shows the winner on a final cell and participant1 elsewhere; slot
                        // 2 shows participant2. If the chosen field is null, _judoka and
                        // _participant keep their earlier values.
                        case 1:
                            if (_finale != null)
                            {
                                _judoka = _combat.vainqueur;
                                _participant = participants.FirstOrDefault(o => o.judoka == _judoka);
                            }
                            else if (_combat.participant1 != null)
                            {
                                _judoka = _combat.participant1;
                                _participant = participants.FirstOrDefault(o => o.judoka == _judoka);
                            }
                            break;

                        case 2:
                            if (_combat.participant2 != null)
                            {
                                _judoka = _combat.participant2;
                                _participant = participants.FirstOrDefault(o => o.judoka == _judoka);
                            }
                            break;
                    }

                    // Binding happens only when a sheet was found; with no sheet nothing is
                    // rebound.
                    InitControl();
                }
            }
        }
        /// <summary>
        /// Shows the result of the bout that fed this slot: for a final cell the sheet's own bout,
        /// otherwise the bout of the sheet named by ref1 or ref2.
        /// </summary>
        public void DrawScore(IList<Feuille> feuilles, IList<Combat> combats)
        {

            if (_score == null) return;

            Feuille feuille_Prec = null;

            if (_finale != null)
            {
                feuille_Prec = _feuille;
            }
            else
            {
                // A cell without a sheet has no feeding bout to show.
                if (_feuille == null) return;
                // Slot 1 follows ref1 and any other slot follows ref2, e.g. slot 2 looks for the
                // sheet in the same phase whose reference equals ref2.
                string reference = _feuille != null?_position == 1? _feuille.ref1: _feuille.ref2:_feuille.reference;
                feuille_Prec = feuilles.FirstOrDefault(o => o.reference == reference && o.phase == _feuille.phase);
            }

            if (feuille_Prec == null) return;

            Combat comb_prec = combats.FirstOrDefault(
                        o => o.id == feuille_Prec.combat);

            // Stops, leaving the panel as it was, when the bout is unknown, has no winner yet or
            // lies in the other bracket (repechage flags differ).
            if (comb_prec == null || comb_prec.vainqueur == null || feuille_Prec.repechage != _feuille.repechage)
            {
                return;
            }

            if (comb_prec.virtuel)
            {
                // A virtual bout hides the panel, though its text blocks are still rebuilt below.
                _score.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                _score.Visibility = System.Windows.Visibility.Visible;

            }

            // Rebuilt from scratch each call so repeated calls do not stack children.
            _score.Children.Clear();

            TextBlock score1t = new TextBlock
            {
                Style = this.Resources["ScoreTextStyle"] as Style
            };
            // Children are appended in display order: winner score, winner penalties, slash, loser
            // score, loser penalties.
            _score.Children.Add(score1t);

            TextBlock pen1 = new TextBlock
            {
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 94, 94)),
                Style = this.Resources["ScoreTextStyle"] as Style
            };
            _score.Children.Add(pen1);

            TextBlock kin1 = new TextBlock
            {
                Style = this.Resources["KinzaTextStyle"] as Style
            };

            TextBlock sep = new TextBlock
            {
                Text = "/",
                Style = this.Resources["ScoreTextStyle"] as Style
            };
            _score.Children.Add(sep);

            TextBlock score2t = new TextBlock
            {
                Style = this.Resources["ScoreTextStyle"] as Style
            };
            _score.Children.Add(score2t);

            TextBlock pen2 = new TextBlock
            {
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 220, 94, 94)),
                Style = this.Resources["ScoreTextStyle"] as Style
            };
            _score.Children.Add(pen2);

            TextBlock kin2 = new TextBlock
            {
                Style = this.Resources["KinzaTextStyle"] as Style
            };

            // Texts are set after the blocks are added; the panel holds the same objects, so the
            // values show. Winner values always come first, whichever slot this is.
            if (_finale == null)
            {
                if (comb_prec.vainqueur != null)
                {
                    score1t.Text = comb_prec.GetScoreVainqueur();
                    score2t.Text = comb_prec.GetScorePerdant();
                    pen1.Text = comb_prec.GetPenaliteVainqueur();
                    pen2.Text = comb_prec.GetPenalitePerdant();
                    kin1.Text = comb_prec.GetKinzaVainqueur();
                    kin2.Text = comb_prec.GetKinzaPerdant();
                }
            }
            else
            {
                    // Final cells read the bout stored by Draw, not comb_prec.
                    score1t.Text = _combat.GetScoreVainqueur();
                    score2t.Text = _combat.GetScorePerdant();
                    pen1.Text = _combat.GetPenaliteVainqueur();
                    pen2.Text = _combat.GetPenalitePerdant();
                    kin1.Text = _combat.GetKinzaVainqueur();
                    kin2.Text = _combat.GetKinzaPerdant();
            }

        }

        /// <summary>
        /// Opens the score entry dialog for this cell's sheet and, when bouts changed, saves and
        /// refreshes the phase, event and running order.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_feuille == null) return;
                Phase phase = ctx.Phase.FirstOrDefault(o => o.id == _feuille.phase);
                Combat combat = _feuille.getCombat1(ctx);
                // Entry is allowed only from phase state 3 upward and when the bout has at least
                // one participant.
                if (combat == null || phase.etat < 3 || (combat.participant1 == null && combat.participant2 == null))
                {
                    return;
                }

                SaisieScoreControl window = new SaisieScoreControl(ctx);
                window.InitWindow(_feuille.getCombat1(ctx));
                window.Header = "Saisie du score : " + _feuille.getCombat1(ctx).details;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Owner = DialogControleur.windows_individuel;
                window.ResizeMode = ResizeMode.CanMinimize;
                // The main window plays a hide storyboard while the modal dialog is open and a
                // show storyboard once ShowDialog returns.
                DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
                window.ShowDialog();
                DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
                // Only a non-null list of changed bouts from the dialog triggers the updates
                // below.
                if (window.updated_combats != null)
                {
                    if (phase.etat == 5)
                    {
                        // A phase at state 5 is set back to 3 and saved before the event view is
                        // refreshed.
                        phase.etat = 3;
                        ctx.SaveChanges();
                        var vue_epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);
                        DialogControleur.DC.Update_Epreuve(vue_epreuve, phase);
                    }

                    IList<Combat> list_combats = window.updated_combats;
                    DialogControleur.DC.Update_Combat(list_combats, ctx, true);
                    DialogControleur.DC.UpdatePhase(phase, ctx);
                    foreach (Combat comb in list_combats)
                    {
                        // Each changed bout also updates the running order, using the same
                        // context.
                        DialogControleur.DC.Update_Deroulement(comb, ctx);
                    }
                }
            }
        }
    }
}
