/*
 * Runs the team-match commissioner window's clock and osaekomi displays, its progress-bar
 * animations, XML import and export, saving of a bout and its keyboard commands. Click and command
 * handlers forward to the shared DialogControleur.DC (GestionTemps, GestionScore, GestionCombat),
 * and the public StopTimer updates the buttons and labels when a timer stops. The osaekomi
 * animations are held both in _storyboard1/_storyboard2 and in Resources under
 * "R1_story"/"R2_story". construct_Storyboard creates them and StopTimer pauses or drops them.
 * Saving a bout defers the team-result check by one second; that check either raises the tie popup
 * or shows the validation panel, and both paths store the saved combat in _combatSavedTemp.
 */
using AppCommissaire.Controles;
using AppCommissaire.IHM.Server;
using AppCommissaire.Tools;
using KernelImpl.Noyau.Deroulement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Tools.Export;
using Tools.Outils;
using Tools.Windows;
using Microsoft.Win32;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWndow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {

        #region Timer

        /// <summary>
        /// Timer 0 is the main clock; 1 and 2 are the osaekomi timers of judoka 1 and 2. Any other
        /// value changes nothing. IsSonomama true leaves the labels alone and keeps the paused
        /// storyboards instead of dropping them.
        /// </summary>
        public void StopTimer(int timer, bool IsSonomama)
        {
            // Both are fetched up front but only read in cases 1 and 2.
            GestionTemps gestionTemps = DialogControleur.DC.GestionCombat.GestionTemps;
            GestionScore gestionScore = DialogControleur.DC.GestionCombat.GestionScore;
            switch (timer)
            {
                case 0:
                    // The clock turns red and saving becomes possible whenever the main clock
                    // stops, whether it is a full stop or a sonomama.
                    TextBlockTime.Foreground = new SolidColorBrush() { Color = Colors.Red };
                    ButSaveCombat.IsEnabled = true;
                    // On a full stop the label goes back to "Hajime", sonomama is disabled, and
                    // both osaekomi buttons are disabled unless golden score is in progress.
                    if (!IsSonomama)
                    {
                        LabelHajime.Content = "Hajime";
                        ButSonomama.IsEnabled = false;
                        // A new current combat takes its golden-score state from its own
                        // goldenScore flag. Otherwise, including when there is no current combat,
                        // the state comes from GestionTemps.IsInGoldenScore.
                        if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                        {
                            if (DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
                            {
                                if (DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore == false)
                                {

                                    ButOsaekomi1.IsEnabled = false;
                                    ButOsaekomi2.IsEnabled = false;
                                }
                            }
                            else
                            {
                                if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore == false)
                                {

                                    ButOsaekomi1.IsEnabled = false;
                                    ButOsaekomi2.IsEnabled = false;
                                }
                            }
                        }
                        else
                        {
                            if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore == false)
                            {

                                ButOsaekomi1.IsEnabled = false;
                                ButOsaekomi2.IsEnabled = false;
                            }
                        }

                    }
                    else
                    {
                        // During sonomama, Hajime is disabled along with both osaekomi buttons.
                        ButOsaekomi1.IsEnabled = false;
                        ButOsaekomi2.IsEnabled = false;
                        ButHajime.IsEnabled = false;
                    }
                    break;

                case 1:
                    if (!IsSonomama)
                    {
                        // The time and bar are hidden only if judoka 1 has no provisional Ippon,
                        // Waza or Yuko, so an osaekomi that already earned something stays on
                        // screen.
                        LabelOsaekomi1.Content = "Osaekomi";
                        if (gestionScore.Score != null)
                        {
                            if (gestionScore.Score.Ippon1_tmp == 0 && gestionScore.Score.Waza1_tmp == 0 && gestionScore.Score.Yuko1_tmp == 0)
                            {

                                TextBlockTime1.Visibility = Visibility.Collapsed;
                                R1.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    // Both storyboards are paused when either osaekomi stops. This judoka's
                    // storyboard is released only on a full stop with neither osaekomi still
                    // flagged as running; the other one is paused but never released here.
                    if (_storyboard1 != null)
                    {
                        _storyboard1.Pause();
                        if (!IsSonomama && !gestionTemps.StartOseakmi1 && !gestionTemps.StartOseakmi2)
                        {
                            _storyboard1 = null;
                        }
                    }
                    if (_storyboard2 != null)
                    {
                        _storyboard2.Pause();
                    }
                    break;
                // Mirror of case 1 for judoka 2, with the same release rule for _storyboard2.
                case 2:
                    if (!IsSonomama)
                    {
                        LabelOsaekomi2.Content = "Osaekomi";
                        if (gestionScore.Score != null)
                        {
                            if (gestionScore.Score.Ippon2_tmp == 0 && gestionScore.Score.Waza2_tmp == 0 && gestionScore.Score.Yuko2_tmp == 0)
                            {
                                TextBlockTime2.Visibility = Visibility.Collapsed;
                                R2.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    if (_storyboard2 != null)
                    {
                        _storyboard2.Pause();
                        if (!IsSonomama && !gestionTemps.StartOseakmi1 && !gestionTemps.StartOseakmi2)
                        {
                            _storyboard2 = null;
                        }
                    }
                    if (_storyboard1 != null)
                    {
                        _storyboard1.Pause();
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides the osaekomi time and bar for judoka 1 or 2; any other value does nothing.
        /// </summary>
        public void CollapseOsaekomi(int judoka)
        {
            if (judoka == 1)
            {
                TextBlockTime1.Visibility = Visibility.Collapsed;
                R1.Visibility = Visibility.Collapsed;
            }
            if (judoka == 2)
            {
                TextBlockTime2.Visibility = Visibility.Collapsed;
                R2.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Builds and starts one storyboard that grows the width of the rectangle named "R"+judoka
        /// and shifts the colour of "MyAnimatedBrush"+judoka over timeMax. The tY and tW keyframes
        /// land on the yuko and waza-ari marks.
        /// </summary>
        private void construct_Storyboard(int judoka, TimeSpan timeMax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
        {
            Duration duration = new Duration(timeMax);
            Storyboard storyboard = new Storyboard();
            storyboard.Duration = duration;

            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(doubleAnimationUsingKeyFrames, "R" + judoka.ToString());
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("Width"));

            // Every width is a fraction of the separator's rendered width. Before layout
            // ActualWidth is 0, and then every keyframe is 0.
            var sep = RectSepatator.ActualWidth;

            // Widths are 0 at start, sep/6 at tY, sep/2 at tW and 5·sep/6 at timeMax; with sep =
            // 600 that is 0, 100, 300 and 500.
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)) });
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = sep / (double)6, KeyTime = KeyTime.FromTimeSpan(tY) });
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = sep / (double)3 + sep / (double)6, KeyTime = KeyTime.FromTimeSpan(tW) });
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = sep - sep / (double)6, KeyTime = KeyTime.FromTimeSpan(timeMax) });
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            ColorAnimationUsingKeyFrames colorAnimationUsingKeyFrames = new ColorAnimationUsingKeyFrames();
            Storyboard.SetTargetName(colorAnimationUsingKeyFrames, "MyAnimatedBrush" + judoka.ToString());
            Storyboard.SetTargetProperty(colorAnimationUsingKeyFrames, new PropertyPath("Color"));

            colorAnimationUsingKeyFrames.KeyFrames.Add(new LinearColorKeyFrame() { Value = Colors.Green, KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)) });
            // The orange point uses the seconds component of timeMax (0–59), not TotalSeconds, and
            // integer division. A 20 s maximum turns orange at 10 s; a 25 s maximum turns orange
            // at 12 s.
            colorAnimationUsingKeyFrames.KeyFrames.Add(new LinearColorKeyFrame() { Value = Colors.Orange, KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(timeMax.Seconds / 2)) });
            colorAnimationUsingKeyFrames.KeyFrames.Add(new LinearColorKeyFrame() { Value = Colors.Red, KeyTime = KeyTime.FromTimeSpan(timeMax) });
            storyboard.Children.Add(colorAnimationUsingKeyFrames);


            // The old storyboard under the same key is removed first, because adding a key that
            // already exists to a ResourceDictionary throws.
            if (Resources.Contains("R" + judoka.ToString() + "_story"))
            {
                Resources.Remove("R" + judoka.ToString() + "_story");
            }

            Resources.Add("R" + judoka.ToString() + "_story", storyboard);
            // Any judoka value other than 1 is stored as _storyboard2.
            if (judoka == 1)
            {
                _storyboard1 = storyboard;
            }
            else
            {
                _storyboard2 = storyboard;
            }
            // Starts immediately from zero. StopTimer later pauses it through the field stored
            // just above.
            storyboard.Begin();
        }
        #endregion
        #region Listener
        /// <summary>
        /// Reads SecondText as whole seconds and passes milliseconds, so "5" adds 5000 ms. Text
        /// that doesn't parse is ignored, and the box resets to "1" either way.
        /// </summary>
        private void AddSecond_Click(object sender, RoutedEventArgs e)
        {
            int temps = 0;
            if (Int32.TryParse(SecondText.Text, out temps))
            {
                DialogControleur.DC.GestionCombat.GestionTemps.AddMillisecond(temps * 1000);
            }
            SecondText.Text = "1";
        }

        /// <summary>
        /// Same parsing as AddSecond_Click, but the amount is subtracted from the clock.
        /// </summary>
        private void SubstractSecond_Click(object sender, RoutedEventArgs e)
        {
            int temps = 0;
            if (Int32.TryParse(SecondText.Text, out temps))
            {
                DialogControleur.DC.GestionCombat.GestionTemps.SubstractMillisecond(temps * 1000);
            }
            SecondText.Text = "1";
        }

        /// <summary>
        /// The seconds box can take keyboard focus only while the mouse is over it; MouseLeave
        /// takes that back.
        /// </summary>
        private void SecondText_MouseEnter(object sender, MouseEventArgs e)
        {
            SecondText.Focusable = true;
        }

        private void SecondText_MouseLeave(object sender, MouseEventArgs e)
        {
            SecondText.Focusable = false;
        }

        /// <summary>
        /// Toggles judoka 1's osaekomi. When it isn't running, it starts timer 1 with the integer
        /// typed in WazaAriText1; Int32.Parse throws if that box isn't numeric. When it is running,
        /// it stops timer 1.
        /// </summary>
        private void ButOsaekomi1_Click(object sender, RoutedEventArgs e)
        {
            if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1 == false)
            {
                DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(1, Int32.Parse(WazaAriText1.Text), false);
            }
            else
            {
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(1, false, true);
            }
        }
        /// <summary>
        /// Valid and Remove both call ValidOsaekomi for judoka 1, with true and false respectively.
        /// </summary>
        private void ButValidOsaekomi1_Click(object sender, RoutedEventArgs e)
        {
            DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(1, true);
        }
        private void ButRemoveOsaekomi1_Click(object sender, RoutedEventArgs e)
        {
            DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(1, false);
        }
        /// <summary>
        /// Same toggle for judoka 2, reading WazaAriText2.
        /// </summary>
        private void ButOsaekomi2_Click(object sender, RoutedEventArgs e)
        {
            if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2 == false)
            {
                DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(2, Int32.Parse(WazaAriText2.Text), false);
            }
            else
            {
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(2, false, true);
            }
        }
        private void ButValidOsaekomi2_Click(object sender, RoutedEventArgs e)
        {
            DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(2, true);
        }
        private void ButRemoveOsaekomi2_Click(object sender, RoutedEventArgs e)
        {
            DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(2, false);
        }
        #endregion

        #region ButtonListener
        /// <summary>
        /// Opens the server search dialog modally.
        /// </summary>
        private void BoutonFindServer_Click_1(object sender, RoutedEventArgs e)
        {
            RechercheServer recherche = new RechercheServer();
            recherche.ShowDialog();
        }

        /// <summary>
        /// Completion handler shared by import and export; it pairs with the MI_In(true, …) call at
        /// the start of Importer and Exporter.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Choix du fichier ...");
        }


        /// <summary>
        /// Runs on a BackgroundWorker thread. Only the file dialog is sent to the UI thread;
        /// loading the file and calling DC.Importer happen on the worker thread. Cancelling the
        /// dialog does nothing further.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Choix du fichier ...");
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";

            // Dispatcher.Invoke shows the dialog on the window's STA UI thread, because the worker
            // runs on an MTA thread-pool thread.
            var Result = Dispatcher.Invoke<bool?>(() => dlg.ShowDialog());
            if (Result == true)
            {
                string filename = dlg.FileName;
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                {
                    // Any "valeur" element at any depth is accepted, and only the first one is
                    // used. Exporter writes exactly one, under a "serverjudo" root.
                    XDocument document = XDocument.Load(fs);
                    var element = document.Descendants("valeur").FirstOrDefault();
                    if (element == null)
                    {

                        string msg = "Le format de fichier est incorect !";
                        string caption = "Imporation";
                        LogTools.Alert(msg, caption, "OK");
                        return;
                    }
                    // The stream stays open during DC.Importer because the call is inside the
                    // using block.
                    DialogControleur.DC.Importer(element);
                }
            }
        }

        /// <summary>
        /// Wires Importer and the shared completion handler and starts the worker; the click
        /// returns at once.
        /// </summary>
        private void ButImport_Click_1(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Importer;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The whole document is built before the file is chosen, so DC.Exporter() runs even if the
        /// dialog is then cancelled, and the result is discarded.
        /// </summary>
        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Choix du fichier ...");
            XDocument document = new XDocument();
            XElement tournament = new XElement("serverjudo");
            document.Add(tournament);
            XElement user = new XElement("valeur");
            tournament.Add(user);
            // Today's date is stamped as a day-month-year string attribute on the "valeur"
            // element.
            user.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            foreach (XElement e in DialogControleur.DC.Exporter())
            {
                user.Add(e);
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            var Result = Dispatcher.Invoke<bool?>(() => dlg.ShowDialog());
            if (Result == true)
            {
                string filename = dlg.FileName;
                // FileMode.Create overwrites an existing file of the same name.
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create))
                {
                    document.Save(fs);
                }
            }
        }

        /// <summary>
        /// Same worker pattern as ButImport_Click_1, running Exporter.
        /// </summary>
        private void ButExport_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Exporter;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync();
        }

        private void ButLoadOld_Click_1(object sender, RoutedEventArgs e)
        {
            FileTools.LoadOldData();
        }

        /// <summary>
        /// Saves the current rencontre with its winner, tie or nothing, after confirming a tie when
        /// the rules allow one. One second later it checks whether every rencontre of the team
        /// combat is finished.
        /// </summary>
        private void ButSaveCombat_Click_1(object sender, RoutedEventArgs e)
        {
            AppCommissaire.Controles.DialogControleur dialog = AppCommissaire.Controles.DialogControleur.DC;
            AppCommissaire.Controles.Score score = dialog.GestionCombat.GestionScore.Score;
            // Without a current rencontre nothing happens, and the combat and rencontre lists keep
            // their current enabled state.
            if (dialog.GestionCombat.CurrentRencontre == null)
            {
                return;
            }
            // The lists are re-enabled before the tie question, so they stay enabled even if the
            // user declines the tie.
            ListBoxCombats.IsEnabled = true;
            ListBoxRencontres.IsEnabled = true;
            KernelImpl.Noyau.Deroulement.Combat c = dialog.GestionCombat.CurrentCombat;
            KernelImpl.Noyau.Deroulement.Rencontre r = dialog.GestionCombat.CurrentRencontre;
            int? vainqueurElement = null;

            bool egalite = false;

            // In pro-league mode, a tie is possible when the first and last values returned by
            // getScoresProLeague are equal and the shidos either match or neither side has 3.
            // Shido 3–1 blocks a tie; 3–3 or 2–0 allows it.
            if (AppCommissaire.Controles.DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                var scores = OutilsTools.getScoresProLeague(score.Waza1, score.Ippon1, score.Yuko1, score.Shido1,
                                                               score.EtatCombattant1, score.Waza2, score.Ippon2,
                                                               score.Yuko2, score.Shido2, score.EtatCombattant2);
                var scorePoule = scores.First();
                var scoreClassement = scores.Last();
                if (scorePoule == scoreClassement && (score.Shido1 == score.Shido2 || (score.Shido1 != 3 && score.Shido2 != 3)))
                {
                    egalite = true;
                }
            }
            else
            {
                // In other modes, a tie is offered only in golden score with neither winner box
                // checked and both sides below 3 shido.
                if (score.HasGoldenScore() && !Vainqueur1.IsChecked.Value && !Vainqueur2.IsChecked.Value
                    && score.EtatCombat == global::Tools.Enum.EtatCombatEnum.GoldenScore
                    && score.Shido1 < 3 && score.Shido2 < 3)
                {
                    egalite = true;
                }
            }

            if (egalite)
            {
                DialogParameters parameters = new DialogParameters();
                parameters.OkButtonContent = "Oui";
                parameters.CancelButtonContent = "Non";
                parameters.Content = "Etes-vous sûr de vouloir mettre égalité ?";
                parameters.Header = "Egalité";
                ConfirmWindow dialogw = new ConfirmWindow(parameters);
                dialogw.ShowDialog();
                if (dialogw.DialogResult.HasValue && dialogw.DialogResult.Value)
                {
                    // This is a hack with int.MinValue to say that there is an égalité
                    vainqueurElement = int.MinValue;
                }
                else
                {
                    // Declining the tie cancels the save completely.
                    return;
                }

            }

            // The combat is captured before SaveRencontre, so the deferred check counts the
            // rencontres of this combat whatever CurrentCombat refers to afterwards.
            KernelImpl.Noyau.Deroulement.Combat tmpCombatSaved = c;

            try
            {
                // A checked winner box replaces the tie marker, and Vainqueur1 wins if both are
                // checked. With neither box checked and no tie, null is saved.
                if (Vainqueur1.IsChecked.Value)
                    vainqueurElement = r.judoka1;
                else if (Vainqueur2.IsChecked.Value)
                    vainqueurElement = r.judoka2;

                dialog.GestionCombat.SaveRencontre(vainqueurElement);

            }
            catch (Exception ex)
            {
                // A lost server connection raises an alert and any other error is logged. In both
                // cases the deferred team check below still runs.
                if (ex is global::Tools.CustomException.ConnexionException)
                {
                    string msg = "La connexion au serveur à été perdue.\nVeuillez-vous reconnecter afin de pouvoir envoyer les résultats des combats.\n";
                    string caption = "Connexion serveur perdu";
                    LogTools.Alert(msg, caption, "OK");
                }
                else
                {
                    LogTools.Log(ex, global::Tools.Outils.LogTools.Level.ERROR);
                }
            }



            // The Windows Forms timer raises Tick on the UI thread. Stopping it at the end of the
            // tick makes it fire only once, one second after the save.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 1000; // 1 sec
            timer.Tick += delegate (object sender2, EventArgs args)
            {
                //Fin de rencontre
                if (ListBoxRencontres.Items.Count == 0)
                {
                    // An empty rencontre list is treated as the end of the team encounter. The
                    // rencontres counted are all those of the saved combat with a non-zero id.
                    List<KernelImpl.Noyau.Deroulement.Rencontre> rc = dialog.ServerData.Deroulement.Rencontres.Where(o => o.combat == tmpCombatSaved.id && o.id != 0).ToList();

                    bool egaliteEquipe = false;
                    int scoreJ1 = 0;
                    int scoreJ2 = 0;
                    int nbJ1 = 0;
                    int nbJ2 = 0;

                    foreach (var rencontre in rc)
                    {
                        // A rencontre whose winner is neither judoka, such as a tie or no result,
                        // gives each side CalculScoreWithEgalite. Otherwise the winner adds
                        // CalculeScore and the loser CalculeScorePerdant.
                        if (rencontre.vainqueur != rencontre.judoka1 && rencontre.vainqueur != rencontre.judoka2)
                        {
                            scoreJ1 += rencontre.CalculScoreWithEgalite(1);
                            scoreJ2 += rencontre.CalculScoreWithEgalite(2);
                        }
                        else
                        {
                            scoreJ1 += rencontre.vainqueur == rencontre.judoka1 ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                            scoreJ2 += rencontre.vainqueur == rencontre.judoka2 ? rencontre.CalculeScore() : rencontre.CalculeScorePerdant();
                        }

                        // The number of bouts won per side is counted separately from the points.
                        if (rencontre.judoka1 == rencontre.vainqueur)
                        {
                            nbJ1++;
                        }
                        if (rencontre.judoka2 == rencontre.vainqueur)
                        {
                            nbJ2++;
                        }
                    }

                    // Under rule 0 the teams are tied only if both points and wins match; under
                    // any other rule, equal wins are enough. With wins 2–2 and points 20–17, rule
                    // 0 gives no tie and the other rules give a tie.
                    if (dialog.ServerData.competition.reglementEquipe == 0)
                    {
                        if (scoreJ1 == scoreJ2 && nbJ1 == nbJ2)
                            egaliteEquipe = true;
                    }
                    else
                    {
                        if (nbJ1 == nbJ2)
                            egaliteEquipe = true;
                    }

                    // A team tie keeps the combat and sets _validerRencontreApresEgalite before
                    // showing the tie popup. Otherwise the validation panel is shown, the team
                    // winner text is cleared, and the spectator view shows the winner.
                    if (egaliteEquipe)
                    {
                        _combatSavedTemp = tmpCombatSaved;
                        _validerRencontreApresEgalite = true;
                        showPopupEgalite(false);
                    }
                    else
                    {
                        _combatSavedTemp = tmpCombatSaved;
                        validerRencontre.Visibility = Visibility.Visible;

                        vainqueur_equipe = string.Empty;

                        updateAffichageValiderRencontre(tmpCombatSaved);

                        //Popup vainqueur sur specta
                        AppCommissaire.Controles.DialogControleur.SPECT.AfficherVainqueur();
                    }
                }

                //Set rencontre
                if (ListBoxCombats.Items.Count == 0)
                {
                    // Every branch of this block sets the selection to null, so the rencontre
                    // selection is cleared whatever the two list counts are.
                    ListBoxRencontres.SelectedItem = null;
                }
                else
                {
                    if (ListBoxRencontres.Items.Count > 0)
                    {
                        ListBoxRencontres.SelectedItem = null;
                    }
                    else
                    {
                        ListBoxRencontres.SelectedItem = null;
                    }
                }

                timer.Stop();
            };
            timer.Start();
        }

        /// <summary>
        /// Returns the index in ListBoxCombats of the first combat that differs from combatEnCours
        /// by id and, when onlyPlayable is set, is playable; otherwise it returns -1. For [current,
        /// unplayable B, C] the result is 2, or 1 when onlyPlayable is false. Each item is cast to
        /// Combat, so an item of another type throws.
        /// </summary>
        public int RechercheProchainCombat(KernelImpl.Noyau.Deroulement.Combat combatEnCours, bool onlyPlayable = true)
        {
            if (ListBoxCombats.Items.Count == 0)
                return -1;
            int count = 0;
            bool find = false;
            foreach (var item in ListBoxCombats.Items)
            {
                KernelImpl.Noyau.Deroulement.Combat c = (KernelImpl.Noyau.Deroulement.Combat)item;
                if ((!onlyPlayable || c.IsPlayable) && (combatEnCours == null || c.id != combatEnCours.id))
                {
                    find = true;
                    break;
                }
                ++count;
            }
            if (find)
                return count;
            return -1;
        }

        /// <summary>
        /// Cancelling only gives control of the combat and rencontre lists back to the user.
        /// </summary>
        private void ButCancelCombat_Click_1(object sender, RoutedEventArgs e)
        {
            ListBoxCombats.IsEnabled = true;
            ListBoxRencontres.IsEnabled = true;
        }

        /// <summary>
        /// Opens the add-combat dialog modally; its result is not read here.
        /// </summary>
        private void ButAddCombat_Click(object sender, RoutedEventArgs e)
        {
            AddCombat addCombat = new AddCombat();
            addCombat.ShowDialog();
        }

        /// <summary>
        /// Opens the undo-combat dialog modally; its result is not read here.
        /// </summary>
        private void ButUndoCombat_Click(object sender, RoutedEventArgs e)
        {
            UndoCombatWindow undo = new UndoCombatWindow();
            undo.ShowDialog();
        }

        private void ButSite_Click_1(object sender, RoutedEventArgs e)
        {
            DialogControleur dialog = AppCommissaire.Controles.DialogControleur.DC;
            try
            {
                // The mini-site's address comes from the server. Any failure, such as a failure to
                // start the browser, is silently ignored.
                string url = ExportTools.GetURLSiteLocal(dialog.Connection.AdresseSite, dialog.Connection.PortSite, AppCommissaire.Controles.DialogControleur.DC.ServerData.competition.remoteId);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens team composition maximized for the current combat. Only on OK does it refresh the
        /// rencontre and re-initialise the spectator window, once, half a second later on the UI
        /// thread.
        /// </summary>
        private void ButChoixJudoka_Click(object sender, RoutedEventArgs e)
        {
            CompositionEquipeWindow composition = new CompositionEquipeWindow(DialogControleur.DC.GestionCombat.CurrentCombat);
            composition.WindowState = WindowState.Maximized;
            composition.ShowDialog();
            if (composition.DialogResult == true)
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 500;
                timer.Tick += delegate (object sender2, EventArgs args)
                {
                    AppCommissaire.Controles.DialogControleur.DC.GestionCombat.UpdateRencontre();
                    AppCommissaire.Controles.DialogControleur.SPECT.InitSpectateurWindow();
                    timer.Stop();
                };
                timer.Start();
            }
        }
        #endregion

        #region CommandBinding


        /// <summary>
        /// A lone Alt press arrives as Key.System with SystemKey LeftAlt or RightAlt and runs the
        /// SonomamaYoshi command. Marking it handled keeps it from reaching the window's default
        /// Alt handling. Alt+F arrives with SystemKey F and is not matched.
        /// </summary>
        public void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
            {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
                {
                    Command.SonomamaYoshi.Execute(null, this);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Each command handler calls the matching click handler with null arguments only while its
        /// button is enabled, so the keyboard follows the same rules as the mouse.
        /// </summary>
        public void CommandBinding_SonomamaYoshi(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButSonomama.IsEnabled)
            {
                ButSonomama_Click_1(null, null);
            }
        }

        public void CommandBinding_StartStopCombat(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButHajime.IsEnabled)
            {
                ButHajime_Click_1(null, null);
            }
        }

        public void CommandBinding_StartStopOsaekomi1(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButOsaekomi1.IsEnabled)
            {
                ButOsaekomi1_Click(null, null);
            }
        }
        public void CommandBinding_StartStopOsaekomi2(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButOsaekomi2.IsEnabled)
            {
                ButOsaekomi2_Click(null, null);
            }
        }

        public void CommandBinding_ValidOsaekomi1(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButValidOsaekomi1.IsEnabled)
            {
                ButValidOsaekomi1_Click(null, null);
            }
        }

        public void CommandBinding_ValidOsaekomi2(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButValidOsaekomi2.IsEnabled)
            {
                ButValidOsaekomi2_Click(null, null);
            }
        }

        public void CommandBinding_RemoveOsaekomi1(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButRemoveOsaekomi1.IsEnabled)
            {
                ButRemoveOsaekomi1_Click(null, null);
            }
        }
        public void CommandBinding_RemoveOsaekomi2(object sender, ExecutedRoutedEventArgs e)
        {
            if (ButRemoveOsaekomi2.IsEnabled)
            {
                ButRemoveOsaekomi2_Click(null, null);
            }
        }
        /// <summary>
        /// Score shortcuts call AddPoints with the matching add or remove button as the sender and
        /// null event args, for judoka 1 or 2.
        /// </summary>
        public void CommandBinding_Ippon1_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(IpponAdd1, null);
        }
        public void CommandBinding_Ippon2_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(IpponAdd2, null);
        }

        public void CommandBinding_Ippon1_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(IpponRemove1, null);
        }
        public void CommandBinding_Ippon2_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(IpponRemove2, null);
        }



        /// <summary>
        /// Waza-ari shortcuts follow the same pattern with the WazaAri buttons.
        /// </summary>
        public void CommandBinding_Wazari1_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(WazaAriAdd1, null);
        }
        public void CommandBinding_Wazari2_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(WazaAriAdd2, null);
        }

        public void CommandBinding_Wazari1_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(WazaAriRemove1, null);
        }
        public void CommandBinding_Wazari2_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(WazaAriRemove2, null);
        }


        /// <summary>
        /// Yuko shortcuts follow the same pattern with the Yuko buttons.
        /// </summary>
        public void CommandBinding_Yuko1_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(YukoAdd1, null);
        }
        public void CommandBinding_Yuko2_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(YukoAdd2, null);
        }

        public void CommandBinding_Yuko1_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(YukoRemove1, null);
        }
        public void CommandBinding_Yuko2_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(YukoRemove2, null);
        }



        /// <summary>
        /// Shido shortcuts follow the same pattern with the Shido buttons.
        /// </summary>
        public void CommandBinding_Shido1_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(ShidoAdd1, null);
        }
        public void CommandBinding_Shido2_Add(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(ShidoAdd2, null);
        }

        public void CommandBinding_Shido1_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(ShidoRemove1, null);
        }
        public void CommandBinding_Shido2_Remove(object sender, ExecutedRoutedEventArgs e)
        {
            AddPoints(ShidoRemove2, null);
        }
        #endregion

    }

}
