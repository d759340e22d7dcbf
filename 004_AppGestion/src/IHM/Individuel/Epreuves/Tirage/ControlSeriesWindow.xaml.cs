/*
 * Runs a four-step check before a draw for one event and collects the draw settings. Step 1 lists
 * weigh-in problems, step 2 lists seeds (serie), step 3 lists judokas with a serie2 value, and
 * step 4 asks for the separation level and its numeric options. The current step is kept in the
 * step field. InitControls fills the grids for that step and moves straight past any step with
 * nothing to show. The OK button and the Enter key advance the step. Edits made in the grids are
 * written through OutilsInscription.SetInscription, pushed to DialogControleur.DC, and then the
 * current step is redrawn. After DialogResult is true, the caller reads the four public
 * properties.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage
{
    public partial class ControlSeriesWindow : RadWindow
	{
		/// <summary>
		/// Separation level chosen in step 4, taken from the Tag of the selected CbxEcartement
		/// item.
		/// </summary>
		public EchelonEnum Ecartement { get; set; }
        /// <summary>
        /// Animation length parsed from TxbDuree. It is -1 when the text is not an integer.
        /// </summary>
        public int DureeAnimation { get; set; }
		/// <summary>
		/// Parsed from TxbNbPoules, falling back to 8 when the text is not an integer.
		/// </summary>
		public int NbInPoule { get; set; }
		/// <summary>
		/// Parsed from TxbEcart, falling back to 10 when the text is not an integer.
		/// </summary>
		public int Ecart { get; set; }
	
        /// <summary>
        /// Sets default field values, builds the separation choices from the competition's niveau
        /// and the phase type, then sets up commands and starts at step 1.
        /// </summary>
        public ControlSeriesWindow(AppGestion.noyau.model.vue_epreuve epreuve,Phase phase)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            // The default duration is 60 only while the animation window is loaded, otherwise 0.
            if(DialogControleur.windows_individuel.AnimationWin.IsLoaded)
            {
                TxbDuree.Text = "60";
            }
            else
            {
                TxbDuree.Text = "0";
            }
            

            Competition c = DialogControleur.DC.competition;
            // Club is preselected unless niveau is 3, 4 or 9, or niveau is 7 in a pool phase. For
            // example, with niveau 7 in a non-pool phase Club stays selected, while in a pool
            // phase the pool-based item added below is selected instead.
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Club", Tag = EchelonEnum.CLUB, IsSelected = c.niveau!=3 && c.niveau != 4 && (c.niveau != 7 || phase.typePhase != (int)TypePhase.POULE) && c.niveau!=9});
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Comité", Tag = EchelonEnum.COMITE, IsSelected = c.niveau == 3 });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Secteur", Tag = EchelonEnum.SECTEUR, IsSelected = c.niveau == 9 });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Ligue", Tag = EchelonEnum.LIGUE, IsSelected = c.niveau == 4 });
            CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Pays", Tag = EchelonEnum.PAYS, IsSelected = c.niveau  == 5 });
            // This choice exists only for pool phases, so POULESINTER can be picked only there.
            if(phase.typePhase == (int)TypePhase.POULE)
                CbxEcartement.Items.Add(new ComboBoxItem() { Content = "Poules morphologiques", Tag = EchelonEnum.POULESINTER, IsSelected = c.niveau == 7 });

          
            _epreuve = epreuve;

            // With no event, the command binding and the step grids are never set up, and only the
            // combo and duration defaults remain.
            if (epreuve == null)
                return;
            InitCommand();
            InitControls();
        }

        
        /// <summary>
        /// Routes both the OKButton command and the Return key to CommandBinding_Ok, so Enter
        /// behaves exactly like clicking the button.
        /// </summary>
        private void InitCommand()
        {
            var OKCommand = new CommandBinding
            {
                Command = OKButton,

            };
            OKCommand.Executed += new ExecutedRoutedEventHandler(CommandBinding_Ok);
            this.CommandBindings.Add(OKCommand);
            this.InputBindings.Add(
                new KeyBinding
                {
                    Command = OKButton,
                    Key = Key.Return,
                });

        }

        /// <summary>
        /// Passes null sender and args, which RadButton_Click_1 does not use.
        /// </summary>
        private void CommandBinding_Ok(object sender, ExecutedRoutedEventArgs e)
        {
            RadButton_Click_1(null, null);
        }
        
        
        /// <summary>
        /// Fills the two grids for the current step. The step checks are separate ifs rather than
        /// else-ifs, so when a step sets step to the next value because its list is empty, the next
        /// block runs in the same call. For example, with no weigh-in problems and no seeds, one
        /// call lands directly on step 3.
        /// </summary>
        private void InitControls()
        {
            DialogControleur DC = DialogControleur.DC;
            ObservableCollection<vue_judoka> le = null;
            ObservableCollection<vue_judoka> reste = null;

            if (step == 1)
            {
                // Holds the lock on the shared judoka collection while it is enumerated. The
                // filter keeps present judokas of this event with a nonzero observation or the
                // HorsQuotas state. It also keeps weighed, present judokas of any event whose
                // measured weight fits this event's range and sex. The range is poidsMin < weight
                // ≤ poidsMax, and poidsMax 0 means no upper bound. For example, with a range of
                // 60–66, a weight of 66.0 is kept and a weight of 60.0 is not.
                using (var ol = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    //On affiche au grid tous ceux qui ont un problème de poids
                    le = new ObservableCollection<vue_judoka>(DC.vjudokas.Where(o => 
                        ((o.idepreuve == _epreuve.id && o.present && o.observation != 0) || (o.idepreuve == _epreuve.id && o.present && o.etat == (int)EtatJudoka.HorsQuotas))
                        || (o.etat == (int)EtatJudoka.Pese && o.present && Decimal.Compare(_epreuve.poidsMin,o.poidsMesure)<0 
                        && (_epreuve.poidsMax == 0 || Decimal.Compare(o.poidsMesure, _epreuve.poidsMax) <= 0)
                        && (o.sexe ? _epreuve.sexe == 1 : _epreuve.sexe == 0))).ToList());
                }
                // The second grid lists this event's judokas whose observation is 0.
                reste = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o=>o.observation == 0));

                // No weigh-in problems, so step 1 is skipped.
                if (le.Count == 0)
                {
                    step = 2;                    
                }
                else
                {
                    GridView1.ItemsSource = le;
                    GridView2.ItemsSource = reste;
                    // Columns are switched by index, so each step shows only its own editable
                    // column. This depends on the column order declared for both grids.
                    GridView1.Columns[2].IsVisible = true;
                    GridView1.Columns[3].IsVisible = true;
                    GridView1.Columns[4].IsVisible = false;
                    GridView1.Columns[5].IsVisible = false;

                    GridView2.Columns[2].IsVisible = true;
                    GridView2.Columns[3].IsVisible = false;
                    GridView2.Columns[4].IsVisible = false;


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
            // Seeds are judokas still able to take part with a nonzero serie, and the second grid
            // offers the rest so a seed can be assigned.
            if (step == 2)
            {
                le = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o => o.serie != 0 && o.PeuxParticiter()));
                reste = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o => o.serie == 0 && o.PeuxParticiter()));
                if (le.Count == 0)
                {
                    step = 3;
                }
                else
                {

                    GridView1.Columns[2].IsVisible = false;
                    GridView1.Columns[3].IsVisible = false;
                    GridView1.Columns[4].IsVisible = true;
                    GridView1.Columns[5].IsVisible = false;

                    GridView2.Columns[2].IsVisible = false;
                    GridView2.Columns[3].IsVisible = true;
                    GridView2.Columns[4].IsVisible = false;

                    GridView1.ItemsSource = le;
                    GridView2.ItemsSource = reste;

                    TextBlock1.Text = "Vérification des têtes de série";
                    TextBlock2.Text = "Autre judoka";
                    TextBlock1.Visibility = Visibility.Visible;
                    TextBlock2.Visibility = Visibility.Visible;
                    GridView1.Visibility = Visibility.Visible;
                    GridView2.Visibility = Visibility.Visible;
                    Button1.Visibility = Visibility.Visible;
                    ChoixEcartement.Visibility = Visibility.Hidden;
                }
            }
            // Same as step 2, but on serie2.
            if (step == 3)
            {
                le = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o => o.serie2 != 0 && o.PeuxParticiter()));
                reste = new ObservableCollection<vue_judoka>(DC.vjudokas_epreuve[_epreuve.id].Where(o => o.serie2 == 0 && o.PeuxParticiter()));
                if (le.Count == 0)
                {
                    step = 4;
                }
                else
                {
                    GridView1.ItemsSource = le;
                    GridView2.ItemsSource = reste;

                    GridView1.Columns[2].IsVisible = false;
                    GridView1.Columns[3].IsVisible = false;
                    GridView1.Columns[4].IsVisible = false;
                    GridView1.Columns[5].IsVisible = true;

                    GridView2.Columns[2].IsVisible = false;
                    GridView2.Columns[3].IsVisible = false;
                    GridView2.Columns[4].IsVisible = true;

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
            // Final step: grids are hidden and only the separation choice is shown, with focus on
            // the combo so Enter can confirm it.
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
        /// Saves a new serie for the judoka bound to the text box through its Tag, then redraws the
        /// current step.
        /// </summary>
        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            vue_judoka compet = (sender as TextBox).Tag as vue_judoka;
            int result = 0;
            // Non-integer text is flagged on the binding and nothing is saved.
            if (!Int32.TryParse((sender as TextBox).Text, out result))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                // Nothing is written when the row has no judoka or the value is unchanged, which
                // avoids a database round trip on every focus loss.
                if (compet == null || compet.serie == result)
                    return;


                Judoka j = null;
                // The context lives only for this write. The returned Judoka is then sent to the
                // controller so the in-memory lists reflect the change before the redraw.
                using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    j = compet.GetJudokaByVueJudoka(db);
                    OutilsInscription.SetInscriptionStruct sis = new OutilsInscription.SetInscriptionStruct(compet);
                    sis.serie = result;
                    j = OutilsInscription.SetInscription(compet, sis, null, db, true, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { j }, null);

                // Redrawing at the same step can move past it when the last seed was cleared.
                InitControls();
            }
        }

        /// <summary>
        /// Same flow as Serie_LostFocus_1, applied to serie2 for step 3.
        /// </summary>
        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            vue_judoka compet = (sender as TextBox).Tag as vue_judoka;
            int result = 0;
            if (!Int32.TryParse((sender as TextBox).Text, out result))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                if (compet == null || compet.serie2 == result)
                    return;

                Judoka j = null;
                using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    j = compet.GetJudokaByVueJudoka(db);
                    OutilsInscription.SetInscriptionStruct sis = new OutilsInscription.SetInscriptionStruct(compet);
                    sis.serie2 = result;
                    j = OutilsInscription.SetInscription(compet, sis, null, db, true, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { j }, null);

                InitControls();
            }
        }

        /// <summary>
        /// Stores the combo's selected index as the judoka's observation code, so the order of the
        /// combo's items defines the codes.
        /// </summary>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;

            vue_judoka compet = (sender as RadComboBox).Tag as vue_judoka;
            if (compet == null)
                return;
           
            // SelectedIndex is -1 when nothing is selected.
            int result = (sender as RadComboBox).SelectedIndex;

            
            if (compet != null && compet.observation != result)
            {
                Judoka j = null;
                using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    j = compet.GetJudokaByVueJudoka(db);
                    OutilsInscription.SetInscriptionStruct sis = new OutilsInscription.SetInscriptionStruct(compet);
                    sis.observation = result;
                    j = OutilsInscription.SetInscription(compet, sis, null, db, true, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { j }, null);

                InitControls();
            }
        }

        /// <summary>
        /// Handles a weight typed in step 1, which is where candidates from other events can
        /// appear.
        /// </summary>
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            vue_judoka vj = (sender as TextBox).Tag as vue_judoka;
            decimal result=0;
            // A comma is turned into a dot and parsed with the invariant culture, so "73,5" and
            // "73.5" both give 73.5.
            string txt = (sender as TextBox).Text.ToString().Replace(",", ".");
            if (!Decimal.TryParse(txt, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {

                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                // Truncates to one decimal place rather than rounding. For example, 73.47 becomes
                // 734.7, then 734, then 73.4.
                result = Math.Truncate(result * 10) / 10;


                // Only judokas registered in another event are moved here, and only after
                // confirmation. For a judoka already in this event the text is validated but not
                // written by this handler.
                if (vj.idepreuve != _epreuve.id)
                {
                    DialogParameters d = new DialogParameters();
                    d.OkButtonContent = "Oui";
                    d.CancelButtonContent = "Non";
                    d.Content = "Etes-vous sûr de vouloir changer la catégorie de poids de " + vj.prenom + " " + vj.nom + " ?";
                    d.Header = "Changement de Catégorie de poids";
                    var confirm = new ConfirmWindow(d);
                    confirm.ShowDialog();

                    // A closed or cancelled dialog has no true result, so nothing is changed.
                    if (confirm.DialogResult.HasValue && confirm.DialogResult.Value)
                    {
                        Judoka j = null;
                        using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            j = vj.GetJudokaByVueJudoka(db);
                            OutilsInscription.SetInscriptionStruct sis = new OutilsInscription.SetInscriptionStruct(vj);
                            sis.poids = result;
                            sis.epreuve = _epreuve;
                            OutilsInscription.SetInscription(vj, sis, null,db,true,true);
                            db.SaveChanges();
                        }
                        DialogControleur.DC.Update_Judoka(new List<Judoka>() { j }, null);


                        InitControls();
                    }
                }
            }


        }

        /// <summary>
        /// Selects the whole weight so typing replaces it instead of appending.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Shared routed command bound in InitCommand to both the OK handler and the Return key.
        /// </summary>
        public static readonly RoutedUICommand OKButton = new RoutedUICommand("OK", "OK", typeof(RadWindow));

        /// <summary>
        /// Event under check. Every step's query filters on its id.
        /// </summary>
        AppGestion.noyau.model.vue_epreuve _epreuve = null;

        /// <summary>
        /// 4- choix du niveau d'écartement, the only step where OK closes the window.
        /// </summary>
        int step = 1;
        //1- problèmes de poids
        //2- tête de série
        //3- E - 1


        private void RadButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Before step 4, OK only advances. InitControls may then skip further ahead if the
            // next steps are empty.
            if (step != 4)
            {
                step++;
                InitControls();
                return;
            }
            else
            {
                // Each item's Tag holds an EchelonEnum value set in the constructor.
                Ecartement = (EchelonEnum)(CbxEcartement.SelectedItem as ComboBoxItem).Tag;

                int num = 0;
                // A blank or non-numeric duration yields -1 rather than 0.
                if (int.TryParse(TxbDuree.Text, out num))
                    DureeAnimation = num;
                else
                    DureeAnimation = -1;
                num = 0;
                // The pool count and gap have defaults of 8 and 10, used when their fields are
                // empty or invalid, such as when their panels stayed hidden.
                if (int.TryParse(TxbNbPoules.Text, out num))
                    NbInPoule = num;
                else
                    NbInPoule = 8;
                num = 0;
                if (int.TryParse(TxbEcart.Text, out num))
                    Ecart = num;
                else
                    Ecart = 10;
                // Setting DialogResult to true tells the caller that the public properties hold
                // the chosen settings.
                this.DialogResult = true;
                this.Close();
            }
         }

        /// <summary>
        /// The pool count and gap fields are shown only for the POULESINTER choice, and are hidden
        /// for every other level.
        /// </summary>
        private void CbxEcartement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if((EchelonEnum)(CbxEcartement.SelectedItem as ComboBoxItem).Tag == EchelonEnum.POULESINTER)
            {
                PanelNbPoules.Visibility = Visibility.Visible;
                PanelEcart.Visibility = Visibility.Visible;
            }
            else
            {
                PanelNbPoules.Visibility = Visibility.Hidden;
                PanelEcart.Visibility = Visibility.Hidden;
            }
        }
    }
}
