/*
 * Dialog window for entering or correcting the result of one bout: ippon, waza-ari and yuko
 * counts, shidos, a status letter and a winner for each of two fighters. InitWindow must run
 * first; it fills the controls and the counter fields from the stored Combat, reading each score
 * as a three-digit number with hundreds for ippon, tens for waza-ari and units for yuko. While the
 * window is open, AddPoints and the status checkbox handlers keep the counter fields and their
 * labels in step, and the Avertissement helpers clamp some combinations. ButValider_Click rebuilds
 * scores and states from those fields and boxes, asks for confirmation on ties, abandons and
 * forfeits, and saves through the shared JudoEntities context. It then passes the bout to
 * Combat.Update with the other bouts of its phase, and updated_combats collects every bout that
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.Windows;
using Tools.Outils;
using Tools.Enum;
using AppGestion.noyau.model;
using AppGestion.Controles;
using Tools.Windows;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage {
    /// <summary>
    /// Interaction logic for SaisieScoreControl.xaml
    /// </summary>
    public partial class SaisieScoreControl : RadWindow {
        /// <summary>
        /// The bout passed to InitWindow; it stays null until InitWindow has run.
        /// </summary>
        public Combat Combat { get { return _combat; } }

        /// <summary>
        /// Bout as given to InitWindow; it is used for display, while ButValider_Click saves a copy
        /// loaded again from _dc by id.
        /// </summary>
        private Combat _combat = null;
        /// <summary>
        /// Context used for combat lookups, saving and phase propagation; fighter names come from
        /// DialogControleur.DC instead.
        /// </summary>
        private JudoEntities _dc = null;
        /// <summary>
        /// The counters below are the values that get saved; labels can show something else, such
        /// as the forced "1" of a status letter, without touching them.
        /// </summary>
        private int Ippon1 = 0;
        private int Ippon2 = 0;
        private int Waza1 = 0;
        private int Waza2 = 0;
        private int Yuko1 = 0;
        private int Yuko2 = 0;
        private int Shido1 = 0;
        private int Shido2 = 0;

        /// <summary>
        /// Filled only by ButValider_Click: the validated bout first, then whatever Combat.Update
        /// adds through its ref argument.
        /// </summary>
        public IList<Combat> updated_combats = new List<Combat>();

        /// <summary>
        /// The given context is kept for the lookups and the save in ButValider_Click.
        /// </summary>
        public SaisieScoreControl(JudoEntities DC) {
            InitializeComponent();
            this.ShowInTaskbar();
            _dc = DC;
        }

        /// <summary>
        /// Loads a bout into the window. It must be called before the dialog is shown, because
        /// every other method reads the counters and _combat that it sets. A null combat leaves the
        /// controls and counters at their defaults.
        /// </summary>
        public void InitWindow(Combat combat) {
            // Holds the lock on the shared vjudokas collection for the whole setup, so the name
            // lookups below run against a stable list; leaving the using block releases it.
            using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot)) {
                _combat = combat;
                if (_combat != null) {
                    this.Header = "Saisie du score : " + _combat.details;
                    // participant 1
                    if (_combat.participant1 != null) {
                        // Looks up the fighter's display entry by id in the shared list to build
                        // "nom prenom".
                        vue_judoka j_1 = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _combat.participant1);
                        Nom1.Text = j_1.nom + " " + j_1.prenom;
                    }
                    else {
                        // With no first participant, every control of side 1 is hidden, so no
                        // score can be entered for an empty slot.
                        Nom1.Visibility = Visibility.Hidden;
                        IpponAdd1.Visibility = Visibility.Hidden;
                        IpponRemove1.Visibility = Visibility.Hidden;
                        IpponText1.Visibility = Visibility.Hidden;
                        WazaAriAdd1.Visibility = Visibility.Hidden;
                        WazaAriRemove1.Visibility = Visibility.Hidden;
                        WazaAriText1.Visibility = Visibility.Hidden;
                        YukoAdd1.Visibility = Visibility.Hidden;
                        YukoRemove1.Visibility = Visibility.Hidden;
                        YukoText1.Visibility = Visibility.Hidden;
                        ShidoAdd1.Visibility = Visibility.Hidden;
                        ShidoRemove1.Visibility = Visibility.Hidden;
                        ShidoText1.Visibility = Visibility.Hidden;
                        Vainqueur1.Visibility = Visibility.Hidden;
                    }

                    // participant 2
                    if (_combat.getJudokaEntite2(_dc) != null) {
                        // Side 2 is shown when getJudokaEntite2 returns an entity for this
                        // context, while the name itself is found by participant2 in the shared
                        // list.
                        vue_judoka j_2 = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _combat.participant2);
                        Nom2.Text = j_2.nom + " " + j_2.prenom;
                    }
                    else {
                        // Side 2 is hidden control by control in the same way as side 1.
                        Nom2.Visibility = Visibility.Hidden;
                        IpponAdd2.Visibility = Visibility.Hidden;
                        IpponRemove2.Visibility = Visibility.Hidden;
                        IpponText2.Visibility = Visibility.Hidden;
                        WazaAriAdd2.Visibility = Visibility.Hidden;
                        WazaAriRemove2.Visibility = Visibility.Hidden;
                        WazaAriText2.Visibility = Visibility.Hidden;
                        YukoAdd2.Visibility = Visibility.Hidden;
                        YukoRemove2.Visibility = Visibility.Hidden;
                        YukoText2.Visibility = Visibility.Hidden;
                        ShidoAdd2.Visibility = Visibility.Hidden;
                        ShidoRemove2.Visibility = Visibility.Hidden;
                        ShidoText2.Visibility = Visibility.Hidden;
                        Vainqueur2.Visibility = Visibility.Hidden;
                    }

                    // initialisation des labels avec les scores precedents
                    string score1 = "";
                    // A score of 0 leaves the labels at their XAML values and the counters at 0.
                    // Otherwise the score is left-padded to three characters and split into
                    // digits: for example 12 becomes "012", giving Ippon 0, Waza 1 and Yuko 2, and
                    // 105 becomes Ippon 1, Waza 0, Yuko 5.
                    if (_combat.score1 != 0) {
                        score1 = _combat.score1 >= 10
                            ? (_combat.score1 >= 100
                                ? _combat.score1.ToString()
                                : "0" + _combat.score1.ToString())
                            : "00" + _combat.score1.ToString();
                        IpponText1.Text = score1.ElementAt(0).ToString(); Ippon1 = int.Parse(score1.ElementAt(0).ToString());
                        WazaAriText1.Text = score1.ElementAt(1).ToString(); Waza1 = int.Parse(score1.ElementAt(1).ToString());
                        YukoText1.Text = score1.ElementAt(2).ToString(); Yuko1 = int.Parse(score1.ElementAt(2).ToString());
                    }

                    // The same three-digit decoding is applied to fighter 2's score.
                    string score2 = "";
                    if (_combat.score2 != 0) {
                        score2 = _combat.score2 >= 10
                            ? (_combat.score2 >= 100
                                ? _combat.score2.ToString()
                                : "0" + _combat.score2.ToString())
                            : "00" + _combat.score2.ToString();
                        IpponText2.Text = score2.ElementAt(0).ToString(); Ippon2 = int.Parse(score2.ElementAt(0).ToString());
                        WazaAriText2.Text = score2.ElementAt(1).ToString(); Waza2 = int.Parse(score2.ElementAt(1).ToString());
                        YukoText2.Text = score2.ElementAt(2).ToString(); Yuko2 = int.Parse(score2.ElementAt(2).ToString());

                    }

                    // A stored penalty count fills the shido label and counter; from 3 shidos on,
                    // the add button is disabled, matching the limit AddPoints enforces.
                    if (_combat.penalite1 != 0) {
                        ShidoText1.Text = _combat.penalite1.ToString();
                        Shido1 = _combat.penalite1;
                        // The button stays enabled below 3, so shidos can still be added up to 3.
                        ShidoAdd1.IsEnabled = Shido1 < 3;
                    }
                    if (_combat.penalite2 != 0) {
                        ShidoText2.Text = _combat.penalite2.ToString();
                        Shido2 = _combat.penalite2;
                        ShidoAdd2.IsEnabled = Shido2 < 3;
                    }
                    // initialisation du vainqueur
                    if (score1 == score2 && _combat.penalite1 == _combat.penalite2 && _combat.vainqueur != null) {
                        // This applies only when both padded score strings match (both empty when
                        // both scores are 0) and the penalties are equal, with a stored winner.
                        Vainqueur1.IsChecked = _combat.vainqueur == _combat.participant1;
                        Vainqueur2.IsChecked = _combat.vainqueur == _combat.participant2;
                    }

                    // initialisation des états combattant

                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Vainqueur) {
                        // The stored states then set both winner boxes in every case: a box is
                        // checked only when that fighter's state is Vainqueur.
                        Vainqueur1.IsChecked = true;
                    }
                    else {
                        Vainqueur1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Vainqueur) {
                        Vainqueur2.IsChecked = true;
                    }
                    else {
                        Vainqueur2.IsChecked = false;
                    }

                    // For each status (A, M, F, H, X) the fighter's box is checked, the letter
                    // replaces the shido count in their label, and the opponent's ippon label
                    // shows "1". Only labels change here; the Ippon counters that get saved keep
                    // their decoded values.
                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Abandon) {
                        A1.IsChecked = true;
                        ShidoText1.Text = "A";
                        IpponText2.Text = "1";
                    }
                    else {
                        A1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Abandon) {
                        A2.IsChecked = true;
                        ShidoText2.Text = "A";
                        IpponText1.Text = "1";
                    }
                    else {
                        A2.IsChecked = false;
                    }
                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Medical) {
                        M1.IsChecked = true;
                        ShidoText1.Text = "M";
                        IpponText2.Text = "1";
                    }
                    else {
                        M1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Medical) {
                        M2.IsChecked = true;
                        ShidoText2.Text = "M";
                        IpponText1.Text = "1";
                    }
                    else {
                        M2.IsChecked = false;
                    }
                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Forfait) {
                        F1.IsChecked = true;
                        ShidoText1.Text = "F";
                        IpponText2.Text = "1";
                    }
                    else {
                        F1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Forfait) {
                        F2.IsChecked = true;
                        ShidoText2.Text = "F";
                        IpponText1.Text = "1";
                    }
                    else {
                        F2.IsChecked = false;
                    }
                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Abandon_Blessure) {
                        H1.IsChecked = true;
                        ShidoText1.Text = "H";
                        IpponText2.Text = "1";
                    }
                    else {
                        H1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Abandon_Blessure) {
                        H2.IsChecked = true;
                        ShidoText2.Text = "H";
                        IpponText1.Text = "1";
                    }
                    else {
                        H2.IsChecked = false;
                    }
                    if (_combat.etatJ1 == (int)EtatCombattantEnum.Exclu) {
                        X1.IsChecked = true;
                        ShidoText1.Text = "X";
                        IpponText2.Text = "1";
                    }
                    else {
                        X1.IsChecked = false;
                    }
                    if (_combat.etatJ2 == (int)EtatCombattantEnum.Exclu) {
                        X2.IsChecked = true;
                        ShidoText2.Text = "X";
                        IpponText1.Text = "1";
                    }
                    else {
                        X2.IsChecked = false;
                    }
                    // Three shidos also show an ippon for the opponent, again only in the label.
                    if (_combat.penalite1 == 3) {
                        IpponText2.Text = "1";
                    }
                    if (_combat.penalite2 == 3) {
                        IpponText1.Text = "1";
                    }
                }
            }
        }

        /// <summary>
        /// Each status box toggles between the letter and the shido count in its own fighter's
        /// label. The opponent's ippon label shows "1" when the box is checked and "0" when it is
        /// cleared. Only the label changes; the opponent's Ippon counter, which is what gets saved,
        /// is untouched. The nine handlers below follow the same pattern, with 2 the mirror of 1.
        /// </summary>
        private void A1_Click(object sender, RoutedEventArgs e) {
            ShidoText1.Text = A1.IsChecked.Value ? "A" : Shido1.ToString();
            IpponText2.Text = A1.IsChecked.Value ? "1" : "0";
        }

        private void M1_Click(object sender, RoutedEventArgs e) {
            ShidoText1.Text = M1.IsChecked.Value ? "M" : Shido1.ToString();
            IpponText2.Text = M1.IsChecked.Value ? "1" : "0";
        }

        private void F1_Click(object sender, RoutedEventArgs e) {
            ShidoText1.Text = F1.IsChecked.Value ? "F" : Shido1.ToString();
            IpponText2.Text = F1.IsChecked.Value ? "1" : "0";
        }

        private void H1_Click(object sender, RoutedEventArgs e) {
            ShidoText1.Text = H1.IsChecked.Value ? "H" : Shido1.ToString();
            IpponText2.Text = H1.IsChecked.Value ? "1" : "0";
        }

        private void X1_Click(object sender, RoutedEventArgs e) {
            ShidoText1.Text = X1.IsChecked.Value ? "X" : Shido1.ToString();
            IpponText2.Text = X1.IsChecked.Value ? "1" : "0";
        }

        private void A2_Click(object sender, RoutedEventArgs e) {
            ShidoText2.Text = A2.IsChecked.Value ? "A" : Shido2.ToString();
            IpponText1.Text = A2.IsChecked.Value ? "1" : "0";
        }

        private void M2_Click(object sender, RoutedEventArgs e) {
            ShidoText2.Text = M2.IsChecked.Value ? "M" : Shido2.ToString();
            IpponText1.Text = M2.IsChecked.Value ? "1" : "0";
        }

        private void F2_Click(object sender, RoutedEventArgs e) {
            ShidoText2.Text = F2.IsChecked.Value ? "F" : Shido2.ToString();
            IpponText1.Text = F2.IsChecked.Value ? "1" : "0";
        }

        private void H2_Click(object sender, RoutedEventArgs e) {
            ShidoText2.Text = H2.IsChecked.Value ? "H" : Shido2.ToString();
            IpponText1.Text = H2.IsChecked.Value ? "1" : "0";
        }

        private void X2_Click(object sender, RoutedEventArgs e) {
            ShidoText2.Text = X2.IsChecked.Value ? "X" : Shido2.ToString();
            IpponText1.Text = X2.IsChecked.Value ? "1" : "0";
        }

        /// <summary>
        /// Shared click handler for all score buttons, dispatched on the button's Name, so XAML
        /// names must match these cases exactly. After the switch, the checks below run for both
        /// fighters on every click, whichever button was pressed.
        /// </summary>
        private void AddPoints(object sender, RoutedEventArgs e) {
            RadButton button = (RadButton)sender;
            switch (button.Name) {
                case "IpponAdd1":
                    // Ippon stays in 0..1; a further add has no effect.
                    Ippon1 = Ippon1 < 1 ? Ippon1 + 1 : Ippon1;
                    IpponText1.Text = Ippon1.ToString();
                    break;
                case "IpponAdd2":
                    Ippon2 = Ippon2 < 1 ? Ippon2 + 1 : Ippon2;
                    IpponText2.Text = Ippon2.ToString();
                    break;
                case "IpponRemove1":
                    Ippon1 = Ippon1 > 0 ? Ippon1 - 1 : Ippon1;
                    IpponText1.Text = Ippon1.ToString();
                    break;
                case "IpponRemove2":
                    Ippon2 = Ippon2 > 0 ? Ippon2 - 1 : Ippon2;
                    IpponText2.Text = Ippon2.ToString();
                    break;
                case "WazaAriAdd1":
                    // Waza-ari has no cap here; the check after the switch brings any value above
                    // 1 back to 2.
                    Waza1 = Waza1 + 1;
                    WazaAriText1.Text = Waza1.ToString();
                    break;
                case "WazaAriAdd2":
                    Waza2 = Waza2 + 1;
                    WazaAriText2.Text = Waza2.ToString();
                    break;
                case "WazaAriRemove1":
                    Waza1 = Waza1 > 0 ? Waza1 - 1 : Waza1;
                    WazaAriText1.Text = Waza1.ToString();
                    break;
                case "WazaAriRemove2":
                    Waza2 = Waza2 > 0 ? Waza2 - 1 : Waza2;
                    WazaAriText2.Text = Waza2.ToString();
                    break;
                case "ShidoAdd1":
                    // Shidos only go up while ShidoAdd is enabled, which the end of this method
                    // allows below 3. The opponent's ippon label shows "1" at exactly 3 and "0"
                    // otherwise. If the opponent's Ippon counter is 1, the check after the switch
                    // writes "1" back: for example, Ippon2 = 1 and a first shido for fighter 1
                    // shows "0", then AvertissementIppon(2) restores "1".
                    Shido1 = Shido1 + 1;
                    ShidoText1.Text = Shido1.ToString();
                    IpponText2.Text = Shido1 == 3 ? "1" : "0";

                    break;
                case "ShidoAdd2":
                    Shido2 = Shido2 + 1;
                    ShidoText2.Text = Shido2.ToString();
                    IpponText1.Text = Shido2 == 3 ? "1" : "0";

                    break;
                case "ShidoRemove1":
                    Shido1 = Shido1 > 0 ? Shido1 - 1 : Shido1;
                    ShidoText1.Text = Shido1.ToString();
                    IpponText2.Text = Shido1 == 3 ? "1" : "0";
                    break;
                case "ShidoRemove2":
                    Shido2 = Shido2 > 0 ? Shido2 - 1 : Shido2;
                    ShidoText2.Text = Shido2.ToString();
                    IpponText1.Text = Shido2 == 3 ? "1" : "0";
                    break;
                case "YukoAdd1":
                    // Yuko stays in 0..9, so it always fits the single units digit of the saved
                    // score.
                    Yuko1 = Yuko1 < 9 ? Yuko1 + 1 : Yuko1;
                    YukoText1.Text = Yuko1.ToString();
                    break;
                case "YukoAdd2":
                    Yuko2 = Yuko2 < 9 ? Yuko2 + 1 : Yuko2;
                    YukoText2.Text = Yuko2.ToString();
                    break;
                case "YukoRemove1":
                    Yuko1 = Yuko1 > 0 ? Yuko1 - 1 : Yuko1;
                    YukoText1.Text = Yuko1.ToString();
                    break;
                case "YukoRemove2":
                    Yuko2 = Yuko2 > 0 ? Yuko2 - 1 : Yuko2;
                    YukoText2.Text = Yuko2.ToString();
                    break;
            }

            // avertissement
            if (Ippon1 == 1) {
                // The ippon checks run before the waza checks, so with two waza-ari the waza rule
                // has the last word. For example, with Waza1 = 2, pressing IpponAdd1 sets Ippon1
                // to 1, then AvertissementWaza(1) puts it back to 0.
                AvertissementIppon(1);
            }
            if (Ippon2 == 1) {
                AvertissementIppon(2);
            }
            // Above 1, waza-ari is forced to 2 and ippon to 0. With the ippon cap of 1 and the
            // yuko cap of 9, this keeps every saved score within three digits.
            if (Waza1 > 1) {
                AvertissementWaza(1);
            }
            if (Waza2 > 1) {
                AvertissementWaza(2);
            }

            // The shido add button is enabled again once the count drops back to 2 or less.
            if (Shido1 > 2) {
                ShidoAdd1.IsEnabled = false;
            }
            else {
                ShidoAdd1.IsEnabled = true;
            }
            if (Shido2 > 2) {
                ShidoAdd2.IsEnabled = false;
            }
            else {
                ShidoAdd2.IsEnabled = true;
            }
        }

        /// <summary>
        /// Rewrites the fighter's ippon counter and label to 1. This restores the label after a
        /// shido click has written "0" over it.
        /// </summary>
        private void AvertissementIppon(int judoka) {
            if (judoka == 1) {
                Ippon1 = 1;
                IpponText1.Text = Ippon1.ToString();
            }
            else {
                Ippon2 = 1;
                IpponText2.Text = Ippon2.ToString();
            }
        }

        /// <summary>
        /// Applies the two-waza-ari rule to one fighter: ippon is cleared and waza-ari pinned at 2,
        /// both counter and label.
        /// </summary>
        private void AvertissementWaza(int judoka) {
            if (judoka == 1) {
                Ippon1 = 0;
                IpponText1.Text = Ippon1.ToString();
                Waza1 = 2;
                WazaAriText1.Text = Waza1.ToString();
            }
            else {
                Ippon2 = 0;
                IpponText2.Text = Ippon2.ToString();
                Waza2 = 2;
                WazaAriText2.Text = Waza2.ToString();
            }
        }

        /// <summary>
        /// Shows a modal Oui/Non confirmation. On Non (DialogResult false), one shido is taken back
        /// for the given fighter, which undoes an increment made before the call. A dialog closed
        /// without a result (null) changes nothing.
        /// </summary>
        private void AvertissementShido(int judoka) {
            DialogParameters parameters = new DialogParameters() {
                OkButtonContent = "Oui",
                CancelButtonContent = "Non",
                Content = "Etes-vous sûr de vouloir ajouter un Shido ?",
                Header = "Ajouter un Shido"
            };

            ConfirmWindow messageBox = new ConfirmWindow(parameters);

            messageBox.ShowDialog();

            // Only an explicit Non undoes the shido; the count is lowered without a lower bound
            // check.
            if (messageBox.DialogResult.HasValue && !messageBox.DialogResult.Value) {
                if (judoka == 1) {
                    Shido1--;
                    ShidoText1.Text = Shido1.ToString();
                }
                else {
                    Shido2--;
                    ShidoText2.Text = Shido2.ToString();
                }
            }
        }

        /// <summary>
        /// Same confirmation pattern as AvertissementShido, applied to yuko: on Non the fighter
        /// loses one yuko and its label is refreshed.
        /// </summary>
        private void AvertissementYuko(int judoka) {
            DialogParameters parameters = new DialogParameters() {
                OkButtonContent = "Oui",
                CancelButtonContent = "Non",
                Content = "Etes-vous sûr de vouloir ajouter un Yuko ?",
                Header = "Ajouter un Yuko"
            };

            ConfirmWindow messageBox = new ConfirmWindow(parameters);

            messageBox.ShowDialog();

            // Only an explicit Non undoes the yuko; a null result leaves the count as it is.
            if (messageBox.DialogResult.HasValue && !messageBox.DialogResult.Value) {
                if (judoka == 1) {
                    Yuko1--;
                    YukoText1.Text = Yuko1.ToString();
                }
                else {
                    Yuko2--;
                    YukoText2.Text = Yuko2.ToString();
                }
            }
        }

        /// <summary>
        /// Validates the bout: it rebuilds scores and states from the counters and boxes, asks for
        /// confirmation where needed, saves, propagates the result through the phase, then closes
        /// with DialogResult true. Any declined confirmation returns early, leaving the window open
        /// and nothing saved.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e) {
            // The bout is loaded again from _dc by id so that the save and the update work on an
            // entity tracked by this context.
            var c = _dc.Combat.FirstOrDefault(o => o.id == _combat.id);
            // Winner id: participant1 if Vainqueur1 is checked, otherwise participant2 if
            // Vainqueur2 is checked, otherwise null. Box 1 wins if both are checked.
            int? vainqueur = (!Vainqueur1.IsChecked.Value ? (!Vainqueur2.IsChecked.Value ? (int?)null : c.participant2) : c.participant1);
            // Packs the counters as hundreds/tens/units, the inverse of InitWindow's decoding:
            // Ippon 0, Waza 1, Yuko 3 gives 13, read back later as "013".
            int scoreJ1 = (Ippon1 * 100) + (Waza1 * 10) + Yuko1;
            int scoreJ2 = (Ippon2 * 100) + (Waza2 * 10) + Yuko2;
            int encJ1 = Shido1;
            int encJ2 = Shido2;

            EtatCombattantEnum etatJ1 = EtatCombattantEnum.NonDefini;
            EtatCombattantEnum etatJ2 = EtatCombattantEnum.NonDefini;

            // States are checked in a fixed order (A, M, F, H, X, then Vainqueur), and each later
            // match overwrites the earlier one. A fighter with both A and Vainqueur checked is
            // saved as Vainqueur.
            if (A1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Abandon;
            }
            if (A2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Abandon;
            }
            if (M1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Medical;
            }
            if (M2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Medical;
            }
            if (F1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Forfait;
            }
            if (F2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Forfait;
            }
            if (H1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Abandon_Blessure;
            }
            if (H2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Abandon_Blessure;
            }
            if (X1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Exclu;
            }
            if (X2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Exclu;
            }
            if (Vainqueur1.IsChecked.Value)
            {
                etatJ1 = EtatCombattantEnum.Vainqueur;
            }
            if (Vainqueur2.IsChecked.Value)
            {
                etatJ2 = EtatCombattantEnum.Vainqueur;
            }

            // Start and end are both stamped with the validation time.
            c.debut = DateTime.Now;
            c.fin = DateTime.Now;

            // A tie needs equal packed scores, no fighter at 3 shidos and the same state on both
            // sides. For example, 10 against 10 with both states NonDefini. Oui saves with
            // vainqueur set to int.MinValue; any other answer cancels the save.
            if (scoreJ1 == scoreJ2 && encJ1 != 3 && encJ2 != 3 && etatJ1 == etatJ2) {
                DialogParameters parameters = new DialogParameters() {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Etes-vous sûr de vouloir mettre égalité ?",
                    Header = "Egalité"
                };

                ConfirmWindow messageBox = new ConfirmWindow(parameters);

                messageBox.ShowDialog();

                if (messageBox.DialogResult.HasValue && messageBox.DialogResult.Value) {
                    vainqueur = int.MinValue;
                }
                else {
                    return;
                }
            }

            // Any Abandon state asks for its own confirmation, after the tie prompt if that one
            // also applied. Oui replaces any winner taken from the boxes with int.MinValue; Non
            // cancels the save.
            if (etatJ1 == EtatCombattantEnum.Abandon || etatJ2 == EtatCombattantEnum.Abandon) {
                DialogParameters parameters = new DialogParameters() {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Voulez vous valider ce combat par A ? ",
                    Header = "Validation Abandon"
                };

                ConfirmWindow messageBox = new ConfirmWindow(parameters);

                messageBox.ShowDialog();

                if (messageBox.DialogResult.HasValue && messageBox.DialogResult.Value) {
                    vainqueur = int.MinValue;
                }
                else {
                    return;
                }
            }

            // Forfait gets the same confirmation and int.MinValue winner. M, H and X states are
            // saved with no prompt.
            if (etatJ1 == EtatCombattantEnum.Forfait || etatJ2 == EtatCombattantEnum.Forfait) {
                DialogParameters parameters = new DialogParameters() {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Voulez vous valider ce combat par F ? ",
                    Header = "Validation Forfait"
                };

                ConfirmWindow messageBox = new ConfirmWindow(parameters);

                messageBox.ShowDialog();

                if (messageBox.DialogResult.HasValue && messageBox.DialogResult.Value) {
                    vainqueur = int.MinValue;
                }
                else {
                    return;
                }
            }

            // Writes the winner, both packed scores, both shido counts and both states into the
            // bout through this context.
            c.Save(vainqueur, scoreJ1, scoreJ2, 0, 0, encJ1, encJ2, 0, 0, etatJ1, etatJ2, _dc, true);

            // Every bout of the same phase is loaded so that Update can carry this result through
            // the phase. updated_combats gets the scored bout, then the bouts it changes.
            IList<Combat> epreuve = _dc.Combat.Where(o => o.phase == c.phase).ToList();
            updated_combats.Add(c);
            // Passes the bout and its phase list by reference so that Update can change them;
            // updated_combats then holds every bout it touched.
            c.Update(_dc, new List<Feuille>(), ref epreuve, ref updated_combats);
            // Setting DialogResult to true tells the opener that the bout was saved; the early
            // returns above leave the window open instead.
            DialogResult = true;
            Close();
        }
    }
}
