/*
 * Edits the ordered list of phases (pools or elimination tables) for one competition event and
 * saves them to the database. It counts the eligible participants, optionally preloads phases from
 * a formula template, and keeps one `EditPhase` editor per `ListPhaseStruct` in `_phases`. Each
 * phase's input count is the previous phase's `nbSortants`, with the first phase starting from
 * `nbJudoka`. `UpdatePhaseSuiv` pushes a change down that chain recursively, and
 * `ChangeValueBilan` rebuilds the fight summary. Validation replaces the event's stored phases,
 * links them through `precedent`/`suivant` and closes the window with a true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppGestion.Controles;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using AppGestion.noyau.model;
using System.Windows.Controls;
using Telerik.Windows;
using AppGestion.noyau.nf;
using Tools.Struct;
using AppGestion.noyau.Tools;
using Tools.Outils;
using Tools.Enum;
using static AppGestion.Controles.DialogControleur;

namespace AppGestion.IHM.Individuel.Epreuves.Formule
{
    public partial class EditFormule : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Number of participants in the event for which `PeuxParticiter()` returns true; it is the
        /// input count of the phase with `ordre` 1.
        /// </summary>
        private int nbJudoka = 0;

        private vue_epreuve _epreuve = null;

        /// <summary>
        /// Summary controls inserted into `BilanSettings` by `ChangeValueBilan`; they are tracked
        /// so the next rebuild can remove them from the panel.
        /// </summary>
        private List<UIElement> _controls = new List<UIElement>() { };

        /// <summary>
        /// Maps each phase entry object to its editor control. Lookups use the same instances shown
        /// in `ListPhase`, and `ordre` (1-based, contiguous after add or remove) gives the
        /// sequence.
        /// </summary>
        private Dictionary<ListPhaseStruct, EditPhase> _phases = new Dictionary<ListPhaseStruct, EditPhase>() { };

        public EditFormule(MetaFormule formule, vue_epreuve epreuve)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);
            _epreuve = epreuve;

            // Counted once when the window opens; later changes to the participant list are not
            // seen by this window.
            nbJudoka = DC.vjudokas_epreuve[_epreuve.id].Where(o => o.PeuxParticiter()).Count();

            if (formule != null)
            {
                InitFormule(formule);
            }

            // Setting the selection raises `ListPhase_SelectionChanged`, which shows the first
            // editor and builds the summary. With no formula, the selection is null and only the
            // empty summary is built.
            ListPhase.SelectedItem = _phases.Keys.FirstOrDefault();
        }

        /// <summary>
        /// Builds one entry per template phase in `ordre` order, chaining the participant count.
        /// For example, 20 participants in a pool phase whose `GetNbQualifie` gives 8 makes the
        /// next phase start with 8.
        /// </summary>
        private void InitFormule(MetaFormule formule)
        {
            _phases.Clear();

            List<MetaPhase> phases = null;

            using (JudoEntities ctx = new JudoEntities(DC.ChaineConnexion))
            {
                phases = (from v in ctx.MetaPhase
                          where v.metaFormule == formule.id
                          orderby v.ordre
                          select v).ToList();
            }

             
            // Running input count: it starts at the event's eligible total and becomes each built
            // phase's `nbSortants`.
            int nbReferenceJudoka = nbJudoka;

            int i = 0;

            foreach (MetaPhase phase in phases)
            {
                // `i` counts every template row, and it becomes both the display number and
                // `ordre`.
                i++;

                if (phase.typePhase == 1)
                {
                    // Pool layout is derived from the participant count and the template's pool
                    // size. The pool count adds complete and incomplete pools, and the stored pool
                    // size is the incomplete size.
                    FormatPoules format = FormatPoules.GetFormatByJudoka(nbReferenceJudoka, phase.nbJudokaParPoule);
                    int nbpou = format.nbpouComplet + format.nbpouIncomplet;

                    ListPhaseStruct edit = new ListPhaseStruct()
                    {
                        id = Guid.NewGuid().ToString(),

                        nom = "PHASE " + i.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper(),

                        nbjudoka = nbReferenceJudoka,

                        nbPoules = nbpou,

                        nbJudokaPoule = format.taillenIncomplet,

                        nbQualifiesMax = phase.nbQualifies,

                        nbQualifiesMin = phase.nbQualifies,

                        niveauRepechage = 0,

                        niveauRepeches = 0,
                                           
                        typePhase = 1,

                        nbSortants = format.GetNbQualifie(phase.nbQualifies,phase.nbQualifies),

                        ordre = i,

                        barrage3 = false,

                        barrage5 = false,

                        barrage7 = false,
                    };

                    _phases.Add(edit, new EditPhase(edit,this));

                    // The next phase takes as input what this pool phase lets through.
                    nbReferenceJudoka = edit.nbSortants;

                }
                else if (phase.typePhase == 2)
                {
                    // Table phase: no pools, and the repechage levels come straight from the
                    // template. Its output is taken as the template's qualifier count.
                    ListPhaseStruct edit = new ListPhaseStruct()
                    {
                        id = Guid.NewGuid().ToString(),

                        nom = "PHASE " + i.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper(),

                        nbjudoka = nbReferenceJudoka,

                        nbPoules = 0,

                        nbJudokaPoule = 0,

                        nbQualifiesMax = phase.nbQualifies,

                        nbQualifiesMin = phase.nbQualifies,

                        niveauRepechage = phase.niveauRechage,

                        niveauRepeches = phase.niveauRepeches,
                                            
                        typePhase = 2,

                        nbSortants = phase.nbQualifies,

                        ordre = i,

                        barrage3 = false,

                        barrage5 = false,

                        barrage7 = false,
                    };

                    _phases.Add(edit, new EditPhase(edit, this));

                    nbReferenceJudoka = edit.nbSortants;
                }
            }

            // A fresh sorted list is assigned so the list control shows the phases in `ordre`
            // sequence.
            ListPhase.ItemsSource = _phases.Keys.OrderBy(o=>o.ordre).ToList();

        }

        private void ListPhase_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            

            // Null when the list is emptied or reassigned without a matching selection;
            // `InitPhase` then just clears the editor area.
            ListPhaseStruct phase = ListPhase.SelectedItem as ListPhaseStruct;

            

            InitPhase(phase);
        }

        /// <summary>
        /// Called back by an editor: copies its values onto the stored entry with the same `id` and
        /// regenerates the label from the new `ordre` and type. The summary and the list are then
        /// refreshed. An unknown `id` does nothing.
        /// </summary>
        public void UpdatePhase(ListPhaseStruct phase)
        {
            ListPhaseStruct edit = _phases.Keys.FirstOrDefault(o => o.id == phase.id);

            if (edit != null)
            {
                edit.id = phase.id;

                edit.nom = "PHASE " + phase.ordre.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper();

                edit.nbjudoka = phase.nbjudoka;

                edit.typePhase = phase.typePhase;

                edit.ordre = phase.ordre;        

                edit.nbSortants = phase.nbSortants;

                edit.nbPoules = phase.nbPoules;

                edit.nbJudokaPoule = phase.nbJudokaPoule;

                edit.nbQualifiesMin = phase.nbQualifiesMin;

                edit.nbQualifiesMax = phase.nbQualifiesMax;

                edit.niveauRepechage = phase.niveauRepechage;

                edit.niveauRepeches = phase.niveauRepeches;
                                
                edit.barrage3 = phase.barrage3;

                edit.barrage5 = phase.barrage5;

                edit.barrage7 = phase.barrage7;


                ChangeValueBilan();

                // Reassigning `ItemsSource` is what makes the list show the changed labels and
                // order.
                ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();

            }

        }

        /// <summary>
        /// Returns the phase whose `ordre` is one lower, or null for the first phase.
        /// </summary>
        public ListPhaseStruct GetPrecedent(ListPhaseStruct phase)
        {
            return _phases.Keys.FirstOrDefault(o => o.ordre == phase.ordre - 1);            
        }

        private void InitPhase(ListPhaseStruct phase)
        {
            // Only the child at index 0 is removed, so the area is expected to hold at most one
            // editor at a time.
            if (GR_CONTENT.Children.Count > 0)
            {
                GR_CONTENT.Children.RemoveAt(0);
            }


            if (phase != null && _phases.ContainsKey(phase))
            {
                GR_CONTENT.Children.Add(_phases[phase]);
            }


           

            ChangeValueBilan();
            
        }

        /// <summary>
        /// Deletes the event's existing phases first, then recreates them in `ordre` sequence,
        /// feeding each creation the previous phase's `nbSortants` as its participant count.
        /// </summary>
        private void ButValider_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (JudoEntities ctx = new JudoEntities(DC.ChaineConnexion))
            {
                OutilsFormule.DeletePhase(ctx, _epreuve.id);

                int nbJudokaRef = nbJudoka;

                List<Phase> phases = new List<Phase>();

                foreach (ListPhaseStruct phase in _phases.Keys.OrderBy(o => o.ordre))
                {
                    if (phase.typePhase == 1)
                    {
                        FormatPoules format = FormatPoules.GetFormatByPoule(nbJudokaRef, phase.nbPoules);

                        Phase pl = OutilsFormule.CreatePhasePoule(ctx, _epreuve.id, nbJudokaRef, phase.nbPoules, phase.nbQualifiesMax, phase.nbQualifiesMin);

                        pl.libelle = phase.nom;

                        // The `DoublePoule` distribution is applied only to a pool phase that is
                        // not the first one.
                        if (phase.ordre > 1 && phase.poule_classement)
                        {
                            pl.ecartement = (int)TypePhaseRepartition.DoublePoule;
                        }

                        phases.Add(pl);

                        nbJudokaRef = phase.nbSortants;
                    }
                    else if (phase.typePhase == 2)
                    {
                        Phase pl = OutilsFormule.CreatePhaseTableau(ctx, _epreuve.id, nbJudokaRef, phase.niveauRepechage, phase.niveauRepeches, false, phase.nbQualifiesMax);

                        phases.Add(pl);

                        pl.libelle = phase.nom;

                        pl.barrage3 = phase.barrage3;

                        pl.barrage5 = phase.barrage5;

                        pl.barrage7 = phase.barrage7;

                        pl.linkTab = phase.link_tab;

                        nbJudokaRef = phase.nbSortants;
                    }

                    // Saving after each phase stores every `Phase` row before the linking loop
                    // below reads its `id`.
                    ctx.SaveChanges();
                }

                // Links the phases into a chain. The first phase has `precedent` 0 and the last
                // has `suivant` 0, and each later phase's `etat` is 1 when `linkTab` is set, else
                // 0. The first phase's `etat` is not set here.
                for (int i = 0; i < phases.Count; i++)
                {

                    if ((i - 1) >= 0)
                    {
                        phases.ElementAt(i).precedent = phases.ElementAt(i - 1).id;
                        if (phases.ElementAt(i).linkTab)
                        {
                            phases.ElementAt(i).etat = 1;
                        }
                        else
                        {
                            phases.ElementAt(i).etat = 0;
                        }
                        
                    }
                    else
                    {
                        phases.ElementAt(i).precedent = 0;
                    }

                    if ((i + 1) < phases.Count)
                    {
                        phases.ElementAt(i).suivant = phases.ElementAt(i + 1).id;
                    }
                    else
                    {
                        phases.ElementAt(i).suivant = 0;
                    }
                }

                // Second save persists the links set in the loop above.
                ctx.SaveChanges();

            }
            DialogResult = true;

            Close();
        }

        /// <summary>
        /// Rebuilds the per-phase summary and the two totals, replaying the same participant chain
        /// as validation.
        /// </summary>
        public void ChangeValueBilan()
        {

            //Old Bilan
            foreach (UIElement k in _controls)
            {
                BilanSettings.Children.Remove(k);
            }


            //nouveau bilan

            int nbJudokaRef = nbJudoka;

            int compteur_combat_judoka = 0;

            int compteur_combat = 0;

            int compteur_row = 0;

            // Summaries are inserted at positions 0, 1, 2… so they appear in phase order ahead of
            // any other children of `BilanSettings`.
            foreach (ListPhaseStruct phase in _phases.Keys.OrderBy(o => o.ordre))
            {
                if (phase.typePhase == 1)
                {
                    FormatPoules format = FormatPoules.GetFormatByPoule(nbJudokaRef, phase.nbPoules);

                    BilanPouleControl control = new BilanPouleControl(nbJudokaRef);

                    control.RemplirBilan(format, phase.nbQualifiesMin, phase.nbQualifiesMax);

                    compteur_combat_judoka += control.Nb_Combats_Judokas;

                    compteur_combat += control.Nb_Combats;
                        
                    nbJudokaRef = phase.nbSortants;

                    _controls.Add(control);

                    BilanSettings.Children.Insert(compteur_row, control);

                    compteur_row += 1;
                }
                else if (phase.typePhase == 2)
                {
                    BilanTableauControl control = new BilanTableauControl(nbJudokaRef);

                    control.RemplirBilan(phase.niveauRepechage, phase.niveauRepeches, phase.nbQualifiesMax);

                    compteur_combat_judoka += control.Nb_Combats_Judokas;

                    compteur_combat += control.Nb_Combats;

                    nbJudokaRef = phase.nbSortants;

                    _controls.Add(control);

                    BilanSettings.Children.Insert(compteur_row, control);

                    compteur_row += 1;
                }
            }

            this.BilanTotalCombatTotal.Text = compteur_combat.ToString();

            this.BilanTotalCombatJudoka.Text = compteur_combat_judoka.ToString();
        }

        /// <summary>
        /// Recomputes the phase after `phase` from its output, then recurses down to the last
        /// phase. A null `phase` means "start from the event": the input is `nbJudoka` and the
        /// target is the phase with `ordre` 1.
        /// </summary>
        public void UpdatePhaseSuiv(ListPhaseStruct phase)
        {
            int judoka = 0;
            ListPhaseStruct phase_suiv = null;

            //recupère le nombre de judoka
            if (phase != null)
            {
                judoka = phase.nbSortants;
                phase_suiv = _phases.Keys.FirstOrDefault(o => o.ordre == phase.ordre + 1);

            }
            else
            {
                judoka = nbJudoka;

                phase_suiv = _phases.Keys.FirstOrDefault(o => o.ordre == 1);
            }

            //met à jour la phase suiv pour lui donner les parametre par def
            if (phase_suiv != null)
            {
                if (phase_suiv.typePhase == 1)
                {
                    FormatPoules format = null;

                    // Tries to keep the current pool count first. When that yields no format, the
                    // layout is rebuilt from the current pool size.
                    format = FormatPoules.GetFormatByPoule(judoka, phase_suiv.nbPoules);

                    if (format == null)
                    {

                        format = FormatPoules.GetFormatByJudoka(judoka, phase_suiv.nbJudokaPoule);

                    }

                    // Qualifiers per pool are capped by the pool sizes. Output is `complete pools
                    // × max + incomplete pools × min`; for example, 2 complete and 1 incomplete
                    // pool with max 2 and min 1 give 2×2 + 1×1 = 5.
                    phase_suiv.nbQualifiesMax = Math.Min(phase_suiv.nbQualifiesMax, format.tailleComplet);

                    phase_suiv.nbQualifiesMin = Math.Min(phase_suiv.nbQualifiesMin, format.taillenIncomplet);

                    phase_suiv.nbSortants = (format.nbpouComplet * phase_suiv.nbQualifiesMax) + (format.nbpouIncomplet * phase_suiv.nbQualifiesMin);

                    phase_suiv.nbjudoka = judoka;

                    // Lets the phase's editor show the adjusted values before the next phase is
                    // recomputed from this one's new output.
                    _phases[phase_suiv].UpdatePhase(phase_suiv);

                    UpdatePhaseSuiv(phase_suiv);
                }
                else if (phase_suiv.typePhase == 2)
                {
                    // Table level for this many participants. A repechage level is capped at level
                    // − 1 and a repeches level at level. The value 1000 is left untouched in both
                    // fields.
                    int niveau = OutilsTirageCalcul.CalculeNiveau(judoka);
                    
                    if (phase_suiv.niveauRepechage != 1000)
                    {
                        phase_suiv.niveauRepechage = Math.Min(niveau - 1, phase_suiv.niveauRepechage);
                    }

                    if (phase_suiv.niveauRepeches != 1000)
                    {
                        phase_suiv.niveauRepeches = Math.Min(niveau, phase_suiv.niveauRepeches);
                    }

                    // A table can't output more than it receives.
                    phase_suiv.nbSortants = Math.Min(judoka, phase_suiv.nbSortants);

                    phase_suiv.nbjudoka = judoka;

                    _phases[phase_suiv].UpdatePhase(phase_suiv);

                    UpdatePhaseSuiv(phase_suiv);
                }
            }
        }

        /// <summary>
        /// Appends a pool phase after the current last one. Its input is that phase's `nbSortants`,
        /// or `nbJudoka` when the list is empty. It uses pools of 3 and 0 qualifiers, then selects
        /// the new phase to open its editor.
        /// </summary>
        private void BT_add_phase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int ordre = 1;
            int nb = nbJudoka;

            if (_phases.Count > 0)
            {
                ordre = _phases.Keys.Max(o => o.ordre) + 1;

                nb = _phases.Keys.FirstOrDefault(o => o.ordre == ordre - 1).nbSortants;
            }

            // An input of 0 participants would give an empty phase, so the user is alerted and
            // nothing is added.
            if (nb == 0)
            {
                string mess = "Le nombre de qualifiés de la dernière phase est égal à 0.\nIl n'est pas possible de faire une phase avec 0 combatant.";
                string title = "Ajouter un phase";
                LogTools.Alert(mess,title,"OK");
                
            }
            else
            {
                FormatPoules format = FormatPoules.GetFormatByJudoka(nb, 3);

                int nbpou = format.nbpouComplet + format.nbpouIncomplet;

                ListPhaseStruct edit = new ListPhaseStruct()
                {
                    id = Guid.NewGuid().ToString(),

                    nom = "PHASE " + ordre.ToString() + " : " + ((TypePhaseEnum)1).ToString().ToUpper(),

                    nbjudoka = nb,

                    nbPoules = nbpou,

                    nbJudokaPoule = format.taillenIncomplet,

                    nbQualifiesMax = 0,

                    nbQualifiesMin = 0,

                    niveauRepechage = 0,

                    niveauRepeches = 0,
                    
                    typePhase = 1,

                    nbSortants = format.GetNbQualifie(0, 0),

                    ordre = ordre,

                    barrage3 = false,

                    barrage5 = false,

                    barrage7 = false,
                };

                _phases.Add(edit, new EditPhase(edit, this));   

                ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();

                ListPhase.SelectedItem = edit;
            }
            

            
        }

        /// <summary>
        /// Removes the selected phase, renumbers the rest 1..n in their previous order, and
        /// recomputes the chain from the phase just before the removed one. Removing phase 1 passes
        /// null, so the new first phase is recomputed from `nbJudoka`.
        /// </summary>
        private void BT_remove_phase_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            ListPhaseStruct phase = ListPhase.SelectedItem as ListPhaseStruct;

            if (phase == null)
            {

            }
            else
            {
                ListPhaseStruct edit = _phases.Keys.FirstOrDefault(o => o.id == phase.id);

                if (edit == null)
                {

                }
                else
                {
                    int ordre = edit.ordre;

                    _phases.Remove(edit);

                    int compteur = 1;
                    foreach (ListPhaseStruct p in _phases.Keys.OrderBy(o => o.ordre))
                    {
                        p.ordre = compteur;
                        compteur++;
                    }

                    // The lookup uses the removed `ordre` − 1, which the renumbering leaves
                    // unchanged for the phases before it.
                    UpdatePhaseSuiv(_phases.Keys.FirstOrDefault(o => o.ordre == ordre - 1));

                    ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();

                    // Reselecting the first phase reloads the editor area and the summary through
                    // the selection handler.
                    ListPhase.SelectedItem = _phases.Keys.FirstOrDefault();
                }
            }
        }
    }
}
