/*
 * Shows a dialog where two whole numbers are typed, stores them in NbInPoule and Ecart, and closes
 * with DialogResult true so the caller can read both properties. The OK button and the Return key
 * run the same handler, and text that does not parse falls back to defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour GrMorphoWindow.xaml
    /// </summary>
    public partial class GrMorphoWindow : RadWindow
    {
        /// <summary>
        /// Bound to the Return key in InitCommand, so pressing Enter does the same as clicking OK.
        /// </summary>
        public static readonly RoutedUICommand OKButton =
 new RoutedUICommand("OK", "OK", typeof(RadWindow));

        public int NbInPoule { get; set; }
        public int Ecart { get; set; }

        public GrMorphoWindow()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            InitCommand();
        }


        private void InitCommand()
        {
            CommandBinding OKBinding = new CommandBinding(OKButton);
            OKBinding.Executed += CommandBinding_Ok;
            CommandBindings.Add(OKBinding);

            InputBindings.Add(new KeyBinding() { Command = OKButton, Key = Key.Return });

        }

        private void CommandBinding_Ok(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing nulls is fine because the click handler never reads sender or e.
            RadButton_Click_1(null, null);
        }
        private void RadButton_Click_1(object sender, RoutedEventArgs e)  //OK
        {
            int i = 0;
            // Any text TryParse rejects, such as empty or "abc", gives 15. Negatives such as "-3"
            // are kept, since no range is checked.
            if (int.TryParse(TxbNbPoules.Text, out i))
            {
                NbInPoule = i;
            }
            else
            {
                NbInPoule = 15;
            }

            i = 0;
            if (int.TryParse(TxbEcart.Text, out i))
            {
                Ecart = i;
            }
            else
            {
                Ecart = 10;
            }

            // Setting true lets the caller tell OK apart from other ways of closing before it
            // reads the values.
            DialogResult = true;
            this.Close();
        }



    }
}
