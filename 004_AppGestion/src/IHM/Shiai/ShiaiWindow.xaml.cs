/*
 * Main shiai window. A TransitionPanel shows one of three views (home page, event list, scheduling
 * control), and SelectUI holds which one is current; the buttons and Ctrl+Shift+Left/Right change
 * it. The constructor builds only the home page, and InitialisationControl builds the other two
 * later. If a view is selected before it exists, the busy indicator covers the panel until
 * InitialisationControl builds that view. The projection AnimationWindow is created on first
 * access and forgotten when it closes. Closing asks for confirmation, and once closed the window
 * stops the scanner and shuts the whole application down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AppGestion.Controles;
using AppGestion.IHM.Shiai.Accueil;
using AppGestion.IHM.Shiai.Deroulement;
using AppGestion.IHM.Shiai.Epreuves;
using AppGestion.IHM.Shiai.Epreuves.Animation;
using Telerik.Windows.Controls;
using Tools.Outils;
using Tools.Windows;

namespace AppGestion.IHM.Shiai
{
    /// <summary>
    /// Interaction logic for ShiaiWindow.xaml
    /// </summary>
    public partial class ShiaiWindow
    {
        /// <summary>
        /// InitCommand binds each of these commands to a Ctrl+Shift key on this window; the owner
        /// type passed here only identifies the command.
        /// </summary>
        public static readonly RoutedUICommand         LogCommand   = new RoutedUICommand("Log", "Log", typeof(Window));
        public static readonly RoutedUICommand         LeftCommand  = new RoutedUICommand("Left", "Left", typeof(Window));
        public static readonly RoutedUICommand         RightCommand = new RoutedUICommand("Right", "Right", typeof(Window));
        public        PageAccueil                      Acceuil      => _accueil;
        public        DeroulementControl               Deroulement  { get => _deroulement; set => _deroulement = value; }
        public        ListeEpreuvesControl             ListeEpreuves => _epreuves;
        /// <summary>
        /// Created on first read and hooked to AnimationClosed, which clears the field, so a read
        /// after the window has closed opens a new one.
        /// </summary>
        public AnimationWindow AnimationWin
        {
            get
            {
                if (_animation_win == null)
                {
                    _animation_win = new AnimationWindow();
                    _animation_win.Closed += AnimationClosed;
                }
                return _animation_win;
            }
        }
        private PageAccueil _accueil = null;
        private DeroulementControl _deroulement = null;
        private ListeEpreuvesControl _epreuves = null;
        private AnimationWindow _animation_win = null;
        /// <summary>
        /// Current view; the cycling handlers and the busy check below treat it as a value from 1
        /// to 3.
        /// </summary>
        private int SelectUI = (int)UISelect.Accueil;

        public ShiaiWindow(OutilsTools.MontreInformation2 MI)
        {
            InitializeComponent();

            InitCommand();
            // MI may be null, and then no progress message is shown.
            MI?.Invoke(true, "Chargement de la page d'accueil");
            _accueil             = new PageAccueil();
            TransitionPanel.Content = _accueil;
        }

        /// <summary>
        /// Each command gets a CommandBinding to its handler plus a KeyBinding with Ctrl+Shift,
        /// both registered on the window, so the shortcut acts wherever focus is inside it.
        /// </summary>
        private void InitCommand()
        {
            var cmdLog = new CommandBinding
                         {
                             Command = LogCommand
                         };
            cmdLog.Executed += new ExecutedRoutedEventHandler(CommandBinding_Log);
            CommandBindings.Add(cmdLog);
            InputBindings.Add(new KeyBinding
                              {
                                  Command   = LogCommand,
                                  Key       = Key.L,
                                  Modifiers = ModifierKeys.Control | ModifierKeys.Shift
                              });
            var cmdLeft = new CommandBinding
                          {
                              Command = LeftCommand
                          };
            cmdLeft.Executed += new ExecutedRoutedEventHandler(CommandBinding_Left);
            CommandBindings.Add(cmdLeft);
            InputBindings.Add(new KeyBinding
                              {
                                  Command   = LeftCommand,
                                  Key       = Key.Left,
                                  Modifiers = ModifierKeys.Control | ModifierKeys.Shift
                              });
            var cmdRight = new CommandBinding
                           {
                               Command = RightCommand
                           };
            cmdRight.Executed += new ExecutedRoutedEventHandler(CommandBinding_Right);
            CommandBindings.Add(cmdRight);
            InputBindings.Add(new KeyBinding
                              {
                                  Command   = RightCommand,
                                  Key       = Key.Right,
                                  Modifiers = ModifierKeys.Control | ModifierKeys.Shift
                              });
        }

        private void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            LogTools.EnregistreLog();
        }
        private void CommandBinding_Left(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps backward through 1..3: 1 gives 3, 3 gives 2, 2 gives 1.
            SelectUI = (SelectUI + 1) % 3 + 1;
            SelectUIChange();
        }
        private void CommandBinding_Right(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps forward through 1..3: 1 gives 2, 2 gives 3, 3 wraps to 1.
            SelectUI = (SelectUI) % 3 + 1;
            SelectUIChange();
        }

        private void SelectUIChange()
        {
            // True when the view matching the new value (1 home, 2 events, 3 scheduling) has not
            // been built yet; the busy indicator then stays up until InitialisationControl builds
            // that view.
            bool aaa = false;
            aaa |= (SelectUI == 1) && (_accueil == null);
            aaa |= (SelectUI == 2) && (_epreuves == null);
            aaa |= (SelectUI == 3) && (_deroulement == null);

            if (aaa)
            {
                RadBusyIndicator1.IsIndeterminate = true;
                RadBusyIndicator1.IsBusy          = true;
                RadBusyIndicator1.BusyContent     = "Chargement ...";
            }
            else
            {
                RadBusyIndicator1.IsBusy = false;
            }

            // The selected view's button takes ButtonStyle1 and the other two take ButtonStyle2.
            Button_Home.Style         = SelectUI == (int)UISelect.Accueil ? Resources["ButtonStyle1"] as Style : Resources["ButtonStyle2"] as Style;
            Button_Compet.Style       = SelectUI == (int)UISelect.Epreuves ? Resources["ButtonStyle1"] as Style : Resources["ButtonStyle2"] as Style;
            Button_Deroulement.Style  = SelectUI == (int)UISelect.Decoupage ? Resources["ButtonStyle1"] as Style : Resources["ButtonStyle2"] as Style;

            Epreuve_Name.Visibility = SelectUI == (int)UISelect.Epreuves ? Visibility.Visible : Visibility.Collapsed;
            // A view that is still null is assigned as it is, leaving the panel empty beneath the
            // busy indicator.
            switch (SelectUI)
            {
            case (int)UISelect.Accueil:
                TransitionPanel.Content = _accueil;
                break;
            case (int)UISelect.Epreuves:
                TransitionPanel.Content = _epreuves;
                break;
            case (int)UISelect.Decoupage:
                TransitionPanel.Content = _deroulement;
                break;
            }
        }

        /// <summary>
        /// Builds the scheduling control first, then the event list. After each one, if the user is
        /// already waiting on that view, the busy indicator is dropped and the new view is shown. A
        /// view still waiting stays busy.
        /// </summary>
        public void InitialisationControl(OutilsTools.MontreInformation1 MI)
        {
            _deroulement = new DeroulementControl(false);
            if (RadBusyIndicator1.IsBusy && SelectUI == (int)UISelect.Decoupage)
            {
                RadBusyIndicator1.IsBusy = false;
                TransitionPanel.Content = _deroulement;
            }

            // Le contrôle shiai charge lui-même son arbre des épreuves à la construction.
            _epreuves    = new ListeEpreuvesControl(MI);
            if (RadBusyIndicator1.IsBusy && SelectUI == (int)UISelect.Epreuves)
            {
                RadBusyIndicator1.IsBusy = false;
                TransitionPanel.Content = _epreuves;
            }
        }

        private void Button_Home_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = (int)UISelect.Accueil;
            SelectUIChange();
        }

        private void Button_Deroulement_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = (int)UISelect.Decoupage;
            SelectUIChange();
        }

        private void Button_Compet_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = (int)UISelect.Epreuves;
            SelectUIChange();
        }

        public void AnimateWindow(string ressource)
        {
            // FindResource throws when the key is missing; Begin(this) resolves the storyboard's
            // target names within this window.
            System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)FindResource(ressource);
            sb.Begin(this);
        }

        private void MainWindow1_Closed_1(object sender, EventArgs e)
        {
            // The scanner is stopped before Shutdown, since closing this window ends the whole
            // application.
            DialogControleur.DC.Scanner.FinalStop();
            Application.Current.Shutdown();
        }

        private void AnimationClosed(object sender, WindowClosedEventArgs e)
        {
            _animation_win = null;
        }

        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            DialogParameters dialogParameters = new DialogParameters
                                                {
                                                    OkButtonContent = "Oui",
                                                    CancelButtonContent = "Non",
                                                    Content = "Voulez-vous vraiment fermer l'application ?",
                                                    Header = "Fermeture de l'application"
                                                };

            ConfirmWindow confirmWindow = new ConfirmWindow(dialogParameters);
            confirmWindow.ShowDialog();
            // Only an explicit No (false) cancels the closing; a dialog closed without a result
            // lets the window close.
            if (confirmWindow.DialogResult.HasValue && !confirmWindow.DialogResult.Value)
            {
                e.Cancel = true;
            }
        }
    }
}
