using AppCommissaire.noyau.Enum;
using Telerik.Windows.Controls;
using Tools;
using Tools.Enum;
using Tools.Windows;

namespace AppCommissaire.Controles.Jujitsu
{
    public partial class GestionScoreJujitsu
    {
        /// <summary>
        /// Valeur du score de jujitsu
        /// </summary>
        ScoreJujitsu _score = null;

        public ScoreJujitsu Score { get => _score; set => _score = value; }

        /// <summary>
        /// Valeur de la catégorie d'âge pour avoir les poids
        /// </summary>
        KernelImpl.Noyau.Categories.CategorieAge _cateAge = null;

        public KernelImpl.Noyau.Categories.CategorieAge CateAge { get => _cateAge; set => _cateAge = value; }

        /// <summary>
        /// Set l'etat du combattant, afficher et rajouter si changement
        /// </summary>
        /// <param name="etat"></param>
        /// <param name="judoka"></param>
        public void SetEtat(EtatCombattantEnum etat, int judoka)
        {
            DialogControleur d = DialogControleur.DC;
            // The score is changed before both screens are refreshed, so they read the new values.
            this._score.SetEtat(etat, judoka);
            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();
            DialogControleur.CS.SetEtat();
            DialogControleur.SPECT.SetEtat();
            // Every state except Seiryu stops timers 0, 1 and 2, so the clock does not keep
            // running after that change.
            if (etat != EtatCombattantEnum.Seiryu)
            {
                d.GestionCombat.GestionTemps.StopTimer(0, false, true);
                d.GestionCombat.GestionTemps.StopTimer(1, false, true);
                d.GestionCombat.GestionTemps.StopTimer(2, false, true);
            }
        }

        /// <summary>
        /// Change le score de ju-jitsu, redessine les deux écrans et arrête les chronomètres quand le
        /// score termine le combat (ScoreJujitsu.MustStopTimer)
        /// </summary>
        public void SetScore(int judoka, ScoreElementModifiedEnum element, ScoreModifiedTypeEnum type, bool tmp)
        {
            if (judoka == 0)
                return;

            DialogControleur d = DialogControleur.DC;
            _score.SetScore(judoka, element, type, tmp);
            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();
            DialogControleur.CS.SetEtat();
            DialogControleur.SPECT.SetEtat();

            if (_score.MustStopTimer())
            {
                d.GestionCombat.GestionTemps.StopTimer(0, false, true);
                d.GestionCombat.GestionTemps.StopTimer(1, false, true);
                d.GestionCombat.GestionTemps.StopTimer(2, false, true);
            }
        }

        /// <summary>
        /// Validation d'un osaekomi pour un combattant 
        /// </summary>
        /// <param name="judoka"> Numéro du judoka (1 ou 2)</param>
        /// <param name="valid"> Bool de validation de l'osaekomi </param>
        public void ValidOsaekomi(int judoka, bool valid)
        {
            DialogControleur d = DialogControleur.DC;
            this._score.ValidOsaekomi(judoka, valid);
            // Only combatants 1 and 2 have buttons. Any other value still reaches the score but
            // leaves every button enabled.
            switch (judoka)
            {
                case 1:
                    DialogControleur.CS.ButValidOsaekomi1_jujitsu.IsEnabled = false;
                    DialogControleur.CS.ButRemoveOsaekomi1_jujitsu.IsEnabled = false;
                    break;
                case 2:
                    DialogControleur.CS.ButValidOsaekomi2_jujitsu.IsEnabled = false;
                    DialogControleur.CS.ButRemoveOsaekomi2_jujitsu.IsEnabled = false;
                    break;
            }
            DialogControleur.CS.SetScore();
            DialogControleur.SPECT.SetScore();
            // The osaekomi display is hidden only when neither osaekomi is still running, so the
            // other combatant's hold stays visible.
            if (!d.GestionCombat.GestionTemps.StartOseakmi1 && !d.GestionCombat.GestionTemps.StartOseakmi2)
            {
                DialogControleur.SPECT.CollapseOsaekomi();
                DialogControleur.CS.CollapseOsaekomi(judoka);
            }
        }


        /// <summary>
        /// Remise à zéro du Waza-ari du combattant
        /// </summary>
        /// <param name="judoka"></param>
        private void AvertissementWaza(int judoka)
        {
            // Unlike Shido and Yuko, the Waza-ari reset asks for no confirmation.
            SetScore(judoka, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero, false);
        }

        /// <summary>
        /// Confirmation de l'ajout du Shido, pour empecher le mauvais clique
        /// </summary>
        /// <param name="judoka"></param>
        private void AvertissementShido(int judoka)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.OkButtonContent = "Oui";
            parameters.CancelButtonContent = "Non";
            parameters.Content = "Etes-vous sûr de vouloir ajouter un Shido ?";
            parameters.Header = "Ajouter un Shido";
            ConfirmWindow win = new ConfirmWindow(parameters);
            win.ShowDialog();
            // Answering "Non" takes the Shido back off by subtracting one; "Oui" or a result with
            // no value leaves the score unchanged.
            if (win.DialogResult.HasValue && win.DialogResult.Value == false)
            {
                SetScore(judoka, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Substract, false);
            }
        }

        /// <summary>
        /// Confirmation de l'ajout du Yuko, pour empecher le mauvais clique
        /// </summary>
        /// <param name="judoka"></param>
        private void AvertissementYuko(int judoka)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.OkButtonContent = "Oui";
            parameters.CancelButtonContent = "Non";
            parameters.Content = "Etes-vous sûr de vouloir ajouter un Yuko ?";
            parameters.Header = "Ajouter un Yuko";
            ConfirmWindow win = new ConfirmWindow(parameters);
            win.ShowDialog();
            // Answering "Non" takes the Yuko back off by subtracting one; "Oui" or a result with
            // no value leaves the score unchanged.
            if (win.DialogResult.HasValue && win.DialogResult.Value == false)
            {
                SetScore(judoka, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, false);
            }
        }
    }
}
