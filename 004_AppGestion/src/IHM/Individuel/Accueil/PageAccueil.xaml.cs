/*
 * Hosts four child views (ListeEpreuves, ListeJudoka, ParametrageControl, ExportControl). The
 * constructor creates them once, and the menu buttons swap them into TransitionPanel. Each menu
 * handler first calls Click_Menu with its own code (1, 2, 5 or 6) to update the button
 * highlighting, then sets the panel content. Because the same instances are reused, each view
 * keeps its state when the user switches away and back.
 */
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Accueil.Export;
using AppGestion.IHM.Individuel.Accueil.Judokas;
using AppGestion.IHM.Individuel.Accueil.Parametrage;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tools.Outils;
using AppGestion.noyau.model;
using AppGestion.IHM.Tools;
using AppGestion.IHM.Tools.Animation;
using AppGestion.IHM.Individuel.Epreuves.Animation.Inscription;
using Telerik.Windows.Controls;
using AppGestion.noyau;
using AppGestion.IHM.Individuel.Accueil.Epreuves;
using KernelImpl;

namespace AppGestion.IHM.Individuel.Accueil
{
    /// <summary>
    /// Logique d'interaction pour PageAccueil.xaml
    /// </summary>
    public partial class PageAccueil : UserControl
    {
        #region Variable

        /// <summary>
        /// Each view is exposed read-only so other code reaches the same instance that
        /// TransitionPanel shows.
        /// </summary>
        public ListeEpreuves ListeEpreuves => _listEpreuves;
        private ListeEpreuves _listEpreuves = null;

        public ListeJudoka ListeJudokas => _listJudokas;
        private ListeJudoka _listJudokas = null;

        public ParametrageControl Parametrage => _parametrage;
        private ParametrageControl _parametrage = null;
        public ExportControl Export => _export;
        private ExportControl _export = null;

        #endregion Variable

        #region Constructeur

        public PageAccueil()
        {
            InitializeComponent();
            try
            {
                // Creation errors are logged rather than rethrown, so the page still loads; any
                // view created after a failing one stays null.
                this._listEpreuves = new ListeEpreuves();
                this._listJudokas = new ListeJudoka();
                this._parametrage = new ParametrageControl();
                this._export = new ExportControl();
                // The page opens on the ListeEpreuves view.
                this.TransitionPanel.Content = _listEpreuves;
            }
            catch (Exception e) { e.Log(); }

        }

        #endregion Constructeur

        #region Methode

        #region Menu

        private void ButEpreuve_Click_1(object sender, RoutedEventArgs e)
        {
            this.Click_Menu(1);
            this.TransitionPanel.Content = _listEpreuves;
        }

        private void ButJudoKa1_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(2);
                this.TransitionPanel.Content = _listJudokas;
            }
            catch (Exception exep) { exep.Log(); }
        }

        private void ButtonParametre1_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(5);
                this.TransitionPanel.Content = _parametrage;
            }
            catch (Exception ex) { ex.Log(); }
        }

        private void ButtonXml_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Click_Menu(6);
                this.TransitionPanel.Content = _export;
            }
            catch (Exception ex) { ex.Log(); }
        }

        /// <summary>
        /// Each menu entry is a pair of buttons: the one ending in 2 is shown only for the selected
        /// code, and the one ending in 1 for every other code. For example, Click_Menu(5) shows
        /// ButtonParametre2 together with ButEpreuve1, ButJudoKa1 and ButtonXml1, and collapses the
        /// rest. A code that matches no pair, such as 3, shows all the buttons ending in 1.
        /// </summary>
        public void Click_Menu(int button)
        {
            ButEpreuve2.Visibility = (button == 1) ? Visibility.Visible : Visibility.Collapsed;
            ButEpreuve1.Visibility = (button == 1) ? Visibility.Collapsed : Visibility.Visible;

            ButJudoKa2.Visibility = (button == 2) ? Visibility.Visible : Visibility.Collapsed;
            ButJudoKa1.Visibility = (button == 2) ? Visibility.Collapsed : Visibility.Visible;



            ButtonParametre2.Visibility = (button == 5) ? Visibility.Visible : Visibility.Collapsed;
            ButtonParametre1.Visibility = (button == 5) ? Visibility.Collapsed : Visibility.Visible;

            ButtonXml2.Visibility = (button == 6) ? Visibility.Visible : Visibility.Collapsed;
            ButtonXml1.Visibility = (button == 6) ? Visibility.Collapsed : Visibility.Visible;

        }
        #endregion Menu

        #endregion Methode
    }
}
