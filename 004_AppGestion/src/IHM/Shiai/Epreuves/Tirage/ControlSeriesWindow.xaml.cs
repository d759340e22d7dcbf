/*
 * Shows a Telerik dialog that collects the settings for a draw, with a first page that lists
 * judokas with weigh-in issues for the event and a second page for the spacing level, animation
 * duration, pool size and gap. The field step picks the page, and InitControls shows or hides the
 * controls to match it. The button and the Enter key both go to RadButton_Click_1. Before the last
 * page it moves step forward and redraws. On the last page it parses the text boxes into
 * DureeAnimation, NbInPoule and Ecart and closes with DialogResult true. Edits to a row's
 * observation or weight are saved through a JudoEntities context, pushed to DC.Update_Judoka, and
 * then InitControls runs again to rebuild the list.
 */
using AppGestion.Controles;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;
using static AppGestion.Controles.DialogControleur;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage
{
    /// <summary>
    /// Interaction logic for ControlSeriesWindow.xaml
    /// </summary>
    public partial class ControlSeriesWindow : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// InitCommand binds this command to the Return key, so pressing Enter does the same thing
        /// as clicking the button.
        /// </summary>
        public static readonly RoutedUICommand OKButton = new RoutedUICommand("OK", "OK", typeof(RadWindow));
        /// <summary>
        /// The caller reads these three values after DialogResult is true. If the text does not
        /// parse, they fall back to -1, 8 and 10.
        /// </summary>
        public int DureeAnimation { get; set; }
        public int NbInPoule { get; set; }
        public int Ecart { get; set; }
        private vue_epreuve _epreuve = null;

        /// <summary>
        /// The current page: 1 is the weigh-in check and 2 is the spacing choice. RadButton_Click_1
        /// increases it until it reaches 2.
        /// </summary>
        private int step = 2;
        public ControlSeriesWindow(vue_epreuve epreuve)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);
            // This is the only entry and it starts selected. CbxEcartement_SelectionChanged reads
            // its Tag to decide which panels to show.
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Poules morphologiques", Tag = EchelonEnum.MorhologiqueEchelon, IsSelected = true });

            _epreuve = epreuve;
            // When epreuve is null, no command is bound and no control is set up, so the window
            // stays as its markup defines it.
            if (epreuve != null)
            {
                InitCommand();
                InitControls();
            }
        }

        private void InitCommand()
        {
            CommandBinding binding = new CommandBinding() { Command = OKButton };
            binding.Executed += CommandBinding_Ok;
            CommandBindings.Add(binding);
            InputBindings.Add(new KeyBinding() { Command = OKButton, Key = Key.Return });
        }

        private void CommandBinding_Ok(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender and arguments are null here, which is fine because RadButton_Click_1
            // reads neither.
            RadButton_Click_1(null, null);
        }
        private void InitControls()
        {
            ObservableCollection<vue_judoka> Lvjk = null;
            ObservableCollection<vue_judoka> LvjkEpreuve = null;
            if (step == 1)
            {
                List<vue_judoka> vjk = null;
                // The filter runs while the SyncRoot of DC.vjudokas is locked, so the list is
                // copied in one snapshot; the observable collection is built after the lock is
                // released.
                using (var removeLock = TimedLock.Lock((DC.vjudokas as System.Collections.ICollection).SyncRoot))
                {
                    // Keeps judokas already in this event with a nonzero observation, and judokas
                    // with etat 5 whose measured weight is above poidsMin and no more than
                    // poidsMax, where a poidsMax of 0 means no upper limit. For example, with 60
                    // and 66, a weight of 60.0 is left out and 66.0 is kept.
                    vjk = DC.vjudokas.Where(o => (o.idepreuve == _epreuve.id && o.observation != 0) || (o.etat == 5 && (decimal)_epreuve.poidsMin < o.poidsMesure && (_epreuve.poidsMax == 0 || o.poidsMesure <= (decimal)_epreuve.poidsMax))).ToList();
                }
                Lvjk = new ObservableCollection<vue_judoka>(vjk);
                LvjkEpreuve = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o => o.observation == 0));
                // If no judoka needs checking, the dialog closes at once with a true result.
                if (Lvjk.Count == 0)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    GridView1.ItemsSource = Lvjk;
                    // These column indexes depend on the column order declared in the XAML grid.
                    GridView1.Columns[2].IsVisible = true;
                    GridView1.Columns[3].IsVisible = false;
                    GridView1.Columns[4].IsVisible = false;
                    TextBlock1.Text = "Vérification des problèmes de pesée";
                    TextBlock1.Visibility = Visibility.Visible;
                    GridView1.Visibility = Visibility.Visible;
                    Button1.Visibility = Visibility.Visible;
                    ChoixEcartement.Visibility = Visibility.Collapsed;
                }
            }
            if (step == 2)
            {
                TextBlock1.Text = "Choix du niveau d'écartement";
                TextBlock1.Visibility = Visibility.Visible;
                Button1.Visibility = Visibility.Visible;
                ChoixEcartement.Visibility = Visibility.Visible;
                GridView1.Visibility = Visibility.Collapsed;
                // Giving the combo focus lets Enter confirm the choice straight away.
                CbxEcartement.Focus();
            }
        }
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            // Each row's combo holds its vue_judoka in Tag.
            vue_judoka vu = (sender as RadComboBox).Tag as vue_judoka;
            if (vu == null)
                return;
            // The selected index is stored as the observation code as it stands, so the combo
            // items must be listed in code order.
            int o = (sender as RadComboBox).SelectedIndex;
            if (vu != null && vu.observation != o)
            {
                Judoka judoka = null;
                using (JudoEntities jdE = new JudoEntities(DC.ChaineConnexion))
                {
                    judoka = judoka = OutilsInscription.GetJudokaByVueJudoka(vu, jdE);
                    OutilsInscription.SetInscriptionStruct ds = new OutilsInscription.SetInscriptionStruct(vu) { observation = o };
                    judoka = OutilsInscription.SetInscription(vu, ds, null, jdE, true);
                }

                // After the cache is refreshed, InitControls filters again, so a judoka who no
                // longer matches drops out of the grid.
                DC.Update_Judoka(new List<Judoka>() { judoka }, null);
                InitControls();
            }
        }
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            vue_judoka vu = (sender as TextBox).Tag as vue_judoka;
            decimal poids = 0;
            // Replacing commas with dots and parsing with the invariant culture means "65,4" and
            // "65.4" both give 65.4.
            string tempt = (sender as TextBox).Text.ToString().Replace(',', '.');
            if (!decimal.TryParse(tempt, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out poids))
            {
                // When parsing fails, the binding is marked invalid so the box shows the error,
                // and nothing is saved.
                ValidationError verror = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                verror.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), verror);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                // This truncates to one decimal instead of rounding, so 65.47 becomes 65.4.
                poids = Math.Truncate(poids * 10) / 10;
                // Only judokas who are not already in this event get the confirmation prompt and
                // the update.
                if (vu.idepreuve != _epreuve.id)
                {
                    DialogParameters dp = new DialogParameters();
                    dp.OkButtonContent = "Oui";
                    dp.CancelButtonContent = "Non";
                    dp.Content = "Etes-vous sûr de vouloir changer la catégorie de poids de " + vu.prenom + " " + vu.nom + " ?";
                    dp.Header = "Changement de Catégorie de poids";
                    ConfirmWindow cw = new ConfirmWindow(dp);
                    cw.ShowDialog();
                    // The write runs only when the confirm window returns false. A null result
                    // leaves the judoka unchanged.
                    if (cw.DialogResult.HasValue && !cw.DialogResult.Value)
                    {
                        Judoka judoka = null;
                        using (JudoEntities jdE = new JudoEntities(DC.ChaineConnexion))
                        {
                            judoka = judoka = OutilsInscription.GetJudokaByVueJudoka(vu, jdE);
                            // Sets the truncated weight and this event as the judoka's category in
                            // a single inscription update.
                            OutilsInscription.SetInscriptionStruct ds = new OutilsInscription.SetInscriptionStruct(vu) { poids = poids, epreuve = _epreuve };
                            OutilsInscription.SetInscription(vu, ds, null, jdE, true);
                            jdE.SaveChanges();
                        }
                        DC.Update_Judoka(new List<Judoka>() { judoka }, null);
                        InitControls();
                    }
                }
            }
        }
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            (sender as TextBox).SelectAll();
        }
        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Before the last page, the button only moves to the next page and rebuilds the
            // controls.
            if (step != 2)
            {
                ++step;
                InitControls();
            }
            else
            {
                int intres = 0;
                if (int.TryParse(TxbDuree.Text, out intres))
                    DureeAnimation = intres;
                else
                    DureeAnimation = -1;

                if (int.TryParse(TxbNbPoules.Text, out intres))
                    NbInPoule = intres;
                else
                    NbInPoule = 8;
                if (int.TryParse(TxbEcart.Text, out intres))
                    Ecart = intres;
                else
                    Ecart = 10;
                DialogResult = true;
                Close();
            }
        }
        private void CbxEcartement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item's Tag is cast to EchelonEnum, and the pool size and gap panels are shown
            // only for the morphological level.
            if ((EchelonEnum)((CbxEcartement.SelectedItem as ComboBoxItem).Tag) == EchelonEnum.MorhologiqueEchelon)
            {
                PanelNbPoules.Visibility = Visibility.Visible;
                PanelEcart.Visibility = Visibility.Visible;
            }
            else
            {
                PanelNbPoules.Visibility = Visibility.Collapsed;
                PanelEcart.Visibility = Visibility.Collapsed;
            }
        }
    }
}
