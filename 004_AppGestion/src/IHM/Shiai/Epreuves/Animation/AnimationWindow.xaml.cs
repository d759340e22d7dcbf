/*
 * Hosts either a draw animation or a registration animation for one event in a single window,
 * swapping the view shown in TransitionPanel. Each Change method shows the window and titles it
 * with the event name when that name is known. It then builds a fresh view, draws it and puts it
 * in the panel. The draw view's animation starts only once its canvas has loaded.
 */
using System.Linq;
using AppGestion.IHM.Shiai.Epreuves.Animation.Inscription;
using AppGestion.IHM.Shiai.Epreuves.Animation.Tirage;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Epreuves.Animation
{
    public partial class AnimationWindow : RadWindow
    {
        /// <summary>
        /// Last draw view built; TirageLoaded uses it to start the animation.
        /// </summary>
        private AnimationTirage _tirage = null;
        /// <summary>
        /// Last registration view built; it stays set after a switch to a draw, so
        /// UpdateInscription still refreshes it.
        /// </summary>
        private AnimationInscription _insc = null;
        public AnimationWindow()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
        }


        public void UpdateInscription()
        {
            if (_insc != null)
            {
                _insc.Update();
            }
        }

        public void ChangeToTirage(Phase phase,int duree)
        {
            this.Show();
            
            vue_epreuve epreuve = AppGestion.Controles.DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);
            if(epreuve != null)
            {
                Header = epreuve.nom;
            }
            _tirage = new AnimationTirage(phase,duree);
            // The context lives only for the draw and is disposed before the view is displayed.
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                _tirage.Draw(DC);
            }
            TransitionPanel.Content = _tirage;
            // The animation waits for the canvas Loaded event, which comes after the view is
            // placed in the panel.
            _tirage.Canvas1.Loaded += TirageLoaded;
            
        }

        public void ChangeToInscription(vue_epreuve epreuve)
        {
            this.Show();
            if(epreuve != null)
            Header = epreuve.nom;
            _insc = new AnimationInscription(epreuve);
            _insc.Draw();
            TransitionPanel.Content = _insc;
        }

        private void TirageLoaded(object sender,System.Windows.RoutedEventArgs e)
        {
            _tirage.LanceAnimation();
        }

        private void UI_PreviewClosed(object sender, Telerik.Windows.Controls.WindowPreviewClosedEventArgs e)
        {
            // Closing hides the window, and a draw view still in the panel is told through
            // UI_Closed.
            this.Visibility = System.Windows.Visibility.Hidden;
            if (TransitionPanel.Content is AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.AnimationTirage)
            {
                (TransitionPanel.Content as AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.AnimationTirage).UI_Closed();
            }
        }
    }
}
