/*
 * Shows a team event's animations in one window, swapping either a draw view for a phase or a
 * registration view for an event into TransitionPanel. ChangeToTirage titles the window from the
 * cached event list, builds the draw view and draws it from a short-lived database context. It
 * then starts the animation once the view's canvas has loaded. Closing collapses the window and,
 * when a draw view is showing, notifies it.
 */
using Telerik.Windows.Controls;
using System.Linq;
using System.Windows;
using Tools.Outils;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Equipes.Epreuves.Animation
{
    public partial class AnimationWindow : RadWindow
    {
        /// <summary>
        /// Each field keeps the view most recently built by its ChangeTo method and stays null
        /// until that method first runs.
        /// </summary>
        private Tirage.AnimationTirage _tirage = null;
        private Inscription.AnimationInscription _insc = null;

        public AnimationWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar();
        }

        public void UpdateInscription()
        {
            // Does nothing until ChangeToInscription has created a registration view.
            if (_insc != null) _insc.Update();
        }

        public void ChangeToTirage(Phase phase, int duree)
        {
            Show();
            
            var epr = AppGestion.Controles.DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
            if (epr != null) Header = epr.nom;
            _tirage = new Tirage.AnimationTirage(phase, duree);
            using (var DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                // Draw must finish reading inside this block, because the context is disposed
                // right after it.
                _tirage.Draw(DC);
            }

            TransitionPanel.Content = _tirage;
            // The animation is deferred to the canvas's Loaded event so it runs only once the
            // canvas is in the visual tree.
            _tirage.Canvas1.Loaded += TirageLoaded;
        }

        public void ChangeToInscription(vue_epreuve_equipe epreuve)
        {
            Show();
         
            if (epreuve != null) Header = epreuve.nom;
            _insc = new Inscription.AnimationInscription(epreuve);
            _insc.Draw();

            TransitionPanel.Content = _insc;
        }

        private void TirageLoaded(object sender, RoutedEventArgs e)
        {
            _tirage.LanceAnimation();
        }

        private void UI_PreviewClosed(object sender, WindowPreviewClosedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // Only a draw view is notified of the close; a registration view gets no call.
            if (TransitionPanel.Content is AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.AnimationTirage)
                 ((Tirage.AnimationTirage)TransitionPanel.Content).UI_Closed();
        }

    }
}
