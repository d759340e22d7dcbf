/*
 * Shows one of four sub-views in a shared TransitionPanel, chosen by the menu button that was
 * clicked. The constructor builds the four views once and keeps them in fields, so going back to a
 * view shows the same instance with whatever state it holds. Each click handler first calls
 * Click_Menu with a code to swap the highlighted button pair, then sets the panel content.
 * Exceptions raised during construction or by three of the four handlers are logged at ERROR level
 * and not rethrown.
 */
namespace AppGestion.IHM.Equipes.Accueil
{
    public partial class PageAccueil : System.Windows.Controls.UserControl
    {
        // Fields
        private AppGestion.IHM.Equipes.Accueil.Epreuves.ListeEpreuves _listEpreuves = null;
        private AppGestion.IHM.Equipes.Accueil.Judokas.ListeJudoka _listJudokas = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.ParametrageControl _parametrage = null;
        private AppGestion.IHM.Equipes.Accueil.Export.ExportControl _export = null;

        // Properties
        public AppGestion.IHM.Equipes.Accueil.Epreuves.ListeEpreuves ListeEpreuves => _listEpreuves;

        /// <summary>
        /// Each of these four getters returns the instance made by the constructor, or null if
        /// construction threw before that field was assigned.
        /// </summary>
        public AppGestion.IHM.Equipes.Accueil.Judokas.ListeJudoka ListeJudokas => _listJudokas;

        public AppGestion.IHM.Equipes.Accueil.Parametrage.ParametrageControl Parametrage => _parametrage;

        public AppGestion.IHM.Equipes.Accueil.Export.ExportControl Export => _export;

        // Constructor
        public PageAccueil()
        {
            // This call sits outside the try, so a failure here reaches the caller; it must run
            // first so that TransitionPanel exists before content is assigned.
            this.InitializeComponent();
            try
            {
                // The views are created in this order; if one constructor throws, the fields after
                // it stay null and the panel is left without content.
                _listEpreuves = new AppGestion.IHM.Equipes.Accueil.Epreuves.ListeEpreuves();
                _listJudokas = new AppGestion.IHM.Equipes.Accueil.Judokas.ListeJudoka();
                _parametrage = new AppGestion.IHM.Equipes.Accueil.Parametrage.ParametrageControl();
                _export = new AppGestion.IHM.Equipes.Accueil.Export.ExportControl();
                // Click_Menu is not called here, so the button visibilities at start are the ones
                // set in XAML.
                this.TransitionPanel.Content = (_listEpreuves);
            }
            catch (System.Exception exception)
            {
                global::Tools.Outils.LogTools.Log(exception, global::Tools.Outils.LogTools.Level.ERROR);
            }
        }

        // Methods
        private void ButEpreuve_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // Code 1 selects the Epreuves pair; it must match the value tested in Click_Menu.
            this.Click_Menu(1);
            this.TransitionPanel.Content = (_listEpreuves);
        }

        private void ButJudoKa1_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(2);
                this.TransitionPanel.Content = (_listJudokas);
            }
            catch (System.Exception exception)
            {
                global::Tools.Outils.LogTools.Log(exception, global::Tools.Outils.LogTools.Level.ERROR);
            }
        }

        private void ButtonParametre1_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(5);
                this.TransitionPanel.Content = (_parametrage);
            }
            catch (System.Exception exception)
            {
                global::Tools.Outils.LogTools.Log(exception, global::Tools.Outils.LogTools.Level.ERROR);
            }
        }

        private void ButtonXml_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(6);
                this.TransitionPanel.Content = (_export);
            }
            catch (System.Exception exception)
            {
                global::Tools.Outils.LogTools.Log(exception, global::Tools.Outils.LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// The codes 1, 2, 5 and 6 stand for the Epreuves, Judokas, Parametrage and Export pairs.
        /// For the matching pair the "2" button becomes Visible and the "1" button Collapsed, and
        /// every other pair is set the other way round. For example, button=2 shows ButJudoKa2 and
        /// ButEpreuve1 and hides ButJudoKa1 and ButEpreuve2. Any other code, such as 3, shows all
        /// "1" buttons. Only visibility changes here; callers set the panel content.
        /// </summary>
        public void Click_Menu(int button)
        {
            System.Windows.Visibility visibility = (button == 1) ? (System.Windows.Visibility.Visible) : (System.Windows.Visibility.Collapsed);
            System.Windows.Visibility visibility2 = (button == 2) ? (System.Windows.Visibility.Visible) : (System.Windows.Visibility.Collapsed);
            System.Windows.Visibility visibility3 = (button == 5) ? (System.Windows.Visibility.Visible) : (System.Windows.Visibility.Collapsed);
            System.Windows.Visibility visibility4 = (button == 6) ? (System.Windows.Visibility.Visible) : (System.Windows.Visibility.Collapsed);
            this.ButEpreuve2.Visibility = (visibility);
            this.ButEpreuve1.Visibility = ((button == 1) ? (System.Windows.Visibility.Collapsed) : (System.Windows.Visibility.Visible));
            this.ButJudoKa2.Visibility = (visibility2);
            this.ButJudoKa1.Visibility = ((button == 2) ? (System.Windows.Visibility.Collapsed) : (System.Windows.Visibility.Visible));
            this.ButtonParametre2.Visibility = (visibility3);
            this.ButtonParametre1.Visibility = ((button == 5) ? (System.Windows.Visibility.Collapsed) : (System.Windows.Visibility.Visible));
            this.ButtonXml2.Visibility = (visibility4);
            this.ButtonXml1.Visibility = ((button == 6) ? (System.Windows.Visibility.Collapsed) : (System.Windows.Visibility.Visible));
        }
    }
}
