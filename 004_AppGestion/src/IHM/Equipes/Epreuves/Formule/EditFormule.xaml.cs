/*
 * Edits the sequence of phases (pool rounds and bracket rounds) for one team event, then writes it
 * to the database. The phases are held in memory as ListPhaseStruct keys, each mapped to its
 * EditPhase editor. Each phase takes in the previous phase's nbSortants, and the first takes in
 * the number of eligible teams. Any change is pushed forward through UpdatePhaseSuiv, and the
 * summary panel is rebuilt by ChangeValueBilan. On validation, the event's existing phases are
 * deleted, the list is recreated in order, and the phases are linked to each other through
 * precedent and suivant ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using AppGestion.Controles;
using Tools.Struct;
using AppGestion.noyau.Tools;
using AppGestion.noyau.nf;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Equipes.Epreuves.Formule
{
    /// <summary>
    /// Logique d'interaction pour EditFormule.xaml
    /// </summary>
    public partial class EditFormule : RadWindow
    {
        /// <summary>
        /// Number of distinct teams among the event's judokas for which PeuxParticiter() is true.
        /// It is the input count for the first phase.
        /// </summary>
        int nbEquipe = 0;

        AppGestion.noyau.model.vue_epreuve_equipe _epreuve = null;

        /// <summary>
        /// Summary controls added to BilanSettings, kept so that ChangeValueBilan can remove them
        /// before it inserts fresh ones.
        /// </summary>
        private List<UIElement> _controls = new List<UIElement>();
        /// <summary>
        /// Each phase description mapped to its editor control. Phases are matched by id or by
        /// ordre, and keys are updated in place, so an editor stays attached to the same key.
        /// </summary>
        private Dictionary<ListPhaseStruct, EditPhase> _phases = new Dictionary<ListPhaseStruct, EditPhase>();

        public EditFormule(MetaFormule formule, vue_epreuve_equipe epreuve)
        {
            InitializeComponent();

            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            _epreuve = epreuve;

            // Eligible judokas are grouped by team, so nbEquipe counts teams, not individual
            // judokas.
            var judo = DialogControleur.DC.vjudokas_epreuve[_epreuve.id].Where(o => o.PeuxParticiter()).ToList();
            nbEquipe = judo.Select(o => o.equipe).Distinct().Count();

            if (formule != null)
            {
                InitFormule(formule);

            }


            // Setting the selection raises ListPhase_SelectionChanged, which shows the editor for
            // that phase and fills the summary. If there are no phases, the selection is null and
            // only the summary is built.
            ListPhase.SelectedItem = _phases.Keys.FirstOrDefault();
        }



        /// <summary>
        /// Builds the in-memory phases from the template's MetaPhase rows, in ordre sequence. The
        /// count of competitors flowing out of each phase becomes the input of the next one.
        /// </summary>
        private void InitFormule(MetaFormule formule)
        {
            _phases.Clear();
            List<MetaPhase> phases = null;
            using (var judo = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                phases = judo.MetaPhase.Where(o => o.metaFormule == formule.id).OrderBy(o => o.ordre).ToList();
            }


            // Running input count. It starts at the team count and is replaced by each phase's
            // nbSortants.
            int nb_vainqueur_par_pool = nbEquipe;
            int indexphase = 0;
            foreach (var phase in phases)
            {
                // The counter goes up for every MetaPhase row, including rows that are neither
                // POULE nor TABLEAU.
                indexphase += 1;
                if (phase.typePhase == (int)TypePhaseEnum.POULE)
                {
                    // Pools are sized from the template's judokas-per-pool value. The total pool
                    // count is the number of complete pools plus the number of incomplete pools.
                    var info = FormatPoules.GetFormatByJudoka(nb_vainqueur_par_pool, phase.nbJudokaParPoule);
                    int nb_poules = info.nbpouComplet + info.nbpouIncomplet;

                    ListPhaseStruct struc = new ListPhaseStruct
                    {
                        id = Guid.NewGuid().ToString(),
                        nom = "PHASE " + indexphase.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper(),
                        nbjudoka = nb_vainqueur_par_pool,
                        nbPoules = nb_poules,
                        nbJudokaPoule = info.taillenIncomplet,
                        nbQualifiesMax = phase.nbQualifies,
                        nbQualifiesMin = phase.nbQualifies,
                        niveauRepechage = 0,
                        niveauRepeches = 0,
                        typePhase = (int)TypePhaseEnum.POULE,
                        nbSortants = info.GetNbQualifie(phase.nbQualifies, phase.nbQualifies),
                        ordre = indexphase,
                        barrage3 = false,
                        barrage5 = false,
                        barrage7 = false

                    };

                    // Each phase gets its own editor, which receives this window so that it can
                    // call back into UpdatePhase and the other methods.
                    _phases.Add(struc, new EditPhase(struc, this));

                    nb_vainqueur_par_pool = struc.nbSortants;

                }
                else if (phase.typePhase == (int)TypePhaseEnum.TABLEAU)
                {
                    // Bracket phases have no pools. Their output is the template's nbQualifies,
                    // taken as it is, and their repechage levels come from the template.
                    ListPhaseStruct struc = new ListPhaseStruct
                    {
                        id = Guid.NewGuid().ToString(),
                        nom = "PHASE " + indexphase.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper(),
                        nbjudoka = nb_vainqueur_par_pool,
                        nbPoules = 0,
                        nbJudokaPoule = 0,
                        nbQualifiesMax = phase.nbQualifies,
                        nbQualifiesMin = phase.nbQualifies,
                        niveauRepechage = phase.niveauRechage,
                        niveauRepeches = phase.niveauRepeches,
                        typePhase = (int)TypePhaseEnum.TABLEAU,
                        nbSortants = phase.nbQualifies,
                        ordre = indexphase,
                        barrage3 = false,
                        barrage5 = false,
                        barrage7 = false
                    };

                    _phases.Add(struc, new EditPhase(struc, this));

                    nb_vainqueur_par_pool = struc.nbSortants;
                }

            }

            // A new sorted list is assigned so that the ListBox shows the phases in ordre
            // sequence.
            ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();

        }



        private void ListPhase_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPhaseStruct phase = ListPhase.SelectedItem as ListPhaseStruct;
            InitPhase(phase);
        }

        /// <summary>
        /// Called back by an editor. It copies the edited values onto the stored key with the same
        /// id, rebuilds its display name from ordre and type, then refreshes the summary and the
        /// list. It does nothing if the id is unknown.
        /// </summary>
        public void UpdatePhase(ListPhaseStruct phase)
        {
            ListPhaseStruct struc = _phases.Keys.FirstOrDefault(o => o.id == phase.id);
            if (struc != null)
            {
                struc.id = phase.id;
                struc.nom = "PHASE " + phase.ordre.ToString() + " : " + ((TypePhaseEnum)phase.typePhase).ToString().ToUpper();
                struc.nbjudoka = phase.nbjudoka;
                struc.typePhase = phase.typePhase;
                struc.ordre = phase.ordre;
                struc.nbSortants = phase.nbSortants;
                struc.nbPoules = phase.nbPoules;
                struc.nbJudokaPoule = phase.nbJudokaPoule;
                struc.nbQualifiesMin = phase.nbQualifiesMin;
                struc.nbQualifiesMax = phase.nbQualifiesMax;
                struc.niveauRepechage = phase.niveauRepechage;
                struc.niveauRepeches = phase.niveauRepeches;
                struc.barrage3 = phase.barrage3;
                struc.barrage5 = phase.barrage5;
                struc.barrage7 = phase.barrage7;

                ChangeValueBilan();
                ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();
            }
        }

        /// <summary>
        /// Returns the phase whose ordre is one less, or null for the first phase.
        /// </summary>
        public ListPhaseStruct GetPrecedent(ListPhaseStruct phase)
        {
            return _phases.Keys.FirstOrDefault(o => o.ordre == phase.ordre - 1);
        }

        /// <summary>
        /// Shows only the selected phase's editor: any editor already in GR_CONTENT is removed
        /// first. A null or unknown phase leaves the area empty.
        /// </summary>
        private void InitPhase(ListPhaseStruct phase)
        {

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
        /// Replaces the event's stored phases with the edited ones. The phases are created in ordre
        /// sequence, each with the previous phase's nbSortants as its input count.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (var judo = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {

                OutilsFormule.DeletePhase(judo, _epreuve.id);
                int nbSortie = nbEquipe;
                List<Phase> lstPhase = new List<Phase>();
                foreach (var phase in _phases.Keys.OrderBy(o => o.ordre))
                {
                    if (phase.typePhase == (int)TypePhaseEnum.POULE)
                    {
                        var info = FormatPoules.GetFormatByPoule(nbSortie, phase.nbPoules);


                        var dbphase = OutilsFormule.CreatePhasePoule(judo, _epreuve.id, nbSortie, phase.nbPoules, phase.nbQualifiesMax, phase.nbQualifiesMin);
                        dbphase.libelle = phase.nom;
                        // Only pool phases after the first one that have poule_classement set get
                        // the PROPAGATION spacing.
                        if (phase.ordre > 1 && phase.poule_classement)
                        {
                            dbphase.ecartement = (int)Ecartement.PROPAGATION;
                        }
                        lstPhase.Add(dbphase);

                        nbSortie = phase.nbSortants;

                    }
                    else if (phase.typePhase == (int)TypePhaseEnum.TABLEAU)
                    {

                        // The fourth argument is always passed as false from here.
                        Phase dbphase = OutilsFormule.CreatePhaseTableau(judo, _epreuve.id, nbSortie, phase.niveauRepechage, phase.niveauRepeches, false, phase.nbQualifiesMax);
                        lstPhase.Add(dbphase);
                        dbphase.libelle = phase.nom;
                        dbphase.barrage3 = phase.barrage3;
                        dbphase.barrage5 = phase.barrage5;
                        dbphase.barrage7 = phase.barrage7;
                        dbphase.linkTab = phase.link_tab;


                        nbSortie = phase.nbSortants;

                    }
                    // Saving after each phase, before the chaining loop, means each Phase entity's
                    // id is set when the loop below reads it.
                    judo.SaveChanges();
                }

                //create chainage
                for (int i = 0; i < lstPhase.Count; i++)
                {
                    // Every phase after the first is linked back to its predecessor. Its state
                    // becomes COURS when linkTab is set and TERMINE otherwise. The first phase
                    // gets precedent 0 and keeps the state that its Create call gave it.
                    if ((i - 1) >= 0)
                    {
                        lstPhase.ElementAt(i).precedent = lstPhase.ElementAt(i - 1).id;
                        if (lstPhase.ElementAt(i).linkTab)
                        {
                            lstPhase.ElementAt(i).etat = (int)TypeEtatPhase.COURS;
                        }
                        else
                        {
                            lstPhase.ElementAt(i).etat = (int)TypeEtatPhase.TERMINE;
                        }
                    }
                    else
                    {
                        lstPhase.ElementAt(i).precedent = 0;
                    }

                    // The last phase gets suivant 0, so 0 marks both ends of the chain.
                    if ((i + 1) < lstPhase.Count)
                    {
                        lstPhase.ElementAt(i).suivant = lstPhase.ElementAt(i + 1).id;
                    }
                    else
                    {
                        lstPhase.ElementAt(i).suivant = 0;
                    }

                }

                judo.SaveChanges();
            }
            // The dialog closes with a true result only after the final save.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Recomputes the per-phase summaries and the fight totals. The input count is passed along
        /// in the same way as in validation, starting from nbEquipe.
        /// </summary>
        public void ChangeValueBilan()
        {
            foreach (UIElement control in _controls)
            {
                BilanSettings.Children.Remove(control);
            }

            int nbsortie = nbEquipe;

            int nb_combat_judo = 0;
            int nb_combat_total = 0;
            int index = 0;
            // Summary controls are inserted at positions 0, 1, 2, … so that they stay in phase
            // order ahead of any other children of BilanSettings.
            foreach (var phase in _phases.Keys.OrderBy(o => o.ordre))
            {
                if (phase.typePhase == (int)TypePhaseEnum.POULE)
                {
                    // Pool layout is derived from the input count and the chosen number of pools.
                    var info = FormatPoules.GetFormatByPoule(nbsortie, phase.nbPoules);
                    BilanPouleControl control = new BilanPouleControl(nbsortie);
                    control.RemplirBilan(info, phase.nbQualifiesMin, phase.nbQualifiesMax);
                    nb_combat_judo += control.Nb_Combats_Judokas;
                    nb_combat_total += control.Nb_Combats;

                    nbsortie = phase.nbSortants;

                    _controls.Add(control);

                    BilanSettings.Children.Insert(index, control);
                    index++;

                }
                else if (phase.typePhase == (int)TypePhaseEnum.TABLEAU)
                {

                    BilanTableauControl control = new BilanTableauControl(nbsortie);
                    control.RemplirBilan(phase.niveauRepechage, phase.niveauRepeches, phase.nbQualifiesMax);
                    nb_combat_judo += control.Nb_Combats_Judokas;
                    nb_combat_total += control.Nb_Combats;

                    nbsortie = phase.nbSortants;

                    _controls.Add(control);
                    BilanSettings.Children.Insert(index, control);
                    index++;
                }

            }


            BilanTotalCombatTotal.Text = nb_combat_total.ToString();
            BilanTotalCombatJudoka.Text = nb_combat_judo.ToString();



        }




        /// <summary>
        /// Pushes a change forward. The phase after the given one (or phase 1 when the given phase
        /// is null) is refitted to its new input count. Then the method calls itself on that phase,
        /// so it walks the chain until no next phase exists.
        /// </summary>
        public void UpdatePhaseSuiv(ListPhaseStruct phase)
        {

            int nbjudo = 0;
            ListPhaseStruct struc = null;
            if (phase != null)
            {
                nbjudo = phase.nbSortants;
                struc = _phases.Keys.FirstOrDefault(o => o.ordre == phase.ordre + 1);
            }
            else
            {
                nbjudo = nbEquipe;
                struc = _phases.Keys.FirstOrDefault(o => o.ordre == 1);
            }

            // Stopping when there is no next phase is what ends the recursion.
            if (struc == null) return;



            if (struc.typePhase == (int)TypePhaseEnum.POULE)
            {

                FormatPoules info = null;
                info = FormatPoules.GetFormatByPoule(nbjudo, struc.nbPoules);
                // If no layout exists for the current pool count and the new input count, the
                // layout is rebuilt from the stored pool size instead.
                if (info == null)
                {
                    info = FormatPoules.GetFormatByJudoka(nbjudo, struc.nbJudokaPoule);
                }

                // Qualifiers per pool are capped by pool size. Output is then complete pools × max
                // plus incomplete pools × min. For example, with 2 complete pools, 1 incomplete
                // pool, max 3 and min 2, the output is 2×3 + 1×2 = 8.
                struc.nbQualifiesMax = Math.Min(struc.nbQualifiesMax, info.tailleComplet);
                struc.nbQualifiesMin = Math.Min(struc.nbQualifiesMin, info.taillenIncomplet);
                struc.nbSortants = info.nbpouComplet * struc.nbQualifiesMax + info.nbpouIncomplet * struc.nbQualifiesMin;

                struc.nbjudoka = nbjudo;
                _phases[struc].UpdatePhase(struc);

                UpdatePhaseSuiv(struc);

            }
            else if (struc.typePhase == (int)TypePhaseEnum.TABLEAU)
            {
                // The repechage levels are capped by the level count for this input count:
                // niveauRepechage is at most one below it, and niveauRepeches at most equal to it.
                // For example, with tourMax 4, a niveauRepechage of 6 becomes 3. The value 1000 is
                // left untouched, and output never exceeds input.
                int tourMax = OutilsTirageCalcul.CalculeNiveau(nbjudo);
                if (struc.niveauRepechage != 1000)
                {
                    struc.niveauRepechage = Math.Min(tourMax - 1, struc.niveauRepechage);
                }
                if (struc.niveauRepeches != 1000)
                {
                    struc.niveauRepeches = Math.Min(tourMax, struc.niveauRepeches);
                }
                struc.nbSortants = Math.Min(nbjudo, struc.nbSortants);
                struc.nbjudoka = nbjudo;
                _phases[struc].UpdatePhase(struc);

                UpdatePhaseSuiv(struc);

            }
        }

        /// <summary>
        /// Appends a pool phase after the last one. Its input is the previous phase's output, or
        /// the team count when it is the first phase.
        /// </summary>
        private void BT_add_phase_Click(object sender, RoutedEventArgs e)
        {
            int newordre = 1;
            int nbjudo = nbEquipe;

            if (_phases.Count > 0)
            {
                newordre = _phases.Keys.Max(o => o.ordre) + 1;
                nbjudo = _phases.Keys.FirstOrDefault(o => o.ordre == newordre - 1).nbSortants;
            }

            // A phase with no competitors is refused. This also covers an event with no eligible
            // teams.
            if (nbjudo == 0)
            {
                string msg = "Le nombre de qualifiés de la dernière phase est égal à 0.\nIl n'est pas possible de faire une phase avec 0 combatant.";
                string caption = "Ajouter un phase";
                LogTools.Alert(msg, caption, "OK");
                return;
            }

            // New phases start with pools of 3 and zero qualifiers; the user then adjusts them in
            // the editor.
            var info = FormatPoules.GetFormatByJudoka(nbjudo, 3);
            int nb_poules = info.nbpouComplet + info.nbpouIncomplet;


            ListPhaseStruct struc = new ListPhaseStruct
            {
                id = Guid.NewGuid().ToString(),
                nom = "PHASE " + newordre.ToString() + " : " + ((TypePhaseEnum)TypePhaseEnum.POULE).ToString().ToUpper(),
                nbjudoka = nbjudo,
                nbPoules = nb_poules,
                nbJudokaPoule = info.taillenIncomplet,
                nbQualifiesMax = 0,
                nbQualifiesMin = 0,
                niveauRepechage = 0,
                niveauRepeches = 0,
                typePhase = (int)TypePhaseEnum.POULE,
                nbSortants = info.GetNbQualifie(0, 0),
                ordre = newordre,
                barrage3 = false,
                barrage5 = false,
                barrage7 = false
            };

            _phases.Add(struc, new EditPhase(struc, this));
            ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();
            // Selecting the new phase opens its editor through the selection handler.
            ListPhase.SelectedItem = struc;

        }

        /// <summary>
        /// Removes the selected phase, renumbers the rest as 1..n while keeping their order, and
        /// recomputes everything after the gap.
        /// </summary>
        private void BT_remove_phase_Click(object sender, RoutedEventArgs e)
        {
            ListPhaseStruct phase = ListPhase.SelectedItem as ListPhaseStruct;
            if (phase == null) return;

            ListPhaseStruct phaserealise = _phases.Keys.FirstOrDefault(o => o.id == phase.id);
            if (phaserealise == null) return;
            int ordre = phaserealise.ordre;

            _phases.Remove(phaserealise);

            var index = 1;
            foreach (var phas in _phases.Keys.OrderBy(o => o.ordre))
            {
                phas.ordre = index;
                index += 1;
            }

            // The propagation starts from the phase just before the removed one. When the first
            // phase was removed, ordre − 1 is 0, no phase matches, and the null argument makes
            // UpdatePhaseSuiv restart from the team count and the new phase 1.
            UpdatePhaseSuiv(_phases.Keys.FirstOrDefault(o => o.ordre == ordre - 1));

            ListPhase.ItemsSource = _phases.Keys.OrderBy(o => o.ordre).ToList();
            ListPhase.SelectedItem = _phases.Keys.FirstOrDefault();

        }

    }
}
