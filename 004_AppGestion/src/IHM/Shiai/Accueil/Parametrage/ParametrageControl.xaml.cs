/*
 * Settings area with six sub-pages, all created once in the constructor. The general page is shown
 * first, and changing the tab in RadTab1 puts the page for the selected index into
 * TransitionPanel. Pages are reused, so edits made on one page are kept while the user visits the
 * others.
 */
using AppGestion.IHM.Shiai.Accueil.Parametrage.Arbitres;
using AppGestion.IHM.Shiai.Accueil.Parametrage.Commissaires;
using AppGestion.IHM.Shiai.Accueil.Parametrage.Delegues;
using System.Windows.Controls;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage
{
    public partial class ParametrageControl : UserControl
    {
        private ParametrageGeneral _general = null;
        private ParametrageImages _images = null;
        private ParametrageTemps _temps = null;
        private ListeCommissaires _commissaire = null;
        private ListeArbitres _arbitre = null;
        private ListeDelegues _delegues = null;
        public ParametrageControl()
        {
            InitializeComponent();
            _general = new ParametrageGeneral();
            _images = new ParametrageImages();
            _temps = new ParametrageTemps();
            _commissaire = new ListeCommissaires();
            _arbitre = new ListeArbitres();
            _delegues = new ListeDelegues();
            TransitionPanel.Content = _general;
        }


        /// <summary>
        /// The tab indexes follow the tab order rather than the creation order: 0 is general, 1
        /// commissaires, 2 arbitres, 3 délégués, 4 images and 5 temps. Any other index leaves the
        /// current page in place.
        /// </summary>
        private void RadTab1_SelectionChanged_1(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            switch (RadTab1.SelectedIndex)
            {

                case 0:
                    TransitionPanel.Content = _general;
                    break;
                case 1:
                    TransitionPanel.Content = _commissaire;
                    break;
                case 2:
                    TransitionPanel.Content = _arbitre;
                    break;
                case 3:
                    TransitionPanel.Content = _delegues;
                    break;
                case 4:
                    TransitionPanel.Content = _images;
                    break;
                case 5:
                    TransitionPanel.Content = _temps;
                    break;

            }
        }
    }
}
