namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    /// <summary>
    /// Settings page whose tabs swap one transition panel between seven views created once in the
    /// constructor.
    /// </summary>
    public class ParametrageControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        // Fields
        private ParametrageGeneral _general = null;
        private ParametrageLogiciel _competition = null;
        private ParametrageImages _images = null;
        private ParametrageTemps _temps = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires.ListeCommissaires _commissaire = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres.ListeArbitres _arbitre = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues.ListeDelegues _delegues = null;

        internal Telerik.Windows.Controls.RadTabControl RadTab1;
        internal Telerik.Windows.Controls.RadTransitionControl TransitionPanel;

        private bool _contentLoaded;

        // Constructor
        public ParametrageControl()
        {
            this.InitializeComponent();
            _general = new ParametrageGeneral();
            _competition = new ParametrageLogiciel();
            _images = new ParametrageImages();
            _temps = new ParametrageTemps();
            _commissaire = new AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires.ListeCommissaires();
            _arbitre = new AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres.ListeArbitres();
            _delegues = new AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues.ListeDelegues();
            // The general view is shown first, matching tab 0.
            this.TransitionPanel.Content = (_general);
        }

        // Methods
        private void RadTab1_SelectionChanged_1(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // Tab order in the XAML must match these indexes: images and time come after the three
            // people lists. An index outside 0 to 6, including -1 when nothing is selected, leaves
            // the current view in place.
            switch (RadTab1.SelectedIndex)
            {
                case 0:
                    this.TransitionPanel.Content = (_general);
                    break;
                case 1:
                    this.TransitionPanel.Content = (_competition);
                    break;
                case 2:
                    this.TransitionPanel.Content = (_commissaire);
                    break;
                case 3:
                    this.TransitionPanel.Content = (_arbitre);
                    break;
                case 4:
                    this.TransitionPanel.Content = (_delegues);
                    break;
                case 5:
                    this.TransitionPanel.Content = (_images);
                    break;
                case 6:
                    this.TransitionPanel.Content = (_temps);
                    break;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/AppGestion;component/ihm/equipes/accueil/parametrage/parametragecontrol.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode, System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.RadTab1 = (target as Telerik.Windows.Controls.RadTabControl);
                    this.RadTab1.SelectionChanged += new Telerik.Windows.Controls.RadSelectionChangedEventHandler(RadTab1_SelectionChanged_1);
                    break;
                case 2:
                    this.TransitionPanel = (target as Telerik.Windows.Controls.RadTransitionControl);
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
