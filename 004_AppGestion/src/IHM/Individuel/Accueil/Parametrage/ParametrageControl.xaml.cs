/*
 * Hosts the settings screen: eight settings panels are built once in the constructor, and a tab
 * strip swaps which one is shown in a single transition panel. Each panel instance is kept in a
 * field and reused, so whatever a panel holds survives switching away and back. Opening the screen
 * shows the _general panel first.
 */
using System.Windows;
using System.Windows.Controls;
using AppGestion.IHM.Individuel.Accueil.Parametrage.Commissaires;
using Telerik.Windows.Controls;
using AppGestion.noyau.Tools;
using AppGestion.Controles;
using Tools.Windows;
using Telerik.Windows;
using Tools.Outils;
using Tools.Export;
using Tools.Enum;
using Microsoft.Win32;

using AppGestion.noyau.model;
using Tools.Struct;
using AppGestion.IHM.Individuel.Accueil.Parametrage;
using AppGestion.IHM.Individuel.Accueil.Parametrage.Arbitres;
using AppGestion.IHM.Individuel.Accueil.Parametrage.Delegues;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageControl.xaml
    /// </summary>
    public partial class ParametrageControl : UserControl
    {
        /// <summary>
        /// There is one instance per settings panel, created in the constructor and never replaced,
        /// so tab switches reuse the same controls.
        /// </summary>
        ParametrageGeneral _general = null;
        ParametrageLogiciel _competition = null;
        ParametrageImages _images = null;
        ParametrageTemps _temps = null;
        ListeCommissaires _commissaire = null;
        ListeArbitres _arbitre = null;
        ListeDelegues _delegues = null;
        ParametrageSiteDistant _siteDistant = null;
        

        public ParametrageControl()
        {
            InitializeComponent();

            _general = new ParametrageGeneral();
            _competition = new ParametrageLogiciel();
            _images = new ParametrageImages();
            _temps = new ParametrageTemps();
            _commissaire = new ListeCommissaires();
            _arbitre = new ListeArbitres();
            _delegues = new ListeDelegues();
            _siteDistant = new ParametrageSiteDistant();

            // The _general panel is shown at start, matching tab index 0.
            TransitionPanel.Content = _general;
        }

        private void RadTab1_SelectionChanged_1(object sender, RadSelectionChangedEventArgs e)
        {
            // The tab index maps to a panel by position: 0 _general, 1 _competition, 2
            // _commissaire, 3 _arbitre, 4 _delegues, 5 _images, 6 _temps, 7 _siteDistant. For
            // example, selecting the sixth tab (index 5) shows _images. Any other index, including
            // -1 when nothing is selected, leaves the current content in place.
            switch (RadTab1.SelectedIndex)
            {
                case 0:
                    TransitionPanel.Content = _general;
                    break;
                case 1:
                    TransitionPanel.Content = _competition;
                    break;
                case 2:
                    TransitionPanel.Content = _commissaire;
                    break;
                case 3:
                    TransitionPanel.Content = _arbitre;
                    break;
                case 4:
                    TransitionPanel.Content = _delegues;
                    break;
                case 5:
                    TransitionPanel.Content = _images;
                    break;
                case 6:
                    TransitionPanel.Content = _temps;
                    break;
                case 7:
                    TransitionPanel.Content = _siteDistant;
                    break;
                
            }
        }

        
    }
}
