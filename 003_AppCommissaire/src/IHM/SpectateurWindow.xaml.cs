/*
 * Drives the spectator scoreboard window. It mirrors the fight state held by DialogControleur.DC:
 * fighters, score, penalties, clocks, phase and next fight. It also runs the show pieces around
 * that: an animated random draw of an event, sponsor logo rotation, the individual winner screen
 * with fireworks, team compositions and the team winner with confetti. Outside code drives it
 * through public methods: InitSpectateurWindow when a fight is set up,
 * StartTimer/SetTimer/StopTimer while clocks run, and SetScore/SetEtat after scoring changes;
 * storyboards and timers drive the rest. Fighter names and clubs are cached in fields and shown in
 * turn by two storyboard completion handlers that restart each other. One _storyboard field is
 * shared by the winner fade and the osaekomi bar, so whichever started last is the one paused,
 * resumed or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Tools.Outils;
using AppCommissaire.noyau;
using AppCommissaire.noyau.Struct;
using static AppCommissaire.IHM.SpectateurWindow;
using AppCommissaire.Controles;
using System.IO;
using Tools;
using System.Collections.ObjectModel;
using System.Windows.Shapes;

namespace AppCommissaire.IHM
{
    /// <summary>
    /// Interaction logic for SpectateurWindow.xaml
    /// </summary>
    public partial class SpectateurWindow : Window
    {
        /// <summary>
        /// Switches the team band every 4 seconds between the sponsor image and the weight-category
        /// text. InitSpectateurWindow stops and discards it before creating a new one for the next
        /// fight, so only one instance ticks at a time.
        /// </summary>
        private DispatcherTimer alternanceTimer;

        /// <summary>
        /// Events offered by the random draw, supplied by SetEpreuvesTirage. loadCategory replaces
        /// a null value with an empty list, and the drawn index is taken from this list.
        /// </summary>
        List<Epreuve> epreuvesTirage;
        #region variable
        /// <summary>
        /// Storyboard currently owned by this window: either the winner fade from Lance_Winner or
        /// the osaekomi bar from construct_Storyboard. Each new one overwrites the reference, so
        /// Pause, Resume and CancelWinnerStoryboard act on the latest one.
        /// </summary>
        private Storyboard _storyboard = null;

        /// <summary>
        /// Texts for fighter 1 in the name/club rotation. They are filled by GetParticpants or
        /// directly in InitSpectateurWindow, and the storyboard completion handlers copy them into
        /// TextJudokaNom1, not the code that sets them.
        /// </summary>
        string judokaName1 = "", judokaClub1 = "";
        /// <summary>
        /// When set, the completion handlers show the country flag from GestionCombat.Pays1 instead
        /// of collapsing the flag border. GetParticpants sets it, and clears the club, for phases
        /// whose ecartement is 5.
        /// </summary>
        bool judokaFlag1 = false;
        string judokaName2 = "", judokaClub2 = "";
        bool judokaFlag2 = false;

        /// <summary>
        /// Next-fight data from GetJudokasProchainCombat. _idNextCombat is an index in a
        /// commissaire window list, with null or -1 meaning none; the two others are judoka ids
        /// that SetAffichageProchainCombat looks up.
        /// </summary>
        int? _idNext1 = null, _idNext2 = null, _idNextCombat = null;
        bool _showAffichageForCombatDecisif = false;
        List<string> categories = new List<string> { "-52 kg", "-57 kg", "-63 kg", "-70 kg", "+70 kg", "+82", "+84", "+86", "+88", "+90", "+92", "+94", "+95", "+98", "+100" };
        Random random = new Random();
        /// <summary>
        /// Vertical pitch of the draw labels in canvas units. Each label is placed at index × 300
        /// and every scroll step moves all labels up by exactly this amount, which keeps the rows
        /// contiguous.
        /// </summary>
        double labelHeight = 300; // Taille de chaque label
        /// <summary>
        /// Draw labels in current display order. LancerTirage rotates this list as labels wrap, so
        /// after each step element 0 is the label at the top of the reel, not necessarily the one
        /// for epreuvesTirage[0].
        /// </summary>
        List<Label> categoryLabels = new List<Label>();
        string currentCategory = "";
        /// <summary>
        /// Position in the sponsor logo list, advanced modulo the list size by LanceLogos before
        /// each image is loaded.
        /// </summary>
        private int index = 0;
        #endregion

        #region animation

        /// <summary>
        /// Random source for the firework launch chance, launch position, colour and particle
        /// motion.
        /// </summary>
        private readonly Random _rand = new Random();
        /// <summary>
        /// Rockets still rising. UpdateFireworks removes each one in the frame it explodes and
        /// replaces it with particles.
        /// </summary>
        private readonly List<Firework> _fireworks = new List<Firework>();
        /// <summary>
        /// Explosion particles, each drawn every frame until its own Update reports it finished.
        /// </summary>
        private readonly List<Particle> _particles = new List<Particle>();
        /// <summary>
        /// Timer that ends the fireworks 15 seconds after Lance_Winner creates it;
        /// StopAnimationVainqueurIndividuel also stops it early.
        /// </summary>
        DispatcherTimer timerFireworks = null;

        #endregion
        /// <summary>
        /// Row model for a team composition list. It holds the judoka id, category text, display
        /// name and a sort position taken from the ordered meetings; the position stays 0 when the
        /// judoka appears in none.
        /// </summary>
        public class CompoEquipeItem
        {
            public int Judoka { get; set; }
            public string Categorie { get; set; }
            public string NomPrenom { get; set; }
            public int position { get; set; }
        }

        /// <summary>
        /// Meetings in fight order, supplied by SetRencontreOrdered. VoirCompoEquipes numbers
        /// composition rows by the order in which their judoka appears here.
        /// </summary>
        private ObservableCollection<Rencontre> _rencontresOrdered = new ObservableCollection<Rencontre>();

        /// <summary>
        /// True while the team compositions panel is shown; VoirCompoEquipes sets it and
        /// CacherCompoEquipes clears it.
        /// </summary>
        public bool compoEquipes = false;

        public int? vainqueur_equipe_id = null;
        /// <summary>
        /// True while the team winner panel is shown; AfficherVainqueur sets it and CacherVainqueur
        /// clears it.
        /// </summary>
        public bool showVainqueur = false;
        /// <summary>
        /// Resizing is allowed because Window_SizeChanged scales the draw grid. SetCouleurs runs
        /// right after InitializeComponent because it reads the Color… brushes loaded from XAML and
        /// DialogControleur.DC, which must already exist at construction.
        /// </summary>
        public SpectateurWindow()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.CanResize;

            SetCouleurs();
        }

        /// <summary>
        /// Scales only the draw grid so its 1600 × 900 design fits the window without distortion;
        /// the smaller of the two ratios wins. A 1920 × 1080 window gives 1.2 on both axes, while
        /// 1920 × 900 gives min(1.2, 1.0) = 1.0, so nothing overflows vertically.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double scaleX = e.NewSize.Width / 1600.0;
            double scaleY = e.NewSize.Height / 900.0;
            double scale = Math.Min(scaleX, scaleY);

            // Appliquer le scale uniquement à gridTirageAuSort
            gridTirageAuSort.LayoutTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>
        /// Collapsed rather than hidden, so the draw grid takes no layout space while it is off.
        /// </summary>
        public void AfficherTirageAuSort(bool afficher)
        {
            gridTirageAuSort.Visibility = afficher ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the list by reference. The labels are rebuilt only at the next LancerTirage,
        /// through loadCategory.
        /// </summary>
        public void SetEpreuvesTirage(List<KernelImpl.Noyau.Organisation.Epreuve> epreuves)
        {
            epreuvesTirage = epreuves;
        }

        /// <summary>
        /// Rebuilds the draw reel from epreuvesTirage. The canvas and label list are emptied first
        /// so a new draw never mixes old labels with new ones. A null list becomes empty, and the
        /// reel transform is reset to 0 only when there is at least one label.
        /// </summary>
        private void loadCategory()
        {
            TirageCanvas.Children.Clear();
            categoryLabels.Clear();
            if(epreuvesTirage == null) epreuvesTirage = new List<Epreuve>();
            if (epreuvesTirage.Count > 0)
            {
                for (int i = 0; i < epreuvesTirage.Count; i++)
                {
                    AddCategoryLabel2(epreuvesTirage[i], i);
                }
                TirageTransform.Y = 0;
            }
            
        }

        /// <summary>
        /// Fonction pour lire un fichier son en WAV
        /// </summary>
        /// <param name="soundFile">Nom du fichier son</param>
        private void PlaySound(string soundFile)
        {
            // Sounds are looked up in data\sounds under the application base directory. Any
            // exception raised while building or playing the player is shown to the operator in a
            // message box instead of propagating.
            try
            {
                string soundPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data\\sounds", soundFile);
                using (System.Media.SoundPlayer player = new System.Media.SoundPlayer(soundPath))
                {
                    player.Play();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lecture son : " + ex.Message);
            }
        }

        /// <summary>
        /// Fonction pour ajouter un label de catégorie
        /// </summary>
        /// <param name="category">Catégorie à ajouter</param>
        /// <param name="index">Index de la catégorie</param>
        private void AddCategoryLabel(string category, int index)
        {
            Label label = new Label
            {
                Content = category,
                FontSize = 200,
                FontWeight = FontWeights.Bold,
                Foreground = index % 2 == 0 ? new SolidColorBrush(Color.FromRgb(127, 185, 232)) : new SolidColorBrush(Color.FromRgb(200, 86, 212)), // Alternance de couleurs
                Width = 700, // Très large pour tout afficher
                Height = labelHeight,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            categoryLabels.Add(label);
            TirageCanvas.Children.Add(label);
            Canvas.SetTop(label, index * labelHeight);
        }

        /// <summary>
        /// Fonction pour ajouter un label de catégorie
        /// </summary>
        /// <param name="epreuve">Epreuve à ajouter</param>
        /// <param name="index">Index de la catégorie</param>
        private void AddCategoryLabel2(Epreuve epreuve, int index)
        {
            // Colours the label by the event's sex field: 1 gets the violet brush, any other value
            // the blue one. Labels are 700 wide and labelHeight tall, stacked at index ×
            // labelHeight, so the reel starts with event 0 at the top.
            SolidColorBrush couleurLabel;
            if(epreuve.sexe == 1)
            {
                couleurLabel = new SolidColorBrush(Color.FromRgb(200, 86, 212));  //F
            }
            else
            {
                couleurLabel = new SolidColorBrush(Color.FromRgb(127, 185, 232));  //M
            }
            Label label = new Label
            {
                Content = epreuve.nom,
                FontSize = 200,
                FontWeight = FontWeights.Bold,
                Foreground = couleurLabel,
                Width = 700, // Très large pour tout afficher
                Height = labelHeight,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            categoryLabels.Add(label);
            TirageCanvas.Children.Add(label);
            Canvas.SetTop(label, index * labelHeight);
        }
        /// <summary>
        /// Fonction pour lancer le tirage au sort
        /// </summary>
        public async void LancerTirage()
        {
            // Rebuilds the reel and returns if there is nothing to draw. The winner is picked
            // first, and the reel then scrolls finalIndex + Count single steps: one full turn plus
            // finalIndex rows, so the label that ends on top is epreuvesTirage[finalIndex].
            // Example: 3 events and finalIndex 1 give 4 steps; after 3 steps the order is back to
            // 0, 1, 2, and the fourth leaves event 1 on top.
            loadCategory();
            if (epreuvesTirage.Count == 0)
                return;


            // Désactiver le bouton pendant le tirage
            StartButton.IsEnabled = false;

            // The button stays disabled and restyled while the steps are awaited, so a click
            // cannot start a second rotation over the same labels.
            StartButton.Style = this.Resources["ButtonRandomCategoryDisabled"] as Style;

            // Choisir la catégorie finale avant l'animation
            int finalIndex = random.Next(epreuvesTirage.Count);

            // Nombre total de déplacements
            int steps = finalIndex + epreuvesTirage.Count;

            // Each step animates every label up one row over 600 ms with ease-in-out. It then
            // waits the same 600 ms, so the next step begins when the motion ends.
            for (int i = 0; i < steps; i++)
            {
                for (int j = 0; j < epreuvesTirage.Count; j++)
                {
                    Label label = categoryLabels[j];
                    double currentTop = Canvas.GetTop(label);
                    double targetTop = currentTop - labelHeight;

                    // Animation fluide avec effet d'arrêt progressif
                    DoubleAnimation animation = new DoubleAnimation
                    {
                        From = currentTop,
                        To = targetTop,
                        Duration = TimeSpan.FromMilliseconds(600),
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
                    };

                    label.BeginAnimation(Canvas.TopProperty, animation);
                }

                await System.Threading.Tasks.Task.Delay(600); // Attente entre les déplacements

                // Réinitialisation après chaque étape
                foreach (var label in categoryLabels)
                {
                    // Removing the animation makes Canvas.Top fall back to its local value, which
                    // is still the position before the step. Subtracting labelHeight then commits
                    // the move that was just animated.
                    label.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(label, Canvas.GetTop(label) - labelHeight);
                }

                // The label that has just left the top (Top ≤ −labelHeight) moves under the last
                // one, at (Count − 1) × labelHeight, and to the end of the list. This keeps the
                // reel endless and keeps element 0 at the top.
                Label firstLabel = categoryLabels[0];
                if (Canvas.GetTop(firstLabel) <= -labelHeight)
                {
                    Canvas.SetTop(firstLabel, (categoryLabels.Count - 1) * labelHeight);
                    categoryLabels.RemoveAt(0);
                    categoryLabels.Add(firstLabel);
                }
            }

            // Afficher la catégorie choisie
            currentCategory = categoryLabels[0].Content.ToString();
            // The button comes back only after the last step. The drawn event is then passed to
            // the commissaire window; by the step count it is the same event as the top label read
            // into currentCategory.
            StartButton.IsEnabled = true;
            StartButton.Style = this.Resources["ButtonRandomCategory"] as Style;

            Epreuve epreuve = epreuvesTirage[finalIndex];
            if (epreuve != null)
            {
                DialogControleur.CS.SetEpreuveTirage(epreuve);
            }
        }
        #region event
        /// <summary>
        /// LancerTirage is async void and returns at its first await, so this handler does not wait
        /// for the draw to finish.
        /// </summary>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            LancerTirage();
        }
        #endregion
        /// <summary>
        /// Points the generic J1/J2 brush keys at the palette chosen for each side: J1Background
        /// takes the resource stored under "Color" + couleur1 text + "Background", and likewise for
        /// the others. Each key is removed before Add because ResourceDictionary.Add rejects an
        /// existing key. Code such as Lance_Winner reads these keys when it runs, so it sees the
        /// latest choice.
        /// </summary>
        public void SetCouleurs()
        {
            DialogControleur DC = DialogControleur.DC;

            this.Resources.Remove("J1Background");
            this.Resources.Remove("J1Foreground");
            this.Resources.Remove("J2Background");
            this.Resources.Remove("J2Foreground");

            this.Resources.Add("J1Background", this.Resources["Color" + DC.couleur1.ToString() + "Background"]);
            this.Resources.Add("J1Foreground", this.Resources["Color" + DC.couleur1.ToString() + "Foreground"]);
            this.Resources.Add("J2Background", this.Resources["Color" + DC.couleur2.ToString() + "Background"]);
            this.Resources.Add("J2Foreground", this.Resources["Color" + DC.couleur2.ToString() + "Foreground"]);
        }

        /// <summary>
        /// Points Family0 at one of the numbered font resources, with the id formatted on two
        /// digits: idfont 3 selects Family03 and idfont 12 selects Family12.
        /// </summary>
        public void SetFont(int idfont)
        {
            this.Resources.Remove("Family0");
            this.Resources.Add("Family0", this.Resources["Family" + idfont.ToString("00")]);
        }

        /// <summary>
        /// Every close request on this window is cancelled, so the user cannot close it and its
        /// fields and timers stay in place.
        /// </summary>
        private void UI_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void TextJudokaNom_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// One half of a two-handler loop. When the name storyboard ends, all four text storyboards
        /// are stopped, clubs replace names, flags are refreshed and the club storyboards start;
        /// StoryboardClub1_Completed does the reverse. Stopping first removes the animations' hold
        /// on the texts before their content changes.
        /// </summary>
        private void StoryboardNom1_Completed(object sender, EventArgs e)
        {
            (this.Resources["StoryboardClub1"] as Storyboard).Stop();
            (this.Resources["StoryboardNom1"] as Storyboard).Stop();
            (this.Resources["StoryboardClub2"] as Storyboard).Stop();
            (this.Resources["StoryboardNom2"] as Storyboard).Stop();
            TextJudokaNom1.Text = judokaClub1;
            TextJudokaNom2.Text = judokaClub2;
            // A flag is shown only when the side is in flag mode and its country yields an image.
            // Otherwise the border collapses, so no empty frame is drawn.
            Flags1.Source = judokaFlag1 ? DialogControleur.DC.GestionCombat.Pays1?.GetFlag() : null;
            BorderFlags1.Visibility = Flags1.Source == null ? Visibility.Collapsed : Visibility.Visible;
            Flags2.Source = judokaFlag2 ? DialogControleur.DC.GestionCombat.Pays2?.GetFlag() : null;
            BorderFlags2.Visibility = Flags2.Source == null ? Visibility.Collapsed : Visibility.Visible;
            (this.Resources["StoryboardClub1"] as Storyboard).Begin();
            (this.Resources["StoryboardClub2"] as Storyboard).Begin();
        }

        /// <summary>
        /// Puts the names back and restarts the name storyboards only when both clubs are
        /// non-blank; with a missing club the loop ends here and the names stay on screen.
        /// InitSpectateurWindow calls it directly with null arguments to write the first names and
        /// start the cycle.
        /// </summary>
        private void StoryboardClub1_Completed(object sender, EventArgs e)
        {
            (this.Resources["StoryboardClub1"] as Storyboard).Stop();
            (this.Resources["StoryboardNom1"] as Storyboard).Stop();
            (this.Resources["StoryboardClub2"] as Storyboard).Stop();
            (this.Resources["StoryboardNom2"] as Storyboard).Stop();
            TextJudokaNom1.Text = judokaName1;
            TextJudokaNom2.Text = judokaName2;
            Flags1.Source = judokaFlag1 ? DialogControleur.DC.GestionCombat.Pays1?.GetFlag() : null;
            BorderFlags1.Visibility = Flags1.Source == null ? Visibility.Collapsed : Visibility.Visible;
            Flags2.Source = judokaFlag2 ? DialogControleur.DC.GestionCombat.Pays2?.GetFlag() : null;
            BorderFlags2.Visibility = Flags2.Source == null ? Visibility.Collapsed : Visibility.Visible;
            if (!string.IsNullOrWhiteSpace(judokaClub1) && !string.IsNullOrWhiteSpace(judokaClub2))
            {
                (this.Resources["StoryboardNom1"] as Storyboard).Begin();
                (this.Resources["StoryboardNom2"] as Storyboard).Begin();
            }
        }

        /// <summary>
        /// Each end of this storyboard loads the next sponsor, which keeps the rotation going.
        /// </summary>
        private void StoryboardImage1_Completed(object sender, EventArgs e)
        {
            LanceLogos();
        }

        /// <summary>
        /// Advances the sponsor index modulo the count before loading, so with 3 logos successive
        /// calls show entries 1, 2, 0, 1 and so on; with one logo it stays 0. A failed image load
        /// is logged and the storyboard still starts. With no sponsors nothing happens. Several
        /// logos restart StoryboardImage1, whose completion handler calls back here; a single logo
        /// starts StoryboardImage2 instead.
        /// </summary>
        public void LanceLogos()
        {
            if (DialogControleur.DC.ServerData.Logos.Sponsors.Count == 0)
                return;
            index = (index + 1) % DialogControleur.DC.ServerData.Logos.Sponsors.Count;
            try
            {
                Image1.Source = new BitmapImage(new Uri(DialogControleur.DC.ServerData.Logos.Sponsors.ElementAt(index)));
            }
            catch (Exception ex)
            {
                LogTools.Trace(ex, LogTools.Level.ERROR);
            }
            if (DialogControleur.DC.ServerData.Logos.Sponsors.Count > 1)
            {
                (this.Resources["StoryboardImage1"] as Storyboard).Begin();
            }
            else if (DialogControleur.DC.ServerData.Logos.Sponsors.Count == 1)
            {
                (this.Resources["StoryboardImage2"] as Storyboard).Begin();
            }
        }

        /// <summary>
        /// Shows the individual winner screen for side num (1 or 2) in that side's J brushes. It
        /// starts the fireworks loop and a keyframed cross-fade between Main and Winner whose
        /// length comes from dureeAnimationVainqueur. In the displayed branch, text1 becomes the
        /// winner caption, text2 the judoka name and score2 the club line.
        /// </summary>
        public void Lance_Winner(string text1, string text2, string score1, string score2, bool isFem, int num)
        {
            Text1.Text = text1; Text2.Text = text2;
            Score1.Text = score1; Score2.Text = score2;
            Score1.Visibility = string.IsNullOrWhiteSpace(score1) ? Visibility.Collapsed : Visibility.Visible;
            Score2.Visibility = string.IsNullOrWhiteSpace(score2) ? Visibility.Collapsed : Visibility.Visible;
            DialogControleur DC = DialogControleur.DC;
            // Maps the side to a colour slot: num is kept when couleur1 is Blanc, otherwise (num %
            // 2) + 1 swaps 1 → 2 and 2 → 1.
            int idUI = (DC.couleur1 == ConstantCouleur.Blanc) ? num : ((num % 2) + 1);
            gridVainqueurInd.Visibility = Visibility.Collapsed;
            gridVainqueurOld.Visibility = Visibility.Collapsed;
            bool animationOld = false;
            if (animationOld)
            {
                gridVainqueurOld.Visibility = Visibility.Visible;
                String filename = "";
                if (isFem)
                {
                    filename = filename = ConstantFile.MediaVideo_dir + @"SYNENOR_Rio2016_Animation_girl_0" + idUI.ToString() + ".avi";
                }
                else
                {
                    filename = ConstantFile.MediaVideo_dir + @"SYNENOR_Rio2016_Animation_boy_0" + idUI.ToString() + ".avi";
                }
                Video_Winner.LoadedBehavior = MediaState.Close;
                if (!System.IO.File.Exists(filename) || FileAndDirectTools.IsFileLocked(filename))
                {
                    Video_Winner.Visibility = Visibility.Collapsed;
                    Winner.Background = this.Resources["J" + idUI.ToString() + "Background"] as SolidColorBrush;
                    Text1.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                    Score1.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                    Text2.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                    Score2.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                }
                else
                {
                    try
                    {
                        Winner.Background = new SolidColorBrush(Colors.Black);
                        Text1.Foreground = new SolidColorBrush(Color.FromRgb(42, 202, 255));
                        Score1.Foreground = new SolidColorBrush(Color.FromRgb(42, 202, 255));
                        Text2.Foreground = new SolidColorBrush(Color.FromRgb(42, 202, 255));
                        Score2.Foreground = new SolidColorBrush(Color.FromRgb(42, 202, 255));
                        Video_Winner.LoadedBehavior = MediaState.Manual;
                        Video_Winner.Visibility = Visibility.Visible;
                        Video_Winner.Source = new Uri(filename);
                        Video_Winner.Play();
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // This branch resets idUI to num, so here the brushes follow the side number
                // directly.
                gridVainqueurInd.Visibility = Visibility.Visible;
                idUI = num;
                this.textJudoka.Text = text2;
                this.textClub.Text = score2;
                this.textVainqueur.Text = text1;
                Video_Winner.Visibility = Visibility.Collapsed;
                Winner.Background = this.Resources["J" + idUI.ToString() + "Background"] as SolidColorBrush;
                textJudoka.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                textClub.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                textVainqueur.Foreground = this.Resources["J" + idUI.ToString() + "Foreground"] as SolidColorBrush;
                // Hooks Loop to every rendered frame. It stays attached until StopFireworks
                // removes it, triggered by the 15-second timer below or by
                // StopAnimationVainqueurIndividuel.
                CompositionTarget.Rendering += this.Loop;
            }
            // The competition setting gives the length in seconds. The storyboard duration equals
            // it, so both fades finish together.
            TimeSpan time = TimeSpan.FromSeconds(DC.ServerData.competition.dureeAnimationVainqueur);
            Duration dt = new Duration(time);
            Storyboard storyboard = new Storyboard();
            storyboard.Duration = dt;
            DoubleAnimationUsingKeyFrames DAUseKF = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(DAUseKF, this.Main.Name);
            Storyboard.SetTargetProperty(DAUseKF, new PropertyPath(Grid.OpacityProperty));

            // Main goes from opacity 1 to 0 in the first 2 s, stays hidden until one second before
            // the end, then returns to 1. With dureeAnimationVainqueur = 10, the key times are 0,
            // 2, 9 and 10 s.
            TimeSpan time1 = TimeSpan.FromSeconds(0);
            TimeSpan time2 = TimeSpan.FromSeconds(2);
            TimeSpan time3 = TimeSpan.FromSeconds(time.Subtract(TimeSpan.FromSeconds(1)).TotalSeconds);
            TimeSpan time4 = time;

            LinearDoubleKeyFrame DKF1 = new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(time1));
            LinearDoubleKeyFrame DKF2 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time2));
            LinearDoubleKeyFrame DKF3 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time3));
            LinearDoubleKeyFrame DKF4 = new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(time4));

            DAUseKF.KeyFrames.Add(DKF1);
            DAUseKF.KeyFrames.Add(DKF2);
            DAUseKF.KeyFrames.Add(DKF3);
            DAUseKF.KeyFrames.Add(DKF4);
            storyboard.Children.Add(DAUseKF);

            // Winner gets the mirror values at the same key times (0 → 1 over 2 s, held, back to
            // 0), so the two grids cross-fade.
            DoubleAnimationUsingKeyFrames DAUseKF2 = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(DAUseKF2, this.Winner.Name);
            Storyboard.SetTargetProperty(DAUseKF2, new PropertyPath(Grid.OpacityProperty));

            LinearDoubleKeyFrame DKF12 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time1));
            LinearDoubleKeyFrame DKF22 = new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(time2));
            LinearDoubleKeyFrame DKF32 = new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(time3));
            LinearDoubleKeyFrame DKF42 = new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(time4));

            DAUseKF2.KeyFrames.Add(DKF12);
            DAUseKF2.KeyFrames.Add(DKF22);
            DAUseKF2.KeyFrames.Add(DKF32);
            DAUseKF2.KeyFrames.Add(DKF42);
            storyboard.Children.Add(DAUseKF2);

            // The storyboard is kept as the Winner_story resource and in _storyboard so
            // CancelWinnerStoryboard can find it. The previous entry is removed first because Add
            // rejects a duplicate key.
            if (_storyboard != null)
            {
                storyboard.Stop();
                UI.Resources.Remove("Winner_story");
            }
            UI.Resources.Add("Winner_story", storyboard);
            this._storyboard = storyboard;

            storyboard.Begin();

            // DispatcherTimer pour arrêter les feux après 15 sec
            timerFireworks = new DispatcherTimer();
            // Each call creates a new timer. Its Tick stops it after 15 s and clears the
            // fireworks, whatever the length of the fade storyboard.
            timerFireworks.Interval = TimeSpan.FromSeconds(15);
            timerFireworks.Tick += (s, e) =>
            {
                if (timerFireworks != null) { 
                    timerFireworks.Stop();
                    StopFireworks();
                }
            };
            timerFireworks.Start();
        }

        /// <summary>
        /// Stops the storyboard held in _storyboard, drops the Winner_story resource and clears the
        /// field. The BeginAnimation calls with null release any animation still holding Main and
        /// Winner opacity, so both return to their local values. Does nothing when no storyboard is
        /// held.
        /// </summary>
        public void CancelWinnerStoryboard()
        {
            if (_storyboard != null)
            {
                _storyboard.Stop(this);
                
                UI.Resources.Remove("Winner_story");
                _storyboard = null;

                // Revenir aux opacités normales
                Main.BeginAnimation(UIElement.OpacityProperty, null);
                Winner.BeginAnimation(UIElement.OpacityProperty, null);
            }
        }
        /// <summary>
        /// Ends the individual winner screen. Fireworks are stopped and cleared if a timer was ever
        /// created, both winner grids are collapsed and the fade storyboard is cancelled.
        /// </summary>
        public void StopAnimationVainqueurIndividuel()
        {
            if (timerFireworks != null)
            {
                timerFireworks.Stop();
                StopFireworks();
            }

            gridVainqueurInd.Visibility = Visibility.Collapsed;
            gridVainqueurOld.Visibility = Visibility.Collapsed;
            CancelWinnerStoryboard();
        }

        #region animation firework
        /// <summary>
        /// Per-frame fireworks step. The canvas is wiped and every live rocket and particle is
        /// redrawn as a new ellipse, so nothing drawn persists between frames. A new rocket starts
        /// with a 4 % chance per frame, about 2.4 per second at 60 frames per second.
        /// </summary>
        private void Loop(object sender, EventArgs e)
        {
            FireworksCanvas.Children.Clear();

            // Créer de nouveaux feux
            if (_rand.NextDouble() < 0.04)
                CreateFirework();

            // Update & Draw
            UpdateFireworks();
            UpdateParticles();
        }
        /// <summary>
        /// Detaches the per-frame handler and drops all rockets, particles and drawn ellipses. A
        /// second call is harmless: removing an absent handler and clearing empty collections
        /// change nothing.
        /// </summary>
        public void StopFireworks()
        {
            CompositionTarget.Rendering -= this.Loop;
            _fireworks.Clear();
            _particles.Clear();
            FireworksCanvas.Children.Clear();
        }
        /// <summary>
        /// A rocket starts at the bottom edge, within the middle 60 % of the width (0.2 to 0.8 ×
        /// ActualWidth). It aims for a height between 0.2 and 0.5 × ActualHeight at a speed in [5,
        /// 8), with a random hue at full saturation and 0.6 lightness.
        /// </summary>
        private void CreateFirework()
        {
            int hue = _rand.Next(0, 360);
            var brush = new SolidColorBrush(ColorFromHsl(hue, 1.0, 0.6));
            _fireworks.Add(new Firework
            {
                Position = new Point(_rand.NextDouble() * ActualWidth * 0.6 + ActualWidth * 0.2, ActualHeight),
                TargetY = _rand.NextDouble() * ActualHeight * 0.3 + ActualHeight * 0.2,
                Speed = _rand.NextDouble() * 3 + 5,
                Color = brush
            });
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift elements not yet visited. When
        /// Update reports true, the rocket explodes and is removed in that frame; otherwise it is
        /// drawn as a dot of radius 3.
        /// </summary>
        private void UpdateFireworks()
        {
            for (int i = _fireworks.Count - 1; i >= 0; i--)
            {
                var f = _fireworks[i];
                if (f.Update())
                {
                    Explode(f);
                    _fireworks.RemoveAt(i);
                }
                else
                {
                    DrawCircle(f.Position, 3, f.Color, 1.0);
                }
            }
        }

        /// <summary>
        /// Spawns 60 particles at the rocket's current position and in its colour. Each gets a
        /// random direction over the full circle, a speed in [1, 6) and a decay in [0.01, 0.02).
        /// </summary>
        private void Explode(Firework f)
        {
            for (int i = 0; i < 60; i++) // Moins de particules
            {
                _particles.Add(new Particle
                {
                    Position = f.Position,
                    Speed = _rand.NextDouble() * 5 + 1, // Moins rapide
                    Angle = _rand.NextDouble() * Math.PI * 2,
                    Decay = _rand.NextDouble() * 0.01 + 0.01, // Disparaît plus rapidement
                    Color = f.Color
                });
            }
        }

        /// <summary>
        /// Same reverse walk as for rockets. A particle whose Update returns true is removed; the
        /// others are drawn with radius 2 and their own Alpha as opacity.
        /// </summary>
        private void UpdateParticles()
        {
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var p = _particles[i];
                if (p.Update())
                {
                    _particles.RemoveAt(i);
                }
                else
                {
                    DrawCircle(p.Position, 2, p.Color, p.Alpha);
                }
            }
        }

        /// <summary>
        /// Centres the ellipse on position by moving its top-left corner back by the radius on both
        /// axes. The brush is shared between drawings; opacity is set per ellipse.
        /// </summary>
        private void DrawCircle(Point position, double radius, Brush color, double alpha)
        {
            var circle = new System.Windows.Shapes.Ellipse
            {
                Width = radius * 2,
                Height = radius * 2,
                Fill = color,
                Opacity = alpha
            };
            Canvas.SetLeft(circle, position.X - radius);
            Canvas.SetTop(circle, position.Y - radius);
            FireworksCanvas.Children.Add(circle);
        }

        /// <summary>
        /// HSL to RGB conversion with h in degrees and s, l between 0 and 1. For a firework at h =
        /// 120: q = 0.6 + 1 − 0.6 = 1.0 and p = 0.2. The channels then come out as 0.2, 1.0 and
        /// 0.2, that is RGB (51, 255, 51).
        /// </summary>
        private Color ColorFromHsl(double h, double s, double l)
        {
            h /= 360.0;
            double r, g, b;

            if (s == 0)
            {
                r = g = b = l;
            }
            else
            {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                r = HueToRgb(p, q, h + 1.0 / 3.0);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 1.0 / 3.0);
            }

            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Returns one channel for hue offset t, after wrapping t into 0..1. Below 1/6 it is a
        /// rising ramp from p to q; up to 1/2 it is q; up to 2/3 it is a falling ramp; after that
        /// it is p.
        /// </summary>
        private double HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 1.0 / 2) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
        #endregion
        #region video
        /// <summary>
        /// Closes the player's media once playback ends.
        /// </summary>
        private void Video_Winner_MediaEnded(object sender, RoutedEventArgs e)
        {
            Video_Winner.LoadedBehavior = MediaState.Close;
        }
        #endregion
        #region Affichage
        /// <summary>
        /// Only stores the flag; nothing on screen changes here.
        /// </summary>
        public void setShowAffichageForCombatDecisif(bool show)
        {
            this._showAffichageForCombatDecisif = show;
        }

        /// <summary>
        /// Rebuilds the display for the current fight from DialogControleur.DC: names, team or
        /// individual info bands, scores, category, phase label, logo/category alternation and
        /// next-fight line. The osaekomi panel is hidden first. The phase is the one whose id
        /// matches the current fight's phase, with 0 used when there is no fight.
        /// </summary>
        public void InitSpectateurWindow()
        {
            DialogControleur DC = DialogControleur.DC;
            Rencontre rencontre = DC.GestionCombat.CurrentRencontre;
            Combat combat = DC.GestionCombat.CurrentCombat;
            Phase phase = DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == (DC.GestionCombat.CurrentCombat?.phase ?? 0));
            gridMain1.Visibility = Visibility.Collapsed;
            // Outside golden score the name view is reset, and the cached names, clubs and flags
            // are cleared before GetParticpants fills them. A side without a judoka therefore
            // shows empty text rather than the previous fight's. Calling the club handler directly
            // writes the names and starts the rotation.
            if (!DC.GestionCombat.GestionTemps.IsInGoldenScore)
            {
                GridName.Visibility = Visibility.Visible;
                GridScore1.Visibility = Visibility.Collapsed;
                GridScore2.Visibility = Visibility.Collapsed;

                judokaName1 = "";
                judokaClub1 = "";
                judokaFlag1 = false;
                judokaName2 = "";
                judokaClub2 = "";
                judokaFlag2 = false;
                GetParticpants(phase);
                StoryboardClub1_Completed(null, null);
            }
            else
            {
                // In golden score the score grids are left as they are. With a phase, names are
                // refreshed only if a team event view matches the phase's event. Without a phase,
                // a fight flagged as new takes its names from the participant and judoka lists,
                // with clubs and flags cleared.
                if (phase != null)
                {
                    vue_epreuve e = DialogControleur.DC.ServerData.Organisation.vepreuves.FirstOrDefault(o => o.id_epreuve_equipe == phase.epreuve);
                    if (e != null)
                    {
                        GetParticpants(phase);
                        StoryboardClub1_Completed(null, null);
                    }
                }
                else
                {
                    if (combat.isNewCombat)
                    {
                        GridName.Visibility = Visibility.Visible;
                        GridScore1.Visibility = Visibility.Collapsed;
                        GridScore2.Visibility = Visibility.Collapsed;

                        Participant participant1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant1);
                        Participant participant2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant2);
                        judokaName1 = string.Empty;
                        judokaName2 = string.Empty;
                        if (participant1 != null && participant2 != null)
                        {
                            Judoka j1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == participant1.judoka);
                            Judoka j2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == participant2.judoka);
                            if (j1 != null && j2 != null)
                            {
                                // Each name is the surname plus the upper-cased first letter of
                                // the first name, so nom "X" with prenom "anne" shows "X A". Both
                                // names stay empty unless both participants and both judokas are
                                // found.
                                judokaName1 = j1.nom;
                                if (!string.IsNullOrEmpty(j1.prenom))
                                    judokaName1 += " " + j1.prenom.SubString(0, 1).ToUpper();
                                judokaName2 = j2.nom;
                                if (!string.IsNullOrEmpty(j2.prenom))
                                    judokaName2 += " " + j2.prenom.SubString(0, 1).ToUpper();
                            }
                        }
                        judokaClub1 = "";
                        judokaFlag1 = false;
                        judokaClub2 = "";
                        judokaFlag2 = false;
                        StoryboardClub1_Completed(null, null);
                    }
                }
            }
            // Team competitions show the two team bands and hide the individual one. The main
            // clock is shown only while a meeting is current.
            if (DC.IsCompetitionEquipe())
            {
                Info_EQU1.Visibility = Visibility.Visible;
                Info_EQU2.Visibility = Visibility.Visible;
                Info_IND.Visibility = Visibility.Collapsed;
                if (rencontre == null)
                {
                    TextBlockTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    TextBlockTime.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Info_EQU1.Visibility = Visibility.Collapsed;
                Info_EQU2.Visibility = Visibility.Collapsed;
                Info_IND.Visibility = Visibility.Visible;
            }
            TextBlockScore1.Text = DC.GestionCombat.GestionScore.Score.GetScore(1, false);
            TextBlockScore2.Text = DC.GestionCombat.GestionScore.Score.GetScore(2, false);
            // The category comes from the meeting's weight class when there is a meeting,
            // otherwise from the fight's event. categorie_equipe gets the " kg" text only for a
            // meeting, which decides whether the alternation below has anything to show.
            Epreuve epreuve = DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == rencontre?.CatePoids)
                ?? DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == combat?.epreuve);
            if (epreuve != null)
            {
                TextBlockCategorie.Text = epreuve.nom;
                if(rencontre!=null) categorie_equipe.Text = epreuve.nom + " kg";
                else categorie_equipe.Text = string.Empty;
                // When the event belongs to a team event, the cached names are recomputed once
                // more from the same phase.
                Epreuve_Equipe ee = DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == epreuve.epreuve_equipe);
                if (ee != null)
                {
                    GetParticpants(phase);
                }
            }
            else
            {
                TextBlockCategorie.Text = "";
                categorie_equipe.Text = "";
            }

            // The timer from the previous fight is stopped and unhooked. If it had left the
            // category text showing, the logo is put back so the next fight starts on the image.
            if (alternanceTimer != null)
            {
                // Arrêter l'alternance si elle était déjà active pour le précédent combat
                alternanceTimer.Stop();
                alternanceTimer.Tick -= AlternanceTimer_Tick;
                alternanceTimer = null;
                if(Image1.Visibility == Visibility.Collapsed)
                {
                    categorie_equipe.Visibility = Visibility.Collapsed;
                    Image1.Visibility = Visibility.Visible;

                }
            }

            // Activer l'alternance uniquement si c'est une compétition par équipes
            if (DC.IsCompetitionEquipe() && rencontre != null)
            {
                // A new 4-second alternation starts only for a team competition with a current
                // meeting.
                alternanceTimer = new DispatcherTimer();
                alternanceTimer.Interval = TimeSpan.FromSeconds(4);
                alternanceTimer.Tick += AlternanceTimer_Tick;
                alternanceTimer.Start();
            }


            Feuille feuille = null;
            // Finds the current fight's score sheet while holding the sheet list's SyncRoot
            // through TimedLock. The lock is released before the sheet is used.
            using (TimedLock.Lock((DC.ServerData.Deroulement.Feuilles as System.Collections.ICollection).SyncRoot))
            {
                feuille = DialogControleur.DC.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.combat == combat?.id);
            }
            if (feuille != null)
            {
                // The round name comes from the bracket level as 2^(niveau − 1): niveau 1 gives
                // Finale, 2 gives 1/2, 3 gives 1/4, 4 gives 8 and so "1/8". Levels of 0 or less
                // give 0.5 or less, truncated to 0, and fall through to the fight reference: a
                // leading 3, 5 or 7 shows "Barrage" with that digit, 2.1.1 and 2.1.2 show Bronze,
                // anything else shows Repêchage.
                int difTableau = (int)Math.Pow(2, combat.niveau - 1);
                if (difTableau == 1)
                    TextBlockPhase.Text = "Finale";
                else if (difTableau == 2)
                    TextBlockPhase.Text = "1/2";
                else if (difTableau == 4)
                    TextBlockPhase.Text = "1/4";
                else if (difTableau > 0)
                    TextBlockPhase.Text = "1/" + difTableau.ToString();
                else if (combat.reference.StartsWith("3") || combat.reference.StartsWith("5") || (combat.reference.StartsWith("7")))
                    TextBlockPhase.Text = "Barrage " + combat.reference.SubString(0, 1);
                else if (combat.reference == "2.1.1" || combat.reference == "2.1.2")
                    TextBlockPhase.Text = "Bronze";
                else
                    TextBlockPhase.Text = "Repêchage";
            }
            else if (combat != null)
            {
                TextBlockPhase.Text = "";
            }
            else
            {
                TextBlockPhase.Text = "";
            }

            // Golden score replaces whatever phase text was chosen above and turns the phase and
            // category texts gold.
            if (DC.GestionCombat.GestionTemps.IsInGoldenScore)
            {
                TextBlockPhase.Text = "Golden Score";
                TextBlockPhase.Foreground = new SolidColorBrush() { Color = Colors.Gold };
                TextBlockCategorie.Foreground = new SolidColorBrush() { Color = Colors.Gold };
            }

            // The next-fight ids are computed before they are displayed. Displaying them also
            // hides the compositions and team winner panels.
            GetJudokasProchainCombat();
            SetAffichageProchainCombat();
        }

        private void AlternanceTimer_Tick(object sender, EventArgs e)
        {
            ToggleImageAndText();
        }

        /// <summary>
        /// Swaps which of the logo and the category text is visible. With no category text it does
        /// nothing, so a band with only the logo never goes blank.
        /// </summary>
        private void ToggleImageAndText()
        {
            if (string.IsNullOrWhiteSpace(categorie_equipe.Text))
                return;
            if (categorie_equipe.Visibility == Visibility.Collapsed)
            {
                Image1.Visibility = Visibility.Collapsed;
                categorie_equipe.Visibility = Visibility.Visible;
            }
            else
            {
                categorie_equipe.Visibility = Visibility.Collapsed;
                Image1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles a team fight shown without a current meeting. The two team labels replace the
        /// fighter names and the team score is shown, while the per-fighter score columns are
        /// emptied and the main clock hidden. A missing Score object is created first so GetScore
        /// can be called. TextBlockTime stays visible only when that branch is not taken.
        /// </summary>
        public void ShowEquipes()
        {
            DialogControleur DC = DialogControleur.DC;
            TextBlockTime.Visibility = Visibility.Visible;
            if (DC.GestionCombat.CurrentRencontre == null && DC.GestionCombat.CurrentCombat != null)
            {
                Equipe equipe1 = null, equipe2 = null;
                using (TimedLock.Lock((DC.ServerData.Participants.Equipes as System.Collections.ICollection).SyncRoot))
                {
                    equipe1 = DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == DC.GestionCombat.CurrentCombat.participant1);
                    equipe2 = DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == DC.GestionCombat.CurrentCombat.participant2);
                }
                if (equipe1 != null)
                    TextJudokaNom1.Text = equipe1.libelle;
                if (equipe2 != null)
                    TextJudokaNom2.Text = equipe2.libelle;

                if (DC.GestionCombat.GestionScore.Score == null)
                    DC.GestionCombat.GestionScore.Score = new AppCommissaire.Controles.Score();
                var score = DC.GestionCombat.GestionScore.Score;
                if (DC.ServerData.competition.reglementEquipe == 0)
                {
                    TextBlockScore1.Text = score != null ? score.GetScore(1, false) : "0v.00";
                    TextBlockScore2.Text = score != null ? score.GetScore(2, false) : "0v.00";
                }
                else
                {
                    TextBlockScore1.Text = score != null ? score.GetScore(1, false) : "0v";
                    TextBlockScore2.Text = score != null ? score.GetScore(2, false) : "0v";
                }
                TextBlockIppon1.Text = string.Empty;
                TextBlockWaza1.Text = string.Empty;
                TextBlockYuko1.Text = string.Empty;
                TextBlockIppon2.Text = string.Empty;
                TextBlockWaza2.Text = string.Empty;
                TextBlockYuko2.Text = string.Empty;
                TextBlockTime.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the cached name, club and flag fields for both sides from GestionCombat without
        /// touching the screen; a side whose judoka is null keeps its previous values. Team
        /// competitions use the team label as club. Individual ones join the club short name and
        /// the committee id with " - ", or use just the club when there is no committee.
        /// </summary>
        private void GetParticpants(Phase phase)
        {
            DialogControleur DC = DialogControleur.DC;
            Judoka j1 = DC.GestionCombat.Judoka1;
            if (j1 != null)
            {
                judokaName1 = j1.nom;
                if (!string.IsNullOrEmpty(j1.prenom))
                    judokaName1 += " " + j1.prenom.SubString(0, 1).ToUpper();
                if (DC.IsCompetitionEquipe())
                {
                    if (DC.GestionCombat.Equipe1 != null)
                        judokaClub1 = DC.GestionCombat.Equipe1.libelle;
                    // A name containing "judoka" in any letter case is replaced by the team label.
                    if (judokaName1.ToLower().Contains("judoka"))
                        judokaName1 = judokaClub1;
                }
                else if (DC.GestionCombat.Club1 != null)
                {
                    List<string> joinElements = new List<string>();
                    if (DialogControleur.DC.GestionCombat.Club1 != null)
                        joinElements.Add(DialogControleur.DC.GestionCombat.Club1.nomCourt);
                    if (DialogControleur.DC.GestionCombat.Comite1 != null)
                        joinElements.Add(DialogControleur.DC.GestionCombat.Comite1.id);
                    judokaClub1 = string.Join(" - ", joinElements);

                }
                // Phases with ecartement 5 switch the side to flag display and drop the club text,
                // overriding what was set above.
                if (phase?.ecartement == 5)
                {
                    judokaFlag1 = true;
                    judokaClub1 = "";
                }
            }
            Judoka j2 = DC.GestionCombat.Judoka2;
            if (j2 != null)
            {
                judokaName2 = j2.nom;
                if (!string.IsNullOrEmpty(j2.prenom))
                    judokaName2 += " " + j2.prenom.SubString(0, 1).ToUpper();
                if (DC.IsCompetitionEquipe())
                {
                    if (DC.GestionCombat.Equipe2 != null)
                        judokaClub2 = DC.GestionCombat.Equipe2.libelle;
                    if (judokaName2.ToLower().Contains("judoka"))
                        judokaName2 = judokaClub2;
                }
                else if (DC.GestionCombat.Club2 != null)
                {
                    List<string> joinElements = new List<string>();
                    if (DialogControleur.DC.GestionCombat.Club2 != null)
                        joinElements.Add(DialogControleur.DC.GestionCombat.Club2.nomCourt);
                    if (DialogControleur.DC.GestionCombat.Comite2 != null)
                        joinElements.Add(DialogControleur.DC.GestionCombat.Comite2.id);
                    judokaClub2 = string.Join(" - ", joinElements);
                }
                if (phase?.ecartement == 5)
                {
                    judokaFlag2 = true;
                    judokaClub2 = "";
                }
            }
        }
        /// <summary>
        /// Works out the next fight only outside golden score; in golden score the previous ids
        /// stay unchanged. The result is an index into the commissaire window's list plus the two
        /// judoka ids of that entry.
        /// </summary>
        private void GetJudokasProchainCombat()
        {
            DialogControleur DC = DialogControleur.DC;
            Rencontre rencontre = DC.GestionCombat.CurrentRencontre;
            if (!DC.GestionCombat.GestionTemps.IsInGoldenScore)
            {
                ICommissaireWindow CS = DialogControleur.CS;
                if (rencontre == null)
                {
                    // With no meeting yet, a team competition takes the first meeting in the
                    // commissaire list as the next one, or no ids when the list is empty.
                    if (DialogControleur.DC.IsCompetitionEquipe())
                    {
                        if (CS.ListBoxRencontres.Items.Count > 0)
                        {
                            _idNextCombat = 0;
                            Rencontre first = CS.ListBoxRencontres.Items[_idNextCombat.Value] as Rencontre;
                            _idNext1 = first.judoka1;
                            _idNext2 = first.judoka2;
                        }
                        else
                        {
                            _idNext1 = null;
                            _idNext2 = null;
                        }
                    }
                    else
                    {
                        // An individual competition asks RechercheProchainCombat, starting from
                        // the selected fight; null or −1 means no next fight and clears both ids.
                        _idNextCombat = CS.RechercheProchainCombat((Combat)CS.ListBoxCombats.SelectedItem, false);
                        if (_idNextCombat == null || _idNextCombat == -1)
                        {
                            _idNext1 = null;
                            _idNext2 = null;
                        }
                        else
                        {
                            Combat proch = CS.ListBoxCombats.Items[_idNextCombat.Value] as Combat;
                            _idNext1 = proch.participant1;
                            _idNext2 = proch.participant2;
                        }
                    }
                }
                else
                {
                    // With a meeting, the next list entry is used: selected index 2 of 5 entries
                    // gives index 3, while the last entry leaves no next fight.
                    if (CS.ListBoxRencontres.Items.Count > (CS.ListBoxRencontres.SelectedIndex + 1))
                    {
                        _idNextCombat = CS.ListBoxRencontres.SelectedIndex + 1;
                        Rencontre proch = CS.ListBoxRencontres.Items[_idNextCombat.Value] as Rencontre;
                        _idNext1 = proch.judoka1;
                        _idNext2 = proch.judoka2;
                    }
                    else
                    {
                        _idNext1 = null;
                        _idNext2 = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes "Prochain combat : A - B", each name as first name then surname, or "En attente"
        /// when its id matches no judoka. With update true the text is refreshed without being made
        /// visible again, so a refresh during a fight does not bring back a line StartTimer hid.
        /// Both overlay panels are hidden at the end in every case.
        /// </summary>
        private void SetAffichageProchainCombat(bool update = false)
        {
            DialogControleur DC = DialogControleur.DC;
            Rencontre rencontre = DC.GestionCombat.CurrentRencontre;
            if (_idNextCombat == null || _idNextCombat == -1)
            {
                TextNextCombat.Text = "";
            }
            else
            {
                Judoka j1 = null, j2 = null;
                // Both judokas are looked up under the collection's SyncRoot lock, released before
                // the text is built.
                using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as System.Collections.ICollection).SyncRoot))
                {
                    j1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _idNext1);
                    j2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _idNext2);
                }

                TextNextCombat.Text = "Prochain combat : ";
                if (j1 != null)
                    TextNextCombat.Text += j1.prenom + " " + j1.nom;
                else
                    TextNextCombat.Text += "En attente";
                TextNextCombat.Text += " - ";
                if (j2 != null)
                    TextNextCombat.Text += j2.prenom + " " + j2.nom;
                else
                    TextNextCombat.Text += "En attente";
                if (!update)
                    TextNextCombat.Visibility = Visibility.Visible;
            }
            CacherCompoEquipes();
            CacherVainqueur();
        }
        #endregion
        /// <summary>
        /// Timer 0 is the main clock, shown as minutes and two-digit seconds: 185 s becomes "3:05".
        /// Timers 1 and 2 are osaekomi counts shown as two-digit seconds. Timer 1 also restores
        /// full opacity on side 2's score texts, and timer 2 on side 1's.
        /// </summary>
        public void SetTimer(int timer, TimeSpan time)
        {
            if (timer == 0)
            {
                TextBlockTime.Text = time.ToString(@"m\:ss");
            }
            else if (timer == 1)
            {
                TextBlockTime1.Text = time.ToString(@"ss");
                TextBlockIppon2.Opacity = 1;
                TextBlockWaza2.Opacity = 1;
                TextBlockYuko2.Opacity = 1;
            }
            else if (timer == 2)
            {
                TextBlockTime1.Text = time.ToString(@"ss");
                TextBlockIppon1.Opacity = 1;
                TextBlockWaza1.Opacity = 1;
                TextBlockYuko1.Opacity = 1; ;
            }
        }

        /// <summary>
        /// Runs when a clock starts, after refreshing the score. The main clock hides the
        /// next-fight line, shows names and score grids and turns green, or gold in golden score.
        /// An osaekomi clock shows the bar panel; at time 0 it builds a new bar storyboard. With a
        /// non-zero time while an osaekomi is flagged running, it resumes the storyboard held in
        /// _storyboard.
        /// </summary>
        public void StartTimer(int timer, double time, TimeSpan timemax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
        {
            DialogControleur DC = DialogControleur.DC;
            SetScore();
            if (timer == 0)
            {
                TextNextCombat.Visibility = Visibility.Collapsed;
                GridName.Visibility = Visibility.Visible;
                GridScore1.Visibility = Visibility.Visible;
                GridScore2.Visibility = Visibility.Visible;
                if (!DC.GestionCombat.GestionTemps.IsInGoldenScore)
                    TextBlockTime.Foreground = new SolidColorBrush() { Color = Color.FromRgb(0, 255, 0) };
                else
                    TextBlockTime.Foreground = new SolidColorBrush() { Color = Colors.Gold };
            }
            else if (timer == 1 || timer == 2)
            {
                gridMain1.Visibility = Visibility.Visible;
                R1.Visibility = Visibility.Visible;
                // The bar panel takes the J1 or J2 brushes that match the timer number, so it
                // follows the colours SetCouleurs assigned.
                gridMain1.Background = this.Resources["J" + timer.ToString() + "Background"] as Brush;
                TextBlockTime1.Foreground = this.Resources["J" + timer.ToString() + "Foreground"] as Brush;
                bool osaekomiEnCours = DC.GestionCombat.GestionTemps.StartOseakmi1 || DC.GestionCombat.GestionTemps.StartOseakmi2;
                if (time != 0 && osaekomiEnCours)
                {
                    _storyboard.Resume();
                }
                else if (time == 0)
                {
                    TextBlockTime1.Text = "00";
                    construct_Storyboard(timemax, tI, tW, tY);
                }
            }
        }

        /// <summary>
        /// Builds the osaekomi bar. Its width goes from 0 to one sixth of 80 % of the column width
        /// at tY, one half at tW and five sixths at timeMax, while the colour steps green,
        /// green-yellow, yellow, orange at the same times. A 500-wide column gives 400, so 66.7,
        /// 200 and 333.3. The width is measured once here, so a later resize does not rescale a
        /// running bar.
        /// </summary>
        private void construct_Storyboard(TimeSpan timeMax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
        {
            Storyboard storyboard = new Storyboard();
            storyboard.Duration = new Duration(timeMax);

            // Progression de la barre d'immobilisation
            DoubleAnimationUsingKeyFrames largeurAnimation = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(largeurAnimation, R1.Name);
            Storyboard.SetTargetProperty(largeurAnimation, new PropertyPath("Width"));
            double largeur = GridJudoka1.ColumnDefinitions[1].ActualWidth * 0.8;
            largeurAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
            largeurAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(largeur / 6, KeyTime.FromTimeSpan(tY)));
            largeurAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(largeur / 3 + largeur / 6, KeyTime.FromTimeSpan(tW)));
            largeurAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(largeur - largeur / 6, KeyTime.FromTimeSpan(timeMax)));
            storyboard.Children.Add(largeurAnimation);

            // Couleur de la barre selon l'avantage atteint
            ColorAnimationUsingKeyFrames couleurAnimation = new ColorAnimationUsingKeyFrames();
            Storyboard.SetTargetName(couleurAnimation, "MyAnimatedBrush1");
            Storyboard.SetTargetProperty(couleurAnimation, new PropertyPath("Color"));
            couleurAnimation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Green, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
            couleurAnimation.KeyFrames.Add(new LinearColorKeyFrame(Colors.GreenYellow, KeyTime.FromTimeSpan(tY)));
            couleurAnimation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Yellow, KeyTime.FromTimeSpan(tW)));
            couleurAnimation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Orange, KeyTime.FromTimeSpan(timeMax)));
            storyboard.Children.Add(couleurAnimation);

            if (_storyboard != null)
            {
                UI.Resources.Remove("R1_story");
            }
            // The indexer overwrites any existing R1_story entry. The new storyboard also takes
            // the place of the winner storyboard in _storyboard, so later Pause and Resume calls
            // reach the bar.
            UI.Resources["R1_story"] = storyboard;
            this._storyboard = storyboard;
            storyboard.Begin();
        }

        /// <summary>
        /// Stopping the main clock turns it red. Stopping an osaekomi pauses the bar and hides its
        /// panel, unless the stop is a sonomama or a score is pending on either side; then the
        /// panel stays up with the bar frozen.
        /// </summary>
        public void StopTimer(int timer, bool IsSonomama)
        {
            DialogControleur DC = DialogControleur.DC;
            if (timer == 0)
            {
                TextBlockTime.Foreground = new SolidColorBrush() { Color = Colors.Red };
            }
            if ((timer == 1 || timer == 2) && _storyboard != null)
            {
                _storyboard.Pause();
                var score = DC.GestionCombat.GestionScore.Score;
                if (!IsSonomama && score.Ippon1_tmp == 0 && score.Waza1_tmp == 0 && score.Yuko1_tmp == 0
                    && score.Ippon2_tmp == 0 && score.Waza2_tmp == 0 && score.Yuko2_tmp == 0)
                {
                    CollapseOsaekomi();
                }
            }
        }

        public void CollapseOsaekomi()
        {
            gridMain1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes the score columns from the current Score, reading ippon and waza with the
        /// second argument true. A column collapsed on one side but visible on the other becomes
        /// Hidden, so both rows keep the same layout: ippon 0 against 1 leaves TextBlockIppon1
        /// Hidden, still holding its space.
        /// </summary>
        public void SetScore()
        {
            DialogControleur DC = DialogControleur.DC;
            var score = DC.GestionCombat.GestionScore.Score;

            // A waza column shows when its count is non-zero, and any ippon forces it visible as
            // well.
            TextBlockWaza1.Visibility = score.GetWaza(1, true) == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (score.GetIppon(1, true) == 0)
            {
                TextBlockIppon1.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBlockIppon1.Visibility = Visibility.Visible;
                TextBlockWaza1.Visibility = Visibility.Visible;
            }
            TextBlockWaza2.Visibility = score.GetWaza(2, true) == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (score.GetIppon(2, true) == 0)
            {
                TextBlockIppon2.Visibility = Visibility.Collapsed;
            }
            else
            {
                TextBlockIppon2.Visibility = Visibility.Visible;
                TextBlockWaza2.Visibility = Visibility.Visible;
            }

            // Garder l'alignement des deux judokas
            if (TextBlockIppon1.Visibility == Visibility.Collapsed && TextBlockIppon2.Visibility != Visibility.Collapsed)
                TextBlockIppon1.Visibility = Visibility.Hidden;
            if (TextBlockIppon2.Visibility == Visibility.Collapsed && TextBlockIppon1.Visibility != Visibility.Collapsed)
                TextBlockIppon2.Visibility = Visibility.Hidden;
            if (TextBlockWaza1.Visibility == Visibility.Collapsed && TextBlockWaza2.Visibility != Visibility.Collapsed)
                TextBlockWaza1.Visibility = Visibility.Hidden;
            if (TextBlockWaza2.Visibility == Visibility.Collapsed && TextBlockWaza1.Visibility != Visibility.Collapsed)
                TextBlockWaza2.Visibility = Visibility.Hidden;

            // Kinza boxes appear only when the competition enables them. A zero count is Hidden
            // rather than Collapsed, so the layout does not shift when a kinza is given.
            if (!DC.ServerData.competition.afficheKinzas)
            {
                viewBoxKinza1.Visibility = Visibility.Collapsed;
                viewBoxKinza2.Visibility = Visibility.Collapsed;
                Kinza1_Txt.Text = string.Empty;
                Kinza2_Txt.Text = string.Empty;
            }
            else
            {
                viewBoxKinza1.Visibility = score.Kinza1 == 0 ? Visibility.Hidden : Visibility.Visible;
                viewBoxKinza2.Visibility = score.Kinza2 == 0 ? Visibility.Hidden : Visibility.Visible;
                Kinza1_Txt.Text = score.Kinza1.ToString();
                Kinza2_Txt.Text = score.Kinza2.ToString();
            }

            TextBlockIppon1.Text = score.GetIppon(1, true).ToString();
            TextBlockIppon2.Text = score.GetIppon(2, true).ToString();
            TextBlockWaza1.Text = score.GetWaza(1, true).ToString();
            TextBlockWaza2.Text = score.GetWaza(2, true).ToString();
            TextBlockYuko1.Text = score.GetYuko(1).ToString();
            TextBlockYuko2.Text = score.GetYuko(2).ToString();

            // Clignotement des valeurs en cours d'attribution
            Storyboard storyboard = this.Resources["StoryboardIppon1"] as Storyboard;
            // Each pending (_tmp) value starts its blink storyboard. Otherwise the storyboard is
            // stopped and opacity set back to 1, so the value shows steadily.
            if (score.Ippon1_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockIppon1.Opacity = 1;
            }
            storyboard = this.Resources["StoryboardIppon2"] as Storyboard;
            if (score.Ippon2_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockIppon2.Opacity = 1;
            }
            storyboard = this.Resources["StoryboardWaza1"] as Storyboard;
            if (score.Waza1_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockWaza1.Opacity = 1;
            }
            storyboard = this.Resources["StoryboardWaza2"] as Storyboard;
            if (score.Waza2_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockWaza2.Opacity = 1;
            }
            storyboard = this.Resources["StoryboardYuko1"] as Storyboard;
            if (score.Yuko1_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockYuko1.Opacity = 1;
            }
            storyboard = this.Resources["StoryboardYuko2"] as Storyboard;
            if (score.Yuko2_tmp != 0)
                storyboard.Begin();
            else
            {
                storyboard.Stop();
                TextBlockYuko2.Opacity = 1;
            }
        }

        /// <summary>
        /// Shows penalties for each side while its state is Normal or EnAttente. Shido 1 to 3 light
        /// that many markers plus the matching count text, so shido 2 shows markers 1 and 2 and
        /// text 2; 4 or more shows only the fourth marker. Any other state shows the letter block
        /// instead and hides all four markers, while the count texts keep their last visibility.
        /// </summary>
        public void SetEtat()
        {
            var score = DialogControleur.DC.GestionCombat.GestionScore.Score;
            EtatCombattantEnum etat1 = score.EtatCombattant1;
            EtatCombattantEnum etat2 = score.EtatCombattant2;
            int shido1 = score.Shido1;
            int shido2 = score.Shido2;

            if (etat1 == EtatCombattantEnum.Normal || etat1 == EtatCombattantEnum.EnAttente)
            {
                TextBlockShido1.Visibility = Visibility.Collapsed;
                Shido1_1.Visibility = (shido1 > 0 && shido1 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido1_2.Visibility = (shido1 > 1 && shido1 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido1_3.Visibility = (shido1 > 2 && shido1 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido1_1_Txt.Visibility = shido1 == 1 ? Visibility.Visible : Visibility.Hidden;
                Shido1_2_Txt.Visibility = shido1 == 2 ? Visibility.Visible : Visibility.Hidden;
                Shido1_3_Txt.Visibility = shido1 == 3 ? Visibility.Visible : Visibility.Hidden;
                Shido1_4.Visibility = shido1 > 3 ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                TextBlockShido1.Visibility = Visibility.Visible;
                Shido1_1.Visibility = Visibility.Hidden;
                Shido1_2.Visibility = Visibility.Hidden;
                Shido1_3.Visibility = Visibility.Hidden;
                Shido1_4.Visibility = Visibility.Hidden;
            }

            if (etat2 == EtatCombattantEnum.Normal || etat2 == EtatCombattantEnum.EnAttente)
            {
                TextBlockShido2.Visibility = Visibility.Collapsed;
                Shido2_1.Visibility = (shido2 > 0 && shido2 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido2_2.Visibility = (shido2 > 1 && shido2 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido2_3.Visibility = (shido2 > 2 && shido2 < 4) ? Visibility.Visible : Visibility.Hidden;
                Shido2_1_Txt.Visibility = shido2 == 1 ? Visibility.Visible : Visibility.Hidden;
                Shido2_2_Txt.Visibility = shido2 == 2 ? Visibility.Visible : Visibility.Hidden;
                Shido2_3_Txt.Visibility = shido2 == 3 ? Visibility.Visible : Visibility.Hidden;
                Shido2_4.Visibility = shido2 > 3 ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                TextBlockShido2.Visibility = Visibility.Visible;
                Shido2_1.Visibility = Visibility.Hidden;
                Shido2_2.Visibility = Visibility.Hidden;
                Shido2_3.Visibility = Visibility.Hidden;
                Shido2_4.Visibility = Visibility.Hidden;
            }

            // A is abandon, F forfait, M medical, H disqualification and X hansokumake. Any other
            // state leaves the letter already there.
            switch (etat2)
            {
                case EtatCombattantEnum.Abandon:
                    TextBlockShido2.Text = "A";
                    break;
                case EtatCombattantEnum.Forfait:
                    TextBlockShido2.Text = "F";
                    break;
                case EtatCombattantEnum.Medical:
                    TextBlockShido2.Text = "M";
                    break;
                case EtatCombattantEnum.Hansokumake:
                    TextBlockShido2.Text = "X";
                    break;
                case EtatCombattantEnum.Disqualification:
                    TextBlockShido2.Text = "H";
                    break;
            }
            switch (etat1)
            {
                case EtatCombattantEnum.Abandon:
                    TextBlockShido1.Text = "A";
                    break;
                case EtatCombattantEnum.Forfait:
                    TextBlockShido1.Text = "F";
                    break;
                case EtatCombattantEnum.Medical:
                    TextBlockShido1.Text = "M";
                    break;
                case EtatCombattantEnum.Hansokumake:
                    TextBlockShido1.Text = "X";
                    break;
                case EtatCombattantEnum.Disqualification:
                    TextBlockShido1.Text = "H";
                    break;
            }
        }

        /// <summary>
        /// Recomputes the cached names and the next-fight line without showing that line again. The
        /// names reach the screen at the next name/club storyboard switch.
        /// </summary>
        public void UpdateAffichageJudokas()
        {
            DialogControleur DC = DialogControleur.DC;
            Phase phase = DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == (DC.GestionCombat.CurrentCombat?.phase ?? 0));
            GetParticpants(phase);
            SetAffichageProchainCombat(true);
        }
        #region Compositions
        /// <summary>
        /// Keeps the caller's collection itself, so later changes to it show up the next time
        /// VoirCompoEquipes runs.
        /// </summary>
        public void SetRencontreOrdered(ObservableCollection<Rencontre> _rencontres)
        {
            _rencontresOrdered = _rencontres;
        }

        /// <summary>
        /// Hides and empties the compositions panel and puts the commissaire button back to its
        /// show state: the icon path swaps "white" for "black" and the tooltip "Masquer" for
        /// "Afficher". SetAffichageProchainCombat calls this each time, so setting up a new fight
        /// closes the panel.
        /// </summary>
        public void CacherCompoEquipes()
        {
            this.compoEquipes = false;
            GridCompoEquipes.Visibility = Visibility.Collapsed;
            compoEquipe1_club.Content = string.Empty;
            compoEquipe2_club.Content = string.Empty;
            Equipe1StackPanel.Children.Clear();
            Equipe2StackPanel.Children.Clear();


            if (DialogControleur.CS.BtnAfficherCompo != null)
            {
                string iconPath = DialogControleur.CS.BtnAfficherCompo.Tag as string;
                if (!string.IsNullOrEmpty(iconPath))
                {
                    string newIconPath = iconPath.Replace("white", "black"); // Convertir en icône noire
                    DialogControleur.CS.BtnAfficherCompo.Tag = newIconPath;
                }
                DialogControleur.CS.BtnAfficherCompo.ToolTip = DialogControleur.CS.BtnAfficherCompo.ToolTip.ToString().Replace("Masquer", "Afficher");
            }
        }

        /// <summary>
        /// Sets the composition font size from the panel height as (height − 150) / 20.34, so 557
        /// gives about 20. The style is replaced under the same key; rows already built keep the
        /// style object they were given, so the new size applies only to rows created afterwards.
        /// </summary>
        private void gridCompoEquipesSizeChanged_EventHandler(object sender, RoutedEventArgs e)
        {

            double actualHeight = GridCompoEquipes.ActualHeight;

            double newFontSize = (actualHeight - 150) / 20.34;

            this.Resources.Remove("CompoEquipesTextBlock");

            Style newStyle = new Style(typeof(TextBlock));
            newStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, newFontSize));

            this.Resources.Add("CompoEquipesTextBlock", newStyle);
        }

        /// <summary>
        /// Replaces the rows of one team panel: numEquipe 1 fills Equipe1StackPanel and any other
        /// value fills Equipe2StackPanel. Each row has an auto-width category column and a
        /// star-width name column that trims with an ellipsis. Both use the side's foreground brush
        /// and the current CompoEquipesTextBlock style.
        /// </summary>
        public void RemplirCompoEquipe(List<CompoEquipeItem> itemsEq1, int numEquipe)
        {

            if (numEquipe == 1)
            {
                Equipe1StackPanel.Children.Clear();
            }
            else
            {
                Equipe2StackPanel.Children.Clear();
            }
            foreach (var participant in itemsEq1)
            {
                Grid row = new Grid
                {
                    Margin = new Thickness(20, 0, 5, 10)
                };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                TextBlock t1 = new TextBlock
                {
                    Text = participant.Categorie,
                    Foreground = (numEquipe == 1) ? (Brush)this.FindResource("J1Foreground") : (Brush)this.FindResource("J2Foreground"),
                    TextWrapping = TextWrapping.NoWrap,
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Style = (Style)this.FindResource("CompoEquipesTextBlock")
                };

                // Utilisation de TextTrimming pour couper avec "..."
                TextBlock t2 = new TextBlock
                {
                    Text = participant.NomPrenom,
                    Foreground = (numEquipe == 1) ? (Brush)this.FindResource("J1Foreground") : (Brush)this.FindResource("J2Foreground"),
                    TextWrapping = TextWrapping.NoWrap,
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(20, 0, 0, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Style = (Style)this.FindResource("CompoEquipesTextBlock")
                };

                Grid.SetColumn(t1, 0);
                Grid.SetColumn(t2, 1);

                row.Children.Add(t1);
                row.Children.Add(t2);

                if (numEquipe == 1)
                {
                    Equipe1StackPanel.Children.Add(row);
                }
                else
                {
                    Equipe2StackPanel.Children.Add(row);
                }
            }
        }




        /// <summary>
        /// Opens the compositions panel for the current fight. For each team, every event slot
        /// contributes its selected judoka, with the category as "&lt;event&gt; Kg". Rows are
        /// sorted by fight order before RemplirCompoEquipe draws them, team labels come from the
        /// fight's two participants, and the commissaire button switches to its hide state.
        /// </summary>
        public void VoirCompoEquipes()
        {
            this.compoEquipes = true;
            DialogControleur DC = DialogControleur.DC;
            GridCompoEquipes.Visibility = Visibility.Visible;

            string iconPath = DialogControleur.CS.BtnAfficherCompo.Tag as string;
            if (!string.IsNullOrEmpty(iconPath))
            {
                string newIconPath = iconPath.Replace("black", "white"); // Convertir en icône blanche
                DialogControleur.CS.BtnAfficherCompo.Tag = newIconPath;
            }
            DialogControleur.CS.BtnAfficherCompo.ToolTip = DialogControleur.CS.BtnAfficherCompo.ToolTip.ToString().Replace("Afficher", "Masquer");

            IList<CompositionCombatStruct> cpt = DialogControleur.DC.CompositionCombat;
            var comp = DC.CompositionCombat.FirstOrDefault(o => o.Combat == DialogControleur.DC.GestionCombat.CurrentCombat.id);

            List<CompoEquipeItem> itemsEq1 = new List<CompoEquipeItem>();
            foreach (CompositionEquipeStruct eq1 in comp.equipe1)
            {
                SelectJudokaStruct judokastruc = eq1.composition.FirstOrDefault(o => o.estSelect == true);
                if (judokastruc != null)
                {

                    Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == eq1.epreuve);
                    Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == judokastruc.judoka);
                    if (judoka != null)
                    {
                        CompoEquipeItem item = new CompoEquipeItem();
                        item.Judoka = judoka.id;
                        item.Categorie = epreuve.nom + " Kg";
                        // A first name holding both "(" and ")" is shown in full; any other is cut
                        // to its upper-cased initial and a dot, so prenom "luc" gives "L.".
                        String travaille = ((judoka.prenom.Contains("(") && judoka.prenom.Contains(")"))) ? judoka.prenom : (judoka.prenom.SubString(0, 1).ToUpper() + ".");
                        item.NomPrenom = judoka.nom + " " + travaille;
                        item.position = 0;
                        itemsEq1.Add(item);
                    }
                }
            }
            // Positions follow the matching meetings in _rencontresOrdered, counting only meetings
            // that match a row. Rows with no meeting keep 0, and OrderBy, being stable, puts them
            // first in their original order. With rows A, B, C and meetings matching C then A: C =
            // 1, A = 2, B = 0, giving B, C, A.
            int cnt = 1;
            foreach (Rencontre rencontre in _rencontresOrdered)
            {
                CompoEquipeItem elem = itemsEq1.FirstOrDefault(o => o.Judoka == rencontre.judoka1 || o.Judoka == rencontre.judoka2);
                if (elem != null)
                {
                    elem.position = cnt;
                    cnt++;
                }
            }
            itemsEq1 = itemsEq1.OrderBy(o => o.position).ToList();
            RemplirCompoEquipe(itemsEq1, 1);

            // Team 2 is built and ordered the same way, with its own counter restarted at 1.
            List<CompoEquipeItem> itemsEq2 = new List<CompoEquipeItem>();
            foreach (CompositionEquipeStruct eq2 in comp.equipe2)
            {
                //can be null because it's optional
                SelectJudokaStruct judokastruc = eq2.composition.FirstOrDefault(o => o.estSelect == true);
                if (judokastruc != null)
                {

                    Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == eq2.epreuve);
                    Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == judokastruc.judoka);
                    if (judoka != null)
                    {
                        CompoEquipeItem item = new CompoEquipeItem();
                        item.Judoka = judoka.id;
                        item.Categorie = epreuve.nom + " Kg";
                        String travaille = ((judoka.prenom.Contains("(") && judoka.prenom.Contains(")"))) ? judoka.prenom : (judoka.prenom.SubString(0, 1).ToUpper() + ".");
                        item.NomPrenom = judoka.nom + " " + travaille;
                        item.position = 0;
                        itemsEq2.Add(item);
                    }
                }
            }
            cnt = 1;
            foreach (Rencontre rencontre in _rencontresOrdered)
            {
                CompoEquipeItem elem = itemsEq2.FirstOrDefault(o => o.Judoka == rencontre.judoka1 || o.Judoka == rencontre.judoka2);
                if (elem != null)
                {
                    elem.position = cnt;
                    cnt++;
                }
            }
            itemsEq2 = itemsEq2.OrderBy(o => o.position).ToList();
            RemplirCompoEquipe(itemsEq2, 2);


            compoEquipe1_club.Content = string.Empty;
            compoEquipe2_club.Content = string.Empty;
            // Team labels are taken from the current fight's two participant ids; a label not
            // found leaves its header empty.
            if (DC.GestionCombat.CurrentCombat != null)
            {
                Equipe equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == DC.GestionCombat.CurrentCombat.participant1);
                Equipe equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == DC.GestionCombat.CurrentCombat.participant2);
                compoEquipe1_club.Content = equipe1?.libelle;
                compoEquipe2_club.Content = equipe2?.libelle;
            }
        }

        #endregion
        #region Vainqueur
        /// <summary>
        /// Hides both team winner panels and clears the name. The commissaire window's hide button
        /// is collapsed and its show button loses its highlight border.
        /// </summary>
        public void CacherVainqueur()
        {
            this.showVainqueur = false;
            this.GridVainqueur.Visibility = Visibility.Collapsed;
            this.GridVainqueurMixte.Visibility = Visibility.Collapsed;
            vainqueur_nom.Text = string.Empty;
            if (DialogControleur.CS.BtnCacherVainqueur != null)
                DialogControleur.CS.BtnCacherVainqueur.Visibility = Visibility.Collapsed;
            if (DialogControleur.CS.BtnAfficherVainqueur != null)
                DialogControleur.CS.BtnAfficherVainqueur.BorderBrush = new SolidColorBrush() { Color = Colors.Transparent };
        }

        /// <summary>
        /// Opens the team winner panel with an empty name and outlines the show button in red. The
        /// name and effects come later from SetVainqueurAffichageVainqueur.
        /// </summary>
        public void AfficherVainqueur()
        {
            showVainqueur = true;
            GridVainqueurMixte.Visibility = Visibility.Visible;
            vainqueur_nom_mixte.Text = "";
            if (DialogControleur.CS.BtnAfficherVainqueur != null)
                DialogControleur.CS.BtnAfficherVainqueur.BorderBrush = new SolidColorBrush() { Color = Colors.Red };
        }

        /// <summary>
        /// After a 0.5 s delay, the name fades from 0 to 1 and slides up from 150 units below its
        /// place over 0.8 s. The cast requires the text's RenderTransform to be a
        /// TranslateTransform.
        /// </summary>
        private void AnimateTeamName()
        {
            // Animation d'apparition du texte
            var appear = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.8))
            {
                BeginTime = TimeSpan.FromSeconds(0.5),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            var move = new DoubleAnimation(150, 0, TimeSpan.FromSeconds(0.8))
            {
                BeginTime = TimeSpan.FromSeconds(0.5),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            vainqueur_nom_mixte.BeginAnimation(UIElement.OpacityProperty, appear);
            ((TranslateTransform)vainqueur_nom_mixte.RenderTransform).BeginAnimation(TranslateTransform.YProperty, move);
        }
        /// <summary>
        /// Schedules one confetti burst after delay milliseconds, using a DispatcherTimer that
        /// stops itself on its first tick. Each burst adds 200 small rectangles of random colour at
        /// a start point, spins each one and throws it 100 to 300 units along the base angle plus
        /// up to ±45° of spread.
        /// </summary>
        private void LaunchConfetti(int delay, int durationSeconds = 1, string direction = "haut")
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(delay);
            timer.Tick += (s, e) =>
            {
                timer.Stop();

                Random rand = new Random();
                int nbConfetti = 200;

                // Position de départ
                double startX = this.ActualWidth / 2;
                // By default the burst starts at the horizontal centre, one sixth of the window
                // height from the top.
                double startY = this.ActualHeight / 6; // Plus haut pour lancer les confettis

                // Définir l'angle de base selon la direction
                double baseAngle = -Math.PI / 2; // Par défaut haut
                // Direction names are matched in lower case, and unknown names fall to the
                // default. Angles are radians in screen coordinates, where a negative sine moves
                // up. The default −2.0 gives cos ≈ −0.42 and sin ≈ −0.91, a mostly upward throw
                // leaning left; 5.5 gives cos ≈ 0.71 and sin ≈ −0.71, up and to the right from 0.7
                // × width.
                switch (direction.ToLower())
                {
                    case "left":
                        baseAngle = 5.5; // Diagonale haut-gauche
                        startX = this.ActualWidth * 0.7; // Départ plus à gauche
                        break;
                    case "left2":
                        baseAngle = 7; // Diagonale haut-gauche
                        startX = this.ActualWidth * 0.7; // Départ plus à gauche
                        break;
                    case "right":
                        baseAngle = 3.0; // Diagonale haut-droite
                        startX = this.ActualWidth * 0.2; // Départ plus à droite
                        break;
                    case "right2":
                        baseAngle = 2.0; // Diagonale haut-droite
                        startX = this.ActualWidth * 0.2; // Départ plus à droite
                        break;
                    case "top2":
                        baseAngle = -1.0; // Diagonale haut-droite
                        break;
                    default: // "haut"
                        baseAngle = -2.0;
                        break;
                }

                for (int i = 0; i < nbConfetti; i++)
                {
                    // Carré coloré aléatoire
                    Rectangle confetti = new Rectangle
                    {
                        Width = 5.0 / 2,
                        Height = 8.0 / 2,
                        Fill = new SolidColorBrush(Color.FromRgb(
                            (byte)rand.Next(256),
                            (byte)rand.Next(256),
                            (byte)rand.Next(256)))
                    };

                    // Rotation aléatoire initiale + animation lente
                    RotateTransform rotate = new RotateTransform
                    {
                        CenterX = 2.5,
                        CenterY = 4
                    };
                    confetti.RenderTransform = rotate;
                    // Next(180, 720) excludes 720 and a coin flip picks the sign, so spins range
                    // from 180 to 719 degrees either way.
                    double targetRotation = rand.Next(180, 720) * (rand.Next(2) == 0 ? 1 : -1);
                    DoubleAnimation rotAnim = new DoubleAnimation
                    {
                        To = targetRotation,
                        Duration = TimeSpan.FromSeconds(durationSeconds),
                        EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                    };
                    rotate.BeginAnimation(RotateTransform.AngleProperty, rotAnim);

                    // Positionner au centre
                    Canvas.SetLeft(confetti, startX);
                    Canvas.SetTop(confetti, startY);
                    ConfettiCanvas.Children.Add(confetti);

                    // Angle final avec un peu d'aléa
                    double angleRandom = (rand.NextDouble() - 0.5) * (Math.PI / 2);
                    double finalAngle = baseAngle + angleRandom;
                    double distance = rand.NextDouble() * 200 + 100;

                    double deltaX = Math.Cos(finalAngle) * distance;
                    double deltaY = Math.Sin(finalAngle) * distance;

                    // Animation de déplacement
                    DoubleAnimation animX = new DoubleAnimation
                    {
                        From = startX,
                        To = startX + deltaX,
                        Duration = TimeSpan.FromSeconds(durationSeconds),
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut }
                    };

                    DoubleAnimation animY = new DoubleAnimation
                    {
                        From = startY,
                        To = startY + deltaY,
                        Duration = TimeSpan.FromSeconds(durationSeconds),
                        EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut }
                    };

                    // Each rectangle removes itself when its vertical move ends, so the canvas
                    // does not keep 200 more elements per burst.
                    animY.Completed += (s2, e2) => ConfettiCanvas.Children.Remove(confetti);

                    confetti.BeginAnimation(Canvas.LeftProperty, animX);
                    confetti.BeginAnimation(Canvas.TopProperty, animY);
                }
            };
            timer.Start();
        }
        /// <summary>
        /// Sets the team winner name, animates it in and fires twelve two-second bursts: at 0 and
        /// 500 ms, then every 250 ms up to 3000 ms. The bursts cycle through six directions, so
        /// each direction fires twice.
        /// </summary>
        public void SetVainqueurAffichageVainqueur(string vainqueur)
        {
            vainqueur_nom_mixte.Text = vainqueur;
            AnimateTeamName();
            LaunchConfetti(0, 2, "haut");
            LaunchConfetti(500, 2, "left");
            LaunchConfetti(750, 2, "top2");
            LaunchConfetti(1000, 2, "right");
            LaunchConfetti(1250, 2, "left2");
            LaunchConfetti(1500, 2, "right2");
            LaunchConfetti(1750, 2, "haut");
            LaunchConfetti(2000, 2, "left");
            LaunchConfetti(2250, 2, "top2");
            LaunchConfetti(2500, 2, "right");
            LaunchConfetti(2750, 2, "left2");
            LaunchConfetti(3000, 2, "right2");
        }

        /// <summary>
        /// Runs the same sequence with fixed text, so the effect can be triggered from the window's
        /// button without a real winner.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            vainqueur_nom_mixte.Text = "----- Test -------";
            AnimateTeamName();
            LaunchConfetti(0, 2, "haut");
            LaunchConfetti(500, 2, "left");
            LaunchConfetti(750, 2, "top2");
            LaunchConfetti(1000, 2, "right");
            LaunchConfetti(1250, 2, "left2");
            LaunchConfetti(1500, 2, "right2");
            LaunchConfetti(1750, 2, "haut");
            LaunchConfetti(2000, 2, "left");
            LaunchConfetti(2250, 2, "top2");
            LaunchConfetti(2500, 2, "right");
            LaunchConfetti(2750, 2, "left2");
            LaunchConfetti(3000, 2, "right2");
        }
        #endregion
    }
}
