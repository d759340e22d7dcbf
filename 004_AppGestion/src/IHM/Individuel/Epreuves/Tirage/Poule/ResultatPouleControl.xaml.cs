/*
 * Draws one cell of a pool result table for the fight between two participants. UpdateCombat
 * resets every mark and then picks the look of the cell. When both participants are the same
 * judoka, the cell is grey and fully bordered; otherwise two of its sides are bordered, chosen by
 * the participants' position order. If participant1 won, the cell is filled with a custom brush
 * and shows the winner's and loser's scores and penalties. If the other fighter won, two lines are
 * shown instead, and with no winner nothing is marked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using AppGestion.noyau.model;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour ResultatPouleControl.xaml
    /// </summary>
    public partial class ResultatPouleControl : UserControl
    {
        public Combat Combat
        {
            get
            {
                return _combat;
            }
            
        }
        public CombatLabel combat { get; set; }

        private Combat _combat = null; 
        private Phase _phase = null;
        private Participant _participant1 = null;
        private Participant _participant2 = null;
        private Competition _competition = null;


        public ResultatPouleControl(Combat combat, Phase phase, Participant participant1, Participant participant2, Competition competition)
        {
            InitializeComponent();

            _combat = combat;
            _phase = phase;
            _participant1 = participant1;
            _participant2 = participant2;
            _competition = competition;
            // Called here so the cell shows the fight's state as soon as it is built; later calls
            // pass in an updated fight.
            UpdateCombat(_combat);


        }

        public void UpdateCombat(Combat combat)
        {
            _combat = combat;

            // Every mark is hidden first, so a refresh on a changed fight does not keep lines or
            // scores from an earlier state visible.
            Line1.Visibility = System.Windows.Visibility.Collapsed;
            Line2.Visibility = System.Windows.Visibility.Collapsed;
            Line3.Visibility = System.Windows.Visibility.Collapsed;
            Score1.Visibility = System.Windows.Visibility.Collapsed;
            Penalite1.Visibility = System.Windows.Visibility.Collapsed;
            Kinza1.Visibility = System.Windows.Visibility.Collapsed;
            Kinza2.Visibility = System.Windows.Visibility.Collapsed;
            Score2.Visibility = System.Windows.Visibility.Collapsed;
            Penalite2.Visibility = System.Windows.Visibility.Collapsed;

            // Thickness runs left, top, right, bottom: when participant1 comes before
            // participant2, the top and right edges are drawn; otherwise the left and bottom edges
            // are, including when either participant is null.
            if (_participant1 != null && _participant2 != null && _participant1.position < _participant2.position)
            {
                BorderScore.BorderThickness = new Thickness(0, 2, 2, 0);
            }
            else
            {
                BorderScore.BorderThickness = new Thickness(2, 0, 0, 2);
            }

            ScoreGrid.Background = System.Windows.Media.Brushes.Transparent;

            // A cell pairing a judoka with himself has no fight: it gets a full border and a grey
            // background, and the fight is not read.
            if (_participant1 != null & _participant2 != null && _participant1.judoka == _participant2.judoka)
            {
                BorderScore.BorderThickness = new Thickness(2, 2, 2, 2);
                ScoreGrid.Background = System.Windows.Media.Brushes.Gray;
            }
            else
            {



                byte colorR = byte.Parse("33", System.Globalization.NumberStyles.HexNumber);
                byte colorG = byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
                byte colorB = byte.Parse("98", System.Globalization.NumberStyles.HexNumber);

                SolidColorBrush perso = new SolidColorBrush() { Color = System.Windows.Media.Color.
                FromRgb(colorR, colorG, colorB) };
                SolidColorBrush selectedBrush = System.Windows.Media.Brushes.White;
                Boolean setBorder = false;

                // Finds which side of the fight participant1 is on; every other case, including a
                // null participant1, is handled as the fight's second participant.
                if (_participant1 != null && _participant1.judoka == _combat.participant1)
                {
                    ScoreGrid.Background = System.Windows.Media.Brushes.Transparent;
                    if (_combat.vainqueur == _combat.participant1)
                    {
                        selectedBrush = perso;
                        setBorder = true;
                    }
                    else if (_combat.vainqueur != null)
                    {
                        // Participant1 lost a decided fight, so only the two lines are shown and
                        // the scores stay hidden.
                        Line1.Visibility = System.Windows.Visibility.Visible;
                        Line2.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    ScoreGrid.Background = System.Windows.Media.Brushes.Transparent;
                    if (_combat.vainqueur == _combat.participant2)
                    {
                        selectedBrush = perso;
                        setBorder = true;
                    }
                    else if (_combat.vainqueur != null)
                    {
                        Line1.Visibility = System.Windows.Visibility.Visible;
                        Line2.Visibility = System.Windows.Visibility.Visible;
                    }
                }


                // setBorder is true only when participant1's side is the recorded winner; a fight
                // with no winner leaves the background transparent and shows no marks.
                if (setBorder)
                {
                    Line3.Visibility = System.Windows.Visibility.Visible;
                    Score1.Visibility = System.Windows.Visibility.Visible;
                    Penalite1.Visibility = System.Windows.Visibility.Visible;
                    Score2.Visibility = System.Windows.Visibility.Visible;
                    Penalite2.Visibility = System.Windows.Visibility.Visible;

                    Score1.Text = _combat.GetScoreVainqueur();
                    Score2.Text = _combat.GetScorePerdant();
                    // Kinza1 and Kinza2 get their text but stay in the collapsed state set above.
                    Kinza1.Text = _combat.GetKinzaVainqueur();
                    Kinza2.Text = _combat.GetKinzaPerdant();
                    Penalite1.Text = _combat.GetPenaliteVainqueur();
                    Penalite2.Text = _combat.GetPenalitePerdant();

                    ScoreGrid.Background = selectedBrush;
                    Score1.Foreground = System.Windows.Media.Brushes.White;
                    Score2.Foreground = System.Windows.Media.Brushes.White;
                }




            }

        }

    }
}
