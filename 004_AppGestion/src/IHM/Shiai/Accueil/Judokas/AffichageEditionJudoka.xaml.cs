/*
 * Shows the judoka edition in a Telerik window that appears in the taskbar, with the given
 * EditionJudoka as the data context for its bindings.
 */
using log4net;
using Telerik.Windows.Controls;
using Tools.Outils;
using EditionJudoka = AppGestion.IHM.Individuel.Accueil.Judokas.EditionJudoka;

namespace AppGestion.IHM.Shiai.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour AffichageEditionJudoka.xaml
    /// </summary>
    public partial class AffichageEditionJudoka : RadWindow
    {
        public AffichageEditionJudoka(EditionJudoka parent)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            this.DataContext = parent;
        }
    }
}
