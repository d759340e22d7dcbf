/*
 * Edits one phase of a competition formula, either pools (typePhase 1) or a bracket (typePhase 2),
 * by keeping a ListPhaseStruct and its controls in step. InitPhase pushes the phase into the
 * controls: it shows the pool or bracket settings, rebuilds the list of possible pool layouts, and
 * sets the qualifier counts, repechage options and barrage boxes. Each event handler copies the
 * phase and changes it according to the control that fired. When Egale then reports a difference,
 * the handler reruns InitPhase and passes the phase to the owning EditFormule through UpdatePhase,
 * and also through UpdatePhaseSuiv where nbSortants may have changed. Because InitPhase writes
 * IsChecked, SelectedItem and Value back to the controls, a handler can run again for a change it
 * caused itself; once there is nothing left to change, the comparison ends that chain.
 */
using AppGestion.Controles;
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
using Tools;
using Tools.Struct;

namespace AppGestion.IHM.Equipes.Epreuves.Formule
{
    /// <summary>
    /// Logique d'interaction pour EditPhase.xaml
    /// </summary>
    public partial class EditPhase : UserControl
    {
        /// <summary>
        /// The phase being edited. Handlers change it in place and pass the same object to the
        /// window.
        /// </summary>
        private ListPhaseStruct _phase = null;
        /// <summary>
        /// Snapshot taken at the start of a handler and compared with Egale afterwards. It is a
        /// single shared field, so a handler raised from inside another handler replaces it.
        /// </summary>
        private ListPhaseStruct _phase_tmp = null;
        /// <summary>
        /// Owning editor. It is told of every change and is asked for the preceding phase when
        /// classification pools are switched on.
        /// </summary>
        private EditFormule _window = null;
        /// <summary>
        /// Both fields are set before InitializeComponent, so a handler that runs while the markup
        /// loads finds them set. InitPhase then fills the controls.
        /// </summary>
        public EditPhase(ListPhaseStruct phase, EditFormule win)
        {
            this._phase = phase;
            _window = win;
            InitializeComponent();
            InitPhase();
        }

        /// <summary>
        /// Replaces the edited phase from outside and refreshes the controls. It does not call back
        /// into the window, so a change pushed in by EditFormule is not echoed back to it.
        /// </summary>
        public void UpdatePhase(ListPhaseStruct phase)
        {
            this._phase = phase;
            InitPhase();
        }


        /// <summary>
        /// Brings every control in line with _phase. Only typePhase 1 and 2 are handled; any other
        /// value leaves the controls as they are. It can also write to _phase: it forces equal
        /// qualifier counts when there are no incomplete pools, and it clears poule_classement for
        /// the first phase.
        /// </summary>
        private void InitPhase()
        {
            if (_phase.typePhase == 1)
            {
                TypeSettings.Visibility = Visibility.Visible;
                PoulesHeader.Visibility = Visibility.Visible;
                PoulesSettings.Visibility = Visibility.Visible;
                TableauHeader.Visibility = Visibility.Collapsed;
                TableauSettings.Visibility = Visibility.Collapsed;
                BarrageSettings.Visibility = Visibility.Collapsed;

                // Setting both radio buttons can raise RB_TypePhase_Checked, which changes nothing
                // here because the type already matches.
                tableau.IsChecked = false;
                poule.IsChecked = true;
                // The layout list is rebuilt from the team count on every refresh, which drops the
                // old selection; the selection is restored from nbPoules further down.
                initListPouleValid(_phase.nbjudoka);
                FormatPoules format = FormatPoules.GetFormatByPoule(_phase.nbjudoka, _phase.nbPoules);
                // The labels show the pool sizes of the current layout, and each qualifier count
                // is capped at the size of its pool.
                LabelNbQualifie1.Content = "Nombre de qualifiés par poule de " + format.tailleComplet.ToString() + " :";
                NumericNbQualifie1.Value = _phase.nbQualifiesMax;
                NumericNbQualifie1.Maximum = format.tailleComplet;

                // Incomplete pools get their own qualifier count, nbQualifiesMin. Without
                // incomplete pools the second field is hidden.
                if (format.nbpouIncomplet > 0)
                {
                    LabelNbQualifie2.Content = "Nombre de qualifiés par poule de " + format.taillenIncomplet.ToString() + " :";
                    NumericNbQualifie2.Value = _phase.nbQualifiesMin;
                    NumericNbQualifie2.Maximum = format.taillenIncomplet;
                    LabelNbQualifie2.Visibility = Visibility.Visible;
                    NumericNbQualifie2.Visibility = Visibility.Visible;
                }
                else
                {
                    LabelNbQualifie2.Visibility = Visibility.Hidden;
                    NumericNbQualifie2.Visibility = Visibility.Hidden;
                    // Keeping Min equal to Max makes complete and incomplete pools count alike in
                    // the nbSortants formula.
                    _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                }
                // Selects the first layout whose total pool count equals nbPoules, or nothing if
                // none matches. A new selection can raise ListPoule_SelectionChanged, which
                // recomputes the pool size, the qualifier caps and nbSortants.
                ListPoule.SelectedItem = ListPoule.ItemsSource.Cast<ListPouleStruct>().FirstOrDefault(o => o.nbPouleComplet + o.nbPouleIncomplet == _phase.nbPoules);
                // The phase with ordre 1 cannot consist of classification pools, so the option is
                // cleared and its checkbox hidden.
                if (_phase.ordre == 1)
                {
                    _phase.poule_classement = false;
                    PouleClassement.Visibility = Visibility.Collapsed;
                }
            }
            else if (_phase.typePhase == 2)
            {
                TypeSettings.Visibility = Visibility.Visible;
                PoulesHeader.Visibility = Visibility.Collapsed;
                PoulesSettings.Visibility = Visibility.Collapsed;
                TableauHeader.Visibility = Visibility.Visible;
                TableauSettings.Visibility = Visibility.Visible;
                BarrageSettings.Visibility = Visibility.Visible;

                tableau.IsChecked = true;
                poule.IsChecked = false;

                // Repechage counts as on whenever niveauRepeches is positive. The five option
                // boxes are enabled only in that case.
                Repechage.IsChecked = _phase.niveauRepeches > 0;

                if (Repechage.IsChecked == true)
                {
                    Simple.IsEnabled = true;
                    Double.IsEnabled = true;
                    Integrale.IsEnabled = true;
                    Quart.IsEnabled = true;
                    Specifique.IsEnabled = true;

                    // Each preset is a fixed pair (niveauRepeches, niveauRepechage): Simple
                    // (1000,1), Double (1000,2), Integrale (1000,1000) and Quart (3,2). Any other
                    // pair with repechage on is shown as Specifique, for example the default pair
                    // (2,1).
                    Simple.IsChecked = _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1;
                    Double.IsChecked = _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 2;
                    Integrale.IsChecked = _phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1000;
                    Quart.IsChecked = _phase.niveauRepeches == 3 && _phase.niveauRepechage == 2;
                    Specifique.IsChecked = Repechage.IsChecked == true && Simple.IsChecked != true && Double.IsChecked != true
                                                                        && Quart.IsChecked != true && Integrale.IsChecked != true;
                }
                else
                {
                    // With repechage off, every option is disabled and unticked. The resulting
                    // Unchecked handlers find niveauRepeches at 0 and leave the phase alone.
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

                // The two level fields can be edited only when Specifique is ticked.
                RepechageNiveau.IsEnabled = _phase.niveauRepeches > 0 && Specifique.IsChecked == true;
                RepechageNiveauLabel.IsEnabled = _phase.niveauRepeches > 0 && Specifique.IsChecked == true;
                RepecheNiveau.IsEnabled = _phase.niveauRepeches > 0 && Specifique.IsChecked == true;
                RepecheNiveauLabel.IsEnabled = _phase.niveauRepeches > 0 && Specifique.IsChecked == true;

                Barrage3.IsChecked = _phase.barrage3;
                Barrage5.IsChecked = _phase.barrage5;
                Barrage7.IsChecked = _phase.barrage7;

                // The ranges come from OutilsTirageCalcul.CalculeNiveau of the team count, with
                // the repechage level allowed one less than the repeche level. Stored values above
                // a range are shown clamped to its maximum.
                if (RepechageNiveau.IsEnabled)
                {
                    RepechageNiveau.Maximum = OutilsTirageCalcul.CalculeNiveau(_phase.nbjudoka) - 1;
                    RepecheNiveau.Maximum = OutilsTirageCalcul.CalculeNiveau(_phase.nbjudoka);
                    RepechageNiveau.Minimum = 0;
                    RepecheNiveau.Minimum = 0;
                    RepechageNiveau.Value = Math.Min(RepechageNiveau.Maximum, _phase.niveauRepechage);
                    RepecheNiveau.Value = Math.Min(RepecheNiveau.Maximum, _phase.niveauRepeches);
                }
                // A bracket has a single qualifier count, bounded by the number of teams, so the
                // second field is hidden.
                LabelNbQualifie1.Content = "Nombre de qualifiés :";
                NumericNbQualifie1.Value = _phase.nbQualifiesMax;
                NumericNbQualifie1.Maximum = _phase.nbjudoka;
                LabelNbQualifie2.Visibility = Visibility.Hidden;
                NumericNbQualifie2.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Runs for both type radio buttons. Switching to a bracket clears the pool counts;
        /// switching to pools clears repechage and barrages and picks a default layout. Checking
        /// the type that is already set changes nothing, so the refresh is skipped.
        /// </summary>
        private void RB_TypePhase_Checked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            if(((RadioButton)sender).Name == tableau.Name && _phase.typePhase != 2)
            {
                poule.IsChecked = false;
                _phase.typePhase = 2;   // tableau
                _phase.nbPoules = 0;
                _phase.nbJudokaPoule = 0;
            }
            else if (((RadioButton)sender).Name == poule.Name && _phase.typePhase != 1)
            {
                tableau.IsChecked = false;
                _phase.typePhase = 1;   // poule
                _phase.niveauRepeches = 0;
                _phase.niveauRepechage = 0;
                _phase.barrage3 = false;
                _phase.barrage5 = false;
                _phase.barrage7 = false;
                // The default layout comes from FormatPoules.GetFormatByJudoka with 3 as its
                // second argument. nbPoules becomes the number of complete plus incomplete pools,
                // and nbJudokaPoule the size of the incomplete pools.
                FormatPoules poule = FormatPoules.GetFormatByJudoka(_phase.nbjudoka, 3);
                _phase.nbJudokaPoule = poule.taillenIncomplet;
                _phase.nbPoules = poule.nbpouComplet + poule.nbpouIncomplet;
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Shared Checked handler for the three barrage boxes and the classification-pool box,
        /// which it tells apart by control name.
        /// </summary>
        private void CK_Barrage_Checked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            // true
            if (((CheckBox)sender).Name == Barrage3.Name)
            {
                _phase.barrage3 = true;
            }
            else if (((CheckBox)sender).Name == Barrage5.Name)
            {
                _phase.barrage5 = true;
            }
            else if (((CheckBox)sender).Name == Barrage7.Name)
            {
                _phase.barrage7 = true;
            }
            else if (((CheckBox)sender).Name == PouleClassement.Name)
            {
                // With classification pools, the pool count is not chosen from the list: the
                // layout list is disabled and nbPoules takes the preceding phase's nbQualifiesMax.
                // If GetPrecedent returns null, nbPoules keeps its value.
                _phase.poule_classement = true;
                ListPoule.IsEnabled = false;
                ListPhaseStruct phase = _window.GetPrecedent(_phase);
                if (phase != null)
                {
                    _phase.nbPoules = phase.nbQualifiesMax;
                }
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Counterpart of CK_Barrage_Checked for unticking the same four boxes.
        /// </summary>
        private void CK_Barrage_Unchecked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            // false
            if (((CheckBox)sender).Name == Barrage3.Name)
            {
                _phase.barrage3 = false;
            }
            else if (((CheckBox)sender).Name == Barrage5.Name)
            {
                _phase.barrage5 = false;
            }
            else if (((CheckBox)sender).Name == Barrage7.Name)
            {
                _phase.barrage7 = false;
            }
            else if (((CheckBox)sender).Name == PouleClassement.Name)
            {
                _phase.poule_classement = false;
                // Turning classification pools off re-enables the list and selects its first
                // layout. That selection can run ListPoule_SelectionChanged, which sets nbPoules
                // and nbSortants from the layout before this handler compares its snapshot.
                ListPoule.IsEnabled = true;
                ListPoule.SelectedItem = ListPoule.ItemsSource.Cast<ListPouleStruct>().FirstOrDefault();
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Shared Checked handler for the Repechage box and the five option boxes. A preset writes
        /// its pair only when the phase does not already hold it, so ticks made by InitPhase cause
        /// no second update.
        /// </summary>
        private void CK_Rep_Checked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            if (((CheckBox)sender).Name == Repechage.Name)
            {
                // Turning repechage on keeps any existing level pair. Starting from 0, it uses
                // (2,1), which InitPhase shows as Specifique.
                if (_phase.niveauRepeches == 0)
                {
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage = 1;
                }
            }
            else if (((CheckBox)sender).Name == Simple.Name)
            {
                if ((_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 1))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 1;
                }
            }
            else if (((CheckBox)sender).Name == Double.Name)
            {
                if ((_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 2))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 2;
                }
            }
            else if (((CheckBox)sender).Name == Quart.Name)
            {
                if ((_phase.niveauRepeches != 3 || _phase.niveauRepechage != 2))
                {
                    _phase.niveauRepeches = 3;
                    _phase.niveauRepechage = 2;
                }
            }
            else if (((CheckBox)sender).Name == Integrale.Name)
            {
                if ((_phase.niveauRepeches != 1000 || _phase.niveauRepechage != 1000))
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 1000;
                }
            }
            else if (((CheckBox)sender).Name == Specifique.Name)
            {
                // Ticking Specifique always resets the levels to (2,1), the pair that matches no
                // preset.
                _phase.niveauRepeches = 2;
                _phase.niveauRepechage = 1;
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Unticking a preset acts only when the phase still holds that preset's pair, and then
        /// falls back to (2,1). Example: going from Simple to Double, the Double handler sets
        /// (1000,2); InitPhase then unticks Simple, whose check sees (1000,2) rather than (1000,1)
        /// and does nothing.
        /// </summary>
        private void CK_Rep_Unchecked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            if (((CheckBox)sender).Name == Repechage.Name)
            {
                // Zeroing both levels is what InitPhase reads as repechage turned off.
                if (_phase.niveauRepeches != 0)
                {
                    _phase.niveauRepeches = 0;
                    _phase.niveauRepechage = 0;
                }
            }
            else if (((CheckBox)sender).Name == Simple.Name)
            {
                if (_phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1)
                {
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage = 1;
                }
            }
            else if (((CheckBox)sender).Name == Double.Name)
            {
                if (_phase.niveauRepeches == 1000 && _phase.niveauRepechage == 2)
                {
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage  = 1;
                }
            }
            else if (((CheckBox)sender).Name == Quart.Name)
            {
                if (_phase.niveauRepeches == 3 && _phase.niveauRepechage == 2)
                {
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage = 1;
                }
            }
            else if (((CheckBox)sender).Name == Integrale.Name)
            {
                if (_phase.niveauRepeches == 1000 && _phase.niveauRepechage == 1000)
                {
                    _phase.niveauRepeches = 2;
                    _phase.niveauRepechage = 1;
                }
            }
            else if (((CheckBox)sender).Name == Specifique.Name)
            {
                // Unticking Specifique moves to the Double preset, unless repechage as a whole was
                // just turned off (niveauRepeches is 0) or another preset was just chosen.
                if (_phase.niveauRepeches != 0 && Simple.IsChecked != true && Quart.IsChecked != true
                    && Integrale.IsChecked != true && Double.IsChecked != true)
                {
                    _phase.niveauRepeches = 1000;
                    _phase.niveauRepechage = 2;
                }
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// link_tab follows the box, and the refresh runs only if the value actually changed.
        /// </summary>
        private void CK_LinkTab_Checked(object sender, RoutedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            _phase.link_tab = true;
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Counterpart that clears link_tab, with the same change check.
        /// </summary>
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

        /// <summary>
        /// Applies the chosen pool layout. nbPoules becomes its total pool count and nbJudokaPoule
        /// its incomplete pool size, and each qualifier count is capped at its pool size. Example:
        /// 2 pools of 4 and 1 pool of 3, with Max 2 and Min 1, give nbSortants 2*2 + 1*1 = 5.
        /// </summary>
        private void ListPoule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            // When no item is selected, the phase is left unchanged.
            if(ListPoule.SelectedItem != null)
            {
                ListPouleStruct poule = (ListPouleStruct)ListPoule.SelectedItem;
                _phase.nbPoules = poule.nbPouleComplet + poule.nbPouleIncomplet;
                _phase.nbJudokaPoule = poule.nbJudokaMin;
                _phase.nbQualifiesMax = Math.Min(_phase.nbQualifiesMax, poule.nbJudokaMax);
                _phase.nbQualifiesMin = Math.Min(_phase.nbQualifiesMin, poule.nbJudokaMin);
                _phase.nbSortants = poule.nbPouleComplet * _phase.nbQualifiesMax + poule.nbPouleIncomplet * _phase.nbQualifiesMin;
            }
            if (!_phase.Egale(_phase_tmp))
            {
                InitPhase();
                _window.UpdatePhaseSuiv(_phase);
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Handles both qualifier fields. The new value is cast to int and stored in Max or Min
        /// according to the sender's name. nbSortants is then rebuilt from it before the window and
        /// the controls are refreshed.
        /// </summary>
        private void NumericNbQualifie_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();
            // Without a selected pool layout the values are ignored for pools. Brackets do not
            // use the pool layout, so ListPoule may hold no selection there.
            if (ListPoule.SelectedItem != null || _phase.typePhase == 2)
            {
                ListPouleStruct poule = ListPoule.SelectedItem != null ? (ListPouleStruct)ListPoule.SelectedItem : new ListPouleStruct();

                if ((sender as RadNumericUpDown).Name == NumericNbQualifie1.Name && _phase.nbQualifiesMax != (int)e.NewValue.Value)
                {
                    _phase.nbQualifiesMax = (int)e.NewValue.Value ;
                }
                else if ((sender as RadNumericUpDown).Name == NumericNbQualifie2.Name && _phase.nbQualifiesMin != (int)e.NewValue.Value)
                {
                    _phase.nbQualifiesMin = (int)e.NewValue.Value;
                }
                if (!_phase.Egale(_phase_tmp))
                {
                    // A bracket has a single count, so nbSortants equals Max and Min is kept equal
                    // to it.
                    if (_phase.typePhase == 2)
                    {
                        _phase.nbSortants = _phase.nbQualifiesMax;
                        _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                    }
                    else if (_phase.typePhase == 1)
                    {
                        // For pools without incomplete pools, Min follows Max. nbSortants is then
                        // complete pools × Max + incomplete pools × Min; for example, 3 complete
                        // pools with Max 2 give 6.
                        if (poule.nbPouleIncomplet == 0)
                        {
                            _phase.nbQualifiesMin = _phase.nbQualifiesMax;
                        }
                        _phase.nbSortants = poule.nbPouleComplet * _phase.nbQualifiesMax + poule.nbPouleIncomplet * _phase.nbQualifiesMin;
                    }
                    _window.UpdatePhaseSuiv(_phase);
                    InitPhase();
                    _window.UpdatePhase(_phase);
                }
            }
        }

        /// <summary>
        /// Stores the repechage level from its field. There is no Egale check here; comparing with
        /// the stored value is what stops the chain when InitPhase writes the same value back. If
        /// InitPhase shows a clamped value and the control reports it, that clamped value becomes
        /// the phase's level.
        /// </summary>
        private void RepechageNiveau_ValueChanged(object sender, RadRangeBaseValueChangedEventArgs e)
        {
            _phase_tmp = _phase.Copy();

            if (_phase.niveauRepechage != (int)e.NewValue.Value)
            {
                _phase.niveauRepechage = (int)e.NewValue.Value;
                InitPhase();
                _window.UpdatePhase(_phase);
            }
        }

        /// <summary>
        /// Same as RepechageNiveau_ValueChanged, but for niveauRepeches, whose field allows one
        /// level more.
        /// </summary>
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
        /// Lists the pool layouts for nbJudoka teams by trying 1, 2, 3 and more pools through
        /// FormatPoules.CalculeTaillePoules. It binds them to ListPoule, grouped by their size
        /// label.
        /// </summary>
        private void initListPouleValid(int nbJudoka)
        {
            List<ListPouleStruct> lvs = new List<ListPouleStruct>();
            FormatPoules pf = new FormatPoules();

            int v = 1;
            pf.CalculeTaillePoules(nbJudoka, v);
            // The test reads the layout of the count just tried. The loop therefore ends after the
            // first count whose complete pools fall below two teams, except for a lone pool of
            // one. The body recomputes the same count before filtering it.
            while (pf.tailleComplet >= 2 || (pf.tailleComplet == 1 && pf.nbpouComplet == 1))
            {
                pf.CalculeTaillePoules(nbJudoka, v);
                bool logique = true;
                // Kept layouts have complete pools of 2 to 8 teams, and incomplete pools, if any,
                // of at least 2.
                logique = logique && pf.tailleComplet > 1;
                logique = logique && (pf.taillenIncomplet >= 2 || pf.nbpouIncomplet == 0);
                logique = logique && pf.tailleComplet <= 8;
                logique = logique && !(DialogControleur.DC.competition.IsOfficielle() && v % 2 == 0 && v == 1);
                if (logique)
                {
                    // Example: 2 complete pools of 4 and 1 incomplete pool of 3 give the group
                    // "POULES DE 3 OU 4 EQUIPES", the text "3 poules" and the description "2
                    // poules de 4 équipes et 1 poules de 3 équipes."
                    lvs.Add(new ListPouleStruct()
                    {
                        nbPouleComplet = pf.nbpouComplet,
                        nbPouleIncomplet = pf.nbpouIncomplet,
                        nbJudokaMax = pf.tailleComplet,
                        nbJudokaMin = pf.taillenIncomplet,
                        nbJudokaGroup = "POULES DE " + ((pf.nbpouIncomplet == 0) ? "" : pf.taillenIncomplet.ToString() + " OU ") + pf.tailleComplet.ToString() + " EQUIPES",
                        nbPouleText = (pf.nbpouIncomplet + pf.nbpouComplet).ToString() + " poules",
                        Description = pf.nbpouComplet.ToString() + " poules de " + pf.tailleComplet.ToString() + " équipes" + ((pf.nbpouIncomplet > 0) ? " et " + pf.nbpouIncomplet.ToString() + " poules de " + pf.taillenIncomplet.ToString() + " équipes." : ""),
                    });
                }
                v++;
            }
            this.ListPoule.ItemsSource = lvs;

            // Grouping the default view by nbJudokaGroup shows each layout under its size label.
            // Clearing first keeps a single grouping level.
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(this.ListPoule.ItemsSource);
            view.GroupDescriptions.Clear();

            PropertyGroupDescription groupDescription = new PropertyGroupDescription("nbJudokaGroup");
            view.GroupDescriptions.Add(groupDescription);
        }

    }
}
