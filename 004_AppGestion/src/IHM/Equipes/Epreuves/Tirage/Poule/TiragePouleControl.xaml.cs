/*
 * Lays out all pools of a phase in a grid. Draw reads the phase's participants, collects the
 * distinct pool numbers and works out up to two accepted pool sizes. While the phase state is 2 or
 * lower it builds draggable PouleControl lists, indexed in _controls by two-digit pool number.
 * Above that it builds CombatPouleControl items, each on a full-width row. Save relies on those
 * lists: it renumbers the non-empty pools from 1, gives each participant a position from
 * OutilsTirageCalcul.CalculePosition, sets the phase state to 3 and saves. UpdateCombat and
 * UpdateAffichageParticipants pass calls on to the child controls.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Interaction logic for TiragePouleControl.xaml
    /// </summary>
    public partial class TiragePouleControl : UserControl, IAffichageTirage
    {
        /// <summary>
        /// Keyed by pool number; holds either PouleControl or CombatPouleControl depending on the
        /// phase state at Draw time.
        /// </summary>
        public IDictionary<int, UserControl> PouleControls = new Dictionary<int, UserControl>();
        /// <summary>
        /// Keys are formatted "00" so string order matches numeric order for pools 0 to 99. For
        /// example, "02" sorts before "10", where "2" would sort after "10".
        /// </summary>
        IDictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();
        AppGestion.noyau.model.Phase _phase = null;
        int _nbJudokaPoule1 = 0;
        int _nbJudokaPoule2 = 0;


        public TiragePouleControl(AppGestion.noyau.model.Phase phase)
        {
            InitializeComponent();

            _phase = phase;
        }

        public void UpdateAffichageParticipants(JudoEntities DC)
        {
            // Each child is cast to IAffichageCombatControl and asked to redraw its participants.
            foreach (IAffichageCombatControl control in this.PouleControls.Values)
            {
                control.UpdateAffichageParticipants();
            }
        }

        public void Draw(AppGestion.noyau.model.JudoEntities DC)
        {
            // Clearing first matters because Dictionary.Add throws on a duplicate pool key when
            // Draw runs again.
            this._controls.Clear();
            this.PouleControls.Clear();
            this.MainGrid.Children.Clear();

            ICollection<Participant> lstParticipantPoule = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            // Sorted distinct pool numbers, which drive both the size pass and the layout.
            IList<int> lstPoule = lstParticipantPoule
            .Select(o => o.poule)
            .OrderBy(o => o)
            .Distinct()
            .ToList();

            //Calcul du nb de judoka par poule

            foreach (int poule in lstPoule)
            {
                // Loops over the pool numbers actually present, whatever their numbering.
                int nb = lstParticipantPoule.Count(o => o.poule == poule);

                // The first pool sets both sizes; any later pool with a count other than the
                // first becomes the second size, leaving at most two accepted sizes. Values
                // persist between calls.
                if (_nbJudokaPoule1 == 0)
                {
                    _nbJudokaPoule1 = nb;
                    _nbJudokaPoule2 = nb;
                }

                // For counts 4, 4, 3 the sizes become 4 and 3. For counts 4, 3, 5 the second size
                // moves from 3 to 5.
                if (_nbJudokaPoule2 != nb && _nbJudokaPoule1 != nb)
                {
                    _nbJudokaPoule2 = nb;
                }
            }

            int numLigne = 0;
            int numColonne = 0;
            UserControl pouleControlPrec = null;
            UserControl pouleControl = null;

            // Pool 0 shifts grid placement so numbering starts in the first cell.
            bool blnPouleZero =  lstPoule.Contains(0);

            foreach (int poule in lstPoule)
            {
                if (_phase.etat <= 2)
                {
                    pouleControl = new PouleControl(_phase, poule, _nbJudokaPoule1, _nbJudokaPoule2);
                    ObservableCollection<ParticipantPouleStruct> lesParticipants = new ObservableCollection<ParticipantPouleStruct>();
                    this._controls.Add(poule.ToString("00"), ((PouleControl)pouleControl).ListPoule);
                    ((PouleControl)pouleControl).ListPoule.ItemsSource = lesParticipants;
                    ((PouleControl)pouleControl).Draw(DC);

                    PouleControls.Add(poule, pouleControl);
                    RowDefinition rd = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
                    MainGrid.RowDefinitions.Add(rd);
                    // Two pools per row. Without pool 0, pool 3 goes to row (3-1)/2 = 1, column 0;
                    // with pool 0 it goes to row 1, column 1.
                    Grid.SetRow(pouleControl, (poule - (blnPouleZero ? 0 : 1)) / 2);
                    Grid.SetColumn(pouleControl, (poule - (blnPouleZero ? 0 : 1)) % 2);
                    MainGrid.Children.Add(pouleControl);
                }
                else
                {
                    RowDefinition rd = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
                    MainGrid.RowDefinitions.Add(rd);

                    #region Dessin des poules
                    // The previous control is kept so it can be widened to two columns.
                    pouleControlPrec = pouleControl;
                    pouleControl = new CombatPouleControl(poule, _phase);
                    pouleControl.Margin = new System.Windows.Thickness { Left = 5, Bottom = 10, Right = 5, Top = 0 };

                    PouleControls.Add(poule, pouleControl);
                    MainGrid.Children.Add(pouleControl);
                    if (numColonne == 0)
                    {
                        // numColonne stays 0 here, so each combat pool takes the next row and
                        // spans both columns.
                        Grid.SetRow(pouleControl, numLigne);
                        Grid.SetColumn(pouleControl, numColonne);
                        Grid.SetColumnSpan(pouleControl, 2);
                        numLigne++;
                    }
                    else if (numColonne == 1)
                    {
                        Grid.SetColumnSpan(pouleControlPrec, 2);
                        numColonne = 0;
                        numLigne++;
                        Grid.SetRow(pouleControl, numLigne);
                        Grid.SetColumn(pouleControl, numColonne);
                        Grid.SetColumnSpan(pouleControl, 2);
                    }
                    #endregion
                }
            }

        }



        public bool Save(JudoEntities DC)
        {
            bool clearMatchs = false;

            // Entities loaded through DC are tracked, so the changes below are saved by
            // SaveChanges.
            IList<Participant> lstParticipantPoule = DC.Participant.Where(o => o.phase == _phase.id).ToList();


            // Pools are renumbered over non-empty lists only. With "01" empty and "02", "03"
            // filled, the filled lists become pools 1 and 2.
            int poule = 1;

            int nbPoule = 0;
            // First pass counts the non-empty lists, which CalculePosition needs for every
            // position.
            foreach (KeyValuePair<string, FrameworkElement> control in this._controls.OrderBy(o => o.Key))
            {
                ObservableCollection<ParticipantPouleStruct> collection = (((control.Value as Telerik.Windows.Controls.RadListBox).ItemsSource) as ObservableCollection<ParticipantPouleStruct>);
                if (collection.Count > 0)
                    nbPoule++;
            }

            foreach (KeyValuePair<string, FrameworkElement> control in this._controls.OrderBy(o => o.Key))
            {
                ObservableCollection<ParticipantPouleStruct> collection = (((control.Value as Telerik.Windows.Controls.RadListBox).ItemsSource) as ObservableCollection<ParticipantPouleStruct>);

                if (collection.Count == 0)
                    continue;
                {
                    for (int position = 0; position < collection.Count; position++)
                    {
                        // The list index becomes a position within the draw from the pool, the
                        // index and the pool count.
                        int numposition = OutilsTirageCalcul.CalculePosition(poule, position, nbPoule);

                        // Entries with a negative judoka are skipped but still use up their index,
                        // so later entries keep their computed positions.
                        if (collection.ElementAt(position).participant.judoka < 0)
                            continue;

                        // Matched by judoka against the tracked participants of this phase.
                        Participant participant = lstParticipantPoule.FirstOrDefault(o => o.judoka == collection.ElementAt(position).participant.judoka);

                        // Any moved participant makes Save return true.
                        if (participant.position != numposition)
                            clearMatchs = true;

                        participant.poule = poule;
                        // The previous position is kept before it is overwritten.
                        participant.positionOriginal = participant.position;
                        participant.position = numposition;

                    }
                    poule++;
                }
                
            }
            // Both the in-memory phase and the tracked entity are set to 3, so the next Draw
            // builds combat controls.
            this._phase.etat = 3;
            AppGestion.noyau.model.Phase curPhase = DC.Phase.FirstOrDefault(o => o.id == _phase.id);
            curPhase.etat = 3;
            DC.SaveChanges();


            return clearMatchs;

        }

        public void UpdateCombat(AppGestion.noyau.model.Combat combat)
        {

            foreach (UserControl control in this.PouleControls.Values)
            {
                // Only combat controls receive the result; draggable lists ignore it.
                if (control is CombatPouleControl)
                {
                    ((CombatPouleControl)control).UpdateCombat(combat);
                }
            }
        }




    }
}
