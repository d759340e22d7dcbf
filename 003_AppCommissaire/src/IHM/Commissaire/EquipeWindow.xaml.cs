/*
 * This code runs the commissioner window for team matches. The constructor applies the fighter
 * colours, binds the combat and rencontre lists to observable collections, and shows the old-data
 * button only when saved data exists. Both the display methods and the clock buttons read shared
 * state from DialogControleur.DC.GestionCombat: the current combat, rencontre, judokas, teams,
 * countries, score and GestionTemps. The Hajime and Sonomama buttons start and stop GestionTemps
 * timers 0, 1 and 2. Closing asks for confirmation, and once the window is closed the network
 * client stops and the whole application shuts down.
 */
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using AppCommissaire.Tools;
using global::Tools.Windows;
using JudoClient.Communication;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using Tools.Outils;
using Tools.Windows;
using ConfirmWindow = global::Tools.Windows.ConfirmWindow;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, AppCommissaire.Controles.ICommissaireWindow
    {
        /// <summary>
        /// Savoir si on ne fait qu'ajouter un combat
        /// </summary>
        private bool _isNewCombat;

        /// <summary>
        /// Liste des rencontres à modifier.
        /// </summary>
        private List<Rencontre> _rencontresToEdit;

        /// <summary>
        /// Savoir si on refait un duel décisif lors de l'égalité.
        /// </summary>
        private bool removeRencontreDecisif = false;

        /// <summary>
        /// Liste des rencontres d'une même épreuve qui seront à modifier à l'issue de la rencontre.
        /// </summary>
        private List<Rencontre> rencontresModified;

        /// <summary>
        /// Pour indiqué que l'on édite un combat venant d'une égalité.
        /// </summary>
        private bool _egaliteEdit = false;

        /// <summary>
        /// L'épreuve de la rencontre que l'on est en passe de faire le tirage au sort.
        /// </summary>
        private Epreuve _epreuveSelectedTirage = null;


        /// <summary>
        /// Les combats affichés.
        /// </summary>
        private ObservableCollection<Combat> _combats = new ObservableCollection<Combat>();

        /// <summary>
        /// Les rencontres affichées.
        /// </summary>
        private ObservableCollection<Rencontre> _rencontres = new ObservableCollection<Rencontre>();
        /// <summary>
        /// Savoir si on appuie sur mode Sonomama
        /// </summary>
        private bool _sonomama = false;
        private Storyboard _storyboard1 = null;
        private Storyboard _storyboard2 = null;

        /// <summary>
        /// Combat sauvegardé temporairement.
        /// </summary>
        Combat _combatSavedTemp = null;

        private string vainqueur_equipe = string.Empty;

        private bool _validerRencontreApresEgalite = false;

        private Rencontre _rencontreToEdit = null;

        /// <summary>
        /// Mettre à jour l'affichage des combats.
        /// </summary>
        public void UpdateAffichageCombats()
        {
            // Refresh makes the lists re-read their current items without replacing their sources,
            // so changed properties of Combat or Rencontre objects already listed show up on
            // screen.
            ListBoxCombats.Items.Refresh();
            ListBoxRencontres.Items.Refresh();
        }

        /// <summary>
        /// Mettre à jour l'affichage des judokas
        /// </summary>
        public void UpdateAffichageJudokas()
        {
            // Delegates to SetAffichageDetailJudokas, which rebuilds names, teams, flags and
            // scores from the current GestionCombat state.
            SetAffichageDetailJudokas();
        }

        public EquipeWindow()
        {
            // InitializeComponent must run first: the named controls and the XAML resources that
            // SetCouleurs reads only exist after it.
            InitializeComponent();

            SetCouleurs();

            // Runs the shared initialisation with this window before DialogControleur.DC is read
            // by the bindings below.
            noyau.Outils.InitDialogControleur(this);

            // pour afficher le bon message de login.
            NetworkConnecte.DataContext = DialogControleur.DC;
            // Both login indicators get the same DataContext, so their bindings react to the same
            // controller state.
            NetworkNonConnecte.DataContext = DialogControleur.DC;

            // Binding to ObservableCollection instances means adding or removing items updates
            // these lists without a Refresh call.
            Equipe_ListBoxCombats.ItemsSource = this._combats;
            Equipe_ListBoxRencontre.ItemsSource = this._rencontres;

            // The button for loading old data is visible only when FileTools.ExistOldData reports
            // saved data.
            if (FileTools.ExistOldData())
            {
                ButLoadOld.Visibility = Visibility.Visible;
            }
            else
            {
                ButLoadOld.Visibility = Visibility.Collapsed;
            }
            // The prompt to select a combat is shown from the start, since no combat is selected
            // yet.
            messageSelectCombat.Visibility = Visibility.Visible;
            InitKinzas();            
        }

       

        /// <summary>
        /// La fenetre est fermée
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWin_Closed_1(object sender, EventArgs e)
        {
            // Arret du client
            if (DialogControleur.DC.Connection.Client != null)
                DialogControleur.DC.Connection.Client.Client.Stop();

            // Arret du bouzin
            System.Windows.Application.Current.Shutdown();
        }


        /// <summary>
        /// On essaie de fermer la fenetre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.OkButtonContent = "Oui";
            parameters.CancelButtonContent = "Non";
            parameters.Content = "Voulez-vous vraiment fermer l'application ?";
            parameters.Header = "Fermeture de l'application";

            ConfirmWindow confirmWindows = new ConfirmWindow(parameters);
            confirmWindows.ShowDialog();

            // Closing is cancelled only when the dialog returns false (the Non button); a null
            // DialogResult, such as a dialog closed without choosing, lets the window close.
            if (confirmWindows.DialogResult != null && !confirmWindows.DialogResult.Value)
            {
                e.Cancel = true;
            }
        }

        #region événement de la buttonBar

        /// <summary>
        /// On appuie pour se synchroniser.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButSynchro_Click(object sender, RoutedEventArgs e)
        {
            // Asks the server for the combats through the current connection client.
            Deroulement.DemandeCombats(DialogControleur.DC.Connection.Client);
        }

        /// <summary>
        /// Afficher les paramètres pour JudoTV.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButJudoTv_Click(object sender, RoutedEventArgs e)
        {
            JudoTvParamsWindow window = new JudoTvParamsWindow();
            // ShowDialog is modal, so this window waits until the JudoTV settings window closes.
            window.ShowDialog();
        }


        #endregion

        #region Commentaire et accès aux attributs
        public bool IsNewCombat
        {
            get
            {
                return this._isNewCombat;
            }
            set
            {
                this._isNewCombat = value;
            }
        }

        public void InitKinzas()
        {
        }
        #endregion

        #region MEthode initialisation
        /// <summary>
        /// On ajoute les couleurs du combat.
        /// </summary>
        public void SetCouleurs()
        {
            // Each key is removed before being added again because ResourceDictionary.Add throws
            // on an existing key; without the removals a second call would fail.
            DialogControleur dc = DialogControleur.DC;
            Resources.Remove("J1Background");
            Resources.Remove("J1Foreground");
            Resources.Remove("J2Background");
            Resources.Remove("J2Foreground");

            // The key is built from the chosen colour name. For example, couleur1 "Blue" reads
            // "ColorBlueBackground". A missing key yields null, which is then stored under
            // J1Background.
            Resources.Add("J1Background", Resources["Color" + dc.couleur1 + "Background"]);
            Resources.Add("J1Foreground", Resources["Color" + dc.couleur1 + "Foreground"]);
            Resources.Add("J2Background", Resources["Color" + dc.couleur2 + "Background"]);
            Resources.Add("J2Foreground", Resources["Color" + dc.couleur2 + "Foreground"]);

        }        


        /// <summary>
        /// On remplit le détail des judokas
        /// </summary>
        private void SetAffichageDetailJudokas()
        {
            DialogControleur dc = DialogControleur.DC;
            // Everything is cleared first, so a side with no judoka or no country ends up blank
            // rather than keeping the previous combat's data.
            Nom1.Text = "";
            Nom2.Text = "";
            Flags1.Source = null;
            Flags2.Source = null;

            

            InitKinzas();

            Judoka j1 = dc.GestionCombat.Judoka1;
            if (j1 != null)
            {
                // The label is built as nom, prenom in upper case, team label, then score. For
                // example, "Dupont", "Marie" and team "Lyon" give "Dupont MARIE Lyon" followed by
                // GetScore(1, false). prenom must not be null here.
                Nom1.Text = j1.nom + " " + j1.prenom.ToUpper();
                
                Equipe equipe1 = dc.GestionCombat.Equipe1;
                if (equipe1 != null)
                {
                    Nom1.Text += (" " + equipe1.libelle);
                    if (dc.GestionCombat.Pays1 != null)
                    {
                        // A flag is set only when both the team and its country are known. new Uri
                        // needs an absolute path, so MediaFlags_dir + abr3 + ".svg_800.png" must
                        // form one.
                        Flags1.Source = new BitmapImage(new Uri(global::Tools.Enum.ConstantFile.MediaFlags_dir + dc.GestionCombat.Pays1.abr3 + ".svg_800.png"));
                    }
                }
                // The score is appended even when the judoka has no team.
                Nom1.Text += (" " + dc.GestionCombat.GestionScore.Score.GetScore(1, false));
            }

            Judoka j2 = dc.GestionCombat.Judoka2;
            if (j2 != null)
            {
                Nom2.Text = j2.nom + " " + j2.prenom.ToUpper();
                Equipe equipe2 = dc.GestionCombat.Equipe2;
                if (equipe2 != null)
                {
                    Nom2.Text += (" " + equipe2.libelle);
                    if (dc.GestionCombat.Pays2 != null)
                    {
                        Flags2.Source = new BitmapImage(new Uri(global::Tools.Enum.ConstantFile.MediaFlags_dir + dc.GestionCombat.Pays2.abr3 + ".svg_800.png"));
                    }
                }
                // Side 2 mirrors side 1 but reads Judoka2, Equipe2, Pays2 and GetScore(2, false).
                Nom2.Text += (" " + dc.GestionCombat.GestionScore.Score.GetScore(2, false));


            }
        }

        /// <summary>
        /// On initialise l'affichage d'un combat
        /// </summary>
        public void InitMainWindow()
        {
            DialogControleur dc = DialogControleur.DC;
            // Each combat starts with Sonomama disabled, both shido buttons enabled, and the R1/R2
            // markers and their time blocks hidden.
            ButSonomama.IsEnabled = false;
            ShidoAdd1.IsEnabled = true;
            ShidoAdd2.IsEnabled = true;
            R1.Visibility = Visibility.Collapsed;

            TextBlockTime1.Visibility = Visibility.Collapsed;

            R2.Visibility = Visibility.Collapsed;

            TextBlockTime2.Visibility = Visibility.Collapsed;
            Rencontre currentRencontre = dc.GestionCombat.CurrentRencontre;
            Combat combatEnCours = dc.GestionCombat.CurrentCombat;

            SetAffichageDetailJudokas();

            // The category comes from the rencontre's CatePoids when it matches an epreuve,
            // otherwise from the combat's epreuve. The null-conditional access keeps a missing
            // rencontre or combat from throwing.
            Epreuve epreuve = dc.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == currentRencontre?.CatePoids)
             ?? dc.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == combatEnCours?.epreuve);

            if (epreuve != null)
            {
                // For example, an epreuve named "-73" is shown as "-73 kg"; with no matching
                // epreuve the text is emptied.
                TextBlockCategorie.Text = epreuve.nom + " kg";
            }
            else
            {
                TextBlockCategorie.Text = "";
            }


            // The lookup in Feuilles runs while holding the collection's SyncRoot through
            // TimedLock, and the lock is released when the using block ends.
            using (TimedLock sync = TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Feuilles as System.Collections.ICollection).SyncRoot))
            {
                Feuille feuille = DialogControleur.DC.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.combat == combatEnCours?.id);
            }
            // The phase text is reset and then gets " (GS)". For a combat flagged isNewCombat, its
            // own goldenScore flag decides; otherwise, and when there is no combat,
            // GestionTemps.IsInGoldenScore decides. ButHajime_Click_1 applies the same rule.
            TextBlockPhase.Text = "";
            if (AppCommissaire.Controles.DialogControleur.DC.GestionCombat.CurrentCombat != null)
            {
                if (AppCommissaire.Controles.DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
                {
                    if (AppCommissaire.Controles.DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore)
                    {
                        TextBlockPhase.Text += " (GS)";
                    }
                }
                else
                {
                    if (AppCommissaire.Controles.DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                    {
                        TextBlockPhase.Text += " (GS)";
                    }
                }
            }
            else
            {
                if (AppCommissaire.Controles.DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                {
                    TextBlockPhase.Text += " (GS)";
                }
            }
        }

        #endregion
       
        #region Code géré des rencontres
        /// <summary>
        /// Sonomama pour le temps dur
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButSonomama_Click_1(object sender, RoutedEventArgs e)
        {
            // The first press freezes the clock; the next press resumes it. The label always shows
            // the action of the next press, so it reads "Yoshi" while frozen.
            if (!this._sonomama)
            {
                this._sonomama = true;
                // IsSonomama is set on GestionTemps before the three timers are stopped, and each
                // stop is also passed the true flag.
                DialogControleur.DC.GestionCombat.GestionTemps.IsSonomama = this._sonomama;
                LabelSonomama.Content = "Yoshi";
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(0, this._sonomama, true);
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(1, this._sonomama, true);
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(2, this._sonomama, true);
            }
            else
            {
                LabelSonomama.Content = "Sonomama";
                // Timer 0 always restarts. Timers 1 and 2 restart only when StartOseakmi1 or
                // StartOseakmi2 says they were running. _sonomama is still true during these calls
                // and is cleared only afterwards.
                DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(0, 0, this._sonomama);
                if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1)
                {
                    DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(1, 0, this._sonomama);
                }

                if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2)
                {
                    DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(2, 0, this._sonomama);
                }
                this._sonomama = false;
                DialogControleur.DC.GestionCombat.GestionTemps.IsSonomama = this._sonomama;
            }
        }

        /// <summary>
        /// Démarre ou arrête le chrono du combat.
        /// </summary>
        private void ButHajime_Click_1(object sender, RoutedEventArgs e)
        {
            //On ne peut pas accéder au bouton hajime si on n'a pas sélectionné de combat.
            if (this.ListBoxRencontres.SelectedItem == null)
            {
                // Without a rencontre selected in ListBoxRencontres, the click does nothing and
                // the clock is untouched.
                return;
            }
            // The button toggles on StartTimer0: a stopped clock starts and a running clock stops.
            if (!DialogControleur.DC.GestionCombat.GestionTemps.StartTimer0)
            {
                if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                {
                    if (DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
                    {
                        if (DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore)
                        {
                            // Before starting in golden score, the spectator window and the CS
                            // window are re-initialised so the golden-score state is shown before
                            // time runs.
                            DialogControleur.SPECT.InitSpectateurWindow();
                            DialogControleur.CS.InitMainWindow();
                        }
                    }
                    else
                    {
                        if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                        {
                            DialogControleur.SPECT.InitSpectateurWindow();
                            DialogControleur.CS.InitMainWindow();
                        }
                    }
                }
                else
                {
                    if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                    {
                        DialogControleur.SPECT.InitSpectateurWindow();
                        DialogControleur.CS.InitMainWindow();
                    }
                }
                // Starts timer 0 with false as the last argument, the same value the Sonomama
                // handler passes when not frozen.
                DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(0, 0, false);
            }
            else
            {
                // Stops timer 0 with the same false/true arguments every time the clock is
                // running.
                DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(0, false, true);
            }
        }




        #endregion

    }
}
