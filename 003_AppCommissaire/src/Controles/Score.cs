/*
 * Keeps the running score of a two-sided bout, with competitors indexed 1 and 2: confirmed
 * counters, pending "_tmp" counters, kinza counts, display flags and a state per competitor.
 * SetScore is the only method that changes the counters. ValidOsaekomi turns pending counters into
 * confirmed ones, or drops them, by calling SetScore once per unit, and ChangeJudokaOsaekomi moves
 * pending counters from one side to the other. The getters add confirmed and pending values
 * together, and the Get*Rencontre and GetScore methods format them as short strings. Confirmed
 * changes and state changes notify DialogControleur.DC.GestionJudoTV, while pending changes do
 * not.
 */
using System.Collections.Generic;
using System.Linq;
using AppCommissaire.noyau.Enum;
using Tools.Enum;
using KernelImpl.Noyau.Deroulement;
using Tools;
using Tools.Outils;
using KernelImpl.Noyau.Participants;


namespace AppCommissaire.Controles
{
    /// <summary>
    /// Mutable score holder with no locking of its own; every counter write goes through SetScore,
    /// SetEtat, ValidOsaekomi or ChangeJudokaOsaekomi.
    /// </summary>
    public class Score
    {
        /// <summary>
        /// Confirmed counters, read-only from outside; the Get* methods below add the matching
        /// pending counter to these values.
        /// </summary>
        public int Ippon1 { get { return _ippon1; } }
        public int Ippon2 { get { return _ippon2; } }
        public int Waza1 { get { return _waza1; } }
        public int Waza2 { get { return _waza2; } }
        public int Yuko1 { get { return _yuko1; } }
        public int Yuko2 { get { return _yuko2; } }
        public int Shido1 { get { return _shido1; } }
        public int Shido2 { get { return _shido2; } }

        /// <summary>
        /// Pending counters, held apart from the confirmed ones until ValidOsaekomi settles them;
        /// SetScore never notifies JudoTV when it changes one of these.
        /// </summary>
        public int Ippon1_tmp { get { return _ippon1_tmp; } }
        public int Ippon2_tmp { get { return _ippon2_tmp; } }
        public int Waza1_tmp { get { return _waza1_tmp; } }
        public int Waza2_tmp { get { return _waza2_tmp; } }
        public int Yuko1_tmp { get { return _yuko1_tmp; } }
        public int Yuko2_tmp { get { return _yuko2_tmp; } }
        public int Shido1_tmp { get { return _shido1_tmp; } }
        public int Shido2_tmp { get { return _shido2_tmp; } }

        /// <summary>
        /// Kinza counts ignore the tmp flag in SetScore and appear in none of the formatted score
        /// strings.
        /// </summary>
        public int Kinza1 { get { return _kinza1; } }
        public int Kinza2 { get { return _kinza2; } }

        /// <summary>
        /// Set to true when a confirmed waza is added and back to false by a WazaAri Zero operation
        /// in SetScore; nothing else in the class writes them.
        /// </summary>
        public bool DisplayAver1 { get { return _displayAver1; } }
        public bool DisplayAver2 { get { return _displayAver2; } }

        /// <summary>
        /// EtatCombat starts as Absent and no method in this class assigns it; the per-competitor
        /// states change only through SetEtat.
        /// </summary>
        public EtatCombatEnum EtatCombat { get { return _etatCombat; } }
        public EtatCombattantEnum EtatCombattant1 { get { return _etatCombattant1; } }
        public EtatCombattantEnum EtatCombattant2 { get { return _etatCombattant2; } }

        /// <summary>
        /// Every counter starts at zero; Substract operations never take one below zero, because
        /// each decrement checks the counter first.
        /// </summary>
        private int _ippon1 = 0;
        private int _ippon2 = 0;
        private int _waza1 = 0;
        private int _waza2 = 0;
        private int _yuko1 = 0;
        private int _yuko2 = 0;
        private int _shido1 = 0;
        private int _shido2 = 0;

        private int _ippon1_tmp = 0;
        private int _ippon2_tmp = 0;
        private int _waza1_tmp = 0;
        private int _waza2_tmp = 0;
        private int _yuko1_tmp = 0;
        private int _yuko2_tmp = 0;
        private int _shido1_tmp = 0;
        private int _shido2_tmp = 0;

        private int _kinza1 = 0;
        private int _kinza2 = 0;

        private bool _displayAver1 = false;
        private bool _displayAver2 = false;

        private EtatCombatEnum _etatCombat = EtatCombatEnum.Absent;
        private EtatCombattantEnum _etatCombattant1 = EtatCombattantEnum.Normal;
        private EtatCombattantEnum _etatCombattant2 = EtatCombattantEnum.Normal;

        /// <summary>
        /// Joins the ippon, waza and yuko totals (confirmed plus pending) with no separators, then
        /// "-" and the penalty mark. Example: ippon 0, waza 1, yuko 2, shido 1 gives "012-1". Each
        /// part uses plain ToString, so a value of 10 or more takes two characters.
        /// </summary>
        public string GetScoreRencontre(int judoka)
        {
            return GetIppon(judoka, false).ToString() + GetWaza(judoka, false).ToString() + GetYuko(judoka).ToString() + "-" + GetPenalites(judoka);
        }

        /// <summary>
        /// Same layout as GetScoreRencontre, but the ippon part uses display mode, so it gains 1
        /// when the opponent is out by state or has exactly 3 confirmed shido. Example: opponent
        /// Forfait, own ippon 0, waza 1, yuko 0, shido 0 gives "110-0".
        /// </summary>
        public string GetScorePublicRencontre(int judoka)
        {
            return GetIppon(judoka, true).ToString() + GetWaza(judoka, true).ToString() + GetYuko(judoka).ToString() + "-" + GetPenalites(judoka);
        }

        /// <summary>
        /// In individual mode, returns the same string as GetScoreRencontre. In team mode, totals
        /// the wins and points of every Rencontre in the current combat and returns a "v" string
        /// for side 1 or 2; it returns "" when there is no current combat or when judoka is any
        /// other value.
        /// </summary>
        public string GetScore(int judoka, bool forJudoTv = false)
        {
            string ret;
            // The mode is read again on every call, so a competition that switches between team
            // and individual changes the format at once.
            if (!DialogControleur.DC.IsCompetitionEquipe())
            {
                ret = GetIppon(judoka, false).ToString() + GetWaza(judoka, false).ToString() + GetYuko(judoka).ToString() + "-" + GetPenalites(judoka);
            }
            else
            {
                var curCombat = DialogControleur.DC.GestionCombat.CurrentCombat;
                if (curCombat == null) ret = "";
                else
                {
                    List<Rencontre> listRencontre = null;
                    // Locks the shared collection's SyncRoot only while the matching rencontres
                    // are copied out with ToList, so the loop below runs without holding that
                    // lock.
                    using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Rencontres as System.Collections.ICollection).SyncRoot))
                    {
                        listRencontre = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == curCombat.id).ToList();
                    }

                    // scoreVictoire* counts won rencontres; in ProLeague it also collects item
                    // scores. scoreRencontre* sums points and is only used outside ProLeague.
                    int scoreVictoire1 = 0;
                    int scoreVictoire2 = 0;
                    int scoreRencontre1 = 0;
                    int scoreRencontre2 = 0;
                    foreach (Rencontre item in listRencontre)
                    {
                        Judoka vainqueurPara = null;
                        // Looks up the winner under the Judokas lock; a null result (no winner id,
                        // or an id not found) is treated as a draw below.
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as System.Collections.ICollection).SyncRoot))
                        {
                            vainqueurPara = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(p => p.id == item.vainqueur);
                        }

                        // ProLeague path: only rencontres whose etat is not 0 count. A win gives
                        // the winning team 1 extra, and both item scores are always added.
                        // Example: score1 2, score2 1, winner in team 1 gives scoreVictoire1 +3
                        // and scoreVictoire2 +1. A winner whose team matches neither participant
                        // adds nothing.
                        if (DialogControleur.DC.ServerData.competition.IsProLeague())
                        {
                            if (item.etat != 0)
                            {
                                if (vainqueurPara == null)
                                {
                                    scoreVictoire1 += item.score1;
                                    scoreVictoire2 += item.score2;
                                }
                                else if (vainqueurPara.equipe == curCombat.participant1)
                                {
                                    scoreVictoire1++;
                                    scoreVictoire1 += item.score1;
                                    scoreVictoire2 += item.score2;
                                }
                                else if (vainqueurPara.equipe == curCombat.participant2)
                                {
                                    scoreVictoire2++;
                                    scoreVictoire1 += item.score1;
                                    scoreVictoire2 += item.score2;
                                }
                            }
                            // The continue skips the forJudoTv filter and the point sums, so in
                            // ProLeague the decisive rencontres are always counted and
                            // scoreRencontre stays 0.
                            continue;
                        }

                        // For the JudoTV feed, decisive rencontres are left out of both wins and
                        // points; this applies only outside ProLeague.
                        if (forJudoTv)
                        {
                            if (item.estDecisif)
                                continue;
                        }

                        // With no known winner, both sides get their share from
                        // CalculScoreWithEgalite and neither gets a win; the item's etat is not
                        // checked here, unlike the ProLeague branch.
                        if (vainqueurPara == null)
                        {
                            scoreRencontre1 += item.CalculScoreWithEgalite(1);
                            scoreRencontre2 += item.CalculScoreWithEgalite(2);
                        }
                        else if (vainqueurPara.equipe == curCombat.participant1)
                        {
                            scoreVictoire1++;
                            scoreRencontre1 += item.CalculeScore();
                            scoreRencontre2 += item.CalculeScorePerdant();
                        }
                        else if (vainqueurPara.equipe == curCombat.participant2)
                        {
                            scoreVictoire2++;
                            scoreRencontre2 += item.CalculeScore();
                            scoreRencontre1 += item.CalculeScorePerdant();
                        }
                    }

                    // When reglementEquipe is 0 the points are appended padded to three digits,
                    // for example 3 wins and 20 points gives "3v.020"; under any other rule only
                    // "3v" is shown.
                    if (judoka == 1)
                    {
                        if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
                            ret = scoreVictoire1.ToString() + "v." + scoreRencontre1.ToString("000");
                        else ret = scoreVictoire1.ToString() + "v";
                    }
                    else if (judoka == 2)
                    {
                        if (DialogControleur.DC.ServerData.competition.reglementEquipe == 0)
                            ret = scoreVictoire2.ToString() + "v." + scoreRencontre2.ToString("000");
                        else ret = scoreVictoire2.ToString() + "v";
                    }
                    else
                        ret = "";
                }
            }

            return ret;
        }

        /// <summary>
        /// A competitor who is out by state shows a single letter in place of the shido count.
        /// Normal, Disqualifie and any state not listed fall to the default and show the total
        /// shido. Any judoka value other than 1 reads competitor 2's state.
        /// </summary>
        private string GetPenalites(int judoka)
        {
            string score = "";
            EtatCombattantEnum etat = judoka == 1 ? _etatCombattant1 : _etatCombattant2;
            switch (etat)
            {
                case EtatCombattantEnum.Abstenu:
                    score += "A";
                    break;
                case EtatCombattantEnum.Medical:
                    score += "M";
                    break;
                case EtatCombattantEnum.Forfait:
                    score += "F";
                    break;
                case EtatCombattantEnum.NonPresente:
                    score += "H";
                    break;
                case EtatCombattantEnum.HorsCategorie:
                    score += "X";
                    break;
                default:
                    score += GetShido(judoka).ToString();
                    break;
            }
            return score;
        }

        /// <summary>
        /// Adds confirmed and pending ippon. In display mode it adds 1 more when the opponent's
        /// state is neither Normal nor Disqualifie, or when the opponent's confirmed shido is
        /// exactly 3; &amp;&amp; binds before ||, so the shido test stands on its own. Pending
        /// shido and a count of 4 do not trigger it. Any judoka other than 1 or 2 gives 0.
        /// </summary>
        public int GetIppon(int judoka, bool affichage)
        {
            int ret = 0;
            switch (judoka)
            {
                case 1:
                    ret += _ippon1;
                    ret += _ippon1_tmp;
                    if (affichage && (_etatCombattant2 != EtatCombattantEnum.Normal && _etatCombattant2 != EtatCombattantEnum.Disqualifie || _shido2 == 3))
                    {
                        ret += 1;
                    }
                    break;
                case 2:
                    ret += _ippon2;
                    ret += _ippon2_tmp;
                    if (affichage && (_etatCombattant1 != EtatCombattantEnum.Normal && _etatCombattant1 != EtatCombattantEnum.Disqualifie || _shido1 == 3))
                    {
                        ret += 1;
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Confirmed plus pending waza; affichage does not change the result. Any judoka other than
        /// 1 or 2 gives 0.
        /// </summary>
        public int GetWaza(int judoka, bool affichage)
        {
            int ret = 0;
            switch (judoka)
            {
                case 1:
                    ret += _waza1;
                    ret += _waza1_tmp;
                    break;
                case 2:
                    ret += _waza2;
                    ret += _waza2_tmp;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Confirmed plus pending yuko; each part is capped at 9 by SetScore, so the sum is at most
        /// 18.
        /// </summary>
        public int GetYuko(int judoka)
        {
            int ret = 0;
            switch (judoka)
            {
                case 1:
                    ret += _yuko1;
                    ret += _yuko1_tmp;
                    break;
                case 2:
                    ret += _yuko2;
                    ret += _yuko2_tmp;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Confirmed plus pending shido, as shown by GetPenalites; GetIppon's display bonus and
        /// HasGoldenScore look only at the confirmed part.
        /// </summary>
        public int GetShido(int judoka)
        {
            int ret = 0;
            switch (judoka)
            {
                case 1:
                    ret += _shido1;
                    ret += _shido1_tmp;
                    break;
                case 2:
                    ret += _shido2;
                    ret += _shido2_tmp;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Stores the state for competitor 1 or 2; any other index stores nothing but still sends
        /// the notifications below.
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

            // The medical notice is sent before the general score change, and it uses the index
            // exactly as passed.
            if (etat == EtatCombattantEnum.Medical)
                DialogControleur.DC.GestionJudoTV.EnvoieMedical(judoka);

            // A state change always triggers a score broadcast, in the team or individual form to
            // match the competition type.
            if(DialogControleur.DC.IsCompetitionEquipe())
                DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreEquipe();
            else
                DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreIndividuel();
        }

        /// <summary>
        /// Applies one Add, Substract or Zero step to one element of one competitor, choosing the
        /// pending counter when tmp is true. Judoka 0 returns at once with no broadcast. Any other
        /// index outside 1 and 2 matches no case but still broadcasts when tmp is false.
        /// </summary>
        public void SetScore(int judoka, ScoreElementModifiedEnum element, ScoreModifiedTypeEnum type, bool tmp)
        {
            if (judoka == 0) return;
            switch (element)
            {
                // Ippon Add is capped at 2 in ProLeague and 1 otherwise. Example: non-ProLeague
                // with _ippon1 1, Add leaves it at 1.
                case ScoreElementModifiedEnum.Ippon:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _ippon1_tmp = _ippon1_tmp < 2 ? _ippon1_tmp + 1 : _ippon1_tmp;
                                    }
                                    else
                                    {
                                        _ippon1_tmp = _ippon1_tmp < 1 ? _ippon1_tmp + 1 : _ippon1_tmp;
                                    }
                                }
                                else
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _ippon1 = _ippon1 < 2 ? _ippon1 + 1 : _ippon1;
                                    }
                                    else
                                    {
                                        _ippon1 = _ippon1 < 1 ? _ippon1 + 1 : _ippon1;
                                    }
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                // With tmp true but no pending ippon, control falls to the else-if
                                // and decrements the confirmed counter. Example: tmp true,
                                // _ippon1_tmp 0, _ippon1 1 gives _ippon1 0.
                                if (tmp && Ippon1_tmp > 0)
                                {
                                    _ippon1_tmp--;
                                }
                                else if (Ippon1 > 0)
                                {
                                    _ippon1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _ippon2_tmp = _ippon2_tmp < 2 ? _ippon2_tmp + 1 : _ippon2_tmp;
                                    }
                                    else
                                    {
                                        _ippon2_tmp = _ippon2_tmp < 1 ? _ippon2_tmp + 1 : _ippon2_tmp;
                                    }
                                }
                                else
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _ippon2 = _ippon2 < 2 ? _ippon2 + 1 : _ippon2;
                                    }
                                    else
                                    {
                                        _ippon2 = _ippon2 < 1 ? _ippon2 + 1 : _ippon2;
                                    }
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                // Same fallback as side 1: an empty pending counter passes the
                                // decrement to the confirmed one.
                                if (tmp && Ippon2_tmp > 0)
                                {
                                    _ippon2_tmp--;
                                }
                                else if (Ippon2 > 0)
                                {
                                    _ippon2--;
                                }
                            }
                            break;
                    }
                    break;
                // WazaAri Add has no cap. A confirmed add also sets DisplayAver; a pending add
                // does not.
                case ScoreElementModifiedEnum.WazaAri:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _waza1_tmp++;
                                }
                                else
                                {
                                    _waza1++;
                                    _displayAver1 = true;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                // Same fallback as for ippon: when the pending waza is 0, a tmp
                                // Substract lowers the confirmed waza.
                                if (tmp && Waza1_tmp > 0)
                                {
                                    _waza1_tmp--;
                                }
                                else if (Waza1 > 0)
                                {
                                    _waza1--;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                // Zero does not clear the waza. It sets pending waza to 4 in both
                                // league types, or confirmed waza to 4 in ProLeague and 2
                                // otherwise, and clears the same kind of ippon, but only when the
                                // chosen waza counter is above 0. Example: non-ProLeague, _waza1
                                // 1, tmp false gives _waza1 2 and _ippon1 0. DisplayAver is
                                // cleared in every case.
                                if (tmp && Waza1_tmp > 0)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _waza1_tmp = 4;
                                        _ippon1_tmp = 0;
                                    }
                                    else
                                    {
                                        _waza1_tmp = 4;
                                        _ippon1_tmp = 0;
                                    }
                                }
                                else if (Waza1 > 0)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _waza1 = 4;
                                        _ippon1 = 0;
                                    }
                                    else
                                    {
                                        _waza1 = 2;
                                        _ippon1 = 0;
                                    }
                                }
                                _displayAver1 = false;
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _waza2_tmp++;
                                }
                                else
                                {
                                    _waza2++;
                                    _displayAver2 = true;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (tmp && Waza2_tmp > 0)
                                {
                                    _waza2_tmp--;
                                }
                                else if (Waza2 > 0)
                                {
                                    _waza2--;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Zero)
                            {
                                // Mirrors side 1: a tmp Zero with no pending waza falls through to
                                // the confirmed branch when confirmed waza is above 0.
                                if (tmp && Waza2_tmp > 0)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _waza2_tmp = 4;
                                        _ippon2_tmp = 0;
                                    }
                                    else
                                    {
                                        _waza2_tmp = 4;
                                        _ippon2_tmp = 0;
                                    }
                                }
                                else if (Waza2 > 0)
                                {
                                    if (DialogControleur.DC.ServerData.competition.IsProLeague())
                                    {
                                        _waza2 = 4;
                                        _ippon2 = 0;
                                    }
                                    else
                                    {
                                        _waza2 = 2;
                                        _ippon2 = 0;
                                    }
                                }
                                _displayAver2 = false;
                            }
                            break;
                    }
                    break;
                // Yuko is capped at 9 on each counter, so each part stays a single digit in the
                // formatted strings.
                case ScoreElementModifiedEnum.Yuko:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _yuko1_tmp = _yuko1_tmp < 9 ? _yuko1_tmp + 1 : _yuko1_tmp;
                                }
                                else
                                {
                                    _yuko1 = _yuko1 < 9 ? _yuko1 + 1 : _yuko1;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                // Same fallback as ippon and waza: a tmp Substract with no pending
                                // yuko lowers the confirmed yuko.
                                if (tmp && Yuko1_tmp > 0)
                                {
                                    _yuko1_tmp--;
                                }
                                else if (Yuko1 > 0)
                                {
                                    _yuko1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _yuko2_tmp = _yuko2_tmp < 9 ? _yuko2_tmp + 1 : _yuko2_tmp;
                                }
                                else
                                {
                                    _yuko2 = _yuko2 < 9 ? _yuko2 + 1 : _yuko2;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract)
                            {
                                if (tmp && Yuko2_tmp > 0)
                                {
                                    _yuko2_tmp--;
                                }
                                else if (Yuko2 > 0)
                                {
                                    _yuko2--;
                                }
                            }
                            break;
                    }
                    break;
                // Shido Add has no cap. Substract checks the counter picked by tmp, so unlike the
                // other elements a tmp decrement never reaches the confirmed shido.
                case ScoreElementModifiedEnum.Shido:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _shido1_tmp++;
                                }
                                else
                                {
                                    _shido1++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && (tmp ? Shido1_tmp : Shido1) > 0)
                            {
                                if (tmp)
                                {
                                    _shido1_tmp--;
                                }
                                else
                                {
                                    _shido1--;
                                }
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                if (tmp)
                                {
                                    _shido2_tmp++;
                                }
                                else
                                {
                                    _shido2++;
                                }
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && (tmp ? Shido2_tmp : Shido2) > 0)
                            {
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
                // Kinza ignores tmp and always changes the kinza count itself, but the broadcast
                // below still depends on tmp, so a call with tmp true changes kinza silently.
                case ScoreElementModifiedEnum.Kinza:
                    switch (judoka)
                    {
                        case 1:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                _kinza1++;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && Kinza1 > 0)
                            {
                                _kinza1--;
                            }
                            break;
                        case 2:
                            if (type == ScoreModifiedTypeEnum.Add)
                            {
                                _kinza2++;
                            }
                            else if (type == ScoreModifiedTypeEnum.Substract && Kinza2 > 0)
                            {
                                _kinza2--;
                            }
                            break;
                    }
                    break;
            }
            // Only confirmed changes are broadcast; pending changes stay local until ValidOsaekomi
            // moves them with tmp false, and each such move broadcasts.
            if (!tmp)
            {
                if (DialogControleur.DC.IsCompetitionEquipe())
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreEquipe();
                else
                    DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreIndividuel();
            }
        }

        /// <summary>
        /// Settles the pending counters of one competitor in the order ippon, waza, yuko, shido.
        /// Each pending unit is removed through SetScore. When valid is true, each unit is then
        /// added as confirmed through SetScore, so the caps apply and every unit sends its own
        /// broadcast. When valid is false, pending values are simply dropped. Kinza is not
        /// involved.
        /// </summary>
        public void ValidOsaekomi(int judoka, bool valid)
        {
            switch (judoka)
            {
                case 1:
                    if (_ippon1_tmp > 0)
                    {
                        // The loop count is read once at the start, because every Substract call
                        // below lowers _ippon1_tmp.
                        for (int i = _ippon1_tmp; i > 0; i--)
                        {
                            SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                // The ippon cap can swallow units. Example: non-ProLeague with
                                // _ippon1 1 and one pending unit ends with pending 0 and confirmed
                                // still 1.
                                SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    if (_waza1_tmp > 0)
                    {
                        for (int i = _waza1_tmp; i > 0; i--)
                        {
                            SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                // ProLeague adds each pending waza as confirmed. Otherwise a
                                // confirmed 0 becomes 1 through Add, a confirmed 1 becomes 2
                                // through Zero (which also clears confirmed ippon), and 2 or more
                                // takes nothing. Example: pending 2 and confirmed 0 give 1, then
                                // 2.
                                if (DialogControleur.DC.IsCompetitionProLeague())
                                {
                                    SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                                }
                                else
                                {
                                    if (_waza1 == 1)
                                    {
                                        SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero, false);
                                    }
                                    else if (_waza1 == 0)
                                    {
                                        SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                                    }
                                }
                            }
                        }
                    }
                    // Each unit passes through the yuko cap of 9, so pending units beyond it are
                    // lost when valid is true.
                    if (_yuko1_tmp > 0)
                    {
                        for (int i = _yuko1_tmp; i > 0; i--)
                        {
                            SetScore(1, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                SetScore(1, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    // Shido is confirmed one unit at a time with no cap, and each unit sends a
                    // broadcast.
                    if (_shido1_tmp > 0)
                    {
                        for (int i = _shido1_tmp; i > 0; i--)
                        {
                            SetScore(1, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                SetScore(1, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    break;
                // Mirrors the side 1 sequence for competitor 2, including the read-once loop
                // bounds and the waza conversion to 2 outside ProLeague.
                case 2:
                    if (_ippon2_tmp > 0)
                    {
                        for (int i = _ippon2_tmp; i > 0; i--)
                        {
                            SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    if (_waza2_tmp > 0)
                    {
                        for (int i = _waza2_tmp; i > 0; i--)
                        {
                            SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                // Same waza conversion as side 1, based on _waza2 as it changes
                                // between iterations.
                                if (DialogControleur.DC.IsCompetitionProLeague())
                                {
                                    SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                                }
                                else
                                {
                                    if (_waza2 == 1)
                                    {
                                        SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Zero, false);
                                    }
                                    else if (_waza2 == 0)
                                    {
                                        SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                                    }
                                }
                            }
                        }
                    }
                    if (_yuko2_tmp > 0)
                    {
                        for (int i = _yuko2_tmp; i > 0; i--)
                        {
                            SetScore(2, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                SetScore(2, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    // Pending shido for side 2 is settled last, after ippon, waza and yuko.
                    if (_shido2_tmp > 0)
                    {
                        for (int i = _shido2_tmp; i > 0; i--)
                        {
                            SetScore(2, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Substract, true);
                            if (valid)
                            {
                                SetScore(2, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// True when confirmed ippon, waza and yuko are equal on both sides, neither confirmed
        /// shido is exactly 4, and both states are Normal. Pending counters, kinza and a difference
        /// in shido are ignored. Example: ippon 0, waza 1, yuko 0 on both sides with shido 2 and 1
        /// gives true.
        /// </summary>
        public bool HasGoldenScore()
        {
            return Ippon1 == Ippon2 && Waza1 == Waza2 && Yuko1 == Yuko2 && Shido1 != 4 && Shido2 != 4 && EtatCombattant1 == EtatCombattantEnum.Normal && EtatCombattant2 == EtatCombattantEnum.Normal;
        }

        /// <summary>
        /// Moves all pending ippon, waza and yuko to the named competitor and clears the other
        /// side's. Pending shido stays where it is, no caps are applied (non-ProLeague pending
        /// ippon 1 + 1 becomes 2), and nothing is broadcast. Any other index changes nothing.
        /// </summary>
        public void ChangeJudokaOsaekomi(int judoka)
        {
            if (judoka == 1)
            {
                _ippon1_tmp += _ippon2_tmp;
                _ippon2_tmp = 0;

                _waza1_tmp += _waza2_tmp;
                _waza2_tmp = 0;

                _yuko1_tmp += _yuko2_tmp;
                _yuko2_tmp = 0;
            }
            else if (judoka == 2)
            {
                _ippon2_tmp += _ippon1_tmp;
                _ippon1_tmp = 0;

                _waza2_tmp += _waza1_tmp;
                _waza1_tmp = 0;

                _yuko2_tmp += _yuko1_tmp;
                _yuko1_tmp = 0;
            }
        }
    }
}
