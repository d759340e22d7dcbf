/*
 * Lets the user pick judokas for a repechage pool from the controller's shared judoka collection.
 * The combo boxes are filled at construction, and ApplyFiltre rebuilds the grid from their current
 * selections. The filter and clear buttons both re-run it. The OK command (Enter key) or button
 * sets DialogResult, closes the window and passes the selected grid rows to the controller's
 * AddPouleRattrapage.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour PouleRattrapageWindow.xaml
    /// </summary>
    public partial class PouleRattrapageWindow : RadWindow
    {

        public PouleRattrapageWindow()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            InitCommand();
            InitControls();
        }

        void InitCommand()
        {
            var _OKBinding = new CommandBinding(OKButton);
            _OKBinding.Executed += CommandBinding_Ok;
            CommandBindings.Add(_OKBinding);
            // Enter raises the same OK command, so keyboard and button end the dialog through one
            // path.
            InputBindings.Add(new KeyBinding { Key = Key.Return, Command = OKButton });
        }

        void CommandBinding_Ok(object sender, ExecutedRoutedEventArgs e)
        {
            // The handler ignores its arguments, so passing nulls is harmless.
            RadButton_Click_1(null, null);
        }

        void InitControls()
        {
            // The context only loads competitions; ToList materialises them before it is disposed.
            using (var mdl = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ComboCompétition.ItemsSource = mdl.Competition.OrderBy(o => o.nom).ToList();
            }

            ComboCateAge.ItemsSource = DialogControleur.DC.cateAges.OrderByDescending(o=>o.anneeMax).ToList();
            ComboEpreuve.ItemsSource = DialogControleur.DC.vepreuves.ToList();
            ApplyFiltre();
        }

        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            ApplyFiltre();
        }

        void ApplyFiltre()
        {
            // A null combo selection leaves that criterion unfiltered.
            var list = new System.Collections.Generic.List<vue_judoka>();
            var compet = ComboCompétition.SelectedItem as Competition;
            var cateage = ComboCateAge.SelectedItem as CategorieAge;
            var sexe = ComboSexe.SelectedItem as RadComboBoxItem;
            var epreuve = ComboEpreuve.SelectedItem as vue_epreuve;

            //pas d'accès concurrent
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
            {
                foreach (var judoka in DialogControleur.DC.vjudokas)
                {
                    // A licence already in the list is skipped, so each licence appears once and
                    // the first matching entry wins.
                    if (list.Count(o => o.licence == judoka.licence) > 0) continue;
                    if (compet != null && judoka.idcompet != compet.id) continue;
                    if (epreuve != null && judoka.idepreuve != epreuve.id) continue;
                    // Sex is matched against the Name of the selected combo item.
                    if (sexe != null && judoka.lib_sexe != sexe.Name) continue;
                    if (cateage != null && judoka.categorie != cateage.id) continue;

                    if (!judoka.PeuxParticiter()) continue;

                    list.Add(judoka);
                }
                // Sorting by nom happens before the grid receives the list.
                list = list.OrderBy(o => o.nom).ToList();
            }
            GridView1.ItemsSource = list;
        }

        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            ApplyFiltre();
        }

        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {
            // The selection is read from GridView1 after Close, then the cast list goes to
            // AddPouleRattrapage.
            DialogResult = true;
            Close();
            (DialogControleur.DC as ControleurShiai).AddPouleRattrapage(GridView1.SelectedItems.Cast<vue_judoka>().ToList());
        }

        /// <summary>
        /// Command owned by RadWindow; registered on this window in InitCommand.
        /// </summary>
        public static readonly RoutedUICommand OKButton = new RoutedUICommand("OK", "OK", typeof(RadWindow));
    }
}
