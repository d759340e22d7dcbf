/*
 * Displays one participant slot of a bracket table. Draw loads the sheet (Feuille) and its fight,
 * picks which judoka this slot shows from its position, and binds that data to the border and the
 * name and club text blocks. DrawScore then fills the public _score panel with the score of the
 * fight that led into this slot, marking ties with "(E)" and decisive team fights with "(V)". A
 * double-click opens the score-entry dialog for the sheet's fight and, if scores changed, pushes
 * the updated fights, phase and running order back through DialogControleur.DC. Draw must run
 * before DrawScore or a double-click, since both read the _feuille and _combat it sets.
 */
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Competitions.Tirage.Tableau;
using AppGestion.IHM.Equipes.Epreuves.Tirage;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppGestion.IHM.Equipes.Competitions.Tirage.Tableau
{
    public partial class CombatTableauControl2 : UserControl, IAffichageCombatControl
    {
        private Phase _phase = null;
        private Feuille _feuille = null;
        private Combat _combat = null;
        /// <summary>
        /// A value of 1 selects the upper slot of the fight (participant1, or the winner in final
        /// mode) and 2 the lower slot (participant2); other values leave the judoka unset.
        /// </summary>
        private int _position = 0;
        /// <summary>
        /// Reference of a final sheet. When it is not null, Draw looks the sheet up by this
        /// reference, and DrawScore takes the score from this slot's own fight instead of the
        /// preceding one.
        /// </summary>
        private string _finale = null;
        private int? _judoka = null;
        private Participant _participant = null;
        private int? _niveauDropPossible = null;
        /// <summary>
        /// Built once in the constructor and refilled by every DrawScore call, which clears its
        /// children before adding new ones.
        /// </summary>
        public WrapPanel _score = null;

        private CombatParticipantStruct? _dataSource;

        public CombatParticipantStruct? DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// niveau is only stored here; position and finale decide, in Draw and DrawScore, which
        /// judoka and which score this slot shows.
        /// </summary>
        public CombatTableauControl2(Phase phase, int? niveau, int position, string finale)
        {
            this.InitializeComponent();
            _phase = phase;
            _position = position;
            _finale = finale;
            _niveauDropPossible = niveau;
            _score = null;
            _score = new WrapPanel() { Orientation = Orientation.Horizontal };
        }

        /// <summary>
        /// Copies the current fight, judoka, participant, phase and position into a new struct, so
        /// bindings do not see later changes to these fields until this runs again.
        /// </summary>
        public void InitControl()
        {
            CombatParticipantStruct cp = new CombatParticipantStruct()
            {
                combat = _combat,
                judoka = _judoka,
                participant = _participant,
                phase = _phase,
                position = _position
            };
            this.SetDataContext(cp);
        }

        /// <summary>
        /// DataSource keeps the same struct so that UpdateAffichageParticipants can rebind it
        /// later.
        /// </summary>
        private void SetDataContext(CombatParticipantStruct ps)
        {
            this.DataSource = ps;
            BorderMain.DataContext = ps;
            TextBlockNom.DataContext = ps;
            TextBlockClub.DataContext = ps;
        }

        private void ResetDataContext()
        {
            this.DataSource = null;
            BorderMain.DataContext = null;
            TextBlockNom.DataContext = null;
            TextBlockClub.DataContext = null;
        }

        /// <summary>
        /// Setting a DataContext to the value it already holds raises no change, so the contexts
        /// are cleared first and then set back, which makes WPF re-evaluate the bindings.
        /// InitControl must have run first: with DataSource null, .Value throws
        /// InvalidOperationException.
        /// </summary>
        public void UpdateAffichageParticipants()
        {
            CombatParticipantStruct ps = this.DataSource.Value;
            ResetDataContext();
            SetDataContext(ps);
        }

        /// <summary>
        /// The participants list maps judoka ids to Participant rows; a judoka with no matching row
        /// leaves _participant null.
        /// </summary>
        public void Draw(Phase phase2, Combat combat, Feuille feuille, IList<Participant> participants)
        {
            // The width comes from the static on CombatTableauControl in the Epreuves namespace,
            // not from the largeur1 declared in this class.
            Width = AppGestion.IHM.Equipes.Epreuves.Tirage.Tableau.CombatTableauControl.largeur1;
            _phase = phase2;
            _feuille = feuille;
            _combat = combat;
            using (JudoEntities e = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {

                // In final mode the feuille passed in is replaced by the sheet of phase2 whose
                // reference equals _finale, or by null if there is no such sheet.
                if (_finale != null)
                {
                    _feuille = e.Feuille.FirstOrDefault(o => o.reference == _finale && o.phase == phase2.id);

                }

                // With no sheet, nothing is bound and the control keeps its previous content.
                if (_feuille != null)
                {
                    // A fight passed in takes priority; otherwise the sheet's fight is read
                    // through the open context.
                    if (_combat == null)
                    {
                        _combat = _feuille.getCombat1(e);
                    }

                    // Returns before InitControl, so a sheet without a fight leaves the slot
                    // unbound.
                    if (_combat == null)
                    {
                        return;
                    }

                    switch (_position)
                    {
                        // Example: in final mode, position 1 shows the fight's winner while
                        // position 2 still shows participant2; outside final mode, positions 1 and
                        // 2 show participant1 and participant2.
                        case 1:
                            if (_finale != null)
                            {
                                _judoka = _combat.vainqueur;
                                _participant = participants.FirstOrDefault(o => o.judoka == _judoka);

                            }
                            else
                            {
                                // A null participant leaves _judoka and _participant as an earlier
                                // Draw set them.
                                if (_combat.participant1 != null)
                                {
                                    _judoka = _combat.participant1;
                                    _participant = participants.FirstOrDefault(o => o.judoka == _judoka);
                                }
                            }

                            break;
                        case 2:
                            if (_combat.participant2 != null)
                            {
                                _judoka = _combat.participant2;
                                _participant = participants.FirstOrDefault(o => o.judoka == _judoka);
                            }
                            break;
                    }

                    // Runs for every position, including values other than 1 and 2.
                    InitControl();

                }
            }
        }
        public void DrawScore(IList<Feuille> feuilles, IList<Combat> combats)
        {
            if (_score == null)
            {
            }
            else
            {

                Feuille feuille_Prec = null;
                // In final mode the score comes from this slot's own sheet. Otherwise it comes
                // from the sheet feeding this slot, found within the same phase through ref1 for
                // position 1 and ref2 for other positions.
                if (_finale != null)
                {
                    feuille_Prec = _feuille;
                }
                else
                {
                    var reference = _feuille == null ? _feuille.reference : _position == 1 ? _feuille.ref1 : _feuille.ref2;
                    feuille_Prec = feuilles.FirstOrDefault(o => o.reference == reference && o.phase == _feuille.phase);
                }

                // When there is no preceding sheet, for example when its reference is not in the
                // list, the panel is left as it was.
                if (feuille_Prec == null)
                {
                    return;
                }

                var combat_Prec = combats.FirstOrDefault(o => o.id == feuille_Prec.combat);
                // Nothing is drawn for a fight without a winner, or when the preceding sheet and
                // this one differ in repechage. For example, a main-table sheet feeding a
                // repechage sheet shows no score.
                if (combat_Prec == null || combat_Prec.vainqueur == null || feuille_Prec.repechage != _feuille.repechage)
                {
                    return;

                }
                // A virtual fight hides the panel, but the texts below are still rebuilt.
                if (combat_Prec.virtuel)
                {
                    _score.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _score.Visibility = Visibility.Visible;
                }

                // Children are added in the order winner score, "/", loser score.
                _score.Children.Clear();

                var txtScore_1 = new TextBlock();
                txtScore_1.Style = Resources["ScoreTextStyle"] as Style;
                _score.Children.Add(txtScore_1);

                var txtKScore_1 = new TextBlock();
                txtKScore_1.Style = Resources["KinzaTextStyle"] as Style;

                var txtScore_0 = new TextBlock();
                txtScore_0.Text = "/";
                txtScore_0.Style = Resources["ScoreTextStyle"] as Style;
                _score.Children.Add(txtScore_0);

                var txtScore_2 = new TextBlock();
                txtScore_2.Style = Resources["ScoreTextStyle"] as Style;
                _score.Children.Add(txtScore_2);

                var txtKScore_2 = new TextBlock();
                txtKScore_2.Style = Resources["KinzaTextStyle"] as Style;

                // The winner check above has already passed, so this branch runs exactly when not
                // in final mode; final mode falls to the else branch and reads _combat.
                if (_finale == null && combat_Prec.vainqueur != null)
                {
                    txtScore_1.Text = combat_Prec.GetScoreVainqueur();
                    txtScore_2.Text = combat_Prec.GetScorePerdant();
                    
                    // A tie is a winner id that is set but equal to neither participant. For
                    // example, participant1 = 12, participant2 = 34 and vainqueur = 0 puts "(E)"
                    // on both scores.
                    bool estEgalite = false;
                    if (combat_Prec.vainqueur != combat_Prec.participant1 && combat_Prec.vainqueur != combat_Prec.participant2)
                    {
                        if (combat_Prec.vainqueur != null)
                        {
                            estEgalite = true;
                        }
                    }

                    if (estEgalite)
                    {
                        txtScore_1.Text += " (E)";
                        txtScore_2.Text += " (E)";

                    }
                    else
                    {

                        // The decisive check applies only when the phase belongs to a team event
                        // in vepreuves_equipe; other events get no "(V)".
                        var epreuve_equipe = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);

                        if (epreuve_equipe != null)
                        {
                            bool EstCombatDecisif = false;
                            using (JudoEntities jeDec = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                            {
                                // A separate short-lived context checks whether any Rencontre
                                // marks this fight as its decisive one.
                                var rDecisif = jeDec.Rencontre.FirstOrDefault(o => o.combat == combat_Prec.id && o.estDecisif == true);
                                if (rDecisif != null)
                                    EstCombatDecisif = true;
                            }

                            if (EstCombatDecisif)
                            {
                                // "(V)" goes on the winner's side; score 1 always holds the
                                // winner's score.
                                if (combat_Prec.vainqueur == combat_Prec.participant1 || combat_Prec.vainqueur == combat_Prec.participant2)
                                    txtScore_1.Text += " (V)";
                            }
                        }
                    }

                    txtKScore_1.Text = combat_Prec.GetKinzaVainqueur();
                    txtKScore_2.Text = combat_Prec.GetKinzaPerdant();
                }
                else
                {
                    // The same labelling as above, applied to this slot's own fight.
                    txtScore_1.Text = _combat.GetScoreVainqueur();
                    txtScore_2.Text = _combat.GetScorePerdant();

                    bool estEgalite = false;
                    if (_combat.vainqueur != _combat.participant1 && _combat.vainqueur != _combat.participant2)
                    {
                        if (_combat.vainqueur != null)
                        {
                            estEgalite = true;
                        }
                    }

                    if (estEgalite)
                    {
                        txtScore_1.Text += " (E)";
                        txtScore_2.Text += " (E)";
                    }
                    else
                    {
                        var epreuve_equipe = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);

                        if (epreuve_equipe != null)
                        {
                            bool EstCombatDecisif = false;
                            using (JudoEntities jeDec = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                            {
                                var rDecisif = jeDec.Rencontre.FirstOrDefault(o => o.combat == _combat.id && o.estDecisif == true);
                                if (rDecisif != null)
                                    EstCombatDecisif = true;
                            }

                            if (EstCombatDecisif)
                            {
                                if (_combat.vainqueur == _combat.participant1 || _combat.vainqueur == _combat.participant2)
                                    txtScore_1.Text += " (V)";
                            }
                        }
                    }

                    txtKScore_1.Text = _combat.GetKinzaVainqueur();
                    txtKScore_2.Text = _combat.GetKinzaPerdant();

                }
            }
        }
        /// <summary>
        /// Slot dimensions shared by all instances of this class.
        /// </summary>
        public static int hauteur = 37;
        public static int largeur1 = 200;

        //Double click ouvre la fenetre de saisie
        private void UserControl_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // One context serves the whole edit: the dialog, the phase state change and the
            // updates pushed through DC all work on the same tracked entities.
            using (JudoEntities je = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {

                Phase phase = je.Phase.FirstOrDefault(o => o.id == _feuille.phase);
                Combat combat = _feuille.getCombat1(je);

                // Scores can be entered only once the phase state is 3 or higher.
                if (phase.etat >= 3)
                {
                    // The dialog opens only when at least one participant is set and neither
                    // equals 0. For example, participant1 null with participant2 = 7 still opens
                    // it.
                    if ((combat.participant1 == null) && (combat.participant2 == null))
                    {
                    }
                    else
                    {
                        if ((combat.participant1 == 0) || (combat.participant2 == 0))
                        {
                        }
                        else
                        {
                            SaisieScoreControl ss = new SaisieScoreControl(je);
                            ss.InitWindow(_feuille.getCombat1(je));
                            ss.Header = "Saisie du score : " + _feuille.getCombat1(je).details;
                            ss.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            ss.Owner = DialogControleur.windows_equipe;
                            ss.ResizeMode = ResizeMode.CanMinimize;
                            // The team window is hidden by its storyboard while the modal dialog
                            // is open, and shown again after ShowDialog returns, whether or not
                            // anything was saved.
                            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");



                            ss.ShowDialog();
                            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
                            // A null list means no fight changed, so nothing is written.
                            if (ss.updated_combats != null)
                            {
                                // Editing a score in a finished phase reopens it as waiting, saves
                                // that at once, and updates the event linked to the team event
                                // through id_epreuve_equipe.
                                if (phase.etat == (int)Phase.enumPhaseEtat.Termine)
                                {
                                    phase.etat = (int)Phase.enumPhaseEtat.EnAttente;
                                    je.SaveChanges();

                                    var ep1 = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
                                    var ep = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id_epreuve_equipe == ep1.id);
                                    DialogControleur.DC.Update_Epreuve(ep, phase);
                                }
                                var Quick = ss.updated_combats;
                                // Fights are updated first, then the phase, then the running order
                                // of each changed fight.
                                DialogControleur.DC.Update_Combat(Quick, je, true);
                                DialogControleur.DC.UpdatePhase(phase, je);

                                foreach (var c2 in Quick)
                                {
                                    DialogControleur.DC.Update_Deroulement(c2, je);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
