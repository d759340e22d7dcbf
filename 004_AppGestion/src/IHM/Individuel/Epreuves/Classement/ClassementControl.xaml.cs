/*
 * Shows a phase's ranking in a Telerik grid, lets the user mark which judokas go on to the next
 * phase, and saves that choice. InitialisationControl must run after construction. It shapes the
 * columns and grouping by phase type, loads the ordered ranking from a short-lived JudoEntities
 * context, and preselects the proposed qualifiers. The selection handler mirrors the grid
 * selection into _qualifies as judoka ids. The validate button writes those ids back as the
 * qualifie flag, sizes and resets the next phase, then navigates to it. Export and print open the
 * same export dialog and differ only in its Print flag.
 */
using AppGestion.Controles;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using AppGestion.IHM.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace AppGestion.IHM.Individuel.Epreuves.Classement
{
    /// <summary>
    /// Logique d'interaction pour ClassementControl.xaml
    /// </summary>
    public partial class ClassementControl : UserControl, InterfaceUserControl
    {

        Phase _phase = null;
        /// <summary>
        /// Judoka ids of the rows currently selected as qualified; filled and emptied only by the
        /// selection handler and read when validating.
        /// </summary>
        List<int> _qualifies = new List<int>();
        public ClassementControl(Phase phase)
        {
            InitializeComponent();
            _phase = phase;
        }

        public void UpdateAffichageClassement(JudoEntities DC)
        {
            
            // The context argument is unused; the grid is only rebound against its current items
            // source.
            RadGridViewPoule.Rebind();
        }
        public void InitialisationControl()
        {
            if (_phase.typePhase == (int)Phase.TypePhase.Tableau)
            {
                // For an elimination-table phase the last two columns and the third column are
                // hidden; the indexes depend on the column order defined in the XAML.
                RadGridViewPoule.Columns[RadGridViewPoule.Columns.Count - 1].IsVisible = false;
                RadGridViewPoule.Columns[RadGridViewPoule.Columns.Count - 2].IsVisible = false;
                RadGridViewPoule.Columns[2].IsVisible = false;
            }
            if (_phase.typePhase == (int)Phase.TypePhase.Poule)
            {
                RadGridViewPoule.GroupDescriptors.Clear();

                GroupDescriptorCollection groupDescriptors = this.RadGridViewPoule.GroupDescriptors;
                // Rows are grouped by pool with the number zero-padded to two digits, so pool 7
                // becomes "Poule 07" and sorts before "Poule 12" as text; from 100 upward the text
                // order no longer follows the number.
                var Poule = new GroupDescriptor<QualifieStruct, string, int>()
                {
                    GroupingExpression = i => "Poule " + ((i.participant.poule <10) ? "0" : "") + i.participant.poule ,
                    DisplayContent = "Poule",
                    SortDirection = System.ComponentModel.ListSortDirection.Ascending,

                };
                groupDescriptors.Add(Poule);
            }
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var classement = OutilsClassement.GetParticipantOrdered(DC, _phase);

                RadGridViewPoule.ItemsSource = classement;
                // Selection is cleared before preselection so that only the qualifiers proposed
                // below start out selected.
                RadGridViewPoule.SelectedItems.Clear();

                if (_phase.suivant == 0 && _phase.precedent == 0)
                {
                    // With neither a next nor a previous phase, participants whose phase matches
                    // precedent and who are not qualified are appended after the ranking, ordered
                    // by final rank and marked selectable.
                    foreach (Participant p in DC.Participant.Where(o=>o.phase == _phase.precedent && o.qualifie == false).OrderBy(o=>o.classementFinal).ToList())
                    {
                        classement.Add(new QualifieStruct() { participant = p, selectable = true });
                    }
                }
                if (_phase.suivant == 0)
                {
                    // Without a next phase there is nothing to qualify for, so the validate button
                    // and the first column are hidden and no row is preselected.
                    ButValiderResult.Visibility = System.Windows.Visibility.Collapsed;
                    RadGridViewPoule.Columns[0].IsVisible = false;
                    return;
                }
                else if  (_phase.suivant != 0 && _phase.typePhase == (int)Phase.TypePhase.Poule)
                {

                    foreach(var l in OutilsClassement.GetQualifiePoule(classement, _phase))
                    {
                        // _qualifies is filled only by the selection handler, so these
                        // preselections reach validation through the grid's selection-changed
                        // event unless the user changes them.
                        RadGridViewPoule.SelectedItems.Add(l);
                    }
                }
                else if (_phase.suivant != 0 && _phase.typePhase == (int)Phase.TypePhase.Tableau)
                {
                    foreach (var l in OutilsClassement.GetQualifieTableau(classement, _phase))
                    {
                        RadGridViewPoule.SelectedItems.Add(l);
                    }
                }
            }
        }

        private void ButValiderResult_Click(object sender, RoutedEventArgs e)
        {

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Every participant of this phase gets qualifie set from membership in _qualifies,
                // so unselected judokas are explicitly marked not qualified.
                var participants = DC.Participant.Where(o => o.phase == _phase.id).ToList();

                foreach (Participant p in participants)
                {
                    if (_qualifies.Contains(p.judoka))
                    {
                        p.qualifie = true;
                    }
                    else
                    {
                        p.qualifie = false;
                    }
                }
                // The validate button is hidden when there is no next phase; here the next phase
                // takes the qualifier count as its judoka count and is set back to the initialised
                // state before saving.
                var phase_suiv = DC.Phase.FirstOrDefault(o => o.id == _phase.suivant);
                phase_suiv.nbJudoka = _qualifies.Count;
                phase_suiv.etat = (int)Phase.Etat.Initialise;
                DC.SaveChanges();
              
                var epreuve = DC.vue_epreuve.FirstOrDefault(o => o.id == _phase.epreuve);

                // After saving, the epreuve's control in the individual window is located and
                // asked to select the next phase, reusing the same context.
                EpreuveControl ep = OutilsNavigation.GetEpreuve(DialogControleur.windows_individuel, epreuve);
                ep.SelectSuivant(phase_suiv, false, DC);
            }
        }

        private void RadGridViewPoule_SelectionChanged_1(object sender, SelectionChangeEventArgs e)
        {

            foreach (QualifieStruct qs in e.AddedItems)
            {
                // Rows flagged not selectable are taken straight back out of the selection and
                // their judoka is never recorded.
                if (qs.selectable == false)
                {
                    RadGridViewPoule.SelectedItems.Remove(qs);
                }
                else
                {
                    _qualifies.Add(qs.participant.judoka);
                }
            }

            foreach (QualifieStruct qs in e.RemovedItems)
            {
                // List.Remove drops one occurrence, which is enough because the Distinct below
                // keeps each id at most once; removing an id that is absent, as for a rejected
                // row, does nothing.
                _qualifies.Remove(qs.participant.judoka);
            }

            _qualifies = _qualifies.Distinct().ToList();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            var vparent = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id== _phase.epreuve);
            ExportControl ex = new ExportControl(3);
            ex.Epreuve = vparent;
            ex.Phase = _phase;
            ex.Tapis = null;
            ex.Print = false;
            // The main window is hidden by its storyboard while the modal export dialog is open,
            // and shown again once ShowDialog returns.
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            ex.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");

        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            var vparent = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == _phase.epreuve);
            ExportControl ex = new ExportControl(3);
            ex.Epreuve = vparent;
            ex.Phase = _phase;
            ex.Tapis = null;
            // Same steps as export, except that the dialog is set to print.
            ex.Print = true;
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            ex.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
        }
    }
}
