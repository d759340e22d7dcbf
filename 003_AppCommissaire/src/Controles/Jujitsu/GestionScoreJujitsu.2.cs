using AppCommissaire.noyau.Enum;

namespace AppCommissaire.Controles.Jujitsu
{
    public partial class GestionScoreJujitsu
    {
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
    }
}
