/*
 * Shows a phase's ranking in a grid and lets the user choose which participants go on to the next
 * phase. InitialisationControl sets columns and grouping by phase type and competition, then loads
 * the ordered participants. For a last phase it appends the previous phase's non-qualified
 * participants; otherwise it preselects the qualifiers computed by OutilsClassement. Selection
 * changes keep _qualifies in sync as judoka ids. Validation saves each participant's qualified
 * flag, sizes the next phase and sets it to registration, then navigates to it. Export and print
 * open the same export dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Epreuves.Classement
{
    public partial class ClassementControl : InterfaceUserControl
    {
        private Phase _phase = null;
        /// <summary>
        /// Judoka ids of the selected rows, kept free of duplicates after every selection change.
        /// </summary>
        private List<int> _qualifies =  new List<int>();

        public ClassementControl(Phase phase)
        {
            InitializeComponent();

            _phase = phase;
        }

        public void UpdateAffichageClassement(JudoEntities DC)
        {
            // Refreshes the grid from the list it already holds without querying the database.
            RadGridViewPoule.Rebind();
        }

        public void InitialisationControl()
        {
            // Pool-only columns are hidden for a table phase; every other phase type is grouped by
            // pool instead.
            if (_phase.typePhase == (int)TypePhaseEnum.TABLEAU)
            {
                column_points.IsVisible = false;
                column_victoires_ind.IsVisible = false;
                column_victoires.IsVisible = false;
                column_poule.IsVisible = false;
            }
            else
            {
                RadGridViewPoule.GroupDescriptors.Clear();
                // Pool numbers are zero-padded so text sorting follows numeric order: pool 3
                // becomes "Poule 03" and sorts before "Poule 12".
                GroupDescriptor<QualifieStruct, string, int> _groupDesciptor = new GroupDescriptor<QualifieStruct, string, int>
                {
                    GroupingExpression = p => "Poule " + (p.participant.poule < 10 ? "0" : "") + p.participant.poule,
                    DisplayContent = "Poule",
                    SortDirection = ListSortDirection.Ascending
                };
                RadGridViewPoule.GroupDescriptors.Add(_groupDesciptor);
            }

            column_bonus_ippon.IsVisible = false;
            column_penalites.IsVisible = false;
            column_score.IsVisible = false;
            // The bonus, penalty and score columns appear only for a pool phase of a ProLeague
            // competition.
            if ( DialogControleur.DC.competition.IsProLeague() && _phase.typePhase == (int)TypePhaseEnum.POULE )
			{
                column_bonus_ippon.IsVisible = true;
                column_penalites.IsVisible = true;
                column_score.IsVisible = true;
            }

            using (var judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                IList<QualifieStruct> listParticipant = OutilsClassement.GetParticipantOrdered(judoEntities, _phase);
                RadGridViewPoule.ItemsSource = listParticipant;
                // Clearing the selection first means the preselection below is the only source of
                // the initial _qualifies entries.
                RadGridViewPoule.SelectedItems.Clear();

                if (_phase.suivant == 0)
                {
                    // In the last phase, participants who did not qualify from the previous phase
                    // are appended in final-ranking order, so the list covers everyone.
                    var listPerdantPoule = judoEntities.Participant.Where(o => o.phase == _phase.precedent && o.qualifie == false)
                        .OrderBy(o => o.classementFinal);
                    
                    foreach (Participant p in listPerdantPoule)
                    {
                        listParticipant.Add(new QualifieStruct { participant = p, selectable = true });
                    }
                }

                if (_phase.suivant == 0)
                {
                    // With no next phase there is nothing to validate, so the button and column 0
                    // are hidden.
                    ButValiderResult.Visibility = Visibility.Collapsed;
                    RadGridViewPoule.Columns[0].IsVisible = false;
                }
                else if (_phase.suivant != 0 && _phase.typePhase == (int)TypePhaseEnum.POULE)
				{
                    foreach (QualifieStruct o in OutilsClassement.GetQualifiePoule(listParticipant, _phase))
                    {
                        // Each addition raises SelectionChanged, which records the judoka in
                        // _qualifies.
                        RadGridViewPoule.SelectedItems.Add(o);
                    }
                }
                else if (_phase.suivant != 0 && _phase.typePhase == (int)TypePhaseEnum.TABLEAU)
				{
                    foreach (QualifieStruct o in OutilsClassement.GetQualifieTableau(listParticipant, _phase))
                    {
                        RadGridViewPoule.SelectedItems.Add(o);
                    }
                }
            }
        }

        private void ButValiderResult_Click(object sender, RoutedEventArgs e)
        {
            using (var judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                 ICollection<Participant> listParticipant =
                    judoEntities.Participant.Where(o => o.phase == _phase.id).ToList();

                foreach (Participant o in listParticipant)
                {
                    // Every participant of this phase is rewritten, so anyone not currently
                    // selected loses a flag set earlier.
                    if (_qualifies.Contains(o.judoka))
                        o.qualifie = true;
                    else
                        o.qualifie = false;
                }

                // The next phase must exist; this handler depends on the button being hidden when
                // suivant is 0.
                Phase nextPhase = judoEntities.Phase.FirstOrDefault(o => o.id == _phase.suivant);

                // With eight selected rows, the next phase is set to expect eight judokas.
                nextPhase.nbJudoka = _qualifies.Count;
                nextPhase.etat = (int)PhaseStatutEnum.INSCRIPTION;
                // Changes are saved before navigation, so SelectSuivant works on the same context
                // and sees them.
                judoEntities.SaveChanges();

                var ep = judoEntities.vue_epreuve_equipe
                    .FirstOrDefault(o => o.id == _phase.epreuve);
                var control =
                    OutilsNavigation.GetEpreuve(DialogControleur.windows_equipe, ep);
                    control.SelectSuivant(nextPhase, false, judoEntities);
            }
        }

        private void RadGridViewPoule_SelectionChanged_1(object sender, SelectionChangeEventArgs e)
        {
            foreach (QualifieStruct o in (e.AddedItems))
            {
                // Rows that are not selectable are deselected immediately and never counted as
                // qualified.
                if (!o.selectable)
                    RadGridViewPoule.SelectedItems.Remove(o);
                else
                    _qualifies.Add(o.participant.judoka);
            }

            foreach (QualifieStruct o in (e.RemovedItems))
                _qualifies.Remove(o.participant.judoka);

            // The same judoka can be added twice, and Remove drops only one copy, so duplicates
            // are collapsed after each change.
            _qualifies = _qualifies.Distinct().ToList();
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            vue_epreuve_equipe epr = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);
            var fen = new ExportControl(3);
            {
                fen.Epreuve = epr;
                fen.Phase = _phase;
                fen.Tapis = null;
                fen.Print = false;
            }

            // The main team window is hidden while the modal dialog is open, and shown again once
            // ShowDialog returns.
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            fen.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            vue_epreuve_equipe epr = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);
            var fen = new ExportControl(3);
            {
                fen.Epreuve = epr;
                fen.Phase = _phase;
                fen.Tapis = null;
                // This matches the export handler except that the dialog is set to print.
                fen.Print = true;
            }
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            fen.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }
    }
}
