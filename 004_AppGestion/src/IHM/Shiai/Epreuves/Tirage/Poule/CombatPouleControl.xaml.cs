/*
 * Shows one pool of a phase as a WPF grid. A header row holds the fighter columns and one column
 * per combat, then each participant gets a row with a result cell per combat, their points and
 * their fight count. The constructor calls InitialisationControl, which loads the pool's combats
 * and participants from a short-lived JudoEntities context and passes them to DrawColumns and then
 * DrawParticipantRow. Cells are kept in dictionaries keyed by combat id or judoka id, so
 * UpdateCombat and UpdateAffichageParticipants can rewrite their text without redrawing the grid.
 * Double-clicking a result cell opens score entry, saves through DialogControleur.DC and passes
 * the change on to other phases of the same licences.
 */
using AppGestion.Controles;
using static AppGestion.Controles.DialogControleur;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour CombatPouleControl.xaml
    /// </summary>
    public partial class CombatPouleControl : UserControl, IAffichageCombatControl
    {
        /// <summary>
        /// Keeps the surname and first-name cells of one row so UpdateAffichageParticipants can
        /// rewrite them later; each struct is stored in PouleRows under the participant's judoka
        /// id.
        /// </summary>
        private struct PouleRowStruct
        {
            // Participant structure defining a row
            public TextBlock TBNomJudoka;
            public TextBlock TBPrenomJudoka;
        }


        /// <summary>
        /// Phase, pool number and level shown by this control; the constructor sets them and every
        /// query in InitialisationControl filters on them.
        /// </summary>
        private AppGestion.noyau.model.Phase _phase = null;
        private int _poule = 0;
        private int _niveau = 0;

        /// <summary>
        /// Result cells keyed by combat id plus "_p1" or "_p2", for the side of the combat whose
        /// row holds the cell, e.g. "42_p1"; only cells of combats fought by the row's participant
        /// are stored.
        /// </summary>
        private IDictionary<String, ResultatPouleControl> ResultatsPoule = new Dictionary<String, ResultatPouleControl>();
        /// <summary>
        /// Labels keyed by combat id; UpdateCombat refreshes one whenever the combat id is present,
        /// and reinitialisation clears them along with ResultatsPoule.
        /// </summary>
        private IDictionary<int, CombatLabel> CombatsLabels = new Dictionary<int, CombatLabel>();

        /// <summary>
        /// Points and fight-count cells of each row, keyed by judoka id and rewritten by
        /// UpdateCombat.
        /// </summary>
        private IDictionary<int, TextBlock> Points = new Dictionary<int, TextBlock>();
        private IDictionary<int, TextBlock> NBCombats = new Dictionary<int, TextBlock>();


        /// <summary>
        /// Name cells of each row keyed by judoka id, filled by DrawParticipantRow.
        /// </summary>
        private IDictionary<int, PouleRowStruct> PouleRows = new Dictionary<int, PouleRowStruct>();

        public CombatPouleControl(int poule, AppGestion.noyau.model.Phase phase, int niveau)
        {
            InitializeComponent();
            // Level 1 is labelled principal and any other level complementary, e.g. pool 3 at
            // level 2 gives "POULE 3 (complémentaire) ".
            LabTitre.Text = "POULE " + poule.ToString() + (niveau == 1 ? " (principale) " : " (complémentaire) ");
            _phase = phase;
            _poule = poule;
            _niveau = niveau;
            // The fields are assigned first because the queries run by this call filter on them.
            InitialisationControl();
        }

        public void InitialisationControl()
        {
            // The cell maps and the grid definitions are emptied so the grid is rebuilt from
            // nothing on each call.
            ResultatsPoule.Clear();
            CombatsLabels.Clear();

            Poule.RowDefinitions.Clear();
            Poule.ColumnDefinitions.Clear();

            ICollection<Combat> combats = null;
            IList<Participant> participants = null;
            using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The combat reference column is compared as text, so the pool number is converted
                // to a string before the query.
                string poule = _poule.ToString();

                combats = judoEntities.Combat.Where(o => o.phase == _phase.id && o.reference == poule && o.niveau == _niveau).ToList();
                // Sorting by position fixes the row order: the lowest position lands on grid row
                // 1.
                participants = judoEntities.Participant.Where(o => o.phase == _phase.id && o.poule == _poule).OrderBy(o => o.position).ToList();
                
                // Header first, then rows: the rows start at grid row 1 and place their cells in
                // the columns DrawColumns defined.
                DrawColumns(combats, participants);
                DrawParticipantRow(combats, participants);

            }
        }


        public void UpdateAffichageParticipants()
        {
            Participant p = null;

            // Each row reloads its participant in a fresh context, so edited names show without
            // rebuilding the grid; a judoka that is no longer found keeps its old text.
            foreach (var entry in PouleRows)
            {
                using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    p = judoEntities.Participant.FirstOrDefault(o => o.judoka == entry.Key);
                }
                if (p != null)
                {
                    SetNomJudoka(entry.Value.TBNomJudoka, p);
                    SetPrenomJudoka(entry.Value.TBPrenomJudoka, p);
                }
            }

        }

        private void SetNomJudoka(TextBlock element, Participant p)
        {
            if (p != null)
            {
                // Surname shown in capitals, read through the participant's Judoka1 link.
                element.Text = p.Judoka1.nom.ToUpper();
            }
        }

        private void SetPrenomJudoka(TextBlock element, Participant p)
        {
            if (p != null)
            {
                element.Text = p.Judoka1.prenom;
            }
        }

        /// <summary>
        /// Looks up the belt by id in the cached grade list and shows its name, or "CB" when no
        /// grade matches; a null judoka leaves the cell unchanged.
        /// </summary>
        private void SetGrade(TextBlock element, vue_judoka j)
        {
            if (j != null)
            {
                Ceintures grade = DialogControleur.DC.Grades.FirstOrDefault(o => o.id == j.ceinture);
                string libelle = "CB";
                if (grade != null)
                    libelle = grade.nom;

                element.Text = libelle;
            }

        }
        /// <summary>
        /// Builds grid row 0 and every column definition. Columns 0 and 1 take surname and first
        /// name (auto-sized, capped at 200), column 2 the row number (35 px), then one 60 px column
        /// per combat ordered by numero, then Points and Combats at 80 px. With 3 combats, the
        /// combat columns are 3 to 5, Points is 6 and Combats is 7.
        /// </summary>
        private void DrawColumns(ICollection<Combat> combats, IList<Participant> participants)
        {
            // Prepare grid row and columns


            int col = 0;

            RowDefinition rd3 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
            Poule.RowDefinitions.Add(rd3);

            ColumnDefinition cdCol = new ColumnDefinition { Width = new GridLength(200, GridUnitType.Auto), MaxWidth = 200 };
            Poule.ColumnDefinitions.Add(cdCol);
            col++;

            cdCol = new ColumnDefinition { Width = new GridLength(200, GridUnitType.Auto), MaxWidth = 200 };
            Poule.ColumnDefinitions.Add(cdCol);
            col++;

            // The first three columns get no header text; only the combat, Points and Combats
            // columns are labelled.
            cdCol = new ColumnDefinition { Width = new GridLength(35, GridUnitType.Pixel), MaxWidth = 35 };
            Poule.ColumnDefinitions.Add(cdCol);
            col++;



            foreach (Combat combat in combats.Where(o => o.niveau == _niveau).OrderBy(o => o.numero))
            {

                cdCol = new ColumnDefinition { Width = new GridLength(60, GridUnitType.Pixel), MaxWidth = 60 };
                Poule.ColumnDefinitions.Add(cdCol);

                TextBlock newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                // Stored positions are zero-based and shown plus one: positions 0 and 2 give "1 -
                // 3", which matches the row numbers when positions run 0, 1, 2 in order.
                newCel.Text = (combat.positionJ1 + 1).ToString() + " - " + (combat.positionJ2 + 1).ToString();
                Grid.SetRow(newCel, 0);
                Grid.SetColumn(newCel, col);
                Poule.Children.Add(newCel);
                col++;
            }


            cdCol = new ColumnDefinition { Width = new GridLength(80, GridUnitType.Pixel), MaxWidth = 80 };
            Poule.ColumnDefinitions.Add(cdCol);

            TextBlock newCel2 = new TextBlock();
            newCel2.Style = Resources["CellStyle"] as Style;
            newCel2.Text = "Points";
            Grid.SetRow(newCel2, 0);
            Grid.SetColumn(newCel2, col);
            Poule.Children.Add(newCel2);
            col++;

            cdCol = new ColumnDefinition { Width = new GridLength(80, GridUnitType.Pixel), MaxWidth = 80 };
            Poule.ColumnDefinitions.Add(cdCol);

            TextBlock newCel3 = new TextBlock();
            newCel3.Style = Resources["CellStyle"] as Style;
            newCel3.Text = "Combats";
            Grid.SetRow(newCel3, 0);
            Grid.SetColumn(newCel3, col);
            Poule.Children.Add(newCel3);
            col++;
        }

        /// <summary>
        /// Adds one grid row per participant, starting at row 1, with cells in the same column
        /// order as the header.
        /// </summary>
        private void DrawParticipantRow(ICollection<Combat> combats, IList<Participant> participants)
        {
            int row = 1;

            // For each participant
            foreach (Participant participant in participants)
            {// Create Row
                int col = 0;
                PouleRowStruct structRow = new PouleRowStruct();

                RowDefinition rd3 = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
                Poule.RowDefinitions.Add(rd3);

                TextBlock newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                SetNomJudoka(newCel, participant);
                Grid.SetRow(newCel, row);
                Grid.SetColumn(newCel, col);
                structRow.TBNomJudoka = newCel;
                Poule.Children.Add(newCel);
                col++;


                newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                SetPrenomJudoka(newCel, participant);
                Grid.SetRow(newCel, row);
                Grid.SetColumn(newCel, col);
                structRow.TBPrenomJudoka = newCel;
                Poule.Children.Add(newCel);
                col++;

                newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                // Shows the 1-based row index, not the stored position value.
                newCel.Text = (row).ToString();
                Grid.SetRow(newCel, row);
                Grid.SetColumn(newCel, col);
                Poule.Children.Add(newCel);
                col++;


                // True only for the first combat cell of the row, which is the one that gets a
                // left border.
                bool notfirst = true;
                foreach (Combat combat in combats.Where(o => o.niveau == _niveau).OrderBy(o => o.numero))
                {
                    ResultatPouleControl resultat = null;

                    // Fill empty Columns if participant is not concerned
                    if ((combat.participant1 == participant.judoka) || (combat.participant2 == participant.judoka))
                    {
                        // Both fighters are looked up in this pool's participants; the opponent
                        // handed to the cell is whichever of the two is not this row's
                        // participant.
                        Participant currentPart = participants.FirstOrDefault(o => o.judoka == combat.participant1);
                        Participant currentPart2 = participants.FirstOrDefault(o => o.judoka == combat.participant2);
                        resultat = new ResultatPouleControl(combat, _phase, participant, participant.judoka == currentPart.judoka ? currentPart2 : currentPart);
                        resultat.MouseDoubleClick += UserControl_MouseDoubleClick_1;
                        // The suffix records which side this row is: a participant who is
                        // participant1 of combat 42 gives "42_p1", so the two cells of one combat
                        // get distinct keys.
                        ResultatsPoule.Add(combat.id + (currentPart.judoka == participant.judoka ? "_p1" : "_p2"), resultat);
                    }
                    else
                    {
                        // Blank cell for a combat this participant does not fight: it has no
                        // combat, the participant as both sides, no double-click handler, and it
                        // is not stored.
                        resultat = new ResultatPouleControl(null, _phase, participant, participant);
                    }
                    // Every cell draws right and bottom edges, row 1 adds a top edge and the first
                    // combat column a left edge, so neighbouring cells share single 2-unit lines
                    // and the whole block is framed.
                    Thickness thickness = new Thickness(0, 0, 2, 2);
                    if (row == 1)
                    {
                        thickness.Top = 2;
                    }
                    if (notfirst)
                    {
                        thickness.Left = 2;
                    }
                    resultat.BorderScore.BorderThickness = thickness;
                    Grid.SetRow(resultat, row);
                    Grid.SetColumn(resultat, col);
                    Poule.Children.Add(resultat);
                    col++;
                    notfirst = false;
                }
                // Stored once the combat cells are placed; the struct carries only the two name
                // cells.
                PouleRows.Add(participant.judoka, structRow);

                newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                newCel.HorizontalAlignment = HorizontalAlignment.Center;
                newCel.VerticalAlignment = VerticalAlignment.Center;
                int pointtotal = participant.Judoka1.points;
                int points = pointtotal - participant.cumulPointsGRCH;

                // The cell shows remaining points clamped at zero, then the total in parentheses:
                // remaining -3 and total 10 give "0 (10)".
                points = participant.Judoka1.nbpoints_restant;
                if (points < 0)
                {
                    points = 0;
                }
                newCel.Text = points.ToString() + " (" + pointtotal.ToString() +")";
                Grid.SetRow(newCel, row);
                Grid.SetColumn(newCel, col);
                Poule.Children.Add(newCel);

                Points.Add(participant.judoka, newCel);
                col++;

                newCel = new TextBlock();
                newCel.Style = Resources["CellStyle"] as Style;
                newCel.HorizontalAlignment = HorizontalAlignment.Center;
                newCel.VerticalAlignment = VerticalAlignment.Center;
                // Fight count comes from the judoka record, not from the combats of this pool.
                int nbcombats = participant.Judoka1.nbcombat;
                newCel.Text = nbcombats.ToString();
                Grid.SetRow(newCel, row);
                Grid.SetColumn(newCel, col);
                Poule.Children.Add(newCel);

                NBCombats.Add(participant.judoka, newCel);
                col++;

                row++;
            }

        }


        /// <summary>
        /// Opens score entry for a combat cell, whether the sender is a CombatLabel or a
        /// ResultatPouleControl. The combat's phase is reloaded, and nothing happens when its state
        /// is 2 or less or when either side is missing or 0.
        /// </summary>
        private void UserControl_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            Combat _combat = null;
            if (sender is CombatLabel)
            {
                _combat = (sender as CombatLabel).Combat;
            }
            if (sender is ResultatPouleControl)
            {
                _combat = (sender as ResultatPouleControl).Combat;
            }
            using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                AppGestion.noyau.model.Phase phase = judoEntities.Phase.FirstOrDefault(o => o.id == _combat.phase);
                if (phase.etat <= 2 || _combat == null || (!_combat.participant1.HasValue && !_combat.participant2.HasValue) || _combat.participant1 == 0 || _combat.participant2 == 0)
                    return;


                // The dialog receives this same context, so its changes and all the updates below
                // go through one JudoEntities instance that has to stay open until the using block
                // ends.
                SaisieScoreControl sscore = new SaisieScoreControl(judoEntities);
                sscore.InitWindow(_combat);
                sscore.Header = "Saisie du score : " + _combat.details;
                sscore.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                sscore.Owner = DialogControleur.windows_shiai;
                sscore.ResizeMode = ResizeMode.CanMinimize;
                // The shiai window is hidden by its storyboard while the modal dialog is open and
                // shown again once ShowDialog returns, whatever the result.
                DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
                sscore.ShowDialog();
                DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
                if (sscore.DialogResult == true)
                {
                    // A phase in state 5 is set back to state 3 and saved before the combats are
                    // updated.
                    if (phase.etat == 5)
                    {
                        phase.etat = 3;
                        judoEntities.SaveChanges();
                        DialogControleur.DC.UpdatePhase(phase, judoEntities);
                    }

                    // updated_combats comes from the dialog and can hold more than the clicked
                    // combat; each one also goes through Update_Deroulement in the loop below.
                    var updated_combat = sscore.updated_combats;
                    DialogControleur.DC.Update_Combat(updated_combat, judoEntities, true);
                    DialogControleur.DC.UpdatePhase(phase, judoEntities);

                    List<Judoka> judokas = new List<Judoka>();
                    List<Combat> combats = new List<Combat>();

                    foreach (Combat combat in updated_combat)
                    {
                        // mise à jour des judokas
                        DialogControleur.DC.Update_Deroulement(combat, judoEntities);

                        // Collects every Judoka row that shares a licence with either fighter,
                        // once per id, so entries with the same licences elsewhere are refreshed
                        // too.
                        Judoka judoka1 = judoEntities.Judoka.FirstOrDefault(o => o.id == combat.participant1);

                        if (judoka1 != null)
                        {
                            foreach (Judoka judoka in judoEntities.Judoka.Where(o => o.licence == judoka1.licence))
                            {
                                if (judokas.FirstOrDefault(o => o.id == judoka.id) == null)
                                {
                                    judokas.Add(judoka);
                                }
                            }
                        }

                        Judoka judoka2 = judoEntities.Judoka.FirstOrDefault(o => o.id == combat.participant2);
                        if (judoka2 != null)
                        {
                            foreach (Judoka judoka in judoEntities.Judoka.Where(o => o.licence == judoka2.licence))
                            {
                                if (judokas.FirstOrDefault(o => o.id == judoka.id) == null)
                                {
                                    judokas.Add(judoka);
                                }
                            }
                        }

                    }
                    var phases = new List<AppGestion.noyau.model.Phase>();
                    //UPDATE AUTRE PHASE   

                    foreach (Judoka j in judokas)
                    {
                        // Takes only combats outside the current phase; this phase was handled
                        // above through updated_combats.
                        var otherCombats = judoEntities.Combat
                            .Where(o => (o.participant1 == j.id || o.participant2 == j.id) && o.phase != phase.id).ToList();
                        DialogControleur.DC.Update_Combat(otherCombats, judoEntities, true);
                    }

                    // Judokas are refreshed last, after their combats in every phase have been
                    // updated.
                    DialogControleur.DC.Update_Judoka(judokas, null);
                }
            }
        }

        /// <summary>
        /// Refreshes one combat in place: the two result cells found under the "_p1" and "_p2"
        /// keys, any label under the combat id, then the fight-count and points cells of each
        /// fighter shown here. A combat not drawn in this control changes nothing.
        /// </summary>
        public void UpdateCombat(Combat combat)
        {
            // update line of identified participant
            if (this.ResultatsPoule.ContainsKey(combat.id + "_p1"))
            {
                this.ResultatsPoule[combat.id + "_p1"].UpdateCombat(combat);
            }
            // update line of identified participant
            if (this.ResultatsPoule.ContainsKey(combat.id + "_p2"))
            {
                this.ResultatsPoule[combat.id + "_p2"].UpdateCombat(combat);
            }
            // update graph
            if (this.CombatsLabels.ContainsKey(combat.id))
            {
                this.CombatsLabels[combat.id].UpdateCombat(combat);
            }

            Participant p1 = null;
            using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {

                // The participant is reloaded by judoka id so the fight count reflects current
                // data.
                p1 = judoEntities.Participant.FirstOrDefault(o => o.judoka == combat.participant1);

            }
            if (p1 != null && this.NBCombats.ContainsKey(p1.judoka))
            {
                this.NBCombats[p1.judoka].Text = p1.Judoka1.nbcombat.ToString();
            }

            if (p1 != null && this.Points.ContainsKey(p1.judoka))
            {
                int points = 0;
                // vjudokas is a shared collection, so it is read under a timed lock on its
                // SyncRoot. The total in parentheses comes from it, while the first figure is
                // nbpoints_restant shown as is.
                using (global::Tools.Outils.TimedLock timedLock = global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    points = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == p1.judoka).points;
                }
                int pointsdep = points - p1.cumulPointsGRCH < 0 ? 0 : points - p1.cumulPointsGRCH;
                pointsdep = p1.Judoka1.nbpoints_restant;
                this.Points[p1.judoka].Text = pointsdep.ToString() + " (" + points.ToString() + ")";
            }


            // Same refresh for the second fighter of the combat.
            Participant p2 = null;
            using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {

                p2 = judoEntities.Participant.FirstOrDefault(o => o.judoka == combat.participant2);

            }
            if (p2 != null && this.NBCombats.ContainsKey(p2.judoka))
            {
                this.NBCombats[p2.judoka].Text = p2.Judoka1.nbcombat.ToString();
            }

            if (p2 != null && this.Points.ContainsKey(p2.judoka))
            {
                int points = 0;
                using (global::Tools.Outils.TimedLock timedLock = global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    points = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == p2.judoka).points;
                }
                int pointsdep = points - p2.cumulPointsGRCH < 0 ? 0 : points - p2.cumulPointsGRCH;
                pointsdep = p2.Judoka1.nbpoints_restant;
                this.Points[p2.judoka].Text = pointsdep.ToString() + " (" + points.ToString() + ")";
            }

        }
    }


}
