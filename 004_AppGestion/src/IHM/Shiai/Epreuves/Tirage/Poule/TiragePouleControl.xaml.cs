/*
 * Builds and saves the pool view of a draw for one phase. Draw reads the phase's participants and
 * works out the two allowed pool sizes. At state 2 or less it places one editable PouleControl per
 * pool in a two-column grid and registers each list in _controls; above state 2 it stacks one
 * CombatPouleControl per pool and combat level. Save reads the lists back in key order, renumbers
 * pools and positions and moves the phase to state 3, so the next Draw shows combats instead of
 * editable pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using AppGestion.Controles;
using System.Collections.ObjectModel;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage.Poule
{
    public partial class TiragePouleControl : UserControl,IAffichageTirage
    {
        /// <summary>
        /// Proprieté
        /// </summary>
        public ICollection<UserControl> PouleControls = new List<UserControl>();
        /// <summary>
        /// Pool lists keyed by the pool number written with two digits, so key order matches
        /// numeric order up to pool 99: "02" sorts before "10".
        /// </summary>
        private IDictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();

        /// <summary>
        /// Variables privées
        /// </summary>
        private Phase _phase = null;
        /// <summary>
        /// The two allowed pool sizes worked out by Draw and handed to each PouleControl for its
        /// size check.
        /// </summary>
        private int _nbJudokaPoule1 = 0;
        private int _nbJudokaPoule2 = 0;

        public TiragePouleControl(Phase phase)
        {
            InitializeComponent();

            _phase = phase;
        }

        /// <summary>
        /// Met à jour l'affichage des participants dans chaque poule
        /// </summary>
        /// <param name="DC"></param>
        public void UpdateAffichageParticipants(JudoEntities DC)
        {
            // Every control in PouleControls is used through IAffichageCombatControl, so each
            // child that Draw adds must implement it.
            foreach (IAffichageCombatControl control in PouleControls)
                control.UpdateAffichageParticipants();
        }

        /// <summary>
        /// Crée toute l'affichage de du tirage dans poule
        /// </summary>
        /// <param name="DC"></param>
        public void Draw(JudoEntities DC)
        {
            // Lists, controls and grid children are cleared so Draw can rebuild the view from
            // scratch.
            _controls.Clear();
            PouleControls.Clear();
            MainGrid.Children.Clear();
            ICollection<Participant> listPart = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            // Pool numbers in use, in ascending order and without duplicates.
            IList<int> listPoules = listPart.Select(o => o.poule).OrderBy(o=>o).Distinct().ToList();
            // Walks pool numbers 1 to N, assuming pools are numbered in a row from 1. The first
            // pool sets both sizes; any later pool of a size other than the first replaces the second one.
            // For sizes 4, 4, 3 the result is 4 and 3.
            for(int poule=1;poule<=listPoules.Count;poule++)
            {
                int nbJudokaDansPoule = listPart.Count(o => o.poule == poule);
                if (_nbJudokaPoule1 == 0)
                {
                    _nbJudokaPoule1 = nbJudokaDansPoule;
                    _nbJudokaPoule2 = nbJudokaDansPoule;
                }
                if (_nbJudokaPoule2 != nbJudokaDansPoule && _nbJudokaPoule1 != nbJudokaDansPoule)
                {
                    _nbJudokaPoule2 = nbJudokaDansPoule;
                }
            }
            int row = 0;
            int column = 0;
            UserControl control = null;
            UserControl controlOld = null;
            foreach (int poule in listPoules)
            {
                ICollection<Combat> listCombat = DC.Combat.Where(o => o.phase == _phase.id).ToList();
                if (_phase.etat <= 2)
                {
                    control = new PouleControl(_phase, poule, _nbJudokaPoule1, _nbJudokaPoule2);
                    ObservableCollection<ParticipantPouleStruct> listPPS = new ObservableCollection<ParticipantPouleStruct>();
                    // The list is registered before its collection is set and filled; the pool's
                    // Draw needs ItemsSource to already be an ObservableCollection.
                    _controls.Add(poule.ToString("00"), (control as PouleControl).ListPoule);
                    (control as PouleControl).ListPoule.ItemsSource = listPPS;
                    (control as PouleControl).Draw(DC);
                    PouleControls.Add(control);

                    RowDefinition rd = new RowDefinition();
                    // Row heights are Auto, so rows left without a control take no height.
                    rd.Height = new GridLength(1, GridUnitType.Auto);
                    this.MainGrid.RowDefinitions.Add(rd);
                    // Pools fill the grid two per row: pool 1 goes to row 0 column 0, pool 2 to
                    // row 0 column 1, pool 3 to row 1 column 0.
                    Grid.SetRow(control, (poule - 1) / 2);
                    Grid.SetColumn(control, ((poule - 1) % 2));
                    this.MainGrid.Children.Add(control);
                }
                else
                {
                    string poule1 = poule.ToString();
                    // Combats belong to this pool when their reference equals the pool number as
                    // text; one control is built per distinct level, in ascending order.
                    foreach (int niveau in listCombat.Where(o => o.reference == poule1).Select(o => o.niveau).Distinct().OrderBy(o => o))
                    {
                        RowDefinition rd = new RowDefinition();
                        rd.Height = new GridLength(1, GridUnitType.Auto);
                        this.MainGrid.RowDefinitions.Add(rd);
                        controlOld = control;
                        control = new CombatPouleControl(poule,_phase,niveau);

                        control.Margin = new Thickness() { Left = 5, Bottom = 10, Right = 5, Top = 0 };
                        
                        PouleControls.Add(control);
                        this.MainGrid.Children.Add(control);

                        // Combat views span both columns and are stacked one per row by the
                        // running row counter, across all pools.
                        Grid.SetColumnSpan(control, 2);
                        Grid.SetRow(control, row);
                        Grid.SetColumn(control, column);
                        row++;
                    }
                }
            }

        }

        /// <summary>
        /// Sauvegarde le tirage
        /// </summary>
        /// <param name="DC"></param>
        public bool Save(JudoEntities DC)
        {
            bool ret = false;
            // paires is the new pool number and is given only to non-empty lists, so pools are
            // renumbered from 1 with no gaps.
            int paires = 1;
            IList<Participant> listParti = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            int nb = 0;
            // The first pass counts the non-empty lists, and CalculePosition receives that count
            // as nb.
            foreach (KeyValuePair<string, FrameworkElement> kvp in _controls.OrderBy(o => o.Key))
            {
                ObservableCollection<ParticipantPouleStruct> ppss = (kvp.Value as Telerik.Windows.Controls.RadListBox).ItemsSource as ObservableCollection<ParticipantPouleStruct>;
                if (ppss.Count > 0)
                    nb++;
            }
            foreach (KeyValuePair<string, FrameworkElement> kvp in _controls.OrderBy(o => o.Key))
            {
                ObservableCollection<ParticipantPouleStruct> struc = (kvp.Value as Telerik.Windows.Controls.RadListBox).ItemsSource as ObservableCollection<ParticipantPouleStruct>;
                if (struc.Count != 0)
                {
                    for (int i = 0; i < struc.Count; i++)
                    {
                        // Example: if list 01 is empty, 02 holds three judokas and 03 holds four,
                        // nb is 2. List 02 becomes pool 1 and list 03 becomes pool 2. Each item's
                        // position comes from CalculePosition with its index in its list.
                        int pos = OutilsTirageCalcul.CalculePosition(paires, i, nb);
                        // The entity is looked up by judoka among those loaded from DC, so the
                        // changes are tracked by the context whose SaveChanges runs below.
                        Participant participant = listParti.FirstOrDefault(o => o.judoka == struc.ElementAt(i).participant.judoka);
                        if (participant.position != pos)
                        {
                            // The result is true when at least one participant gets a position
                            // other than the one it had.
                            ret = true;
                        }
                        participant.poule = paires;
                        // The previous position is kept in positionOriginal before it is
                        // overwritten.
                        participant.positionOriginal = participant.position;
                        participant.position = pos;
                    }
                    paires++;
                }
            }
            // State 3 is set both on the phase object held here and on the phase tracked by DC, so
            // this view and the saved data agree.
            _phase.etat = 3;
            DC.Phase.FirstOrDefault(o => o.id == _phase.id).etat = 3;
            DC.SaveChanges();
            return ret;
        }

        public void UpdateCombat(AppGestion.noyau.model.Combat combat)
        {
            // Only combat views take the update; editable pool controls are skipped.
            foreach (UserControl control in PouleControls)
            {
                if (control is CombatPouleControl)
                {
                    (control as CombatPouleControl).UpdateCombat(combat);
                }
            }
        }
    }
}
