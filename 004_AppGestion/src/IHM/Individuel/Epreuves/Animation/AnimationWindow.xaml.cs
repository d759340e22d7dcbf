/*
 * Hosts one animation at a time in TransitionPanel: either a draw animation for a phase or a
 * registration animation for an event, with the window header set to the event name.
 * ChangeToTirage builds the draw animation, draws it inside a database context opened only for
 * that call, and starts it once its canvas has loaded. ChangeToInscription builds and draws the
 * registration view, which UpdateInscription can refresh later. Closing hides the window and
 * passes the close on to a displayed draw animation.
 */
using System.Linq;
using System.Windows;

using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;

using Tools.Outils;

using Telerik.Windows.Controls;



namespace AppGestion.IHM.Individuel.Epreuves.Animation
{
    /// <summary>
    /// Logique d'interaction pour AnimationWindow.xaml
    /// </summary>
    public partial class AnimationWindow : Telerik.Windows.Controls.RadWindow
    {
        private Tirage.AnimationTirage _tirage = null;
        /// <summary>
        /// Kept after switching to a draw animation, so UpdateInscription still reaches the last
        /// registration view built.
        /// </summary>
        private Inscription.AnimationInscription _insc = null;


        public AnimationWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar();
        }

        public void UpdateInscription()
        {
            if (_insc != null)
            {
                _insc.Update();
            }
        }

        public void ChangeToTirage(Phase phase, int duree)
        {
            this.Show();

            vue_epreuve vepreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);
            if (vepreuve != null)
            {
                this.Header = vepreuve.nom;
            }

            _tirage = new Tirage.AnimationTirage(phase, duree);
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                _tirage.Draw(DC);
            }


            TransitionPanel.Content = _tirage;
            // Starting on Loaded lets the animation run only once its canvas is in the visual
            // tree.
            _tirage.Canvas1.Loaded += TirageLoaded;

        }

        public void ChangeToInscription(vue_epreuve epreuve)
        {
            this.Show();

            if (epreuve != null)
            {
                this.Header = epreuve.nom;
            }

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
            this.Visibility = Visibility.Collapsed;

            if (TransitionPanel.Content is Tirage.AnimationTirage)
            {
                (TransitionPanel.Content as Tirage.AnimationTirage).UI_Closed();
            }

        }
    }
}
