/*
 * Runs the decisive-bout step of a team match. It builds one selectable card per epreuve, starts a
 * draw on the spectator window among the checked epreuves, and highlights the epreuve the draw
 * returns. It then creates a golden-score decisive rencontre copied from that epreuve's base
 * rencontre and selects its combat. Edited rencontres are validated by sending them to the server
 * and to JudoTV. The fields _combatSavedTemp and _epreuveSelectedTirage are shared, so
 * SetEpreuveTirage must run before ButValiderTirage_Click, and the card nesting built here is
 * walked by two other methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppCommissaire.Controles;
using AppCommissaire.noyau.Struct;
using JudoClient;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using Tools;
using Tools.Enum;
using Tools.Outils;
using Deroulement = KernelImpl.Noyau.Deroulement;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        /// <summary>
        /// Builds one card for an epreuve: a rounded Border holding a four-column Grid with a check
        /// icon, judoka1, the epreuve name with its checkbox, and judoka2. The Border and the
        /// CheckBox both carry the epreuve in Tag. ButLancerTirage_Click reads the CheckBox tag and
        /// SetEpreuveTirage reads the Border tag, so this nesting must stay as built. Each call
        /// also rewrites both team name labels, so the last card built decides them.
        /// </summary>
        private Border CreateGridRencontreChoixDecisif(Epreuve epreuve, Judoka judoka1, Judoka judoka2)
        {
            // Team lookup by the judoka's equipe id; FirstOrDefault gives null when no team
            // matches, and the next lines turn that into an empty label.
            Equipe E1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == judoka1.equipe);
            Equipe E2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == judoka2.equipe);

            choixDecisifNomEquipe1.Text = E1 == null ? string.Empty : E1.libelle;
            choixDecisifNomEquipe2.Text = E2 == null ? string.Empty : E2.libelle;

            var contentGrid = new Grid
            {
                Height = 60,
                Margin = new Thickness(5),
                Background = Brushes.Transparent
            };

            // The icon column is 50 px and the centre epreuve block is 120 px; the two judoka
            // columns are star columns that split the remaining width equally.
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The icon starts Hidden rather than Collapsed, so it keeps its 30x30 space;
            // SetEpreuveTirage makes it visible on the drawn card only.
            Image valideImg = new Image
            {
                Width = 30,
                Height = 30,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Source = new BitmapImage(new Uri(@"pack://application:,,,/Tools;component/data/images/icons/white/valid-32.png", UriKind.Absolute)),

                Visibility = Visibility.Hidden
            };
            Grid.SetRowSpan(valideImg, 2);
            contentGrid.Children.Add(valideImg);


            // A true sexe value maps to the feminine code and false to the masculine code, shown
            // in brackets after the name.
            var sexe1 = (judoka1.sexe) ? EpreuveSexeEnum.Feminin.ToCode() : EpreuveSexeEnum.Masculin.ToCode();
            var sexe2 = (judoka2.sexe) ? EpreuveSexeEnum.Feminin.ToCode() : EpreuveSexeEnum.Masculin.ToCode();
            // j1 à gauche
            var judoka1Text = new TextBlock
            {
                Text = $"{judoka1.nom.ToUpper()} {judoka1.prenom} ({sexe1})",
                FontSize = 20,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(50, 0, 0, 0),
                Style = (Style)FindResource("JudokaTextStyle")
            };
            Grid.SetColumn(judoka1Text, 1);
            contentGrid.Children.Add(judoka1Text);

            // checkbox au milieu
            var stackCheckBox = new Grid();
            // The 80 px name column and the 30 px checkbox column total 110 px, which fits inside
            // the 120 px centre column of the outer grid.
            stackCheckBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            stackCheckBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            Grid.SetColumn(stackCheckBox, 2);
            contentGrid.Children.Add(stackCheckBox);

            var epreuveText = new TextBlock
            {
                Text = epreuve.nom,
                FontSize = 20,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(epreuveText, 0);
            stackCheckBox.Children.Add(epreuveText);

            // Every card starts checked, so by default all listed epreuves take part in the draw.
            var toggleCheckBox = new CheckBox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Style = (Style)FindResource("CustomCheckBoxStyle"),
                IsChecked = true
            };
            toggleCheckBox.Tag = epreuve;
            Grid.SetColumn(toggleCheckBox, 1);
            stackCheckBox.Children.Add(toggleCheckBox);

            // j2 à droite
            judoka1Text = new TextBlock
            {
                Text = $"{judoka2.nom.ToUpper()} {judoka2.prenom} ({sexe2})",
                FontSize = 20,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 50, 0),
                Style = (Style)FindResource("JudokaTextStyle")
            };
            // The variable is reused here for the second judoka. Its block sits in column 3,
            // right-aligned, with a right margin that mirrors the left margin of the first judoka.
            Grid.SetColumn(judoka1Text, 3);
            contentGrid.Children.Add(judoka1Text);


            // The initial dark grey background with no border is what SetEpreuveTirage later
            // replaces to highlight a card or reset it.
            var borderContainer = new Border
            {
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                Child = contentGrid,
                CornerRadius = new CornerRadius(20),
                Margin = new Thickness(5),
                Background = new BrushConverter().ConvertFromString("#2e2e2e") as SolidColorBrush
            };

            borderContainer.Tag = epreuve;

            return borderContainer;
        }

        /// <summary>
        /// Disables both draw buttons and shows the in-progress animation, then collects the
        /// epreuves whose checkbox is checked. Only SetEpreuveTirage enables the buttons again and
        /// hides the animation. When no box is checked, no draw is started.
        /// </summary>
        private void ButLancerTirage_Click(object sender, RoutedEventArgs e)
        {
            ButLancerTirage.IsEnabled = false;
            ButValiderTirage.IsEnabled = false;

            tirageEnCoursAnimation.Visibility = Visibility.Visible;

            List<Epreuve> epreuves = new List<Epreuve>();
            foreach (var child in choixDecisif_list.Children)
            {
                // Walks Border, then Grid, then inner Grid, then CheckBox, matching the nesting
                // built by CreateGridRencontreChoixDecisif; children of any other type are skipped
                // at each level.
                if (child is Border borderContainer)
                {
                    if (borderContainer.Child is Grid grid)
                    {
                        foreach (var grid1Child in grid.Children)
                        {
                            if (grid1Child is Grid subGrid)
                            {
                                foreach (var subGridChild in subGrid.Children)
                                {
                                    if (subGridChild is CheckBox cb)
                                    {
                                        if (cb.IsChecked == true)
                                        {
                                            // An "as" cast yields null for a tag that is not an
                                            // Epreuve, and such boxes are left out of the list.
                                            Epreuve epreuve = cb.Tag as Epreuve;
                                            if (epreuve != null)
                                            {
                                                epreuves.Add(epreuve);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (epreuves.Count > 0)
            {
                // The candidate list is handed over before the draw is launched, so the draw works
                // on exactly the epreuves collected above.
                DialogControleur.SPECT.SetEpreuvesTirage(epreuves);
                DialogControleur.SPECT.LancerTirage();
            }
        }

        /// <summary>
        /// Receives the drawn epreuve and keeps it for ButValiderTirage_Click. It re-enables both
        /// buttons, hides the animation and highlights the matching card. A null epreuve returns at
        /// once, leaving the buttons disabled and the animation running.
        /// </summary>
        public void SetEpreuveTirage(Epreuve epreuve)
        {
            if (epreuve == null) return;

            _epreuveSelectedTirage = epreuve;

            // déverrouillage des boutons
            ButLancerTirage.IsEnabled = true;
            ButValiderTirage.IsEnabled = true;

            //Mise en avant de l'épreuve selectionné
            tirageEnCoursAnimation.Visibility = Visibility.Hidden;
            foreach (var child in choixDecisif_list.Children)
            {
                // Cards are matched by epreuve id rather than by reference. The match gets a green
                // background, a 5 px green border and its check icon. Every other card gets null
                // brushes, zero thickness and a hidden icon, which clears a highlight left by an
                // earlier draw but also drops the dark grey background set at creation.
                if (child is Border borderContainer && borderContainer.Tag is Epreuve)
                {
                    Epreuve epreuveEnCours = borderContainer.Tag as Epreuve;
                    if (epreuveEnCours.id == epreuve.id)
                    {
                        borderContainer.BorderBrush = new BrushConverter().ConvertFromString("#008000") as SolidColorBrush;
                        borderContainer.Background = new BrushConverter().ConvertFromString("#008000") as SolidColorBrush;
                        borderContainer.BorderThickness = new Thickness(5);
                        if (borderContainer.Child is Grid grid)
                        {
                            foreach (var card in grid.Children)
                            {
                                if (card is Image image)
                                {
                                    image.Visibility = Visibility.Visible;
                                }
                            }
                        }


                    }
                    else
                    {
                        borderContainer.BorderBrush = null;
                        borderContainer.Background = null;
                        borderContainer.BorderThickness = new Thickness(0);
                        if (borderContainer.Child is Grid grid)
                        {
                            foreach (var card in grid.Children)
                            {
                                if (card is Image image)
                                {
                                    image.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the draw and hides the choice panel and the spectator draw display. It then
        /// looks for the rencontre of the saved combat whose CatePoids equals the drawn epreuve's
        /// id. CreateRencontre copies that base rencontre into a decisive one, after which the
        /// combat is selected and the combat grid shown.
        /// </summary>
        private void ButValiderTirage_Click(object sender, RoutedEventArgs e)
        {
            ButValiderTirage.IsEnabled = false;

            // The button is already disabled when this check fails, so a click with no drawn
            // epreuve only disables it.
            if (_epreuveSelectedTirage == null) return;

            ChoixCombatDecisif.Visibility = Visibility.Hidden;

            DialogControleur.SPECT.AfficherTirageAuSort(false);

            List<Deroulement.Rencontre> rencontres =
                (from o in DialogControleur.DC.ServerData.Deroulement.Rencontres
                 where o.combat == _combatSavedTemp.id
                 select o).ToList();

            Deroulement.Rencontre rencontreBase = rencontres.FirstOrDefault(o => o.CatePoids == _epreuveSelectedTirage.id);

            // With no base rencontre for the drawn epreuve, the method returns with the choice
            // panel hidden and nothing created.
            if (rencontreBase == null)
            {
                return;
            }

            CreateRencontre(rencontreBase);


            // On selectionne le combat si il n'existe pas déjà sinon on sélection le combat du support si il est présent.
            if (_combats.FirstOrDefault(o => o.id == _combatSavedTemp.id) == null)
            {
                // The combat goes in at the front, so index 0 is the saved combat when it is
                // selected next.
                _combats.Insert(0, _combatSavedTemp);

                Equipe_ListBoxCombats.ItemsSource = _combats;
                // Going through -1 first forces a selection change even when index 0 was already
                // selected, so the selection handler runs again for this combat.
                if (ListBoxCombats.SelectedIndex == 0) ListBoxCombats.SelectedIndex = -1;
                ListBoxCombats.SelectedIndex = 0;
            }
            else
            {
                Deroulement.Combat combat =
                    _combats.FirstOrDefault(o => o.id == _combatSavedTemp.id);
                if (combat != null)
                {
                    // The same reset trick is used at the existing position: if the combat sits at
                    // index 2 and is already selected, the index goes to -1 and then back to 2.
                    int index = _combats.IndexOf(combat);

                    if (ListBoxCombats.SelectedIndex == index) ListBoxCombats.SelectedIndex = -1;
                    ListBoxCombats.SelectedIndex = index;
                }
            }

            GridCombat.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Creates the decisive rencontre through the manager. It copies the combat id, CatePoids,
        /// both judokas, the three time values and the details from the base rencontre. Scores,
        /// penalties, referees, timers and the winner are reset, and the golden score, new and
        /// decisive flags are set. The rencontre is inserted and its composition registered only
        /// when both judokas are found.
        /// </summary>
        private void CreateRencontre(Deroulement.Rencontre rencontreBase)
        {
            int tempsHippon = rencontreBase.tempsHippon;
            int tempsWazaAri = rencontreBase.tempsWazaAri;
            int tempsYuko = rencontreBase.tempsYuko;


            Deroulement.Rencontre rencontre = DialogControleur.Manager.ManagerDeroulement.CreateRencontre();

            rencontre.combat = _combatSavedTemp.id;
            rencontre.CatePoids = rencontreBase.CatePoids;
            // Definition des informations de la rencontres
            rencontre.score1 = 0;
            rencontre.penalite1 = 0;
            rencontre.score2 = 0;
            rencontre.penalite2 = 0;
            // All three timestamps receive the same creation moment.
            rencontre.programmation = DateTime.Now;
            rencontre.fin = DateTime.Now;
            rencontre.debut = DateTime.Now;
            rencontre.temps = 0;
            rencontre.etat = 0;
            rencontre.arbitre1 = 0;
            rencontre.arbitre2 = 0;
            rencontre.arbitre3 = 0;
            rencontre.vainqueur = null;
            rencontre.tempsRecuperation = 0;
            rencontre.tempsCombat = 0;
            rencontre.tempsHippon = tempsHippon;
            rencontre.tempsWazaAri = tempsWazaAri;
            rencontre.tempsYuko = tempsYuko;
            rencontre.goldenScore = true;
            rencontre.isNewRencontre = true;
            rencontre.estDecisif = true;

            // On ajoute les athlètes vainqueurs de l'épreuves en rencontre décisif

            rencontre.judoka1 = rencontreBase.judoka1;
            rencontre.judoka2 = rencontreBase.judoka2;

            // détails de ce qui peut concerner la rencontre
            if (rencontreBase.details != null)
                rencontre.details = rencontreBase.details;
            else
                rencontre.details = String.Empty;


            // Colour and kinza setup on the two displays runs before the judoka lookup, so it
            // takes place even when the rencontre is not inserted afterwards.
            DialogControleur.CS.SetCouleurs();
            DialogControleur.CS.InitKinzas();
            DialogControleur.SPECT.SetCouleurs();

            Judoka j1 = null;
            Judoka j2 = null;

            // Both lookups run under TimedLock on the collection's SyncRoot, so other code taking
            // the same lock cannot change the judoka list between the two reads.
            using (TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ServerData.Participants.Judokas).SyncRoot))
            {
                j1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontreBase.judoka1);
                j2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontreBase.judoka2);
            }
            if (j1 != null && j2 != null)
            {
                // Inserting at index 0 puts the new rencontre first in the server's rencontre
                // list.
                DialogControleur.DC.ServerData.Deroulement.Rencontres.Insert(0, rencontre);

                // Each side gets a one-judoka composition for the combat's epreuve, marked as both
                // selected and active.
                ObservableCollection<CompositionEquipeStruct> composition1 = new ObservableCollection<CompositionEquipeStruct>();
                ObservableCollection<CompositionEquipeStruct> composition2 = new ObservableCollection<CompositionEquipeStruct>();
                ObservableCollection<SelectJudokaStruct> test1 = new ObservableCollection<SelectJudokaStruct>();
                test1.Add(new SelectJudokaStruct() { judoka = j1.id, estSelect = true, estActif = true });
                ObservableCollection<SelectJudokaStruct> test2 = new ObservableCollection<SelectJudokaStruct>();
                test2.Add(new SelectJudokaStruct() { judoka = j2.id, estSelect = true, estActif = true });
                CompositionEquipeStruct c1 = new CompositionEquipeStruct() { epreuve = _combatSavedTemp.epreuve, composition = test1 };
                CompositionEquipeStruct c2 = new CompositionEquipeStruct() { epreuve = _combatSavedTemp.epreuve, composition = test2 };
                composition1.Add(c1);
                composition2.Add(c2);
                // Only one CompositionCombatStruct is kept per combat: when one already exists,
                // the new entries are appended to its two team lists instead of adding a second
                // struct.
                CompositionCombatStruct temp = DialogControleur.DC.CompositionCombat.FirstOrDefault(o => o.Combat == _combatSavedTemp.id);
                if (temp == null)
                {
                    temp = new CompositionCombatStruct() { Combat = _combatSavedTemp.id, equipe1 = composition1, equipe2 = composition2 };
                    DialogControleur.DC.CompositionCombat.Add(temp);
                }
                else
                {
                    temp.equipe1.Add(c1);
                    temp.equipe2.Add(c2);
                }
            }
        }

        /// <summary>
        /// Validates edited rencontres. In tie-edit mode with no decisive rencontre among those
        /// edited, it sends the results and reopens the tie popup. Otherwise it hides the
        /// validation panel, shows the winning team on the spectator window, can delete the
        /// decisive rencontre, and then sends the results. In both branches decisive rencontres are
        /// left out of the results when removeRencontreDecisif is set, and UpdateCombat runs on
        /// each rencontre before it is serialised.
        /// </summary>
        private void btn_validerRencontre_Click(object sender, RoutedEventArgs e)
        {
            if (_egaliteEdit && _rencontresToEdit.FirstOrDefault(o => o.estDecisif) == null)
            {
                IList<System.Xml.Linq.XElement> results = new List<System.Xml.Linq.XElement>();
                foreach (Deroulement.Rencontre rencontre in rencontresModified)
                {
                    if (removeRencontreDecisif && rencontre.estDecisif) continue;
                    rencontre.UpdateCombat(null, DialogControleur.DC.ServerData);
                    results.Add(rencontre.ToXml());
                }
                // The server is called only when at least one rencontre remains after filtering.
                if (results.Count > 0)
                    JudoClient.Communication.Deroulement.SendResultsRencontres(DialogControleur.DC.Connection.Client,
                                                                               results);
                // JudoTV receives the full modified list; the last argument is false when the
                // decisive rencontre is being removed.
                DialogControleur.DC.GestionJudoTV.EnvoieRencontresModifiees(_combatSavedTemp, rencontresModified, !removeRencontreDecisif);

                // The flag is cleared before showPopupEgalite(true) reopens the tie popup.
                _validerRencontreApresEgalite = false;
                showPopupEgalite(true);
            }
            else
            {
                validerRencontre.Visibility = Visibility.Hidden;

                DialogControleur.SPECT.SetVainqueurAffichageVainqueur(vainqueur_equipe);

                if (removeRencontreDecisif)
                {
                    // Only the first decisive rencontre found in _rencontresToEdit is deleted, and
                    // it is reported to JudoTV and sent to the server as XML.
                    Deroulement.Rencontre suppRencontre = _rencontresToEdit.FirstOrDefault(o => o.estDecisif);
                    if (suppRencontre != null)
                    {
                        DialogControleur.DC.GestionJudoTV.EnvoieSuppressionCombat(_combatSavedTemp, suppRencontre);
                        System.Xml.Linq.XElement rencontreDel = suppRencontre.ToXml();

                        JudoClient.Communication.Deroulement.SendDeleteRencontreDecisif(DialogControleur.DC.Connection.Client, rencontreDel);
                    }
                }

                IList<System.Xml.Linq.XElement> results = new List<System.Xml.Linq.XElement>();
                foreach (Deroulement.Rencontre rencontre in rencontresModified)
                {
                    if (removeRencontreDecisif && rencontre.estDecisif) continue;
                    rencontre.UpdateCombat(null, DialogControleur.DC.ServerData);
                    results.Add(rencontre.ToXml());
                }
                if (results.Count > 0)
                    JudoClient.Communication.Deroulement.SendResultsRencontres(DialogControleur.DC.Connection.Client, results);
                DialogControleur.DC.GestionJudoTV.EnvoieRencontresModifiees(_combatSavedTemp, rencontresModified, !removeRencontreDecisif);

                // The hide-winner button is shown only when that control exists on the commissaire
                // display.
                if (DialogControleur.CS.BtnCacherVainqueur != null) DialogControleur.CS.BtnCacherVainqueur.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Keeps the rencontre for the score editor and fills the name line, for example "NOM1
        /// Prenom1 - NOM2 Prenom2" with surnames in upper case. It then calls setScoreEditRencontre
        /// and shows the panel. A null rencontre returns without changing anything.
        /// </summary>
        private void showEditRencontre(Deroulement.Rencontre rencontre)
        {
            if (rencontre == null) return;
            _rencontreToEdit = rencontre;


            Judoka judoka1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka1);
            Judoka judoka2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka2);
            modifierScoreRencontreNames.Text = $"{judoka1.nom.ToUpper()} {judoka1.prenom} - {judoka2.nom.ToUpper()} {judoka2.prenom}";
            setScoreEditRencontre();

            modifierScore.Visibility = Visibility.Visible;
        }
    }
}
