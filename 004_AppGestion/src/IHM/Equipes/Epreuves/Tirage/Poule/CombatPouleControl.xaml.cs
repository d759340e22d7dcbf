/*
 * Builds and refreshes a WPF grid for one pool of a team phase. The grid has a header row, one row
 * per participant (team name, club text, number, a cross table of bout results, victories and
 * score), then a row of clickable bout labels and, when one is found, a weight-class caption.
 * InitialisationControl loads the phase's bouts and the pool's participants from a JudoEntities
 * context and draws everything, keeping references to the cells in dictionaries keyed by judoka or
 * bout id. Double-clicking a result cell or bout label opens the score entry window and pushes
 * saved bouts through DialogControleur, while UpdateCombat and UpdateAffichageParticipants use the
 * dictionaries to rewrite existing cells in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using AppGestion.noyau.model;
using AppGestion.Controles;

using Telerik.Windows.Controls;
using Label = System.Windows.Controls.Label;
using AppGestion.noyau;
using AppGestion.IHM.Tools.Converter;
using AppGestion.noyau.Tools;
using AppGestion.noyau.Tirage;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Interaction logic for CombatPouleControl.xaml
    /// </summary>
    public partial class CombatPouleControl : UserControl, IAffichageCombatControl
    {
        /// <summary>
        /// Phase whose bouts and participants are drawn; the constructor sets it before
        /// InitialisationControl runs, because every query there reads its id.
        /// </summary>
        Phase _phase = null;
        /// <summary>
        /// Pool number used to filter participants; bouts are filtered by phase only.
        /// </summary>
        Int32 _poule = 0;

        /// <summary>
        /// Two result cells per bout, keyed by the bout id plus "_p1" or "_p2", e.g. "42_p1" and
        /// "42_p2" for bout 42, so UpdateCombat can reach both sides of the cross table.
        /// </summary>
        IDictionary<string, ResultatPouleControl> ResultatsPoule = new Dictionary<string, ResultatPouleControl>();
        /// <summary>
        /// Bout labels in the combats panel, keyed by bout id.
        /// </summary>
        IDictionary<int, CombatLabel> CombatsLabels = new Dictionary<int, CombatLabel>();

        /// <summary>
        /// Victory and score cells keyed by the participant's judoka value, rewritten by
        /// UpdateCombat after a score is saved.
        /// </summary>
        IDictionary<int, TextBlock> Victoires = new Dictionary<int, TextBlock>();
        IDictionary<int, TextBlock> Scores = new Dictionary<int, TextBlock>();
        
        /// <summary>
        /// Keeps the two name cells of a participant row so UpdateAffichageParticipants can rewrite
        /// their text later.
        /// </summary>
        struct PouleRowStruct
        {
            public TextBlock TBNomEquipe;
            public TextBlock TBNomClub;
        }
        /// <summary>
        /// Cleared in InitialisationControl, like the other dictionaries, before the rows are
        /// drawn again.
        /// </summary>
        IDictionary<int, PouleRowStruct> PouleRows = new Dictionary<int, PouleRowStruct>();

        public CombatPouleControl(Int32 poule, Phase phase)
        {
            // LabTitre exists only after InitializeComponent, and _phase and _poule are assigned
            // before InitialisationControl because its queries use them.
            this.InitializeComponent();
            LabTitre.Text = "POULE " + poule.ToString();
            
            _phase = phase;
            _poule = poule;

            InitialisationControl();
        }

        public void InitialisationControl()
        {
            // The dictionaries are emptied first because the draw methods fill them with Add,
            // which throws on a key already present.
            ResultatsPoule.Clear();
            CombatsLabels.Clear();

            Victoires.Clear();
            Scores.Clear();
            PouleRows.Clear();
            
            // Row and column definitions are rebuilt; the header row from DrawColumns becomes row
            // 0, so the participant at list index i lands in row i + 1.
            Poule.RowDefinitions.Clear();
            Poule.ColumnDefinitions.Clear();
            
            List<Combat> combats;
            IList<Participant> participants;
            
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Loads every bout of the phase that has both participants set, including bouts of
                // other pools; the loop further down skips those involving nobody from this pool.
                combats = DC.Combat.Where(o => o.phase == _phase.id && o.participant1 != null && o.participant2 != null).ToList();
                // Ordering by position fixes the row order, but the row and the number shown come
                // from the index in this list, not from the stored position value.
                participants = DC.Participant.Where(o => o.phase == _phase.id && o.poule == _poule).OrderBy(o => o.position).ToList();
                
                DrawColumns(participants.Count);

                for (int i = 0; i < participants.Count; i++)
                {
                    Participant p = participants.ElementAt(i);
                    // Each row gets its own copy of the bout list and shares the open context, so
                    // rows must be drawn inside this using block before the context is disposed.
                    DrawParticipantRow(p, i, participants.Count, combats.ToList(), DC);
                }
            }

            // The combats panel is added after the participant rows so its row definition takes
            // index n + 1, e.g. row 5 for four participants.
            WrapPanel wrapPanelCombat = DrawPanelCombats(participants.Count);
            foreach (Combat combat in combats.OrderBy(o => o.numero))
            {
                // Skips bouts with neither participant in this pool.
                if (participants.Count(o => o.judoka == combat.participant1 || o.judoka == combat.participant2) == 0)
                {
                    continue;
                }
                DrawResultatCombat(combat, participants);
                DrawCombatLabel(combat, participants, wrapPanelCombat);
            }

            // Drawn last so its optional row takes index n + 2.
            DrawPanelFirstCategorie(participants.Count);
        }

        public void UpdateAffichageParticipants()
        {
            Participant p;
            Equipe e;

            // For each drawn row, the row key is matched against Participant.judoka and Equipe.id,
            // as in DrawParticipantRow, to refresh both name cells. A new context is opened per
            // row, and a cell whose lookup finds nothing keeps its previous text.
            foreach (KeyValuePair<int, PouleRowStruct> entry in PouleRows)
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // This lookup filters on judoka alone, not on phase, so it takes the first
                    // participant record the query returns for that value.
                    p = DC.Participant.FirstOrDefault(o => o.judoka == entry.Key);
                    e = DC.Equipe.FirstOrDefault(o => o.id ==  entry.Key);
                }

                if (e != null)
                {
                    SetNomEquipe(entry.Value.TBNomEquipe, e);
                }

                if (p != null)
                {
                    SetClub(entry.Value.TBNomClub, p);
                }
            }
        }

        /// <summary>
        /// Leaves the cell unchanged when no team was found.
        /// </summary>
        private void SetNomEquipe(TextBlock element, Equipe eq)
        {
            if (eq != null)
            {
                element.Text = eq.libelle;
            }
            
        }

        private void SetClub(TextBlock element, Participant p)
        {
            if (p != null)
            {
                // The converter receives the participant and the phase as a multi-value array; if
                // it returns anything other than a string, the as cast yields null and the cell
                // shows no text.
                element.Text= new EcartementConverter().Convert(new object[] { p, _phase }, null, null, null)as string;                
            }

        }

        /// <summary>
        /// Adds the header row and all columns: team name, club and number columns, then one
        /// 80-pixel column per participant headed 1 to n, then Victoires and Score. For four
        /// participants the numbered headers sit in columns 3 to 6, Victoires in 7 and Score in 8.
        /// </summary>
        private void DrawColumns(Int32 nbParticipant)
        {
            RowDefinition r1 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(r1);

            ColumnDefinition col1 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(col1);

            ColumnDefinition col2 = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(col2);

            // With GridUnitType.Auto the column sizes to its content, so the numeric value does
            // not set the width.
            ColumnDefinition col4 = new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(col4);
            
            for (int i = 0; i < nbParticipant; i++)
            {
                ColumnDefinition col = new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Pixel), MaxWidth = 80 };
                Poule.ColumnDefinitions.Add(col);

                TextBlock column = new TextBlock();
                column.Style = Resources["CellStyle"] as Style;
                column.Text = (i + 1).ToString();
                Grid.SetRow(column, 0);
                // Offset by 3 to skip the name, club and number columns; DrawParticipantRow and
                // DrawResultatCombat rely on the same offset.
                Grid.SetColumn(column, i + 3);

                Poule.Children.Add(column);
            }

            ColumnDefinition col5 = new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(col5);
            TextBlock columnVictoire = new TextBlock();
            columnVictoire.Style = Resources["CellStyle"] as Style;
            columnVictoire.Text = "Victoires";
            Grid.SetRow(columnVictoire, 0);
            Grid.SetColumn(columnVictoire, nbParticipant + 3);
            Poule.Children.Add(columnVictoire);

            ColumnDefinition col3 = new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(col3);
            TextBlock columnScore = new TextBlock();
            columnScore.Style = Resources["CellStyle"] as Style;
            columnScore.Text = "Score";
            Grid.SetRow(columnScore, 0);
            Grid.SetColumn(columnScore, nbParticipant + 4);
            Poule.Children.Add(columnScore);
         }

        /// <summary>
        /// Appends one participant row at grid row position + 1 and stores its name, victory and
        /// score cells under participant.judoka. A second participant with the same judoka value
        /// would make these Add calls throw.
        /// </summary>
        private void DrawParticipantRow(Participant participant, Int32 position, Int32 nbParticipant, List<Combat> combats, JudoEntities DC)
        {
            RowDefinition r3 = new RowDefinition() { Height = new GridLength(180, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(r3);

            // The team is looked up with participant.judoka as its id.
            Equipe eq = DC.Equipe.FirstOrDefault(o => o.id == participant.judoka);
            PouleRowStruct row = new PouleRowStruct();
            
            TextBlock labelEquipe = new TextBlock();
            labelEquipe.Style = Resources["CellStyle"] as Style;
            SetNomEquipe(labelEquipe, eq);

            // Team and club text share the same foreground brush, computed by ColorSerieConverter
            // from the participant and the phase.
            labelEquipe.Foreground = new ColorSerieConverter().Convert(new object[] { participant, _phase }, null, null, null) as Brush;
            Grid.SetRow(labelEquipe, position + 1);
            Grid.SetColumn(labelEquipe, 0);
            row.TBNomEquipe = labelEquipe;
            Poule.Children.Add(labelEquipe);

            TextBlock labelClub = new TextBlock();
            labelClub.Style = Resources["CellStyle"] as Style;
            SetClub(labelClub, participant);

            labelClub.Foreground = new ColorSerieConverter().Convert(new object[] { participant, _phase }, null, null, null) as Brush;
            Grid.SetRow(labelClub, position + 1);
            Grid.SetColumn(labelClub, 1);
            row.TBNomClub = labelClub;
            Poule.Children.Add(labelClub);


            TextBlock numero = new TextBlock();
            numero.Style = Resources["CellStyle"] as Style;
            numero.Text = (position + 1).ToString() ?? "";
            Grid.SetRow(numero, position + 1);
            Grid.SetColumn(numero, 2);
            Poule.Children.Add(numero);

            // The diagonal cell, at column position + 3, is a ResultatPouleControl with no bout
            // and the participant facing itself; it gets no double-click handler.
            ResultatPouleControl resultatCrossCell = new ResultatPouleControl(null, _phase, participant, participant);
            
            Grid.SetRow(resultatCrossCell, position + 1);
            Grid.SetColumn(resultatCrossCell, position + 3);
            
            Poule.Children.Add(resultatCrossCell);
            PouleRows.Add(participant.judoka, row);

            TextBlock victoire = new TextBlock();
            
            victoire.Style = Resources["CellStyle"] as Style;
            victoire.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            victoire.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            victoire.Text = participant.nbVictoires.ToString();
            Grid.SetRow(victoire, position + 1);
            Grid.SetColumn(victoire, nbParticipant + 3);
            Poule.Children.Add(victoire);
            Victoires.Add(participant.judoka, victoire);

            TextBlock score = new TextBlock();
            score.Style = Resources["CellStyle"] as Style;
            score.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            score.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // ProLeague scores are three points per victory plus GetBonusIppon, e.g. 2 victories
            // and a bonus of 1 give 7; other competitions show GetScoreEquipeClassement over the
            // same bouts.
            if (DialogControleur.DC.competition.IsProLeague())
            {
                var scoreObtenu = OutilsClassement.GetBonusIppon(DC, combats, participant);
                score.Text = ((participant.nbVictoires * 3)+scoreObtenu).ToString();
            }
            else
            {
                var scoreObtenu = OutilsClassement.GetScoreEquipeClassement(DC, combats, participant);
                score.Text = scoreObtenu.ToString();
            }
            
            
            Grid.SetRow(score, position + 1);
            Grid.SetColumn(score, nbParticipant + 4);
            Poule.Children.Add(score);
            Scores.Add(participant.judoka, score);
        }

        /// <summary>
        /// Dessine le panel des Catégories du premier combat de la poule
        /// </summary>
        /// <param name="nbParticipant"></param>
        private void DrawPanelFirstCategorie(Int32 nbParticipant)
        {
            bool premiereCategorieDejaReprisente = false;
            string firstCategoriePoids = string.Empty;

            Competition c = null;
            // The team event comes from the in-memory view held by DialogControleur, while the
            // competition and bout come from a fresh context; the competition is only checked for
            // existence.
            vue_epreuve_equipe ep1 = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);
            if (ep1 != null)
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    c = DC.Competition.FirstOrDefault(o => o.id == ep1.competition);
                    if (c != null)
                    {
                        // Takes an arbitrary bout of the phase, with no ordering, to reach its
                        // first_rencontre. If the phase has no bout, no weight class is shown.
                        Combat first_rencontre = DC.Combat.FirstOrDefault(o => o.phase == _phase.id);
                        vue_epreuve firstEpreuve = first_rencontre == null ? null : DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == first_rencontre.first_rencontre);
                        if (firstEpreuve != null)
                        {
                            // The caption is built first from the weight class record: lib_sexe,
                            // the class name, then " kg".
                            CategoriePoids cp = DialogControleur.DC.catePoids.FirstOrDefault(o => o.id == firstEpreuve.categoriePoids);
                            if (cp != null)
                            {
                                firstCategoriePoids = firstEpreuve.lib_sexe +cp.nom + " kg";
                            }
                            else
                            {
                                //09/04/2024 correction bug catégorie poul sans poids
                                System.Text.RegularExpressions.Regex regexPoids = new System.Text.RegularExpressions.Regex(@"[+|-]??[0-9]{2,3}");
                                // Without a weight class record, the first two- or three-digit
                                // number in nom_catepoids is used, keeping a preceding '+', '-' or
                                // '|'. For a name containing "-73" the lazy ?? still takes the
                                // '-', because no match can start on a non-digit, giving "-73".
                                if(regexPoids.IsMatch(firstEpreuve.nom_catepoids))
                                {
                                    var match = regexPoids.Match(firstEpreuve.nom_catepoids);
                                    firstCategoriePoids = firstEpreuve.lib_sexe + match.Value + " kg";
                                }
                            }
                            
                            // Nothing is drawn when neither source produced a caption.
                            if (firstCategoriePoids != string.Empty)
                            {
                                premiereCategorieDejaReprisente = true;
                            }
                        }
                    }
                }
            }

            if (premiereCategorieDejaReprisente)
            {
                // This row follows the combats row, so for n participants the caption sits in row
                // n + 2, column 0.
                RowDefinition categorie = new RowDefinition() { Height = new GridLength(180, GridUnitType.Auto) };
                Poule.RowDefinitions.Add(categorie);

                WrapPanel wpCategorie = new WrapPanel();
                wpCategorie.Orientation = Orientation.Horizontal;
                wpCategorie.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                Poule.Children.Add(wpCategorie);
                Grid.SetRow(wpCategorie, nbParticipant + 2);
                Grid.SetColumn(wpCategorie, 0);

                Label labelCategorie = new Label { Content = firstCategoriePoids, Margin = new Thickness(5, 10, 0, 0), FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush { Color= Color.FromArgb(255,221,221,221) } };
                wpCategorie.Children.Add(labelCategorie);
            }
        }

        /// <summary>
        /// Adds the row below the participant rows and returns its panel, already holding the
        /// "Combats : " label, so DrawCombatLabel can append one label per bout. The panel starts
        /// at column 0 and spans nbParticipant + 1 columns.
        /// </summary>
        private WrapPanel DrawPanelCombats(Int32 nbParticipant)
        {
            RowDefinition combats = new RowDefinition() { Height = new GridLength(180, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(combats);

            WrapPanel wp = new WrapPanel();
            wp.Orientation = Orientation.Horizontal;
            Poule.Children.Add(wp);
            Grid.SetRow(wp, nbParticipant + 1);
            Grid.SetColumn(wp, 0);
            Grid.SetColumnSpan(wp, nbParticipant + 1);
            wp.Children.Add(new Label { Content = "Combats : ", Margin = new Thickness(5, 10, 0, 0), Foreground = new SolidColorBrush { Color = Color.FromArgb(255, 221, 221, 221) } });
            return wp;
        }

        /// <summary>
        /// Places the two cells of one bout symmetrically in the cross table: a participant's row
        /// is its list index plus 1, and the opponent's column is that row plus 2, matching the +3
        /// offset on list indexes.
        /// </summary>
        private void DrawResultatCombat(Combat combat, IList<Participant> participants)
        {
            Participant p1 = participants.FirstOrDefault(o => o.judoka == combat.participant1);
            Participant p2 = participants.FirstOrDefault(o => o.judoka == combat.participant2);
            
            //Index du participant en ligne et en colonne
            int ligneP1 = participants.IndexOf(participants.FirstOrDefault(o => o.judoka == p1.judoka)) + 1;
            // Example: participants at indexes 0 and 2 give rows 1 and 3, so the first cell goes
            // to row 1, column 5 and the second to row 3, column 3.
            int ligneP2 = participants.IndexOf(participants.FirstOrDefault(o => o.judoka == p2.judoka)) + 1;

            ResultatPouleControl resultatP1 = new ResultatPouleControl(combat, _phase, p1, p2);
            // Both cells and the bout label share one double-click handler, which reads the bout
            // back from the sender.
            resultatP1.MouseDoubleClick += new MouseButtonEventHandler(UserControl_MouseDoubleClick_1);

            ResultatsPoule.Add(combat.id.ToString() + "_p1", resultatP1);

            // The second cell swaps the participant order so each row shows the bout from its own
            // participant's side.
            ResultatPouleControl resultatP2 = new ResultatPouleControl(combat, _phase, p2, p1);
            resultatP2.MouseDoubleClick += new MouseButtonEventHandler(UserControl_MouseDoubleClick_1);
            ResultatsPoule.Add(combat.id.ToString() + "_p2", resultatP2);

            Grid.SetRow(resultatP1, ligneP1);
            Grid.SetColumn(resultatP1, ligneP2 + 2);
            Poule.Children.Add(resultatP1);
            Grid.SetRow(resultatP2, ligneP2);
            Grid.SetColumn(resultatP2, ligneP1 + 2);
            Poule.Children.Add(resultatP2);
        }

        /// <summary>
        /// Label text is the two row numbers, e.g. "1 - 3". In ProLeague the weight class of the
        /// bout's first meeting is added on a second line in parentheses, a format that
        /// UpdateCombat relies on when it rewrites the label.
        /// </summary>
        private void DrawCombatLabel(Combat combat, IList<Participant> participants, WrapPanel panel)
        {
            Participant p1 = participants.FirstOrDefault(o => o.judoka == combat.participant1);
            Participant p2 = participants.FirstOrDefault(o => o.judoka == combat.participant2);

            //Index du participant en ligne et en colonne
            int ligneP1 = participants.IndexOf(participants.FirstOrDefault(o => o.judoka == p1.judoka)) + 1;
            int ligneP2 = participants.IndexOf(participants.FirstOrDefault(o => o.judoka == p2.judoka)) + 1;

            Border borderLabel = new Border();
            var content = ligneP1.ToString() + " - " + ligneP2.ToString();
            
            //04/02/2022 ajout des catégories de poids pour les combats en ProLeague
            if (DialogControleur.DC.competition.IsProLeague())
            {
                using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    var firstCategoriePoids = TirageAuSort.getCategoriePoidsPremièreRencontreCombatProLeague(DC, combat);
                    if (!string.IsNullOrEmpty(firstCategoriePoids))
                    {
                        content = content + "\r\n(" + firstCategoriePoids + ")";
                    }
                }
            }

            CombatLabel labelCombat = new CombatLabel(content, combat);
            labelCombat.MouseDoubleClick += new MouseButtonEventHandler(UserControl_MouseDoubleClick_1);
            labelCombat.Margin = new Thickness(15, 10, 0, 0);
            borderLabel.Child = labelCombat;
            panel.Children.Add(borderLabel);
            // Registered by bout id so UpdateCombat can rewrite this label later.
            CombatsLabels.Add(combat.id, labelCombat);
        }

        /// <summary>
        /// Opens the score entry window for the bout behind the clicked cell or label, then, on a
        /// confirmed save, pushes the updated bouts, phase and running order through
        /// DialogControleur. Senders of other types leave the bout null.
        /// </summary>
        private void UserControl_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            Combat _combat = null;
            if (sender is CombatLabel)
            {
                _combat = ((CombatLabel)sender).Combat;
            }
            if (sender is ResultatPouleControl)
            {
                _combat = ((ResultatPouleControl)sender).Combat;
            }

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                //02/11/2023 modification pour récupérer la vraie phase et résoudre le problème de tirage
                var phase = DC.Phase.FirstOrDefault(o => o.id == _combat.phase);
                // The phase is reloaded from the bout's own phase id rather than taken from
                // _phase. The window opens only when that phase's etat is above 2, no participant
                // equals 0, and at least one participant is set.
                if (!(phase.etat > 2 && _combat != null && (_combat.participant1 != null || _combat.participant2 != null) && _combat.participant1 != 0 && _combat.participant2 != 0))
                {
                    return;
                }

                // The score window receives this context, which stays open until the dialog closes
                // and the updates below have run.
                SaisieScoreControl ssControl = new SaisieScoreControl(DC);
                ssControl.InitWindow(_combat);
                ssControl.Header = "Saisie du score : " + _combat.details;
                ssControl.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ssControl.Owner = DialogControleur.windows_equipe;
                ssControl.ResizeMode = ResizeMode.CanMinimize;

                // The owner window runs its hide storyboard before the modal dialog opens and its
                // show storyboard after it closes.
                DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
                ssControl.ShowDialog();
                DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
            

            //Pas besoin d'affecter les points car les listes des participants est recalculé et a un setter dessus
            IList<Combat> upd = null;
            if (ssControl.DialogResult == true)
            {
                // A phase at etat 5 is set back to 3 and saved before the bouts are updated, and
                // the matching event view is refreshed through Update_Epreuve.
                if (phase.etat == 5)
                {
                    phase.etat = 3;
                    DC.SaveChanges();

                    vue_epreuve_equipe ep = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
                    vue_epreuve cm = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id_epreuve_equipe == ep.id);
                    DialogControleur.DC.Update_Epreuve(cm, phase);
                }

                // updated_combats, filled by the score window, goes to Update_Combat; then the
                // phase and each bout's running order are refreshed with the same context.
                upd = ssControl.updated_combats;
                DialogControleur.DC.Update_Combat(upd, DC, true);
                DialogControleur.DC.UpdatePhase(phase, DC);

                foreach(Combat c in upd)
                {
                    DialogControleur.DC.Update_Deroulement(c, DC);
                }
            }
            }
        }

        /// <summary>
        /// Refreshes everything drawn for one bout: its two cross-table cells and its label when
        /// present, then both participants' victory and score cells reloaded from the database. The
        /// key checks make bouts not drawn by this control a no-op for the cells.
        /// </summary>
        public void UpdateCombat(Combat combat)
        {
            if (ResultatsPoule.ContainsKey(combat.id.ToString() + "_p1"))
            {
                ResultatsPoule[combat.id.ToString() + "_p1"].UpdateCombat(combat);
            }
            if (ResultatsPoule.ContainsKey(combat.id.ToString() + "_p2"))
            {
                ResultatsPoule[combat.id.ToString() + "_p2"].UpdateCombat(combat);
            }
            if (CombatsLabels.ContainsKey(combat.id))
            {
                CombatsLabels[combat.id].UpdateCombat(combat);
                if (DialogControleur.DC.competition.IsProLeague())
                {
                    using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        var content = CombatsLabels[combat.id].Content.ToString();
                        var firstCategoriePoids = TirageAuSort.getCategoriePoidsPremièreRencontreCombatProLeague(DC, combat);
                        // When a new category is found and the label already holds a parenthesised
                        // one, the text is cut back to what precedes the first "(" and its line
                        // breaks are removed. The category is then appended again, e.g. "1 -
                        // 3\r\n(-73 kg)" becomes "1 - 3", then "1 - 3\r\n(" + category + ")".
                        if (CombatsLabels[combat.id].Content.ToString().Contains("(") && CombatsLabels[combat.id].Content.ToString().Contains(")"))
                        {
                            var indexParenthèse = CombatsLabels[combat.id].Content.ToString().IndexOf("(");
                            if (!string.IsNullOrEmpty(firstCategoriePoids))
                            {
                                content = string.Empty;

                                // Copies the characters before the first "(" one at a time.
                                for (int i = 0; i < indexParenthèse; i++)
                                {
                                    content = content + CombatsLabels[combat.id].Content.ToString().Substring(i, 1);
                                }
                            }
                            content = content.Replace("\r\n", "");
                        }

                        if (firstCategoriePoids != string.Empty)
                        {
                            content = content + "\r\n" + "(" + firstCategoriePoids + ")";
                        }
                        CombatsLabels[combat.id].Content = content;
                    }
                }
            }

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Participants are matched on judoka and the bout's phase, and that phase's bouts
                // are reloaded from the database for the ProLeague bonus.
                Participant p1 = DC.Participant.FirstOrDefault(o => o.judoka == combat.participant1 && o.phase == combat.phase);
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == combat.phase);
                var combats = DC.Combat.Where(o => o.phase == phase.id).ToList();
                
                if (p1 != null && Victoires.ContainsKey(p1.judoka))
                {
                    Victoires[p1.judoka].Text = p1.nbVictoires.ToString();
                }

                if (p1 != null && Scores.ContainsKey(p1.judoka))
                {
                    if (DialogControleur.DC.competition.IsProLeague())
                    {
                        var scoreObtenu = OutilsClassement.GetBonusIppon(DC, combats, p1);
                        Scores[p1.judoka].Text = ((p1.nbVictoires * 3)+scoreObtenu).ToString();
                    }
                    else
                    {
                        // Outside ProLeague the refresh shows the stored cumulPoints, whereas the
                        // initial draw used GetScoreEquipeClassement.
                        Scores[p1.judoka].Text = p1.cumulPoints.ToString();
                    }
                        
                }

                // The second participant is refreshed the same way, with the same ProLeague
                // formula as DrawParticipantRow.
                Participant p2 = DC.Participant.FirstOrDefault(o => o.judoka == combat.participant2 && o.phase == combat.phase);

                if (p2 != null && Victoires.ContainsKey(p2.judoka))
                {
                    Victoires[p2.judoka].Text = p2.nbVictoires.ToString();
                }

                if (p2 != null && Scores.ContainsKey(p2.judoka))
                {
                    if (DialogControleur.DC.competition.IsProLeague())
                    {
                        var scoreObtenu = OutilsClassement.GetBonusIppon(DC, combats, p2);
                        Scores[p2.judoka].Text = ((p2.nbVictoires * 3) + scoreObtenu).ToString();
                    }
                    else
                    {
                        Scores[p2.judoka].Text = p2.cumulPoints.ToString();
                    }
                        
                }
            }
        }
    }
}
