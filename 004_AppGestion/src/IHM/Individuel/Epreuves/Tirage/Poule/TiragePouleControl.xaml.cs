/*
 * Lays out every pool of a phase and writes the arranged draw back to the database. Draw reads the
 * phase's participants and works out the two allowed pool sizes. It then adds one drag-and-drop
 * PouleControl per pool to MainGrid while the phase state is 2 or less, and one CombatPouleControl
 * per pool in later states. Save reads the edited lists back in pool order, renumbers the pools,
 * recomputes positions and moves the phase to state 3. UpdateAffichageParticipants and
 * UpdateCombat forward refreshes to the pool controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;

using Telerik.Windows.Controls;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour TiragePouleControl.xaml
    /// </summary>
    public partial class TiragePouleControl : UserControl, IAffichageTirage
    {
        public IDictionary<int, UserControl> PouleControls = new Dictionary<int, UserControl>();
        /// <summary>
        /// Maps a two-digit pool key to that pool's list; it is filled only in draw mode, and Save
        /// reads the pools from here.
        /// </summary>
        private IDictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();

        
        private Phase                _phase = null;
        private int?                 _nbJudokaPoule1 = 0;
        private int?                 _nbJudokaPoule2 = 0;



        public TiragePouleControl(Phase phase)
        {
            InitializeComponent();
            this._phase = phase;
        }

        public void UpdateAffichageParticipants(JudoEntities DC)
        {
            // The DC argument is not used; each pool rebinds its own list.
            foreach (IAffichageCombatControl aPoule in PouleControls.Values)
            {
                aPoule.UpdateAffichageParticipants();
            }
        }

        public void Draw(JudoEntities DC)
        {
            _controls.Clear();
            PouleControls.Clear();
            this.MainGrid.Children.Clear();

            var tab = DC.Participant.Where(o => o.phase == _phase.id).ToList();

            // Participants with pool 0 or less are left out, so every listed pool number is
            // positive and distinct.
            IList<int> poules = tab.Where(o => o.poule > 0).Select(o => o.poule).OrderBy(o => o).Distinct().ToList();


            // Walks the pool numbers in use, whatever their numbering. The first pool's size sets
            // both counts; a later pool of a size other than the first overwrites only the
            // second, so sizes 4, 3, 4 give 4 and 3.
            foreach (int poule in poules)
            {
                var nb = tab.Count(o => o.poule == poule);

                if (_nbJudokaPoule1 == 0)
                {
                    _nbJudokaPoule1 = nb;
                    _nbJudokaPoule2 = nb;
                }
                
                if (_nbJudokaPoule2 != nb && _nbJudokaPoule1 != nb)
                {
                    _nbJudokaPoule2 = nb;
                }

            }

            int row = 0;
            int col = 0;

            UserControl aPouleControl = null;
            UserControl previous = null;
            foreach (var poule in poules)
            {
                // Because the listed numbers are positive, index equals the pool number here; it
                // keys PouleControls and places the grid cell.
                var index = (poule == 0) ? 1 : poule;  

                if (_phase.etat <= 2) // Trombinoscope
                {
                    #region Trombinoscope
                    aPouleControl = new PouleControl(_phase, poule, _nbJudokaPoule1.Value, _nbJudokaPoule2.Value)
                    {
                    };

                    // The empty collection is bound before PouleControl.Draw runs, because Draw
                    // adds its items to ItemsSource.
                    var colls = new System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct>();

                    // The two-digit key keeps string order the same as numeric order up to pool
                    // 99, for example "09" before "10", and Save sorts by this key.
                    _controls.Add(poule.ToString("00"), (aPouleControl as PouleControl).ListPoule);
                    (aPouleControl as PouleControl).ListPoule.ItemsSource = colls;

                    (aPouleControl as PouleControl).Draw(DC);

                    PouleControls.Add(index, aPouleControl);

                    RowDefinition aRow = new RowDefinition(){Height= new GridLength(1, GridUnitType.Auto)};
                    this.MainGrid.RowDefinitions.Add(aRow);

                    // Two pools per row: pool 1 goes to row 0 column 0, pool 2 to row 0 column 1,
                    // and pool 3 to row 1 column 0.
                    Grid.SetRow(aPouleControl, ((index-1) / 2));
                    Grid.SetColumn(aPouleControl, ((index-1) % 2 ));
                    
                    this.MainGrid.Children.Add(aPouleControl);


                    #endregion
                }
                else
                {
                    #region Résultats
                    RowDefinition aRow = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                    this.MainGrid.RowDefinitions.Add(aRow);

                    previous = aPouleControl;

                    aPouleControl = new CombatPouleControl(index, _phase )
                    {
                        Margin = new Thickness { Left = 5, Bottom = 10, Right = 5, Top = 0 }
                    };

                    



                    PouleControls.Add(index, aPouleControl);
                    this.MainGrid.Children.Add(aPouleControl);
                    // Results mode stacks the pools one per row, each spanning both columns, and
                    // col stays 0.
                    Grid.SetColumnSpan(aPouleControl, 2);

                    Grid.SetRow(aPouleControl, row);
                    Grid.SetColumn(aPouleControl, col);

                    row++;
                    #endregion
                }

            }

        }

        public Boolean Save(JudoEntities DC)
        {
            Boolean bResult = false;
            var tab         = DC.Participant.Where(o => o.phase == _phase.id).ToList();

            int prev_maxWidth = 1;
            int maxHeight = 0;

            // maxHeight counts the non-empty pools and is passed to every position calculation
            // below.
            foreach (var judoka in _controls.OrderBy(o => o.Key))
            {
                var participants = (judoka.Value as RadListBox).ItemsSource as System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct>;
                if (participants.Count > 0)
                {
                    maxHeight++;
                }

            }

            foreach (var judoka in _controls.OrderBy(o => o.Key))
            {
                var       participants = (judoka.Value as RadListBox).ItemsSource as System.Collections.ObjectModel.ObservableCollection<ParticipantPouleStruct>;
                // Empty pools are skipped without using up a number, so pools keyed 01 (empty), 02
                // and 03 are saved as pools 1 and 2.
                if ( participants.Count == 0) continue;
             
                for (int i = 0; i < participants.Count; i++)
                {
                    // Calcule de la postion d'affichage
                    var position = OutilsTirageCalcul.CalculePosition(prev_maxWidth, i, maxHeight);

                    // The entry is matched by judoka against the participants loaded from this
                    // context, and that row is the one changed.
                    var participant = tab.FirstOrDefault(o => o.judoka.Equals(participants.ElementAt(i).participant.judoka));

                    // Only a changed position makes the result true; a participant moved to
                    // another pool at the same position does not.
                    if (participant.position != position)
                    {
                        bResult = true;

                    }

                    participant.poule               = prev_maxWidth;
                    // The old position is copied to positionOriginal before being overwritten.
                    participant.positionOriginal    = participant.position;
                    participant.position            = position;
                }

                prev_maxWidth++;

            }

            // State 3 is set both on the phase held by this control and on the phase loaded from
            // DC, so the two agree after the save.
            _phase.etat = 3;
            var phase = DC.Phase.FirstOrDefault(o => o.id == _phase.id);

            phase.etat = 3;

            DC.SaveChanges();


            return bResult;
        }

        public void UpdateCombat(Combat combat)
        {
            // Only result-mode pools receive fight updates; drag-and-drop pools are skipped.
            foreach (var pouleControl in PouleControls.Values)
            {
                if(pouleControl is CombatPouleControl){
                    (pouleControl as CombatPouleControl).UpdateCombat(combat);
                }
            }
        }

    }
}
