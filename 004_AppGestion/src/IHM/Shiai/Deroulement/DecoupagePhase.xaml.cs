/*
 * Modal window that gathers the settings for splitting a phase across mats and then applies them
 * to that phase. The constructor shows the pool layout for pool phases: it checks the pool box and
 * disables the mat count so that one mat per pool is used. The validate handler collects the mat
 * count, the tableau and finale choices and a start time. It runs CreerDecoupage and then
 * AffectationGroupeCombat on a single database context, and closes with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.noyau.model;
using System.Data.Entity;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Deroulement
{
	/// <summary>
	/// Logique d'interaction pour DecoupagePhase.xaml
	/// </summary>
	public partial class DecoupagePhase : RadWindow
    {
        private Phase _phase = null;
        public DecoupagePhase(Phase phase)
        {

            this.InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            _phase = phase;

            // The start time defaults to the current time of day.
            NumericHoraire.SelectedTime = DateTime.Now.TimeOfDay;

            // Only pool phases change visibility here; other phase types keep the controls as the
            // markup declares them.
            if (_phase.typePhase == (int)Phase.enumTypePhase.poule)
            {
                this.LabelTableau.Visibility = System.Windows.Visibility.Collapsed;
                this.GridTableau.Visibility = System.Windows.Visibility.Collapsed;
                this.LabelFinale.Visibility = System.Windows.Visibility.Collapsed;
                this.GridFinale.Visibility = System.Windows.Visibility.Collapsed;

                this.LabelPoule.Visibility = System.Windows.Visibility.Visible;
                this.gridPoule.Visibility = System.Windows.Visibility.Visible;
                this.CheckBoxPoule.Visibility = System.Windows.Visibility.Visible;
                this.LabelPoule1.Visibility = System.Windows.Visibility.Visible;
                this.CheckBoxPoule.IsChecked = true;
                LabelNbTapis.IsEnabled = false;
                NumericNbTapis.IsEnabled = false;
            }
        }

        private void ButValider_Click_1(object sender, RoutedEventArgs e)
        {
            int nbTapis;
            int nbTableau;
            int nbFinale;
            TimeSpan? horaire;

            // A cleared numeric box yields null, which becomes 0 mats.
            nbTapis = (int?)NumericNbTapis.Value ?? 0;
            // A checked pool box replaces the typed value: a phase with 4 pools is split over 4
            // mats whatever the numeric box shows.
            if (CheckBoxPoule.IsChecked.Value)
            {
                nbTapis = _phase.nbPoules;
            }

            // The first checked option wins; if neither the 0 nor the 1 option is checked, 2 is
            // used. Finale follows the same pattern.
            nbTableau = tableau0.IsChecked.Value ? 0 : (tableau1.IsChecked.Value ? 1 : 2);
            nbFinale = finale0.IsChecked.Value ? 0 : (finale1.IsChecked.Value ? 1 : 2);

            horaire = NumericHoraire.SelectedTime;

            // Both calls share one context, and the split is created before groups are assigned to
            // combats.
            using (JudoEntities entitie = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                _phase.CreerDecoupage(entitie, nbTapis, nbTableau, nbFinale, horaire);
                _phase.AffectationGroupeCombat(entitie, null);
            }

            // A true result is what makes the double-click handler in SuperGroupeControl refresh
            // the mat view.
            this.DialogResult = true;
            this.Close();

        }

        /// <summary>
        /// Keeps the mat count input disabled exactly while the pool box is checked, as the
        /// constructor does for pool phases.
        /// </summary>
        private void CheckBoxPoule_Click_1(object sender, RoutedEventArgs e)
        {
            if (CheckBoxPoule.IsChecked.Value)
            {
                LabelNbTapis.IsEnabled = false;
                NumericNbTapis.IsEnabled = false;
            }
            else
            {
                LabelNbTapis.IsEnabled = true;
                NumericNbTapis.IsEnabled = true;
            }
        }
    }
}
