/*
 * Runs a multi-page dialog that checks the judokas of one event, then asks for a separation level
 * and an animation duration. The step field chooses the page. InitControls rebuilds both grids for
 * that page from the controller's judoka list for the event, and skips forward past any page whose
 * upper list is empty. Each edit made in a grid cell is saved through
 * OutilsInscription.SetInscription, passed to the controller with Update_Judoka, and followed by a
 * full InitControls refresh. OK or Enter moves to the next page; on the last page it stores
 * Ecartement and DureeAnimation and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using static AppGestion.noyau.Tools.OutilsInscription;
using Tools.Outils;
using Telerik.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static AppGestion.noyau.Tools.OutilsInscription;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage
{
    public partial class ControlSeriesWindow
    {
        /// <summary>
        /// Separation level chosen on the last page; it is assigned only when the dialog closes
        /// through OK, from the Tag of the selected combo item.
        /// </summary>
        public EchelonEnum Ecartement { get; set; }
        /// <summary>
        /// Parsed from TxbDuree when the dialog closes; it is -1 when that text is not an integer.
        /// </summary>
        public int DureeAnimation { get; set; }


        /// <summary>
        /// Event whose judokas are listed; its id is the key into DC.vjudokas_epreuve. When it is
        /// null the constructor skips command and grid setup, so the grids stay empty and Enter is
        /// not bound.
        /// </summary>
        vue_epreuve_equipe _epreuve = null;

        /// <summary>
        /// Shared routed command that the Enter key binding raises; it is handled the same way as a
        /// click on the OK button.
        /// </summary>
        public static readonly RoutedUICommand OKButton = new RoutedUICommand("OK", "OK", typeof(RadWindow));

        /// <summary>
        /// Current page: 1 observation check, 2 serie, 3 serie2, 4 choice of separation level. It
        /// only grows, by one per OK click, or automatically inside InitControls when a page has
        /// nothing to show.
        /// </summary>
        int step = 2;

        public ControlSeriesWindow(vue_epreuve_equipe epreuve)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            // The default duration is 60 when the animation window of the team screen is already
            // loaded, otherwise 0; the user can change it before closing.
            if (Controles.DialogControleur.windows_equipe.AnimationWin.IsLoaded)
            {
                TxbDuree.Text = "60";
            }
            else
            {
                TxbDuree.Text = "0";
            }

            Competition comp = Controles.DialogControleur.DC.competition;

            // Each item's Tag holds the EchelonEnum later returned in Ecartement. Club is flagged
            // selected unless niveau is 3, 4, 7 or 9; niveau 3, 9 and 4 flag Comité, Secteur and
            // Ligue, and niveau 7 flags none of these four.
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Club", Tag = EchelonEnum.CLUB, IsSelected = (comp.niveau != 3 && comp.niveau != 4 && comp.niveau != 7 && comp.niveau !=9) });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Comité", Tag = EchelonEnum.COMITE, IsSelected = (comp.niveau == 3) });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Secteur", Tag = EchelonEnum.SECTEUR, IsSelected = (comp.niveau == 9) });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Ligue", Tag = EchelonEnum.LIGUE, IsSelected = (comp.niveau == 4) });

            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Pays", Tag = EchelonEnum.PAYS ,IsSelected = (comp.niveau == 5)});



            _epreuve = epreuve;
            if (epreuve != null)
            {
                InitCommand();
                InitControls();
            }


        }

        void InitCommand()
        {
            // The command binding and the Enter key both reach CommandBinding_Ok, which reuses the
            // OK click handler.
            CommandBinding cb_ok = new CommandBinding() { Command = OKButton };
            cb_ok.Executed += CommandBinding_Ok;
            CommandBindings.Add(cb_ok);
            this.InputBindings.Add(new KeyBinding() { Command = OKButton, Key = Key.Return });
        }

        void CommandBinding_Ok(object sender, ExecutedRoutedEventArgs e)
        {
            // The click handler never reads its arguments, so passing null for both is enough.
            RadButton_Click_1(null, null);
        }

        void InitControls()
        {

            // On every refresh both grids are regrouped by the judoka's equipe value in ascending
            // order; the serie handlers read that group back from the text box Tag as a
            // GroupViewModel.
            GridView1.GroupDescriptors.Clear();
            Telerik.Windows.Data.GroupDescriptorCollection src = GridView1.GroupDescriptors;
            src.Add(new GroupDescriptor<vue_judoka, int, int>
            {
                GroupingExpression = (i => i.equipe),
                DisplayContent = "Equipe",
                SortDirection = ListSortDirection.Ascending
            });

            GridView2.GroupDescriptors.Clear();
            Telerik.Windows.Data.GroupDescriptorCollection src2 = GridView2.GroupDescriptors;
            src2.Add(new GroupDescriptor<vue_judoka, int, int>
            {
                GroupingExpression = (i => i.equipe),
                DisplayContent = "Equipe",
                SortDirection = ListSortDirection.Ascending
            });

            // The step blocks are consecutive ifs, not else-ifs, so a block that finds an empty
            // upper list increments step and the next block runs in the same call. Example:
            // entering at step 2 with no judoka having serie != 0 and none having serie2 != 0
            // gives step 3, then step 4, and the separation-level page shows at once.
            ObservableCollection<vue_judoka> items1 = null;
            ObservableCollection<vue_judoka> items2 = null;
            if (step == 1)
            {
                // Splits the judokas by observation: non-zero values go to the upper grid, and the
                // rest go to the lower grid, which stays hidden on this page.
                items1 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.observation != 0 select o);
                items2 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.observation == 0 select o);

                if (items1.Count == 0)
                    step++;
                else
                {
                    GridView1.ItemsSource = items1;
                    GridView2.ItemsSource = items2;

                    // Column index 2 is shown only on this page and is hidden again on pages 2 and
                    // 3.
                    GridView1.Columns[2].IsVisible = true;
                    GridView2.Columns[2].IsVisible = true;

                    TextBlock1.Text = "Vérification des problèmes de pesée";
                    TextBlock2.Text = "Rien à signaler";
                    TextBlock1.Visibility = Visibility.Visible;
                    TextBlock2.Visibility = Visibility.Hidden;

                    GridView1.Visibility = Visibility.Visible;
                    GridView2.Visibility = Visibility.Hidden;
                    Button1.Visibility = Visibility.Visible;
                    ChoixEcartement.Visibility = Visibility.Hidden;
                }
            }

            if (step == 2)
            {
                // Only judokas for which PeuxParticiter() is true are listed. The upper grid holds
                // those with a non-zero serie and the lower grid holds those with serie 0.
                items1 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.serie != 0 && o.PeuxParticiter() select o);
                items2 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.serie == 0 && o.PeuxParticiter() select o);

                if (items1.Count == 0)
                {
                    step++;
                }
                else
                {
                    GridView1.ItemsSource = items1;
                    GridView2.ItemsSource = items2;

                    GridView1.Columns[2].IsVisible = false;
                    GridView2.Columns[2].IsVisible = false;

                    GridView1.ItemsSource = items1;
                    GridView2.ItemsSource = items2;

                    TextBlock1.Text = "Vérification des têtes de série";
                    TextBlock2.Text = "Autre judokas";
                    
                    TextBlock1.Visibility = Visibility.Visible;
                    TextBlock2.Visibility = Visibility.Visible;

                    GridView1.Visibility = Visibility.Visible;
                    GridView2.Visibility = Visibility.Visible;
                    Button1.Visibility = Visibility.Visible;
                    ChoixEcartement.Visibility = Visibility.Hidden;
                }
            }

            if (step == 3)
            {
                // Same split as page 2, but on serie2.
                items1 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.serie2 != 0 && o.PeuxParticiter() select o);
                items2 = new ObservableCollection<vue_judoka>(from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.serie2 == 0 && o.PeuxParticiter() select o);

                if (items1.Count == 0)
                {
                    step++;
                }
                else
                {
                    GridView1.ItemsSource = items1;
                    GridView2.ItemsSource = items2;

                    GridView1.Columns[2].IsVisible = false;
                    GridView2.Columns[2].IsVisible = false;

                    TextBlock1.Text = "Vérification des E - 1";
                    TextBlock2.Text = "Autre judoka";

                    TextBlock1.Visibility = Visibility.Visible;
                    TextBlock2.Visibility = Visibility.Visible;

                    GridView1.Visibility = Visibility.Visible;
                    GridView2.Visibility = Visibility.Visible;
                    Button1.Visibility = Visibility.Visible;
                    ChoixEcartement.Visibility = Visibility.Hidden;
                }
            }



            // The last page hides both grids and shows the ChoixEcartement panel. Focus moves to
            // the combo box so the choice can be made with the keyboard.
            if (step == 4)
            {
                TextBlock1.Text = "Choix du niveau d'écartement";
                TextBlock2.Text = "Autre judoka";



                TextBlock1.Visibility = Visibility.Visible;
                Button1.Visibility = Visibility.Visible;
                ChoixEcartement.Visibility = Visibility.Visible;

                TextBlock2.Visibility = Visibility.Hidden;
                GridView1.Visibility = Visibility.Hidden;
                GridView2.Visibility = Visibility.Hidden;


                CbxEcartement.Focus();
            }

        }

        /// <summary>
        /// Applies the number typed in a group's serie box to every judoka of that group.
        /// </summary>
        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t == null)
            {
                return;
            }



            int v = 0;

            // A non-integer leaves the box flagged invalid and writes nothing. A valid number
            // first clears any earlier flag.
            if (!int.TryParse(t.Text, out v))
            {
                // force validation error by flagging the data bound TextBox (and all associated binding expressions)
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                        t.GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid(t.GetBindingExpression(TextBox.TextProperty), validationError);
                return;

            }
            else
            {
                Validation.ClearInvalid(t.GetBindingExpression(TextBox.TextProperty));

            }


            List<Judoka> list = new List<Judoka>();
            // Members that already hold the value are skipped. Every other member is saved with
            // its own JudoEntities context, disposed after the call, and the returned Judoka
            // objects are collected for a single controller update.
            foreach (vue_judoka j in (t.Tag as GroupViewModel).Group.Items)
            {
                if (j == null || j.serie == v)
                    continue;

                Judoka rj = null;
                using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct struct1 = new SetInscriptionStruct(j) { serie = v };
                    rj = OutilsInscription.SetInscription(j, struct1, null, db, true, true);
                    list.Add(rj);
                }
            }
            // The refresh moves changed groups between grids. For example, typing 0 for the only
            // group with a serie empties the upper list, and InitControls then advances straight
            // to step 3.
            Controles.DialogControleur.DC.Update_Judoka(list, null);

            InitControls();
        }

        /// <summary>
        /// Selecting all the text on focus lets a newly typed value replace the old one in one
        /// entry.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t == null)
            {
                return;
            }

            t.SelectAll();

        }


        /// <summary>
        /// Same flow as Serie_LostFocus_1, applied to serie2 and used on page 3.
        /// </summary>
        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {

            TextBox t = sender as TextBox;
            if (t == null)
            {
                return;
            }



            int v = 0;

            if (!int.TryParse(t.Text, out v))
            {
                // force validation error by flagging the data bound TextBox (and all associated binding expressions)
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                        t.GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid(t.GetBindingExpression(TextBox.TextProperty), validationError);
                return;

            }
            else
            {
                Validation.ClearInvalid(t.GetBindingExpression(TextBox.TextProperty));

            }


            List<Judoka> list = new List<Judoka>();
            foreach (vue_judoka j in (t.Tag as GroupViewModel).Group.Items)
            {
                if (j == null || j.serie2 == v)
                    continue;

                Judoka rj = null;
                using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct struct1 = new SetInscriptionStruct(j) { serie2 = v };
                    rj = OutilsInscription.SetInscription(j, struct1, null, db, true, true);
                    list.Add(rj);
                }
            }
            Controles.DialogControleur.DC.Update_Judoka(list, null);

            InitControls();
        }


        /// <summary>
        /// Saves the observation of a single judoka. The stored value is the combo box's selected
        /// index, so item order maps directly to observation codes.
        /// </summary>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {

            RadComboBox t = sender as RadComboBox;
            if (t == null)
            {
                return;
            }

            vue_judoka j = t.Tag as vue_judoka;
            if (j == null)
                return;
            int obs = t.SelectedIndex;

            // When the index equals the current observation, nothing is written to the database
            // and no refresh happens.
            if (j == null || j.observation == obs)
                return;

            Judoka rj = null;
            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                SetInscriptionStruct struct1 = new SetInscriptionStruct(j) { observation = obs };
                 rj = OutilsInscription.SetInscription(j, struct1, null, db, true, true);
            }
            Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { rj }, null);

            InitControls();
        }

        /// <summary>
        /// Shared by the OK button and the Enter key.
        /// </summary>
        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {

            // Before the last page a click only moves forward one step; InitControls may then skip
            // further pages that are empty.
            if (step < 4)
            {
                step++;
                InitControls();
            }
            else
            {
                // CbxEcartement may have no selected item when no item matches the niveau; the
                // user must then pick one before the dialog closes.
                ComboBoxItem itemEcartement = CbxEcartement.SelectedItem as ComboBoxItem;
                if (itemEcartement == null)
                {
                    CbxEcartement.Focus();
                    return;
                }
                // The Tag is cast directly, since each item added in the constructor holds an
                // EchelonEnum.
                Ecartement =(EchelonEnum) itemEcartement.Tag;

                int nombre;
                // An unparsable duration is not rejected; it yields -1 and the dialog still
                // closes.
                if (int.TryParse(TxbDuree.Text, out nombre))
                {
                    DureeAnimation = nombre;
                }
                else DureeAnimation = -1;
                // DialogResult true marks that Ecartement and DureeAnimation have both been set.
                this.DialogResult = true;
                this.Close();
            }
        }



        /// <summary>
        /// Shows the serie editor only on page 2. The check runs when the element loads, so it uses
        /// the step value at that moment.
        /// </summary>
        private void Serie1_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement t = (sender as FrameworkElement);
            if (step == 2)
            {
                t.Visibility = Visibility.Visible;
            }
            else
            {
                t.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same rule for the serie2 editor, which is shown only on page 3.
        /// </summary>
        private void Serie2_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement t = (sender as FrameworkElement);
            if (step == 3)
            {
                t.Visibility = Visibility.Visible;
            }
            else
            {
                t.Visibility = Visibility.Hidden;
            }
        }
    }
}
