/*
 * Computes and displays a summary of a pool format for a given number of judokas: fights per
 * judoka, total fights, pool sizes and qualifier count. The judoka count is fixed at construction.
 * RemplirBilan must then be called with a FormatPoules before the public counters hold anything
 * but zero.
 */
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Individuel.Epreuves.Formule
{
    /// <summary>
    /// Logique d'interaction pour BilanPouleControl.xaml
    /// </summary>
    public partial class BilanPouleControl : UserControl
    {
        public int Nb_Judokas { get { return nb_judokas; } }
        public int Nb_Combats { get { return nb_combats; } }
        public int Nb_Combats_Judokas { get { return nb_combats_judoka; } }
        public int Nb_Qualifies { get { return nb_qualifies; } }

        int nb_judokas = 0;
        int nb_qualifies = 0;
        int nb_combats = 0;
        int nb_combats_judoka = 0;

        public BilanPouleControl( int nbjudoka)
        {
            InitializeComponent();
            nb_judokas = nbjudoka;
        }

        public void RemplirBilan(FormatPoules formatPoules, int nbQualifieMin, int nbQualifieMax)
        {
            int nb_judoka = nb_judokas;
            //match moyen pour judoka
            nb_combats_judoka = formatPoules.tailleComplet -1;
            // The pool count passed is incomplete plus complete pools.
            nb_combats = OutilsTirageCalcul.CalculeNbCombatsPoules(nb_judoka, formatPoules.nbpouIncomplet + formatPoules.nbpouComplet);
            nb_qualifies = formatPoules.GetNbQualifie(nbQualifieMin, nbQualifieMax);

            BilanJudoka.Text = nb_judoka.ToString() + " judoka";
            BilanNbJudokaPoule.Text = "";
            // Both sizes are shown only when incomplete pools exist, e.g. "4 ou 5 judoka.";
            // otherwise only the full size appears.
            BilanNbJudokaPoule.Text += formatPoules.nbpouIncomplet != 0 ? formatPoules.taillenIncomplet.ToString() + " ou " : "";
            BilanNbJudokaPoule.Text += formatPoules.tailleComplet.ToString();
            BilanNbJudokaPoule.Text += " judoka.";

            BilanPoule.Text = "";
            // For example, 2 incomplete pools of 4 and 3 full pools of 5 read "2 de 4 et 3 de 5".
            if (formatPoules.nbpouIncomplet != 0)
            {
                BilanPoule.Text += formatPoules.nbpouIncomplet.ToString();
                BilanPoule.Text += " de " + formatPoules.taillenIncomplet.ToString() + " et ";
            }
            BilanPoule.Text += formatPoules.nbpouComplet.ToString();
            BilanPoule.Text += " de " + formatPoules.tailleComplet.ToString();
            
            BilanMatchJudoka.Text = nb_combats_judoka.ToString();
            BilanMatchTotal.Text = nb_combats.ToString();
            // A single number when min and max agree, otherwise e.g. "1 ou 2".
            BilanQualifie.Text =  nbQualifieMin == nbQualifieMax ? nbQualifieMax.ToString() : nbQualifieMin.ToString() + " ou " +  nbQualifieMax.ToString();           
        }
    }
}
