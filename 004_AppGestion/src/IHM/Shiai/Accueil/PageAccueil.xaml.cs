/*
 * Hosts the four main views of the competition home page: the events list, the judoka list, the
 * settings and the export. The constructor builds the views once, and each menu click swaps the
 * matching instance into TransitionPanel, so a view keeps its state when the user leaves it and
 * comes back. Each menu entry has two buttons, a "1" variant and a "2" variant, and Click_Menu
 * marks the active entry by showing its "2" variant. If creating a view throws, the exception is
 * logged and that view and any later ones stay null.
 */
using AppGestion.IHM.Shiai.Accueil.Epreuves;
using AppGestion.IHM.Shiai.Accueil.Export;
using AppGestion.IHM.Shiai.Accueil.Judokas;
using AppGestion.IHM.Shiai.Accueil.Parametrage;
using System;
using System.Windows;
using System.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Accueil
{
    public partial class PageAccueil : UserControl
    {
        /// <summary>
        /// The views are exposed as read-only properties so other screens can reach the same
        /// instances that the menu displays.
        /// </summary>
        private ListeEpreuves _listEpreuves = null;
        public ListeEpreuves ListeEpreuves { get { return _listEpreuves; } }
        private ListeJudoka _listJudokas = null;
        public ListeJudoka ListeJudokas { get { return _listJudokas; } }
        private ParametrageControl _parametrage = null;
        public ParametrageControl Parametrage { get { return _parametrage; } }
        private ExportControl _export = null;
        public ExportControl Export { get { return _export; } }


        public PageAccueil()
        {
            InitializeComponent();
            try
            {
                _listEpreuves = new ListeEpreuves();
                _listJudokas = new ListeJudoka();
                _parametrage = new ParametrageControl();
                _export = new ExportControl();
                // The events list is the first view shown, and the menu buttons are left in their
                // XAML state until the first click.
                TransitionPanel.Content = _listEpreuves;

            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        /// <summary>
        /// Unlike the other menu handlers, this one has no try/catch, so an exception here is not
        /// logged.
        /// </summary>
        private void ButEpreuve_Click_1(object sender, RoutedEventArgs e)
        {
            Click_Menu(1);
            TransitionPanel.Content = _listEpreuves;
        }
        private void ButJudoKa1_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Click_Menu(2);
                TransitionPanel.Content = _listJudokas;
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        private void ButtonParametre1_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Click_Menu(5);
                TransitionPanel.Content = _parametrage;
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        private void ButtonXml_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Click_Menu(6);
                TransitionPanel.Content = _export;
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        /// <summary>
        /// Every entry is first reset to its "1" button, and then the chosen entry switches to its
        /// "2" button. The codes are 1 for events, 2 for judokas, 5 for settings and 6 for export.
        /// Any other code, such as 0, matches no case and leaves every entry in its "1" state.
        /// </summary>
        public void Click_Menu(int button)
        {
            ButEpreuve2.Visibility = ButJudoKa2.Visibility = Visibility.Collapsed;
            ButtonParametre2.Visibility = ButtonXml2.Visibility = Visibility.Collapsed;
            ButEpreuve1.Visibility = ButJudoKa1.Visibility = ButtonParametre1.Visibility = ButtonXml1.Visibility = Visibility.Visible;
            switch (button)
            {
                case 1:
                    ButEpreuve2.Visibility = Visibility.Visible;
                    ButEpreuve1.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    ButJudoKa2.Visibility = Visibility.Visible;
                    ButJudoKa1.Visibility = Visibility.Collapsed;
                    break;
                case 5:
                    ButtonParametre2.Visibility = Visibility.Visible;
                    ButtonParametre1.Visibility = Visibility.Collapsed;
                    break;
                case 6:
                    ButtonXml2.Visibility = Visibility.Visible;
                    ButtonXml1.Visibility = Visibility.Collapsed;
                    break;
            }
        }

    }
}
