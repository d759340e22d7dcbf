/*
 * Draws one cell of a pool result grid for a pair of participants and the combat between them. The
 * constructor stores the combat, phase and pair, then calls UpdateCombat, which can be called
 * again with a newer combat. Each call first hides the strike lines and scores, chooses which
 * border sides to draw from the two positions, and grays the cell for a bye, where the same judoka
 * appears twice. Otherwise it shows strike lines when the row participant lost. It shows colored
 * scores when that participant won or when the winner is neither combatant. For an ordinary win it
 * queries the database for a decisive meeting to add a marker.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.noyau;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Interaction logic for ResultatPouleControl.xaml
    /// </summary>
    public partial class ResultatPouleControl : UserControl
    {
        /// <summary>
        /// Replaced by each UpdateCombat call and exposed read-only through Combat.
        /// </summary>
        AppGestion.noyau.model.Combat _combat = null;
        public AppGestion.noyau.model.Combat Combat
        {
            get { return _combat; }
        }
        AppGestion.noyau.model.Phase _phase = null;
        AppGestion.noyau.model.Participant _participant1 = null;
        AppGestion.noyau.model.Participant _participant2 = null;
        public CombatLabel combat { get; set; }
        public ResultatPouleControl(AppGestion.noyau.model.Combat combat, AppGestion.noyau.model.Phase phase, AppGestion.noyau.model.Participant participant1, AppGestion.noyau.model.Participant participant2)
        {
            InitializeComponent();
            _combat = combat;
            _phase = phase;
            _participant1 = participant1;
            _participant2 = participant2;
            UpdateCombat(_combat);
        }

        public void UpdateCombat(AppGestion.noyau.model.Combat combat)
        {
            _combat = combat;
            // Everything is hidden first so a result from an earlier call does not stay on screen.
            Line1.Visibility = Visibility.Hidden;
            Line2.Visibility = Visibility.Hidden;
            Line3.Visibility = Visibility.Hidden;

            Score1.Visibility = Visibility.Hidden;
            Score2.Visibility = Visibility.Hidden;

            // The drawn sides depend on which participant comes first. Positions 2 and 5 give top
            // and right; 5 and 2 give left and bottom.
            if (_participant1.position < _participant2.position)
            {
                BorderScore.BorderThickness = new Thickness { Left = 0, Top = 2, Right = 2, Bottom = 0 };
            }
            else
            {
                BorderScore.BorderThickness = new Thickness { Left = 2, Top = 0, Right = 0, Bottom = 2 };
            }

            ScoreGrid.Background = Brushes.Transparent;

            //Le cas où il y a un REPOS
            if (this._participant1.judoka == this._participant2.judoka)
            {
                // A bye gets a full gray border and skips all score logic.
                BorderScore.BorderThickness = new Thickness { Left = 2, Bottom = 2, Right = 2, Top = 2 };
                ScoreGrid.Background = Brushes.Gray;
                return;
            }

            // Fill for the winning cell, built from three hex byte components.
            byte R = System.Convert.ToByte("33", 16);
            byte G = System.Convert.ToByte("FE", 16);
            byte B = System.Convert.ToByte("98", 16);

            SolidColorBrush fond1 = new SolidColorBrush { Color = Color.FromRgb(R, G, B) };
            SolidColorBrush fond2 = Brushes.White;

            // Set when scores must be shown and the cell filled.
            bool couleur = false;
            // Finds which side of the combat the row participant is on. Anything other than
            // participant1 is treated as participant2.
            if (_participant1.judoka == _combat.participant1)
            {
                ScoreGrid.Background = Brushes.Transparent;

                if (_combat.vainqueur == _combat.participant1)
                {
                    fond2 = fond1;
                    couleur = true;
                }
                else if (_combat.vainqueur != null)
                {
                    Line1.Visibility = Visibility.Visible;
                    Line2.Visibility = Visibility.Visible;
                }
            }
            else
            {
                ScoreGrid.Background = Brushes.Transparent;

                if (_combat.vainqueur == _combat.participant2)
                {
                    fond2 = fond1;
                    couleur = true;
                }
                else if (_combat.vainqueur != null)
                {
                    Line1.Visibility = Visibility.Visible;
                    Line2.Visibility = Visibility.Visible;
                }
            }

            // A winner matching neither combatant also shows scores, but fond2 stays white because
            // only a win by the row participant changes it.
            if (!((_combat.vainqueur == _combat.participant1) || (_combat.vainqueur == _combat.participant2)) && _combat.vainqueur != null)
            {
                couleur = true;
            }

            if (couleur)
            {
                Line3.Visibility = Visibility.Visible;
                Score1.Visibility = Visibility.Visible;
                Score2.Visibility = Visibility.Visible;
                // Team scores go with that outside winner; otherwise the winner's score goes first
                // and the loser's second.
                if (!((_combat.vainqueur == _combat.participant1) || (_combat.vainqueur == _combat.participant2)))
                {
                    Score1.Text = _combat.GetScoreEquipe(1);
                    Score2.Text = _combat.GetScoreEquipe(2);
                }
                else
                {
                    Score1.Text = _combat.GetScoreVainqueur();
                    Score2.Text = _combat.GetScorePerdant();
                }

                if (!((_combat.vainqueur == _combat.participant1) || (_combat.vainqueur == _combat.participant2)) && _combat.vainqueur != null)
                {
                    Score1.Text += " (E)";
                    Score2.Text += " (E)";                   
                }
                else
                {
                    // The "(V)" lookup runs only when the phase's event appears in the team event
                    // view.
                    vue_epreuve_equipe epreuveEquipe = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);
                    if (epreuveEquipe != null)
                    {
                        bool libre = false;
                        // A short-lived context from the shared connection string, disposed once
                        // the decisive meeting has been looked up.
                        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            Rencontre rencontreDecisif = DC.Rencontre.FirstOrDefault(o => o.combat == _combat.id && o.estDecisif == true);
                            if (rencontreDecisif != null)
                                libre = true;

                        }

                        // The marker is added to the first score only.
                        if (libre)
                            Score1.Text += " (V)";
                    }
                }
                ScoreGrid.Background = fond2;
                Score1.Foreground = Brushes.White;
                Score2.Foreground = Brushes.White;
            }
        }

    }
}
