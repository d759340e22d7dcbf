/*
 * Backs a team-match commissioner window: it exposes its named controls and collections under
 * generic property names, toggles team-composition and winner displays through
 * DialogControleur.SPECT, and builds the panel that validates a team match. Building that panel
 * reads the selected match from _combatSavedTemp, sorts its individual bouts by weight-category
 * order and adds one row per bout. It also sums victories and scores per team, settles the winner
 * with getVainqueurEquipe and, if the regular bouts tie, a decisive bout, then writes the result
 * text. CreateScrollingTextBlock supplies clipped labels that slide horizontally when their text
 * is wider than the space they get.
 */
using AppCommissaire.Controles;
using static AppCommissaire.Controles.DialogControleur;
using AppCommissaire.noyau;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToolTip = System.Windows.Controls.ToolTip;
using KernelImpl.Noyau.Organisation;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Interaction logic for EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        #region Binding Window

        #region Binding Comandes
        /// <summary>
        /// Runs the shared log tool from a routed command; the sender and arguments are ignored.
        /// </summary>
        public void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            global::Tools.Outils.LogTools.EnregistreLog();
        }

        /// <summary>
        /// Each execution opens a new, non-modal FontFamilyWindow, so repeated use can leave
        /// several open at once.
        /// </summary>
        public void CommandBinding_Font(object sender, ExecutedRoutedEventArgs e)
        {
            FontFamilyWindow w = new FontFamilyWindow();
            w.Show();
        }
        #endregion

        #endregion

        #region Binding SPECT
        /// <summary>
        /// These read-only properties hand out the window itself and its Equipe_-prefixed controls
        /// under neutral names, so outside code can drive them without knowing the XAML names.
        /// </summary>
        public System.Windows.Window MainWindow { get { return this; } }

        /// <summary>
        /// Returns the same collection instance on every call, so changes made by callers are
        /// changes to what this window holds.
        /// </summary>
        public ObservableCollection<Combat> Combats { get { return _combats; } }

        public ObservableCollection<Rencontre> Rencontres { get { return _rencontres; } }

        public Telerik.Windows.Controls.RadBusyIndicator RadBusyIndicator1 { get { return Equipe_RadBusyIndicator1; } }

        public Grid GridCombat { get { return Equipe_GridCombat; } }

        public TextBlock TextBlockTapis { get { return Equipe_TextBlockTapis; } }

        public RadButton ButValidOsaekomi1 { get { return Equipe_ButValidOsaekomi1; } }

        public RadButton ButRemoveOsaekomi1 { get { return Equipe_ButRemoveOsaekomi1; } }

        public RadButton ButValidOsaekomi2 { get { return Equipe_ButValidOsaekomi2; } }

        public RadButton ButRemoveOsaekomi2 { get { return Equipe_ButRemoveOsaekomi2; } }

        public MediaElement MediaGong { get { return Equipe_MediaGong; } }

        public ListBox ListBoxCombats { get { return Equipe_ListBoxCombats; } }

        public ListBox ListBoxRencontres { get { return Equipe_ListBoxRencontre; } }

        private void ButtonAfficherCompo_Click_1(object sender, RoutedEventArgs e)
        {
            // Does nothing while no match is current; otherwise the compoEquipes flag on SPECT
            // decides whether this click shows or hides the compositions.
            if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
            {
                if (DialogControleur.SPECT.compoEquipes == false)
                {
                    DialogControleur.SPECT.VoirCompoEquipes();
                }
                else
                {
                    DialogControleur.SPECT.CacherCompoEquipes();
                }
            }
        }

        public RadButton BtnAfficherCompo { get { return ButtonAfficherCompo; } }
        public RadButton BtnAfficherVainqueur { get { return ButtonAfficherVainqueur; } }
        public RadButton BtnCacherVainqueur { get { return buttonCacherVainqueur; } }

        private void ButtonAfficherVainqueur_Click_1(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle driven by SPECT.showVainqueur, unlike the hide button below, which
            // can only hide.
            if (!DialogControleur.SPECT.showVainqueur)
            {
                DialogControleur.SPECT.AfficherVainqueur();
            }
            else
            {
                DialogControleur.SPECT.CacherVainqueur();
            }
        }

        private void ButtonCacherVainqueur_Click_1(object sender, RoutedEventArgs e)
        {
            // Only hides; clicking while the winner is already hidden is a no-op.
            if (DialogControleur.SPECT.showVainqueur)
            {
                DialogControleur.SPECT.CacherVainqueur();
            }
        }

        #endregion

        /// <summary>
        /// Checks that the match's phase, the match itself and its team event all exist, returning
        /// early otherwise; a null combatSaved matches no phase and also returns. The refresh it
        /// ends with reads _combatSavedTemp, not this argument, so that field must be set before
        /// the call.
        /// </summary>
        private void updateAffichageValiderRencontre(Combat combatSaved)
        {
            Phase phase = DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combatSaved?.phase);
            if (phase == null)
                return;
            // The tie flag is cleared before the remaining lookups, so it stays false even if one
            // of them returns early.
            _egaliteEdit = false;

            Combat combat = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == combatSaved.id);
            if (combat == null)
                return;

            vue_epreuve_equipe epreuveEquipe = DialogControleur.DC.ServerData.Organisation.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
            if (epreuveEquipe == null)
                return;

            List<vue_epreuve> epreuves = DialogControleur.DC.ServerData.Organisation.vepreuves.Where(o => o.id_epreuve_equipe == phase.epreuve).ToList();

            // Starts a fresh list of modified bouts for this validation pass.
            rencontresModified = new List<Rencontre>();

            refreshRowsRencontresToEdit();
        }

        private void refreshRowsRencontresToEdit()
        {
            // Without a selected match there is nothing to draw, and the previous rows and texts
            // are left as they were.
            if (_combatSavedTemp == null)
                return;
            _egaliteEdit = false;

            // Point columns are shown only under reglementEquipe 0, the rule where
            // getVainqueurEquipe uses scores to break a tie in victories.
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
            {
                validerRencontre_columnEq1Points.Visibility = Visibility.Visible;
                validerRencontre_columnEq2Points.Visibility = Visibility.Visible;
            }
            else
            {
                validerRencontre_columnEq1Points.Visibility = Visibility.Collapsed;
                validerRencontre_columnEq2Points.Visibility = Visibility.Collapsed;
            }

            // eq1 and eq2 are dereferenced when the winner name is built, so both teams of the
            // match must be found.
            Equipe eq1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _combatSavedTemp.participant1);
            Equipe eq2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _combatSavedTemp.participant2);
            int? idVainqueur = _combatSavedTemp.vainqueur;
            removeRencontreDecisif = false;
            int scoreTotalEq1 = 0, scoreTotalEq2 = 0, nbVictoireEq1 = 0, nbVictoireEq2 = 0, scoreTotalEq1decisif = 0, scoreTotalEq2decisif = 0, victoireEq1decisif = 0, victoireEq2decisif = 0;

            validerRencontre_list.Children.Clear();
            // Bouts with id 0 are left out; ordering by fin first matters because the later
            // OrderBy is stable and keeps this order among bouts of the same category rank.
            _rencontresToEdit = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == _combatSavedTemp.id && o.id != 0).OrderBy(o => o.fin).ToList();

            List<Epreuve> listEpreuvesEq = DialogControleur.DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == _combatSavedTemp.epreuve)
                                        .OrderBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList();
            List<Epreuve> listCatePoidsPourCombatTrie = AppCommissaire.noyau.Outils.getOrdreCombats(_combatSavedTemp, listEpreuvesEq, null);
            // Maps each category id to its position in the bout order; ToDictionary throws if the
            // same category appears twice in that order.
            Dictionary<int, int> ordreEpreuves = listCatePoidsPourCombatTrie
            .Select((epreuve, index) => new { id = epreuve.id, Index = index })
            .ToDictionary(x => x.id, x => x.Index);
            // Bouts whose category is not in the order sort last. Example: order [id 7, id 3]
            // gives {7:0, 3:1}, so a bout in category 9 gets int.MaxValue and follows both.
            List<Rencontre> sortedRencontres = _rencontresToEdit.OrderBy(r => ordreEpreuves.TryGetValue(r.CatePoids, out int order) ? order : int.MaxValue).ToList();

            Rencontre rencontreDecisive = null;
            foreach (Rencontre rencontre in sortedRencontres)
            {
                // Rencontre Pas complete. Elle ne sera pas afficher
                if (rencontre.judoka1 == null && rencontre.judoka2 == null)
                    continue;

                // Bouts with at least one judoka are counted and shown.
                string categorie = getNomCategorie(rencontre);

                if (rencontre.estDecisif == false)
                {
                    // When neither judoka is the winner (a draw or an undecided bout), each side's
                    // share comes from CalculScoreWithEgalite for side 1 or 2.
                    if (rencontre.vainqueur != rencontre.judoka1 && rencontre.vainqueur != rencontre.judoka2)
                    {
                        scoreTotalEq1 += rencontre.CalculScoreWithEgalite(1);
                        scoreTotalEq2 += rencontre.CalculScoreWithEgalite(2);
                    }
                    else
                    {
                        // With a winner, the winning side gets CalculeScore and the other side
                        // CalculeScorePerdant.
                        scoreTotalEq1 += (rencontre.vainqueur == rencontre.judoka1) ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                        scoreTotalEq2 += (rencontre.vainqueur == rencontre.judoka2) ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                    }

                    // Victories are counted only for regular bouts; the decisive bout's result is
                    // kept apart so it is used only to break a tie.
                    if (rencontre.judoka1 == rencontre.vainqueur)
                    {
                        ++nbVictoireEq1;
                    }
                    if (rencontre.judoka2 == rencontre.vainqueur)
                    {
                        ++nbVictoireEq2;
                    }
                }
                else
                {
                    // Only the decisive bout reaches this branch; if several are flagged,
                    // rencontreDecisive ends as the last one in sorted order.
                    rencontreDecisive = rencontre;
                    if (rencontre.vainqueur != rencontre.judoka1 && rencontre.vainqueur != rencontre.judoka2)
                    {
                        scoreTotalEq1decisif += rencontre.CalculScoreWithEgalite(1);
                        scoreTotalEq2decisif += rencontre.CalculScoreWithEgalite(2);
                    }
                    else
                    {
                        scoreTotalEq1decisif = (rencontre.vainqueur == rencontre.judoka1) ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                        scoreTotalEq2decisif = (rencontre.vainqueur == rencontre.judoka2) ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                    }

                    if (rencontre.judoka1 == rencontre.vainqueur)
                    {
                        // The decisive victory counts as one, whatever the number of decisive
                        // bouts.
                        victoireEq1decisif = 1;
                    }
                    if (rencontre.judoka2 == rencontre.vainqueur)
                    {
                        victoireEq2decisif = 1;
                    }
                }

                // Regular rows are added in sorted order now; the decisive row waits until the
                // winner is known, because it may not be shown.
                if (rencontre.estDecisif == false)
                {
                    Grid row = CreateGridListCombatsValiderRencontre(rencontre, categorie, rencontre.estDecisif);
                    validerRencontre_list.Children.Add(row);
                }
            }

            // Regular bouts are tried alone first. Example: 3 victories to 2 gives a winner, and
            // an existing decisive bout is then hidden through removeRencontreDecisif.
            idVainqueur = getVainqueurEquipe(nbVictoireEq1, nbVictoireEq2, scoreTotalEq1, scoreTotalEq2, eq1, eq2);

            if (idVainqueur == null)
            {
                if (rencontreDecisive != null)
                {
                    // On a tie, the decisive bout's victory and score are added. Example: 2–2
                    // becomes 3–2 for the side that won it.
                    idVainqueur = getVainqueurEquipe(nbVictoireEq1 + victoireEq1decisif, nbVictoireEq2 + victoireEq2decisif, scoreTotalEq1 + scoreTotalEq1decisif, scoreTotalEq2 + scoreTotalEq2decisif, eq1, eq2);
                    if (idVainqueur == null)
                    {
                        // A tie that remains after the decisive bout is marked in _egaliteEdit.
                        _egaliteEdit = true;
                    }
                }
                else
                {
                    // A tie with no decisive bout is also marked as unresolved.
                    _egaliteEdit = true;
                }
            }
            else
            {
                if (rencontreDecisive != null)
                    removeRencontreDecisif = true;
            }

            // The decisive row is appended after all regular rows, under a "Combat décisif"
            // heading, only when it took part in settling the result.
            if (!removeRencontreDecisif && rencontreDecisive != null)
            {
                Grid row = CreateGridListCombatsValiderRencontre(rencontreDecisive, getNomCategorie(rencontreDecisive), rencontreDecisive.estDecisif);
                if (rencontreDecisive.estDecisif)
                {
                    Grid cs_textDecisif = new Grid() { Height = 35 };
                    TextBlock cs_text_Decisif = new TextBlock() { Text = "Combat décisif", FontSize = 25, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center };
                    cs_textDecisif.Children.Add(cs_text_Decisif);
                    validerRencontre_list.Children.Add(cs_textDecisif);
                }
                validerRencontre_list.Children.Add(row);
            }

            string nomVainqueur = string.Empty;
            String vainqueurD = string.Empty;
            String vainqueurF = string.Empty;
            // The " (V)" marker goes on the side that won through the decisive bout. With no
            // winner, nomVainqueur stays empty and the label reads " Vainqueur".
            if (idVainqueur == eq1.id)
            {
                nomVainqueur = eq1.libelle;
                if (rencontreDecisive != null && !removeRencontreDecisif)
                {
                    vainqueurD = " (V)";
                }
            }
            if (idVainqueur == eq2.id)
            {
                nomVainqueur = eq2.libelle;
                if (rencontreDecisive != null && !removeRencontreDecisif)
                {
                    vainqueurF = " (V)";
                }
            }

            validerRencontre_nomVainqueur.Text = nomVainqueur + " Vainqueur";
            vainqueur_equipe = nomVainqueur;

            // Example under rule 0: "A 2v 20 (V) / B 2v 20". Otherwise: "A 3v / B 2v". The counts
            // shown exclude the decisive victory.
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
            {
                validerRencontre_resultat.Text = string.Format("{0} {1}v {2}{3} / {4} {5}v {6}{7}", eq1.libelle, nbVictoireEq1, scoreTotalEq1, vainqueurD, eq2.libelle, nbVictoireEq2, scoreTotalEq2, vainqueurF);
            }
            else
            {
                validerRencontre_resultat.Text = string.Format("{0} {1}v{2} / {3} {4}v{5}", eq1.libelle, nbVictoireEq1, vainqueurD, eq2.libelle, nbVictoireEq2, vainqueurF);
            }
        }

        /// <summary>
        /// Returns the id of the team with more victories. Under reglementEquipe 0 only, equal
        /// victories fall back to the scores, and equal scores return null. Example: 2v and 2v with
        /// scores 20 and 10 give equipe1 under rule 0 and null under any other rule.
        /// </summary>
        private int? getVainqueurEquipe(int nbVictoire1, int nbVictoire2, int combatScore1, int combatScore2, Equipe equipe1, Equipe equipe2)
        {
            int? vainqueur = null;
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
            {
                if (nbVictoire1 > nbVictoire2)
                {
                    vainqueur = equipe1.id;
                }
                else if (nbVictoire2 > nbVictoire1)
                {
                    vainqueur = equipe2.id;
                }
                else if (combatScore1 > combatScore2)
                {
                    vainqueur = equipe1.id;
                }
                else if (combatScore2 > combatScore1)
                {
                    vainqueur = equipe2.id;
                }
            }
            else
            {
                if (nbVictoire1 > nbVictoire2)
                {
                    vainqueur = equipe1.id;
                }
                else if (nbVictoire2 > nbVictoire1)
                {
                    vainqueur = equipe2.id;
                }
            }

            return vainqueur;
        }

        private FrameworkElement CreateScrollingTextBlock(string text, int column, Brush foreground, int fontSize = 25)
        {
            // ClipToBounds hides the part of the text outside the canvas. A Canvas does not limit
            // its child's width, so the TextBlock keeps its full text width and can be measured.
            Canvas canvas = new Canvas() { ClipToBounds = true };
            TextBlock textBlock = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.NoWrap,
                Foreground = foreground
            };
            canvas.Children.Add(textBlock);
            // Widths are read in Loaded because ActualWidth is only set after layout; text that
            // fits gets no transform.
            textBlock.Loaded += (s, e) =>
            {
                double containerWidth = canvas.ActualWidth;
                double textWidth = textBlock.ActualWidth;

                if (textWidth > containerWidth)
                {
                    var transform = new TranslateTransform();
                    textBlock.RenderTransform = transform;

                    // Slides left by exactly the overflow and back, forever. Example: canvas 200
                    // and text 260 give To = -60, 1.5 s each way after a 0.5 s delay.
                    var animation = new DoubleAnimation
                    {
                        From = 0,
                        To = -(textWidth - containerWidth),
                        Duration = TimeSpan.FromSeconds(1.5),
                        AutoReverse = true,
                        RepeatBehavior = RepeatBehavior.Forever,
                        BeginTime = TimeSpan.FromSeconds(0.5)
                    };

                    transform.BeginAnimation(TranslateTransform.XProperty, animation);
                }
            };
            return canvas;
        }
    }
}
