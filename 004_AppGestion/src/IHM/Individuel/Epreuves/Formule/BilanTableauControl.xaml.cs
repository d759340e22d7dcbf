/*
 * Computes and displays a summary of an elimination table for a given number of judokas: rounds
 * per judoka, direct fights, repechage fights and their total. RemplirBilan takes the repechage
 * bounds and the qualifier count. It stores the results for the public counters and writes them
 * into the text blocks.
 */
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Individuel.Epreuves.Formule
{
    /// <summary>
    /// Logique d'interaction pour BilanTableauControl.xaml
    /// </summary>
    public partial class BilanTableauControl : UserControl
    {
        public int Nb_Judokas { get { return nb_judokas; } }
        public int Nb_Combats { get { return nb_combats; } }
        public int Nb_Combats_Judokas { get { return nb_combats_judoka; } }
        public int NbQualifies { get { return nb_qualifies; } }

        int nb_judokas = 0;
        int nb_qualifies = 0;
        int nb_combats = 0;
        int nb_combats_judoka = 0;

        public BilanTableauControl( int nbjudoka)
        {
            InitializeComponent();
            nb_judokas = nbjudoka;
        }

        public void RemplirBilan(int niveauRepechage, int niveauRepeches, int nbQualifie)
        {
            int nb_judoka = nb_judokas;
            int nb_comb_direct = OutilsTirageCalcul.CalculeNbCombatsTableauDirect(nb_judoka);

            // niveau serves both as the number of fights per judoka and as the reference level for
            // the repechage bounds.
            int niveau = OutilsTirageCalcul.CalculeNiveau(nb_judoka);
         
            int nb_comb_repech = 0;

            // With both bounds at 0 there are no repechages and the repechage count stays 0.
            if (niveauRepechage != 0 || niveauRepeches != 0)
            {
                //calcule du nombre de match pour les repechages
                int niveauMaxRepechage = niveauRepeches == 1000 ? niveau : niveauRepeches;
                // A bound of 1000 is replaced by the table's own levels: the upper one by niveau,
                // the lower one by niveau - 1; e.g. with niveau 4, both bounds at 1000 give levels
                // 4 and 3.
                int niveaumin = niveauRepechage == 1000 ? niveau - 1 : niveauRepechage;

                nb_comb_repech = OutilsTirageCalcul.CalculeNbCombatMaxRepechage(niveauMaxRepechage, niveaumin);
                if (niveauMaxRepechage == niveau && niveaumin == niveau - 1)
                {
                    // Only for exactly that full range, the count is reduced by the gap between
                    // CalculeJmax(nb_judoka) and the actual judoka count, then clamped so it never
                    // goes below 0.
                    nb_comb_repech -= (OutilsTirageCalcul.CalculeJmax(nb_judoka) - nb_judoka);
                }
                if (nb_comb_repech < 0) { nb_comb_repech = 0; }
  
            }

            // These counters are added to rather than assigned, so each call adds onto the values
            // already held, while the displayed total uses only this call's counts.
            nb_combats = nb_combats + nb_comb_repech + nb_comb_direct;
            nb_combats_judoka = nb_combats_judoka + niveau;
            nb_qualifies = nbQualifie;
            BilanTableauJudoka.Text = nb_judoka.ToString() + " judoka";
            BilanTableauMatchJudoka.Text = niveau.ToString();
            BilanTableauMatchDirect.Text = nb_comb_direct.ToString();
            BilanTableauMatchRepech.Text = nb_comb_repech.ToString();
            BilanTableauMatchTotal.Text = (nb_comb_repech + nb_comb_direct).ToString();
        }
    }
}
