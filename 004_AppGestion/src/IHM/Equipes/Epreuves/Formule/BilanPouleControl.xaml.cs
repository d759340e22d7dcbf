/*
 * Shows the summary of one pool phase. It is built with the number of entrants, and RemplirBilan
 * fills its text blocks from a pool layout. It exposes the fight counts and the qualifier count so
 * the formula chooser can add them up and pass the qualifiers on to the next phase. RemplirBilan
 * must run before the properties are read; until then they stay at 0, except Nb_Judokas.
 */
using System.Windows.Controls;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Equipes.Epreuves.Formule
{
    /// <summary>
    /// Interaction logic for BilanPouleControl.xaml
    /// </summary>
    public partial class BilanPouleControl : UserControl
    {
        private int nb_judokas = 0;
        private int nb_qualifies = 0;
        private int nb_combats = 0;
        private int nb_combats_judoka = 0;

        public int Nb_Judokas { get { return nb_judokas;}}
        public int Nb_Combats { get { return nb_combats;}}
        public int Nb_Combats_Judokas { get { return nb_combats_judoka;}}
        public int Nb_Qualifies { get { return nb_qualifies;}}

        public BilanPouleControl(int nbjudoka)
        {
            InitializeComponent();
            this.nb_judokas = nbjudoka;
        }

        public void RemplirBilan(FormatPoules formatPoules, int nbQualifieMin, int nbQualifieMax)
        {
            int c = nb_judokas;
            // Fights per judoka are counted from the full pool size: a full pool of 4 gives 3
            // fights each.
            this.nb_combats_judoka = formatPoules.tailleComplet - 1;
            // The total is derived from the entrant count and the number of pools, incomplete and
            // complete together.
            this.nb_combats = OutilsTirageCalcul.CalculeNbCombatsPoules(c, formatPoules.nbpouIncomplet + formatPoules.nbpouComplet);
            this.nb_qualifies = formatPoules.GetNbQualifie(nbQualifieMin, nbQualifieMax);

            this.BilanJudoka.Text = c.ToString() + " judoka";
            this.BilanNbJudokaPoule.Text = "";
            // The incomplete size is shown only when such pools exist, giving for example "3 ou 4
            // judoka." or just "4 judoka.".
            this.BilanNbJudokaPoule.Text += formatPoules.nbpouIncomplet != 0 ? formatPoules.taillenIncomplet.ToString() + " ou " : "";
            this.BilanNbJudokaPoule.Text += formatPoules.tailleComplet.ToString();
            this.BilanNbJudokaPoule.Text += " judoka.";

            this.BilanPoule.Text = "";
            // With 1 incomplete pool of 3 and 2 full pools of 4, the text reads "1 de 3 et 2 de
            // 4"; with no incomplete pool it reads only "2 de 4".
            if (formatPoules.nbpouIncomplet != 0)
            {
                this.BilanPoule.Text += formatPoules.nbpouIncomplet.ToString();
                this.BilanPoule.Text += " de " + formatPoules.taillenIncomplet.ToString()+" et ";    
            }
            this.BilanPoule.Text += formatPoules.nbpouComplet.ToString();
            this.BilanPoule.Text += " de " + formatPoules.tailleComplet.ToString();

            this.BilanMatchJudoka.Text = this.nb_combats_judoka.ToString();
            this.BilanMatchTotal.Text = this.nb_combats.ToString();
            // A single number is shown when min and max are equal; otherwise the text reads, for
            // example, "2 ou 3".
            this.BilanQualifie.Text = nbQualifieMin == nbQualifieMax ? nbQualifieMax.ToString() : nbQualifieMin.ToString() + " ou " + nbQualifieMax.ToString();
        }
    }
}
