/*
 * Shows the summary of one bracket phase. From the entrant count given at construction,
 * RemplirBilan computes the direct fights, the repechage fights and the number of fights one
 * judoka can play. It writes them to the text blocks and keeps the totals and the qualifier count
 * so the formula chooser can add them up and chain the phases.
 */
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Equipes.Epreuves.Formule
{
    /// <summary>
    /// Interaction logic for BilanTableauControl.xaml
    /// </summary>
    public partial class BilanTableauControl : UserControl
    {
        private int nb_judokas = 0;
        private int nb_qualifies = 0;
        private int nb_combats = 0;
        private int nb_combats_judoka = 0;

        public int Nb_Judokas { get { return nb_judokas; } }
        public int Nb_Combats { get { return nb_combats; } }
        public int Nb_Combats_Judokas { get { return nb_combats_judoka; } }
        public int NbQualifies { get { return nb_qualifies;} }

        public BilanTableauControl(int nbjudoka)
        {
            InitializeComponent();
            this.nb_judokas = nbjudoka;
        }

        public void RemplirBilan(int niveauRepechage, int niveauRepeches, int nbQualifie)
        {
            int c = nb_judokas;
            int matchDirect = OutilsTirageCalcul.CalculeNbCombatsTableauDirect(c);
            int matchJudoka = OutilsTirageCalcul.CalculeNiveau(c);

            int matchRepech = 0;

            // Repechage fights are counted only when at least one of the two levels is non-zero;
            // otherwise they stay at 0.
            if (niveauRepechage != 0 || niveauRepeches != 0)
            {
                // A level of 1000 is replaced by the bracket depth for the repechaged level, and
                // by the depth minus one for the repechage level.
                int niveauRepeches2 = niveauRepeches==1000 ? matchJudoka : niveauRepeches ;
                int niveauRepechage2 = niveauRepechage==1000 ? matchJudoka - 1 : niveauRepechage ;

                matchRepech = OutilsTirageCalcul.CalculeNbCombatMaxRepechage(niveauRepeches2, niveauRepechage2);
                // When the two levels land exactly on the depth and the depth minus one,
                // CalculeJmax(c) - c is taken off the maximum. A result below 0 is then clamped to
                // 0.
                if  ((niveauRepeches2==matchJudoka)&&(niveauRepechage2==(matchJudoka-1))) {
                    matchRepech -= OutilsTirageCalcul.CalculeJmax(c)-c;
                }
                if (matchRepech< 0) matchRepech=0;
            }
            // These add to the stored values rather than replacing them, so a second call adds to
            // the totals from the first.
            this.nb_combats += matchRepech + matchDirect;
            this.nb_combats_judoka += matchJudoka;
            this.nb_qualifies = nbQualifie;

            this.BilanTableauJudoka.Text = c.ToString() + " judoka";
            
            this.BilanTableauMatchJudoka.Text = matchJudoka.ToString();
            this.BilanTableauMatchDirect.Text = matchDirect.ToString();
            this.BilanTableauMatchRepech.Text = matchRepech.ToString();
            this.BilanTableauMatchTotal.Text = (matchRepech + matchDirect).ToString();
        }
    }
}
