/*
 * Dialog that collects the settings for cutting a phase into a découpage and then writes it to the
 * database. The constructor adapts the form to the phase type. The pool check box decides whether
 * the tapis count is typed in or taken from the phase. The validate handler reads every input,
 * runs CreerDecoupage and AffectationGroupeCombat in one data context, and closes with a true
 * dialog result.
 */
using System;
using System.Windows;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour DecoupagePhase.xaml
    /// </summary>
    public partial class DecoupagePhase : RadWindow
    {
        /// <summary>
        /// Set once by the constructor and read again on validation, where both database calls act
        /// on it.
        /// </summary>
        private Phase _phase = null;

        public DecoupagePhase(Phase phase) : base()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            _phase = phase;

            // The time picker starts at the current time of day, so validating without touching it
            // passes the current time as horaire.
            NumericHoraire.SelectedTime = (DateTime.Now.TimeOfDay);
            // Only Poule and Tableau phases reconfigure the form; any other typePhase keeps the
            // visibility and enabled states from the XAML.
            if (_phase.typePhase == (int)Phase.TypePhase.Poule)
            {
                LabelTableau.Visibility = Visibility.Collapsed;
                GridTableau.Visibility   = Visibility.Collapsed;
                LabelFinale.Visibility   = Visibility.Collapsed;
                GridFinale.Visibility    = Visibility.Collapsed;

                LabelPoule.Visibility     = Visibility.Visible;
                gridPoule.Visibility      = Visibility.Visible;
                CheckBoxPoule.Visibility  = Visibility.Visible;
                LabelPoule1.Visibility    = Visibility.Visible;
                // For pools the box starts checked, so the tapis count is disabled and, on
                // validation, replaced by the phase's nbPoules.
                CheckBoxPoule.IsChecked   = true;
                LabelNbTapis.IsEnabled    = false;
                NumericNbTapis.IsEnabled   = false;
            }
            else if (_phase.typePhase == (int)Phase.TypePhase.Tableau)
            {
                LabelTableau.Visibility = Visibility.Visible;
                GridTableau.Visibility   = Visibility.Visible;
                LabelFinale.Visibility   = Visibility.Visible;
                GridFinale.Visibility    = Visibility.Visible;

                LabelPoule.Visibility     = Visibility.Collapsed;
                gridPoule.Visibility      = Visibility.Collapsed;
                CheckBoxPoule.Visibility  = Visibility.Collapsed;
                LabelPoule1.Visibility    = Visibility.Collapsed;
                // Tableau phases hide and uncheck the pool box, so validation uses the typed tapis
                // count.
                CheckBoxPoule.IsChecked   = false;
                LabelNbTapis.IsEnabled    = true;
                NumericNbTapis.IsEnabled   = true;
            }
        }

        private void ButValider_Click_1(object sender, RoutedEventArgs e)
        {
            int nbTapis = 0;
            int typeTableau = 0;
            int typeFinale = 0;
            TimeSpan? horaire;

            // A cleared numeric field counts as 0 tapis.
            nbTapis = NumericNbTapis.Value == null ? 0 : (int)NumericNbTapis.Value;
            if (CheckBoxPoule.IsChecked.Value)
            {
                nbTapis = _phase.nbPoules;
            }
            // Each option group maps to the first checked button. With tableau0 unchecked and
            // tableau1 checked, typeTableau is 1. With neither checked it falls through to 2.
            typeTableau = tableau0.IsChecked.Value ? 0 : tableau1.IsChecked.Value ? 1 : 2;
            typeFinale  = finale0.IsChecked.Value ? 0 : finale1.IsChecked.Value ? 1 : 2;
            horaire = NumericHoraire.SelectedTime;

            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Both calls share one context, and the découpage is created before
                // AffectationGroupeCombat runs; null is passed as its second argument.
                _phase.CreerDecoupage(ctx, nbTapis, typeTableau, typeFinale, horaire);
                _phase.AffectationGroupeCombat(ctx, null);
            }
            // Reached only if neither database call throws.
            DialogResult = true;
            Close();
        }

        private void CheckBoxPoule_Click_1(object sender, RoutedEventArgs e)
        {
            // When checked, the tapis count comes from the phase's pool count, so manual entry is
            // disabled; unchecking re-enables it.
            if (CheckBoxPoule.IsChecked.Value)
            {
                LabelNbTapis.IsEnabled = false;
                NumericNbTapis.IsEnabled  = false;
            }
            else
            {
                LabelNbTapis.IsEnabled = true;
                NumericNbTapis.IsEnabled  = true;
            }
        }
    }
}
