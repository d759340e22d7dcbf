/*
 * Lets the user pick a font for the display held by DialogControleur.SPECT. Each combo selection
 * is applied as soon as it changes, and OK and Cancel only set the dialog result and close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using Telerik.Windows.Controls;
using KernelManager;
using Tools.Outils;
using AppCommissaire.Controles;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Interaction logic for FontFamilyWindow.xaml
    /// </summary>
    public partial class FontFamilyWindow : RadWindow
    {
        public FontFamilyWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar();
        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
             this.DialogResult = true;
             this.Close();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ComboFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex counts from zero and the font number passed counts from one, so the
            // first entry gives 1; with no selection SelectedIndex is -1 and 0 is passed.
            DialogControleur.SPECT.SetFont(ComboFont.SelectedIndex + 1);
        }
      }
}
