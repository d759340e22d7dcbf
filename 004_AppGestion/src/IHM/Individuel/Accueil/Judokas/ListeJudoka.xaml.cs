/*
 * Shows the registered judokas in a Telerik grid and lets the user filter, sort, search by licence
 * and edit rows inline. The grid is bound to _source, an ObservableCollection. UpdateControl
 * changes that collection in place so it matches the filtered controller list from ApplyFiltre,
 * while OrderGridView sets sort descriptions on the collection's default view. Licence search runs
 * on a BackgroundWorker. Its completion handler can open an edit dialog, or offer to register the
 * last scanned person, and then start a new search with the box cleared. Inline edits and
 * context-menu test assignments each open their own JudoEntities context, write through
 * OutilsInscription.SetInscription, and pass the resulting Judoka objects to
 * DialogControleur.DC.Update_Judoka along with this control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;

using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using AppGestion.IHM.Common;
using AppGestion.IHM.Individuel.Accueil.Epreuves;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls.GridView;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;
using Telerik.Windows.Controls;
using AppGestion.IHM.Tools;
using SannerBarcode;

namespace AppGestion.IHM.Individuel.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour ListeJudoka.xaml
    /// </summary>
    public partial class ListeJudoka : UserControl
    {
        /// <summary>
        /// Collection shown in the grid; assigning it goes through OrderGridView so the remembered
        /// column and direction are applied again.
        /// </summary>
        public ObservableCollection<vue_judoka> ItemsSource
        {
            get => _source;
            set
            {
                _source = value;
                // change is false here, so the stored direction is applied as it is and is not
                // toggled, unlike a header click on the same column.
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }

        /// <summary>
        /// Row that was under the mouse when the context menu opened; GridContextMenu_ItemClick_1
        /// acts on it when the grid has no selection.
        /// </summary>
        vue_judoka _clickedelement = null;
        ObservableCollection<vue_judoka> _source = null;

        /// <summary>
        /// Current sort column and direction, starting as name ascending; OrderGridView keeps them
        /// between calls so a second click on the same header can flip the direction.
        /// </summary>
        string _sortBy = "nom";
        ListSortDirection _sortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Grades available to this control: only those whose id is below OutilsTools.Grade7D_ID,
        /// in their ordre sequence.
        /// </summary>
        System.Collections.Generic.ICollection<Ceintures> _ceintures = new System.Collections.Generic.List<Ceintures>();

        /// <summary>
        /// Runs the licence search off the UI thread; Rechercher starts it and RechercheCompleted
        /// handles its result or cancellation.
        /// </summary>
        BackgroundWorker WorkerRecherche = null;

        public ListeJudoka()
        {
            InitializeComponent();

            // Cancellation is enabled so a second Enter or button press can stop a running search
            // instead of starting another one; progress reporting is not used.
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheJudokaWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            // The grid is bound once to this collection, and later updates change its contents
            // rather than replacing it.
            _source = new ObservableCollection<vue_judoka>();
            GridView1.ItemsSource = _source;

            // The Return key on this control runs StartStopRecherche, which either cancels the
            // running search or cleans the licence text and searches.
            var commandBinding = new CommandBinding(Command.StartStopRecherche);
            commandBinding.Executed += CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(commandBinding);
            this.InputBindings.Add(new KeyBinding { Command = Command.StartStopRecherche, Key = Key.Return });

            // Grades are taken from the controller's cached list, with no database query here.
            _ceintures = DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();

            InitialisationControl();
        }


        /// <summary>
        /// Full refresh of the control: reconciles the rows, syncs the presence header box,
        /// reapplies the sort and reloads the filter combo sources.
        /// </summary>
        public void InitialisationControl()
        {
            UpdateControl();

            // The header box is checked only when no row is absent, so an empty list also shows it
            // checked.
            if (_source.Where(o => o.present == false).Count() == 0)
            {
                CheckBoxHeaderPresent.IsChecked = true;
            }
            else
            {
                CheckBoxHeaderPresent.IsChecked = false;
            }

            // Assigning the same collection still runs the setter, which reapplies the current
            // sort.
            ItemsSource = _source;

            // A short-lived context is used only to read the competitions and build the context
            // menu; ToList materialises the competitions before the context is disposed.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ComboCompétition.ItemsSource = DC.Competition.OrderBy(o => o.nom).ToList();

                CreerContextMenu(DC);
            }
            // Age categories are listed with the newest (highest anneeMax) first.
            ComboCateAge.ItemsSource = DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMax).ToList();
            ComboEpreuve.ItemsSource = DialogControleur.DC.vepreuves.ToList();
            // The payment status column is shown only when the current competition charges a fee.
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }


        /// <summary>
        /// Reconciles _source with the filtered list instead of replacing it, so the grid keeps its
        /// view and sort, and only changed rows raise change notifications.
        /// </summary>
        public void UpdateControl()
        {
            // Rows are matched by id; the new list is already filtered and sorted by name, but the
            // grid's own sort decides the display order.
            List<vue_judoka> new_val = ApplyFiltre();

            // suppression
            List<vue_judoka> removal = new List<vue_judoka>();
            // Rows to drop are collected first because removing from _source while enumerating it
            // would throw.
            foreach (vue_judoka judoka in _source)
            {
                if( new_val.FirstOrDefault( o => o.id == judoka.id) == null )
                {
                    removal.Add(judoka);
                }
            }
            while (removal.Count > 0 )
            {
                vue_judoka judoka = removal.ElementAt(0);
                removal.RemoveAt(0);
                ItemsSource.Remove(judoka);
            }

            // mise à jour - ajout
            foreach (vue_judoka judoka in new_val)
            {
                // Example: filtered list has ids {1,2,4} and _source has {1,2,3}: 3 was removed
                // above, 4 is appended here, and 1 and 2 are replaced only if Equals reports a
                // difference.
                vue_judoka element = _source.FirstOrDefault(o => o.id == judoka.id);
                if (element == null)
                {
                    _source.Add(judoka);
                }
                else if (!judoka.Equals(element))
                {
                    int id = _source.IndexOf(element);
                    // Replacing by index keeps the row at the same position and raises a single
                    // Replace notification.
                    _source[id] = judoka;
                }
            }
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }


        /// <summary>
        /// Opens the judoka editor with no judoka; only when the dialog returns true is the judoka
        /// it built passed to the controller.
        /// </summary>
        private void AddJudoka_Click(object sender, RoutedEventArgs e)
        {
            EditionJudoka ajudoka = new EditionJudoka(null, null, true, false);
            ajudoka.ShowDialog();
            if (ajudoka.DialogResult.HasValue && ajudoka.DialogResult.Value)
            {
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { ajudoka.Judoka }, this);
            }
        }


        /// <summary>
        /// A licence search overrides the filters, so the four filter combos are cleared before the
        /// worker starts.
        /// </summary>
        public void Rechercher(string text)
        {
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;

            // The worker receives an object array with the search text, the grid, the shown
            // collection and a null fourth entry; its result is read in RechercheCompleted.
            WorkerRecherche.RunWorkerAsync(new object[] { text, GridView1, _source, null });
        }


        /// <summary>
        /// Runs on the UI thread after each search, so it may open dialogs and touch the controls.
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                // A cancelled search is started again with the current box text; this is how
                // clearing or changing the text during a search still ends with a search for the
                // new text. LastResultScan is kept for that new search.
                Rechercher(TBNumLicence.Text);
            }
            else
            {
                // A result of 1 with a non-empty licence and at least one row opens the editor on
                // the first row, then clears the box and searches again with empty text, which
                // lists all judokas again.
                if ((int)args.Result == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
                {
                    using (JudoEntities modeljudoka = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        // The context stays open while the modal editor runs inside EditJudoka.
                        Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(_source.FirstOrDefault(), modeljudoka);
                        EditJudoka(judoka, modeljudoka);
                    }

                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                }
                else if ( _source.Count == 0 && DialogControleur.DC.LastResultScan != null )
                {
                    // The scan is a semicolon-separated record; fields 0, 2 and 3 are shown in the
                    // prompt as licence number, first name and name, so a record with fewer than
                    // four fields would fail here.
                    string[] champs = DialogControleur.DC.LastResultScan.Split(';');
                    string licNumero = champs[0];
                    string prenom = champs[2];
                    string nom = champs[3];

                    ConfirmWindow confirmWindow = new ConfirmWindow(
                                                        new DialogParameters
                                                        {
                                                            OkButtonContent = "Oui",
                                                            CancelButtonContent = "Non",
                                                            Content = "Aucun judoka avec la licence " + licNumero + " n'est inscrit.\n"
                                                                    + "Voulez-vous incrire " + prenom + " " + nom + " ?",
                                                            Header = "Ajouter un judoka",
                                                            DialogStartupLocation = WindowStartupLocation.CenterOwner
                                                        }
                                                    );
                    confirmWindow.ShowDialog();
                    if (confirmWindow.DialogResult.HasValue && confirmWindow.DialogResult.Value)
                    {
                        using (JudoEntities modeljudoka = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            // The judoka is built from the raw scan string, then opened in the
                            // editor so it can be checked before saving.
                            Judoka judoka = OutilsQrCode.CreateJudokaByQrCode(DialogControleur.DC.LastResultScan, modeljudoka);
                            EditJudoka(judoka, modeljudoka);
                        }
                    }
                    // The pending scan is cleared whether or not the user accepted, so the same
                    // scan is not offered a second time.
                    DialogControleur.DC.LastResultScan = null;

                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                    return;
                }

                // Reached after an edit from a single match and when nothing needs doing, so every
                // completed search that is not cancelled clears the pending scan.
                DialogControleur.DC.LastResultScan = null;
            }
        }


        /// <summary>
        /// The search button works as start/stop: while the worker runs it only asks for
        /// cancellation, and RechercheCompleted then starts the search again.
        /// </summary>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(TBNumLicence.Text);
            }
        }


        /// <summary>
        /// Unlike the button, the keyboard path first passes the text through
        /// OutilsTools.ScanneTraiteLicence and writes the result back into the box before
        /// searching.
        /// </summary>
        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                Rechercher(TBNumLicence.Text);
            }
        }


        /// <summary>
        /// Clears the box first. If a search is running, it is cancelled, and the restart in
        /// RechercheCompleted then searches with the empty text.
        /// </summary>
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(TBNumLicence.Text);
            }
        }


        /// <summary>
        /// Does nothing for a null judoka. On OK, the same instance the dialog edited is sent to
        /// the controller. The DC parameter is only kept open by the caller while the dialog runs.
        /// </summary>
        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            if (judoka != null)
            {
                EditionJudoka ajudoka = new EditionJudoka(judoka, null, true, false);
                ajudoka.ShowDialog();
                if (ajudoka.DialogResult.HasValue && ajudoka.DialogResult.Value)
                {
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }
        }


        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The edit button carries its row's vue_judoka in Tag; when Tag holds nothing of that
            // type, nothing happens.
            vue_judoka vjudoka = (sender as RadButton).Tag as vue_judoka;

            if (vjudoka != null)
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                    EditJudoka(judoka, DC);
                }
            }
        }


        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its grid row, so double-clicks on headers or
            // empty space open nothing.
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            GridViewRow provider = source.ParentOfType<GridViewRow>();

            if (provider != null)
            {
                vue_judoka vjudoka = (vue_judoka)(provider.Item as vue_judoka);

                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                    EditJudoka(judoka, DC);
                }
            }
        }


        /// <summary>
        /// Builds the row context menu from the tests read through the given context; the caller
        /// owns and disposes that context.
        /// </summary>
        public void CreerContextMenu( JudoEntities DC )
        {
            // desactive les animations de contextMenu
            Telerik.Windows.Controls.Animation.AnimationManager.SetAnimationSelector(GridContextMenu, null);

            // Menu items carry either a vue_epreuve or the integer 0 in Tag;
            // GridContextMenu_ItemClick_1 depends on that convention.
            GridContextMenu.ItemsSource = AppGestion.noyau.Tools.OutilsMenu.CreerMenuEpreuves(DC);
        }


        /// <summary>
        /// Registers the target judokas, marked present, in the chosen test, creating that test
        /// first when the "new test" entry (Tag 0) was clicked.
        /// </summary>
        private void GridContextMenu_ItemClick_1(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem elt = e.Source as RadMenuItem;

            vue_epreuve epreuveEv = (elt as RadMenuItem).Tag as vue_epreuve;
            ICollection<Judoka> judokas = new List<Judoka>();
            ICollection<vue_judoka> vjudokas = new List<vue_judoka>();

            // With no selection, the action falls back to the right-clicked row saved when the
            // menu opened.
            if (GridView1.SelectedItems.Count == 0)
            {
                vjudokas.Add(_clickedelement);
            }
            else
            {
                foreach (vue_judoka j in GridView1.SelectedItems)
                {
                    vjudokas.Add(j);
                }
            }

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // nouvelle épreuve
                if (epreuveEv == null)
                {
                    // Tag 0 marks the entry for creating a test; the new test's age category, sex
                    // (true gives 1, false gives 0) and competition come from the first target
                    // judoka.
                    if ((elt as RadMenuItem).Tag != null && (int)(elt as RadMenuItem).Tag == 0)
                    {
                        vue_judoka vj = vjudokas.FirstOrDefault();
                        CategorieAge categorieAge = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == vj.categorie);
                        int idcompet = vj.idcompet;

                        FenetreEditEpreuve fenetreEditEpreuve = new FenetreEditEpreuve(categorieAge, vj.sexe ? 1 : 0, idcompet, DC);
                        fenetreEditEpreuve.ShowDialog();
                        if (fenetreEditEpreuve.DialogResult.HasValue && fenetreEditEpreuve.DialogResult.Value)
                        {
                            Epreuve epreuve = fenetreEditEpreuve.Epreuve;
                            // The created Epreuve is read back as a vue_epreuve by its id, so the
                            // loop below gets the same type as an existing test.
                            epreuveEv = DC.vue_epreuve.FirstOrDefault(o => o.id == epreuve.id);
                            DialogControleur.DC.Update_EditEpreuve(epreuveEv, DC);
                        }
                    }

                    // Cancelling the creation dialog, or a Tag that is neither a test nor 0, ends
                    // the action without changing anyone.
                    if (epreuveEv == null)
                    {
                        return;
                    }
                }

                // get all judokas
                foreach (vue_judoka vj in vjudokas)
                {
                    var setStruct = new OutilsInscription.SetInscriptionStruct(vj);
                    setStruct.present = true;
                    setStruct.epreuve = epreuveEv;

                    // Each judoka is written and saved on its own, so a failure partway through
                    // leaves the earlier ones already saved.
                    Judoka judoka = OutilsInscription.SetInscription(vj, setStruct, null, DC, false, true);
                    DC.SaveChanges();
                    judokas.Add(judoka);
                }
            }

            // All updated judokas go to the controller in one call after the context is closed;
            // the selection is then cleared so the next menu action does not reuse it by mistake.
            DialogControleur.DC.Update_Judoka(judokas, this);

            // clear selection
            GridView1.SelectedItems.Clear();
        }


        /// <summary>
        /// Fonction d'ouverture du menu contextuelle des lignes de la gridview.
        /// Seulement si click droit souris sur une ligne.
        /// </summary>
        private void GridContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            GridViewRow row = GridContextMenu.GetClickedElement<GridViewRow>();
            if (row != null)
            {
                // Stores the row under the cursor for ItemClick; when the click was not on a row,
                // the menu is hidden instead of shown empty.
                _clickedelement = row.DataContext as vue_judoka;
                GridContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                GridContextMenu.Visibility = Visibility.Hidden;
            }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            /// adapte la taille dynamiquement
            double height = this.GridView1.Parent.ParentOfType<ListeJudoka>().ActualHeight;
            double ligne2Height = this.Ligne2.ActualHeight;
            double setHeight = height - (30 + ligne2Height);
            this.GridView1.Height = Math.Max(setHeight, 300);
        }


        private void BoutonScanner_Click(object sender, RoutedEventArgs e)
        {
            (DialogControleur.DC as ControleurIndividuel).ListeJudokaActive = this;
            DialogControleur.DC.Scanner.Start();
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current weighing device is closed before its settings dialog opens; it is
            // replaced only when the dialog returns true.
            DialogControleur.DC.Pesee.Close();

            ParametragePesee p = new ParametragePesee();
            p.ShowDialog();

            if ( p.DialogResult == true )
            {
                DialogControleur.DC.Pesee = p.Pesee;
            }
        }

        /// <summary>
        /// Commits a series edit when the cell loses focus; empty or non-integer text, such as
        /// "12a", marks the binding invalid and nothing is saved.
        /// </summary>
        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if ( !(sender is TextBox) )
            {
                return;
            }

            vue_judoka judoka = (sender as TextBox).Tag as vue_judoka;

            int new_val = 0;
            if (!int.TryParse((sender as TextBox).Text, out new_val))
            {
                // Parsing failed; do some error handling.
                var error = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                error.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), error);
            }
            else
            {
                // A valid entry clears any earlier error mark, even when the value is unchanged
                // and nothing is saved.
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                // Unchanged values are skipped, so tabbing through cells does not cause a database
                // write.
                if (judoka == null || judoka.serie == new_val)
                {
                    return;
                }

                Judoka setjudoka = null;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // The update struct is built from the row and only the series is overridden
                    // before SetInscription writes it.
                    var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                    setStruct.serie = new_val;
                    setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
            }
        }


        /// <summary>
        /// Same flow as the first series cell, but for serie2.
        /// </summary>
        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            vue_judoka judoka = (sender as TextBox).Tag as vue_judoka;

            int new_val = 0;
            if (!int.TryParse((sender as TextBox).Text, out new_val))
            {
                // Parsing failed; do some error handling.
                var error = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                error.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), error);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                if (judoka == null || judoka.serie2 == new_val)
                {
                    return;
                }

                Judoka setjudoka = null;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                    setStruct.serie2 = new_val;
                    setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
            }
        }


        /// <summary>
        /// Commits a weight edit; a comma is turned into a point and the text is parsed with the
        /// invariant culture, so "72,5" and "72.5" give the same value whatever the system locale.
        /// </summary>
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            vue_judoka judoka = (sender as TextBox).Tag as vue_judoka;
            decimal new_val = 0;
            var s = (sender as TextBox).Text.ToString().Replace(",", ".");
            if (!Decimal.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out new_val))
            {
                // Parsing failed; do some error handling.
                var error = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                error.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), error);
            }
            else
            {
                Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                // Example: "72,56" parses to 72.56, times 10 is 725.6, truncated to 725, divided
                // by 10 gives 72.5; the comparison below uses this truncated value.
                new_val = Math.Truncate(new_val * 10) / 10; // Tronqué à 1 chiffre après la virgule

                // A stored 72.5 and a typed 72.54 compare equal after truncation, so no write
                // happens.
                if (judoka == null || judoka.poidsMesure == new_val)
                {
                    return;
                }

                Judoka setjudoka = null;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                    setStruct.poids = new_val;
                    setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
                }
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
            }
        }


        /// <summary>
        /// Haut/Bas/Entrée dans une cellule de saisie : le focus passe à la ligne voisine.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            // Up moves focus to the previous row; Down and Enter both move to the next one.
            // Marking the key handled stops the grid from processing it too.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selecting all on focus lets a typed weight replace the old one instead of being inserted
        /// into it.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }

            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Sets every listed judoka's presence to the header box's value, in parallel, with one
        /// database context per item because a context must not be shared across threads.
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            List<Judoka> new_val = new List<Judoka>();

            // The snapshot list is what Parallel.ForEach enumerates, so changes to _source during
            // the loop do not affect it.
            List<vue_judoka> _sourceLocal = _source.ToList(); // Liste locale pour accéder : la collection peut être mise à jour sur le thread principal.
            bool present = (sender as CheckBox).IsChecked.Value;
            string statutPaiementProbleme = null;
            int nombreJudokasNonAutorises = 0;
            var lockPaiement = new object();

            // The busy indicator is shown for the whole parallel update and removed before any
            // alert.
            DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");

            Parallel.ForEach(_sourceLocal, judoka =>
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    OutilsInscription.SetInscriptionStruct setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                    setStruct.present = present;

                    // Ne pas appeler this.UpdateControl()
                    Judoka setJudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, false, false);

                    // A judoka is counted as not allowed when the competition charges a fee, the
                    // status is full or prorated refund, and neither the old row nor the written
                    // judoka allows fighting.
                    if (judoka.estPayante && (judoka.statutPaiement == StatutPaiementEnum.RembourseTotal.ToValue() || judoka.statutPaiement == StatutPaiementEnum.RembourseProrata.ToValue()) && !judoka.autoriseCombattre && !setJudoka.autoriseCombattre)
                    {
                        // The counter uses Interlocked, and only the first status seen is kept,
                        // under its own lock; with parallel order that means the first one
                        // finished, not the first row in the grid.
                        Interlocked.Increment(ref nombreJudokasNonAutorises);
                        lock (lockPaiement)
                        {
                            if (statutPaiementProbleme == null)
                            {
                                statutPaiementProbleme = judoka.statutPaiement;
                            }
                        }
                    }

                    // List<T> is not thread-safe, so adds go through a lock on its SyncRoot.
                    using (TimedLock.Lock(((System.Collections.ICollection)new_val).SyncRoot))
                        new_val.Add(setJudoka);

                    DC.SaveChanges();
                }
            });

            // One problem case shows its payment status; several show a generic message. In both
            // cases the updates already written are kept.
            DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");

            // Création d'une popup d'alerte à l'utilisateur si des judokas non autorisés à combattre sont concernés
            if (nombreJudokasNonAutorises == 1)
            {
                string msg = "Le judoka n'est pas autorisé à combattre !\nPaiement: " + statutPaiementProbleme;
                LogTools.Alert(msg, "Opération Impossible", "OK");
            }
            else if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\nVérifier le paiement.", "Opération Impossible", "OK");
            }
            
            // All changed judokas are sent to the controller in one call after the loop.
            DialogControleur.DC.Update_Judoka(new_val, this);
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox))
            {
                return;
            }

            vue_judoka judoka = (sender as CheckBox).Tag as vue_judoka;

            // Clicks that leave the value equal to the row's current presence save nothing.
            if (judoka == null || judoka.present == (sender as CheckBox).IsChecked.Value)
            {
                return;
            }

            Judoka setjudoka = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                setStruct.present = (sender as CheckBox).IsChecked.Value;
                setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
        }


        /// <summary>
        /// Commits a grade change when the combo loses focus; no selection or the same grade does
        /// nothing.
        /// </summary>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
            {
                return;
            }

            RadComboBox combo = (RadComboBox)sender;

            Ceintures ceinture = combo.SelectedItem as Ceintures;
            vue_judoka judoka = combo.Tag as vue_judoka;

            if (judoka == null || ceinture == null || judoka.ceinture == ceinture.id )
            {
                return;
            }

            Judoka setjudoka = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                setStruct.grade = ceinture.id;
                setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
            // The combo is then set to the grade the returned judoka carries, so it shows the
            // value that was actually written.
            combo.SelectedItem = ((combo.ItemsSource as ICollection<Ceintures>)).FirstOrDefault(o => o.id == setjudoka.ceinture);
        }


        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
            {
                return;
            }

            vue_judoka judoka = (sender as RadComboBox).Tag as vue_judoka;
            if ( judoka == null )
            {
                return;
            }

            // The combo's position is used as the observation code, so the item order in the combo
            // defines the codes, and SelectedIndex is -1 when nothing is selected.
            int idObservation = (sender as RadComboBox).SelectedIndex;
            if (judoka == null || judoka.observation == idObservation)
            {
                return;
            }

            Judoka setjudoka = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var setStruct = new OutilsInscription.SetInscriptionStruct(judoka);
                setStruct.observation = idObservation;
                setjudoka = OutilsInscription.SetInscription(judoka, setStruct, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { setjudoka }, this);
        }


        /// <summary>
        /// Applies the current filter combos to the grid.
        /// </summary>
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            UpdateControl();
        }


        /// <summary>
        /// Builds the filtered list from the controller's judokas; a null combo selection means no
        /// filter on that field, so with all four empty every judoka is returned.
        /// </summary>
        private List<vue_judoka> ApplyFiltre()
        {
            List<vue_judoka> ret = new List<vue_judoka>();

            Competition competition = ComboCompétition.SelectedItem as Competition;
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            // Sex is matched by comparing the selected item's Name with lib_sexe.
            RadComboBoxItem sexe = ComboSexe.SelectedItem as RadComboBoxItem;
            vue_epreuve epreuve = ComboEpreuve.SelectedItem as vue_epreuve;

            // The controller list is read under a timed lock on its SyncRoot, and ToList copies
            // the result before the lock is released.
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
                ret = DialogControleur.DC.vjudokas
                        .Where(o => (competition == null || o.idcompet == competition.id)
                                    && (epreuve == null || o.idepreuve == epreuve.id)
                                    && (sexe == null || o.lib_sexe == sexe.Name)
                                    && (cateAge == null || o.categorie == cateAge.id)
                              )
                        .OrderBy(o => o.nom)
                        .ToList();

            return ret;
        }


        /// <summary>
        /// Clears all four filters and reconciles the grid, which brings back every judoka.
        /// </summary>
        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;

            UpdateControl();
        }


        private void OrderBySerie_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("serie", ListSortDirection.Ascending, true);
        }


        private void OrderBySerie2_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("serie2", ListSortDirection.Ascending, true);
        }


        private void OrderByPoids_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("poidsMesure", ListSortDirection.Ascending, true);
        }


        /// <summary>
        /// Presence starts descending so present judokas come first; a second click on the same
        /// header reverses the order.
        /// </summary>
        private void OrderByPresent_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("present", ListSortDirection.Descending, true);
        }


        private void OrderByNom_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("nom", ListSortDirection.Ascending, true);
        }


        private void OrderByPrenom_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("prenom", ListSortDirection.Ascending, true);
        }

        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }

        private void OrderByGrade_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ceinture", ListSortDirection.Ascending, true);
        }


        private void OrderByObservation_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("observation", ListSortDirection.Descending, true);
        }


        /// <summary>
        /// The test column sorts by the test's minimum weight.
        /// </summary>
        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("poidsMin", ListSortDirection.Ascending, true);
        }


        private void OrderByNaissance_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("naissance", ListSortDirection.Ascending, true);
        }


        /// <summary>
        /// Club, committee, league and country columns start in descending order.
        /// </summary>
        private void OrderByClub_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("clubNomCourt", ListSortDirection.Descending, true);
        }


        private void OrderByComite_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("comiteNomCourt", ListSortDirection.Descending, true);
        }


        private void OrderByLigue_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ligueNomCourt", ListSortDirection.Descending, true);
        }

        private void OrderByPays_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("codeIJFPays", ListSortDirection.Descending, true);
        }


        /// <summary>
        /// A header clicked again (same column and change true) toggles the direction; otherwise
        /// the column's default direction is used. Name ascending is always added as the second
        /// key.
        /// </summary>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            // Example: the first click on series sorts ascending, a second click sorts descending,
            // and a later click on weight sorts weight ascending.
            if (this._sortBy == by && change)
            {
                _sortDirection = (_sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }

            ICollectionView gridView = CollectionViewSource.GetDefaultView(GridView1.ItemsSource);
            if (gridView != null && gridView.CanSort == true)
            {
                gridView.SortDescriptions.Clear();
                gridView.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                gridView.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                // Column arrows are set by UniqueName: the sorted column shows its direction, name
                // shows ascending and the rest are cleared.
                foreach (Telerik.Windows.Controls.GridViewColumn col in GridView1.Columns)
                {
                    if (col.UniqueName == by)
                    {
                        col.SortingState = ( _sortDirection == ListSortDirection.Ascending) ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending;
                    }
                    else if (col.UniqueName == "nom")
                    {
                        col.SortingState = Telerik.Windows.Controls.SortingState.Ascending;
                    }
                    else
                    {
                        col.SortingState = Telerik.Windows.Controls.SortingState.None;
                    }
                }
            }
            // The grid is rebound to the sorted default view.
            GridView1.ItemsSource = gridView;
        }


        /// <summary>
        /// Deletes the selected judokas only when none of them appears as a participant; a single
        /// match aborts the whole deletion.
        /// </summary>
        private void Removejudoka_Click(object sender, RoutedEventArgs e)
        {
            ICollection<vue_judoka> vjudokas = new List<vue_judoka>();

            // recherche des participants
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // All participants are loaded once and the selection is checked against this list
                // in memory.
                List<Participant> participants = DC.Participant.ToList();
                foreach (vue_judoka vj in GridView1.SelectedItems)
                {
                    if (participants.Count(o => o.judoka == vj.id) > 0)
                    {
                        string message = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats!";
                        string caption = "Suppression impossible";

                        LogTools.Alert( message, caption, "OK");
                        return;
                    }
                    vjudokas.Add(vj);
                }
            }

            // With an empty selection, an empty list is passed.
            DialogControleur.DC.Remove_Judoka(vjudokas, this);
        }

        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete asks for confirmation before removal and is always marked handled, even with
            // no selection, so the grid never processes the key itself.
            if (e.Key == Key.Delete)
            {
                if (GridView1.SelectedItems.Count() > 0)
                {
                    ConfirmWindow confirmWindow = new ConfirmWindow(
                                                        new DialogParameters
                                                        {
                                                            OkButtonContent = "Oui",
                                                            CancelButtonContent = "Non",
                                                            Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                                                            Header = "Suppression judoka"
                                                        }
                                                    );
                    confirmWindow.ShowDialog();
                    if (confirmWindow.DialogResult.HasValue && confirmWindow.DialogResult.Value)
                    {
                        // The removal handler does not use its sender or event arguments, so it is
                        // called with nulls here.
                        Removejudoka_Click(null, null);
                    }
                }
                e.Handled = true;
            }
        }
    }
}
