/*
 * Builds a WPF grid that shows one pool of a phase as a round-robin table. It has a header row,
 * then one row per participant with name, first name, club, grade, position, one cell per
 * opponent, wins and points, and a bottom row listing the pool's fights. InitialisationControl
 * loads the phase's fights and the pool's participants from a fresh JudoEntities context. The Draw
 * methods then lay out the cells and record them in dictionaries keyed by judoka id or combat id.
 * UpdateCombat and UpdateAffichageParticipants later use those dictionaries to rewrite only the
 * affected cells instead of redrawing. Double-clicking a fight cell or label opens a modal score
 * entry window and pushes the saved results to the shared DialogControleur.DC controller.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Converter;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Label = System.Windows.Controls.Label;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Poule {
    /// <summary>
    /// Logique d'interaction pour CombatPouleControl.xaml
    /// </summary>
    public partial class CombatPouleControl : UserControl, IAffichageCombatControl {
        /// <summary>
        /// Phase whose fights and participants are shown; its id filters the database queries in
        /// this control, and it is passed to each converter and result cell.
        /// </summary>
        private noyau.model.Phase _phase = null;
        /// <summary>
        /// Pool number inside the phase; only participants whose poule equals it are drawn.
        /// </summary>
        private int _poule = 0;
        /// <summary>
        /// Opponent cells of each fight, two per fight, keyed "&lt;combat id&gt;_p1" for the cell
        /// on participant1's row and "&lt;combat id&gt;_p2" for the one on participant2's row.
        /// </summary>
        private IDictionary<String, ResultatPouleControl> ResultatsPoule = new Dictionary<String, ResultatPouleControl>();
        /// <summary>
        /// Fight labels in the bottom panel, keyed by combat id.
        /// </summary>
        private IDictionary<int, CombatLabel> CombatsLabels = new Dictionary<int, CombatLabel>();
        /// <summary>
        /// Wins and points cells (this and Scores) keyed by judoka id, so UpdateCombat can refresh
        /// the totals of just the two fighters concerned.
        /// </summary>
        private IDictionary<int, TextBlock> Victoires = new Dictionary<int, TextBlock>();
        private IDictionary<int, TextBlock> Scores = new Dictionary<int, TextBlock>();
        /// <summary>
        /// Identity cells of each participant row, keyed by judoka id.
        /// </summary>
        private IDictionary<int, PouleRowStruct> PouleRows = new Dictionary<int, PouleRowStruct>();

        /// <summary>
        /// Keeps the four text blocks of a row that depend on judoka data, so
        /// UpdateAffichageParticipants can rewrite them; the position, opponent, wins and points
        /// cells are not kept here.
        /// </summary>
        private struct PouleRowStruct {
            public TextBlock TBNomJudoka;
            public TextBlock TBPrenomJudoka;
            public TextBlock TBNomClub;
            public TextBlock TBGrade;
        }

        /// <summary>
        /// The fields must be set before InitialisationControl, because its queries filter on
        /// _phase.id and _poule.
        /// </summary>
        public CombatPouleControl(int poule, noyau.model.Phase phase) {
            InitializeComponent();
            LabTitre.Text = "POULE " + poule.ToString();
            _phase = phase;
            _poule = poule;
            InitialisationControl();
        }
        
        /// <summary>
        /// Rebuilds the table by resetting the lookup dictionaries and the grid's row and column
        /// definitions, then reloading data. It draws the header, the participant rows and the
        /// fight panel before each fight's cells, which need those rows and columns already
        /// defined.
        /// </summary>
        public void InitialisationControl() {
            ResultatsPoule.Clear();
            CombatsLabels.Clear();
            Victoires.Clear();
            Scores.Clear();
            PouleRows.Clear();
            Poule.RowDefinitions.Clear();
            Poule.ColumnDefinitions.Clear();

            ICollection<Combat> combats = new List<Combat>();
            IList<Participant> participants = new List<Participant>();
            using (JudoEntities dc = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // Fights are taken for the whole phase, not only this pool; only those with both
                // participants set are kept, ordered by fight number.
                combats = dc.Combat.Where(o => o.phase == _phase.id && o.participant1 != null && o.participant2 != null).OrderBy(o => o.numero).ToList();
                // Ordering by position fixes each participant's 1-based index in the table, which
                // DrawResultatCombat and DrawCombatLabel reuse through IndexOf.
                participants = dc.Participant.Where(o => o.phase == _phase.id && o.poule == this._poule).OrderBy(o => o.position).ToList();
            }

            // With n participants the grid gets columns 0-4 for identity, 5 to n+4 for opponents,
            // n+5 for wins and n+6 for score. Rows are 0 for the header, 1 to n for participants
            // and n+1 for the fight panel. Example: 4 participants give columns 0-10 and rows 0-5.
            DrawColumns(participants.Count);
            for(int i=0;i<participants.Count;i++) {
                Participant p = participants.ElementAt(i);
                DrawParticipantRow(p, i , participants.Count);
            }

            // le panel affichant les combats
            WrapPanel panel = DrawPanelCombats(participants.Count);

            foreach(Combat combat in combats.OrderBy(o => o.numero)) {
                // Skips fights from other pools of the phase, where neither fighter is in this
                // pool's participant list.
                if (participants.Count(o => o.judoka == combat.participant1 || o.judoka == combat.participant2) == 0)
                    continue;
                DrawResultatCombat(combat, participants);
                DrawCombatLabel(combat, participants, panel);
            }
        }

        // gere la mise à jour des noms, prenom, clubs et grade
        public void UpdateAffichageParticipants() {
            // Rereads each displayed judoka from the controller's shared vjudokas cache and
            // rewrites its name, first name, club and grade; rows whose judoka is no longer in the
            // cache keep their old text.
            vue_judoka judoka = null;
            foreach (KeyValuePair<int, PouleRowStruct> entry in PouleRows) {
                // The cache is shared with other code, so it is read under a timed lock on its
                // SyncRoot.
                using (global::Tools.Outils.TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot)) {
                    judoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == entry.Key);
                }
                if (judoka == null)
                    continue;
                SetNomJudoka(entry.Value.TBNomJudoka, judoka);
                SetPrenomJudoka(entry.Value.TBPrenomJudoka, judoka);
                SetClub(entry.Value.TBNomClub, judoka);
                SetGrade(entry.Value.TBGrade, judoka);
            }
        }
        #region setBindings(s)
        /// <summary>
        /// Name is shown in upper case; a null judoka leaves the cell as it was.
        /// </summary>
        private void SetNomJudoka(TextBlock element, vue_judoka j) {
            if(j != null) {
                element.Text = j.nom.ToUpper();
            }
        }
        private void SetPrenomJudoka(TextBlock element, vue_judoka j) {
            if (j != null) {
                element.Text = j.prenom;
            }
        }
        /// <summary>
        /// The club text comes from EcartementConverter applied to the current phase and the first
        /// Participant row of this judoka found in the database, in any phase. Nothing is written
        /// if no such row exists.
        /// </summary>
        private void SetClub(TextBlock element, vue_judoka j) {
            if (j != null) {
                using (JudoEntities dc = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    Participant p = dc.Participant.FirstOrDefault(o => o.judoka == j.id);
                    if(p!=null) {
                        element.Text = new EcartementConverter().Convert(new object[]{p, this._phase}, null, null, null) as string;
                    }
                }
            }
        }
        private void SetGrade(TextBlock element, vue_judoka j) {
            if (j != null) {
                Ceintures c = DialogControleur.DC.Grades.FirstOrDefault(o => o.id == j.ceinture);
                // Default text when the judoka's belt id matches no entry in
                // DialogControleur.DC.Grades.
                string gradestring = "CB";
                if (c != null) {
                    gradestring = c.nom;
                }
                element.Text = gradestring;
            }
        }
        #endregion

        #region draw(s)
        // dessine les colonnes du tableau ( 1ere ligne )
        private void DrawColumns(int nbParticipant) {
            // Header row; auto height fits the column titles.
            RowDefinition row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(row1);

            // The five identity columns are auto-sized to their content.
            ColumnDefinition columnNom = new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnNom);
            ColumnDefinition columnPrenom = new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnPrenom);
            ColumnDefinition columnClub = new ColumnDefinition() { Width = new GridLength(150, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnClub);
            ColumnDefinition columnGrade = new ColumnDefinition() { Width = new GridLength(35, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnGrade);
            ColumnDefinition columnPosition = new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnPosition);


            for (int i = 0; i < nbParticipant; i++) {
                // One fixed 80-pixel column per participant, titled with its 1-based position, at
                // grid column i + 5 after the five identity columns.
                ColumnDefinition column = new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Pixel), MaxWidth = 80 };
                Poule.ColumnDefinitions.Add(column);

                TextBlock txt = new TextBlock();
                txt.Style = this.Resources["CellStyle"] as Style;
                txt.Text = (i+1).ToString();
                Grid.SetRow(txt, 0);
                Grid.SetColumn(txt, i + 5);
                Poule.Children.Add(txt);
            }
            # region others columns (Victoires, Score)
            // Wins and Score columns come right after the n participant columns, at n+5 and n+6,
            // matching where DrawParticipantRow puts each participant's totals.
            ColumnDefinition columnV = new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnV);
            TextBlock txtV = new TextBlock();
            txtV.Style = this.Resources["CellStyle"] as Style;
            txtV.Text = "Victoires";
            Grid.SetRow(txtV, 0);
            Grid.SetColumn(txtV, nbParticipant+5);
            Poule.Children.Add(txtV);

            ColumnDefinition columnP = new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Auto) };
            Poule.ColumnDefinitions.Add(columnP);
            TextBlock txtP = new TextBlock();
            txtP.Style = this.Resources["CellStyle"] as Style;
            txtP.Text = "Score";
            Grid.SetRow(txtP, 0);
            Grid.SetColumn(txtP, nbParticipant + 6);
            Poule.Children.Add(txtP);
            #endregion
        }
        // dessine les lignes du tableau (1 row par participant)
        private void DrawParticipantRow(Participant participant , int position, int nbParticipant) {
            // A participant at zero-based position p goes to grid row p + 1, below the header.
            RowDefinition row1 = new RowDefinition { Height = new GridLength(180, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(row1);
            PouleRowStruct pouleRow = new PouleRowStruct();

            vue_judoka judoka = null;
            // If the judoka is not in the cache, judoka stays null and the four Set calls below
            // leave their cells empty.
            using (global::Tools.Outils.TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot)) {
                judoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == participant.judoka);
            }

            TextBlock name = new TextBlock();
            name.Style = this.Resources["CellStyle"] as Style;
            SetNomJudoka(name, judoka);
            // Name, first name and club share the foreground brush from ColorSerieConverter for
            // this participant and phase; the grade cell keeps the style's colour.
            name.Foreground = new ColorSerieConverter().Convert(new object[] { participant, this._phase }, null, null, null) as System.Windows.Media.Brush;
            Grid.SetRow(name, position + 1);
            Grid.SetColumn(name, 0);
            pouleRow.TBNomJudoka = name;
            Poule.Children.Add(name);
            
            TextBlock firstname = new TextBlock();
            firstname.Style = this.Resources["CellStyle"] as Style;
            SetPrenomJudoka(firstname, judoka);
            firstname.Foreground = new ColorSerieConverter().Convert(new object[] { participant, this._phase }, null, null, null) as System.Windows.Media.Brush;
            Grid.SetRow(firstname, position + 1);
            Grid.SetColumn(firstname, 1);
            pouleRow.TBPrenomJudoka = firstname;
            Poule.Children.Add(firstname);

            TextBlock clubname = new TextBlock();
            clubname.Style = this.Resources["CellStyle"] as Style;
            SetClub(clubname, judoka);
            clubname.Foreground = new ColorSerieConverter().Convert(new object[] { participant, this._phase }, null, null, null) as System.Windows.Media.Brush;
            Grid.SetRow(clubname, position + 1);
            Grid.SetColumn(clubname, 2);
            pouleRow.TBNomClub = clubname;
            Poule.Children.Add(clubname);

            TextBlock grade = new TextBlock();
            grade.Style = this.Resources["CellStyle"] as Style;
            SetGrade(grade, judoka);
            Grid.SetRow(grade, position + 1);
            Grid.SetColumn(grade, 3);
            pouleRow.TBGrade = grade;
            Poule.Children.Add(grade);
            
            TextBlock pos = new TextBlock();
            pos.Style = this.Resources["CellStyle"] as Style;
            pos.Text = (position + 1).ToString() ?? "";
            Grid.SetRow(pos, position + 1);
            Grid.SetColumn(pos, 4);
            Poule.Children.Add(pos);

            // Diagonal cell, where the participant's row meets its own column; it has no fight and
            // gets no double-click handler.
            ResultatPouleControl control = new ResultatPouleControl(null, this._phase, participant, participant, DialogControleur.DC.competition);
            Grid.SetRow(control, position + 1);
            Grid.SetColumn(control, position+5);
            Poule.Children.Add(control);
            // Dictionary.Add throws ArgumentException if the same judoka is drawn twice in the
            // pool, which would stop the rebuild here.
            PouleRows.Add(participant.judoka, pouleRow);

            TextBlock textVictoires = new TextBlock();
            textVictoires.Style = this.Resources["CellStyle"] as Style;
            textVictoires.HorizontalAlignment = HorizontalAlignment.Center;
            textVictoires.VerticalAlignment = VerticalAlignment.Center;
            // Initial totals come from the participant row loaded in InitialisationControl;
            // UpdateCombat refreshes them later.
            textVictoires.Text = participant.nbVictoires.ToString();
            Grid.SetRow(textVictoires, position + 1);
            Grid.SetColumn(textVictoires, nbParticipant + 5);
            Poule.Children.Add(textVictoires);
            Victoires.Add(participant.judoka, textVictoires);

            TextBlock textScore = new TextBlock();
            textScore.Style = this.Resources["CellStyle"] as Style;
            textScore.HorizontalAlignment = HorizontalAlignment.Center;
            textScore.VerticalAlignment = VerticalAlignment.Center;
            textScore.Text = participant.cumulPoints.ToString();
            Grid.SetRow(textScore, position + 1);
            Grid.SetColumn(textScore, nbParticipant + 6);
            Poule.Children.Add(textScore);
            Scores.Add(participant.judoka, textScore);
        }
        // dessine la ligne de panel (ligne en bas)
        private WrapPanel DrawPanelCombats(int nbParticipant) {
            // Extra bottom row, n + 1, that holds the fight labels.
            RowDefinition row1 = new RowDefinition { Height = new GridLength(180, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(row1);

            WrapPanel panelCombats = new WrapPanel();
            panelCombats.Orientation = Orientation.Horizontal;
            Poule.Children.Add(panelCombats);
            Grid.SetRow(panelCombats, nbParticipant + 1);
            Grid.SetColumn(panelCombats, 0);
            // Spans from column 0 across n + 1 columns, so its width grows with the pool size.
            Grid.SetColumnSpan(panelCombats, nbParticipant +1);
            panelCombats.Children.Add(new Label() { Content = "Combats : ", Margin = new Thickness(5, 10, 0, 0), Foreground = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Color.FromArgb(255, 221, 221, 221) } });
            return panelCombats;
        }
        // dessine un résultat de combat dans le tableau
        private void DrawResultatCombat(Combat combat, IList<Participant> participants) {
            // Participants are matched by judoka id, since the fight's participant fields hold
            // judoka ids.
            Participant p1 = participants.FirstOrDefault(o => o.judoka == combat.participant1);
            Participant p2 = participants.FirstOrDefault(o => o.judoka == combat.participant2);

            // Adding one to the zero-based IndexOf gives the participant's grid row and 1-based
            // position; that position plus 4 is its opponent column.
            int indexp1 = participants.IndexOf(p1) + 1;
            int indexp2 = participants.IndexOf(p2) + 1;
            
            ResultatPouleControl control = new ResultatPouleControl(combat, this._phase, p1, p2, DialogControleur.DC.competition);
            control.MouseDoubleClick += UserControl_MouseDoubleClick_1;
            ResultatsPoule.Add(combat.id +"_p1", control);
            ResultatPouleControl control2 = new ResultatPouleControl(combat, this._phase, p2, p1, DialogControleur.DC.competition);
            control2.MouseDoubleClick += UserControl_MouseDoubleClick_1;
            ResultatsPoule.Add(combat.id + "_p2", control2);
            
            // Each fight is drawn twice, mirrored across the diagonal. The cell on p1's row in
            // p2's column shows it from p1's side, and the cell on p2's row in p1's column shows
            // it from p2's side. Example: participants at list indices 0 and 2 give indexp1 = 1
            // and indexp2 = 3, so the cells go to row 1 column 7 and row 3 column 5.
            Grid.SetRow(control, indexp1);
            Grid.SetColumn(control, indexp2+4);
            Poule.Children.Add(control);
            
            Grid.SetRow(control2, indexp2);
            Grid.SetColumn(control2, indexp1 + 4);
            Poule.Children.Add(control2);
        }

        // dessine un label de combat qui s'ajoute sur le panel
        private void DrawCombatLabel(Combat combat, IList<Participant> participants, WrapPanel panel) {
            Participant p1 = participants.FirstOrDefault(o => o.judoka == combat.participant1);
            Participant p2 = participants.FirstOrDefault(o => o.judoka == combat.participant2);

            int indexp1 = participants.IndexOf(p1) + 1;
            int indexp2 = participants.IndexOf(p2) + 1;

            System.Windows.Controls.Border border = new System.Windows.Controls.Border();
            // Label text is the two 1-based positions, e.g. "1 - 3", matching the numbers in the
            // header row and the position column.
            CombatLabel combatControl = new CombatLabel(indexp1.ToString() + " - " + indexp2.ToString(), combat);
            combatControl.MouseDoubleClick += UserControl_MouseDoubleClick_1;

            combatControl.Margin = new Thickness(15, 10, 0, 0);
            border.Child = combatControl;

            panel.Children.Add(border);
            // Keyed by combat id so UpdateCombat can find the label; a repeated id would make Add
            // throw.
            CombatsLabels.Add(combat.id, combatControl);
        }
        #endregion

        // Evenement qui gere le double clic sur un combat, celui ci va ouvrir la fenêtre de saisie du combat
        private void UserControl_MouseDoubleClick_1(object sender, MouseButtonEventArgs e) {
            // Only CombatLabel and ResultatPouleControl senders carry a fight; both expose it
            // through their Combat property.
            Combat _combat = null;
            if (sender is CombatLabel) {
                _combat = ((CombatLabel)sender).Combat;
            }
            if (sender is ResultatPouleControl) {
                _combat = ((ResultatPouleControl)sender).Combat;
            }
            // The same context is handed to SaisieScoreControl and then to the controller updates,
            // so the phase loaded here and the saved fights share one unit of work until the using
            // block ends.
            using (JudoEntities model = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                Phase phase = model.Phase.FirstOrDefault(o =>o.id == _combat.phase);
                // Score entry opens only when the phase state is above 2 and the fight has two
                // non-zero participant ids.
                if (phase.etat > 2 && _combat != null && (_combat.participant1 != null || _combat.participant2 != null) && _combat.participant1 != 0 && _combat.participant2 != 0) {
                    SaisieScoreControl saisieScore = new SaisieScoreControl(model);
                    saisieScore.InitWindow(_combat);
                    saisieScore.Header = "Saisie du score : " + _combat.details;
                    saisieScore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    saisieScore.Owner = DialogControleur.windows_individuel;
                    saisieScore.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                    
                    // The owner window plays its hide storyboard while the modal dialog is open
                    // and its show storyboard once ShowDialog returns.
                    DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
                    saisieScore.ShowDialog();
                    DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
                    // On repasse l'état de la phase a 3 s'il était a 5
                    if(saisieScore.DialogResult==true) {
                        // Saving a score in a phase at state 5 moves it back to state 3, persisted
                        // before the event and phase are refreshed in the controller.
                        if (phase.etat == 5) {
                            phase.etat = 3;
                            model.SaveChanges();
                            vue_epreuve epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);
                            DialogControleur.DC.Update_Epreuve(epreuve, phase);
                        }
                        // Only after a confirmed dialog are the fights changed by the entry pushed
                        // to the controller, followed by the phase, then Update_Deroulement for
                        // each of those fights.
                        IList<Combat> termine_combats = saisieScore.updated_combats;
                        DialogControleur.DC.Update_Combat(termine_combats, model, true);
                        DialogControleur.DC.UpdatePhase(phase, model);
                        foreach (var combat in termine_combats) {
                            DialogControleur.DC.Update_Deroulement(combat, model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Permet de mettre à jour les labels du control
        /// </summary>
        /// <param name="combat">noyau.model.Combat</param>
        public void UpdateCombat(noyau.model.Combat combat) {
            // Refreshes a fight in place: both mirrored cells and the label when this control drew
            // them, then both fighters' wins and points, reread from the database for this phase.
            // Fights from other pools match no keys and leave the cells and labels unchanged.
            if (ResultatsPoule.ContainsKey(combat.id + "_p1")) {
                ResultatsPoule[combat.id + "_p1"].UpdateCombat(combat);
            }
            if (ResultatsPoule.ContainsKey(combat.id + "_p2")) {
                ResultatsPoule[combat.id + "_p2"].UpdateCombat(combat);
            }
            if (CombatsLabels.ContainsKey(combat.id)) {
                CombatsLabels[combat.id].UpdateCombat(combat);
            }

            // Totals are reread rather than computed here; a fighter with no Participant row in
            // this phase, or not shown in this pool, is skipped.
            using (noyau.model.JudoEntities dc = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                Participant p1 = dc.Participant.FirstOrDefault(o => o.judoka == combat.participant1 && o.phase == _phase.id);
                if (p1 != null && Victoires.ContainsKey(p1.judoka)) {
                    Victoires[p1.judoka].Text = p1.nbVictoires.ToString();
                }
                if (p1 != null && Scores.ContainsKey(p1.judoka)) {
                    Scores[p1.judoka].Text = p1.cumulPoints.ToString();
                }
                
                Participant p2 = dc.Participant.FirstOrDefault(o => o.judoka == combat.participant2 && o.phase == _phase.id);
                if (p2 != null && Victoires.ContainsKey(p2.judoka)) {
                    Victoires[p2.judoka].Text = p2.nbVictoires.ToString();
                }
                if (p2 != null && Scores.ContainsKey(p2.judoka)) {
                    Scores[p2.judoka].Text = p2.cumulPoints.ToString();
                }
            }
        }
    }
}
