/*
 * Draws a phase's elimination bracket on three canvases (main sheets, repechage sheets and playoff
 * sheets) and writes the first-round draw back to the database. Draw(DC) loads the phase's
 * combats, sheets and participants into caches. The private Draw then lays out each group column
 * by column and hands every slot to AddControl. AddControl picks an editable or a score-showing
 * combat control and records it in _controls. UpdateCombat refreshes the caches and redraws the
 * controls of one sheet, and Save reads the editable controls back into participants and combats.
 * Draw must run before UpdateCombat or Save, since both work through _controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System.Windows.Shapes;
using AppGestion.IHM.Individuel.Competitions.Tirage.Tableau;
using AppGestion.noyau.Tools;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Tableau
{
    /// <summary>
    /// Logique d'interaction pour TirageTableauControl.xaml
    /// </summary>
    public partial class TirageTableauControl : UserControl, IAffichageTirage
    {
        public Phase Phase { get { return _phase; } set { _phase = value; } }
        public IList<Combat> Combats { get { return _combats; } set { _combats = value; } }

        /// <summary>
        /// Every slot control drawn, keyed by "sheetId_slot" (slot 1 or 2), or by the sheet
        /// reference alone for a winner box drawn after a final or playoff. Save parses the first
        /// form back into a sheet id and a slot number.
        /// </summary>
        IDictionary<string, UserControl> _controls = new Dictionary<string, UserControl>();
        /// <summary>
        /// Caches filled by Draw for the current phase only; UpdateCombat swaps single entries in
        /// place.
        /// </summary>
        IList<Combat> _combats = new List<Combat>();
        IList<Feuille> _feuilles = new List<Feuille>();
        IList<Participant> _participants = new List<Participant>();

        Phase _phase = null;

        /// <summary>
        /// Index of the canvas on show: 0 main bracket, 1 repechage, 2 playoffs, as set by the
        /// three button handlers.
        /// </summary>
        public int ButtonSelect = 0;

        /// <summary>
        /// Sheet references that get a winner box drawn to their right after layout. Save skips
        /// controls keyed by these, and UpdateCombat redraws them when their sheet changes.
        /// </summary>
        private List<String> vainqueur_finale_barages = new List<string>()
        {
            "1",
            "2.1.1",
            "2.1.2",
            "3.1",
            "5.1",
            "7.1"
        };
        /// <summary>
        /// Repechage sheets with these references go on the third canvas instead of the second.
        /// </summary>
        private List<String> vainqueur_barages = new List<string>()
        {
            "3.1",
            "5.1",
            "7.1"
        };

        /// <summary>
        /// Only stores the phase; nothing is drawn until Draw(DC) is called.
        /// </summary>
        public TirageTableauControl(Phase phase)
        {
            InitializeComponent();
            _phase = phase;
        }

        /// <summary>
        /// Each control is cast to IAffichageCombatControl, so every value in _controls must
        /// implement it.
        /// </summary>
        public void UpdateAffichageParticipants(JudoEntities DC)
        {
            foreach (IAffichageCombatControl c in _controls.Values)
            {
                c.UpdateAffichageParticipants();
            }
        }

        /// <summary>
        /// Places one slot control at (currentleft, currenttop), with its score element 20 past the
        /// control's width and 3 lower, draws it with the sheet's cached combat and registers it in
        /// _controls. An editable CombatTableauControl is used only while the phase state is below
        /// 3 and the sheet is at niveauMax, the first round. Every other slot, and every winner box
        /// (curfeuil null), gets a CombatTableauControl2, which also draws scores.
        /// </summary>
        private void AddControl(Feuille curfeuil,int position , String finale, int niveauMax, double currentleft, double currenttop, Canvas canvas, JudoEntities DC)
        {

            if (_phase.etat < 3 && curfeuil != null && curfeuil.niveau == niveauMax)
            {
                CombatTableauControl cctr = new CombatTableauControl(_phase, niveauMax , position , finale);
                cctr._score.SetValue(Canvas.LeftProperty, currentleft * 1.0 + CombatTableauControl.largeur1 + 20);
                cctr._score.SetValue(Canvas.TopProperty, currenttop * 1.0 + 3);
                canvas.Children.Add(cctr._score);
                cctr.SetValue(Canvas.LeftProperty, currentleft * 1.0);
                cctr.SetValue(Canvas.TopProperty, currenttop * 1.0);
                canvas.Children.Add(cctr);

                // Looked up by the sheet's combat id in the cached list; stays null when nothing
                // matches, and Draw then receives null.
                Combat c = null;
                if (curfeuil != null)
                {
                    c = (from o in _combats
                         where o.phase == _phase.id && o.id == curfeuil.combat
                         select o).FirstOrDefault();
                }

                cctr.Draw(_phase, c , curfeuil, _participants);

                if (curfeuil != null)
                {
                    // Dictionary.Add throws if the same sheet and slot are placed twice, so each
                    // sheet may appear only once per Draw.
                    _controls.Add(curfeuil.id + "_" + position, cctr);
                }
                else
                {
                    _controls.Add(finale, cctr);
                }
            }
            else
            {

                CombatTableauControl2 cctr2 = new CombatTableauControl2(_phase, niveauMax, position, finale);
                cctr2._score.SetValue(Canvas.LeftProperty, currentleft * 1.0 + CombatTableauControl2.largeur1 + 20);
                cctr2._score.SetValue(Canvas.TopProperty, currenttop * 1.0 + 3);
                canvas.Children.Add(cctr2._score);
                cctr2.SetValue(Canvas.LeftProperty, currentleft * 1.0);
                cctr2.SetValue(Canvas.TopProperty, currenttop * 1.0);
                canvas.Children.Add(cctr2);

                Combat c = null;
                if (curfeuil != null)
                {
                    c = (from o in _combats
                         where o.phase == _phase.id && o.id == curfeuil.combat
                         select o).FirstOrDefault();
                }

                cctr2.Draw(_phase, c, curfeuil, _participants);
                // Unlike the editable control, this one also draws scores from the whole cached
                // sheet and combat lists.
                cctr2.DrawScore(_feuilles, _combats);
                if (curfeuil != null)
                {
                    _controls.Add(curfeuil.id + "_" + position, cctr2);
                }
                else
                {
                    _controls.Add(finale, cctr2);
                }
            }




        }

        /// <summary>
        /// Nothing is drawn for a missing phase or a phase whose state is below 2. Each call
        /// reloads the caches and clears the canvases and _controls before redrawing, so it can be
        /// called again after changes.
        /// </summary>
        public void Draw(JudoEntities DC)
        {
            if(_phase == null || _phase.etat < 2)
            {
                return;
            }

            _combats = (from o in DC.Combat where o.phase == _phase.id select o).ToList();
            _feuilles = (from o in DC.Feuille where o.phase == _phase.id select o).ToList();
            _participants = (from o in DC.Participant where o.phase == _phase.id select o).ToList();

            Canvas1.Children.Clear();
            Canvas2.Children.Clear();
            Canvas3.Children.Clear();


            _controls.Clear();
            // Main bracket: non-repechage sheets sorted by ordre alone.
            List<Feuille> feuilles = (from o in _feuilles where o.phase == _phase.id && o.repechage == false orderby o.ordre select o).ToList();


            Draw(feuilles,Canvas1, DC);


            // The repechage tab is used only when the phase has a repechage or repeches level.
            // Playoff references are left out here because they belong on the third canvas.
            if (_phase.niveauRepechage == 0 && _phase.niveauRepeches == 0)
            {
                But2.Visibility = Visibility.Hidden;
            }
            else
            {
                But2.Visibility = Visibility.Visible;
                feuilles = (from o in _feuilles where o.phase == _phase.id && o.repechage == true && !vainqueur_barages.Contains(o.reference) orderby o.niveau descending, o.ordre select o).ToList();
                Draw(feuilles, Canvas2, DC);
            }
            

            // The playoff tab appears when any of the three playoff flags is set.
            if (_phase.barrage3 || _phase.barrage5 || _phase.barrage7)
            {
                But3.Visibility = Visibility.Visible;
                feuilles = (from o in _feuilles where o.phase == _phase.id && o.repechage == true && vainqueur_barages.Contains(o.reference) orderby o.niveau descending, o.ordre select o).ToList();
                Draw(feuilles, Canvas3, DC);
            }
            else
            {
                But3.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// Lays sheets out as bracket columns from left to right. A sheet whose feeders are not
        /// placed gets its two slots stacked down the current column. A sheet fed by sheets already
        /// placed is centered between their slots and joined to them by lines. Each slot's top is
        /// kept in positions under "reference_slot" so later sheets and the final winner boxes can
        /// find their feeders. The column only moves right when niveau drops, so higher niveau must
        /// come first; the list passed in is emptied.
        /// </summary>
        private void Draw(List<Feuille> feuilles, Canvas canvas, JudoEntities DC)
        {
            IDictionary<string, double> positions = new Dictionary<string, double>();

            
            int niveauMax = 0;
            // Derived from the phase's participant count; AddControl uses it to choose which
            // sheets get editable controls.
            niveauMax = OutilsTirageCalcul.CalculeNiveau(DC.Participant.Where(o => o.phase == _phase.id).Count());
            bool niveau1er = (_phase.niveauRepechage + 1) == _phase.niveauRepeches && niveauMax == _phase.niveauRepeches;

            List<Feuille> fwork = feuilles;
            List<Feuille> ffinal = new List<Feuille>();


            int deltalargeur = 20;
            int deltahauteur = 3;
            // Sizes follow the control type AddControl will choose for the same phase state.
            int hauteur = _phase.etat < 3  ? CombatTableauControl.hauteur : CombatTableauControl2.hauteur;
            int largeur = _phase.etat < 3 ? CombatTableauControl.largeur1 + deltalargeur : CombatTableauControl2.largeur1 + deltalargeur;
            // Starting at the highest niveau keeps the first sheet from shifting the column.
            int currentniveau = feuilles.Count > 0 ? feuilles.Max(o => o.niveau) : 0;

            double currentleft = 10;
            double currenttop = 10;
            double currentheightmax = 0;

            Feuille f = null;
            bool first = true;

            while (fwork.Count > 0)
            {
                f = fwork[0];

                // A lower niveau starts a new column one control width plus gap to the right, and
                // marks the first column as finished.
                if (currentniveau > f.niveau)
                {
                    currentleft += largeur + (first ? 0 : 0);
                    currentniveau = f.niveau;
                    first = false;
                }

                // Intermediate sheet: both slots of the sheet named by ref1 are placed, so slot 1
                // is centered between them. With a control height of 40, feeder slots at 10 and 53
                // put slot 1 at 31.5.
                if (positions.Keys.Contains(f.ref1 + "_1") && positions.Keys.Contains(f.ref1 + "_2")) //Feuille intermediaire 
                {
                    double lefta = positions[f.ref1 + "_1"];
                    double leftb = positions[f.ref1 + "_2"];

                    currenttop = (lefta + leftb) / 2;
                    CreerLigne(currentleft, deltalargeur, lefta, hauteur, currenttop, canvas);
                    CreerLigne(currentleft, deltalargeur, leftb, hauteur, currenttop, canvas);

                    AddControl(f,1, null, niveauMax, currentleft, currenttop, canvas , DC);
                    positions.Add(f.reference + "_1", currenttop);

                    // Slot 2 is centered the same way on ref2's slots when both are placed.
                    if (positions.Keys.Contains(f.ref2 + "_1") && positions.Keys.Contains(f.ref2 + "_2")) 
                    {
                        double lefta1 = positions[f.ref2 + "_1"];
                        double leftb1 = positions[f.ref2 + "_2"];

                        currenttop = (lefta1 + leftb1) / 2;
                        CreerLigne(currentleft, deltalargeur, lefta1, hauteur, currenttop, canvas);
                        CreerLigne(currentleft, deltalargeur, leftb1, hauteur, currenttop, canvas);

                        AddControl(f, 2, null,niveauMax, currentleft, currenttop, canvas, DC);
                        positions.Add(f.reference + "_2", currenttop);

                        currenttop = currenttop + deltahauteur + hauteur ;
                    }
                    else
                    {
                        // Without placed ref2 slots, slot 2 sits below slot 1 by the distance
                        // between ref1's slots: feeders at 10 and 53 give 31.5 + 43 = 74.5.
                        currenttop = (lefta + leftb) / 2 + (leftb - lefta) ;
                        AddControl(f, 2, null, niveauMax, currentleft, currenttop, canvas, DC);
                        positions.Add(f.reference + "_2", currenttop);

                        currenttop = currenttop + deltahauteur + hauteur;
                    }
                }
                else
                {
                    // Leaf sheet: both slots are stacked down the column, and every sheet except
                    // ordre 1 gets an extra gap of two deltahauteur first.
                    if(f.ordre != 1)
                    {
                        currenttop = currenttop + 2 * deltahauteur;
                    }
                    
                    // With a control height of 40, sheet ordre 1 puts slot 1 at 10 and slot 2 at
                    // 53 and leaves currenttop at 96; the next sheet starts at 102.
                    AddControl(f, 1 , null, niveauMax, currentleft, currenttop, canvas, DC);
                    positions.Add(f.reference + "_1", currenttop);

                    currenttop = currenttop + deltahauteur + hauteur;
                    // Repechage sheets in the first column get an extra half step after each slot,
                    // integer-divided: (3 + 40) / 2 = 21 for a height of 40.
                    if (first == true && f.repechage == true) 
                    {
                        currenttop = currenttop + (deltahauteur + hauteur) / 2;
                    }

                    AddControl(f, 2 , null, niveauMax, currentleft, currenttop, canvas, DC);
                    positions.Add(f.reference + "_2", currenttop);

                    currenttop = currenttop + deltahauteur + hauteur;
                    if (first == true && f.repechage == true)
                    {
                        currenttop = currenttop + (deltahauteur + hauteur) / 2;
                    }
                }


                if (currentheightmax < currenttop + hauteur)
                {
                    currentheightmax = currenttop + hauteur;
                }

                ffinal.Add(f);
                // fwork is the caller's list itself, so removing the head empties that list as
                // well.
                fwork.RemoveAt(0);
            }

            // One more column for the winner boxes.
            currentleft += largeur;

            // Reaches the lowest slot top plus one slot and a 20 margin; an empty list gives
            // height 0.
            canvas.Height = positions.Values.Count > 0 ? positions.Values.Max(o => o) + deltahauteur + hauteur + 20 : 0;

            canvas.Width = currentleft + largeur + largeur;

            int index1 = 0;
            // A winner box is drawn only for a listed reference whose two slots were both placed
            // on this canvas; it is linked to both slots and keyed by the reference.
            foreach (String s in vainqueur_finale_barages)
            {
                if (positions.Keys.Contains(s + "_1") && positions.Keys.Contains(s + "_2"))
                {
                    double lefta1 = positions[s + "_1"];
                    double leftb1 = positions[s + "_2"];

                    currenttop = (lefta1 + leftb1) / 2;
                    CreerLigne(currentleft, deltalargeur, lefta1, hauteur, currenttop, canvas);
                    CreerLigne(currentleft, deltalargeur, leftb1, hauteur, currenttop, canvas);

                    AddControl(null, 1, s, niveauMax, currentleft, currenttop, canvas, DC);
                }
                index1++;
            }
        }

        /// <summary>
        /// Draws the elbow joining a feeder slot with top at top to a slot with top at currentop in
        /// the column starting at currentleft. It is made of a stub across the first half of the
        /// deltalargeur gap at the feeder's mid-height, a vertical segment in the middle of the
        /// gap, and a stub into the new slot at its mid-height. Two calls form one bracket joint;
        /// hauteur / 2 and deltalargeur / 2 are integer divisions.
        /// </summary>
        private void CreerLigne(double currentleft, int deltalargeur, double top, int hauteur, double currentop, Canvas canvas)
        {
            Line line10_12 = new Line();
            line10_12.Stroke = new SolidColorBrush { Color = Color.FromArgb(255, 44, 44, 44) };
            line10_12.X1 = currentleft - deltalargeur;
            line10_12.X2 = currentleft - deltalargeur / 2;
            line10_12.Y1 = top + hauteur / 2;
            line10_12.Y2 = top + hauteur / 2;
            line10_12.StrokeThickness = 2;
            canvas.Children.Add(line10_12);

            Line line12_12 = new Line();
            line12_12.Stroke = new SolidColorBrush { Color = Color.FromArgb(255, 44, 44, 44) };
            line12_12.X1 = currentleft - deltalargeur / 2;
            line12_12.X2 = currentleft;
            line12_12.Y1 = currentop + hauteur / 2;
            line12_12.Y2 = currentop + hauteur / 2;
            line12_12.StrokeThickness = 2;
            canvas.Children.Add(line12_12);

            Line line20_12 = new Line();
            line20_12.Stroke = new SolidColorBrush { Color = Color.FromArgb(255, 44, 44, 44) };
            line20_12.X1 = currentleft - deltalargeur / 2;
            line20_12.X2 = currentleft - deltalargeur / 2;
            line20_12.Y1 = top + hauteur / 2;
            line20_12.Y2 = currentop + hauteur / 2;
            line20_12.StrokeThickness = 2;
            canvas.Children.Add(line20_12);
        }

        /// <summary>
        /// Reloads participants and puts the combat's sheet and the combat into the caches at their
        /// old index, so DrawScore sees the new values. Then it redraws the sheet's slot controls
        /// and, for a final or playoff reference, its winner box. Only CombatTableauControl2
        /// instances are redrawn; editable controls fail the cast and are left as they are.
        /// </summary>
        public void UpdateCombat(Combat combat, JudoEntities DC)
        {

            _participants = (from o in DC.Participant where o.phase == _phase.id select o).ToList();

            Feuille feuille = combat.getFeuille(DC);

            if (feuille == null)
            {
                return;
            }

            // If the sheet is not cached, nothing is replaced, but the redraw below still uses the
            // given sheet.
            Feuille _curfeuil = (_feuilles.Where(o => o.id == feuille.id)).FirstOrDefault();
            if (_curfeuil != null)
            {
                int i = _feuilles.IndexOf(_curfeuil);

                _feuilles.RemoveAt(i);
                _feuilles.Insert(i, feuille);
            }

            Combat _combat = _combats.Where(o => o.id == combat.id).FirstOrDefault();
            if (_combat != null)
            {
                int i = _combats.IndexOf(_combat);
                _combats.RemoveAt(i);
                _combats.Insert(i, combat);
            }


            if (_controls.ContainsKey(feuille.id + "_1"))
            {
                CombatTableauControl2 ccc = _controls[feuille.id + "_1"] as CombatTableauControl2;
                if (ccc != null)
                {
                    ccc.Draw(_phase, combat, feuille, _participants);
                    ccc.DrawScore(_feuilles, _combats);
                }
            }
            if (_controls.ContainsKey(feuille.id + "_2"))
            {
                CombatTableauControl2 ccc = _controls[feuille.id + "_2"] as CombatTableauControl2;
                if (ccc != null)
                {
                    ccc.Draw(_phase, combat, feuille, _participants);
                    ccc.DrawScore(_feuilles, _combats);
                }
            }


            foreach (String s in vainqueur_finale_barages)
            {
                if (feuille.reference == s && _controls.ContainsKey(s))
                {
                    CombatTableauControl2 ccc = _controls[s] as CombatTableauControl2;
                    if (ccc != null)
                    {
                        ccc.Draw(_phase, combat, feuille, _participants);
                        ccc.DrawScore(_feuilles, _combats);
                    }
                }
            }






        }

        /// <summary>
        /// For each editable slot of a combat at the highest combat niveau, gives the participant
        /// shown in the control the slot's position and sets it as participant 1 or 2 of the
        /// combat. It then sets the phase state to 3, saves, and calls Update on every combat with
        /// the saved sheets. Returns true when any participant's position changed.
        /// </summary>
        public bool Save(JudoEntities DC)
        {
            bool maj_position = false;

            // Recup les participants
            IList<Participant> participants = (from o in DC.Participant where o.phase == _phase.id select o).ToList();

            // Recupere les combats
            IList<Combat> combats = (from o in DC.Combat where o.phase == _phase.id select o).ToList();
            int maxNiveau = combats.Max(o => o.niveau);

            // Recupere les feuilles
            IList<Feuille> feuilles = (from o in DC.Feuille where o.phase == _phase.id select o).ToList();


            foreach (KeyValuePair<string, UserControl> e in _controls)
            {
                // Recupere la feuille
                if(vainqueur_finale_barages.Contains(e.Key)) // c'est une finale ou un barage
                {
                    continue;
                }

                // Read-only controls hold no draw to write back.
                if ((e.Value as CombatTableauControl2) != null)
                {
                    continue;
                }

                // Splits the "sheetId_slot" key back into its id and slot; winner-box keys were
                // skipped above because they hold no id to parse.
                int feuille_id = int.Parse((e.Key.Split(new Char[] { '_' })).FirstOrDefault());
                int numero = int.Parse((e.Key.Split(new Char[] { '_' })).Last());
                Feuille feuille = DC.Feuille.Where(o => o.id == feuille_id).FirstOrDefault();

                // Recupere le combat
                Combat combat = combats.Where(o => o.id == feuille.combat).FirstOrDefault();


                // Only combats at the highest niveau among the phase's combats are written.
                if (combat == null || combat.niveau != maxNiveau)
                {
                    continue;
                }

                // Recupere l'affichage
                ObservableCollection<CombatParticipantStruct> info = ((e.Value as CombatTableauControl).Combat.ItemsSource as ObservableCollection<CombatParticipantStruct>);


                // On recupere le judoka
                Participant judoka = null;
                // The first list item is the participant shown in the slot. An entry whose judoka
                // value is negative skips the whole slot, leaving the combat unchanged.
                if (info.Count > 0 && info.ElementAt(0).participant != null)
                {
                    if (info.ElementAt(0).participant.judoka < 0)
                    {
                        continue;
                    }
                    judoka = participants.Where(o => o.id == info.ElementAt(0).participant.id).FirstOrDefault();
                }

                // Slot 1 takes position 2 × ordre − 1 and slot 2 takes 2 × ordre, so sheet ordre 3
                // holds positions 5 and 6. The old position goes to positionOriginal, and an empty
                // slot sets the participant to 0.
                switch (numero)
                {
                    case 1: // 1 joueur
                        if (judoka == null)
                        {
                            combat.participant1 = 0;
                        }
                        else
                        {
                            if(judoka.position != ((2 * feuille.ordre) - 1))
                            {
                                maj_position = true;
                            }
                            judoka.positionOriginal = judoka.position;

                            judoka.position = (2 * feuille.ordre) - 1;
                            combat.participant1 = judoka.judoka;
                        }
                        break;
                    case 2: // 2 joueur
                        if (judoka == null)
                        {
                            combat.participant2 = 0;
                        }
                        else
                        {
                            if (judoka.position != ((2 * feuille.ordre)))
                            {
                                maj_position = true;
                            }
                            judoka.positionOriginal = judoka.position;
                            judoka.position = 2 * feuille.ordre;
                            combat.participant2 = judoka.judoka;
                        }
                        break;
                }

                // A recorded winner is cleared when the combat now has both participants or
                // neither. When only one side is filled and the winner differs from it,
                // Combat.Save is called with that participant, zero scores and both states
                // nonpresent.
                if (combat.vainqueur != null && combat.vainqueur != 0)
                {
                    if ((combat.participant1 == null || combat.participant1 == 0) && (combat.participant2 == null || combat.participant2 == 0))
                    {
                        combat.vainqueur = null;
                    }
                    else if (combat.participant1 != null && combat.participant1 != 0 && combat.participant2 != null && combat.participant2 != 0)
                    {
                        combat.vainqueur = null;
                    }
                    else if ((combat.participant1 == null || combat.participant1 == 0) && combat.vainqueur != combat.participant2)
                    {
                        combat.Save((combat.participant2), 0, 0, 0, 0, 0, 0, 0, 0, EtatCombattantEnum.nonpresent, EtatCombattantEnum.nonpresent, DC, true);
                    }
                    else if ((combat.participant2 == null || combat.participant2 == 0) && combat.vainqueur != combat.participant1)
                    {
                        combat.Save((combat.participant1), 0, 0, 0, 0, 0, 0, 0, 0, EtatCombattantEnum.nonpresent, EtatCombattantEnum.nonpresent, DC, true);
                    }
                }

            }
            // The state is set to 3 in memory and in the context before SaveChanges, so the next
            // Draw builds only read-only controls.
            _phase.etat = 3;
            DC.Phase.Where( o => o.id == _phase.id).FirstOrDefault().etat = 3;

            DC.SaveChanges();

            // Sheets are read after SaveChanges, so each Combat.Update gets the stored state;
            // combats and the collecting list are passed by reference.
            IList<Feuille> feuilles_DC = (from c in DC.Feuille where c.phase == _phase.id select c).ToList();
            IList<Combat> combats_maj = new List<Combat>();

            foreach(Combat c in combats)
            {
                c.Update(DC, feuilles_DC , ref combats , ref combats_maj);
            }



            return maj_position;
        }


        /// <summary>
        /// Each tab handler shows one canvas, hides the other two, records its index in
        /// ButtonSelect, and gives its own button ButtonStyle2 and the others ButtonStyle1.
        /// </summary>
        private void But1_Click_1(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 0;
            Canvas1.Visibility = Visibility.Visible;
            Canvas2.Visibility = Visibility.Hidden;
            Canvas3.Visibility = Visibility.Hidden;
            But1.Style = Resources["ButtonStyle2"] as Style;
            But2.Style = Resources["ButtonStyle1"] as Style;
            But3.Style = Resources["ButtonStyle1"] as Style;
        }

        private void But2_Click_1(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 1;
            Canvas1.Visibility = Visibility.Hidden;
            Canvas2.Visibility = Visibility.Visible;
            Canvas3.Visibility = Visibility.Hidden;
            But1.Style = Resources["ButtonStyle1"] as Style;
            But2.Style = Resources["ButtonStyle2"] as Style;
            But3.Style = Resources["ButtonStyle1"] as Style;
        }

        private void But3_Click(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 2;
            Canvas1.Visibility = Visibility.Hidden;
            Canvas2.Visibility = Visibility.Hidden;
            Canvas3.Visibility = Visibility.Visible;
            But1.Style = Resources["ButtonStyle1"] as Style;
            But2.Style = Resources["ButtonStyle1"] as Style;
            But3.Style = Resources["ButtonStyle2"] as Style;
        }
    }
}
