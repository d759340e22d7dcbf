/*
 * Lets the user pick a formula for a team event, then previews or creates its phases.
 * InitialisationControl counts the teams that have at least one eligible judoka and fills the
 * combo with the formulas that suit that count. If the event already has phases, it builds one
 * summary column per phase; otherwise it preselects a formula, which raises the selection handler
 * to preview that formula's meta phases instead. In both previews each phase receives the
 * qualifier count of the one before it. BtValid_Click replaces the event's phases with ones built
 * from the chosen formula and links them into a chain, and BtAvance_Click opens the advanced
 * editor.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Equipes.Epreuves.Formule
{
    /// <summary>
    /// Interaction logic for ChoixFormuleControl.xaml
    /// </summary>
    public partial class ChoixFormuleControl : UserControl, InterfaceUserControl
    {
        /// <summary>
        /// The number of distinct teams, set by InitialisationControl. It is the entrant count of
        /// the first phase in every preview and in phase creation.
        /// </summary>
        private int nbEquipe = 0;
        private vue_epreuve_equipe _epreuve = null;
        /// <summary>
        /// The summary controls added to BilanSettings, kept so GridSettingsInit can remove them
        /// before a new preview is drawn.
        /// </summary>
        private List<UIElement> _controls = new List<UIElement>();

        public ChoixFormuleControl(vue_epreuve_equipe epreuve)
        {
            InitializeComponent();
            this._epreuve = epreuve;

        }

        public void InitialisationControl()
        {
            // Only judokas for which PeuxParticiter is true are kept; each team is then counted
            // once by its distinct equipe value.
            IList<vue_judoka> judokas_ok = DialogControleur.DC.vjudokas_epreuve[_epreuve.id].Where(o => o.PeuxParticiter()).ToList();

            this.nbEquipe = judokas_ok.Select(o => o.equipe).Distinct().Count();
            this.BilanJudoka.Text = " ("+this.nbEquipe.ToString()+" équipe(s))";


            IList<MetaFormule> formules = new List<MetaFormule>();
            IList<Phase> phases = new List<Phase>();
            Competition c = DialogControleur.DC.competition;
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Formulas are visited in ordre order. With a single team, formula id 5 is always
                // kept. With more than one team at a non-official competition, every formula is
                // kept. Otherwise a formula is kept when the team count lies between minJudoka and
                // maxJudoka, where a maxJudoka of 0 means no upper bound.
                foreach (MetaFormule form in entities.MetaFormule.OrderBy(f => f.ordre).ToList())
                {
                    if (nbEquipe == 1 && form.id == 5)      // SI 1 equipe alors en attente uniquement
                    {
                        formules.Add(form);
                    }
                    else if ((!c.IsOfficielle()) && (this.nbEquipe>1))   // SI plusieurs equipes et pas officiel
                    {
                        formules.Add(form);
                    }
                    else if ((form.minJudoka <= nbEquipe) && ((nbEquipe <= form.maxJudoka) || (form.maxJudoka == 0)))
                    {
                        formules.Add(form);
                    }

                }

                // Existing phases are sorted by precedent; the head of the chain has precedent 0,
                // so it comes first.
                phases = entities.Phase.Where(o => o.epreuve == _epreuve.id).OrderBy(o => o.precedent).ToList();               
            }


            // The total grid stays hidden until the loop below has walked through at least one
            // phase.
            this.BilanTotalGrid.Visibility = Visibility.Collapsed;

            this.ComboTemplate.ItemsSource = formules;

            // Existing phases are previewed from their stored pool counts and qualifier ranges,
            // not from a formula.
            if (phases.Count != 0)
            {
                GridSettingsInit(phases.Count);
                int nb_j = nbEquipe;
                int nb_judoka = 0;
                int nb_matchs = 0;
                int position = 0;
                foreach (Phase phase in phases)
                {
                    // The loop stops once a phase qualifies nobody, so any later phases get no
                    // column.
                    if (nb_j == 0) break;
                    if (phase.typePhase == 1)
                    {
                        // Here the number of pools is known, so the layout is derived from it and
                        // the team count.
                        FormatPoules formatPoules = FormatPoules.GetFormatByPoule(nb_j, phase.nbPoules);
                        BilanPouleControl control = new BilanPouleControl(nb_j);
                        control.RemplirBilan(formatPoules, phase.nbQualifieMin, phase.nbQualifieMax);
                        nb_judoka += control.Nb_Combats_Judokas;
                        nb_matchs += control.Nb_Combats;
                        // The qualifiers of this phase become the entrants of the next: for
                        // example, 12 teams in pools that qualify 6 send 6 into the following
                        // phase.
                        nb_j = control.Nb_Qualifies;
                        _controls.Add(control);
                        BilanSettings.Children.Add(control);
                        Grid.SetColumn(control, position);
                        position++;
                    }
                    else if (phase.typePhase == 2)
                    {
                        BilanTableauControl control = new BilanTableauControl(nb_j);
                        control.RemplirBilan(phase.niveauRepechage, phase.niveauRepeches, phase.nbQualifieMax);
                        nb_judoka += control.Nb_Combats_Judokas;
                        nb_matchs += control.Nb_Combats;
                        nb_j = control.NbQualifies;
                        _controls.Add(control);
                        BilanSettings.Children.Add(control);
                        Grid.SetColumn(control, position);
                        position++;
                    }

                    this.BilanTotalGrid.Visibility = Visibility.Visible;

                }

                this.BilanTotalMatchTotal.Text = nb_matchs.ToString();
                this.BilanTotalMatchJudoka.Text = nb_judoka.ToString();

            }
            

            // Only an event without phases gets a preselection: the competition's formula if it is
            // in the list, else the first formula whose range covers the team count. Setting
            // SelectedItem raises ComboTemplate_SelectionChanged, which draws the preview.
            if (phases.Count == 0)
            {
                MetaFormule mf = formules.Where(o => o.id == DialogControleur.DC.competition.formule).FirstOrDefault();
                if (mf == null)
                    ComboTemplate.SelectedItem = formules.Where(meta => meta.minJudoka <= this.nbEquipe && (this.nbEquipe <= meta.maxJudoka || meta.maxJudoka == 0)).FirstOrDefault();
                else
                    ComboTemplate.SelectedItem = mf;
            }
        }

        #region Evenement
        private void BtValid_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written to the database until a formula is selected.
            if (ComboTemplate.SelectedItem == null)
            {
                string message = "Veuillez choisir une formule afin de valider votre choix.";
                string titre = "Validation";
                global::Tools.Outils.LogTools.Alert(message, titre, "OK");
                return;
            }
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The event's existing phases are removed first, so the new chain replaces them.
                OutilsFormule.DeletePhase(entities, _epreuve.id);

                MetaFormule formule = ComboTemplate.SelectedItem as MetaFormule;
                IList<MetaPhase> phases = entities.MetaPhase.Where(o => o.metaFormule == formule.id).OrderBy(o => o.ordre).ToList();
                // The running entrant count, updated after each phase to the number that phase
                // qualifies.
                int nb_judoka = this.nbEquipe;

                List<Phase> phaseCreated = new List<Phase>();
                foreach (MetaPhase metaphase in phases)
                {
                    if (metaphase.typePhase == 1)
                    {
                        FormatPoules formatPoules = null;
                        // A classification pool takes as its number of pools the nbQualifieMax of
                        // the phase created just before it, so such a phase must not come first.
                        // Other pools are sized from the target number of judokas per pool.
                        if (metaphase.pouleClassement)    // CAS de l'origine
                        {
                            int p = phaseCreated.Last().nbQualifieMax;
                            formatPoules = FormatPoules.GetFormatByPoule(nb_judoka, p);
                        }
                        else
                        {
                            formatPoules = FormatPoules.GetFormatByJudoka(nb_judoka, metaphase.nbJudokaParPoule);
                        }
                        int nb_poule = formatPoules.nbpouComplet + formatPoules.nbpouIncomplet;

                        // creation de la phase
                        Phase phase = OutilsFormule.CreatePhasePoule(entities, _epreuve.id, nb_judoka, nb_poule, metaphase.nbQualifies, metaphase.nbQualifies);
                        phaseCreated.Add(phase);

                        if (metaphase.pouleClassement)
                        {
                            phase.ecartement = 8;
                        }

                        // Every pool, full or not, sends nbQualifies on: 2 incomplete and 3
                        // complete pools qualifying 2 each give 10 entrants for the next phase.
                        nb_judoka = formatPoules.nbpouIncomplet * metaphase.nbQualifies + formatPoules.nbpouComplet * metaphase.nbQualifies;
                    }
                    else if (metaphase.typePhase == 2)
                    {
                        phaseCreated.Add(OutilsFormule.CreatePhaseTableau(entities,
                                                                        _epreuve.id,
                                                                        nb_judoka,
                                                                        metaphase.niveauRechage,
                                                                        metaphase.niveauRepeches,
                                                                        metaphase.bresilien == 1,
                                                                        metaphase.nbQualifies));
                        // A bracket passes on exactly its nbQualifies.
                        nb_judoka = metaphase.nbQualifies;
                    }

                    // Changes are saved after each phase, before the chaining loop below reads the
                    // phases' ids.
                    entities.SaveChanges();
                }



                // ajout les chaines de phases
                for (int j = 0; j < phaseCreated.Count; j++)
                {
                    // Labels are numbered from 1 in creation order and followed by the upper-cased
                    // name of the phase type.
                    phaseCreated.ElementAt(j).libelle = "PHASE " + (j + 1) +" : "+ ((global::Tools.Enum.TypePhaseEnum)phaseCreated.ElementAt(j).typePhase).ToString().ToUpper();

                    // The first phase gets precedent 0. Each later phase points to the id of the
                    // one before it and gets etat 1 when linkTab is set, else 0.
                    if (j - 1 < 0)
                    {
                        phaseCreated.ElementAt(j).precedent = 0;
                    }
                    else
                    {
                        phaseCreated.ElementAt(j).precedent = phaseCreated.ElementAt(j - 1).id;
                        if (phaseCreated.ElementAt(j).linkTab) phaseCreated.ElementAt(j).etat = 1;
                        else phaseCreated.ElementAt(j).etat = 0;
                }

                    // suivant points to the next phase's id, and is 0 on the last phase.
                    if (j + 1 < phaseCreated.Count)
                    {
                        phaseCreated.ElementAt(j).suivant = phaseCreated.ElementAt(j + 1).id;
                    }
                    else
                    {
                        phaseCreated.ElementAt(j).suivant = 0;
                    }

                }


                // One save stores the labels and links of the whole chain.
                entities.SaveChanges();


                // rafraichit l'epreuve dans l'accueil
                OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_equipe).UpdateControls(entities);
                // recupere la bonne epreuve dans le menu
                EpreuveControl epreuvecontrol = OutilsNavigation.GetEpreuve(DialogControleur.windows_equipe, _epreuve);
                // selection l'epreuve et la page
                epreuvecontrol.SelectSuivant(phaseCreated.FirstOrDefault(), false, entities);
            }

        }

        private void BtAvance_Click(object sender, RoutedEventArgs e)
        {

            // The editor is opened with the selected formula. On a true dialog result, the home
            // list is refreshed and the phase with precedent 0, the head of the chain, is
            // selected.
            MetaFormule mf = ComboTemplate.SelectedItem as MetaFormule;

            if (mf == null)
            {
                string message = "Veuillez sélectionner une formule !";
                global::Tools.Outils.LogTools.Alert(message, "Attention", "OK");
            }

            EditFormule f = new EditFormule(mf, _epreuve);
            // The main window is animated away while the modal editor is open and shown again once
            // it closes.
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            f.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");

            if (f.DialogResult.HasValue && f.DialogResult.Value)
            {
                EpreuveControl epreuvecontrol =OutilsNavigation.GetEpreuve(DialogControleur.windows_equipe, _epreuve);
                int idEpreuve = _epreuve.id;
                using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // rafraichit l'epreuve dans l'accueil
                    OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_equipe).UpdateControls(entities);
                    Phase phase = entities.Phase.Where(o => o.epreuve == idEpreuve && o.precedent == 0).FirstOrDefault();
                    epreuvecontrol.SelectSuivant(phase, false, entities);
                }
            }
        }

        private void ComboTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes the selection is ignored.
            if (e.AddedItems.Count == 0) return;
            MetaFormule formule = (MetaFormule)e.AddedItems[0];
            IList<MetaPhase> phases = new List<MetaPhase>();
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                phases = entities.MetaPhase.Where(o =>o.metaFormule == formule.id).OrderBy(o => o.ordre).ToList();
            }
            // The columns are reset to one per meta phase before the preview is rebuilt.
            GridSettingsInit(phases.Count);

            // creation
            int nb_j = nbEquipe;
            int nb_judoka = 0;
            int nb_matchs = 0;
            int position = 0;
            foreach (MetaPhase phase in phases)
            {
                // The chaining is the same as for existing phases, but pools are sized with
                // nbJudokaParPoule and qualify exactly nbQualifies.
                if (nb_j == 0) break;
                if (phase.typePhase == 1)
                {
                    FormatPoules formatPoules = FormatPoules.GetFormatByJudoka(nb_j, phase.nbJudokaParPoule);
                    BilanPouleControl control = new BilanPouleControl(nb_j);
                    control.RemplirBilan(formatPoules, phase.nbQualifies, phase.nbQualifies);
                    nb_judoka += control.Nb_Combats_Judokas;
                    nb_matchs += control.Nb_Combats;
                    nb_j = control.Nb_Qualifies;
                    _controls.Add(control);
                    BilanSettings.Children.Add(control);
                    Grid.SetColumn(control, position);
                    position++;
                }
                else if (phase.typePhase == 2)
                {
                    BilanTableauControl control = new BilanTableauControl(nb_j);
                    control.RemplirBilan(phase.niveauRechage, phase.niveauRepeches, phase.nbQualifies);
                    nb_judoka += control.Nb_Combats_Judokas;
                    nb_matchs += control.Nb_Combats;
                    nb_j = control.NbQualifies;
                    _controls.Add(control);
                    BilanSettings.Children.Add(control);
                    Grid.SetColumn(control, position);
                    position++;
                }

                this.BilanTotalGrid.Visibility = Visibility.Visible;

            }

            this.BilanTotalMatchTotal.Text = nb_matchs.ToString();
            this.BilanTotalMatchJudoka.Text = nb_judoka.ToString();


            // The advanced editor becomes available once a formula has been previewed.
            this.BtAvance.IsEnabled = true;
        }
        #endregion
        #region Fonction

        /// <summary>
        /// Removes the summary controls added earlier and recreates col star columns of equal
        /// weight, so each phase column gets the same width.
        /// </summary>
        private void GridSettingsInit(int col)
        {
            foreach (UIElement control in this._controls)
            {
                BilanSettings.Children.Remove(control);
            }
            BilanSettings.ColumnDefinitions.Clear();
            for (int i = 0; i < col; i++)
            {
                BilanSettings.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }
        }

        #endregion

    }
}
