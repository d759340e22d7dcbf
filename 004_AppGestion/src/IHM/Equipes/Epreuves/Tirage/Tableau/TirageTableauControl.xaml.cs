/*
 * Draws a phase's bracket on three canvases (the main draw, the repechage, and the repechage
 * sheets whose reference is in vainqueur_barages) and saves the changes made in it. Draw(DC) loads
 * the phase's combats, feuilles and participants into caches, clears the canvases and _controls,
 * then lays out each list of feuilles column by column. Each feuille gets two slot controls,
 * joined by lines to the slots they come from. While the phase state is below 3, slots at the
 * level computed from the participant count get an editable CombatTableauControl, and all other
 * slots get a CombatTableauControl2 that also draws scores. Save needs a prior Draw: it reads the
 * editable slots from _controls, writes participants and positions back, sets state 3 and
 * persists. UpdateCombat refreshes one combat's cached rows and its score controls in place.
 */
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Tableau
{
    /// <summary>
    /// Logique d'interaction pour TirageTableauControl.xaml
    /// </summary>
    public partial class TirageTableauControl : System.Windows.Controls.UserControl, IAffichageTirage
    {
        /// <summary>
        /// Every slot control drawn, keyed "feuilleId_position" (position 1 or 2) for bracket
        /// slots, or by the bare reference string for the closing controls added after the last
        /// column. It is filled by AddControl, emptied by Draw, and read by UpdateCombat, Save and
        /// UpdateAffichageParticipants.
        /// </summary>
        private IDictionary<string, System.Windows.Controls.UserControl> _controls = new Dictionary<string, System.Windows.Controls.UserControl>();

        /// <summary>
        /// Caches of the phase's rows, reloaded on each Draw; UpdateCombat swaps single entries in
        /// them, and the controls read them when drawing.
        /// </summary>
        private IList<Combat> _combats = new List<Combat>();
        private IList<Feuille> _feuilles = new List<Feuille>();
        private IList<Participant> _participants = new List<Participant>();

        private Phase _phase = null;
        public Phase Phase { get { return _phase; } set { _phase = value; } }
        public IList<Combat> Combats { get { return _combats; } set { _combats = value; } }
        /// <summary>
        /// 0=main,1=repechage,2=repechage barrage
        /// </summary>
        public int ButtonSelect = 0;

        /// <summary>
        /// References whose two slots, when both are placed on a canvas, get one more control in an
        /// extra column to the right; Save skips these keys and UpdateCombat matches them against
        /// feuille.reference.
        /// </summary>
        private List<string> vainqueur_finale_barages = new List<string> { "1", "2.1.1", "2.1.2", "3.1", "5.1", "7.1" };
        /// <summary>
        /// Repechage references that are drawn on Canvas3 instead of Canvas2.
        /// </summary>
        private List<string> vainqueur_barages = new List<string> { "3.1", "5.1", "7.1" };

        /// <summary>
        /// The phase is only stored here; nothing is drawn until Draw(DC) is called.
        /// </summary>
        public TirageTableauControl(Phase phase)
        {
            InitializeComponent();

            _phase = phase;
        }
        /// <summary>
        /// DC is not used; the foreach casts every stored control to IAffichageCombatControl and
        /// lets each one refresh its own participant display.
        /// </summary>
        public void UpdateAffichageParticipants(JudoEntities DC)
        {
            foreach (IAffichageCombatControl c in _controls.Values)
            {
                c.UpdateAffichageParticipants();
            }
        }

        /// <summary>
        /// When the phase state is below 3 and the feuille sits at level niveauMax, an editable
        /// CombatTableauControl is built; otherwise a CombatTableauControl2 is built, which also
        /// gets DrawScore. A null feuille always takes the second branch, which is how the closing
        /// controls keyed by finale are made.
        /// </summary>
        private void AddControl(Feuille curfeuil, int position, string finale, int niveauMax, double currentleft, double currenttop, Canvas canvas, JudoEntities DC)
        {
            if (_phase.etat < 3 && curfeuil != null && curfeuil.niveau == niveauMax)
            {
                var control = new CombatTableauControl(_phase, niveauMax, position, finale);

                // The score element sits 20 units right of the control's width and 3 below its
                // top. This is the same x as the next column's left edge, because the column step
                // is largeur1 + 20.
                control._score.SetValue(Canvas.LeftProperty, currentleft * 1.0 + CombatTableauControl.largeur1 + 20);
                control._score.SetValue(Canvas.TopProperty, currenttop * 1.0 + 3);
                canvas.Children.Add(control._score);

                control.SetValue(Canvas.LeftProperty, currentleft * 1.0);
                control.SetValue(Canvas.TopProperty, currenttop * 1.0);
                canvas.Children.Add(control);

                Combat combat = null;
                if (curfeuil != null)
                {
                    // Both the phase and the combat id must match; with no match, Draw receives a
                    // null combat.
                    combat = _combats.FirstOrDefault(o => o.phase == _phase.id && o.id == curfeuil.combat);
                }
                control.Draw(_phase, combat, curfeuil, _participants);

                // Dictionary.Add throws on a duplicate key, so each feuille and position pair may
                // be added only once between two clears of _controls.
                if (curfeuil != null) { _controls.Add(curfeuil.id + "_" + position, control); } else { _controls.Add(finale, control); }
            }
            else
            {
                var controlComplet = new AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2(_phase, niveauMax, position, finale);

                controlComplet._score.SetValue(Canvas.LeftProperty, currentleft * 1.0 + AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2.largeur1 + 20);
                controlComplet._score.SetValue(Canvas.TopProperty, currenttop * 1.0 + 3);
                canvas.Children.Add(controlComplet._score);

                controlComplet.SetValue(Canvas.LeftProperty, currentleft * 1.0);
                controlComplet.SetValue(Canvas.TopProperty, currenttop * 1.0);
                canvas.Children.Add(controlComplet);

                Combat combatComplet = null;
                if (curfeuil != null)
                {
                    combatComplet = _combats.FirstOrDefault(o => o.phase == _phase.id && o.id == curfeuil.combat);
                }
                controlComplet.Draw(_phase, combatComplet, curfeuil, _participants);

                // Only the read-only variant draws scores, from the whole cached feuille and
                // combat lists.
                controlComplet.DrawScore(_feuilles, _combats);

                if (curfeuil != null) { _controls.Add(curfeuil.id + "_" + position, controlComplet); } else { _controls.Add(finale, controlComplet); }
            }
        }

        /// <summary>
        /// Nothing is drawn while there is no phase or its state is below 2. At state 2 the
        /// top-level slots are editable; from state 3 on, every slot is read-only.
        /// </summary>
        public void Draw(JudoEntities DC)
        {
            if (_phase == null) return;
            if (_phase.etat < 2) return;

            _combats = DC.Combat.Where(o => o.phase == _phase.id).ToList();
            _feuilles = DC.Feuille.Where(o => o.phase == _phase.id).ToList();
            _participants = DC.Participant.Where(o => o.phase == _phase.id).ToList();

            Canvas1.Children.Clear();
            Canvas2.Children.Clear();
            Canvas3.Children.Clear();

            // Clearing is needed because AddControl uses Dictionary.Add, which would throw on keys
            // left by a previous Draw.
            _controls.Clear();

            // Main draw: non-repechage feuilles in ordre. The layout moves one column right
            // whenever a feuille's level drops, so this order must keep the levels grouped from
            // highest down.
            List<Feuille> feuilles = _feuilles.Where(o => o.phase == _phase.id && !o.repechage).OrderBy(o => o.ordre).ToList();

            Draw(feuilles, Canvas1, DC);

            // The repechage tab is hidden when both repechage levels are 0. In that case Canvas2
            // keeps the empty state it was cleared to above.
            if (_phase.niveauRepechage == 0 && _phase.niveauRepeches == 0)
            {
                But2.Visibility = Visibility.Hidden;
            }
            else
            {
                But2.Visibility = Visibility.Visible;

                // Repechage sheets other than the barrage references, highest level first, then by
                // ordre, so that each column is laid out in one pass.
                feuilles = _feuilles.Where(o => o.phase == _phase.id && o.repechage && !vainqueur_barages.Contains(o.reference)).OrderByDescending(o => o.niveau).ThenBy(o => o.ordre).ToList();

                Draw(feuilles, Canvas2, DC);
            }

            // Any of the three barrage flags shows the third tab, which holds only the
            // vainqueur_barages sheets.
            if (_phase.barrage3 || _phase.barrage5 || _phase.barrage7)
            {
                But3.Visibility = Visibility.Visible;

                feuilles = _feuilles.Where(o => o.phase == _phase.id && o.repechage && vainqueur_barages.Contains(o.reference)).OrderByDescending(o => o.niveau).ThenBy(o => o.ordre).ToList();

                Draw(feuilles, Canvas3, DC);
            }
            else
            {
                But3.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Lays out one canvas and consumes the list it is given. positions maps "reference_slot"
        /// to the top y of each placed slot, so a later feuille whose ref1/ref2 names an earlier
        /// one can centre itself between that feuille's two slots.
        /// </summary>
        private void Draw(List<Feuille> feuilles, Canvas canvas, JudoEntities DC)
        {
            IDictionary<string, double> positions = new Dictionary<string, double>();
            int niveau = 0;

            // This level is passed to AddControl as niveauMax, so only feuilles at exactly this
            // level become editable.
            niveau = OutilsTirageCalcul.CalculeNiveau(DC.Participant.Count(o => o.phase == _phase.id));
            bool isNiveauRepechageSupOuDernier = (_phase.niveauRepechage + 1 == _phase.niveauRepeches && niveau == _phase.niveauRepeches);

            // This is the same list object as feuilles, so RemoveAt below empties the caller's
            // list; every caller passes a fresh ToList.
            List<Feuille> feuillesTemp = feuilles;
            List<Feuille> placees = new List<Feuille>();
            int deltalargeur = 20;
            int deltahauteur = 3;
            // Slot size follows the control type AddControl will use: largeur is one column step,
            // the control width plus the 20-unit gap where CreerLigne draws its connectors.
            int hauteur = _phase.etat < 3 ? CombatTableauControl.hauteur : AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2.hauteur;
            int largeur = _phase.etat < 3 ? CombatTableauControl.largeur1 + deltalargeur : AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2.largeur1 + deltalargeur;
            // Starts at the highest level present, so the first feuilles stay in the first column;
            // an empty list leaves 0 and skips the loop.
            int niveauTemp = feuilles.Count > 0 ? feuilles.Max(o => o.niveau) : 0;
            double currenttop = 10;
            double currentleft = 10;
            double currentheight = 0;

            Feuille curFeuille = null;
            bool premierTour = true;

            while (feuillesTemp.Count > 0)
            {
                curFeuille = feuillesTemp[0];
                // A lower level than the one before starts a new column. For example, levels 3,3,2
                // keep the first two feuilles at x 10 and move the third to 10 + largeur.
                if (niveauTemp > curFeuille.niveau)
                {
                    currentleft += largeur + (premierTour ? 0 : 0);
                    niveauTemp = curFeuille.niveau;
                    premierTour = false;
                }

                // Both slots of ref1 are already placed, so this is a later round. Slot 1 is
                // centred between them: slots at y 10 and 53 give 31.5.
                if (positions.Keys.Contains(curFeuille.ref1 + "_1") && positions.Keys.Contains(curFeuille.ref1 + "_2"))
                {
                    double ligneref1_1 = positions[curFeuille.ref1 + "_1"];
                    double ligneref1_2 = positions[curFeuille.ref1 + "_2"];
                    currenttop = ((ligneref1_1 + ligneref1_2) / 2);

                    CreerLigne(currentleft, deltalargeur, ligneref1_1, hauteur, currenttop, canvas);
                    CreerLigne(currentleft, deltalargeur, ligneref1_2, hauteur, currenttop, canvas);

                    AddControl(curFeuille, 1, null, niveau, currentleft, currenttop, canvas, DC);
                    positions.Add(curFeuille.reference + "_1", currenttop);

                    // If ref2 is also fully placed, slot 2 is centred between its two slots in the
                    // same way.
                    if (positions.Keys.Contains(curFeuille.ref2 + "_1") && positions.Keys.Contains(curFeuille.ref2 + "_2"))
                    {
                        double ligneref2_1 = positions[curFeuille.ref2 + "_1"];
                        double ligneref2_2 = positions[curFeuille.ref2 + "_2"];
                        currenttop = ((ligneref2_1 + ligneref2_2) / 2);

                        CreerLigne(currentleft, deltalargeur, ligneref2_1, hauteur, currenttop, canvas);
                        CreerLigne(currentleft, deltalargeur, ligneref2_2, hauteur, currenttop, canvas);

                        AddControl(curFeuille, 2, null, niveau, currentleft, currenttop, canvas, DC);
                        positions.Add(curFeuille.reference + "_2", currenttop);

                        currenttop += deltahauteur + hauteur;
                    }
                    else
                    {
                        // Without ref2, slot 2 is placed one ref1 gap below slot 1's centre. With
                        // ref1 slots at 10 and 53: 31.5 + 43 = 74.5.
                        currenttop = ((ligneref1_1 + ligneref1_2) / 2) + (ligneref1_2 - ligneref1_1);

                        AddControl(curFeuille, 2, null, niveau, currentleft, currenttop, canvas, DC);
                        positions.Add(curFeuille.reference + "_2", currenttop);

                        currenttop += deltahauteur + hauteur;
                    }
                }
                else
                {
                    // Fresh feuilles in a column are stacked; every feuille but the one with ordre
                    // 1 gets an extra 2 × 3 = 6 units above it to separate pairs.
                    if (curFeuille.ordre != 1)
                    {
                        currenttop += 2 * deltahauteur;
                    }
                    AddControl(curFeuille, 1, null, niveau, currentleft, currenttop, canvas, DC);
                    positions.Add(curFeuille.reference + "_1", currenttop);
                    currenttop += deltahauteur + hauteur;
                    // In the first column of a repechage canvas, each slot gets an extra half
                    // step, (3 + hauteur) / 2 in integer division, to spread the slots out.
                    if (premierTour && curFeuille.repechage)
                    {
                        currenttop += (deltahauteur + hauteur) / 2;
                    }

                    AddControl(curFeuille, 2, null, niveau, currentleft, currenttop, canvas, DC);
                    positions.Add(curFeuille.reference + "_2", currenttop);
                    currenttop += deltahauteur + hauteur;
                    if (premierTour && curFeuille.repechage)
                    {
                        currenttop += (deltahauteur + hauteur) / 2;
                    }
                }

                // currentheight only records the lowest bottom edge; the canvas height below is
                // taken from positions instead.
                if (currentheight < currenttop + hauteur) { currentheight = currenttop + hauteur; }

                placees.Add(curFeuille);
                feuillesTemp.RemoveAt(0);
            }

            // Moves past the last column, into the column for the closing controls.
            currentleft += largeur;


            // Height is the lowest slot top plus one slot plus a 20-unit margin, or 0 when nothing
            // was placed.
            canvas.Height = positions.Values.Count > 0 ? positions.Values.Max(o => o) + deltahauteur + hauteur + 20 : 0;
            canvas.Width = currentleft + largeur + largeur;

            int i = 0;
            // For each listed reference whose two slots both landed on this canvas, one control is
            // added, centred between them and linked to both, keyed by the reference itself.
            // AddControl receives a null feuille here, so it is always a CombatTableauControl2.
            foreach (var dernierECombat in vainqueur_finale_barages)
            {
                if (positions.Keys.Contains(dernierECombat + "_1") && positions.Keys.Contains(dernierECombat + "_2"))
                {
                    double ligneref1_1 = positions[dernierECombat + "_1"];
                    double ligneref1_2 = positions[dernierECombat + "_2"];
                    currenttop = ((ligneref1_1 + ligneref1_2) / 2);

                    CreerLigne(currentleft, deltalargeur, ligneref1_1, hauteur, currenttop, canvas);
                    CreerLigne(currentleft, deltalargeur, ligneref1_2, hauteur, currenttop, canvas);

                    AddControl(null, 1, dernierECombat, niveau, currentleft, currenttop, canvas, DC);
                }
                i++;
            }
        }
        /// <summary>
        /// Draws a three-segment elbow from the centre row of a slot at top to the centre row of a
        /// slot at currentop. With deltalargeur 20, the first segment runs from currentleft − 20 to
        /// currentleft − 10 at the source row, the second from currentleft − 10 to currentleft at
        /// the target row, and a vertical one at currentleft − 10 joins them. The start point
        /// currentleft − 20 is where the previous column's control ends.
        /// </summary>
        private void CreerLigne(double currentleft, int deltalargeur, double top, int hauteur, double currentop, Canvas canvas)
        {
            System.Windows.Shapes.Line ligne = new System.Windows.Shapes.Line();
            ligne.Stroke = new SolidColorBrush() { Color = System.Windows.Media.Color.FromArgb((Byte)255, (Byte)44, (Byte)44, (Byte)44) };
            ligne.X1 = currentleft - deltalargeur;
            ligne.X2 = currentleft - deltalargeur / 2;
            ligne.Y1 = top + hauteur / 2;
            ligne.Y2 = top + hauteur / 2;
            ligne.StrokeThickness = 2;
            canvas.Children.Add(ligne);

            System.Windows.Shapes.Line ligne2 = new System.Windows.Shapes.Line();
            ligne2.Stroke = new SolidColorBrush() { Color = System.Windows.Media.Color.FromArgb((Byte)255, (Byte)44, (Byte)44, (Byte)44) };
            ligne2.X1 = currentleft - deltalargeur / 2;
            ligne2.X2 = currentleft;
            ligne2.Y1 = currentop + hauteur / 2;
            ligne2.Y2 = currentop + hauteur / 2;
            ligne2.StrokeThickness = 2;
            canvas.Children.Add(ligne2);

            System.Windows.Shapes.Line ligne3 = new System.Windows.Shapes.Line();
            ligne3.Stroke = new SolidColorBrush() { Color = System.Windows.Media.Color.FromArgb((Byte)255, (Byte)44, (Byte)44, (Byte)44) };
            ligne3.X1 = currentleft - deltalargeur / 2;
            ligne3.X2 = currentleft - deltalargeur / 2;
            ligne3.Y1 = top + hauteur / 2;
            ligne3.Y2 = currentop + hauteur / 2;
            ligne3.StrokeThickness = 2;
            canvas.Children.Add(ligne3);
        }

        /// <summary>
        /// Only the participant list is reloaded from DC. The feuille and combat are put back at
        /// the index they held, so the order of the cached lists and the _controls keys stay valid.
        /// </summary>
        public void UpdateCombat(AppGestion.noyau.model.Combat combat, JudoEntities DC)
        {
            _participants = DC.Participant.Where(o => o.phase == _phase.id).ToList();

            var feuille = combat.getFeuille(DC);

            Feuille feuillecheck = _feuilles.FirstOrDefault(o => o.id == feuille.id);
            if (feuillecheck != null)
            {
                int index = _feuilles.IndexOf(feuillecheck);
                _feuilles.RemoveAt(index);
                _feuilles.Insert(index, feuille);
            }
            Combat combatcheck = _combats.FirstOrDefault(o => o.id == combat.id);
            if (combatcheck != null)
            {
                int index = _combats.IndexOf(combatcheck);
                _combats.RemoveAt(index);
                _combats.Insert(index, combat);
            }

            // Only CombatTableauControl2 slots are redrawn; editable slots for the feuille are
            // left unchanged.
            if (_controls.ContainsKey(feuille.id + "_1"))
            {
                if (_controls[feuille.id + "_1"] is AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2 s)
                {
                    s.Draw(_phase, combat, feuille, _participants);
                    s.DrawScore(_feuilles, _combats);
                }
            }
            if (_controls.ContainsKey(feuille.id + "_2"))
            {
                if (_controls[feuille.id + "_2"] is AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2 s2)
                {
                    s2.Draw(_phase, combat, feuille, _participants);
                    s2.DrawScore(_feuilles, _combats);
                }
            }
            // A closing control is keyed by reference, so it is redrawn when the updated feuille's
            // reference matches one of those keys.
            foreach (var dernierECombat in vainqueur_finale_barages)
            {
                if (feuille.reference == dernierECombat && _controls.ContainsKey(dernierECombat))
                {
                    if (_controls[dernierECombat] is AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2 s3)
                    {
                        s3.Draw(_phase, combat, feuille, _participants);
                        s3.DrawScore(_feuilles, _combats);
                    }
                }
            }
        }

   
        /// <summary>
        /// Returns true when at least one participant's position changed. Only editable
        /// CombatTableauControl slots whose combat is at the highest combat level are read. Each
        /// one writes its first combattant into the combat's participant1 or participant2 and moves
        /// that participant to the matching bracket position.
        /// </summary>
        public bool Save(JudoEntities DC)
        {
            bool featureMiseAJour = false;

            IList<Participant> participants = DC.Participant.Where(o => o.phase == _phase.id).ToList();
            IList<Combat> combats = DC.Combat.Where(o => o.phase == _phase.id).ToList();
            int niveauMax = combats.Max(o => o.niveau);
            foreach (var kv in _controls)
            {
                // Closing controls and read-only slots have nothing to save.
                if ( vainqueur_finale_barages.Contains(kv.Key)) continue;

                if (kv.Value is AppGestion.IHM.Equipes.Competitions.Tirage.Tableau.CombatTableauControl2) continue;

                // Splits keys such as "12_2" into feuille id 12 and position 2.
                int feuille_id = int.Parse(kv.Key.Split('_').FirstOrDefault());
                int position = int.Parse(kv.Key.Split('_').Last());

                Feuille feuille = DC.Feuille.FirstOrDefault(o => o.id == feuille_id);
                Combat combat = combats.FirstOrDefault(o => o.id == feuille.combat);

                // A feuille with no matching combat in this phase, or a combat below the top
                // level, is skipped.
                if (combat == null) continue;
                if (combat.niveau != niveauMax) continue;

                // The editable control exposes its combattants as the ItemsSource of its Combat
                // items control; only the first entry is used.
                ObservableCollection<CombatParticipantStruct> combattants = ((kv.Value as CombatTableauControl).Combat as ItemsControl).ItemsSource as ObservableCollection<CombatParticipantStruct>;

                Participant participant = null;

                if (combattants.Count > 0)
                {
                    if (combattants.ElementAt(0).participant != null)
                    {
                        // A negative judoka skips this slot entirely, so neither the combat nor
                        // the positions change for it.
                        if (combattants.ElementAt(0).participant.judoka < 0) continue;
                        participant = participants.FirstOrDefault(o => o.id == combattants.ElementAt(0).participant.id);
                    }
                }
                switch (position)
                {
                    // An empty slot clears the combat side to 0. Otherwise the participant takes
                    // position 2 × ordre − 1 for slot 1 or 2 × ordre for slot 2 (ordre 3 gives 5
                    // and 6), and the old value is kept in positionOriginal.
                    case 1: if (participant == null) { combat.participant1 = 0; } else {
                            if (participant.position != 2 * feuille.ordre - 1)
                            {
                                featureMiseAJour = true;
                            }
                            participant.positionOriginal = participant.position;
                            participant.position = 2 * feuille.ordre - 1;
                            combat.participant1 = participant.judoka;
                        } break;
                    case 2: if (participant == null) { combat.participant2 = 0; } else {
                            if (participant.position != 2 * feuille.ordre)
                            {
                                featureMiseAJour = true;
                            }
                            participant.positionOriginal = participant.position;
                            participant.position = 2 * feuille.ordre;
                            combat.participant2 = participant.judoka; 
                        } break;
                }

                // Runs after each slot, so it sees the other side as it stands at that moment. An
                // existing winner is cleared when both sides are empty or both are filled. When
                // exactly one side is filled and the winner differs from it, combat.Save records
                // that side as winner with both states set to Forfait.
                if (combat.vainqueur != null && combat.vainqueur != 0)
                {
                    if ((combat.participant1 == null || combat.participant1 == 0) && (combat.participant2 == null || combat.participant2 == 0))
                    {
                        combat.vainqueur = null;
                    }
                    else
                    {
                        if (combat.participant1 != null && combat.participant1 != 0 && combat.participant2 != null && combat.participant2 != 0)
                        {
                            combat.vainqueur = null;
                        }
                        else
                        {
                            if ((combat.participant1 == null || combat.participant1 == 0) && combat.vainqueur != combat.participant2)
                            {
                                combat.Save(combat.participant2, 0, 0, 0, 0, 0, 0, 0, 0, global::Tools.Enum.EtatCombattantEnum.Forfait, global::Tools.Enum.EtatCombattantEnum.Forfait, DC, true);
                            }
                            else
                            {
                                if ((combat.participant2 == null || combat.participant2 == 0) && combat.vainqueur != combat.participant1)
                                {
                                    combat.Save(combat.participant1, 0, 0, 0, 0, 0, 0, 0, 0, global::Tools.Enum.EtatCombattantEnum.Forfait, global::Tools.Enum.EtatCombattantEnum.Forfait, DC, true);
                                }
                            }
                        }
                    }
                }
            }

            // The state is set on the field and on the row tracked by DC before SaveChanges. From
            // state 3 on, Draw renders every slot read-only.
            _phase.etat = 3;
            DC.Phase.FirstOrDefault(o => o.id == _phase.id).etat = 3;
            DC.SaveChanges();

            // Feuilles are reloaded after saving. Each combat's Update gets them together with the
            // shared combat list and a combatValides list, both passed by ref.
            IList<Feuille> feuilles = DC.Feuille.Where(c => c.phase == _phase.id).ToList();

            IList<Combat> combatValides = new List<Combat>();
            foreach (Combat combat in combats)
            {
                combat.Update(DC,feuilles,ref combats ,ref combatValides);
            }

            return featureMiseAJour;
        }

        /// <summary>
        /// Each tab button sets ButtonSelect, shows its own canvas, hides the other two, and gives
        /// itself ButtonStyle2 and the others ButtonStyle1.
        /// </summary>
        private void But1_Click_1(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 0;

            Canvas1.Visibility = Visibility.Visible;
            Canvas2.Visibility = Visibility.Hidden;
            Canvas3.Visibility = Visibility.Hidden;

            But1.Style = this.Resources["ButtonStyle2"] as Style;
            But2.Style = this.Resources["ButtonStyle1"] as Style;
            But3.Style = this.Resources["ButtonStyle1"] as Style;
        }

        /// <summary>
        /// Same switch for the repechage canvas.
        /// </summary>
        private void But2_Click_1(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 1;

            Canvas1.Visibility = Visibility.Hidden;
            Canvas2.Visibility = Visibility.Visible;
            Canvas3.Visibility = Visibility.Hidden;

            But1.Style = this.Resources["ButtonStyle1"] as Style;
            But2.Style = this.Resources["ButtonStyle2"] as Style;
            But3.Style = this.Resources["ButtonStyle1"] as Style;
        }

        /// <summary>
        /// Same switch for the barrage canvas.
        /// </summary>
        private void But3_Click(object sender, RoutedEventArgs e)
        {
            ButtonSelect = 2;

            Canvas1.Visibility = Visibility.Hidden;
            Canvas2.Visibility = Visibility.Hidden;
            Canvas3.Visibility = Visibility.Visible;

            But1.Style = this.Resources["ButtonStyle1"] as Style;
            But2.Style = this.Resources["ButtonStyle1"] as Style;
            But3.Style = this.Resources["ButtonStyle2"] as Style;
        }
    }
}
