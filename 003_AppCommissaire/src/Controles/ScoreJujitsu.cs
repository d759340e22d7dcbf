/*
 * Keeps the scores of the two fighters in one combat and turns them into totals, a winner, stop
 * signals and display strings. There are two scoring models, chosen by
 * DialogControleur.DC.GestionCombat.Discipline. JUJITSU uses a grid of three parts by two columns
 * plus waza, shido and chui. Every other discipline uses 2-, 3- and 4-point counters, an ippon
 * flag, penalties and advantages. Each counter has a committed field and a _tmp twin: SetScore
 * with tmp true edits only the pending layer, and ValidOsaekomi later commits or drops it. The
 * GetX(judoka) helpers read both layers, while GetScore, the winner logic and the JSON export
 * mostly read committed values. The constructor restores committed counters from the current
 * combat's scoresJujitsu JSON, ScoreJsonToString writes them back, and SetEtat or a SetScore call
 * with tmp false ends by pushing to DialogControleur.DC.GestionJudoTV.
 */
using System.Linq;
using Tools.Enum;
using Newtonsoft.Json;
using AppCommissaire.noyau;
using AppCommissaire.noyau.Enum;
using Tools.Outils;

namespace AppCommissaire.Controles
{
    /// <summary>
    /// Fighters are addressed by an int judoka, 1 or 2. For other values most methods return 0,
    /// false or an empty result, and GetScore's weighted sums read fighter 2's fields without
    /// running any override.
    /// </summary>
    public class ScoreJujitsu
    {
        #region Propriétés

        /// <summary>
        /// Grid cells of fighter 1, named _ippon&lt;fighter&gt;_&lt;part&gt;_&lt;column&gt;: three
        /// parts, each with two columns. GetScore weighs column 1 by 2 and column 2 by 3. A part
        /// counts as done for IsFullIppon and NbPartiesValides when either of its columns is above
        /// zero.
        /// </summary>
        private int _ippon1_1_1 = 0;
        private int _ippon1_1_2 = 0;
        private int _ippon1_2_1 = 0;
        private int _ippon1_2_2 = 0;
        private int _ippon1_3_1 = 0;
        private int _ippon1_3_2 = 0;

        /// <summary>
        /// Same grid for fighter 2, in the same order. HasGoldenScore compares each cell with
        /// fighter 1's matching cell, and ChangeJudokaOsaekomi moves pending values between the two
        /// grids cell by cell.
        /// </summary>
        private int _ippon2_1_1 = 0;
        private int _ippon2_1_2 = 0;
        private int _ippon2_2_1 = 0;
        private int _ippon2_2_2 = 0;
        private int _ippon2_3_1 = 0;
        private int _ippon2_3_2 = 0;

        /// <summary>
        /// Waza counts. Each adds 1 to its own fighter's JUJITSU score, and a committed add through
        /// SetScore also raises the matching _displayAver flag.
        /// </summary>
        private int _waza1 = 0;
        private int _waza2 = 0;

        /// <summary>
        /// Shido counts. One shido adds 1 to the opponent's JUJITSU score and 1 penalty point to
        /// the fighter who received it. SetScore keeps both layers at or below 6.
        /// </summary>
        private int _shido1 = 0;
        private int _shido2 = 0;

        /// <summary>
        /// Chui counts. Each is worth 3 to the opponent's JUJITSU score and 3 penalty points to its
        /// own fighter, so shido 3 plus chui 1 reaches the 6-point threshold used by GetScore and
        /// MustStopTimer.
        /// </summary>
        private int _chui1 = 0;
        private int _chui2 = 0;

        /// <summary>
        /// Advantages of the non-JUJITSU model. They only decide after the score, in
        /// getVainqueurJujitsu and HasGoldenScore, where the opponent's penalties can add one more.
        /// </summary>
        private int _avantages1 = 0;
        private int _avantages2 = 0;

        /// <summary>
        /// Non-JUJITSU counters for actions weighted 2. The last digit is the fighter, so
        /// _points2_1 belongs to fighter 1 and _points2_2 to fighter 2.
        /// </summary>
        private int _points2_1 = 0;
        private int _points2_2 = 0;

        /// <summary>
        /// Non-JUJITSU counters for actions weighted 3, with the fighter as the last digit.
        /// </summary>
        private int _points3_1 = 0;
        private int _points3_2 = 0;

        /// <summary>
        /// Non-JUJITSU counters for actions weighted 4, with the fighter as the last digit.
        /// </summary>
        private int _points4_1 = 0;
        private int _points4_2 = 0;

        /// <summary>
        /// Non-JUJITSU ippon. Once above zero it forces its fighter's score to 100 and the
        /// opponent's to 0, and stops the timer. A committed SetScore add stops it at 1.
        /// </summary>
        private int _ippon1 = 0;
        private int _ippon2 = 0;

        /// <summary>
        /// Non-JUJITSU penalty counts. They are compared with a limit of 4, or 6 when the age
        /// category's remoteId is "B" or "M". Reaching the limit stops the timer and gives the
        /// combat to the opponent.
        /// </summary>
        private int _penalites1 = 0;
        private int _penalites2 = 0;

        // TMP

        private int _avantages1_tmp = 0;
        /// <summary>
        /// The _tmp twins of the counters above form a pending layer. SetScore with tmp true edits
        /// them, and the GetX(judoka) methods add them to the committed value. ScoreJsonToString
        /// does not save them.
        /// </summary>
        private int _avantages2_tmp = 0;

        private int _points2_1_tmp = 0;
        private int _points2_2_tmp = 0;

        private int _points3_1_tmp = 0;
        private int _points3_2_tmp = 0;

        private int _points4_1_tmp = 0;
        private int _points4_2_tmp = 0;

        /// <summary>
        /// Pending non-JUJITSU ippon and penalties, each capped at 1 on add. ValidOsaekomi does not
        /// read pending advantages, points, ippon or penalties, so they stay until a SetScore
        /// subtract removes them.
        /// </summary>
        private int _ippon1_tmp = 0;
        private int _ippon2_tmp = 0;

        private int _penalites1_tmp = 0;
        private int _penalites2_tmp = 0;

        /// <summary>
        /// Pending grid cells of fighter 1. Most stop at 1 on add. OsaekomiScoreTmp reports whether
        /// any is set, and ValidOsaekomi commits or discards them.
        /// </summary>
        private int _ippon1_1_1_tmp = 0;
        private int _ippon1_1_2_tmp = 0;
        private int _ippon1_2_1_tmp = 0;
        private int _ippon1_2_2_tmp = 0;
        private int _ippon1_3_1_tmp = 0;
        private int _ippon1_3_2_tmp = 0;

        private int _ippon2_1_1_tmp = 0;
        private int _ippon2_1_2_tmp = 0;
        private int _ippon2_2_1_tmp = 0;
        private int _ippon2_2_2_tmp = 0;
        private int _ippon2_3_1_tmp = 0;
        private int _ippon2_3_2_tmp = 0;

        /// <summary>
        /// Pending waza. SetScore's add has no cap for these, and a pending add does not touch the
        /// _displayAver flags.
        /// </summary>
        private int _waza1_tmp = 0;
        private int _waza2_tmp = 0;

        /// <summary>
        /// Pending shido, capped at 6 by SetScore like the committed count. They count in
        /// GetPointsPenalites and GetPenalites but not in OsaekomiScoreTmp.
        /// </summary>
        private int _shido1_tmp = 0;
        private int _shido2_tmp = 0;

        /// <summary>
        /// Pending chui, with no cap on add. ChangeJudokaOsaekomi moves them between fighters
        /// together with the grid cells and waza.
        /// </summary>
        private int _chui1_tmp = 0;
        private int _chui2_tmp = 0;
        // /TMP

        // KINZA

        private int _kinza1 = 0;
        /// <summary>
        /// Kinza counts exist only in memory. SetScore edits them directly whatever the tmp flag,
        /// and neither the constructor nor ScoreJsonToString carries them.
        /// </summary>
        private int _kinza2 = 0;
        // /KINZA

        // AVERT

        private bool _displayAver1 = false;
        /// <summary>
        /// Flags raised when a committed waza is added and lowered by a WazaAri Zero request;
        /// within this class only SetScore changes them.
        /// </summary>
        private bool _displayAver2 = false;
        // /AVERT
        // ETATS

        private EtatCombatEnum _etatCombat = EtatCombatEnum.PREPARATION;
        /// <summary>
        /// Fighter states start at JOUE. SetEtat is the only method here that changes them, and the
        /// winner logic treats any other value as a loss for that fighter.
        /// </summary>
        private EtatCombattantEnum _etatCombattant1 = EtatCombattantEnum.JOUE;
        private EtatCombattantEnum _etatCombattant2 = EtatCombattantEnum.JOUE;
        // /ETATS

        #endregion
        public ScoreJujitsu()
        {
            // Only committed counters are restored, and only when a current combat exists. Kinza,
            // the pending layer, the display flags and the fighter states keep their initial
            // values.
            if(DialogControleur.DC.GestionCombat.CurrentCombat != null)
            {
                // The text is the shape written by ScoreJsonToString; a JSON null yields a null
                // object and leaves every counter at zero.
                ScoresJujitsu newScores = JsonConvert.DeserializeObject<ScoresJujitsu>(DialogControleur.DC.GestionCombat.CurrentCombat.scoresJujitsu);

                if (newScores != null)
                {
                    // Field-for-field copy; a counter added to ScoresJujitsu and to
                    // ScoreJsonToString also needs a line here, or it is lost when the combat is
                    // reloaded.
                    this._avantages1 = newScores.avantages1;
                    this._avantages2 = newScores.avantages2;

                    this._points2_1 = newScores.points2_1;
                    this._points3_1 = newScores.points3_1;
                    this._points4_1 = newScores.points4_1;

                    this._points2_2 = newScores.points2_2;
                    this._points3_2 = newScores.points3_2;
                    this._points4_2 = newScores.points4_2;

                    this._ippon1 = newScores.ippon1;
                    this._ippon2 = newScores.ippon2;

                    this._penalites1 = newScores.penalites1;
                    this._penalites2 = newScores.penalites2;

                    this._ippon1_1_1 = newScores.ippon1_1_1;
                    this._ippon1_1_2 = newScores.ippon1_1_2;
                    this._ippon1_2_1 = newScores.ippon1_2_1;
                    this._ippon1_2_2 = newScores.ippon1_2_2;
                    this._ippon1_3_1 = newScores.ippon1_3_1;
                    this._ippon1_3_2 = newScores.ippon1_3_2;

                    this._ippon2_1_1 = newScores.ippon2_1_1;
                    this._ippon2_1_2 = newScores.ippon2_1_2;
                    this._ippon2_2_1 = newScores.ippon2_2_1;
                    this._ippon2_2_2 = newScores.ippon2_2_2;
                    this._ippon2_3_1 = newScores.ippon2_3_1;
                    this._ippon2_3_2 = newScores.ippon2_3_2;

                    this._waza1 = newScores.waza1;
                    this._waza2 = newScores.waza2;
                    this._shido1 = newScores.shido1;
                    this._shido2 = newScores.shido2;
                    this._chui1 = newScores.chui1;
                    this._chui2 = newScores.chui2;
                }
            }
        }

        #region Get
        /// <summary>
        /// Copies each committed counter into a ScoresJujitsu record, the same fields the
        /// constructor reads back. It adds the two medical times from DialogControleur.CS and lets
        /// OutilsTools.ScoreJsonToString produce the text. Pending counters and kinza are not
        /// included, so a hold that has not been validated is not part of the saved record.
        /// </summary>
        public string ScoreJsonToString()
        {
            ScoresJujitsu scoreJujitsu = new ScoresJujitsu();

            scoreJujitsu.avantages1 = this._avantages1;
            scoreJujitsu.avantages2 = this._avantages2;

            scoreJujitsu.points2_1 = this._points2_1;
            scoreJujitsu.points3_1 = this._points3_1;
            scoreJujitsu.points4_1 = this._points4_1;

            scoreJujitsu.points2_2 = this._points2_2;
            scoreJujitsu.points3_2 = this._points3_2;
            scoreJujitsu.points4_2 = this._points4_2;

            scoreJujitsu.ippon1 = this._ippon1;
            scoreJujitsu.ippon2 = this._ippon2;

            scoreJujitsu.penalites1 = this._penalites1;
            scoreJujitsu.penalites2 = this._penalites2;

            scoreJujitsu.ippon1_1_1 = this._ippon1_1_1;
            scoreJujitsu.ippon1_1_2 = this._ippon1_1_2;
            scoreJujitsu.ippon1_2_1 = this._ippon1_2_1;
            scoreJujitsu.ippon1_2_2 = this._ippon1_2_2;
            scoreJujitsu.ippon1_3_1 = this._ippon1_3_1;
            scoreJujitsu.ippon1_3_2 = this._ippon1_3_2;

            scoreJujitsu.ippon2_1_1 = this._ippon2_1_1;
            scoreJujitsu.ippon2_1_2 = this._ippon2_1_2;
            scoreJujitsu.ippon2_2_1 = this._ippon2_2_1;
            scoreJujitsu.ippon2_2_2 = this._ippon2_2_2;
            scoreJujitsu.ippon2_3_1 = this._ippon2_3_1;
            scoreJujitsu.ippon2_3_2 = this._ippon2_3_2;

            scoreJujitsu.waza1 = this._waza1;
            scoreJujitsu.waza2 = this._waza2;
            scoreJujitsu.shido1 = this._shido1;
            scoreJujitsu.shido2 = this._shido2;
            scoreJujitsu.chui1 = this._chui1;
            scoreJujitsu.chui2 = this._chui2;

            // The medical times travel with the score record, but the constructor does not read
            // them back into this object.
            scoreJujitsu.tempsMedical1 = DialogControleur.CS.TempsMedicalCombattant1;
            scoreJujitsu.tempsMedical2 = DialogControleur.CS.TempsMedicalCombattant2;

            return OutilsTools.ScoreJsonToString(scoreJujitsu);
        }

        /// <summary>
        /// Read-only views of the committed counters. Changes go through SetScore,
        /// ChangeJudokaOsaekomi for the pending layer, or SetEtat for states, which apply the caps
        /// and the JudoTV push.
        /// </summary>
        public int Ippon1_1_1
        {
            get { return _ippon1_1_1; }
        }

        public int Ippon1_1_2
        {
            get { return _ippon1_1_2; }
        }

        public int Ippon1_2_1
        {
            get { return _ippon1_2_1; }
        }

        public int Ippon1_2_2
        {
            get { return _ippon1_2_2; }
        }

        public int Ippon1_3_1
        {
            get { return _ippon1_3_1; }
        }

        public int Ippon1_3_2
        {
            get { return _ippon1_3_2; }
        }

        public int Ippon2_1_1
        {
            get { return _ippon2_1_1; }
        }

        public int Ippon2_1_2
        {
            get { return _ippon2_1_2; }
        }

        public int Ippon2_2_1
        {
            get { return _ippon2_2_1; }
        }

        public int Ippon2_2_2
        {
            get { return _ippon2_2_2; }
        }

        public int Ippon2_3_1
        {
            get { return _ippon2_3_1; }
        }

        public int Ippon2_3_2
        {
            get { return _ippon2_3_2; }
        }

        public int Waza1
        {
            get { return _waza1; }
        }

        public int Waza2
        {
            get { return _waza2; }
        }

        public int Shido1
        {
            get { return _shido1; }
        }

        public int Shido2
        {
            get { return _shido2; }
        }

        public int Chui1
        {
            get { return _chui1; }
        }

        public int Chui2
        {
            get { return _chui2; }
        }

        public int Avantages1
        {
            get { return _avantages1; }
        }

        public int Avantages2
        {
            get { return _avantages2; }
        }

        public int Points2_1
        {
            get { return _points2_1; }
        }

        public int Points2_2
        {
            get { return _points2_2; }
        }

        public int Points3_1
        {
            get { return _points3_1; }
        }

        public int Points3_2
        {
            get { return _points3_2; }
        }

        public int Points4_1
        {
            get { return _points4_1; }
        }

        public int Points4_2
        {
            get { return _points4_2; }
        }

        public int Ippon1
        {
            get { return _ippon1; }
        }

        public int Ippon2
        {
            get { return _ippon2; }
        }

        public int Penalites1
        {
            get { return _penalites1; }
        }

        public int Penalites2
        {
            get { return _penalites2; }
        }

        /// <summary>
        /// Read-only views of the pending layer alone. The GetX(judoka) methods further down return
        /// the committed plus pending sum.
        /// </summary>
        public int Avantages1_tmp
        {
            get { return _avantages1_tmp; }
        }

        public int Avantages2_tmp
        {
            get { return _avantages2_tmp; }
        }

        public int Points2_1_tmp
        {
            get { return _points2_1_tmp; }
        }

        public int Points2_2_tmp
        {
            get { return _points2_2_tmp; }
        }

        public int Points3_1_tmp
        {
            get { return _points3_1_tmp; }
        }

        public int Points3_2_tmp
        {
            get { return _points3_2_tmp; }
        }

        public int Points4_1_tmp
        {
            get { return _points4_1_tmp; }
        }

        public int Points4_2_tmp
        {
            get { return _points4_2_tmp; }
        }

        public int Ippon1_tmp
        {
            get { return _ippon1_tmp; }
        }

        public int Ippon2_tmp
        {
            get { return _ippon2_tmp; }
        }

        public int Penalites1_tmp
        {
            get { return _penalites1_tmp; }
        }

        public int Penalites2_tmp
        {
            get { return _penalites2_tmp; }
        }

        public int Ippon1_1_1_tmp
        {
            get { return _ippon1_1_1_tmp; }
        }

        public int Ippon1_1_2_tmp
        {
            get { return _ippon1_1_2_tmp; }
        }

        public int Ippon1_2_1_tmp
        {
            get { return _ippon1_2_1_tmp; }
        }

        public int Ippon1_2_2_tmp
        {
            get { return _ippon1_2_2_tmp; }
        }

        public int Ippon1_3_1_tmp
        {
            get { return _ippon1_3_1_tmp; }
        }

        public int Ippon1_3_2_tmp
        {
            get { return _ippon1_3_2_tmp; }
        }

        public int Ippon2_1_1_tmp
        {
            get { return _ippon2_1_1_tmp; }
        }

        public int Ippon2_1_2_tmp
        {
            get { return _ippon2_1_2_tmp; }
        }

        public int Ippon2_2_1_tmp
        {
            get { return _ippon2_2_1_tmp; }
        }

        public int Ippon2_2_2_tmp
        {
            get { return _ippon2_2_2_tmp; }
        }

        public int Ippon2_3_1_tmp
        {
            get { return _ippon2_3_1_tmp; }
        }

        public int Ippon2_3_2_tmp
        {
            get { return _ippon2_3_2_tmp; }
        }

        public int Waza1_tmp
        {
            get { return _waza1_tmp; }
        }

        public int Waza2_tmp
        {
            get { return _waza2_tmp; }
        }

        public int Shido1_tmp
        {
            get { return _shido1_tmp; }
        }

        public int Shido2_tmp
        {
            get { return _shido2_tmp; }
        }

        public int Chui1_tmp
        {
            get { return _chui1_tmp; }
        }

        public int Chui2_tmp
        {
            get { return _chui2_tmp; }
        }

        /// <summary>
        /// Kinza totals as edited by SetScore, with no pending layer.
        /// </summary>
        public int Kinza1
        {
            get { return _kinza1; }
        }

        public int Kinza2
        {
            get { return _kinza2; }
        }

        /// <summary>
        /// Set when a committed waza is added and cleared by a WazaAri Zero request.
        /// </summary>
        public bool DisplayAver1
        {
            get { return _displayAver1; }
        }

        public bool DisplayAver2
        {
            get { return _displayAver2; }
        }	

        public EtatCombatEnum EtatCombat
        {
            get { return _etatCombat; }
        }

        /// <summary>
        /// Fighter states as last set by SetEtat, read by every outcome method in the class.
        /// </summary>
        public EtatCombattantEnum EtatCombattant1
        {
            get { return _etatCombattant1; }
        }

        public EtatCombattantEnum EtatCombattant2
        {
            get { return _etatCombattant2; }
        }

        /// <summary>
        /// Builds a short string for one grid cell: the cell named by scoreElementModified
        /// (committed plus pending), then the fighter's waza, a dash and the penalty part. Example:
        /// cell 1, waza 2 and shido 1 in state JOUE gives "12-1", and a BLESSE fighter gives
        /// "12-M". Elements other than the six Jujitsu_ippon cells give 0 for the first part.
        /// </summary>
        public string GetScoreRencontre(int judoka, ScoreElementModifiedEnum scoreElementModified)
        {
            return GetIppon(judoka, false, scoreElementModified).ToString() + this.GetWaza(judoka, false) + "-" + GetPenalites(judoka);
        }

        /// <summary>
        /// Answers whether the clock must stop because the combat is settled. Every check can only
        /// set the result to true, so their order does not change the answer.
        /// </summary>
        public bool MustStopTimer()
        {
            bool result = false;

            // JUJITSU: penalty points here include the pending layer, so a pending shido can stop
            // the timer. Example: shido 3 and chui 1 give 3 + 3 = 6, which reaches the threshold.
            if (DialogControleur.DC.GestionCombat.Discipline == CompetitionDisciplineEnum.JUJITSU)
            {
                int pointsPenalites = GetPointsPenalites(1);

                if(pointsPenalites >= 6)
                {
                    result = true;
                }

                pointsPenalites = GetPointsPenalites(2);

                if (pointsPenalites >= 6)
                {
                    result = true;
                }

                // A full ippon needs at least one committed cell in each of the three parts.
                if(IsFullIppon(1) || IsFullIppon(2))
                {
                    result = true;
                }
            }
            else
            {
                // Non-JUJITSU: a committed ippon for either fighter, or a FICTIF fighter, is
                // enough; FICTIF is checked only in this branch.
                if (Ippon1 > 0 || Ippon2 > 0)
                {
                    result = true;
                }

                if(EtatCombattant1 == EtatCombattantEnum.FICTIF || EtatCombattant2 == EtatCombattantEnum.FICTIF)
                {
                    result = true;
                }

                // Same limit rule as GetScore and SetScore: 4, or 6 for the age categories whose
                // remoteId is "B" or "M", read from GestionScoreJujitsu.CateAge. A null category
                // keeps 4.
                int penalitesMax = 4;

                if(DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge != null)
                {
                    if (DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "B" || DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "M")
                    {
                        penalitesMax = 6;
                    }
                }

                // Compares committed penalties with the limit by equality; SetScore's committed
                // add stops at the limit, so a count raised one at a time reaches it exactly.
                if (Penalites1 == penalitesMax || Penalites2 == penalitesMax)
                {
                    result = true;
                }
            }

            // These state checks run for both disciplines, after the discipline-specific ones.
            if (EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE || EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
            {
                result = true;
            }

            if (EtatCombattant1 == EtatCombattantEnum.DEFAITE || EtatCombattant2 == EtatCombattantEnum.DEFAITE)
            {
                result = true;
            }

            if (EtatCombattant1 == EtatCombattantEnum.ABSENT || EtatCombattant2 == EtatCombattantEnum.ABSENT)
            {
                result = true;
            }

            if (EtatCombattant1 == EtatCombattantEnum.BLESSE || EtatCombattant2 == EtatCombattantEnum.BLESSE)
            {
                result = true;
            }

            if (EtatCombattant1 == EtatCombattantEnum.FORFAIT || EtatCombattant2 == EtatCombattantEnum.FORFAIT)
            {
                result = true;
            }

            return result;
        }

        //recupere le score "au format long" ex : 0.B/12 ou 4/16.H
        public string GetScoreCombat()
        {
            // Suffix rules: JOUE adds nothing, DISQUALIFIE and DEFAITE add ".H", and any other
            // state adds a dot and the first letter of its enum name. So BLESSE gives ".B", ABSENT
            // ".A", and both FORFAIT and FICTIF ".F". The numbers come from GetScore, so a team
            // competition shows "0/0" plus any suffixes.
            string res = "";
                

            res = GetScore(1).ToString();
            if (this.EtatCombattant1 != EtatCombattantEnum.JOUE)
            {
                if (EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE)
                {
                    res += ".H";
                }
                else if (EtatCombattant1 == EtatCombattantEnum.DEFAITE)
                {
                    res += ".H";
                }
                else
                {
                    // Substring(0, 1) takes the first character of the state's name as given by
                    // ToString.
                    res += "." + this.EtatCombattant1.ToString().Substring(0, 1);
                }
            }

            res += "/" + GetScore(2).ToString();
            if (this.EtatCombattant2 != EtatCombattantEnum.JOUE)
            {
                if (EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
                {
                    res += ".H";
                }
                else if (EtatCombattant2 == EtatCombattantEnum.DEFAITE)
                {
                    res += ".H";
                }
                else
                {
                    res += "." + this.EtatCombattant2.ToString().Substring(0, 1);
                }
            }
            
            return res;
        }

        /// <summary>
        /// Returns one fighter's total. Each model first builds a weighted sum, then runs a list of
        /// overrides in which the last matching block wins. The order of the if blocks therefore
        /// decides which outcome prevails when several apply.
        /// </summary>
        public int GetScore(int judoka)
        {

            // In a team competition the method returns 0 for every fighter, and the winner logic
            // then falls through to its tie-breaks.
            if (!DialogControleur.DC.IsCompetitionEquipe())
            {

                int v = 0;


                // JUJITSU sum: column 1 cells ×2, column 2 cells ×3, own waza ×1, opponent's shido
                // ×1 and opponent's chui ×3, all committed. Example for fighter 1: Ippon1_1_1 = 1,
                // Ippon1_2_2 = 1, Waza1 = 2, Shido2 = 1 and Chui2 = 1 give 2 + 3 + 2 + 1 + 3 = 11.
                if (DialogControleur.DC.GestionCombat.Discipline == CompetitionDisciplineEnum.JUJITSU)
                {
                    // SCORE
                    v += judoka == 1 ? this.Ippon1_1_1 * 2 : this.Ippon2_1_1 * 2;
                    v += judoka == 1 ? this.Ippon1_1_2 * 3 : this.Ippon2_1_2 * 3;
                    v += judoka == 1 ? this.Ippon1_2_1 * 2 : this.Ippon2_2_1 * 2;
                    v += judoka == 1 ? this.Ippon1_2_2 * 3 : this.Ippon2_2_2 * 3;
                    v += judoka == 1 ? this.Ippon1_3_1 * 2 : this.Ippon2_3_1 * 2;
                    v += judoka == 1 ? this.Ippon1_3_2 * 3 : this.Ippon2_3_2 * 3;
                    v += judoka == 1 ? this.Waza1 : this.Waza2;
                    // Penalties feed the other fighter's score, which is why fighter 1 reads
                    // Shido2 and Chui2.
                    v += judoka == 1 ? this.Shido2 : this.Shido1;
                    v += judoka == 1 ? this.Chui2 * 3 : this.Chui1 * 3;

                    // Overrides set 0 for a loss and 50 for a win, and later blocks overwrite
                    // earlier ones. So full ippon outranks penalties, disqualification and defeat,
                    // and absence, injury and forfeit outrank full ippon. Within each pair the
                    // opponent's condition is tested second, so it decides when both fighters meet
                    // the same condition.
                    if (judoka == 1)
                    {
                        // PENALISE
                        int pointsPenalites = GetPointsPenalites(1);

                        if (pointsPenalites >= 6)
                        {
                            v = 0;
                        }

                        pointsPenalites = GetPointsPenalites(2);

                        if (pointsPenalites >= 6)
                        {
                            v = 50;
                        }

                        // Disqualification replaces any penalty result above; this fighter gets 0
                        // and the opponent's disqualification gives 50.
                        if (this.EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 50;
                        }

                        // DEFAITE follows the same pattern as DISQUALIFIE and sits later in the
                        // list, so it wins over it when both apply.
                        if (this.EtatCombattant1 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 50;
                        }

                        // A full ippon, three parts each with a cell, replaces all the penalty and
                        // disqualification outcomes before it.
                        if (IsFullIppon(1))
                        {
                            v = 50;
                        }

                        // If both fighters have a full ippon this block runs last, so fighter 1
                        // ends at 0.
                        if (IsFullIppon(2))
                        {
                            v = 0;
                        }



                        // ABSENT, BLESSE and FORFAIT come last and so override even a full ippon;
                        // FORFAIT, being the final pair, has the last word.
                        if (this.EtatCombattant1 == EtatCombattantEnum.ABSENT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.ABSENT)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.BLESSE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.BLESSE)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 50;
                        }

                        // /PENALISE
                    }
                    else if (judoka == 2)
                    {
                        // PENALISE
                        int pointsPenalites = GetPointsPenalites(2);

                        // Mirror of fighter 1's list with the roles swapped and the blocks in the
                        // same order; own conditions give 0 and the opponent's give 50.
                        if (pointsPenalites >= 6)
                        {
                            v = 0;
                        }

                        pointsPenalites = GetPointsPenalites(1);

                        if (pointsPenalites >= 6)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 50;
                        }

                        // Fighter 2's full ippon is tested before fighter 1's, so when both are
                        // full fighter 2 ends at 0, like fighter 1 in its own list.
                        if (IsFullIppon(2))
                        {
                            v = 50;
                        }

                        if (IsFullIppon(1))
                        {
                            v = 0;
                        }


                        if (this.EtatCombattant2 == EtatCombattantEnum.ABSENT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.ABSENT)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.BLESSE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.BLESSE)
                        {
                            v = 50;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 50;
                        }

                        // /PENALISE

                    }
                }
                else
                {
                    //SCORE
                    v += judoka == 1 ? _points2_1 * 2 : _points2_2 * 2;
                    // Non-JUJITSU sum: 2, 3 and 4 points per committed action, the 2-point line
                    // sitting just above. Example: Points2_1 = 1 and Points3_1 = 2 give 2 + 6 = 8
                    // for fighter 1.
                    v += judoka == 1 ? _points3_1 * 3 : _points3_2 * 3;
                    v += judoka == 1 ? _points4_1 * 4 : _points4_2 * 4;

                    // Penalty limit shared with MustStopTimer and SetScore: 4 by default, 6 when
                    // the age category's remoteId is "B" or "M", and 4 if no category is set.
                    int penalitesMax = 4;

                    if(DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge != null)
                    {
                        if (DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "B" || DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "M")
                        {
                            penalitesMax = 6;
                        }
                    }

                    if (judoka == 1)
                    {

                        // Bonus from the opponent's penalties, pending included. With limit 4,
                        // exactly 3 penalties add 2. With limit 6, 4 penalties add 2 and 5 or more
                        // add 4. Example: limit 6 and opponent at 5 gives 8 + 2 + 2 = 12; at the
                        // limit itself the override further down replaces the total anyway.
                        if(penalitesMax == 4)
                        {
                            if (this.GetPenalitesNeWaza(2) == 3)
                            {
                                v += 2;
                            }
                        } 
                        else
                        {
                            if (this.GetPenalitesNeWaza(2) >= 4)
                            {
                                v += 2;
                            }

                            if (this.GetPenalitesNeWaza(2) >= 5)
                            {
                                v += 2;
                            }
                        }
                        


                        // Ippon overrides: own ippon gives 100, then the opponent's gives 0, so
                        // when both have one this fighter gets 0.
                        if ( this.Ippon1 > 0)
                        {
                            v = 100;
                        }
                        if (this.Ippon2 > 0)
                        {
                            v = 0;
                        }

                        // Committed penalties at or above the limit come after ippon and replace
                        // it: own gives 0, the opponent's gives 100.
                        if (this.Penalites1 >= penalitesMax)
                        {
                            v = 0;
                        }
                        if (this.Penalites2 >= penalitesMax)
                        {
                            v = 100;
                        }



                        // State overrides come last, in the order DISQUALIFIE, DEFAITE, ABSENT,
                        // BLESSE, FORFAIT, each with the fighter's own state first and the
                        // opponent's second.
                        if (this.EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 0;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 100;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 0;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 100;
                        }



                        if (this.EtatCombattant1 == EtatCombattantEnum.ABSENT)
                        {
                            v = 0;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.ABSENT)
                        {
                            v = 100;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.BLESSE)
                        {
                            v = 0;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.BLESSE)
                        {
                            v = 100;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 0;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 100;
                        }
                    }
                    else if (judoka == 2)
                    {

                        // Mirror of fighter 1's bonus, reading fighter 1's penalties with the same
                        // limit-dependent thresholds.
                        if (penalitesMax == 4)
                        {
                            if (this.GetPenalitesNeWaza(1) == 3)
                            {
                                v += 2;
                            }
                        }
                        else
                        {
                            if (this.GetPenalitesNeWaza(1) >= 4)
                            {
                                v += 2;
                            }

                            if (this.GetPenalitesNeWaza(1) >= 5)
                            {
                                v += 2;
                            }
                        }


                        // Same override order as fighter 1: own ippon 100, then opponent ippon 0,
                        // then penalties, then states.
                        if (this.Ippon2 > 0)
                        {
                            v = 100;
                        }
                        if (this.Ippon1 > 0)
                        {
                            v = 0;
                        }

                        if (this.Penalites2 >= penalitesMax)
                        {
                            v = 0;
                        }
                        if (this.Penalites1 >= penalitesMax)
                        {
                            v = 100;
                        }



                        if (this.EtatCombattant2 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.DISQUALIFIE)
                        {
                            v = 100;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.DEFAITE)
                        {
                            v = 100;
                        }



                        if (this.EtatCombattant2 == EtatCombattantEnum.ABSENT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.ABSENT)
                        {
                            v = 100;
                        }

                        if (this.EtatCombattant2 == EtatCombattantEnum.BLESSE)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.BLESSE)
                        {
                            v = 100;
                        }
                        if (this.EtatCombattant2 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 0;
                        }

                        if (this.EtatCombattant1 == EtatCombattantEnum.FORFAIT)
                        {
                            v = 100;
                        }
                    }
                }



                return v;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// True when each of the fighter's three parts has at least one committed cell above zero,
        /// in either column. Example: cells 1_1, 2_2 and 3_1 set gives true, while cells 1_1 and
        /// 1_2 only give false. Other judoka values give false.
        /// </summary>
        public bool IsFullIppon(int judoka)
        {
            bool result = false;

            if (judoka == 1)
            {
                if ((_ippon1_1_1 > 0 || _ippon1_1_2 > 0) && (_ippon1_2_1 > 0 || _ippon1_2_2 > 0) && (_ippon1_3_1 > 0 || _ippon1_3_2 > 0))
                {
                    result = true;
                }
            }
            else if (judoka == 2)
            {
                if ((_ippon2_1_1 > 0 || _ippon2_1_2 > 0) && (_ippon2_2_1 > 0 || _ippon2_2_2 > 0) && (_ippon2_3_1 > 0 || _ippon2_3_2 > 0))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts how many of the three parts have at least one committed cell above zero, from 0
        /// to 3. getVainqueurJujitsu uses it as the first tie-break after the score.
        /// </summary>
        public int NbPartiesValides(int judoka)
        {
            int result = 0;

            if (judoka == 1)
            {
                if (_ippon1_1_1 > 0 || _ippon1_1_2 > 0)
                {
                    result++;
                }

                if (_ippon1_2_1 > 0 || _ippon1_2_2 > 0)
                {
                    result++;
                }

                if (_ippon1_3_1 > 0 || _ippon1_3_2 > 0)
                {
                    result++;
                }
            }
            else if (judoka == 2)
            {
                if (_ippon2_1_1 > 0 || _ippon2_1_2 > 0)
                {
                    result++;
                }

                if (_ippon2_2_1 > 0 || _ippon2_2_2 > 0)
                {
                    result++;
                }

                if (_ippon2_3_1 > 0 || _ippon2_3_2 > 0)
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Sums all six committed cells, so two entries in one part count twice here but once in
        /// NbPartiesValides; getVainqueurJujitsu uses it as the second tie-break.
        /// </summary>
        public int NbIppons(int judoka)
        {
            int result = 0;

            if (judoka == 1)
            {
                result += _ippon1_1_1 + _ippon1_1_2;
                result += _ippon1_2_1 + _ippon1_2_2;
                result += _ippon1_3_1 + _ippon1_3_2;
            }
            else if (judoka == 2)
            {
                result += _ippon2_1_1 + _ippon2_1_2;
                result += _ippon2_2_1 + _ippon2_2_2;
                result += _ippon2_3_1 + _ippon2_3_2;
            }

            return result;
        }

        /// <summary>
        /// Committed penalty points only, shido plus 3 per chui. The winner logic uses this, while
        /// MustStopTimer and GetScore use GetPointsPenalites, which adds the pending layer.
        /// </summary>
        public int GetPointsPenalitesCombat(int judoka)
        {
            int result = 0;

            if (judoka == 1)
            {
                result += Shido1 + (Chui1 * 3);
            }
            else if (judoka == 2)
            {
                result += Shido2 + (Chui2 * 3);
            }

            return result;
        }

        /// <summary>
        /// Penalty part of GetScoreRencontre. ABSENT, BLESSE, FORFAIT, DISQUALIFIE and DEFAITE give
        /// the letters A, M, F, H and X. Any other state gives the shido count with pending shido
        /// included; chui is not shown.
        /// </summary>
        private string GetPenalites(int judoka)
        {
            string result = "";

            EtatCombattantEnum etat = judoka == 1 ? this._etatCombattant1 : this._etatCombattant2;

            switch (etat)
            {
                case EtatCombattantEnum.ABSENT:
                    result = result += "A";
                    break;
                case EtatCombattantEnum.BLESSE:
                    result += "M";
                    break;
                case EtatCombattantEnum.FORFAIT:
                    result += "F";
                    break;
                case EtatCombattantEnum.DISQUALIFIE:
                    result += "H";
                    break;
                case EtatCombattantEnum.DEFAITE:
                    result += "X";
                    break;
                default:
                    result += GetShido(judoka).ToString();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Value of one grid cell, committed plus pending. The enum member
        /// Jujitsu_ippon&lt;part&gt;_&lt;column&gt; selects the field
        /// _ippon&lt;judoka&gt;_&lt;part&gt;_&lt;column&gt;, and any other element or judoka gives
        /// 0.
        /// </summary>
        public int GetIppon(int judoka, bool affichage, ScoreElementModifiedEnum scoreElementModified)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    switch (scoreElementModified)
                    {
                        case ScoreElementModifiedEnum.Jujitsu_ippon1_1:
                            result += _ippon1_1_1;
                            result += _ippon1_1_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon1_2:
                            result += _ippon1_1_2;
                            result += _ippon1_1_2_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon2_1:
                            result += _ippon1_2_1;
                            result += _ippon1_2_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon2_2:
                            result += _ippon1_2_2;
                            result += _ippon1_2_2_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon3_1:
                            result += _ippon1_3_1;
                            result += _ippon1_3_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon3_2:
                            result += _ippon1_3_2;
                            result += _ippon1_3_2_tmp;
                            break;
                    }
                    break;
                case 2:
                    switch (scoreElementModified)
                    {
                        case ScoreElementModifiedEnum.Jujitsu_ippon1_1:
                            result += _ippon2_1_1;
                            result += _ippon2_1_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon1_2:
                            result += _ippon2_1_2;
                            result += _ippon2_1_2_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon2_1:
                            result += _ippon2_2_1;
                            result += _ippon2_2_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon2_2:
                            result += _ippon2_2_2;
                            result += _ippon2_2_2_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon3_1:
                            result += _ippon2_3_1;
                            result += _ippon2_3_1_tmp;
                            break;
                        case ScoreElementModifiedEnum.Jujitsu_ippon3_2:
                            result += _ippon2_3_2;
                            result += _ippon2_3_2_tmp;
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Committed plus pending waza of one fighter, 0 for any other judoka value.
        /// </summary>
        public int GetWaza(int judoka, bool affichage)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _waza1;
                    result += _waza1_tmp;
                    break;
                case 2:
                    result += _waza2;
                    result += _waza2_tmp;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Committed plus pending shido; GetPenalites shows this number when the fighter's state
        /// has no letter.
        /// </summary>
        public int GetShido(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _shido1;
                    result += _shido1_tmp;
                    break;
                case 2:
                    result += _shido2;
                    result += _shido2_tmp;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Committed plus pending chui, 0 for any other judoka value.
        /// </summary>
        public int GetChui(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _chui1;
                    result += _chui1_tmp;
                    break;
                case 2:
                    result += _chui2;
                    result += _chui2_tmp;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Penalty points over both layers, shido plus 3 per chui. Example: committed shido 2 and
        /// pending chui 1 give 2 + 3 = 5, one short of the threshold of 6 used by GetScore and
        /// MustStopTimer.
        /// </summary>
        public int GetPointsPenalites(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _shido1 + (_chui1 * 3);
                    result += _shido1_tmp + (_chui1_tmp * 3);
                    break;
                case 2:
                    result += _shido2 + (_chui2 * 3);
                    result += _shido2_tmp + (_chui2_tmp * 3);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Committed plus pending advantages; HasGoldenScore starts from this before adding the
        /// penalty bonus.
        /// </summary>
        public int GetAvantages(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _avantages1;
                    result += _avantages1_tmp;
                    break;
                case 2:
                    result += _avantages2;
                    result += _avantages2_tmp;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// Committed plus pending 2-point actions of one fighter, 0 for any other judoka value.
        /// </summary>
        public int GetPoints2(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _points2_1;
                    result += _points2_1_tmp;
                    break;
                case 2:
                    result += _points2_2;
                    result += _points2_2_tmp;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// Committed plus pending 3-point actions of one fighter.
        /// </summary>
        public int GetPoints3(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _points3_1;
                    result += _points3_1_tmp;
                    break;
                case 2:
                    result += _points3_2;
                    result += _points3_2_tmp;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// Committed plus pending 4-point actions of one fighter.
        /// </summary>
        public int GetPoints4(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _points4_1;
                    result += _points4_1_tmp;
                    break;
                case 2:
                    result += _points4_2;
                    result += _points4_2_tmp;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// This overload reads the non-JUJITSU ippon counter and its pending twin, not the grid
        /// cells.
        /// </summary>
        public int GetIppon(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _ippon1;
                    result += _ippon1_tmp;
                    break;
                case 2:
                    result += _ippon2;
                    result += _ippon2_tmp;
                    break;
            }

            return result; 
        }

        /// <summary>
        /// Non-JUJITSU penalty count over both layers. GetScore and HasGoldenScore read it for the
        /// opponent's bonus points and advantages.
        /// </summary>
        public int GetPenalitesNeWaza(int judoka)
        {
            int result = 0;

            switch (judoka)
            {
                case 1:
                    result += _penalites1;
                    result += _penalites1_tmp;
                    break;
                case 2:
                    result += _penalites2;
                    result += _penalites2_tmp;
                    break;
            }

            return result; 
        }	
        #endregion
        #region Set
        /// <summary>
        /// Sets one fighter's state; a judoka other than 1 or 2 changes nothing but still triggers
        /// a push. BLESSE sends a medical notice for that fighter instead of a score update, and
        /// every other state pushes the team or individual score.
        /// </summary>
        public void SetEtat(EtatCombattantEnum etat, int judoka)
        {
            if (judoka == 1)
            {
                _etatCombattant1 = etat;

            }
            else if (judoka == 2)
            {
                _etatCombattant2 = etat;
                
            }

            //Envoie a judotv 
            if (etat == EtatCombattantEnum.BLESSE)
            {
                DialogControleur.DC.GestionJudoTV.EnvoieMedical(judoka);
            }
            else
            {
                if (DialogControleur.DC.IsCompetitionEquipe())
                {
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreEquipe();
                }
                else
                {
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreIndividuel();
                }
            }
        }

        /// <summary>
        /// Central mutator: element picks the counter, judoka the fighter, type Add or Substract
        /// (and Zero for WazaAri), and tmp chooses the pending layer. Subtracts never go below
        /// zero. Except for shido, a subtract with tmp true whose pending counter is already 0
        /// lowers the committed counter instead, because the else branch tests only the committed
        /// value.
        /// </summary>
        public void SetScore(int judoka, ScoreElementModifiedEnum element, ScoreModifiedTypeEnum type, bool tmp)
        {
            // judoka 0 leaves with no change and no push. Other values outside 1 and 2 match no
            // inner case, and with tmp false they still push.
            if (judoka == 0)
            {
                return;
            }
            switch (element)
            {
                // ippon 1_1 //
                case ScoreElementModifiedEnum.Jujitsu_ippon1_1:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending grid cells stop at 1: 0 becomes 1 and 1 stays 1.
                                    _ippon1_1_1_tmp = _ippon1_1_1_tmp < 1 ? _ippon1_1_1_tmp + 1 : _ippon1_1_1_tmp;
                                }
                                else
                                {
                                    // Committed grid cells have no cap; GetScore multiplies each
                                    // entry by its column weight, here 2.
                                    _ippon1_1_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                // The pending counter is lowered when tmp is set and it holds
                                // something; otherwise the committed cell is lowered if above
                                // zero.
                                if (tmp && this.Ippon1_1_1_tmp > 0)
                                {
                                    _ippon1_1_1_tmp--;
                                }
                                else if (this.Ippon1_1_1 > 0)
                                {
                                    _ippon1_1_1--;
                                }
                            }

                            break;
                        case 2:
                            // Fighter 2 uses the same rules on its own cell _ippon2_1_1 and its
                            // pending twin.
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_1_1_tmp = _ippon2_1_1_tmp < 1 ? _ippon2_1_1_tmp + 1 : _ippon2_1_1_tmp;
                                }
                                else
                                {
                                    _ippon2_1_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_1_1_tmp > 0)
                                {
                                    _ippon2_1_1_tmp--;
                                }
                                else if (this.Ippon2_1_1 > 0)
                                {
                                    _ippon2_1_1--;
                                }
                            }
                            break;
                    }
                    break;

                // ippon 1_2 //
                case ScoreElementModifiedEnum.Jujitsu_ippon1_2:
                    // Column 2 of part 1, weighted 3 in GetScore, with the same pending cap of 1
                    // and committed add without cap.
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon1_1_2_tmp = _ippon1_1_2_tmp < 1 ? _ippon1_1_2_tmp + 1 : _ippon1_1_2_tmp;
                                }
                                else
                                {
                                    _ippon1_1_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_1_2_tmp > 0)
                                {
                                    _ippon1_1_2_tmp--;
                                }
                                else if (this.Ippon1_1_2 > 0)
                                {
                                    _ippon1_1_2--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_1_2_tmp = _ippon2_1_2_tmp < 1 ? _ippon2_1_2_tmp + 1 : _ippon2_1_2_tmp;
                                }
                                else
                                {
                                    _ippon2_1_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_1_2_tmp > 0)
                                {
                                    _ippon2_1_2_tmp--;
                                }
                                else if (this.Ippon2_1_2 > 0)
                                {
                                    _ippon2_1_2--;
                                }
                            }
                            break;
                    }
                    break;

                // ippon 2_1 //
                case ScoreElementModifiedEnum.Jujitsu_ippon2_1:
                    // Part 2, column 1, weighted 2; same add and subtract rules as part 1.
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon1_2_1_tmp = _ippon1_2_1_tmp < 1 ? _ippon1_2_1_tmp + 1 : _ippon1_2_1_tmp;
                                }
                                else
                                {
                                    _ippon1_2_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_2_1_tmp > 0)
                                {
                                    _ippon1_2_1_tmp--;
                                }
                                else if (this.Ippon1_2_1 > 0)
                                {
                                    _ippon1_2_1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_2_1_tmp = _ippon2_2_1_tmp < 1 ? _ippon2_2_1_tmp + 1 : _ippon2_2_1_tmp;
                                }
                                else
                                {
                                    _ippon2_2_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_2_1_tmp > 0)
                                {
                                    _ippon2_2_1_tmp--;
                                }
                                else if (this.Ippon2_2_1 > 0)
                                {
                                    _ippon2_2_1--;
                                }
                            }
                            break;
                    }
                    break;

                // ippon 2_2 //
                case ScoreElementModifiedEnum.Jujitsu_ippon2_2:
                    // Part 2, column 2, weighted 3; same add and subtract rules.
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon1_2_2_tmp = _ippon1_2_2_tmp < 1 ? _ippon1_2_2_tmp + 1 : _ippon1_2_2_tmp;
                                }
                                else
                                {
                                    _ippon1_2_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_2_2_tmp > 0)
                                {
                                    _ippon1_2_2_tmp--;
                                }
                                else if (this.Ippon1_2_2 > 0)
                                {
                                    _ippon1_2_2--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_2_2_tmp = _ippon2_2_2_tmp < 1 ? _ippon2_2_2_tmp + 1 : _ippon2_2_2_tmp;
                                }
                                else
                                {
                                    _ippon2_2_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_2_2_tmp > 0)
                                {
                                    _ippon2_2_2_tmp--;
                                }
                                else if (this.Ippon2_2_2 > 0)
                                {
                                    _ippon2_2_2--;
                                }
                            }
                            break;
                    }
                    break;

                // ippon 3_1 //
                case ScoreElementModifiedEnum.Jujitsu_ippon3_1:
                    // Part 3, column 1, weighted 2; same add and subtract rules.
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon1_3_1_tmp = _ippon1_3_1_tmp < 1 ? _ippon1_3_1_tmp + 1 : _ippon1_3_1_tmp;
                                }
                                else
                                {
                                    _ippon1_3_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_3_1_tmp > 0)
                                {
                                    _ippon1_3_1_tmp--;
                                }
                                else if (this.Ippon1_3_1 > 0)
                                {
                                    _ippon1_3_1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_3_1_tmp = _ippon2_3_1_tmp < 1 ? _ippon2_3_1_tmp + 1 : _ippon2_3_1_tmp;
                                }
                                else
                                {
                                    _ippon2_3_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_3_1_tmp > 0)
                                {
                                    _ippon2_3_1_tmp--;
                                }
                                else if (this.Ippon2_3_1 > 0)
                                {
                                    _ippon2_3_1--;
                                }
                            }
                            break;
                    }
                    break;

                // ippon 3_2 //
                case ScoreElementModifiedEnum.Jujitsu_ippon3_2:
                    // Part 3, column 2, weighted 3. Subtract follows the same rules as the other
                    // cells.
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // This pending cell increments without the cap of 1 applied to
                                    // the other five pending cells.
                                    _ippon1_3_2_tmp++;
                                }
                                else
                                {
                                    _ippon1_3_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_3_2_tmp > 0)
                                {
                                    _ippon1_3_2_tmp--;
                                }
                                else if (this.Ippon1_3_2 > 0)
                                {
                                    _ippon1_3_2--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_3_2_tmp++;
                                }
                                else
                                {
                                    _ippon2_3_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_3_2_tmp > 0)
                                {
                                    _ippon2_3_2_tmp--;
                                }
                                else if (this.Ippon2_3_2 > 0)
                                {
                                    _ippon2_3_2--;
                                }
                            }
                            break;
                    }
                    break;
                

                // waza-ari //
                case ScoreElementModifiedEnum.WazaAri:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending waza increments without a cap and leaves
                                    // _displayAver1 unchanged.
                                    _waza1_tmp ++;
                                }
                                else
                                {
                                    // A committed waza adds 1 to this fighter's JUJITSU score in
                                    // GetScore.
                                    _waza1++;

                                    // AVERT
                                    _displayAver1 = true;
                                    // /AVERT
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Waza1_tmp > 0)
                                {
                                    _waza1_tmp--;
                                }
                                else if (this.Waza1 > 0)
                                {
                                    _waza1--;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                // Zero sets the waza count to 2 and clears the six grid cells of
                                // the same layer. That layer is the pending one if tmp is true and
                                // a pending waza exists, otherwise the committed one if a
                                // committed waza exists. With no waza in either, no counter
                                // changes, and the display flag is lowered in every case. Example:
                                // Waza1 = 1 and Ippon1_1_1 = 1 go from a score of 1 + 2 = 3 to 2.
                                if (tmp && this.Waza1_tmp > 0)
                                {
                                    _waza1_tmp = 2;

                                    _ippon1_1_1_tmp = 0;
                                    _ippon1_1_2_tmp = 0;
                                    _ippon1_2_1_tmp = 0;
                                    _ippon1_2_2_tmp = 0;
                                    _ippon1_3_1_tmp = 0;
                                    _ippon1_3_2_tmp = 0;
                                }
                                else if (this.Waza1 > 0)
                                {
                                    _waza1 = 2;

                                    _ippon1_1_1 = 0;
                                    _ippon1_1_2 = 0;
                                    _ippon1_2_1 = 0;
                                    _ippon1_2_2 = 0;
                                    _ippon1_3_1 = 0;
                                    _ippon1_3_2 = 0;
                                }

                                // AVERT
                                _displayAver1 = false;
                                // /AVERT
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _waza2_tmp ++;
                                }
                                else
                                {
                                    _waza2++;

                                    // AVERT
                                    _displayAver2 = true;
                                    // /AVERT
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (tmp && this.Waza2_tmp > 0)
                                {
                                    _waza2_tmp--;
                                }
                                else if (this.Waza2 > 0)
                                {
                                    _waza2--;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                // Same Zero handling for fighter 2's waza, grid cells and display
                                // flag.
                                if (tmp && this.Waza2_tmp > 0)
                                {
                                    _waza2_tmp = 2;

                                    _ippon2_1_1_tmp = 0;
                                    _ippon2_1_2_tmp = 0;
                                    _ippon2_2_1_tmp = 0;
                                    _ippon2_2_2_tmp = 0;
                                    _ippon2_3_1_tmp = 0;
                                    _ippon2_3_2_tmp = 0;
                                }
                                else if (this.Waza2 > 0)
                                {
                                    _waza2 = 2;

                                    _ippon2_1_1 = 0;
                                    _ippon2_1_2 = 0;
                                    _ippon2_2_1 = 0;
                                    _ippon2_2_2 = 0;
                                    _ippon2_3_1 = 0;
                                    _ippon2_3_2 = 0;
                                }

                                // AVERT
                                _displayAver2 = false;
                                // /AVERT
                            }
                            break;
                    }
                    break;



                // shido //
                case ScoreElementModifiedEnum.Shido:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Shido stops at 6 in both layers; 6 penalty points is the
                                    // JUJITSU threshold even without a chui.
                                    _shido1_tmp = _shido1_tmp < 6 ? _shido1_tmp + 1 : _shido1_tmp;
                                }
                                else
                                {
                                    _shido1 = _shido1 < 6 ? _shido1 + 1 : _shido1;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && (tmp ? this.Shido1_tmp > 0 : this.Shido1 > 0)) //enleve 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Reached only when the chosen layer is above zero, since that
                                    // test is part of the else-if condition. So a pending shido
                                    // subtract never falls back to the committed count, unlike the
                                    // other counters.
                                    _shido1_tmp--;
                                }
                                else
                                {
                                    _shido1--;
                                }
                            }


                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Fighter 2's shido has the same cap of 6 in both layers and
                                    // the same layer-specific subtract.
                                    _shido2_tmp = _shido2_tmp < 6 ? _shido2_tmp + 1 : _shido2_tmp;
                                }
                                else
                                {
                                    _shido2 = _shido2 < 6 ? _shido2 + 1 : _shido2;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && (tmp ? this.Shido2_tmp > 0 : this.Shido2 > 0)) //enleve 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _shido2_tmp--;
                                }
                                else
                                {
                                    _shido2--;
                                }
                            }
                            break;
                    }
                    break;

                // chui //
                case ScoreElementModifiedEnum.Chui:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending chui increments without a cap; each adds 3 to the
                                    // fighter's pending penalty points.
                                    _chui1_tmp ++;
                                }
                                else
                                {
                                    _chui1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                // Same fallback as the grid cells: with no pending chui, a pending
                                // subtract lowers the committed chui.
                                if (tmp && this.Chui1_tmp > 0)
                                {
                                    _chui1_tmp--;
                                }
                                else if (this.Chui1 > 0)
                                {
                                    _chui1--;
                                }
                            }


                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _chui2_tmp ++;
                                }
                                else
                                {
                                    _chui2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (tmp && this.Chui2_tmp > 0)
                                {
                                    _chui2_tmp--;
                                }
                                else if (this.Chui2 > 0)
                                {
                                    _chui2--;
                                }
                            }

                            break;
                    }
                    break;

                // kinza //
                case ScoreElementModifiedEnum.Kinza:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // Kinza ignores tmp and always edits the in-memory count, which
                                // has no pending twin.
                                _kinza1 ++;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && this.Kinza1 > 0) //enleve 1
                            {
                                _kinza1--;
                            }


                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                _kinza2 ++;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && this.Kinza2 > 0)
                            {
                                _kinza2--;
                            }
                            break;
                    }
                    break;


                
                // AVANTAGES //
                case ScoreElementModifiedEnum.Jujitsu_avantages:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending advantages stop at 1, while committed ones have no
                                    // cap.
                                    _avantages1_tmp = _avantages1_tmp < 1 ? _avantages1_tmp + 1 : _avantages1_tmp;
                                }
                                else
                                {
                                    _avantages1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Avantages1_tmp > 0)
                                {
                                    _avantages1_tmp--;
                                }
                                else if (this.Avantages1 > 0)
                                {
                                    _avantages1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _avantages2_tmp = _avantages2_tmp < 1 ? _avantages2_tmp + 1 : _avantages2_tmp;
                                }
                                else
                                {
                                    _avantages2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Avantages2_tmp > 0)
                                {
                                    _avantages2_tmp--;
                                }
                                else if (this.Avantages2 > 0)
                                {
                                    _avantages2--;
                                }
                            }
                            break;
                    }
                    break;

                    // 2 points //
                case ScoreElementModifiedEnum.Jujitsu_points2:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending 2-point actions stop at 1, while committed ones have
                                    // no cap; the 3- and 4-point cases below follow the same
                                    // pattern.
                                    _points2_1_tmp = _points2_1_tmp < 1 ? _points2_1_tmp + 1 : _points2_1_tmp;
                                }
                                else
                                {
                                    _points2_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points2_1_tmp > 0)
                                {
                                    _points2_1_tmp--;
                                }
                                else if (this.Points2_1 > 0)
                                {
                                    _points2_1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _points2_2_tmp = _points2_2_tmp < 1 ? _points2_2_tmp + 1 : _points2_2_tmp;
                                }
                                else
                                {
                                    _points2_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points2_2_tmp > 0)
                                {
                                    _points2_2_tmp--;
                                }
                                else if (this.Points2_2 > 0)
                                {
                                    _points2_2--;
                                }
                            }
                            break;
                    }
                    break;

                    // 3 points //
                case ScoreElementModifiedEnum.Jujitsu_points3:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending 3-point actions stop at 1 too; each committed one
                                    // adds 3 to the fighter's total.
                                    _points3_1_tmp = _points3_1_tmp < 1 ? _points3_1_tmp + 1 : _points3_1_tmp;
                                }
                                else
                                {
                                    _points3_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points3_1_tmp > 0)
                                {
                                    _points3_1_tmp--;
                                }
                                else if (this.Points3_1 > 0)
                                {
                                    _points3_1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _points3_2_tmp = _points3_2_tmp < 1 ? _points3_2_tmp + 1 : _points3_2_tmp;
                                }
                                else
                                {
                                    _points3_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points3_2_tmp > 0)
                                {
                                    _points3_2_tmp--;
                                }
                                else if (this.Points3_2 > 0)
                                {
                                    _points3_2--;
                                }
                            }
                            break;
                    }
                    break;

                    // 4 points //
                case ScoreElementModifiedEnum.Jujitsu_points4:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending 4-point actions stop at 1 too; each committed one
                                    // adds 4 to the fighter's total.
                                    _points4_1_tmp = _points4_1_tmp < 1 ? _points4_1_tmp + 1 : _points4_1_tmp;
                                }
                                else
                                {
                                    _points4_1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points4_1_tmp > 0)
                                {
                                    _points4_1_tmp--;
                                }
                                else if (this.Points4_1 > 0)
                                {
                                    _points4_1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _points4_2_tmp = _points4_2_tmp < 1 ? _points4_2_tmp + 1 : _points4_2_tmp;
                                }
                                else
                                {
                                    _points4_2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Points4_2_tmp > 0)
                                {
                                    _points4_2_tmp--;
                                }
                                else if (this.Points4_2 > 0)
                                {
                                    _points4_2--;
                                }
                            }
                            break;
                    }
                    break;

                    // ippon //
                case ScoreElementModifiedEnum.Jujitsu_ippon:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Both layers of the non-JUJITSU ippon stop at 1, since one
                                    // ippon already decides the combat.
                                    _ippon1_tmp = _ippon1_tmp < 1 ? _ippon1_tmp + 1 : _ippon1_tmp;
                                }
                                else
                                {
                                    _ippon1 = _ippon1 < 1 ? _ippon1 + 1 : _ippon1;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon1_tmp > 0)
                                {
                                    _ippon1_tmp--;
                                }
                                else if (this.Ippon1 > 0)
                                {
                                    _ippon1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _ippon2_tmp = _ippon2_tmp < 1 ? _ippon2_tmp + 1 : _ippon2_tmp;
                                }
                                else
                                {
                                    _ippon2 = _ippon2 < 1 ? _ippon2 + 1 : _ippon2;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Ippon2_tmp > 0)
                                {
                                    _ippon2_tmp--;
                                }
                                else if (this.Ippon2 > 0)
                                {
                                    _ippon2--;
                                }
                            }
                            break;
                    }
                    break;

                    // penalites //
                case ScoreElementModifiedEnum.Jujitsu_penalites:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    // Pending penalties stop at 1, whatever the limit.
                                    _penalites1_tmp = _penalites1_tmp < 1 ? _penalites1_tmp + 1 : _penalites1_tmp;
                                }
                                else
                                {
                                    // The committed penalty count stops at the limit, 4 or 6 by
                                    // age category. Example: with remoteId "M", 5 becomes 6, and a
                                    // further add leaves 6.
                                    int penalitesMax = 4;

                                    if(DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge != null)
                                    {
                                        if (DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "B" || DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "M")
                                        {
                                            penalitesMax = 6;
                                        }
                                    }

                                    _penalites1 = _penalites1 < penalitesMax ? _penalites1 + 1 : _penalites1;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Penalites1_tmp > 0)
                                {
                                    _penalites1_tmp--;
                                }
                                else if (this.Penalites1 > 0)
                                {
                                    _penalites1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add) //ajoute 1
                            {
                                // gestion temporaire
                                if (tmp)
                                {
                                    _penalites2_tmp = _penalites2_tmp < 1 ? _penalites2_tmp + 1 : _penalites2_tmp;
                                }
                                else
                                {
                                    // Same limit lookup for fighter 2, repeated on each committed
                                    // add, so a category change between calls takes effect at
                                    // once.
                                    int penalitesMax = 4;

                                    if (DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge != null)
                                    {
                                        if (DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "B" || DialogControleur.DC.GestionCombat.GestionScoreJujitsu.CateAge.remoteId == "M")
                                        {
                                            penalitesMax = 6;
                                        }
                                    }

                                    _penalites2 = _penalites2 < penalitesMax ? _penalites2 + 1 : _penalites2;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract) //enleve 1
                            {
                                if (tmp && this.Penalites2_tmp > 0)
                                {
                                    _penalites2_tmp--;
                                }
                                else if (this.Penalites2 > 0)
                                {
                                    _penalites2--;
                                }
                            }
                            break;
                    }
                    break;
            }

            // si le temporaire desactivé alors envoye les scores
            if (!tmp)
            {
                // Pushes the whole score after any committed edit, even when the switch matched
                // nothing or a subtract found nothing to remove; pending edits are not pushed.
                if (DialogControleur.DC.IsCompetitionEquipe())
                {
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreEquipe();
                }
                else
                {
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreIndividuel();
                }
            }
        }

        /// <summary>
        /// Settles one fighter's pending grid cells, waza, shido and chui: each pending unit is
        /// removed with a pending subtract and, when valid is true, re-added with a committed add.
        /// Pending advantages, points, ippon and penalties are not touched. Example: _waza1_tmp = 2
        /// with valid true gives two subtracts and two committed adds, so Waza1 rises by 2,
        /// _displayAver1 becomes true and two pushes are sent; with valid false both pending waza
        /// disappear and nothing is pushed.
        /// </summary>
        public void ValidOsaekomi(int judoka, bool valid)
        {
            switch (judoka)
            {
                case 1:
                    if(_ippon1_1_1_tmp > 0)
                    {
                        // The loop bound is read once from the pending field, so the subtracts
                        // inside do not shorten it, even though they lower that same field. On
                        // each pass the pending count is still above zero, so the subtract never
                        // falls back to the committed cell.
                        for (int i = _ippon1_1_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka, 
                                ScoreElementModifiedEnum.Jujitsu_ippon1_1, 
                                ScoreModifiedTypeEnum.Substract, 
                                true
                            );

                            if (valid)
                            {
                                // The committed add goes through SetScore, so it gets that cell's
                                // caps and the JudoTV push on every unit.
                                SetScore(
                                    judoka, 
                                    ScoreElementModifiedEnum.Jujitsu_ippon1_1, 
                                    ScoreModifiedTypeEnum.Add, 
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon1_1_2_tmp > 0)
                    {
                        for (int i = _ippon1_1_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon1_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon1_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon1_2_1_tmp > 0)
                    {
                        for (int i = _ippon1_2_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon2_1,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon2_1,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon1_2_2_tmp > 0)
                    {
                        for (int i = _ippon1_2_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon2_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon2_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon1_3_1_tmp > 0)
                    {
                        for (int i = _ippon1_3_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon3_1,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon3_1,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon1_3_2_tmp > 0)
                    {
                        for (int i = _ippon1_3_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon3_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon3_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    // Waza is committed one unit at a time, and each committed add raises
                    // _displayAver1.
                    if (_waza1_tmp > 0)
                    {
                        for (int i = _waza1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.WazaAri,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.WazaAri,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_shido1_tmp > 0)
                    {
                        for (int i = _shido1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Shido,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                // A committed shido already at 6 stays at 6, so pending shido
                                // beyond that are dropped even when valid is true.
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Shido,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_chui1_tmp > 0)
                    {
                        for (int i = _chui1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Chui,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Chui,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }
                    break;

                case 2:
                    // Fighter 2 uses the same element values; the judoka argument is what makes
                    // SetScore pick the _ippon2_ fields.
                    if (_ippon2_1_1_tmp > 0)
                    {
                        for (int i = _ippon2_1_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon1_1,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon1_1,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon2_1_2_tmp > 0)
                    {
                        for (int i = _ippon2_1_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon1_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon1_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon2_2_1_tmp > 0)
                    {
                        for (int i = _ippon2_2_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon2_1,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon2_1,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon2_2_2_tmp > 0)
                    {
                        for (int i = _ippon2_2_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon2_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon2_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon2_3_1_tmp > 0)
                    {
                        for (int i = _ippon2_3_1_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon3_1,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon3_1,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_ippon2_3_2_tmp > 0)
                    {
                        for (int i = _ippon2_3_2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Jujitsu_ippon3_2,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Jujitsu_ippon3_2,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_waza2_tmp > 0)
                    {
                        for (int i = _waza2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.WazaAri,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.WazaAri,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    if (_shido2_tmp > 0)
                    {
                        for (int i = _shido2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Shido,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Shido,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }

                    // Chui is committed with no cap; each unit adds 3 to fighter 2's committed
                    // penalty points.
                    if (_chui2_tmp > 0)
                    {
                        for (int i = _chui2_tmp; i > 0; i--)
                        {
                            SetScore(
                                judoka,
                                ScoreElementModifiedEnum.Chui,
                                ScoreModifiedTypeEnum.Substract,
                                true
                            );

                            if (valid)
                            {
                                SetScore(
                                    judoka,
                                    ScoreElementModifiedEnum.Chui,
                                    ScoreModifiedTypeEnum.Add,
                                    false
                                );
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// True when the fighter has any pending grid cell or pending waza. Pending shido and chui
        /// do not count, and other judoka values give false.
        /// </summary>
        public bool OsaekomiScoreTmp(int judoka)
        {
            if (judoka == 1)
            {
                if (_ippon1_1_1_tmp > 0 || _ippon1_1_2_tmp > 0 || _ippon1_2_1_tmp > 0 || _ippon1_2_2_tmp > 0 || _ippon1_3_1_tmp > 0 || _ippon1_3_2_tmp > 0 || _waza1_tmp > 0)
                {
                    return true;
                }
            }
            else if (judoka == 2)
            {
                if (_ippon2_1_1_tmp > 0 || _ippon2_1_2_tmp > 0 || _ippon2_2_1_tmp > 0 || _ippon2_2_2_tmp > 0 || _ippon2_3_1_tmp > 0 || _ippon2_3_2_tmp > 0 || _waza2_tmp > 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
        /// <summary>
        /// Reports a level combat from the scoring counters and states. JUJITSU compares committed
        /// values only, while the other model mixes in pending advantages and penalties.
        /// </summary>
        public bool HasGoldenScore()
        {
            if (DialogControleur.DC.GestionCombat.Discipline == CompetitionDisciplineEnum.JUJITSU)
            {
                // JUJITSU: every grid cell, waza, shido and chui must match pair by pair, neither
                // fighter may have 4 shido, and both must still be JOUE.
                if (Ippon1_1_1 == Ippon2_1_1 && Ippon1_1_2 == Ippon2_1_2 && Ippon1_2_1 == Ippon2_2_1
                 && Ippon1_2_2 == Ippon2_2_2 && Ippon1_3_1 == Ippon2_3_1 && Ippon1_3_2 == Ippon2_3_2
                 && Waza1 == Waza2 && Shido1 == Shido2 && Shido1 != 4 && Shido2 != 4 && Chui1 == Chui2
                    && EtatCombattant1 == EtatCombattantEnum.JOUE && EtatCombattant2 == EtatCombattantEnum.JOUE)
                {
                    return true;
                }
            }
            else
            {

                // Non-JUJITSU: each fighter's advantages, pending included, gain 1 when the
                // opponent has at least 2 penalties. Example: advantages 0 and 1, with fighter 2
                // at 2 penalties, become 1 and 1, which still counts as level.
                int avantages1 = GetAvantages(1);
                if (GetPenalitesNeWaza(2) >= 2)
                {
                    avantages1 += 1;
                }

                int avantages2 = GetAvantages(2);
                if (GetPenalitesNeWaza(1) >= 2)
                {
                    avantages2 += 1;
                }

                // Points, ippon, adjusted advantages and committed penalties must all match,
                // neither penalty count may equal 4, and both fighters must be JOUE.
                if (Points2_1 == Points2_2 && Points3_1 == Points3_2 && Points4_1 == Points4_2
                    && Ippon1 == Ippon2 && avantages1 == avantages2 && Penalites1 == Penalites2
                     && Penalites1 != 4 && Penalites2 != 4 &&
                    EtatCombattant1 == EtatCombattantEnum.JOUE && EtatCombattant2 == EtatCombattantEnum.JOUE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both branches run the same test: no winner found and both fighters still JOUE.
        /// </summary>
        public bool isEgalite()
        {
            if (DialogControleur.DC.GestionCombat.Discipline == CompetitionDisciplineEnum.JUJITSU)
            {
                return (getVainqueurJujitsu() == null &&
                    EtatCombattant1 == EtatCombattantEnum.JOUE && EtatCombattant2 == EtatCombattantEnum.JOUE);
            }
            else
            {
                return (getVainqueurJujitsu() == null && 
                    EtatCombattant1 == EtatCombattantEnum.JOUE && EtatCombattant2 == EtatCombattantEnum.JOUE);
            }
        }

        /// <summary>
        /// Returns the id of Judoka1 or Judoka2 from DialogControleur.DC.GestionCombat, or null
        /// when every criterion ties. Each model walks an ordered chain in which the first decisive
        /// rule wins.
        /// </summary>
        public int? getVainqueurJujitsu()
        {
            int? vainq = new int?();

            // Scores come from GetScore, so the state, penalty and full-ippon overrides are
            // already included; both are 0 in a team competition.
            int score1 = GetScore(1);
            int score2 = GetScore(2);

            if (DialogControleur.DC.GestionCombat.Discipline == CompetitionDisciplineEnum.JUJITSU)
            {
                int nbPartiesValides1 = NbPartiesValides(1);
                int nbPartiesValides2 = NbPartiesValides(2);
                int nbIppons1 = NbIppons(1);
                int nbIppons2 = NbIppons(2);
                int pointsPenalitesCombat1 = GetPointsPenalitesCombat(1);
                int pointsPenalitesCombat2 = GetPointsPenalitesCombat(2);

                // A fighter not in JOUE loses whatever the scores. Fighter 1's state is tested
                // first, so if both are out fighter 2 is returned.
                if (EtatCombattant1 != EtatCombattantEnum.JOUE)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (EtatCombattant2 != EtatCombattantEnum.JOUE)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (pointsPenalitesCombat1 == 6)
                {
                    // Exactly 6 committed penalty points lose before the scores are compared,
                    // whereas GetScore tests at least 6 over both layers.
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (pointsPenalitesCombat2 == 6)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (score1 > score2)
                {
                    // Higher score wins. Example: 11 against 7 returns Judoka1's id.
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (score1 < score2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (nbPartiesValides1 > nbPartiesValides2)
                {
                    // Tie-breaks in order: more parts with a cell, then more cells in total.
                    // Example: scores 5 and 5, with fighter 1 holding cells 1_1 and 2_2 and
                    // fighter 2 holding cells 1_1 and 1_2, give fighter 1 the win by 2 parts to 1.
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (nbPartiesValides1 < nbPartiesValides2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (nbIppons1 > nbIppons2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (nbIppons1 < nbIppons2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
            }
            else
            {
                // Advantages here use committed fields only and gain 1 when the opponent has 2 or
                // more committed penalties, the same rule HasGoldenScore applies over both layers.
                int avantages1 = 0, avantages2 = 0;
                
                avantages1 = _avantages1;
                if (_penalites2 >= 2)
                {
                    avantages1 += 1;
                }

                avantages2 = _avantages2;
                if (_penalites1 >= 2)
                {
                    avantages2 += 1;
                }

                // The limit comes from the current combat's epreuve id and that epreuve's age
                // category in ServerData, not from GestionScoreJujitsu.CateAge. Without a combat,
                // epreuve or category it stays 4.
                int penalitesMax = 4;

                if(DialogControleur.DC.GestionCombat.CurrentCombat != null)
                {
                    KernelImpl.Noyau.Organisation.Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == DialogControleur.DC.GestionCombat.CurrentCombat.epreuve);
                    if (epreuve != null)
                    {
                        KernelImpl.Noyau.Categories.CategorieAge CAge = DialogControleur.DC.ServerData.Categories.CAges.FirstOrDefault(o => o.id == epreuve.categorieAge);
                        if(CAge != null)
                        {
                            if (CAge.remoteId == "B" || CAge.remoteId == "M")
                            {
                                penalitesMax = 6;
                            }
                        }
                    }
                }

                if (EtatCombattant1 == EtatCombattantEnum.FICTIF)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if(EtatCombattant2 == EtatCombattantEnum.FICTIF)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }

                // State chain: a fighter out of JOUE loses, then committed penalties at the limit
                // lose, then the higher score, the higher adjusted advantages and finally fewer
                // penalties win.
                if (EtatCombattant1 != EtatCombattantEnum.JOUE)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (EtatCombattant2 != EtatCombattantEnum.JOUE)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (Penalites1 >= penalitesMax)
                {
                    // Fighter 1 at the limit is tested first, so if both are at it fighter 2 is
                    // returned.
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }

                else if (Penalites2 >= penalitesMax)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (score1 > score2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (score1 < score2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (avantages1 > avantages2)
                {
                    // Adjusted advantages decide only when the scores are equal. Example: scores 4
                    // and 4, advantages 1 and 0, and no penalties give fighter 1.
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
                else if (avantages1 < avantages2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (Penalites1 > Penalites2)
                {
                    // Last tie-break: the fighter with fewer committed penalties wins. Example:
                    // scores 4 and 4, adjusted advantages 1 and 1, penalties 1 and 0 give fighter
                    // 2.
                    vainq = DialogControleur.DC.GestionCombat.Judoka2.id;
                }
                else if (Penalites1 < Penalites2)
                {
                    vainq = DialogControleur.DC.GestionCombat.Judoka1.id;
                }
            }

            return vainq;
        }

        /// <summary>
        /// Moves the pending grid cells, waza and chui from the other fighter to the given one,
        /// adding to what that fighter already had and zeroing the source. Pending shido stays
        /// where it is. Sums can exceed the cap of 1 that SetScore keeps on most pending grid
        /// cells; for example, 1 + 1 gives 2.
        /// </summary>
        public void ChangeJudokaOsaekomi(int judoka)
        {
            if(judoka == 1)
            {
                // IPPON

                _ippon1_1_1_tmp += _ippon2_1_1_tmp;
                _ippon2_1_1_tmp = 0;

                _ippon1_1_2_tmp += _ippon2_1_2_tmp;
                _ippon2_1_2_tmp = 0;

                _ippon1_2_1_tmp += _ippon2_2_1_tmp;
                _ippon2_2_1_tmp = 0;

                _ippon1_2_2_tmp += _ippon2_2_2_tmp;
                _ippon2_2_2_tmp = 0;

                _ippon1_3_1_tmp += _ippon2_3_1_tmp;
                _ippon2_3_1_tmp = 0;

                _ippon1_3_2_tmp += _ippon2_3_2_tmp;
                _ippon2_3_2_tmp = 0;
                // /IPPON

                // WAZA

                _waza1_tmp += _waza2_tmp;
                // The opponent's pending waza joins fighter 1's, so ValidOsaekomi for fighter 1
                // later commits both.
                _waza2_tmp = 0;
                // /WAZA

                // CHUI

                _chui1_tmp += _chui2_tmp;
                // Moving pending chui also moves their 3 penalty points each from fighter 2's
                // pending total to fighter 1's.
                _chui2_tmp = 0;
                // /CHUI

            }
            else if (judoka == 2)
            {
                // IPPON

                _ippon2_1_1_tmp += _ippon1_1_1_tmp;
                // Mirror for fighter 2: fighter 1's pending cells, waza and chui are added to
                // fighter 2's and then cleared.
                _ippon1_1_1_tmp = 0;

                _ippon2_1_2_tmp += _ippon1_1_2_tmp;
                _ippon1_1_2_tmp = 0;

                _ippon2_2_1_tmp += _ippon1_2_1_tmp;
                _ippon1_2_1_tmp = 0;

                _ippon2_2_2_tmp += _ippon1_2_2_tmp;
                _ippon1_2_2_tmp = 0;

                _ippon2_3_1_tmp += _ippon1_3_1_tmp;
                _ippon1_3_1_tmp = 0;

                _ippon2_3_2_tmp += _ippon1_3_2_tmp;
                _ippon1_3_2_tmp = 0;
                // /IPPON

                // WAZA

                _waza2_tmp += _waza1_tmp;
                _waza1_tmp = 0;
                // /WAZA

                // CHUI

                _chui2_tmp += _chui1_tmp;
                _chui1_tmp = 0;
                // /CHUI
            }
        }
    }
}
