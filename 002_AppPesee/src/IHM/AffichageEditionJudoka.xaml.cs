/*
 * Window whose bindings read from the EditionJudoka instance it is given, which becomes its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppPesee.IHM
{
    /// <summary>
    /// Logique d'interaction pour AffichageEditionJudoka.xaml
    /// </summary>
    public partial class AffichageEditionJudoka : Window
    {
        public AffichageEditionJudoka(EditionJudoka parent)
        {
            this.InitializeComponent();
            
            this.DataContext = parent;
        }
    }
}
