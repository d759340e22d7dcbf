/*
 * Draws one cell of a pool result grid: the outcome of one combat as seen from _participant1
 * against _participant2. UpdateCombat hides every mark first and then picks the look. The cell is
 * grey when both sides are the same judoka and orange-red when the winner is 0. It shows two lines
 * when someone else won, and a green background with winner and loser scores and penalties when
 * this participant won. With a null winner the cell stays blank.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage.Poule
{
    public partial class ResultatPouleControl : UserControl
    {

        /// <summary>
        /// Combat currently shown; each UpdateCombat call replaces it.
        /// </summary>
        public Combat Combat { get { return _combat; } }

        public CombatLabel combat {get;set;}

        private Combat _combat = null;
        private Phase _phase = null;
        private Participant _participant1 = null;
        private Participant _participant2 = null;

        /// <summary>
        /// participant1 is the side whose result the cell shows and participant2 is the opponent;
        /// the first display is drawn here.
        /// </summary>
        public ResultatPouleControl(Combat combat,Phase phase, Participant participant1,Participant participant2)
        {
            InitializeComponent();
            _combat = combat;
            _phase = phase;
            _participant1 = participant1;
            _participant2 = participant2;
            UpdateCombat(_combat);
        }

        public void UpdateCombat(Combat combat)
        {
            _combat = combat;
            // Every mark is hidden first, so a cell that is updated again keeps nothing from its
            // previous state.
            Line1.Visibility = System.Windows.Visibility.Hidden;
            Line2.Visibility = System.Windows.Visibility.Hidden;
            Line3.Visibility = System.Windows.Visibility.Hidden;
            Score1.Visibility = System.Windows.Visibility.Hidden;
            Penalite1.Visibility = System.Windows.Visibility.Hidden;
            Score2.Visibility = System.Windows.Visibility.Hidden;
            Penalite2.Visibility = System.Windows.Visibility.Hidden;

            ScoreGrid.Background = Brushes.Transparent;

            //Handicap on les fait travailler en individuel
            if (_participant1.judoka == _participant2.judoka)
            {
                BorderScore.BorderThickness = new Thickness(2, 2, 2, 2);
                ScoreGrid.Background = Brushes.Gray;
            }
            else
            {
                BorderScore.BorderThickness = new Thickness(2, 2, 2, 2);
                // Builds the winner background brush from three hexadecimal colour components.
                byte rouge = byte.Parse("33", System.Globalization.NumberStyles.HexNumber);
                byte vert = byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
                byte bleu = byte.Parse("98", System.Globalization.NumberStyles.HexNumber);
                SolidColorBrush colorGreen = new SolidColorBrush() { Color = System.Windows.Media.Color.FromRgb(rouge, vert, bleu) };
                SolidColorBrush colorUGreen = Brushes.White;
                bool gagnantFind = false;

                // Finds which side of the combat this cell's participant is on; when it is not the
                // combat's participant1, it is taken to be participant2.
                if (_participant1.judoka == _combat.participant1)
                {
                    ScoreGrid.Background = Brushes.Transparent;
                    if (_combat.vainqueur == _combat.participant1)
                    {
                        colorUGreen = colorGreen;
                        gagnantFind = true;
                    }
                    else
                    {
                        if (_combat.vainqueur == 0)
                        {
                            ScoreGrid.Background = Brushes.OrangeRed;
                        }
                        else
                        {
                            // A null winner leaves the cell without lines or colour.
                            if (_combat.vainqueur != null)
                            {
                                Line1.Visibility = System.Windows.Visibility.Visible;
                                Line2.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {
                    ScoreGrid.Background = Brushes.Transparent;
                    if (_combat.vainqueur == _combat.participant2)
                    {
                        colorUGreen = colorGreen;
                        gagnantFind = true;
                    }
                    else
                    {
                        if (_combat.vainqueur == 0)
                        {
                            ScoreGrid.Background = Brushes.OrangeRed;
                        }
                        else
                        {
                            if (_combat.vainqueur != null)
                            {
                                Line1.Visibility = System.Windows.Visibility.Visible;
                                Line2.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                // Scores and penalties show only for a win by this participant: Score1 and
                // Penalite1 hold the winner's, Score2 and Penalite2 the loser's.
                if (gagnantFind)
                {
                    Line3.Visibility = System.Windows.Visibility.Visible;
                    Score1.Visibility = System.Windows.Visibility.Visible;
                    Penalite1.Visibility = System.Windows.Visibility.Visible;
                    Score2.Visibility = System.Windows.Visibility.Visible;
                    Penalite2.Visibility = System.Windows.Visibility.Visible;
                    Score1.Text = _combat.GetScoreVainqueur();
                    Score2.Text = _combat.GetScorePerdant();
                    Penalite1.Text = _combat.GetPenaliteVainqueur();
                    Penalite2.Text = _combat.GetPenalitePerdant();
                    // colorUGreen is the green brush here, since gagnantFind is only ever set
                    // together with it.
                    ScoreGrid.Background = colorUGreen;
                    Score1.Foreground = Brushes.White;
                    Score2.Foreground = Brushes.White;
                }
            }
        }
    }
}
