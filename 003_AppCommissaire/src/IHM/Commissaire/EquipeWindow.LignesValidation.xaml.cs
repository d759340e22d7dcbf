/*
 * Builds the rows and the tie popup for validating a team match in the commissioner window.
 * CreateGridListCombatsValiderRencontre turns one bout (Rencontre) into a row with the judoka
 * names, the encoded scores and, only when reglementEquipe is 0, the team points; the score cell
 * opens the bout editor on click and shows an edit icon on hover. showPopupEgalite fills the tie
 * popup with each team's victories and points, taken either from the bouts in _rencontresToEdit or
 * from the stored combat. The Yes button switches to choosing a decisive bout by draw, while the
 * No button sends any edited results and then returns to validation or drops the combat from the
 * list. All of these read the shared _combatSavedTemp, so it must be set before the popup or its
 * buttons are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JudoClient.Communication;
using Telerik.Windows.Controls;
using AppCommissaire.Controles;
using AppCommissaire.noyau.Struct;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Organisation;
using Tools.Outils;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        /// <summary>
        /// Returns a 50px-high Grid for one bout, with judokas resolved by id from the server data.
        /// When either judoka is not found, judokaExist is false and the score cells get neither
        /// click nor hover handlers, so an incomplete bout cannot be opened for editing.
        /// </summary>
        private Grid CreateGridListCombatsValiderRencontre(Rencontre rencontre, String epreuve, Boolean estDecisif)
        {
            // add combat

            Judoka judoka1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka1);
            Judoka judoka2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka2);
            Boolean judokaExist = true;
            if (judoka1 == null || judoka2 == null)
                judokaExist = false;
            // With a missing judoka the null-conditional gives a null surname, and the label
            // becomes only the space plus whatever FormatPrenom returns.
            String judoka1_nom = judoka1?.nom.ToUpper();
            String judoka1_prenom = FormatPrenom(judoka1?.prenom);
            String judoka2_nom = judoka2?.nom.ToUpper();
            String judoka2_prenom = FormatPrenom(judoka2?.prenom);
            String judoka1_libelle = judoka1_nom + " " + judoka1_prenom;
            String judoka2_libelle = judoka2_nom + " " + judoka2_prenom;
            // Each score packs three decimal digits: hundreds for ippon, tens for wazaari, units
            // for yuko. For example, score1 = 210 gives ippon 2, wazaari 1 and yuko 0.
            int score1_ipon = rencontre.score1 / 100;
            int score1_wazaari = (rencontre.score1 / 10) % 10;
            int score1_yuko = (rencontre.score1 % 10);
            int score2_ipon = rencontre.score2 / 100;
            int score2_wazaari = (rencontre.score2 / 10) % 10;
            int score2_yuko = (rencontre.score2 % 10);
            // For any etatJ1 other than 1 or 7, the opponent's displayed ippon digit is forced to
            // 1, whatever was stored. The same rule is applied the other way round for judoka 2.
            if (rencontre.etatJ1 != 1
                && rencontre.etatJ1 != 7)
            {
                score2_ipon = 1;
            }
            if (rencontre.etatJ2 != 1
                && rencontre.etatJ2 != 7)
            {
                score1_ipon = 1;
            }
            // Score text is the three digits, a dash, then the text GenerateScoreForController
            // builds from the judoka's state and penalties.
            String score1 = score1_ipon.ToString() + score1_wazaari.ToString() + score1_yuko.ToString() + "-" + GenerateScoreForController(rencontre.etatJ1, rencontre.penalite1);
            String score2 = score2_ipon.ToString() + score2_wazaari.ToString() + score2_yuko.ToString() + "-" + GenerateScoreForController(rencontre.etatJ2, rencontre.penalite2);
            int colorsInt = -1; // -1 = egalite, 1 = vainqueur judoka 1, 2 = vainqueur judoka 2
            // colorsInt stays -1 when the winner id matches neither judoka, which selects the tie
            // brush for both names below.
            if (rencontre.vainqueur == judoka1?.id)
                colorsInt = 1;
            if (rencontre.vainqueur == judoka2?.id)
                colorsInt = 2;
            // The winner gets CalculeScore and the other side CalculeScorePerdant; when the winner
            // is neither judoka, the block below replaces both with CalculScoreWithEgalite for
            // side 1 and side 2.
            int scorePoints1 = rencontre.vainqueur == rencontre.judoka1 ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
            int scorePoints2 = rencontre.vainqueur == rencontre.judoka2 ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
            if (rencontre.vainqueur != rencontre.judoka1 && rencontre.vainqueur != rencontre.judoka2)
            {
                scorePoints1 = rencontre.CalculScoreWithEgalite(1);
                scorePoints2 = rencontre.CalculScoreWithEgalite(2);
            }
            // Columns are: 0 the event label (100px), 1 judoka 1's name, 2 the 240px score cell, 3
            // judoka 2's name, and then two 100px point columns only under reglementEquipe 0.
            Grid grid_combat = new Grid() { Height = 50 };
            grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });
            // Both name columns share the "NomJudoka" size group, so within the same shared-size
            // scope every row's name columns take the width of the widest name.
            grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = "NomJudoka" });
            grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(240) });
            grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = "NomJudoka" });
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
            {
                grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) }); // score1 libelle
                grid_combat.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) }); // score2 libelle
            }
            // A decisive bout is drawn in yellow, others in white; the same rule is used for every
            // score and points cell of the row.
            grid_combat.Children.Add(createItemTextBlockScore(rencontre, epreuve, 0, estDecisif ? Brushes.Yellow : Brushes.White, 25));
            // Grid.SetColumn targets the child just added, so each Add must come immediately
            // before its SetColumn.
            Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 0);
            // Name colour comes from window resources: FGEquipeVainqueur for the winner,
            // FGEquipePerdante for the loser, and FGEquipeEgalite for both on a tie. FindResource
            // throws if a key is absent.
            grid_combat.Children.Add(createItemTextBlockScore(rencontre, judoka1_libelle, 1, colorsInt == -1 ? (SolidColorBrush)this.FindResource("FGEquipeEgalite") : (colorsInt == 1 ? (SolidColorBrush)this.FindResource("FGEquipeVainqueur") : (SolidColorBrush)this.FindResource("FGEquipePerdante")), 20)); // colonne Equipe 1
            Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 1);
            // The nested grid's two 120px columns add up to the 240px of column 2, holding score 1
            // and score 2 side by side.
            Grid grid_score1 = new Grid();
            grid_score1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120) });
            grid_score1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120) });
            grid_combat.Children.Add(grid_score1); // colonne score de l'equipe 1
            Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 2);
            if (judokaExist)
            {
                // One handler serves both events and tells enter from leave by the routed event,
                // toggling the edit icon in this cell.
                grid_score1.MouseEnter += new MouseEventHandler(ScoreCell_MouseEnterLeave);
                grid_score1.MouseLeave += new MouseEventHandler(ScoreCell_MouseEnterLeave);
            }
            if (judokaExist)
            {
                grid_score1.Children.Add(createItemTextBlockScore(rencontre, score1, 2, estDecisif ? Brushes.Yellow : Brushes.White, 25, TextBlockScore_MouseLeftButtonDown)); // colonne score de l'equipe 1
            }
            else
            {
                grid_score1.Children.Add(createItemTextBlockScore(rencontre, score1, 2, estDecisif ? Brushes.Yellow : Brushes.White, 25)); // colonne score de l'equipe 1
            }
            Grid.SetColumn(grid_score1.Children[grid_score1.Children.Count - 1], 0);

            if(judokaExist)
            {
                grid_score1.Children.Add(createItemTextBlockScore(rencontre, score2, 3, estDecisif ? Brushes.Yellow : Brushes.White, 25, TextBlockScore_MouseLeftButtonDown)); // colonne score de l'equipe 2
            }
            else
            {
                grid_score1.Children.Add(createItemTextBlockScore(rencontre, score2, 3, estDecisif ? Brushes.Yellow : Brushes.White, 25)); // colonne score de l'equipe 2
            }
            Grid.SetColumn(grid_score1.Children[grid_score1.Children.Count - 1], 1);

            // The edit icon sits in the nested grid's column 1, on top of score 2 at the bottom
            // right. It starts Collapsed and only appears through the hover handler.
            var imageEdit = new Image()
            {
                Width = 30,
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Source = new BitmapImage(new Uri(@"pack://application:,,,/Tools;component/data/images/icons/white/edit_rounded-32.png")),
                Visibility = Visibility.Collapsed
            };
            
            grid_score1.Children.Add(imageEdit);
            Grid.SetColumn(grid_score1.Children[grid_score1.Children.Count - 1], 1);

            grid_combat.Children.Add(createItemTextBlockScore(rencontre, judoka2_libelle, 3, colorsInt == -1 ? (SolidColorBrush)this.FindResource("FGEquipeEgalite") : (colorsInt == 2 ? (SolidColorBrush)this.FindResource("FGEquipeVainqueur") : (SolidColorBrush)this.FindResource("FGEquipePerdante")), 20)); // colonne Equipe 2
            Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 3);
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
            {
                grid_combat.Children.Add(createItemTextBlockScore(rencontre, scorePoints1.ToString(), 5, estDecisif ? Brushes.Yellow : Brushes.White, 25)); // score1 points
                Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 4);
                grid_combat.Children.Add(createItemTextBlockScore(rencontre, scorePoints2.ToString(), 6, estDecisif ? Brushes.Yellow : Brushes.White, 25)); // score2 points
                Grid.SetColumn(grid_combat.Children[grid_combat.Children.Count - 1], 5);
            }
            return grid_combat;
        }

        /// <summary>
        /// Acts only on the first click of a sequence (ClickCount 1) and only when the clicked
        /// TextBlock's Tag holds a Rencontre, which it passes to showEditRencontre.
        /// </summary>
        void TextBlockScore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {// Single click
                var tb = sender as TextBlock;
                if (tb.Tag is Rencontre)
                {
                    showEditRencontre((Rencontre)tb.Tag);
                }
            }
        }

        /// <summary>
        /// Uses the first Image among the cell's children and does nothing if there is none.
        /// Leaving sets Hidden rather than Collapsed, so after the first hover the icon keeps its
        /// layout space.
        /// </summary>
        private void ScoreCell_MouseEnterLeave(object sender, MouseEventArgs e)
        {
            var cell = sender as Grid;
            if (cell != null)
            {
                var image = cell.Children.OfType<Image>().FirstOrDefault();
                if (image == null) return; // only work for grid with 1 img

                if (e.RoutedEvent == Grid.MouseEnterEvent)
                {
                    image.Visibility = Visibility.Visible;
                }
                else if (e.RoutedEvent == Grid.MouseLeaveEvent)
                {
                    image.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Looks in the TextBlock's parent Grid for images in the same row and in column 3, and
        /// shows or hides them on enter and leave. It returns early when the parent is not a Grid.
        /// </summary>
        private void TextBlockScore_MouseEnterLeaveButtonDown(object sender, MouseEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (!(textBlock.Parent is Grid)) return;

            var grid = (Grid)textBlock.Parent;
            int row = Grid.GetRow(textBlock);
            int column = 3;

            var cellItems = grid.Children
                            .Cast<UIElement>()
                            .Where(child => Grid.GetRow(child) == row && Grid.GetColumn(child) == column);

            foreach (var item in cellItems)
            {
                if (item is Image image)
                {
                    if (e.RoutedEvent == UIElement.MouseEnterEvent)
                    {
                        image.Visibility = Visibility.Visible;
                    }
                    else if (e.RoutedEvent == UIElement.MouseLeaveEvent)
                    {
                        image.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the four labels first, so an early return below leaves the popup blank and
        /// hidden. It returns without showing anything when _combatSavedTemp is null or either team
        /// id is not found.
        /// </summary>
        private void showPopupEgalite(Boolean editMode = false)
        {
            this.labelAjoutCombatBarrageEquipes1.Content = string.Empty;
            this.labelAjoutCombatBarrageEquipes1_nbv_points.Content = string.Empty;
            this.labelAjoutCombatBarrageEquipes2.Content = string.Empty;
            this.labelAjoutCombatBarrageEquipes2_nbv_points.Content = string.Empty;

            String libelleEquipe1 = string.Empty;
            String libelleEquipe2 = string.Empty;
            int nbvVictoire1 = 0;
            int nbvVictoire2 = 0;

            int nbPoints1 = 0;
            int nbPoints2 = 0;
            
            if (_combatSavedTemp == null) return;

            Equipe equipe1 = null;
            Equipe equipe2 = null;

            // Team lookups run while holding the collection's SyncRoot through TimedLock, so the
            // list is not enumerated unguarded.
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Equipes as ICollection).SyncRoot))
            {
                equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _combatSavedTemp.participant1);
                equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _combatSavedTemp.participant2);
            }

            if (equipe1 == null || equipe2 == null) return;

            libelleEquipe1 = equipe1.libelle;
            libelleEquipe2 = equipe2.libelle;

            if (editMode)
            {
                // In edit mode the totals are rebuilt from _rencontresToEdit. Bouts missing a
                // judoka and decisive bouts are skipped, and points follow the same winner, loser
                // or tie rule as the row display. For example, three counted bouts won twice by
                // side 1 and once by side 2 give 2 and 1 victories.
                foreach (Rencontre o in _rencontresToEdit)
                {
                    if (o.judoka1 == null
                        || o.judoka2 == null)
                        continue;
                    if (o.estDecisif)
                        continue;
                    if (o.vainqueur == o.judoka1 || o.vainqueur == o.judoka2)
                    {
                        nbPoints1 += o.vainqueur == o.judoka1 ? o.CalculeScore() : o.CalculeScorePerdant();
                        nbPoints2 += o.vainqueur == o.judoka2 ? o.CalculeScore() : o.CalculeScorePerdant();
                    }
                    else
                    {
                        nbPoints1 += o.CalculScoreWithEgalite(1);
                        nbPoints2 += o.CalculScoreWithEgalite(2);
                    }

                    if (o.judoka1 == o.vainqueur)
                    {
                        nbvVictoire1++;
                    }
                    if (o.judoka2 == o.vainqueur)
                    {
                        nbvVictoire2++;
                    }
                }
            }
            else
            {
                // Outside edit mode the totals come from the stored combat, found by id under its
                // collection lock. If the combat is not found, both teams show 0.
                Combat c = null;
                using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Combats as ICollection).SyncRoot))
                {
                    c = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == _combatSavedTemp.id);
                }
                if(c != null)
                {
                    // Victory counts are swapped when the combat's participant order differs from
                    // equipe1 and equipe2.
                    nbvVictoire1 = c.participant1 == equipe1.id ? c.nbVictoire1 : c.nbVictoire2;
                    nbvVictoire2 = c.participant2 == equipe2.id ? c.nbVictoire2 : c.nbVictoire1;

                    nbPoints1 = c.participant1 == equipe1.id ? c.score1 : c.score2;
                    nbPoints2 = c.participant2 == equipe2.id ? c.score2 : c.score2;
                }
            }
            labelAjoutCombatBarrageEquipes1.Content = equipe1.libelle;
            // Label text is the victory count with "V", followed by points with "pts" only under
            // reglementEquipe 0. For example, 2 victories and 15 points display as "2V15pts".
            labelAjoutCombatBarrageEquipes1_nbv_points.Content = nbvVictoire1.ToString() + "V";
            if(DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
                labelAjoutCombatBarrageEquipes1_nbv_points.Content += nbPoints1.ToString() + "pts";
            labelAjoutCombatBarrageEquipes2.Content = equipe2.libelle;
            labelAjoutCombatBarrageEquipes2_nbv_points.Content = nbvVictoire2.ToString() + "V";
            if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
                labelAjoutCombatBarrageEquipes2_nbv_points.Content += nbPoints2.ToString() + "pts";


            popupEgaliteAjoutCombatBarrage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Yes answer: clears any earlier draw selection, hides validation and the popup, and shows
        /// the decisive-choice panel with its validate button disabled. It also shows the draw on
        /// the spectator display and lists this combat's bouts as choices.
        /// </summary>
        private void BtnCombatBarrageOui_Click(object sender, RoutedEventArgs e)
        {
            //set decisif
            if (_combatSavedTemp == null) return;
            _epreuveSelectedTirage = null;
            validerRencontre.Visibility = Visibility.Collapsed;
            popupEgaliteAjoutCombatBarrage.Visibility = Visibility.Collapsed;

            // affiche choix tirage decisif
            ChoixCombatDecisif.Visibility = Visibility.Visible;
            ButValiderTirage.IsEnabled = false;

            // affiche le tirage sur la BE
            DialogControleur.SPECT.AfficherTirageAuSort(true);

            // j'ai besoin des rencontres de ce combats
            List<Rencontre> rencontreList = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == _combatSavedTemp.id).ToList();
            // trier les rencontres : sans vainqueur d'abord, puis par heure de fin
            rencontreList = rencontreList.OrderBy(r => r.vainqueur == int.MinValue ? 0 : 1).ThenBy(r => r.fin).ToList();
            Epreuve_Equipe ep_eq = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == this._combatSavedTemp.epreuve);

            List<Epreuve> allEpreuves = DialogControleur.DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == ep_eq.id)
            .OrderBy(o => o.sexe) // Sexe
            .ThenBy(o => o.poidsMin) // Poids Min
            .ThenBy(o => o.poidsMax) // Poids Max
            .ToList();

            // Cleared first so that reopening the choice does not stack duplicate entries.
            choixDecisif_list.Children.Clear();

            // Bouts come ordered with those still without a winner first. A bout is left out when
            // its weight category or either judoka cannot be found.
            foreach (Rencontre rencontre in rencontreList)
            {
                Epreuve ep = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == rencontre.CatePoids);
                if (ep != null)
                {
                    Judoka judoka1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka1);
                    Judoka judoka2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka2);
                    if (judoka1 != null && judoka2 != null)
                    {
                        
                        Border grid_rencontre = CreateGridRencontreChoixDecisif(ep, judoka1, judoka2);
                        choixDecisif_list.Children.Add(grid_rencontre);
                    }
                }
            }
        }

        /// <summary>
        /// No answer: hides the popup and validation. In tie-edit mode it sends the modified bouts,
        /// then either reopens validation with no winner set or removes the combat from the local
        /// list.
        /// </summary>
        private void BtnCombatBarrageNon_Click(object sender, RoutedEventArgs e)
        {
            popupEgaliteAjoutCombatBarrage.Visibility = Visibility.Collapsed;
            validerRencontre.Visibility = Visibility.Collapsed;
            //
            // edit mode
            //
            if (_egaliteEdit)
            {
                validerRencontre.Visibility = Visibility.Collapsed;

                IList<System.Xml.Linq.XElement> rLTemp = new List<System.Xml.Linq.XElement>();
                // Each bout's combat is updated before the bout is serialized. When
                // removeRencontreDecisif is set, decisive bouts are neither updated nor sent.
                foreach (Rencontre r in rencontresModified)
                {
                    if (this.removeRencontreDecisif && r.estDecisif)
                        continue; // remove the decisif

                    r.UpdateCombat(default(int?), DialogControleur.DC.ServerData); // met a jour le combat de la rencontre

                    // ajoute le xml a la liste
                    rLTemp.Add(r.ToXml());
                }
                // Results go to the server in one batch, and only when at least one bout remains.
                if (rLTemp.Count > 0) JudoClient.Communication.Deroulement.SendResultsRencontres(DialogControleur.DC.Connection.Client, rLTemp);
            }

            //
            // validerRencontreComp
            //
            if (_validerRencontreApresEgalite)
            {
                // Clearing vainqueur_equipe before refreshing makes the validation panel show no
                // winning team, and the spectator display is then asked to show the winner.
                validerRencontre.Visibility = Visibility.Visible;
                this.vainqueur_equipe = string.Empty;
                this.updateAffichageValiderRencontre(_combatSavedTemp);

                DialogControleur.SPECT.AfficherVainqueur();
            }
            else
            {
                // On retire le combat de la liste
                Combat temp = this._combats.FirstOrDefault(o => o.id == this._combatSavedTemp.id);
                // Both branches clear the combat and bout selections; the combat is removed only
                // when it is still in _combats.
                if (temp != null)
                {
                    this._combats.Remove(temp);
                    this.ListBoxCombats.SelectedItem = null;
                    this.ListBoxRencontres.SelectedItem = null;
                }
                else
                {
                    this.ListBoxCombats.SelectedItem = null;
                    this.ListBoxRencontres.SelectedItem = null;
                }
            }
        }
    }
}
