/*
 * A WPF editor for one phase of a competition formula, either a pool phase (POULE) or a bracket
 * phase (TABLEAU), held in _phase and shown inside an EditFormule window. InitPhase pushes _phase
 * into the controls, and the event handlers push control changes back into _phase. Each handler
 * first snapshots _phase into _phase_tmp and then edits it. Only when Egale reports a difference
 * does it refresh the controls with InitPhase and report the phase to the window through
 * UpdatePhase. The handlers that change pool counts or qualifier numbers also call
 * UpdatePhaseSuiv, since those change nbSortants.
 */
using AppGestion.Controles;
using AppGestion.noyau;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Struct;

namespace AppGestion.IHM.Individuel.Epreuves.Formule
{
    /// <summary>
    /// Logique d'interaction pour EditPhase.xaml
    /// </summary>
    public partial class EditPhase : UserControl
    {
        /// <summary>
        /// Phase being edited; the handlers change it in place, and it is the object passed to the
        /// window's UpdatePhase and UpdatePhaseSuiv.
        /// </summary>
        ListPhaseStruct _phase = null;
        /// <summary>
        /// Copy of _phase taken at the start of each handler, used with Egale to decide whether
        /// anything changed and a refresh is needed.
        /// </summary>
        ListPhaseStruct _phase_tmp = null;

        /// <summary>
        /// Owning window; it receives phase updates and is asked for the preceding phase when pool
        /// ranking is enabled.
        /// </summary>
        EditFormule _window = null;

        /// <summary>
        /// _phase and _window are assigned before InitializeComponent, so any handler that runs
        /// while the XAML loads finds them set. InitPhase comes last because it needs the named
        /// controls.
        /// </summary>
        public EditPhase(ListPhaseStruct phase, EditFormule win)
        {
            _phase = phase;
            _window = win;

            InitializeComponent();

            InitPhase();
        }

        /// <summary>
        /// Replaces the edited phase and rebuilds every control from it; no window notification is
        /// sent from here.
        /// </summary>
        public void UpdatePhase(ListPhaseStruct phase)
        {
            _phase = phase;
            InitPhase();
        }

        /// <summary>
        /// Shows either the pool or the bracket controls depending on typePhase and loads their
        /// values from _phase. It may also adjust _phase itself (nbQualifiesMin, poule_classement).
        /// If setting values here raises events back into the handlers, they find _phase unchanged
        /// and stop at their Egale check.
        /// </summary>
        private void InitPhase()
        {
            if (_phase.typePhase == (int)TypePhaseEnum.POULE)
            {
                TypeSettings.Visibility = Visibility.Visible;

                PoulesHeader.Visibility = Visibility.Visible;
                PoulesSettings.Visibility = Visibility.Visible;

                TableauHeader.Visibility = Visibility.Collapsed;
                TableauSettings.Visibility = Visibility.Collapsed;
                BarrageSettings.Visibility = Visibility.Collapsed;

                tableau.IsChecked = false;
                poule.IsChecked = true;

                // The pool layout list is rebuilt on every refresh, so it follows the current
                // nbjudoka.
                initListPouleValid(_phase.nbjudoka);

                // Gets the full and incomplete pool sizes for this entrant and pool count; the
                // qualifier limits below use them, as a pool cannot qualify more judoka than it
                // holds.
                FormatPoules form = FormatPoules.GetFormatByPoule(_phase.nbjudoka, _phase.nbPoules);
                LabelNbQualifie1.Content = "Nombre de qualifiés par poule de " + form.tailleComplet.ToString() + " :";
                NumericNbQualifie1.Value = _phase.nbQualifiesMax;
                NumericNbQualifie1.Maximum = form.tailleComplet;

                // A second qualifier field is only needed when some pools are smaller than the
                // rest.
                if (form.nbpouIncomplet > 0)
                {
                    LabelNbQualifie2.Content = "Nombre de qualifiés par poule de " + form.taillenIncomplet.ToString() + " :";
                    NumericNbQualifie2.Value = _phase.nbQualifiesMin;
                    NumericNbQualifie2.Maximum = form.taillenIncomplet;
                    LabelNbQualifie2.Visibility = Visibility.Visible;
                    NumericNbQualifie2.Visibility = Visibility.Visible;
                }
                else
                {
                    LabelNbQualifie2.Visibility = Visibility.Hidden;
                    NumericNbQualifie2.Visibility = Visibility.Hidden;
                    // With only full-size pools the minimum follows the maximum, so the nbSortants
                    // formula (full × max + incomplete × min) still gives the right total.
                    _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                }

                // Reselects the layout whose total pool count matches nbPoules; when none matches,
                // FirstOrDefault returns null and nothing is selected.
                ListPoule.SelectedItem = ListPoule.ItemsSource.Cast<ListPouleStruct>().FirstOrDefault(o => o.nbPouleComplet + o.nbPouleIncomplet == _phase.nbPoules);

                // For the phase with ordre 1, pool ranking is forced off and its checkbox hidden;
                // nothing in this control sets it back to visible.
                if (_phase.ordre == 1)
                {
                    _phase.poule_classement = false;
                    PouleClassement.Visibility = Visibility.Collapsed;
                }
            }
            else if (_phase.typePhase == (int)TypePhaseEnum.TABLEAU)
            {
                TypeSettings.Visibility = Visibility.Visible;

                PoulesHeader.Visibility = Visibility.Collapsed;
                PoulesSettings.Visibility = Visibility.Collapsed;

                TableauHeader.Visibility = Visibility.Visible;
                TableauSettings.Visibility = Visibility.Visible;
                BarrageSettings.Visibility = Visibility.Visible;

                tableau.IsChecked = true;
                poule.IsChecked = false;

                // Repechage is encoded in the pair (niveauRepeches, niveauRepechage): Simple =
                // (1000,1), Double = (1000,2), Integrale = (1000,1000), Quart = (3,2). Any other
                // pair with niveauRepeches > 0 is Specifique, and niveauRepeches = 0 means no
                // repechage.
                Repechage.IsChecked = _phase.niveauRepeches > 0;
                if ((bool)Repechage.IsChecked)
                {
                    Simple.IsEnabled = true;
                    Double.IsEnabled = true;
                    Integrale.IsEnabled = true;
                    Quart.IsEnabled = true;
                    Specifique.IsEnabled = true;

                    Simple.IsChecked = _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1;
                    Double.IsChecked = (_phase.niveauRepeches == 1000 && _phase.niveauRepechage == 2);
                    Integrale.IsChecked = (_phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1000);
                    Quart.IsChecked = (_phase.niveauRepeches == 3 && _phase.niveauRepechage == 2);
                    // Specifique catches every remaining pair, for example (2,1) or (4,3).
                    Specifique.IsChecked = (bool)Repechage.IsChecked && (bool) !Simple.IsChecked && (bool) !Double.IsChecked && (bool) !Quart.IsChecked && (bool) !Integrale.IsChecked;
                }
                else
                {
                    Simple.IsEnabled = false;
                    Double.IsEnabled = false;
                    Integrale.IsEnabled = false;
                    Quart.IsEnabled = false;
                    Specifique.IsEnabled = false;

                    Simple.IsChecked = false;
                    Double.IsChecked = false;
                    Integrale.IsChecked = false;
                    Quart.IsChecked = false;
                    Specifique.IsChecked = false;
                }

                // The numeric level editors are only usable for Specifique; the presets fix both
                // values.
                RepechageNiveau.IsEnabled = _phase.niveauRepeches > 0 && (bool)Specifique.IsChecked;
                RepechageNiveauLabel.IsEnabled = _phase.niveauRepeches > 0 && (bool)Specifique.IsChecked;
                RepecheNiveau.IsEnabled = _phase.niveauRepeches > 0 && (bool)Specifique.IsChecked;
                RepecheNiveauLabel.IsEnabled = _phase.niveauRepeches > 0 && (bool)Specifique.IsChecked;

                Barrage3.IsChecked = _phase.barrage3;
                Barrage5.IsChecked = _phase.barrage5;
                Barrage7.IsChecked = _phase.barrage7;

                if (RepechageNiveau.IsEnabled)
                {
                    // The repechage level is bounded one below the repeches level, both derived
                    // from the entrant count through CalculeNiveau.
                    RepechageNiveau.Maximum = OutilsTirageCalcul.CalculeNiveau(_phase.nbjudoka) - 1;
                    RepecheNiveau.Maximum = OutilsTirageCalcul.CalculeNiveau(_phase.nbjudoka);
                    RepechageNiveau.Minimum = 0;
                    RepecheNiveau.Minimum = 0;
                    
                    // Stored values above the new bounds are shown clamped, e.g. a maximum of 4
                    // with niveauRepeches 6 displays 4.
                    RepechageNiveau.Value = Math.Min(RepechageNiveau.Maximum, _phase.niveauRepechage);
                    RepecheNiveau.Value = Math.Min(RepecheNiveau.Maximum, _phase.niveauRepeches);
                }

                // In a bracket there is a single qualifier count, bounded by the number of
                // entrants.
                LabelNbQualifie1.Content = "Nombre de qualifiés :";
                NumericNbQualifie1.Value = _phase.nbQualifiesMax;
                NumericNbQualifie1.Maximum = _phase.nbjudoka;

                LabelNbQualifie2.Visibility = Visibility.Hidden;
                NumericNbQualifie2.Visibility = Visibility.Hidden;
            }
        }

        private void RB_TypePhase_Checked(object sender, RoutedEventArgs e)
        {
            // Snapshot before changes; switching type resets the other type's settings, so the
            // comparison below detects the switch.
            _phase_tmp = _phase.Copy();

            if ((sender as RadioButton).Name == tableau.Name)
            {
                if (_phase.typePhase != (int)TypePhaseEnum.TABLEAU)
                {
                    poule.IsChecked = false;
                    _phase.typePhase = (int)TypePhaseEnum.TABLEAU;

                    // A bracket has no pools, so the pool fields are zeroed.
                    _phase.nbPoules = 0;
                    _phase.nbJudokaPoule = 0;
                }
            }
            else if ((sender as RadioButton).Name == poule.Name)
            {
                if (_phase.typePhase != (int)TypePhaseEnum.POULE)
                {
                    tableau.IsChecked = false;
                    _phase.typePhase = (int)TypePhaseEnum.POULE;

                    // Pools have no repechage or barrage, so those settings are cleared.
                    _phase.niveauRepeches = 0;
                    _phase.niveauRepechage = 0;
                    _phase.barrage3 = false;
                    _phase.barrage5 = false;
                    _phase.barrage7 = false;

                    // A default pool layout is computed straight away, so the pool controls have a
                    // pool count to select against.
                    FormatPoules form = FormatPoules.GetFormatByJudoka(_phase.nbjudoka, 3);
                    _phase.nbJudokaPoule = form.taillenIncomplet;
                    _phase.nbPoules = form.nbpouComplet + form.nbpouIncomplet;
                }
            }

            // Refresh and notify only on a real change; a radio button re-checked for the current
            // type does nothing.
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        private void CK_Barrage_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves the three barrage boxes and the pool-ranking box, told apart by
            // the sender's Name.
            _phase_tmp = _phase.Copy();

            if ((sender as CheckBox).Name == Barrage3.Name)
            {
                _phase.barrage3 = true;
            }
            else if ((sender as CheckBox).Name == Barrage5.Name)
            {
                _phase.barrage5 = true;
            }
            else if ((sender as CheckBox).Name == Barrage7.Name)
            {
                _phase.barrage7 = true;
            }
            else if ((sender as CheckBox).Name == PouleClassement.Name)
            {
                _phase.poule_classement = true;

                // The layout list is disabled even when the comparison below finds no change,
                // because this runs before it.
                ListPoule.IsEnabled = false;
                ListPhaseStruct PhasePrecedente = _window.GetPrecedent(_phase);
                if (PhasePrecedente != null)
                {
                    // In ranking mode the pool count is taken from the previous phase's
                    // nbQualifiesMax; without a previous phase nbPoules keeps its value.
                    _phase.nbPoules = PhasePrecedente.nbQualifiesMax;
                }
            }

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }
        private void CK_Barrage_Unchecked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            if ((sender as CheckBox).Name == Barrage3.Name)
            {
                _phase.barrage3 = false;
            }
            else if ((sender as CheckBox).Name == Barrage5.Name)
            {
                _phase.barrage5 = false;
            }
            else if ((sender as CheckBox).Name == Barrage7.Name)
            {
                _phase.barrage7 = false;
            }
            else if ((sender as CheckBox).Name == PouleClassement.Name)
            {
                _phase.poule_classement = false;
                ListPoule.IsEnabled = true;
                // Leaving ranking mode re-enables the list and selects its first layout, or
                // nothing if the list is empty.
                ListPoule.SelectedItem = ListPoule.ItemsSource.Cast<ListPouleStruct>().FirstOrDefault();
            }

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        private void CK_Rep_Checked(object sender, RoutedEventArgs e)
        {
            // Handles both the main Repechage box and the five preset boxes, which act as one
            // exclusive group.
            _phase_tmp = _phase.Copy();

            if ((sender as CheckBox).Name == Repechage.Name && _phase.niveauRepeches == 0)
            {
                // Turning repechage on from the off state seeds the pair (2,1), which InitPhase
                // shows as Specifique.
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
                InitPhase();
                _window.UpdatePhase(_phase);
            }
            else
            {
                // Only the sender stays checked, which keeps the five presets mutually exclusive.
                Simple.IsChecked = (sender as CheckBox).Name == Simple.Name;
                Double.IsChecked = (sender as CheckBox).Name == Double.Name;
                Quart.IsChecked = (sender as CheckBox).Name == Quart.Name;
                Integrale.IsChecked = (sender as CheckBox).Name == Integrale.Name;
                Specifique.IsChecked = (sender as CheckBox).Name == Specifique.Name;

                // Each preset writes its pair only when the current pair differs, so re-checking
                // the active preset leaves _phase equal to the snapshot.
                if ((sender as CheckBox).Name == Simple.Name && (_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 1))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 1;
                }
                else if ((sender as CheckBox).Name == Double.Name && (_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 2))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 2;
                }
                else if ((sender as CheckBox).Name == Quart.Name && (_phase.niveauRepeches != 3 || _phase.niveauRepechage != 2))
                {
                    _phase.niveauRepeches = 3;
                    _phase.niveauRepechage = 2;
                }
                else if ((sender as CheckBox).Name == Integrale.Name && (_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 1000))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 1000;
                }
                else if ((sender as CheckBox).Name == Specifique.Name)
                {
                    // Specifique always starts from (2,1); the numeric level editors then adjust
                    // it.
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage = 1;
                }

                if (!_phase.Egale(_phase_tmp))
                {
                    InitPhase();
                    _window.UpdatePhase(_phase);
                }
            }
        }
        private void CK_Rep_Unchecked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            if ((sender as CheckBox).Name == Repechage.Name && _phase.niveauRepeches != 0)
            {
                // Turning repechage off clears both levels; niveauRepeches 0 is what InitPhase
                // reads as off.
                _phase.niveauRepeches = 0;
                _phase.niveauRepechage = 0;
            }
            else if ((sender as CheckBox).Name == Simple.Name && _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1)
            {
                // Unchecking a preset only acts when that preset's pair is the current one, and
                // then falls back to (2,1), i.e. Specifique, so repechage stays on.
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
            }
            else if ((sender as CheckBox).Name == Double.Name && _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 2)
            {
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
            }
            else if ((sender as CheckBox).Name == Quart.Name && _phase.niveauRepeches == 3 && _phase.niveauRepechage == 2)
            {
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
            }
            else if ((sender as CheckBox).Name == Integrale.Name && _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1000)
            {
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
            }
            else if ((sender as CheckBox).Name == Specifique.Name && _phase.niveauRepeches != 0)
            {
                // Unchecking Specifique while repechage is on switches to the Double pair
                // (1000,2).
                _phase.niveauRepeches = 1000;
                _phase.niveauRepechage = 2;
            }

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        private void CK_LinkTab_Checked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            // link_tab is only stored and reported; no control state here depends on it.
            _phase.link_tab = true;

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }
        private void CK_LinkTab_Unchecked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            _phase.link_tab = false;

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        private void ListPoule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            // A null selection, e.g. after the list is rebuilt with no match, changes nothing.
            if (ListPoule.SelectedItem != null)
            {
                ListPouleStruct poules = (ListPouleStruct)ListPoule.SelectedItem;
                _phase.nbPoules = poules.nbPouleComplet + poules.nbPouleIncomplet;
                // nbJudokaPoule takes the smaller pool size (nbJudokaMin) of the layout.
                _phase.nbJudokaPoule = poules.nbJudokaMin;
                // Qualifier counts are clamped to the new pool sizes, e.g. a maximum of 5 with
                // pools of 4 becomes 4.
                _phase.nbQualifiesMax = Math.Min(_phase.nbQualifiesMax, poules.nbJudokaMax);
                _phase.nbQualifiesMin = Math.Min(_phase.nbQualifiesMin, poules.nbJudokaMin);
                // Outgoing judoka: 3 full pools and 1 incomplete pool with max 2 and min 1 give
                // 3×2 + 1×1 = 7.
                _phase.nbSortants = poules.nbPouleComplet * _phase.nbQualifiesMax + poules.nbPouleIncomplet * _phase.nbQualifiesMin;
            }

            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                // The next phase is updated with the new nbSortants before this phase is reported.
                _window.UpdatePhaseSuiv(_phase);
                _window.UpdatePhase(_phase);
            }
        }

        private void NumericNbQualifie_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            // For pools, changes are ignored while no pool layout is selected. The selected layout
            // is needed for the pool counts used below.
            if (ListPoule.SelectedItem != null || _phase.typePhase == (int)TypePhaseEnum.TABLEAU)
            {
                // For a bracket this can be null; it is only dereferenced in the POULE branch
                // below.
                ListPouleStruct poules = (ListPouleStruct)ListPoule.SelectedItem;

                // The control value is cast to int, dropping any fraction, and the sender's Name
                // decides which limit it sets.
                if ((sender as RadNumericUpDown).Name == NumericNbQualifie1.Name && _phase.nbQualifiesMax != (int)e.NewValue.Value)
                {
                    _phase.nbQualifiesMax = (int)e.NewValue.Value;
                }
                else if ((sender as RadNumericUpDown).Name == NumericNbQualifie2.Name && _phase.nbQualifiesMin != (int)e.NewValue.Value)
                {
                    _phase.nbQualifiesMin = (int)e.NewValue.Value;
                }

                if (!_phase.Egale(_phase_tmp))
                {
                    if (_phase.typePhase == (int)TypePhaseEnum.TABLEAU)
                    {
                        // A bracket has one qualifier count, so the outgoing count and the minimum
                        // both equal the maximum.
                        _phase.nbSortants = _phase.nbQualifiesMax;
                        _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                    }
                    else if (_phase.typePhase == (int)TypePhaseEnum.POULE)
                    {
                        // With no incomplete pools the minimum follows the maximum, as in
                        // InitPhase.
                        if (poules.nbPouleIncomplet == 0)
                        {
                            _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                        }
                        // Same total as in ListPoule_SelectionChanged, e.g. 2 full pools and 2
                        // incomplete pools with max 3 and min 2 give 2×3 + 2×2 = 10.
                        _phase.nbSortants = poules.nbPouleComplet * _phase.nbQualifiesMax + poules.nbPouleIncomplet * _phase.nbQualifiesMin;
                    }
                    // The next phase is updated before the controls are refreshed and the window
                    // is told about this phase.
                    _window.UpdatePhaseSuiv(_phase);

                    InitPhase();

                    _window.UpdatePhase(_phase);
                }
            }
        }

        private void RepechageNiveau_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            // Change detection compares the new integer value directly with the stored one,
            // without Egale.
            if (_phase.niveauRepechage != (int)e.NewValue.Value)
            {
                _phase.niveauRepechage = (int)e.NewValue.Value;
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }
        private void RepecheNiveau_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            if (_phase.niveauRepeches != (int)e.NewValue.Value)
            {
                _phase.niveauRepeches = (int)e.NewValue.Value;
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Builds the list of pool layouts offered for nbJudoka by stepping valModifier from 1
        /// upward and keeping the layouts that pass the checks. The result is then grouped by pool
        /// sizes for display.
        /// </summary>
        private void initListPouleValid(int nbJudoka)
        {
            List<ListPouleStruct> list = new List<ListPouleStruct>();
            FormatPoules form = new FormatPoules();
            int valModifier = 1;
            // First calculation, so the loop condition has values to test.
            form.CalculeTaillePoules(nbJudoka, valModifier);
            // The loop continues while full pools hold at least 2 judoka, or while there is
            // exactly one full pool of 1.
            while (form.tailleComplet >= 2 || (form.tailleComplet == 1 && form.nbpouComplet == 1))
            {
                // Recomputed for the current valModifier; on the first pass this repeats the call
                // above.
                form.CalculeTaillePoules(nbJudoka, valModifier);
                bool ok = true;
                // Kept layouts have full pools of 2 to 8 judoka, and any incomplete pools hold at
                // least 2.
                ok = ok && form.tailleComplet > 1;
                ok = ok && (form.taillenIncomplet >= 2 || form.nbpouIncomplet == 0);
                ok = ok && (form.tailleComplet <= 8);
                ok = ok && (!(DialogControleur.DC.competition.IsOfficielle() && valModifier % 2 == 0) || (!(valModifier == 1)));
                if (ok)
                {
                    // For 3 pools of 4 and 1 of 3 the texts are "POULES DE 3 OU 4 JUDOKA", "4
                    // poules" and "3 poules de 4 judoka et 1 poules de 3 judoka.".
                    list.Add(new ListPouleStruct()
                    {
                        nbPouleComplet = form.nbpouComplet,
                        nbPouleIncomplet = form.nbpouIncomplet,
                        nbJudokaMax = form.tailleComplet,
                        nbJudokaMin = form.taillenIncomplet,
                        nbJudokaGroup = "POULES DE " + ((form.nbpouIncomplet != 0) ? form.taillenIncomplet.ToString() + " OU " : "") + form.tailleComplet.ToString() + " JUDOKA",
                        nbPouleText = (form.nbpouIncomplet + form.nbpouComplet).ToString() + " poules",
                        Description = form.nbpouComplet.ToString() + " poules de " + form.tailleComplet.ToString() + " judoka" + (form.nbpouIncomplet > 0 ? " et " + form.nbpouIncomplet.ToString() + " poules de " + form.taillenIncomplet.ToString() + " judoka." : "")
                    });
                }
                // valModifier is incremented every pass, whether or not the layout was kept.
                valModifier++;
            }
            ListPoule.ItemsSource = list;
            // Grouping the default view by nbJudokaGroup puts layouts with the same pool sizes
            // under one header; Clear then Add leaves exactly one grouping.
            CollectionView valeursGroupees = (CollectionView)CollectionViewSource.GetDefaultView(ListPoule.ItemsSource);
            valeursGroupees.GroupDescriptions.Clear();
            PropertyGroupDescription groupe = new PropertyGroupDescription("nbJudokaGroup");
            valeursGroupees.GroupDescriptions.Add(groupe);
        }
    }
}
