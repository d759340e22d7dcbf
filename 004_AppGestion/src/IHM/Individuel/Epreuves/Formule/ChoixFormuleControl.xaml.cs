/*
 * Lets the operator choose a competition formula for one event, preview how many fights it
 * produces, and then rebuild the event's phases from that formula. InitialisationControl counts
 * the eligible judokas and filters the formulas by that count. If the event already has phases, it
 * previews them; otherwise it preselects a default formula. Changing the combo selection redraws
 * the per-phase preview from the formula's phase templates. Validating deletes the existing
 * phases, creates new ones, links them in order, saves, and navigates to the first one.
 * InitialisationControl must run before the handlers, because they all read nbJudoka, which it
 * sets.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Epreuves.Formule
{
    public partial class ChoixFormuleControl : UserControl, InterfaceUserControl
    {
        /// <summary>
        /// Number of judokas of the event who can take part. It stays zero until
        /// InitialisationControl runs and is the starting count for every preview and for phase
        /// creation.
        /// </summary>
        private int nbJudoka = 0;
        private vue_epreuve _epreuve = null;
        /// <summary>
        /// Summary controls placed in BilanSettings, kept so GridSettingsInit can remove them
        /// before a new preview is drawn.
        /// </summary>
        private List<UIElement> _controls = new List<UIElement>();

        public ChoixFormuleControl(vue_epreuve epreuve)
        {
            this.InitializeComponent();
            this._epreuve = epreuve;
        }

        public void InitialisationControl()
        {
            // Only judokas whose PeuxParticiter() returns true are counted, so this number can be
            // smaller than the event's full entry list.
            nbJudoka = Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id].Count(o => o.PeuxParticiter());

            BilanJudoka.Text = " (" + nbJudoka.ToString() + " judoka)";

            IList<MetaFormule> formules = new List<MetaFormule>();
            IList<Phase> Phases = new List<Phase>();

            Competition competition = Controles.DialogControleur.DC.competition;

            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // Formulas are kept in their ordre sequence. With exactly one judoka, formula 5 is
                // added, plus any formula whose range covers 1. A non-official competition with
                // more than one judoka lists every formula, whatever its bounds. Otherwise the
                // count must lie between minJudoka and maxJudoka, where a maxJudoka of 0 means no
                // upper bound: with 12 judokas, min 6/max 0 is listed but min 2/max 10 is not.
                foreach (MetaFormule md in db.MetaFormule.OrderBy(f => f.ordre).ToList())
                {
                    if (this.nbJudoka == 1 && md.id == 5)
                    {
                        formules.Add(md);
                    }
                    else if (!competition.IsOfficielle() && this.nbJudoka > 1)
                    {
                        formules.Add(md);
                    }
                    else if (md.minJudoka <= this.nbJudoka && (this.nbJudoka <= md.maxJudoka || md.maxJudoka == 0))
                    {
                        formules.Add(md);
                    }
                }

                // Ordering by precedent puts the first phase first, since BtValid_Click gives the
                // first phase a precedent of 0.
                Phases = db.Phase.Where(o => o.epreuve == this._epreuve.id).OrderBy(o => o.precedent).ToList();
            }

            BilanTotalGrid.Visibility = Visibility.Collapsed;
            ComboTemplate.ItemsSource = formules;

            // When phases already exist, the preview uses their stored settings (pool count,
            // min/max qualifiers) rather than a formula's templates, and the combo is left without
            // a selection.
            if (Phases.Count > 0)
            {
                GridSettingsInit(Phases.Count);

                int nbj = this.nbJudoka;
                int nbt = 0;
                int nbmj = 0;
                int nbt2 = 0;

                // nbj carries the number of qualifiers from one phase into the next. The loop
                // stops as soon as a phase leaves nobody to qualify.
                foreach (Phase phase in Phases)
                {
                    if (nbj == 0)
                    {
                        break;
                    }

                    if ((TypePhaseEnum)phase.typePhase == TypePhaseEnum.Poules)
                    {
                        // poule
                        FormatPoules f = FormatPoules.GetFormatByPoule(nbj, phase.nbPoules);
                        BilanPouleControl bilan = new BilanPouleControl(nbj);
                        bilan.RemplirBilan(f, phase.nbQualifieMin, phase.nbQualifieMax);
                        nbmj += bilan.Nb_Combats_Judokas;
                        nbt += bilan.Nb_Combats;
                        nbj = bilan.Nb_Qualifies;
                        _controls.Add(bilan);
                        this.BilanSettings.Children.Add(bilan);
                        // Each summary gets its own equal-width column. nbt2 advances only when a
                        // summary is placed, so phases of another type leave no empty column.
                        Grid.SetColumn(bilan, nbt2);
                        nbt2++;
                    }
                    else if ((TypePhaseEnum)phase.typePhase == TypePhaseEnum.Tableau)
                    {

                        //tableau
                        BilanTableauControl bilan = new BilanTableauControl(nbj);

                        bilan.RemplirBilan(phase.niveauRepechage, phase.niveauRepeches, phase.nbQualifieMax);
                        nbmj += bilan.Nb_Combats_Judokas;
                        nbt += bilan.Nb_Combats;
                        nbj = bilan.NbQualifies;

                        _controls.Add(bilan);
                        this.BilanSettings.Children.Add(bilan);
                        Grid.SetColumn(bilan, nbt2);
                        nbt2++;
                    }

                    // The totals row appears only once at least one phase has been processed; if
                    // the loop breaks immediately, it stays collapsed.
                    this.BilanTotalGrid.Visibility = Visibility.Visible;
                }

                // nbt sums the fights of all phases and nbmj sums the per-judoka fight counts
                // reported by each summary.
                this.BilanTotalMatchTotal.Text = nbt.ToString();
                this.BilanTotalMatchJudoka.Text = nbmj.ToString();
            }

            if (Phases.Count == 0)
            {
                // If the competition's configured formula is among the filtered ones, it is
                // preselected. Otherwise the first formula whose judoka range fits is chosen.
                // Setting SelectedItem raises ComboTemplate_SelectionChanged, which draws the
                // preview.
                MetaFormule mframeDefault = formules.FirstOrDefault(o => o.id == Controles.DialogControleur.DC.competition.formule);
                if (mframeDefault == null)
                {
                    ComboTemplate.SelectedItem = formules.FirstOrDefault(meta => meta.minJudoka <= this.nbJudoka && (this.nbJudoka <= meta.maxJudoka || meta.maxJudoka == 0));
                }
                else
                {
                    ComboTemplate.SelectedItem = mframeDefault;
                }
            }
        }

        private void BtValid_Click(object sender, RoutedEventArgs e)
        {
            if (ComboTemplate.SelectedItem == null)
            {
                string msg = "Veuillez choisir une formule afin de valider votre choix.";
                string title = "Validation";

                LogTools.Alert(msg, title, "OK");
            }
            else
            {
                using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    // The event's current phases are deleted first, so the new set replaces them
                    // rather than adding to them.
                    OutilsFormule.DeletePhase(db, this._epreuve.id);

                    MetaFormule formule = ComboTemplate.SelectedItem as MetaFormule;
                    IList<MetaPhase> MetaPhases = db.MetaPhase.Where(o => o.metaFormule == formule.id).OrderBy(o => o.ordre).ToList();
                    int nbj = this.nbJudoka;
                    List<Phase> phases = new List<Phase>();

                    foreach (MetaPhase MetaPhase in MetaPhases)
                    {
                        if ((TypePhaseEnum)MetaPhase.typePhase == TypePhaseEnum.Poules)
                        {
                            // phase poule
                            FormatPoules f = null;
                            // A classification pool phase takes its pool count from the previous
                            // phase's nbQualifieMax. This relies on an earlier phase having been
                            // created in this loop.
                            if (MetaPhase.pouleClassement)
                            {
                                int nbQualifieMax = phases.Last().nbQualifieMax;
                                f = FormatPoules.GetFormatByPoule(nbj, nbQualifieMax);
                            }
                            else
                            {
                                f = FormatPoules.GetFormatByJudoka(nbj, MetaPhase.nbJudokaParPoule);
                            }

                            // Complete and incomplete pools together give the number of pools
                            // stored on the phase.
                            int nbpoules = f.nbpouComplet + f.nbpouIncomplet;
                            // The minimum and the maximum number of qualifiers are both set to the
                            // template's nbQualifies.
                            Phase phase = OutilsFormule.CreatePhasePoule(db, this._epreuve.id, nbj, nbpoules, MetaPhase.nbQualifies, MetaPhase.nbQualifies);
                            phases.Add(phase);

                            if (MetaPhase.pouleClassement)
                            {
                                phase.ecartement = 8;
                            }

                            // The next phase starts with every pool's qualifiers. For example, 3
                            // complete pools and 1 incomplete pool with 2 qualifiers each give 8
                            // judokas.
                            nbj = f.nbpouIncomplet * MetaPhase.nbQualifies + f.nbpouComplet * MetaPhase.nbQualifies;
                        }
                        else if ((TypePhaseEnum)MetaPhase.typePhase == TypePhaseEnum.Tableau)
                        {
                            // phase tableau
                            Phase phase = OutilsFormule.CreatePhaseTableau(db, this._epreuve.id, nbj, MetaPhase.niveauRechage, MetaPhase.niveauRepeches, MetaPhase.bresilien == 1, MetaPhase.nbQualifies);
                            phases.Add(phase);
                            // A bracket phase passes on exactly the template's nbQualifies
                            // judokas.
                            nbj = MetaPhase.nbQualifies;
                        }

                        // Saving after each phase assigns its database id, which the linking loop
                        // below needs for precedent and suivant.
                        db.SaveChanges();
                    }



                    for (int i = 0; i < phases.Count; i++)
                    {

                        // Labels are numbered from 1 and use the upper-cased phase type name, e.g.
                        // "PHASE 2 : TABLEAU".
                        phases.ElementAt(i).libelle = "PHASE " + (i + 1).ToString() + " : " + ((TypePhaseEnum)phases.ElementAt(i).typePhase).ToString().ToUpper();

                        // Every phase after the first points to its predecessor and gets etat 1 if
                        // linkTab is set, else 0. The first phase keeps precedent 0 and its etat
                        // is not touched here.
                        if (i - 1 >= 0)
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

                        // suivant holds the next phase's id, with 0 marking the last phase.
                        if (i + 1 < phases.Count)
                        {
                            phases.ElementAt(i).suivant = phases.ElementAt(i + 1).id;
                        }
                        else
                        {
                            phases.ElementAt(i).suivant = 0;
                        }
                    }

                    // A second save persists the labels and links set above.
                    db.SaveChanges();

                    // The event list is refreshed with the same context before the event view
                    // moves to the first new phase.
                    OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_individuel).UpdateControls(db);

                    var ctrl = OutilsNavigation.GetEpreuve(DialogControleur.windows_individuel, this._epreuve);
                    ctrl.SelectSuivant(phases.FirstOrDefault(), false, db);
                }
            }
        }



        private void BtAvance_Click(object sender, RoutedEventArgs e)
        {
            MetaFormule mf = ComboTemplate.SelectedItem as MetaFormule;
            if (mf == null)
            {
                string msg = "Veuillez sélectionner une formule !";
                LogTools.Alert(msg, "Attention", "OK");
            }

            // The selected formula is handed to the advanced editor, and the main window is
            // animated out and back in around the modal dialog.
            EditFormule frm = new EditFormule(mf, this._epreuve);
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            frm.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");

            // Only an accepted dialog triggers a refresh; a cancelled or closed one leaves the
            // view as it was.
            if (frm.DialogResult.HasValue && frm.DialogResult.Value)
            {
                EpreuveControl c = OutilsNavigation.GetEpreuve(DialogControleur.windows_individuel, this._epreuve);
                int idEpreuve = _epreuve.id;

                using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_individuel).UpdateControls(db);
                    // The first phase is found by precedent 0, the value the linking loop gives
                    // the head of the chain.
                    Phase p = db.Phase.FirstOrDefault(o => o.epreuve == idEpreuve && o.precedent == 0);
                    c.SelectSuivant(p, false, db);
                }
            }
        }

        private void ComboTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An event with nothing added (a deselection) leaves the current preview unchanged.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            MetaFormule WplateformuleSelected = (MetaFormule)e.AddedItems[0];
            IList<MetaPhase> MetaPhases = new List<MetaPhase>();

            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // The templates are loaded in their ordre sequence, which is also the order the
                // phases are created in on validation.
                MetaPhases = db.MetaPhase.Where(o => o.metaFormule == WplateformuleSelected.id).OrderBy(o => o.ordre).ToList();
            }

            GridSettingsInit(MetaPhases.Count);

            int nbj = this.nbJudoka;
            int nbt = 0;
            int nbmj = 0;
            int nbt2 = 0;

            foreach (MetaPhase MetaPhase in MetaPhases)
            {
                if (nbj == 0)
                {
                    break;
                }

                if ((TypePhaseEnum)MetaPhase.typePhase == TypePhaseEnum.Poules)
                {
                    // poule
                    FormatPoules f = FormatPoules.GetFormatByJudoka(nbj, MetaPhase.nbJudokaParPoule);
                    BilanPouleControl bilan = new BilanPouleControl(nbj);
                    bilan.RemplirBilan(f, MetaPhase.nbQualifies, MetaPhase.nbQualifies);
                    nbmj += bilan.Nb_Combats_Judokas;
                    nbt += bilan.Nb_Combats;
                    nbj = bilan.Nb_Qualifies;
                    _controls.Add(bilan);
                    this.BilanSettings.Children.Add(bilan);
                    Grid.SetColumn(bilan, nbt2);
                    nbt2++;
                }
                else if ((TypePhaseEnum)MetaPhase.typePhase == TypePhaseEnum.Tableau)
                {
                    //tableau
                    BilanTableauControl bilan = new BilanTableauControl(nbj);

                    bilan.RemplirBilan(MetaPhase.niveauRechage, MetaPhase.niveauRepeches, MetaPhase.nbQualifies);
                    nbmj += bilan.Nb_Combats_Judokas;
                    nbt += bilan.Nb_Combats;
                    nbj = bilan.NbQualifies;

                    _controls.Add(bilan);
                    this.BilanSettings.Children.Add(bilan);
                    Grid.SetColumn(bilan, nbt2);
                    nbt2++;
                }

                this.BilanTotalGrid.Visibility = Visibility.Visible;
            }

            this.BilanTotalMatchTotal.Text = nbt.ToString();
            this.BilanTotalMatchJudoka.Text = nbmj.ToString();

            // The advanced button becomes usable only once a formula has been previewed.
            BtAvance.IsEnabled = true;
        }

        /// <summary>
        /// Removes the previous summary controls and rebuilds col equal-width star columns. A col
        /// of 0 leaves the grid with no column definitions.
        /// </summary>
        private void GridSettingsInit(int col)
        {
            foreach (UIElement uiElement in _controls)
            {
                this.BilanSettings.Children.Remove(uiElement);
            }

            this.BilanSettings.ColumnDefinitions.Clear();

            for (int i = 0; i < col; i++)
            {
                this.BilanSettings.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
        }
    }
}
