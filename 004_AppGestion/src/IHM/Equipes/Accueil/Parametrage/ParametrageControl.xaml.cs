/*
 * Holds seven settings sub-views, all built in the constructor, and shows one of them at a time in
 * TransitionPanel. The tab control's selected index decides which one is shown, and the general
 * view is shown first. The tab order is not the field order: index 1 shows the ParametrageLogiciel
 * view held in _competition, while images and temps come last, at 5 and 6.
 */
namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    public partial class ParametrageControl : System.Windows.Controls.UserControl
    {
        // Fields
        private ParametrageGeneral _general = null;
        private ParametrageLogiciel _competition = null;
        private ParametrageImages _images = null;
        private ParametrageTemps _temps = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires.ListeCommissaires _commissaire = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres.ListeArbitres _arbitre = null;
        private AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues.ListeDelegues _delegues = null;

        // Constructor
        public ParametrageControl()
        {
            // No try/catch here, so an exception from any sub-view constructor reaches the caller;
            // PageAccueil creates this control inside its own try and logs the failure.
            this.InitializeComponent();
            _general = new ParametrageGeneral();
            _competition = new ParametrageLogiciel();
            _images = new ParametrageImages();
            _temps = new ParametrageTemps();
            _commissaire = new AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires.ListeCommissaires();
            _arbitre = new AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres.ListeArbitres();
            _delegues = new AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues.ListeDelegues();
            // This must match tab index 0 so that the view shown at start agrees with the tab that
            // is selected by default.
            this.TransitionPanel.Content = (_general);
        }

        // Methods
        private void RadTab1_SelectionChanged_1(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // Indexes outside 0–6, including -1 when no tab is selected, match no case and leave
            // the current content unchanged.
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
    }
}
