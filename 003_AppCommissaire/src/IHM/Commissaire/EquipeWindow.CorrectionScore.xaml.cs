/*
 * Corrects the result of one bout held in _rencontreToEdit, from a score-editing panel of the team
 * window. Button clicks are routed by button name into setPointModificationRencontre, which
 * changes one score element or shido count and packs the points back as ippon × 100 + waza-ari ×
 * 10 + yuko. Checkbox clicks change one fighter's state instead. Both paths end by calling
 * setScoreEditRencontre, which redraws the panel from the stored fields. Every handler does
 * nothing while _rencontreToEdit is null, and the save handler clears that field, so a bout must
 * be assigned before each editing session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppCommissaire.Controles;
using KernelImpl.Noyau.Deroulement;
using AppCommissaire.noyau;
using Telerik.Windows.Controls;
using log4net;
using ScoreElementModifiedEnum = AppCommissaire.noyau.Enum.ScoreElementModifiedEnum;
using ScoreModifiedTypeEnum = AppCommissaire.noyau.Enum.ScoreModifiedTypeEnum;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow 
    {
        #region Données

        /// <summary>
        /// Redraws the whole panel from _rencontreToEdit, so the stored fields are the only source
        /// of truth and every edit handler calls it last. Text boxes are written first, then state
        /// checks can overwrite the shido box with a letter and the opponent's ippon box with "1".
        /// That "1" exists only on screen and is never stored in score1 or score2.
        /// </summary>
        void setScoreEditRencontre()
        {
            if (_rencontreToEdit == null) return;

            // Unpacks the decimal-digit score: hundreds are ippon, tens are waza-ari, units are
            // yuko. For example, score1 = 121 gives 1, 2, 1. The variable names say shido but
            // these are the three point counts. The unpacking is exact only while waza-ari and
            // yuko each stay between 0 and 9.
            int shidoC11 = _rencontreToEdit.score1 / 100;
            int shidoC12 = (_rencontreToEdit.score1 / 10) % 10;
            int shidoC13 = _rencontreToEdit.score1 % 10;

            int shidoC21 = _rencontreToEdit.score2 / 100;
            int shidoC22 = (_rencontreToEdit.score2 / 10) % 10;
            int shidoC23 = _rencontreToEdit.score2 % 10;

            ModifierRencontre_IpponText1.Text = shidoC11.ToString();
            ModifierRencontre_WazaText1.Text = shidoC12.ToString();
            ModifierRencontre_YukoText1.Text = shidoC13.ToString();
            ModifierRencontre_ShidoText1.Text = _rencontreToEdit.penalite1.ToString();

            ModifierRencontre_IpponText2.Text = shidoC21.ToString();
            ModifierRencontre_WazaText2.Text = shidoC22.ToString();
            ModifierRencontre_YukoText2.Text = shidoC23.ToString();
            ModifierRencontre_ShidoText2.Text = _rencontreToEdit.penalite2.ToString();

            // A third shido shows an ippon for the other fighter. This check runs again at the end
            // of the method, after the state checks, so the displayed "1" holds whatever state
            // branch ran in between.
            if (_rencontreToEdit.penalite1 == 3)
            {
                ModifierRencontre_IpponText2.Text = "1";
            }
            if (_rencontreToEdit.penalite2 == 3)
            {
                ModifierRencontre_IpponText1.Text = "1";
            }

            // etatJ1 and etatJ2 each hold one state, so at most one of the Gagnant, A, M, F, H and
            // X checkboxes ends up checked per fighter. Every checkbox is set explicitly either
            // way, which clears any box left checked from an earlier state.
            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Gagnant)
            {
                ModifierRencontre_Vainqueur1.IsChecked = true;
            }
            else
            {
                ModifierRencontre_Vainqueur1.IsChecked = false;
            }

            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Gagnant)
            {
                ModifierRencontre_Vainqueur2.IsChecked = true;
            }
            else
            {
                ModifierRencontre_Vainqueur2.IsChecked = false;
            }

            // Each losing state (A, M, F, H, X) puts its letter in the fighter's shido box in
            // place of the number and shows an ippon for the opponent. The letter makes the shido
            // text non-numeric, so setPointModificationRencontre falls back to the stored penalite
            // value.
            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Absent)
            {
                ModifierRencontre_A1.IsChecked = true;
                ModifierRencontre_ShidoText1.Text = "A";
                ModifierRencontre_IpponText2.Text = "1";
            }
            else
            {
                ModifierRencontre_A1.IsChecked = false;
            }

            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Absent)
            {
                ModifierRencontre_A2.IsChecked = true;
                ModifierRencontre_ShidoText2.Text = "A";
                ModifierRencontre_IpponText1.Text = "1";
            }
            else
            {
                ModifierRencontre_A2.IsChecked = false;
            }
            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Nonpresent)
            {
                ModifierRencontre_M1.IsChecked = true;
                ModifierRencontre_ShidoText1.Text = "M";
                ModifierRencontre_IpponText2.Text = "1";
            }
            else
            {
                ModifierRencontre_M1.IsChecked = false;
            }
            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Nonpresent)
            {
                ModifierRencontre_M2.IsChecked = true;
                ModifierRencontre_ShidoText2.Text = "M";
                ModifierRencontre_IpponText1.Text = "1";
            }
            else
            {
                ModifierRencontre_M2.IsChecked = false;
            }
            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Forfait)
            {
                ModifierRencontre_F1.IsChecked = true;
                ModifierRencontre_ShidoText1.Text = "F";
                ModifierRencontre_IpponText2.Text = "1";
            }
            else
            {
                ModifierRencontre_F1.IsChecked = false;
            }
            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Forfait)
            {
                ModifierRencontre_F2.IsChecked = true;
                ModifierRencontre_ShidoText2.Text = "F";
                ModifierRencontre_IpponText1.Text = "1";
            }
            else
            {
                ModifierRencontre_F2.IsChecked = false;
            }
            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Hanzoku)
            {
                ModifierRencontre_H1.IsChecked = true;
                ModifierRencontre_ShidoText1.Text = "H";
                ModifierRencontre_IpponText2.Text = "1";
            }
            else
            {
                ModifierRencontre_H1.IsChecked = false;
            }

            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Hanzoku)
            {
                ModifierRencontre_H2.IsChecked = true;
                ModifierRencontre_ShidoText2.Text = "H";
                ModifierRencontre_IpponText1.Text = "1";
            }
            else
            {
                ModifierRencontre_H2.IsChecked = false;
            }

            if (_rencontreToEdit.etatJ1 == (int)global::Tools.Enum.EtatCombattantEnum.Hansokumake)
            {
                ModifierRencontre_X1.IsChecked = true;
                ModifierRencontre_ShidoText1.Text = "X";
                ModifierRencontre_IpponText2.Text = "1";
            }
            else
            {
                ModifierRencontre_X1.IsChecked = false;
            }

            if (_rencontreToEdit.etatJ2 == (int)global::Tools.Enum.EtatCombattantEnum.Hansokumake)
            {
                ModifierRencontre_X2.IsChecked = true;
                ModifierRencontre_ShidoText2.Text = "X";
                ModifierRencontre_IpponText1.Text = "1";
            }
            else
            {
                ModifierRencontre_X2.IsChecked = false;
            }

            // Repeats the third-shido check after all state branches have run. It only ever writes
            // "1", so its result is the same as the first check.
            if (_rencontreToEdit.penalite1 == 3)
            {
                ModifierRencontre_IpponText2.Text = "1";
            }
            if (_rencontreToEdit.penalite2 == 3)
            {
                ModifierRencontre_IpponText1.Text = "1";
            }
        }

        /// <summary>
        /// Persists the corrected bout and closes the panel. The order matters: the rows are
        /// refreshed while _rencontreToEdit is still set, and the field is cleared last so that
        /// later panel clicks return early.
        /// </summary>
        private void btn_saveScoreRencontre_Click(object sender, RoutedEventArgs e)
        {
            if (_rencontreToEdit == null) return;

            // The list is created lazily and holds each bout at most once, matched by id. Saving
            // the same bout twice calls Save twice but adds it to the list only once.
            if(rencontresModified == null) rencontresModified = new List<Rencontre>();
            if (rencontresModified.FirstOrDefault(o => o.id == _rencontreToEdit.id) == null) rencontresModified.Add(_rencontreToEdit);

            // Save receives the fields exactly as the edit handlers left them. The packed scores
            // and penalties go through unchanged, and the int states are cast back to
            // EtatCombattantEnum.
            _rencontreToEdit.Save(score1: _rencontreToEdit.score1, score2: _rencontreToEdit.score2, penalite1: _rencontreToEdit.penalite1, penalite2: _rencontreToEdit.penalite2,
                ippon1: _rencontreToEdit.ippon1, ippon2: _rencontreToEdit.ippon2, etatJ1: (global::Tools.Enum.EtatCombattantEnum)_rencontreToEdit.etatJ1, etatJ2: (global::Tools.Enum.EtatCombattantEnum)_rencontreToEdit.etatJ2);

            modifierScore.Visibility = Visibility.Collapsed;

            refreshRowsRencontresToEdit();

            _rencontreToEdit = null;
        }

        /// <summary>
        /// Decodes everything from the clicked RadButton's lower-cased name. A "1" or "2" selects
        /// the fighter; "ippon", "waza", "yuko", "shido" or "kinza" selects the element; "add" or
        /// "remove" selects the direction. When no keyword matches, the element defaults to Ippon
        /// and the direction to Add.
        /// </summary>
        private void AddPointsModifierScoreRencontre(object sender, RoutedEventArgs e)
        {
            int judoka = 0;
            ScoreElementModifiedEnum element = ScoreElementModifiedEnum.Ippon;
            ScoreModifiedTypeEnum type = ScoreModifiedTypeEnum.Add;

            RadButton bt = (RadButton)sender;

            // The digit test runs before the element test, so a name containing "1" is always
            // treated as fighter 1.
            if (bt.Name.ToLower().Contains("1"))
            {
                judoka = 1;

                // The text is checked before the increment is applied. Clicking add while the box
                // shows "2" therefore disables the add button and still raises the count to 3. Any
                // other shido button, such as remove, re-enables it.
                if (bt.Name.ToLower().Contains("shidoadd") && ModifierRencontre_ShidoText1.Text == "2")
                {
                    ModifierRencontre_ShidoAdd1.IsEnabled = false;
                }
                else if (bt.Name.ToLower().Contains("shido"))
                {
                    ModifierRencontre_ShidoAdd1.IsEnabled = true;
                }
            }
            else if (bt.Name.ToLower().Contains("2"))
            {
                judoka = 2;

                if (bt.Name.ToLower().Contains("shidoadd") && ModifierRencontre_ShidoText2.Text == "2")
                {
                    ModifierRencontre_ShidoAdd2.IsEnabled = false;
                }
                else if (bt.Name.ToLower().Contains("shido"))
                {
                    ModifierRencontre_ShidoAdd2.IsEnabled = true;
                }
            }

            if (bt.Name.ToLower().Contains("ippon"))
            {
                element = ScoreElementModifiedEnum.Ippon;
            }
            else if (bt.Name.ToLower().Contains("waza"))
            {
                element = ScoreElementModifiedEnum.WazaAri;
            }
            else if (bt.Name.ToLower().Contains("yuko"))
            {
                element = ScoreElementModifiedEnum.Yuko;
            }
            else if (bt.Name.ToLower().Contains("shido"))
            {
                element = ScoreElementModifiedEnum.Shido;
            }
            else if (bt.Name.ToLower().Contains("kinza"))
            {
                element = ScoreElementModifiedEnum.Kinza;
            }

            if (bt.Name.ToLower().Contains("add"))
            {
                type = ScoreModifiedTypeEnum.Add;
            }
            else if (bt.Name.ToLower().Contains("remove"))
            {
                type = ScoreModifiedTypeEnum.Substract;
            }

            // A name with neither digit leaves judoka at 0, and nothing is changed.
            if (judoka == 0) return;

            setPointModificationRencontre(judoka, element, type);
        }
        /// <summary>
        /// Applies one button's change to the bout being edited. It reads ippon from score1/score2
        /// and the other current values back from the text boxes, changes one element for one
        /// fighter, and repacks the points into score1/score2. Any text that does not parse as a
        /// number counts as 0, except a status letter such as "A" or "X" shown in the shido box,
        /// where the stored penalite1/penalite2 is used instead.
        /// </summary>
        void setPointModificationRencontre(int judoka, ScoreElementModifiedEnum element, ScoreModifiedTypeEnum type)
        {
            if (_rencontreToEdit == null) return;

            // Ippon comes from the stored score, not from the text box. This keeps a "1" shown
            // only because of the opponent's state or third shido out of the packed score.
            // Waza-ari and yuko text that fails to parse gives 0.
            int scorej1 = _rencontreToEdit.score1 / 100;
            int scorek1 = 0; int.TryParse(ModifierRencontre_WazaText1.Text, out scorek1);
            int scorel1 = 0; int.TryParse(ModifierRencontre_YukoText1.Text, out scorel1);
            // TryParse fails on a state letter such as "H", so the stored penalty count is used in
            // its place.
            int shido1 = 0; if (!int.TryParse(ModifierRencontre_ShidoText1.Text, out shido1)) shido1 = _rencontreToEdit.penalite1;

            int scorej2 = _rencontreToEdit.score2 / 100;
            int scorek2 = 0; int.TryParse(ModifierRencontre_WazaText2.Text, out scorek2);
            int scorel2 = 0; int.TryParse(ModifierRencontre_YukoText2.Text, out scorel2);
            int shido2 = 0; if (!int.TryParse(ModifierRencontre_ShidoText2.Text, out shido2)) shido2 = _rencontreToEdit.penalite2;

            switch (element)
            {
                // Each element is clamped differently. Ippon stays in 0..1. Yuko stays in 0..9 so
                // it fits the units digit. Waza-ari and shido are raised without a bound here and
                // are pulled back by the overflow checks after repacking. Subtraction never takes
                // any value below 0.
                case ScoreElementModifiedEnum.Ippon:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                // Adding when ippon is already 1 leaves it at 1.
                                scorej1 = scorej1 < 1 ? scorej1 + 1 : scorej1;
                            }
                            else if(type == ScoreModifiedTypeEnum.Substract)
                            {
                                if(scorej1 > 0)
                                {
                                    scorej1 -= 1;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                scorej2 = scorej2 < 1 ? scorej2 + 1 : scorej2;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (scorej2 > 0)
                                {
                                    scorej2 -= 1;
                                }
                            }
                            break;
                    }
                    break;
                case ScoreElementModifiedEnum.WazaAri:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                scorek1 += 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (scorek1 > 0)
                                {
                                    scorek1 -= 1;
                                }
                            }
                            else if(type == ScoreModifiedTypeEnum.Zero)
                            {
                                // The Zero direction is only produced by the overflow re-entry
                                // below. It caps waza-ari at 2 and sets ippon to 0.
                                scorek1 = 2;
                                scorej1 = 0;
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                scorek2 += 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (scorek2 > 0)
                                {
                                    scorek2 -= 1;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                scorek2 = 2;
                                scorej2 = 0;
                            }
                            break;
                    }
                    break;
                case ScoreElementModifiedEnum.Yuko:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                // The cap of 9 keeps yuko within the units digit. A tenth yuko
                                // would otherwise carry into the waza-ari digit.
                                scorel1 = scorel1 < 9 ? scorel1 + 1 : scorel1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (scorel1 > 0)
                                {
                                    scorel1 -= 1;
                                }
                            }
                            break;
                        case 2:

                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                scorel2 = scorel2 < 9 ? scorel2 + 1 : scorel2;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (scorel2 > 0)
                                {
                                    scorel2 -= 1;
                                }
                            }
                            break;
                    }
                    break;
                // Shido has no upper bound here. A count above 3 triggers the re-entry below,
                // which sets it back to 3.
                case ScoreElementModifiedEnum.Shido:
                    switch (judoka)
                    {
                        case 1:

                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                shido1 += 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && shido1 > 0)
                            {
                                shido1 -= 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                // Correction pass for a fourth shido: a status letter reads back
                                // the stored count, so the count is set back to 3 here.
                                shido1 = 3;
                            }

                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                shido2 += 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && shido2 > 0)
                            {
                                shido2 -= 1;
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                shido2 = 3;
                            }
                            break;
                    }
                    break;
            }

            // Packs the counts into one number per fighter, for example ippon 1, waza-ari 0, yuko
            // 3 gives 103. The result is stored before the overflow checks, because the re-entrant
            // call reads ippon back from score1 and score2.
            int score1 = scorej1 * 100 + scorek1 * 10 + scorel1;
            int score2 = scorej2 * 100 + scorek2 * 10 + scorel2;

            _rencontreToEdit.score1 = score1;
            _rencontreToEdit.penalite1 = shido1;
            _rencontreToEdit.score2 = score2;
            _rencontreToEdit.penalite2 = shido2;

            // Handles at most one overflow per call, in the listed order, by re-entering with the
            // Zero direction. For example, with score1 = 21, adding a waza-ari gives 3 and stores
            // 31. The re-entry reads the waza-ari box, still "2", and yuko "1", sets waza-ari to 2
            // and ippon to 0, and stores 21. Since nothing then exceeds a cap, that inner call
            // redraws the panel.
            if(scorek1 > 2)
            {
                setPointModificationRencontre(judoka, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero);
            }
            else if(scorek2 > 2)
            {
                setPointModificationRencontre(judoka, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero);
            }
            else if(shido1 > 3)
            {
                setPointModificationRencontre(judoka, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Zero);
            }
            else if(shido2 > 3)
            {
                setPointModificationRencontre(judoka, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Zero);
            }
            else setScoreEditRencontre();
        }

        /// <summary>
        /// Maps one checkbox to one fighter's state. Checking a box sets that state; unchecking it
        /// sets Encours. The other fighter's state is read back unchanged from the stored fields.
        /// </summary>
        private void ModifierRencontre_Etat_Click(object sender, RoutedEventArgs e)
        {
            if (_rencontreToEdit == null) return;

            global::Tools.Enum.EtatCombattantEnum etatJ1 = (global::Tools.Enum.EtatCombattantEnum)_rencontreToEdit.etatJ1;
            global::Tools.Enum.EtatCombattantEnum etatJ2 = (global::Tools.Enum.EtatCombattantEnum)_rencontreToEdit.etatJ2;

            // The sender is matched on its exact Name. A checkbox whose name is not listed leaves
            // both states as stored, and the panel is still redrawn.
            switch (((CheckBox)sender).Name)
            {
                // Because each fighter has a single state, checking a box here replaces any
                // previous state. For example, checking A1 while Vainqueur1 is checked stores
                // Absent, and the redraw then unchecks Vainqueur1.
                case "ModifierRencontre_Vainqueur1":

                    if (ModifierRencontre_Vainqueur1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Gagnant;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_Vainqueur2":

                    if (ModifierRencontre_Vainqueur2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Gagnant;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_A1":

                    if (ModifierRencontre_A1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Absent;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_A2":

                    if (ModifierRencontre_A2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Absent;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_M1":

                    if (ModifierRencontre_M1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Nonpresent;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_M2":

                    if (ModifierRencontre_M2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Nonpresent;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_F1":

                    if (ModifierRencontre_F1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Forfait;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_F2":

                    if (ModifierRencontre_F2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Forfait;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_H1":

                    if (ModifierRencontre_H1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Hanzoku;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_H2":

                    if (ModifierRencontre_H2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Hanzoku;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_X1":

                    if (ModifierRencontre_X1.IsChecked.Value)
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Hansokumake;
                    }
                    else
                    {
                        etatJ1 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;
                case "ModifierRencontre_X2":

                    if (ModifierRencontre_X2.IsChecked.Value)
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Hansokumake;
                    }
                    else
                    {
                        etatJ2 = global::Tools.Enum.EtatCombattantEnum.Encours;
                    }
                    break;

            }
            // Only the state fields change. Scores and penalties keep their stored values, and the
            // "1" shown for the opponent appears on screen only.
            _rencontreToEdit.etatJ1 = (int)etatJ1;
            _rencontreToEdit.etatJ2 = (int)etatJ2;

            // Redrawing from the stored state updates every other checkbox and the text boxes to
            // match.
            setScoreEditRencontre();
        }
        #endregion
    }
}
