/*
 * Applies score and fighter-state changes for the two judokas of the current fight to a shared
 * Score object, then refreshes the DialogControleur.CS and DialogControleur.SPECT views and stops
 * the fight timers when counts or states cross set thresholds. SetScore is the central path.
 * AvertissementWaza and AvertissementShido call back into it, so each correction reruns the
 * display refresh and the timer checks. The Score must be assigned before any method is called.
 * All timer and view access goes through the static DialogControleur members.
 */
using System.Windows.Controls;
using AppCommissaire.noyau.Enum;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppCommissaire.Controles
{
    public class GestionScore
    {
        #region Champs

        /// <summary>
        /// Starts null and is only set through the Score property; SetScore, SetEtat and
        /// ValidOsaekomi dereference it without a check.
        /// </summary>
        Score _score = null;

        #endregion Champs

        #region Propriétés
        public Score Score
        {
            get { return _score; }
            set { _score = value; }
        }
        #endregion Propriétés

        
        #region Méthodes

        /// <summary>
        /// Updates one element for judoka 1 or 2 and refreshes both views. It then stops all three
        /// timers (indexes 0 to 2) when the league's thresholds are met, and finally corrects
        /// out-of-range waza-ari and shido counts through the helpers below.
        /// </summary>
        public void SetScore(int judoka, ScoreElementModifiedEnum element, ScoreModifiedTypeEnum type, bool tmp)
        {
            // A judoka value of 0 changes nothing and refreshes nothing.
            if (judoka == 0)
                return;

            DialogControleur dc = DialogControleur.DC;

            // The score is changed before the views are refreshed, so CS and SPECT always read the
            // new counts.
            _score.SetScore(judoka, element, type, tmp);
            int ippon = _score.GetIppon(judoka, false);
            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();
            DialogControleur.CS.SetEtat();
            DialogControleur.SPECT.SetEtat();

            if (DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                // Pro league example: Waza1 = 2 with Ippon1 = 1 stops the timers, while Waza1 = 3
                // alone does not.
                if (this.Score.Ippon1 == 2 || this.Score.Ippon2 == 2 || this.Score.Waza1 == 4 || this.Score.Waza2 == 4 || (this.Score.Waza1 == 2 && this.Score.Ippon1 == 1) || (this.Score.Waza2 == 2 && this.Score.Ippon2 == 1) || this.Score.Shido1 == 3 || this.Score.Shido2 == 3)
                {
                    dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                }
            }
            else
            {
                // Set when a golden-score or decisive-match check has already stopped the timers,
                // so the regular threshold check below is skipped.
                bool golden = false;

                #region Test Temps Décisif

                // Team competitions check only when a current encounter exists. A decisive
                // encounter ends on any score, and a non-decisive one does so only while the clock
                // is in golden score.
                if (DialogControleur.DC.IsCompetitionEquipe())
                {
                    if (DialogControleur.DC.GestionCombat.CurrentRencontre != null)
                    {
                        if (DialogControleur.DC.GestionCombat.CurrentRencontre.estDecisif)
                        {
                            // Any single ippon, waza-ari or yuko, or a third shido, is enough
                            // here; Yuko1 = 1 alone stops the timers.
                            if (this.Score.Ippon1 > 0 || this.Score.Ippon2 > 0 || this.Score.Waza1 > 0 || this.Score.Waza2 > 0 || this.Score.Yuko1 > 0 || this.Score.Yuko2 > 0 || this.Score.Shido1 == 3 || this.Score.Shido2 == 3)
                            {
                                golden = true;
                                dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                                dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                                dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                            }
                        }
                        else
                        {
                            if (DialogControleur.DC.GestionCombat.GestionTemps != null)
                            {
                                if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                                {
                                    if (this.Score.Ippon1 > 0 || this.Score.Ippon2 > 0 || this.Score.Waza1 > 0 || this.Score.Waza2 > 0 || this.Score.Yuko1 > 0 || this.Score.Yuko2 > 0 || this.Score.Shido1 == 3 || this.Score.Shido2 == 3)
                                    {
                                        golden = true;
                                        dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                                        dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                                        dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                                    }
                                }
                            }
                        }
                    }
                }

                // Individual competitions apply the same any-score rule, but only during golden
                // score.
                if (!DialogControleur.DC.IsCompetitionEquipe())
                {
                    if (DialogControleur.DC.GestionCombat.GestionTemps != null)
                    {
                        if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                        {
                            if (this.Score.Ippon1 > 0 || this.Score.Ippon2 > 0 || this.Score.Waza1 > 0 || this.Score.Waza2 > 0 || this.Score.Yuko1 > 0 || this.Score.Yuko2 > 0 || this.Score.Shido1 == 3 || this.Score.Shido2 == 3)
                            {
                                golden = true;
                                dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                                dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                                dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                            }
                        }
                    }
                }

                #endregion Test Temps Décisif

                if (!golden)
                {
                    // Regular time: one ippon, a second waza-ari or a third shido stops the
                    // timers. For example, Waza2 going from 1 to 2 stops them, and Yuko counts are
                    // ignored.
                    if (this.Score.Ippon1 == 1 || this.Score.Ippon2 == 1 || this.Score.Waza1 == 2 || this.Score.Waza2 == 2 || this.Score.Shido1 == 3 || this.Score.Shido2 == 3)
                    {
                        dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                        dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                        dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                    }                    
                }
            }

            // A waza-ari count above the limit (over 4 in pro league, over 1 otherwise) goes through
            // Zero, which sets it to 4 or 2 and clears ippon, but only while the display flag for
            // that judoka is set.
            if (DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                if (this.Score.DisplayAver1 && this.Score.Waza1 > 4)
                {
                    AvertissementWaza(1);
                }

                if (this.Score.DisplayAver2 && this.Score.Waza2 > 4)
                {
                    AvertissementWaza(2);
                }
            }
            else
            {
                if (this.Score.DisplayAver1 && this.Score.Waza1 > 1)
                {
                    AvertissementWaza(1);
                }

                if (this.Score.DisplayAver2 && this.Score.Waza2 > 1)
                {
                    AvertissementWaza(2);
                }
            }

            // A fourth shido asks for confirmation. Declining it subtracts one again through
            // SetScore, which brings the count back to 3.
            if (this.Score.Shido1 > 3)
            {
                AvertissementShido(1);
            }

            if (this.Score.Shido2 > 3)
            {
                AvertissementShido(2);
            }
        }

        /// <summary>
        /// Records the fighter state for judoka 1 or 2, refreshes score and state on both views,
        /// then checks whether the fight must be halted.
        /// </summary>
        public void SetEtat(EtatCombattantEnum etat, int judoka)
        {
            DialogControleur dc = DialogControleur.DC;

            _score.SetEtat(etat, judoka);
            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();
            DialogControleur.CS.SetEtat();
            DialogControleur.SPECT.SetEtat();

            // Both branches use the same list. Either judoka being Absent, Blessure, Handicap,
            // Exclusion or Hansokumake stops all three timers.
            if (DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                if (this.Score.EtatCombattant1 == EtatCombattantEnum.Absent ||
                (this.Score.EtatCombattant1 == EtatCombattantEnum.Blessure ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Handicap ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Exclusion ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Hansokumake) || (this.Score.EtatCombattant2 == EtatCombattantEnum.Absent ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Blessure ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Handicap ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Exclusion ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Hansokumake))
                {
                    dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                }
            }
            else
            {
                if (this.Score.EtatCombattant1 == EtatCombattantEnum.Absent ||
                (this.Score.EtatCombattant1 == EtatCombattantEnum.Blessure ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Handicap ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Exclusion ||
                 this.Score.EtatCombattant1 == EtatCombattantEnum.Hansokumake) || (this.Score.EtatCombattant2 == EtatCombattantEnum.Absent ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Blessure ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Handicap ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Exclusion ||
                 this.Score.EtatCombattant2 == EtatCombattantEnum.Hansokumake))
                {
                    dc.GestionCombat.GestionTemps.StopTimer(0, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                    dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                }
            }
        }

        /// <summary>
        /// Validates or discards the osaekomi for one judoka, locks that judoka's validate and
        /// remove buttons, and refreshes the score views.
        /// </summary>
        public void ValidOsaekomi(int judoka, bool valid)
        {
            DialogControleur dc = DialogControleur.DC;
            _score.ValidOsaekomi(judoka, valid);

            // Only 1 and 2 are handled; any other value leaves every button enabled.
            switch (judoka)
            {
                case 1:
                    DialogControleur.CS.ButValidOsaekomi1.IsEnabled = false;
                    DialogControleur.CS.ButRemoveOsaekomi1.IsEnabled = false;
                    break;

                case 2:
                    DialogControleur.CS.ButValidOsaekomi2.IsEnabled = false;
                    DialogControleur.CS.ButRemoveOsaekomi2.IsEnabled = false;
                    break;
            }

            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();

            // Only in pro league does validation itself stop the running osaekomi timers (index 1
            // for judoka 1, index 2 for judoka 2).
            if (DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                if (dc.GestionCombat.GestionTemps.StartOseakmi1)
                {
                    dc.GestionCombat.GestionTemps.StopTimer(1, false, true);
                }
                if (dc.GestionCombat.GestionTemps.StartOseakmi2)
                {
                    dc.GestionCombat.GestionTemps.StopTimer(2, false, true);
                }
            }

            // The osaekomi panels are collapsed only when neither osaekomi is still running. In
            // other leagues this means both must already have been stopped elsewhere.
            if (!dc.GestionCombat.GestionTemps.StartOseakmi1 &&
                !dc.GestionCombat.GestionTemps.StartOseakmi2)
            {
                DialogControleur.SPECT.CollapseOsaekomi();
                DialogControleur.CS.CollapseOsaekomi(judoka);
            }
        }

        /// <summary>
        /// Caps the judoka's waza-ari count through the Zero case of SetScore so the displays and
        /// clock checks are rerun.
        /// </summary>
        private void AvertissementWaza(int judoka)
        {
            SetScore(judoka, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero, false);
        }

        /// <summary>
        /// Shows a modal Oui/Non confirmation for a shido that was just added.
        /// </summary>
        private void AvertissementShido(int judoka)
        {
            DialogParameters dialog = new DialogParameters();
            dialog.OkButtonContent = "Oui";
            dialog.CancelButtonContent = "Non";
            dialog.Content = "Etes-vous sûr de vouloir ajouter un Shido ?";
            dialog.Header = "Ajouter un Shido";

            ConfirmWindow c = new ConfirmWindow(dialog);
            c.ShowDialog();

            // Only an explicit "Non" (DialogResult false) removes the shido; a null result keeps
            // it.
            if (c.DialogResult.HasValue && !(bool)c.DialogResult)
            {
                SetScore(judoka, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Substract, false);
            }
        }

        /// <summary>
        /// Same confirmation pattern for a yuko, removing one yuko through SetScore on "Non".
        /// </summary>
        private void AvertissementYuko(int judoka)
        {
            DialogParameters dialog = new DialogParameters();
            dialog.OkButtonContent = "Oui";
            dialog.CancelButtonContent = "Non";
            dialog.Content = "Etes-vous sûr de vouloir ajouter un Yuko ?";
            dialog.Header = "Ajouter un Yuko";

            ConfirmWindow c = new ConfirmWindow(dialog);
            c.ShowDialog();

            if (c.DialogResult.HasValue && !(bool)c.DialogResult)
            {
                SetScore(judoka, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, false);
            }
        }

        #endregion Méthodes


       
    }    
}
