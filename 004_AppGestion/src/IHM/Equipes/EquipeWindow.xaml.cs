/*
 * Main application window that switches a transition panel between three views. View 1 is the home
 * page, built in the constructor. Views 2 and 3 are the ListeEpreuvesControl and
 * DeroulementControl, both built later by InitialisationControl. SelectUI holds the current view:
 * buttons set it directly, Ctrl+Shift+Left/Right cycle it, and SelectUIChange then restyles the
 * buttons and swaps the content. If the chosen view is not built yet, the busy indicator stays on
 * until InitialisationControl creates that view and finds it still selected. Closing asks for
 * confirmation, and once the window is closed the scanner is stopped and the application shuts
 * down.
 */
using static AppGestion.Controles.DialogControleur;
using AppGestion.IHM.Equipes.Accueil;
using AppGestion.IHM.Equipes.Deroulement;
using AppGestion.IHM.Equipes.Epreuves;
using AppGestion.IHM.Equipes.Epreuves.Animation;
using AppGestion.noyau.model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Equipes
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window
    {
        /// <summary>
        /// These routed commands are bound in InitCommand to Ctrl+Shift+L, Ctrl+Shift+Left and
        /// Ctrl+Shift+Right.
        /// </summary>
        public static readonly RoutedUICommand LogCommand = new RoutedUICommand("Log", "Log", typeof(Window));
        public static readonly RoutedUICommand LeftCommand = new RoutedUICommand("Left", "Left", typeof(Window));
        public static readonly RoutedUICommand RightCommand = new RoutedUICommand("Right", "Right", typeof(Window));

        private PageAccueil _accueil = null;
        /// <summary>
        /// Read-only; the home page is created once in the constructor.
        /// </summary>
        public PageAccueil Acceuil
        {
            get
            {
                return _accueil;
            }
        }

        private DeroulementControl _deroulement = null;
        /// <summary>
        /// The setter replaces the view without touching the panel; a new value is only shown at
        /// the next SelectUIChange with SelectUI = 3.
        /// </summary>
        public DeroulementControl Deroulement
        {
            get
            {
                return _deroulement;
            }
            set
            {
                _deroulement = value;
            }
        }

        private AnimationWindow _animation_win = null;
        /// <summary>
        /// Created lazily on first read. The Closed handler clears the field, so the next read
        /// builds a fresh window instead of returning a closed one.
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

        private ListeEpreuvesControl _epreuves = null;
        public ListeEpreuvesControl ListeEpreuves
        {
            get
            {
                return _epreuves;
            }
        }

        /// <summary>
        /// Current view, kept between 1 and 3. It starts at 1 to match the home page set as content
        /// by the constructor.
        /// </summary>
        private int SelectUI = 1;

        public EquipeWindow(global::Tools.Outils.OutilsTools.MontreInformation2 MI)
        {
            InitializeComponent();
            InitCommand();

            // Reports progress to the caller's loading display; skipped when no delegate is given.
            MI?.Invoke(true, "Chargement de la page d'accueil");
            _accueil = new PageAccueil();

            this.TransitionPanel.Content = _accueil;
        }

        #region COMMAND

        /// <summary>
        /// Each command needs both a CommandBinding that runs its handler and a KeyBinding for its
        /// shortcut. Without the CommandBinding, the shortcut would find no handler in this window
        /// and do nothing.
        /// </summary>
        private void InitCommand()
        {
            CommandBinding add_new_binding_logcommand = new CommandBinding(LogCommand);
            add_new_binding_logcommand.Executed += CommandBinding_Log;
            this.CommandBindings.Add(add_new_binding_logcommand);

            this.InputBindings.Add(new KeyBinding
            {
                Command = LogCommand,
                Key = Key.L,
                Modifiers = ModifierKeys.Shift | ModifierKeys.Control
            });

            CommandBinding add_new_binding_leftcommand = new CommandBinding(LeftCommand);
            add_new_binding_leftcommand.Executed += CommandBinding_Left;
            this.CommandBindings.Add(add_new_binding_leftcommand);

            this.InputBindings.Add(new KeyBinding
            {
                Command = LeftCommand,
                Key = Key.Left,
                Modifiers = ModifierKeys.Shift | ModifierKeys.Control
            });

            CommandBinding add_new_binding_rightcommand = new CommandBinding(RightCommand);
            add_new_binding_rightcommand.Executed += CommandBinding_Right;
            this.CommandBindings.Add(add_new_binding_rightcommand);

            this.InputBindings.Add(new KeyBinding
            {
                Command = RightCommand,
                Key = Key.Right,
                Modifiers = ModifierKeys.Shift | ModifierKeys.Control
            });
        }

        private void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            global::Tools.Outils.LogTools.EnregistreLog();
        }

        private void CommandBinding_Left(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps backwards through 1 to 3 with wraparound: 1 gives (2 % 3) + 1 = 3, 2 gives 1,
            // and 3 gives 2.
            SelectUI = (SelectUI + 1) % 3 + 1;
            SelectUIChange();
        }

        private void CommandBinding_Right(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps forward with wraparound: 1 gives 2, 2 gives 3, and 3 gives (3 % 3) + 1 = 1.
            SelectUI = SelectUI % 3 + 1;
            SelectUIChange();
        }

        #endregion

        #region SELECT UI

        private void SelectUIChange()
        {
            // The busy state is set only when the target view's field is still null; the switch
            // below still assigns that null as content.
            bool attente = false;
            attente = attente || ((SelectUI == 1) && (_accueil == null));
            attente = attente || ((SelectUI == 2) && (_epreuves == null));
            attente = attente || ((SelectUI == 3) && (_deroulement == null));

            if (attente)
            {
                RadBusyIndicator1.IsIndeterminate = true;
                RadBusyIndicator1.IsBusy = true;
                RadBusyIndicator1.BusyContent = "Chargement ...";
            }
            else
            {
                RadBusyIndicator1.IsBusy = false;
            }

            // ButtonStyle1 marks the selected button and ButtonStyle2 the others; Epreuve_Name is
            // shown only for view 2.
            Button_Home.Style = (SelectUI == 1) ? this.Resources["ButtonStyle1"] as Style : this.Resources["ButtonStyle2"] as Style;
            Button_Compet.Style = (SelectUI == 2) ? this.Resources["ButtonStyle1"] as Style : this.Resources["ButtonStyle2"] as Style;
            Button_Deroulement.Style = (SelectUI == 3) ? this.Resources["ButtonStyle1"] as Style : this.Resources["ButtonStyle2"] as Style;
            Epreuve_Name.Visibility = (SelectUI == 2) ? Visibility.Visible : Visibility.Collapsed;

            switch (SelectUI)
            {
                case 1:
                    TransitionPanel.Content = _accueil;
                    break;
                case 2:
                    TransitionPanel.Content = _epreuves;
                    break;
                case 3:
                    TransitionPanel.Content = _deroulement;
                    break;
                default:
                    break;
            }
        }
        #endregion

        public void InitialisationControl(global::Tools.Outils.OutilsTools.MontreInformation1 MI)
        {
            // The DeroulementControl is built and shown first, so a user already waiting on view 3
            // is released before the ListeEpreuvesControl load starts.
            _deroulement = new DeroulementControl(false);
            if (RadBusyIndicator1.IsBusy && (SelectUI == 3))
            {
                RadBusyIndicator1.IsBusy = false;
                TransitionPanel.Content = _deroulement;
            }

            _epreuves = new ListeEpreuvesControl(MI);
            // The context lives only for the InitTree call.
            using (JudoEntities entities = new JudoEntities(DC.ChaineConnexion))
            {
                _epreuves.InitTree(entities, MI);
            }

            // Same release for a user waiting on view 2; if neither view was awaited, the panel is
            // left as it is.
            if (RadBusyIndicator1.IsBusy && (SelectUI == 2))
            {
                RadBusyIndicator1.IsBusy = false;
                TransitionPanel.Content = _epreuves;
            }
        }

        #region BUTTON CLICK

        private void Button_Home_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = 1;
            SelectUIChange();
        }

        private void Button_Deroulement_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = 3;
            SelectUIChange();
        }

        private void Button_Compet_Click_1(object sender, RoutedEventArgs e)
        {
            SelectUI = 2;
            SelectUIChange();
        }

        #endregion

        #region ANIMATION

        public void AnimateWindow(string ressource)
        {
            // The key must name a Storyboard resource: FindResource throws when the key is not
            // found, and the cast throws for any other type.
            Storyboard board = (Storyboard)FindResource(ressource);
            board.Begin(this);
        }

        #endregion

        #region FIN

        private void MainWindow1_Closed_1(object sender, EventArgs e)
        {
            // Runs after the close was confirmed. It stops the scanner, then shuts the whole
            // application down, so closing this window ends the program.
            DC.Scanner.FinalStop();
            Application.Current.Shutdown();
        }

        private void AnimationClosed(object sender, WindowClosedEventArgs e)
        {
            // Lets the AnimationWin getter build a new window after this one has closed.
            _animation_win = null;
        }

        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.OkButtonContent = "Oui";
            parameters.CancelButtonContent = "Non";
            parameters.Content = "Voulez-vous vraiment fermer l'application ?";
            parameters.Header = "Fermeture de l'application";
            global::Tools.Windows.ConfirmWindow confirmWindow = new global::Tools.Windows.ConfirmWindow(parameters);
            confirmWindow.ShowDialog();
            // Cancels only on an explicit "Non", which gives false; a null result lets the window
            // close.
            if (confirmWindow.DialogResult.HasValue && !confirmWindow.DialogResult.Value)
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
