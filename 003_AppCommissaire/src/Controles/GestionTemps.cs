/*
 * Runs the main combat clock and the hold-down (osaekomi) clock, driven by a 100 ms
 * DispatcherTimer that the constructor starts. Each tick measures the wall-clock time since a
 * stored reference and adds it to elapsed-millisecond counters, then pushes the values to the two
 * displays reached through DialogControleur.CS and DialogControleur.SPECT. SetCombat or
 * SetRencontre loads the durations and thresholds and zeroes both clocks; StartTimer and StopTimer
 * switch counting on and off, move the references so paused time is not counted, and report start,
 * pause and hold events through GestionJudoTV. When a hold crosses its configured seconds, scores
 * change through GestionScore and clocks may stop; when regular time runs out, the clock switches
 * to golden score and counts up. The static RespecteRecuperation alerts when the time since p1's
 * last combat is shorter than the required recovery time.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using Tools.Outils;
using System.Windows;

namespace AppCommissaire.Controles
{
    public class GestionTemps
    {
        /// <summary>
        /// Regular combat length in milliseconds; SetCombat and SetRencontre overwrite it, and it
        /// is both the limit for _time0 and the base for the remaining time shown.
        /// </summary>
        private double _timeCombatD = 300000;
        /// <summary>
        /// Hold thresholds in whole seconds, compared for equality against the whole-second hold
        /// count in SubstractMillisecondOsaekomi; the constructor defaults apply until SetCombat or
        /// SetRencontre runs.
        /// </summary>
        private double _timeImmobilisationIpponD = 20;
        private double _timeImmobilisationWazaD = 10;
        private double _timeImmobilisationYukoD = 5;

        /// <summary>
        /// Static copies shared by every instance; each is reassigned only when the newly computed
        /// value differs, and stays null until SetCombat or SetRencontre runs with a non-null
        /// argument.
        /// </summary>
        private static TimeSpan? _timeCombat;
        public static TimeSpan? TimeCombat
        {
            get { return GestionTemps._timeCombat; }
        }
        private static TimeSpan? _timeImmobilisationIppon;
        public static TimeSpan? TimeImmobilisationIppon
        {
            get { return GestionTemps._timeImmobilisationIppon; }
        }
        private static TimeSpan? _timeImmobilisationWaza;
        public static TimeSpan? TimeImmobilisationWaza
        {
            get { return GestionTemps._timeImmobilisationWaza; }
        }
        private static TimeSpan? _timeImmobilisationYuko;
        public static TimeSpan? TimeImmobilisationYuko
        {
            get { return GestionTemps._timeImmobilisationYuko; }
        }

        /// <summary>
        /// Time of day last seen by the idle branch of the tick; a new value triggers the pass over
        /// unfinished combats.
        /// </summary>
        private TimeSpan _timeLastCombat = DateTime.Now.TimeOfDay;
        public TimeSpan TimeLastCombat
        {
            get { return _timeLastCombat; }
        }

        /// <summary>
        /// Ticks run on the UI dispatcher, so the handler can call the display controllers directly
        /// without marshalling.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// Elapsed combat milliseconds, counting up from 0; the displays show the remaining time
        /// derived from it, except in golden score where this value is shown directly.
        /// _time0Reference is the time of day of the last accounted tick.
        /// </summary>
        private double _time0 = 0;
        private TimeSpan _time0Reference = TimeSpan.Zero;

        /// <summary>
        /// Elapsed hold milliseconds with its own reference, advanced only while one of the two
        /// hold flags is set and sonomama is off.
        /// </summary>
        private double _timeOsaekomi = 0;
        private TimeSpan _timeOsaekomiReference = TimeSpan.Zero;

        /// <summary>
        /// Set once, the first time the idle tick sees sponsors, so LanceLogos is called a single
        /// time per instance.
        /// </summary>
        private bool _startLogo = false;

        private bool _startTimer0 = false;
        public bool StartTimer0
        {
            get { return _startTimer0; }
        }
        /// <summary>
        /// Which fighter's hold is counting; StartTimer sets at most one of the two, and StopTimer
        /// on either hold clears both.
        /// </summary>
        private bool _startOseakmi1 = false;
        public bool StartOseakmi1
        {
            get { return _startOseakmi1; }
        }
        private bool _startOseakmi2 = false;
        public bool StartOseakmi2
        {
            get { return _startOseakmi2; }
        }

        /// <summary>
        /// Golden score makes _time0 count up with no limit; UpdateTimer0 sets it when regular time
        /// ends while the clock is running.
        /// </summary>
        private bool _isInGoldenScore = false;
        public bool IsInGoldenScore
        {
            get { return _isInGoldenScore; }
            set { _isInGoldenScore = value; }
        }
        /// <summary>
        /// Read by the tick to freeze the hold count; the StopTimer parameter of the same name does
        /// not set it.
        /// </summary>
        private bool _isSonomama = false;
        public bool IsSonomama
        {
            get { return _isSonomama; }
            set { _isSonomama = value; }
        }

        /// <summary>
        /// True once any time has elapsed, or in golden score even at 0 ms; StartTimer uses it to
        /// tell a first start from a resume.
        /// </summary>
        public bool IsStartCombat
        {
            get { return _time0 > 0 || _isInGoldenScore; }
        }

        /// <summary>
        /// The timer starts at construction and never stops in this class, so ticks arrive even
        /// before a combat is loaded; the CS null check in the tick covers that.
        /// </summary>
        public GestionTemps()
        {
            _timer.Tick += new EventHandler(dispatcherTimer0_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _timer.Start();
        }

        /// <summary>
        /// Loads a single combat's timings and resets both clocks. With null, the timings keep
        /// their previous values, but golden score is still cleared and every display is still
        /// zeroed.
        /// </summary>
        public void SetCombat(Combat combat)
        {
            if (combat != null)
            {
                combat.debut = DateTime.Now;

                // A 0 duration falls back to 240 s; the value is stored in ms, so tempsCombat 180
                // gives 180000.
                _timeCombatD = (combat.tempsCombat != 0 ? combat.tempsCombat : 240) * 1000;
                if (_timeCombat != TimeSpan.FromMilliseconds(_timeCombatD))
                {
                    _timeCombat = TimeSpan.FromMilliseconds(_timeCombatD);
                }
                _timeImmobilisationIpponD = combat.tempsHippon != 0 ? combat.tempsHippon : 20;
                if (_timeImmobilisationIppon != TimeSpan.FromSeconds(_timeImmobilisationIpponD))
                {
                    _timeImmobilisationIppon = TimeSpan.FromSeconds(_timeImmobilisationIpponD);
                }
                _timeImmobilisationWazaD = combat.tempsWazaAri != 0 ? combat.tempsWazaAri : 10;
                if (_timeImmobilisationWaza != TimeSpan.FromSeconds(_timeImmobilisationWazaD))
                {
                    _timeImmobilisationWaza = TimeSpan.FromSeconds(_timeImmobilisationWazaD);
                }
                _timeImmobilisationYukoD = combat.tempsYuko != 0 ? combat.tempsYuko : 5;
                if (_timeImmobilisationYuko != TimeSpan.FromSeconds(_timeImmobilisationYukoD))
                {
                    _timeImmobilisationYuko = TimeSpan.FromSeconds(_timeImmobilisationYukoD);
                }
            }

            // Golden score is restored only for a new combat flagged goldenScore; any other
            // combat, or null, starts in regular time.
            _isInGoldenScore = false;
            if (combat != null)
            {
                if (combat.isNewCombat)
                {
                    if (combat.goldenScore)
                    {
                        _isInGoldenScore = true;
                    }
                }
            }
            // Zeroing _time0 before setTimer0 makes the display show the full duration instead of
            // an elapsed value.
            _time0 = 0;
            setTimer0();

            // Both hold displays are cleared even if no hold was running.
            _timeOsaekomi = 0;
            DialogControleur.CS.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.SPECT.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.CS.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.SPECT.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
        }
        /// <summary>
        /// Same reset as SetCombat for a team encounter, with two differences: ProLeague forces
        /// 300000 ms, and the waza-ari hold default is 15 s instead of 10.
        /// </summary>
        public void SetRencontre(Rencontre rencontre)
        {
            if (rencontre != null)
            {
                rencontre.debut = DateTime.Now;

                // The ProLeague check reads ServerData.competition without a null test, so a
                // non-null rencontre requires that data to be loaded.
                if (DialogControleur.DC.ServerData.competition.IsProLeague())
                {
                    _timeCombatD = 300000;
                }
                else
                {
                    _timeCombatD = (rencontre.tempsCombat != 0 ? rencontre.tempsCombat : 240) * 1000;
                }
                if (_timeCombat != TimeSpan.FromMilliseconds(_timeCombatD))
                {
                    _timeCombat = TimeSpan.FromMilliseconds(_timeCombatD);
                }
                _timeImmobilisationIpponD = rencontre.tempsHippon != 0 ? rencontre.tempsHippon : 20;
                if (_timeImmobilisationIppon != TimeSpan.FromSeconds(_timeImmobilisationIpponD))
                {
                    _timeImmobilisationIppon = TimeSpan.FromSeconds(_timeImmobilisationIpponD);
                }
                _timeImmobilisationWazaD = rencontre.tempsWazaAri != 0 ? rencontre.tempsWazaAri : 15;
                if (_timeImmobilisationWaza != TimeSpan.FromSeconds(_timeImmobilisationWazaD))
                {
                    _timeImmobilisationWaza = TimeSpan.FromSeconds(_timeImmobilisationWazaD);
                }
                _timeImmobilisationYukoD = rencontre.tempsYuko != 0 ? rencontre.tempsYuko : 5;
                if (_timeImmobilisationYuko != TimeSpan.FromSeconds(_timeImmobilisationYukoD))
                {
                    _timeImmobilisationYuko = TimeSpan.FromSeconds(_timeImmobilisationYukoD);
                }
            }

            _isInGoldenScore = false;
            if (rencontre != null)
            {
                if (rencontre.isNewRencontre)
                {
                    if (rencontre.goldenScore)
                    {
                        _isInGoldenScore = true;
                    }
                }
            }
            _time0 = 0;
            setTimer0();

            _timeOsaekomi = 0;
            DialogControleur.CS.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.SPECT.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.CS.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
            DialogControleur.SPECT.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
        }

        /// <summary>
        /// Despite its name, adds nb to the elapsed time, which lowers the remaining time shown;
        /// the tick calls it with the measured delta.
        /// </summary>
        public void SubstractMillisecond(double nb)
        {
            _time0 += nb;
            if (!_isInGoldenScore)
            {
                // Outside golden score the elapsed time is clamped to the duration: with 240000
                // ms, 239950 + 100 gives 240000, which UpdateTimer0 then treats as time up.
                _time0 = Math.Min(_time0, _timeCombatD);
            }
            UpdateTimer0();
        }
        /// <summary>
        /// Lowers the elapsed time, giving time back to the clock; no lower bound is applied, so
        /// _time0 can go negative.
        /// </summary>
        public void AddMillisecond(double nb)
        {
            _time0 -= nb;
            UpdateTimer0();
        }
        /// <summary>
        /// Ends regular time when the limit is reached, then refreshes the main display in every
        /// case.
        /// </summary>
        public void UpdateTimer0()
        {
            // Time up is deferred while a hold is counting, so a hold still in progress when time
            // runs out can finish before the gong.
            if (_time0 >= _timeCombatD && !_startOseakmi1 && !_startOseakmi2 && !_isInGoldenScore)
            {
                DialogControleur.DC.GestionSons.MediaGong.Play();
                // Golden score starts only if the clock was running; golden is set before
                // StopTimer so that StopTimer records duration + 0 and sends the golden pause
                // value.
                if (_startTimer0)
                {
                    _isInGoldenScore = true;
                    _time0 = 0;
                }
                StopTimer(0, false, true);
            }
            setTimer0();
        }
        /// <summary>
        /// Chooses what the main displays show from _time0 and golden state.
        /// </summary>
        private void setTimer0()
        {
            TimeSpan ts = TimeSpan.Zero;
            // Golden score, or elapsed at or past the limit, shows elapsed time counting up.
            if (_isInGoldenScore || _time0 >= _timeCombatD)
            {
                ts = TimeSpan.FromMilliseconds(_time0);
            }
            else if (_time0 == 0)
            {
                // At 0 elapsed, the full duration is shown.
                ts = TimeSpan.FromMilliseconds(_timeCombatD);
            }
            else
            {
                // Otherwise remaining time plus one second: with 240000 ms and 500 elapsed, 240500
                // ms is sent; at 1000 elapsed, 240000.
                ts = TimeSpan.FromMilliseconds(_timeCombatD + 1000 - _time0);
            }
            DialogControleur.CS.SetTimer(0, ts);
            DialogControleur.SPECT.SetTimer(0, ts);
        }
        /// <summary>
        /// Measures time since each reference and feeds it to the active clocks; when the combat
        /// clock is stopped it also refreshes unfinished combats and starts the sponsor logos once.
        /// </summary>
        void dispatcherTimer0_Tick(object sender, EventArgs e)
        {
            if (DialogControleur.CS == null)
            {
                // Ce cas est rarissime mais la toutefois il est possible que le DispatcherTimer soit utile
                // alors qu'il n'a pas encore été arrêté
                return;
            }
            // Deltas use time of day in ms; references that are not moved while a clock is stopped
            // make StartTimer reset them before counting resumes.
            TimeSpan now = DateTime.Now.TimeOfDay;
            double delta0 = now.TotalMilliseconds - _time0Reference.TotalMilliseconds;
            double delta1 = now.TotalMilliseconds - _timeOsaekomiReference.TotalMilliseconds;

            // The idle work runs only while the combat clock is stopped.
            if (!_startTimer0)
            {
                // TotalSeconds keeps its fraction, so two ticks 100 ms apart normally differ and
                // this branch runs on most idle ticks.
                if (now.TotalSeconds != _timeLastCombat.TotalSeconds)
                {
                    _timeLastCombat = now;
                    using (TimedLock.Lock(((ICollection)DialogControleur.CS.Combats).SyncRoot))
                    {
                        // Only combats with no winner on this device's tapis are visited, inside a
                        // TimedLock on the collection's SyncRoot so the list is not changed during
                        // the loop.
                        foreach (Combat combat in DialogControleur.CS.Combats.Where(o => o.vainqueur == null && o.tapis == DialogControleur.DC.Tapis))
                        {
                            combat.id = combat.id;
                        }
                    }
                }

                // Requires at least one sponsor logo; _startLogo stays set afterwards.
                if (!_startLogo && DialogControleur.DC.ServerData.Logos.Sponsors.Count > 0)
                {
                    _startLogo = true;
                    DialogControleur.SPECT.LanceLogos();
                }
            }
            if (_startTimer0)
            {
                // The reference moves before the delta is applied, so each tick counts only the
                // time since the previous one.
                _time0Reference = now;
                SubstractMillisecond(delta0);
            }
            // Both hold clocks share one counter; while sonomama is on, the reference is not
            // moved, and StartTimer resets it on resume.
            if ((_startOseakmi1 || _startOseakmi2) && !_isSonomama)
            {
                _timeOsaekomiReference = now;
                SubstractMillisecondOsaekomi(delta1);
            }
        }
        /// <summary>
        /// Adds hold time and acts only on ticks where the whole-second count changes, for example
        /// from 9950 + 100 = 10050 ms, second 9 to 10. Thresholds match on equality, so each rule
        /// fires on the tick where the count first becomes that second.
        /// </summary>
        private void SubstractMillisecondOsaekomi(double nb)
        {
            int oldValue = (int)(_timeOsaekomi / 1000);
            _timeOsaekomi += nb;
            int newValue = (int)(_timeOsaekomi / 1000);
            // Between whole-second changes nothing is redrawn, so the hold displays update once
            // per second.
            if (oldValue != newValue)
            {
                if (_startOseakmi1)
                {
                    DialogControleur.CS.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.SPECT.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
                }
                if (_startOseakmi2)
                {
                    DialogControleur.CS.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.SPECT.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
                }
                // The ippon threshold turns the holder's pending waza-ari into ippon, then stops
                // the hold and the combat clock; StopTimer(0) also clears both hold flags, so
                // later checks in this call find no holder.
                if (_timeImmobilisationIpponD == newValue)
                {
                    DialogControleur.DC.GestionSons.MediaGong.Play();
                    // The holder is found from the flags; StartTimer never sets both, so else-if
                    // picks exactly one.
                    if (_startOseakmi1)
                    {
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Substract, true);
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                        StopTimer(1, false);
                        StopTimer(0, false);
                    }
                    else if (_startOseakmi2)
                    {
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Substract, true);
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                        StopTimer(2, false);
                        StopTimer(0, false);
                    }
                }
                // Outside ProLeague the waza-ari threshold replaces the holder's yuko with a
                // waza-ari; the clocks stop only when the condition below holds.
                if (!DialogControleur.DC.ServerData.competition.IsProLeague())
                {
                    if (_timeImmobilisationWazaD == newValue)
                    {
                        if (_startOseakmi1)
                        {
                            DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, true);
                            DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            // The add above goes to the pending count, so Waza1 is still the
                            // committed count: 1 means this waza-ari is the fighter's second.
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 1)
                            {
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                                StopTimer(1, false);
                                StopTimer(0, false);
                            }
                        }
                        else if (_startOseakmi2)
                        {
                            DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Substract, true);
                            DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 1)
                            {
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                                StopTimer(2, false);
                                StopTimer(0, false);
                            }
                        }
                    }
                }
                // ProLeague scoring depends on the hold second and the holder's current Ippon,
                // Waza and pending counts instead of the waza-ari threshold.
                if (DialogControleur.DC.ServerData.competition.IsProLeague())
                {
                    // From second 10 to 19, each branch adds a waza-ari for one score combination.
                    // Each branch requires a zero pending count, so if SetScore raises it, later
                    // seconds in this range add nothing more.
                    if (newValue >= 10 && newValue <= 19)
                    {
                        if (_startOseakmi1)
                        {
                            // The conditions are tested one after another against live score
                            // values, so a SetScore call in one branch can change what the next
                            // branch sees in the same tick.
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 2 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            // Three committed waza-ari and no ippon: the added waza-ari ends the
                            // hold. StopTimer(1, false, false) keeps _timeOsaekomi, so the hold
                            // display keeps its value.
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 3 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                                StopTimer(1, false, false);
                                StopTimer(0, false);
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                            }
                            // One ippon plus one waza-ari also ends the hold; this branch tests
                            // the pending ippon count instead of the pending waza-ari count.
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                                StopTimer(1, false, false);
                                StopTimer(0, false);
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                            }
                        }
                        else if (_startOseakmi2)
                        {
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 2 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 3 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                                StopTimer(2, false, false);
                                StopTimer(0, false);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                                DialogControleur.DC.GestionSons.MediaGong.Play();
                                StopTimer(2, false, false);
                                StopTimer(0, false);
                            }
                        }
                    }
                    else if (newValue == 20)
                    {
                        // At second 20, adds an ippon for the listed combinations without stopping
                        // the clocks. If the ippon threshold is also 20, the earlier branch has
                        // already stopped the hold and cleared both flags, so this block adds
                        // nothing.
                        if (_startOseakmi1)
                        {
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 2 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon1 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza1_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                        }
                        else if (_startOseakmi2)
                        {
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 2 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                            if (DialogControleur.DC.GestionCombat.GestionScore.Score.Ippon2 == 1 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2 == 0 && DialogControleur.DC.GestionCombat.GestionScore.Score.Waza2_tmp == 0)
                            {
                                DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                            }
                        }
                    }
                }
                // The yuko threshold adds a yuko to the holder in all competition modes.
                if (_timeImmobilisationYukoD == newValue)
                {
                    if (_startOseakmi1)
                    {
                        // In golden score the clocks are stopped before the score is added;
                        // StopTimer(0) has already cleared the hold flags, but this branch was
                        // chosen before that, so the yuko is still added.
                        if (IsInGoldenScore)
                        {
                            StopTimer(0, false);
                            StopTimer(1, false);
                        }
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Add, true);
                    }
                    else if (_startOseakmi2)
                    {
                        if (IsInGoldenScore)
                        {
                            StopTimer(0, false);
                            StopTimer(2, false);
                        }
                        DialogControleur.DC.GestionCombat.GestionScore.SetScore(2, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Add, true);
                    }
                }
            }
        }

        private int _waza = 0;

        /// <summary>
        /// timer 0 is the combat clock and 1 or 2 are the fighters' holds; isSonomama marks a
        /// resume after sonomama. The elapsed value and the thresholds are passed to both displays
        /// at the end.
        /// </summary>
        public void StartTimer(int timer, int waza, bool isSonomama)
        {
            _waza = waza;
            double time = 0;
            switch (timer)
            {
                case 0:
                    // A first start stamps debut on whichever current combat or rencontre exists
                    // and announces the start; a combat loaded in golden score counts as started
                    // and takes the resume branch.
                    if (!IsStartCombat)
                    {
                        if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                        {
                            DialogControleur.DC.GestionCombat.CurrentCombat.debut = DateTime.Now;
                        }
                        if (DialogControleur.DC.GestionCombat.CurrentRencontre != null)
                        {
                            DialogControleur.DC.GestionCombat.CurrentRencontre.debut = DateTime.Now;
                        }
                        DialogControleur.DC.GestionJudoTV.EnvoieDebutCombat();
                    }
                    else
                    {
                        // Resume: a rencontre sends its remaining time, or its golden elapsed
                        // time, in seconds; with 240000 ms and 65000 elapsed, temps becomes 175.
                        if (DialogControleur.DC.GestionCombat.CurrentRencontre != null)
                        {
                            if (_isInGoldenScore)
                            {
                                DialogControleur.DC.GestionCombat.CurrentRencontre.temps = TimeSpan.FromMilliseconds(_time0).TotalSeconds;
                            }
                            else
                            {
                                DialogControleur.DC.GestionCombat.CurrentRencontre.temps = TimeSpan.FromMilliseconds(_timeCombatD - _time0).TotalSeconds;
                            }
                            DialogControleur.DC.GestionJudoTV.EnvoieContinuer(TimeSpan.FromSeconds(DialogControleur.DC.GestionCombat.CurrentRencontre.temps));
                        }
                        else if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                        {
                            // A single combat sends tempsCombat minus the stored temps, with 300
                            // for ProLeague; StopTimer stores the elapsed seconds in temps outside
                            // golden score, so 240 − 65 gives 175 s.
                            int tempscombat = DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat;
                            if (DialogControleur.DC.ServerData.competition.IsProLeague())
                            {
                                tempscombat = 300;
                            }
                            DialogControleur.DC.GestionJudoTV.EnvoieContinuer(TimeSpan.FromSeconds(tempscombat - DialogControleur.DC.GestionCombat.CurrentCombat.temps));
                        }
                    }
                    // The reference must be reset here: it was not moved while stopped, and
                    // without the reset the first tick would count the whole pause.
                    _time0Reference = DateTime.Now.TimeOfDay;
                    time = _time0;
                    _startTimer0 = true;
                    break;
                case 1:
                    // Starting one hold clears the other, so a hold can pass from one fighter to
                    // the other.
                    _startOseakmi1 = true;
                    _startOseakmi2 = false;
                    // Taking over a hold already under way keeps the counter and reference running
                    // and hands the hold to fighter 1 in the score. A fresh hold or a sonomama
                    // resume resets the reference instead.
                    if (!isSonomama && _timeOsaekomi > 0)
                    {
                        DialogControleur.DC.GestionCombat.GestionScore.Score.ChangeJudokaOsaekomi(1);
                        DialogControleur.CS.SetScore();
                        DialogControleur.SPECT.SetScore();
                    }
                    else
                    {
                        // Only the reference is reset here; the counter itself is cleared by
                        // StopTimer or SetCombat/SetRencontre.
                        _timeOsaekomiReference = DateTime.Now.TimeOfDay;
                    }
                    // Only the CS display is told to stop the other fighter's hold timer.
                    DialogControleur.CS.StopTimer(2, false);
                    time = _timeOsaekomi;
                    DialogControleur.CS.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.SPECT.SetTimer(1, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.DC.GestionJudoTV.EnvoieOsaekomiStart(DialogControleur.DC.GestionCombat.GestionTemps._timeOsaekomiReference, 1);
                    break;
                case 2:
                    _startOseakmi1 = false;
                    _startOseakmi2 = true;
                    if (!isSonomama && _timeOsaekomi > 0)
                    {
                        DialogControleur.DC.GestionCombat.GestionScore.Score.ChangeJudokaOsaekomi(2);
                        DialogControleur.CS.SetScore();
                        DialogControleur.SPECT.SetScore();
                    }
                    else
                    {
                        _timeOsaekomiReference = DateTime.Now.TimeOfDay;
                    }
                    DialogControleur.CS.StopTimer(1, false);
                    time = _timeOsaekomi;
                    DialogControleur.CS.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.SPECT.SetTimer(2, TimeSpan.FromMilliseconds(_timeOsaekomi));
                    DialogControleur.DC.GestionJudoTV.EnvoieOsaekomiStart(DialogControleur.DC.GestionCombat.GestionTemps._timeOsaekomiReference, 2);
                    break;
            }
            // Threshold spans are rebuilt from the double fields; these locals hide the static
            // fields of the same names, so the static values are not read here.
            TimeSpan _timeImmobilisationIppon = TimeSpan.FromSeconds(_timeImmobilisationIpponD);
            TimeSpan _timeImmobilisationWaza = TimeSpan.FromSeconds(_timeImmobilisationWazaD);
            TimeSpan _timeImmobilisationYuko = TimeSpan.FromSeconds(_timeImmobilisationYukoD);
            // The ippon span is passed in two argument positions.
            DialogControleur.SPECT.StartTimer(timer, time, _timeImmobilisationIppon, _timeImmobilisationIppon, _timeImmobilisationWaza, _timeImmobilisationYuko);
            DialogControleur.CS.StartTimer(timer, time, _timeImmobilisationIppon, _timeImmobilisationIppon, _timeImmobilisationWaza, _timeImmobilisationYuko);
        }
        /// <summary>
        /// Stops a clock, records time for the current encounter, reports the pause or hold end,
        /// and tells both displays. Stopping timer 0 also stops both holds.
        /// </summary>
        public void StopTimer(int timer, bool IsSonomama, bool resetTimeOsaekomi = true)
        {
            switch (timer)
            {
                case 0:
                    // The reference is moved so the next StartTimer begins from a fresh point.
                    _time0Reference = DateTime.Now.TimeOfDay;
                    // Enregistrement dans le logiciel du temps de combat
                    if (DialogControleur.DC.GestionCombat.CurrentRencontre != null)
                    {
                        // A rencontre stores seconds as duration + golden elapsed, so 240000 +
                        // 35000 ms gives 275. Outside golden score it stores the remaining
                        // seconds.
                        if (_isInGoldenScore)
                        {
                            DialogControleur.DC.GestionCombat.CurrentRencontre.temps = TimeSpan.FromMilliseconds(_timeCombatD + _time0).TotalSeconds;
                        }
                        else
                        {
                            DialogControleur.DC.GestionCombat.CurrentRencontre.temps = TimeSpan.FromMilliseconds(_timeCombatD - _time0).TotalSeconds;
                        }
                        DialogControleur.DC.GestionCombat.CurrentRencontre.fin = DateTime.Now;
                        if (_isInGoldenScore)
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoiePause(TimeSpan.FromMilliseconds(_time0));
                        }
                        else
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoiePause(TimeSpan.FromSeconds(DialogControleur.DC.GestionCombat.CurrentRencontre.temps));
                        }
                    }
                    else if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                    {
                        // A single combat stores duration + elapsed in golden score, but plain
                        // elapsed seconds otherwise; StartTimer's resume computation relies on
                        // this elapsed form.
                        if (_isInGoldenScore)
                        {
                            DialogControleur.DC.GestionCombat.CurrentCombat.temps = TimeSpan.FromMilliseconds(_timeCombatD + _time0).TotalSeconds;
                        }
                        else
                        {
                            DialogControleur.DC.GestionCombat.CurrentCombat.temps = TimeSpan.FromMilliseconds(_time0).TotalSeconds;
                        }
                        DialogControleur.DC.GestionCombat.CurrentCombat.fin = DateTime.Now;
                        // The pause value sent is the fixed or configured length minus the stored
                        // seconds.
                        if (DialogControleur.DC.IsCompetitionProLeague())
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoiePause(TimeSpan.FromSeconds(300 - DialogControleur.DC.GestionCombat.CurrentCombat.temps));
                        }
                        else
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoiePause(TimeSpan.FromSeconds(DialogControleur.DC.GestionCombat.CurrentCombat.tempsCombat - DialogControleur.DC.GestionCombat.CurrentCombat.temps));
                        }
                    }
                    // Both holds are stopped with the same sonomama flag before the combat clock's
                    // own flag is cleared.
                    StopTimer(1, IsSonomama);
                    StopTimer(2, IsSonomama);
                    _startTimer0 = false;
                    break;
                case 1:
                    // The reference moves even under sonomama, so resuming does not count the
                    // paused span.
                    _timeOsaekomiReference = DateTime.Now.TimeOfDay;
                    // Under sonomama the hold flags are kept; the tick freezes the count only
                    // through the IsSonomama property. Otherwise, both flags are cleared whichever
                    // fighter held.
                    if (!IsSonomama)
                    {
                        if (_startOseakmi1)
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoieOsaekomiEnd(DialogControleur.DC.GestionCombat.GestionTemps._timeOsaekomiReference, _startOseakmi1 ? 1 : 2);
                        }
                        _startOseakmi1 = false;
                        _startOseakmi2 = false;
                        // Passing false keeps the elapsed hold time, as the ProLeague end-of-hold
                        // branches do.
                        if (resetTimeOsaekomi)
                            _timeOsaekomi = 0;
                    }
                    break;
                case 2:
                    _timeOsaekomiReference = DateTime.Now.TimeOfDay;
                    if (!IsSonomama)
                    {
                        if (_startOseakmi2)
                        {
                            DialogControleur.DC.GestionJudoTV.EnvoieOsaekomiEnd(DialogControleur.DC.GestionCombat.GestionTemps._timeOsaekomiReference, _startOseakmi1 ? 1 : 2);
                        }
                        _startOseakmi1 = false;
                        _startOseakmi2 = false;
                        if (resetTimeOsaekomi)
                            _timeOsaekomi = 0;
                    }
                    break;
            }

            DialogControleur.SPECT.StopTimer(timer, IsSonomama);
            DialogControleur.CS.StopTimer(timer, IsSonomama);
        }

        /// <summary>
        /// Alerts when the time since p1's last combat is below the required recovery time, in
        /// seconds.
        /// </summary>
        public static void RespecteRecuperation(Participant p1)
        {
            TimeSpan ts = DateTime.Now - p1.dernierCombat;
            int tempsRecuperation = 0;

            // The combat value is read last, so when both a rencontre and a combat are current,
            // the combat's recovery time wins; with neither, it stays 0 and no alert appears for a
            // past last-combat time.
            if (DialogControleur.DC.GestionCombat.CurrentRencontre != null)
            {
                tempsRecuperation = DialogControleur.DC.GestionCombat.CurrentRencontre.tempsRecuperation;
            }
            if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
            {
                tempsRecuperation = DialogControleur.DC.GestionCombat.CurrentCombat.tempsRecuperation;
            }

            bool AffichageMessageRecuperation = ts.TotalSeconds < tempsRecuperation;

            //temps de recuperation non respecté
            if (ts.TotalSeconds < tempsRecuperation)
            {
                // Remaining whole seconds: with 600 required and 475.8 elapsed, 600 − 475 = 125.
                int tempsRestant = tempsRecuperation - (int)ts.TotalSeconds;
                Judoka j = null;
                // The name comes from the current combat's participant1, or in team competitions
                // the rencontre's judoka1, looked up by id rather than taken from p1.
                using (TimedLock.Lock(((object)DialogControleur.DC.ServerData.Participants.Judokas as ICollection).SyncRoot))
                {
                    if (!DialogControleur.DC.IsCompetitionEquipe())
                        j = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == DialogControleur.DC.GestionCombat.CurrentCombat.participant1);
                    else
                        j = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == DialogControleur.DC.GestionCombat.CurrentRencontre.judoka1);
                }
                if (j != null)
                {
                    // If no judoka matches the id, no alert is shown.
                    string message = "Le temps de récupération de " + j.nom + "  " + j.prenom + " n'est pas respecté !\n";
                    // 125 s shows as 2 mn. and 5 s.
                    message += "Il lui reste " + (tempsRestant / 60) + " mn. et " + (tempsRestant % 60) + " s.";
                    string title = "Temps de récupération";
                    LogTools.Alert(message, title, "OK");
                }
            }
        }
    }
}
