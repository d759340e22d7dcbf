/*
 * Lets the user pick, for a team combat that is still open, which judoka of each team fights in
 * each weight category (epreuve). The constructor fills the combo with open combats. Selecting one
 * makes ComboCombat_Selected_1 build one selection list per category and team with
 * GetCompositionEpreuve, store the result in the shared DialogControleur.DC.CompositionCombat
 * list, and draw both teams side by side. Checkbox clicks go through ChangeCompoEpreuve, which
 * writes the chosen judoka into the matching Rencontre and lets UpdateAllJudoka keep the selected
 * and active flags consistent across the team's categories. OK marks the stored composition as
 * valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppCommissaire.Controles;
using AppCommissaire.noyau.Struct;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppCommissaire.IHM.Commissaire
{
    public partial class CompositionEquipeWindow : RadWindow
    {

        /// <summary>
        /// The combat passed in is only used to preselect its entry by id; if it is not among the
        /// open combats, nothing is selected.
        /// </summary>
        public CompositionEquipeWindow(Combat combat)
        {
            InitializeComponent();
            
            // avec cette ligne on montre la fenêtre dans la barre de tâches de Windows
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this); 
            
            List<Combat> mainCombats;
            // The shared combat collection is filtered under its SyncRoot lock and copied with
            // ToList, so the combo binds to a snapshot rather than the live collection.
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Combats as ICollection).SyncRoot))
            {
                // Only combats without a winner and with both participants set are kept, since a
                // composition needs two known teams.
                mainCombats = DialogControleur.DC.ServerData.Deroulement.Combats.
                    Where(o => !o.vainqueur.HasValue && o.participant1.HasValue && o.participant2.HasValue).ToList();
            }
            ComboCombat.ItemsSource = mainCombats;
            ComboCombat.SelectedItem = mainCombats.FirstOrDefault(o => o.id == combat.id);
        }

        /// <summary>
        /// Builds the selectable list of one team (num 1 or 2) for category ep. The list holds the
        /// team's judokas registered in ep itself, followed by those registered in the category
        /// just below it. A judoka keeps the checked state it already had in compo_eq; otherwise it
        /// starts unchecked. Every entry starts active.
        /// </summary>
        private CompositionEquipeStruct GetCompositionEpreuve(CompositionCombatStruct compo_eq, Epreuve ep, List<Epreuve> epreuves, Equipe equipe, int num)
        {
            ObservableCollection<SelectJudokaStruct> comp = new ObservableCollection<SelectJudokaStruct>();
            List<Judoka> judokas;
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as ICollection).SyncRoot))
            {
                // Candidates are judokas of this team whose etat is Equipe, sorted by name; that
                // order is the display order in each block.
                judokas = DialogControleur.DC.ServerData.Participants.Judokas.Where(o => o.equipe == equipe.id && o.etat == (int)JudokaEtatEnum.Equipe)
                          .OrderBy(o => o.nom).ToList();
            }
            bool select;
            foreach (Judoka j in judokas)
            {
                // Only the first EpreuveJudoka entry found for the judoka is consulted, so the
                // judoka's category is read from that single registration.
                EpreuveJudoka ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == j.id);
                // First pass: keep only judokas registered in ep and whose category belongs to
                // this team event's list.
                if (ej == null || ej.epreuve != ep.id || epreuves.FirstOrDefault(o => o.id == ej.epreuve) == null)
                    continue;
                select = false;
                // Each "num != x ||" clause only applies to its own team. For num 1, the previous
                // state is read only when equipe1 exists and has an entry for ep; for num 2, the
                // same holds for equipe2.
                if (compo_eq != null
                    && (num != 1 || compo_eq.equipe1 != null)
                    && (num != 2 || compo_eq.equipe2 != null)
                    && (num != 1 || compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) != null)
                    && (num != 2 || compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id) != null))
                {
                    // For num 1 this reads equipe1's block for ep, otherwise equipe2's block.
                    CompositionEquipeStruct composition_equipe =
                        num == 1 ? compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) : compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id);
                    SelectJudokaStruct judoka = composition_equipe.composition.FirstOrDefault(o => o.judoka == j.id);
                    if (judoka != null)
                        select = judoka.estSelect;
                }
                comp.Add(new SelectJudokaStruct { judoka = j.id, estSelect = select, estActif = true });
            }
            // Second pass: judokas registered in the lighter category just below ep are appended
            // after the first pass. A judoka can therefore appear both in its own category and in
            // the next heavier one.
            foreach (Judoka j in judokas)
            {
                EpreuveJudoka ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == j.id);
                Epreuve prev_ep = getPreviousEpreuve(ep, epreuves);
                if (ej == null || epreuves.FirstOrDefault(o => o.id == ej.epreuve) == null)
                    continue;
                // The lightest category has no lower neighbour, so nothing is appended in that
                // case.
                if (prev_ep == null) continue;
                if (prev_ep.id != ej.epreuve)
                    continue;
                select = false;
                if (
                    compo_eq != null
                    && (num != 1 || compo_eq.equipe1 != null)
                    && (num != 2 || compo_eq.equipe2 != null)
                    && (num != 1 || compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) != null)
                    && (num != 2 || compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id) != null)
                    )
                {
                    CompositionEquipeStruct composition_equipe =
                        num == 1 ? compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) : compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id);
                    SelectJudokaStruct judoka = composition_equipe.composition.FirstOrDefault(o => o.judoka == j.id);
                    if (judoka != null)
                        select = judoka.estSelect;
                }
                comp.Add(new SelectJudokaStruct { judoka = j.id, estSelect = select, estActif = true });
            }
            return new CompositionEquipeStruct { epreuve = ep.id, composition = comp };
        }

        /// <summary>
        /// Returns the category just below the given one for the same sex: candidates with a
        /// positive max weight, max weights sorted descending and names containing "-" moved to the end,
        /// then the first whose max weight is at or under the given min weight. Returns null when
        /// none fits, for example for the lightest category.
        /// </summary>
        private Epreuve getPreviousEpreuve(Epreuve epreuve, List<Epreuve> epreuves)
        {
            Epreuve childEpreuve = null;
            var childs_ep = Enumerable.Cast<Epreuve>(from o in epreuves
                                                     where o.sexe == epreuve.sexe && o.poidsMax > 0
                                                     orderby o.poidsMax descending
                                                     select o).OrderBy(o => o.nom.IndexOf("-") != -1).ToList();
            // Example: for a category with poidsMin 73 and candidate max weights 100, 90, 81, 73,
            // 66, the first entry at or under 73 is the one with max 73.
            childEpreuve = childs_ep.FirstOrDefault(o => o.poidsMax <= epreuve.poidsMin);
            
            return childEpreuve;
        }

        /// <summary>
        /// Runs when a combat is selected and rebuilds everything for it. It orders the team
        /// event's categories, builds both teams' lists, replaces or creates the stored
        /// composition, and regenerates the grid.
        /// </summary>
        private void ComboCombat_Selected_1(object sender, RoutedEventArgs e)
        {
            Epreuve_Equipe ep_eq;
            var dc = DialogControleur.DC;
            Combat combat = ComboCombat.SelectedItem as Combat;
            if (combat == null)
                return;
            ObservableCollection<CompositionEquipeStruct> composition_epreuve_equipe1 = new ObservableCollection<CompositionEquipeStruct>();
            ObservableCollection<CompositionEquipeStruct> composition_epreuve_equipe2 = new ObservableCollection<CompositionEquipeStruct>();
            // The combat's epreuve id is the team event (EpreuveEquipe); its categories are the
            // Epreuves linked through epreuve_equipe.
            ep_eq = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == combat.epreuve);
            List<Epreuve> epEquipe = DialogControleur.DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == ep_eq.id)
                .OrderBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList();
            // Men's categories are sorted by name, then names containing "-" are moved ahead of
            // the others. The sort is stable, so name order holds within each group; women's
            // categories get the same ordering below.
            List<Epreuve> ep_masc = Enumerable.Cast<Epreuve>(from o in epEquipe
                                                             where o.sexe == 1
                                                             orderby o.nom
                                                             select o).OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            List<Epreuve> ep_fem = Enumerable.Cast<Epreuve>(from o in epEquipe
                                                            where o.sexe == 0
                                                            orderby o.nom
                                                            select o).OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            // The men's and women's lists are interleaved. For example, 3 men's and 2 women's
            // categories give M0, F0, M1, F1, M2, and the leftover entries of the longer list come
            // last.
            int max = Math.Max(ep_masc.Count, ep_fem.Count);
            List<Epreuve> stockage = new List<Epreuve>();
            for (int i = 0; i < max; i++)
            {
                if (i < ep_masc.Count)
                    stockage.Add(ep_masc[i]);

                if (i < ep_fem.Count)
                    stockage.Add(ep_fem[i]);
            }
            epEquipe = stockage;
            // With random combat order, the list is rotated to start at the combat's
            // first_rencontre category. For example, A, B, C, D with first_rencontre C becomes C,
            // D, A, B. If no category matches, the interleaved order stays.
            if (DialogControleur.DC.ServerData.competition.isRandomCombat)
            {
                List<Epreuve> listeTriee = new List<Epreuve>();
                Epreuve ep = epEquipe.FirstOrDefault(o => o.id == (int)combat.first_rencontre);
                if (ep != null)
                {
                    int dep = epEquipe.IndexOf(ep);
                    for (int a = dep; a <= epEquipe.Count - 1; a++)
                    {
                        listeTriee.Add(epEquipe.ElementAt(a));
                    }
                    for (int b = 0; b < dep; b++)
                    {
                        listeTriee.Add(epEquipe.ElementAt(b));
                    }
                    epEquipe = listeTriee;
                }
            }

            // An existing composition for this combat supplies the previous checked states to
            // GetCompositionEpreuve before it is replaced.
            CompositionCombatStruct compo_combat = dc.CompositionCombat.FirstOrDefault(o => o.Combat == combat.id);
            Equipe equipe1 = null;
            Equipe equipe2 = null;
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Equipes as ICollection).SyncRoot))
            {
                equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant1);
                equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.participant2);
            }
            // Both teams use the same category order, so index i of each list refers to the same
            // category when the grid is drawn.
            foreach (Epreuve equipe in epEquipe)
            {
                composition_epreuve_equipe1.Add(GetCompositionEpreuve(compo_combat, equipe, epEquipe, equipe1, 1));
            }

            foreach (Epreuve equipe in epEquipe)
            {
                composition_epreuve_equipe2.Add(GetCompositionEpreuve(compo_combat, equipe, epEquipe, equipe2, 2));
            }
            // For a combat already composed, the old entry is removed and replaced by the rebuilt
            // one, marked not valid until OK is pressed.
            if (compo_combat != null)
            {
                dc.CompositionCombat.Remove(compo_combat);
                compo_combat = new CompositionCombatStruct { Combat = combat.id, equipe1 = composition_epreuve_equipe1, equipe2 = composition_epreuve_equipe2, Valid = false };
            }
            else
            {
                // For a new composition, the first listed judoka of each category is selected by
                // default, and its Rencontre slot is filled through ChangeCompoEpreuve.
                compo_combat = new CompositionCombatStruct { Combat = combat.id, equipe1 = composition_epreuve_equipe1, equipe2 = composition_epreuve_equipe2, Valid = false };
                foreach (CompositionEquipeStruct comp_eq in composition_epreuve_equipe1)
                {
                    Epreuve epreuve = epEquipe.FirstOrDefault(o => o.id == comp_eq.epreuve);
                    SelectJudokaStruct judoka = comp_eq.composition.FirstOrDefault();
                    // ChangeCompoEpreuve runs before estSelect is set. Nothing is selected yet, so
                    // no other judoka is deselected, while this judoka is made inactive in the
                    // team's other categories. An empty category passes null, which clears that
                    // Rencontre slot.
                    ChangeCompoEpreuve(compo_combat, epreuve, judoka?.judoka, true, 1);
                    if (judoka != null)
                        comp_eq.composition.FirstOrDefault().estSelect = true;

                }
                foreach (CompositionEquipeStruct comp_eq in composition_epreuve_equipe2)
                {

                    Epreuve epreuve = epEquipe.FirstOrDefault(o => o.id == comp_eq.epreuve);
                    SelectJudokaStruct judoka = comp_eq.composition.FirstOrDefault();
                    ChangeCompoEpreuve(compo_combat, epreuve, judoka?.judoka, true, 2);
                    if (judoka != null)
                        comp_eq.composition.FirstOrDefault().estSelect = true;


                }
            }
            // The rebuilt composition is stored in the shared controller list, where
            // CheckBox_Click and ButOk_Click look it up by combat id.
            dc.CompositionCombat.Add(compo_combat);

            // Children and row definitions are cleared together so no controls from a previously
            // selected combat stay in the grid.
            GR_CompositionEquipe.Children.Clear();
            GR_CompositionEquipe.RowDefinitions.Clear();
            int row = 0;
            // Each category takes two grid rows: a header and a row holding the team-1 list in
            // column 0 and the team-2 list in column 1. The grid is cleared first, then row
            // definitions are added.
            for (int i = 0; i < Math.Max(composition_epreuve_equipe1.Count, composition_epreuve_equipe2.Count); i++)
            {
                String categorieName = String.Empty;
                // The men's brushes are the default, used when no category is found for index i.
                var BG = (SolidColorBrush)FindResource("BGCategorieHomme");
                var FG = (SolidColorBrush)FindResource("FGCategorieHomme");
                if (composition_epreuve_equipe1.Count > i)
                {
                    CompositionEquipeStruct compo_equipe1 = composition_epreuve_equipe1.ElementAt(i);
                    Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == compo_equipe1.epreuve);
                    if (epreuve != null)
                    {
                        // The header text is the sex code of the category followed by its name.
                        categorieName = (epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? EpreuveSexeEnum.FEMME.ToCode() : EpreuveSexeEnum.HOMME.ToCode()) + epreuve.nom;
                        BG = epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? (SolidColorBrush)FindResource("BGCategorieFemme") : (SolidColorBrush)FindResource("BGCategorieHomme");
                        FG = epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? (SolidColorBrush)FindResource("FGCategorieFemme") : (SolidColorBrush)FindResource("FGCategorieHomme");
                    }
                }
                else if (composition_epreuve_equipe2.Count > i)
                {
                    CompositionEquipeStruct compo_equipe2 = composition_epreuve_equipe2.ElementAt(i);
                    Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == compo_equipe2.epreuve);
                    if (epreuve != null)
                    {
                        categorieName = (epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? EpreuveSexeEnum.FEMME.ToCode() : EpreuveSexeEnum.HOMME.ToCode()) + epreuve.nom;
                        BG = epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? (SolidColorBrush)FindResource("CouleurCategorieFemme") : (SolidColorBrush)FindResource("CouleurCategorieHomme");
                        FG = epreuve.sexe == (int)EpreuveSexeEnum.FEMME ? (SolidColorBrush)FindResource("FGCategorieFemme") : (SolidColorBrush)FindResource("FGCategorieHomme");
                    }
                }
                // The header row index is always even (0, 2, 4 …), and the team lists sit in the
                // odd row just after it.
                GR_CompositionEquipe.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock categorie = new TextBlock
                {
                    Text = categorieName,
                    FontWeight = FontWeights.Bold,
                    FontSize = 16,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = FG,
                    Background = BG,
                    Margin = new Thickness(0, 10, 0, 5),
                    TextAlignment = TextAlignment.Center

                };
                // The header spans both columns, above the team-1 column (0) and the team-2 column
                // (1).
                Grid.SetRow(categorie, row);
                Grid.SetColumnSpan(categorie, 2);
                GR_CompositionEquipe.Children.Add(categorie);
                row++;
                GR_CompositionEquipe.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Auto) });
                // A team without a block at index i leaves its column empty in that row.
                if (composition_epreuve_equipe1.Count > i)
                {
                    CompositionEquipeStruct compo_equipe1 = composition_epreuve_equipe1.ElementAt(i);
                    CompositionEpreuveMixteTemplate compo = new CompositionEpreuveMixteTemplate(combat.id, 1, compo_equipe1);
                    GR_CompositionEquipe.Children.Add(compo);
                    Grid.SetColumn(compo, 0);
                    Grid.SetRow(compo, row);
                }
                if (composition_epreuve_equipe2.Count > i)
                {
                    CompositionEquipeStruct compo_equipe2 = composition_epreuve_equipe2.ElementAt(i);
                    CompositionEpreuveMixteTemplate compo = new CompositionEpreuveMixteTemplate(combat.id, 2, compo_equipe2);

                    GR_CompositionEquipe.Children.Add(compo);
                    Grid.SetColumn(compo, 1);
                    Grid.SetRow(compo, row);
                }
                row++;
            }

        }

        /// <summary>
        /// Keeps selection flags consistent within one team after judoka is checked (statusJudoka
        /// true) or unchecked. Checking deselects every other judoka of the same category and
        /// remembers which of them were selected. In the team's other categories, judoka becomes
        /// inactive when checked and active again when unchecked, and the judokas that were
        /// deselected become active again. The clicked judoka's own estSelect is not changed here.
        /// </summary>
        private void UpdateAllJudoka(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, bool statusJudoka, int num)
        {
            CompositionEquipeStruct compo_eq = num == 1 ?
                compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) :
                compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);

            List<int?> anciens = new List<int?>();
            // Example: category A had X checked and Y is now checked. X is unchecked in A, then in
            // every other category Y turns inactive and X turns active. Unchecking Y later only
            // reactivates Y elsewhere.
            if (statusJudoka)
            {
                foreach (SelectJudokaStruct sel in compo_eq.composition)
                {
                    if (sel.judoka != judoka)
                    {
                        if (sel.estSelect)
                            anciens.Add(sel.judoka);
                        sel.estSelect = false;
                    }
                }
            }

            // Only the same team's other categories are touched; the opposing team's lists are
            // independent.
            List<CompositionEquipeStruct> autre_compo = num == 1 ?
                compo_combat.equipe1.Where(o => o.epreuve != epreuve.id).ToList()
                : compo_combat.equipe2.Where(o => o.epreuve != epreuve.id).ToList();

            foreach (CompositionEquipeStruct compo in autre_compo)
            {
                foreach (SelectJudokaStruct sel in compo.composition)
                {
                    if (sel.judoka == judoka)
                        sel.estActif = !statusJudoka;
                    else if (anciens.Contains(sel.judoka))
                        sel.estActif = true;
                }
            }
        }

        /// <summary>
        /// Writes judoka into the Rencontre for this combat and category. Team 1 fills judoka1 and
        /// team 2 fills judoka2; newvalue false clears the slot. It then updates the flags through
        /// UpdateAllJudoka.
        /// </summary>
        private void ChangeCompoEpreuve(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, Boolean newvalue, int num)
        {
            var dc = DialogControleur.DC;
            // The Rencontre is matched on the combat id and on CatePoids, which holds the
            // category's epreuve id.
            Rencontre rencontre = dc.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.combat == compo_combat.Combat && o.CatePoids == epreuve.id);
            CompositionEquipeStruct compo_equipe =
                num == 1 ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) :
                compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);

            if (newvalue && num == 1)
            {
                rencontre.judoka1 = judoka;
            }
            else if (!newvalue && num == 1)
            {
                rencontre.judoka1 = null;
            }
            else if (newvalue && num == 2)
            {
                rencontre.judoka2 = judoka;
            }
            else if (!newvalue && num == 2)
            {
                rencontre.judoka2 = null;
            }
            UpdateAllJudoka(compo_combat, epreuve, judoka, newvalue, num);
        }

        /// <summary>
        /// Handles a judoka checkbox inside a category block. The checkbox Tag holds the judoka id
        /// and its enclosing ItemsControl Tag holds the category id.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chBox = (CheckBox)sender;
            ItemsControl list = chBox.ParentOfType<ItemsControl>().ParentOfType<ItemsControl>();
            ItemsControl listEpreuve = chBox.ParentOfType<ItemsControl>();
            var dc = DialogControleur.DC;
            var commissaire = DialogControleur.CS;
            Combat combat = ComboCombat.SelectedItem as Combat;
            CompositionCombatStruct compo_combat = dc.CompositionCombat.FirstOrDefault(o => o.Combat == combat.id);
            // The category is resolved from the Tag of the nearest enclosing ItemsControl, the
            // list that holds this checkbox.
            Epreuve epreuve = dc.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == (int)listEpreuve.Tag);
            int judoka = (int)chBox.Tag;
            // Exactly one team is chosen: team 2 is used whenever the judoka is not found in team
            // 1's block for this category.
            bool equipe1 = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Any(o => o.judoka == judoka);
            bool equipe2 = !equipe1;

            // The click is applied to the team whose composition of the category holds the
            // judoka of the Tag checked.
            if (equipe1)
            {
                ChangeCompoEpreuve(compo_combat, epreuve, judoka, chBox.IsChecked.Value, 1);

                // Green means at least one judoka of the block is checked; red means none is.
                listEpreuve.Background = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Count(o => o.estSelect) > 0 ?
                    new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
            }
            if (equipe2)
            {
                ChangeCompoEpreuve(compo_combat, epreuve, judoka, chBox.IsChecked.Value, 2);
                listEpreuve.Background = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Count(o => o.estSelect) > 0 ?
                    new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Marks the selected combat's stored composition as valid before closing with DialogResult
        /// true.
        /// </summary>
        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            var dc = DialogControleur.DC;
            Combat combat = ComboCombat.SelectedItem as Combat;
            if (combat != null)
            {
                CompositionCombatStruct compo_combat = dc.CompositionCombat.FirstOrDefault(o => o.Combat == combat.id);
                compo_combat.Valid = true;
            }

            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Closes with DialogResult false. The composition stored at selection time stays in the
        /// shared list with Valid false, and the Rencontre slots already written are left as they
        /// are.
        /// </summary>
        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

    }
}
