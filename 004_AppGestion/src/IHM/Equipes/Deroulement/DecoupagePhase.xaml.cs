/*
 * Dialog for splitting a phase: a type 1 phase gets the pool option, and a type 2 phase gets the
 * table and final choices plus a mat count. On validation it writes the split and the fight-group
 * assignment through one database context, then closes with a true result. The constructor and the
 * checkbox handler keep one rule: while the pool box is checked the mat count is disabled, because
 * validation then ignores it.
 */
using static AppGestion.Controles.DialogControleur;
using AppGestion.noyau.model;
using System;
using System.Windows;

namespace AppGestion.IHM.Equipes.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour DecoupagePhase.xaml
    /// </summary>
    public partial class DecoupagePhase: Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Phase being split; it is set once by the constructor and used at validation, where its
        /// own methods receive the user's choices.
        /// </summary>
        private Phase _phase = null;

        public DecoupagePhase(Phase phase)
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
            _phase = phase;

            // The start time defaults to the current time of day and is passed unchanged, possibly
            // null, to CreerDecoupage.
            NumericHoraire.SelectedTime = DateTime.Now.TimeOfDay;

            // Any other typePhase value leaves the layout as the XAML defines it.
            if (_phase.typePhase == 1)
            {
                LabelTableau.Visibility = Visibility.Collapsed;
                GridTableau.Visibility = Visibility.Collapsed;
                LabelFinale.Visibility = Visibility.Collapsed;
                GridFinale.Visibility = Visibility.Collapsed;
                LabelPoule.Visibility = Visibility.Visible;
                gridPoule.Visibility = Visibility.Visible;
                CheckBoxPoule.Visibility = Visibility.Visible;
                LabelPoule1.Visibility = Visibility.Visible;
                CheckBoxPoule.IsChecked = true;
                LabelNbTapis.IsEnabled = false;
                NumericNbTapis.IsEnabled = false;
            }
            else if (_phase.typePhase == 2)
            {
                LabelTableau.Visibility = Visibility.Visible;
                GridTableau.Visibility = Visibility.Visible;
                LabelFinale.Visibility = Visibility.Visible;
                GridFinale.Visibility = Visibility.Visible;
                LabelPoule.Visibility = Visibility.Collapsed;
                gridPoule.Visibility = Visibility.Collapsed;
                CheckBoxPoule.Visibility = Visibility.Collapsed;
                LabelPoule1.Visibility = Visibility.Collapsed;
                CheckBoxPoule.IsChecked = false;
                LabelNbTapis.IsEnabled = true;
                NumericNbTapis.IsEnabled = true;
            }
        }

        private void ButValider_Click_1(object sender, RoutedEventArgs e)
        {
            // The count falls back to 0 when the control has no value. With the pool box checked
            // it is replaced by the phase's pool count, so 6 pools give nb = 6 whatever the
            // spinner shows.
            int nb = (int)(NumericNbTapis?.Value ?? 0);
            if (CheckBoxPoule.IsChecked.Value)
            {
                nb = _phase.nbPoules;
            }

            // Each radio group maps to 0, 1 or 2 by the first checked button; when neither of the
            // first two is checked the result is 2.
            int tableau = tableau0.IsChecked.Value ? 0 : (tableau1.IsChecked.Value ? 1 : 2);
            int finale = finale0.IsChecked.Value ? 0 : (finale1.IsChecked.Value ? 1 : 2);
            TimeSpan? time = NumericHoraire.SelectedTime;

            using (JudoEntities entities = new JudoEntities(DC.ChaineConnexion))
            {
                // The split is created before fight groups are assigned, and both calls use the
                // same context.
                _phase.CreerDecoupage(entities, nb, tableau, finale, time);
                _phase.AffectationGroupeCombat(entities, null);
            }

            // Only reached when both writes returned without an exception.
            DialogResult = true;
            Close();
        }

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
