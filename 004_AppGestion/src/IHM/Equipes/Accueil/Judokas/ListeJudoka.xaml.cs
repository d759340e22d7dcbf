/*
 * Shows registered judokas in a Telerik grid grouped by team, and lets the user filter, sort,
 * search by licence or QR scan, and edit rows in place. ApplyFiltre reads the controller's
 * vjudokas list under a TimedLock. UpdateControl merges that result into the single _source
 * collection. OrderGridView then puts sort descriptions on _source's default view and groups the
 * grid by equipe again. Each in-place edit, context-menu action and import opens a short-lived
 * JudoEntities context, builds a SetInscriptionStruct, calls OutilsInscription.SetInscription and
 * passes the returned Judoka entities to DialogControleur.DC.Update_Judoka. Two BackgroundWorkers
 * run the licence search and the XML team import off the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppGestion.Controles;
using AppGestion.IHM.Common;
using AppGestion.IHM.Equipes.Accueil.Epreuves;
using AppGestion.IHM.Tools;
using AppGestion.noyau;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using static AppGestion.noyau.Tools.OutilsInscription;
using Microsoft.Win32;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Tools.Outils;
using Tools.Windows;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour ListeJudoka.xaml
    /// </summary>
    public partial class ListeJudoka : UserControl
    {
        /// <summary>
        /// Assigning a collection replaces _source and reapplies the current sort key and direction
        /// without toggling, because change is false. The grid is then rebound to the new
        /// collection's default view.
        /// </summary>
        public ObservableCollection<vue_judoka> ItemsSource
        {
            get { return _source; }
            set
            {
                _source = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }
        /// <summary>
        /// The getter returns the shared team list, with the "Nouvelle équipe" placeholder at index
        /// 0.
        /// </summary>
        public ObservableCollection<Equipe> ItemsSourceEquipe
        {
            get { return _sourceEquipe; }
            set
            {
                // Merges rather than replaces: only teams whose id is not already present are
                // appended, and none are ever removed. Assigning {2,5} to a list holding {-1,2,3}
                // gives {-1,2,3,5}. Every Equipe combo is bound to this same instance, so they all
                // see the additions.
                foreach (Equipe equipe in value)
                {
                    if (_sourceEquipe.Count(o => o.id == equipe.id) == 0)
                        _sourceEquipe.Add(equipe); 
                } 
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }
        /// <summary>
        /// Row under the pointer when the context menu last opened. Menu actions use it when the
        /// grid has no selected rows.
        /// </summary>
        private vue_judoka _clickedelement = null;        
        /// <summary>
        /// Runs ImportWork. It has no cancellation, and ImportCompleted only closes the busy
        /// indicator.
        /// </summary>
        BackgroundWorker WorkerImport = null;
        ObservableCollection<vue_judoka> _source = null;
        /// <summary>
        /// Current sort key, compared by OrderGridView to decide whether a header click flips the
        /// direction or starts a new sort.
        /// </summary>
        string _sortBy = "nom";
        System.ComponentModel.ListSortDirection _sortDirection = System.ComponentModel.ListSortDirection.Ascending;
        /// <summary>
        /// Grade list from the controller, limited to ids below OutilsTools.Grade7D_ID and ordered
        /// by ordre.
        /// </summary>
        ICollection<Ceintures> _ceintures = new List<Ceintures>();
        /// <summary>
        /// Team list shared by the Equipe combos. The item at index 0 is a placeholder with id -1,
        /// which Equipe_LostFocus_1 treats as a request to create a team.
        /// </summary>
        ObservableCollection<Equipe> _sourceEquipe = null;
        /// <summary>
        /// Licence search worker. It supports cancellation, and RechercheCompleted restarts a
        /// cancelled search with the current text box content.
        /// </summary>
        BackgroundWorker WorkerRecherche = null;

        /// <summary>
        /// The order matters: workers are wired before anything can start them, and _source is
        /// created before InitialisationControl filters into it. The team list is loaded last, and
        /// the context menu is built from the same context.
        /// </summary>
        public ListeJudoka()
        {
            InitializeComponent();

            // Worker Recherche
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            // The search body is OutilsRechercheXml.RechercheJudokaWork. It receives the object
            // array built in Rechercher and returns an int? read by RechercheCompleted.
            WorkerRecherche.DoWork += new DoWorkEventHandler(OutilsRechercheXml.RechercheJudokaWork);
            WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);

            // Worker Import
            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += new DoWorkEventHandler(ImportWork);
            WorkerImport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImportCompleted);

            _source = new ObservableCollection<vue_judoka>();
            // The grid starts bound to the raw collection. OrderGridView replaces this with the
            // sorted default view as soon as ItemsSource is assigned.
            GridView1.ItemsSource = _source;

            // Commnande de recherche par entree clavier
            CommandBinding newCommandBinding = new CommandBinding();
            // Enter is bound to StartStopRecherche at control level, so pressing it starts a
            // search or cancels a running one through CommandBinding_StartStopRecherche.
            newCommandBinding.Command = Command.StartStopRecherche;
            newCommandBinding.Executed += new ExecutedRoutedEventHandler(CommandBinding_StartStopRecherche);
            CommandBindings.Add(newCommandBinding);

            InputBindings.Add(new KeyBinding()
            {
                Command = Command.StartStopRecherche,
                Key = Key.Enter
            });


            // On retire les grades à partir du 7°D
            _ceintures = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();         

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                InitialisationControl();

                // The query is materialised with ToList, so the team list stays usable after the
                // context is disposed.
                _sourceEquipe = new ObservableCollection<Equipe>(DC.Equipe.ToList());
                // The placeholder goes at index 0 so it is the first entry in every team combo.
                // Its negative id is what marks it as "create new".
                _sourceEquipe.Insert(0, new Equipe() { id = -1, libelle = ("Nouvelle équipe") });

                CreerContextMenu(DC);
            }
        }

        /// <summary>
        /// Fills _source from the current filters, sets the "all present" header box, and loads the
        /// filter combos. The competition list comes from a context that is disposed straight after
        /// ToList.
        /// </summary>
        public void InitialisationControl()
        {
            UpdateControl();
            // ---------- FILTRE -------------------

            if (_source.Count(o => !o.present) == 0)
                CheckBoxHeaderPresent.IsChecked = true;
            else
                CheckBoxHeaderPresent.IsChecked = false;

            // Assigning through the property re-applies the sort and team grouping to the freshly
            // filled collection.
            ItemsSource = _source;

            // Filtre des épreuves
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                ComboCompétition.ItemsSource = DC.Competition.OrderBy(o => o.nom).ToList();
            }

            ComboCateAge.ItemsSource = DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMax).ToList();
            ComboEpreuve.ItemsSource = DialogControleur.DC.vepreuves.ToList();

            // The payment status column is shown only when the current competition is paying.
            // UpdateControl repeats this check on every refresh.
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        /// <summary>
        /// Same merge as UpdateControl, followed by a full Rebind so group headers (team names) are
        /// rebuilt after team edits.
        /// </summary>
        public void UpdateControlForEquipe()
        {
            UpdateControl();
            GridView1.Rebind();
        }

        /// <summary>
        /// Reconciles _source with ApplyFiltre's result in place, so the grid's view, sort
        /// descriptions and grouping stay attached to the same collection. With _source ids {1,2,3}
        /// and a filter result {2,3',4}, row 1 is removed, row 3 is replaced if Equals reports a
        /// difference, and row 4 is appended. Appended rows end up in place through the view's
        /// sorting, not their position in the list.
        /// </summary>
        public void UpdateControl()
        {
            List<vue_judoka> items_tmp = ApplyFiltre();

            List<vue_judoka> judoka_toremove = new List<vue_judoka>();
            // Removals are gathered first and applied afterwards, because removing from _source
            // while enumerating it would invalidate the enumerator.
            foreach (vue_judoka judoka in _source)
            {
                if (items_tmp.FirstOrDefault(o => o.id == judoka.id) == null)
                    judoka_toremove.Add(judoka);
            }

            while (judoka_toremove.Count > 0)
            {
                vue_judoka judoka = judoka_toremove.ElementAt(0);
                judoka_toremove.RemoveAt(0);
                ItemsSource.Remove(judoka);
            }

            foreach (vue_judoka judoka in items_tmp)
            {
                // Rows are matched by id, not by reference. A changed row is written back at the
                // same index, so it raises a Replace notification rather than a remove and add.
                vue_judoka judoka_modif = _source.FirstOrDefault(o => o.id == judoka.id);
                if (judoka_modif == null)
                    _source.Add(judoka);
                else if (!judoka.Equals(judoka_modif))
                {
                    int index = _source.IndexOf(judoka_modif);
                    _source[index] = judoka;
                }
            }

            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Opens the team editor with no team and no judoka. The dialog result is not read here.
        /// </summary>
        private void AddEquipe_Click(object sender, RoutedEventArgs e)
        {
            EditEquipe edequipe = new EditEquipe(null, null);
            edequipe.ShowDialog();
        }

        /// <summary>
        /// Clearing the four filter combos here only changes their selection. _source is rebuilt by
        /// the worker, not by UpdateControl. Team grouping is re-added only for an empty search
        /// text, so a licence search shows ungrouped results.
        /// </summary>
        public void Rechercher(string text)
        {
            // RAZ filtre
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;

            GridView1.GroupDescriptors.Clear();
            if (String.IsNullOrWhiteSpace(text))
            {
                GridView1.GroupDescriptors.Add(new GroupDescriptor<vue_judoka, int, int>
                {
                    GroupingExpression = (o => o.equipe),
                    DisplayContent = "Equipe",
                    SortDirection = System.ComponentModel.ListSortDirection.Ascending
                });
            }

            // The worker receives the text, the grid, _source and a null fourth element in that
            // order. RechercheJudokaWork depends on those positions.
            WorkerRecherche.RunWorkerAsync(new object[] { text, GridView1, _source, null});
        }

        /// <summary>
        /// A cancelled run is restarted with whatever is in TBNumLicence now, which is how
        /// cancel-then-retype works. Otherwise the int? result chooses the branch. A value of 1
        /// with non-empty text opens the first found judoka for editing. An empty result with a
        /// pending scan offers to register the scanned person.
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                Rechercher(TBNumLicence.Text);
            }
            else
            {
                int? indiceIsNot = (int?)args.Result;

                // Si trouvé
                if (indiceIsNot == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
                {
                    using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                    {
                        Judoka judoka = _source.FirstOrDefault().GetJudokaByVueJudoka(DC);
                        EditJudoka(judoka, DC);
                    }

                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                }

                // Pas en base et scan correct + INscription direct car non trouvé
                else if (_source.Count == 0 && DialogControleur.DC.LastResultScan != null)
                {
                    // The scan is split on ';' and fields 0, 2 and 3 are read, so the code expects
                    // at least four fields.
                    string[] data = DialogControleur.DC.LastResultScan.Split(';');           // Format du QRcode
                    string licence = data[0];        // NumLicence
                    string nom = data[2];            // nom
                    string prenom = data[3];         // prenom
                    // Dialog de confirmation
                    ConfirmWindow w = new ConfirmWindow(new DialogParameters
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Aucun judoka avec la licence " + licence + " n'est inscrit.\n"+
                        "Voulez-vous incrire " + nom + " " + prenom + " ?",
                        Header = "Ajouter un judoka",
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    });

                    w.ShowDialog();
                    // dialog OUI
                    if (w.DialogResult.HasValue && w.DialogResult.Value)
                    {
                        using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            // OutilsQrCode.CreateJudokaByQrCode builds the judoka from the full
                            // scan string, with the same context used for editing.
                            Judoka judoka = OutilsQrCode.CreateJudokaByQrCode(AppGestion.Controles.DialogControleur.DC.LastResultScan, DC);                            
                            EditJudoka(judoka, DC);
                        }
                    }

                    // The stored scan is cleared in every completed branch, here and again just
                    // below. Only a cancelled run keeps it for the restarted search.
                    DialogControleur.DC.LastResultScan = null;
                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                }
                DialogControleur.DC.LastResultScan = null;
            }
        }

        /// <summary>
        /// The button toggles: while a search runs it requests cancellation, and RechercheCompleted
        /// then restarts with the current text. Otherwise it starts a search directly.
        /// </summary>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
                Rechercher(TBNumLicence.Text);
        }

        /* Raccourci clavier */
        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            // Only this keyboard path runs the text through OutilsTools.ScanneTraiteLicence before
            // searching. Scanner input arriving as keystrokes ending in Enter is normalised here.
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
            {
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);                

                Rechercher(TBNumLicence.Text);
            }
        }



        /// <summary>
        /// Clears the text first. If a search is running, the cancelled run restarts with this
        /// empty text, which brings back the unfiltered grouped list.
        /// </summary>
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
                Rechercher(TBNumLicence.Text);
        }

        /// <summary>
        /// Null-tolerant: a judoka that could not be resolved is ignored. On OK the edited entity
        /// is pushed through Update_Judoka so every list bound to the controller is refreshed.
        /// </summary>
        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            if (judoka != null)
            {
                EditionJudoka edit = new EditionJudoka(judoka, null, true);
                edit.ShowDialog();
                if (edit.DialogResult.HasValue && edit.DialogResult.Value)
                {
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }

        }

        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The row's edit button carries its vue_judoka in Tag. The view row is turned into the
            // Judoka entity with a context that stays open while the dialog is shown.
            vue_judoka vjudoka = (sender as RadButton).Tag as vue_judoka;
            if (vjudoka == null) return;

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                Judoka judoka = vjudoka.GetJudokaByVueJudoka(DC);
                EditJudoka(judoka, DC);
            }
        }

        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its GridViewRow. Double clicks on headers,
            // group rows or empty space find no row and do nothing.
            FrameworkElement senderGrid = e.OriginalSource as FrameworkElement;
            GridViewRow row = senderGrid.ParentOfType<GridViewRow>();
            if (row != null)
            {
                vue_judoka vjudoka = (vue_judoka)row.Item;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    noyau.model.Judoka judoka = vjudoka.GetJudokaByVueJudoka(DC);
                    EditJudoka(judoka, DC);
                }
            }
        }

        /* ------------- CONTEXT MENU  : LIST ---------------- */
        public void CreerContextMenu(AppGestion.noyau.model.JudoEntities DC)
        {
            // Clears the menu's animation selector so it opens without the Telerik animation.
            Telerik.Windows.Controls.Animation.AnimationManager.SetAnimationSelector(this.GridContextMenu, null);

            // Items come from OutilsMenu.CreerMenuEpreuves. Each item's Tag is either a
            // vue_epreuve, meaning register into that epreuve, or a boxed 0, meaning create an
            // epreuve, as GridContextMenu_ItemClick_1 expects.
            GridContextMenu.ItemsSource = OutilsMenu.CreerMenuEpreuves(DC);           
        }

        /// <summary>
        /// The target rows are the grid selection, or only the right-clicked row when nothing is
        /// selected. A vue_epreuve Tag sets that epreuve on every target through SetInscription. A
        /// Tag of 0 opens FenetreEditEpreuve instead and returns without registering anyone.
        /// </summary>
        private void GridContextMenu_ItemClick_1(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem item = e.Source as RadMenuItem;
            vue_epreuve epreuve = item.Tag as vue_epreuve;
            ICollection<Judoka> JudokaChanged = new List<Judoka>();

            ICollection<noyau.model.vue_judoka> listjudokaall = new List<noyau.model.vue_judoka>();

            if (GridView1.SelectedItems.Count == 0)
            {
                listjudokaall.Add(_clickedelement);
            }
            else
            {
                foreach (var judo in GridView1.SelectedItems)
                {
                    listjudokaall.Add((noyau.model.vue_judoka)judo);
                }
            }

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                if (epreuve == null)
                {
                    if (item.Tag != null && (int)item.Tag == 0)
                    {
                        // The new epreuve is based on the first selected row, or the clicked row:
                        // its age category, its sex as 1 for true and 0 for false, and its
                        // competition.
                        noyau.model.vue_judoka vj = GridView1.SelectedItems.FirstOrDefault() as noyau.model.vue_judoka ?? _clickedelement;
                        CategorieAge cateAge = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == vj.categorie);
                        int compet = vj.idcompet;
                        var EditEpreuveWindow = new Epreuves.FenetreEditEpreuve(cateAge, vj.sexe ? 1 : 0, compet, DC);
                        EditEpreuveWindow.ShowDialog();
                        if (EditEpreuveWindow.DialogResult.HasValue && EditEpreuveWindow.DialogResult.Value)
                        {
                            Epreuve_Equipe ep_tmp = EditEpreuveWindow.Epreuve;
                            // After saving, every vue_epreuve row linked to the new Epreuve_Equipe
                            // is pushed to the controller through Update_EditEpreuve.
                            foreach (vue_epreuve vwep in DC.vue_epreuve.Where(o => o.id_epreuve_equipe == ep_tmp.id))
                            {
                                DialogControleur.DC.Update_EditEpreuve(vwep, DC);
                            }
                        }                      
                    }
                    if (epreuve == null)
                        return;
                }

                foreach (vue_judoka vjudoka in listjudokaall)
                {
                    SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                    set.epreuve = epreuve;                    
                    // Each target gets its own SetInscription call on the shared context. The
                    // results are collected and sent to Update_Judoka in a single batch after the
                    // context is disposed.
                    Judoka judoka_changed = OutilsInscription.SetInscription(vjudoka, set, null, DC, true);
                    JudokaChanged.Add(judoka_changed);                    
                }
            }
            DialogControleur.DC.Update_Judoka(JudokaChanged, this);
            // The selection is cleared so the next menu action does not reuse these rows by
            // accident.
            GridView1.SelectedItems.Clear();
        }

        private void GridContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            // The menu is collapsed when opened outside a row. It only appears on rows, and
            // _clickedelement always comes from a real row.
            GridViewRow row = GridContextMenu.GetClickedElement<GridViewRow>();
            if (row != null)
            {
                _clickedelement = row.DataContext as vue_judoka;
                GridContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                GridContextMenu.Visibility = Visibility.Collapsed;
            }
        }

        // Resize
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid gets the control's height minus the filter bar (Ligne2) and 30 pixels of
            // margin, with a minimum of 300. For example, 800 and 100 give 670, while 350 and 100
            // give 220, which is raised to 300.
            double height = GridView1.Parent.ParentOfType<ListeJudoka>().ActualHeight;
            double height2 = Ligne2.ActualHeight;
            double height3 = height - (30 + height2);
            GridView1.Height = Math.Max(height3, 300);
        }

        private void BoutonScanner_Click(object sender, RoutedEventArgs e)
        {
            (AppGestion.Controles.DialogControleur.DC as AppGestion.Controles.ControleurEquipe).ListeJudokaActive = this;
            DialogControleur.DC.Scanner.Start();
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current weighing device is closed before the settings dialog opens, whatever
            // button closes the dialog. A new one replaces it only on OK.
            DialogControleur.DC.Pesee.Close();
            ParametragePesee p = new ParametragePesee();
            p.ShowDialog();

            if (p.DialogResult.GetValueOrDefault())
            {
                DialogControleur.DC.Pesee = p.Pesee;
            }
        }

        /* Validation des champs modifiés*/
        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Handles the series box in a team group header, whose Tag is the GroupViewModel.
            // Non-numeric text marks the binding invalid and changes nothing. A valid number is
            // applied to every row in the group whose serie differs, each through its own context.
            // A group with series 2, 2 and 5 given 5 updates only the first two, then sends them
            // in one Update_Judoka batch.
            if (sender is TextBox)
            {
                int serie = 0;
                if (!Int32.TryParse((sender as TextBox).Text, out serie))
                {
                    // The error is attached by hand with MarkInvalid so the box shows the message
                    // without a binding validation rule. ClearInvalid below removes it once the
                    // text parses.
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                    validationError.ErrorContent = "Ce n'est pas une série valide.";
                    Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                }
                else
                {
                    Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                    List<Judoka> judoka_Changed = new List<Judoka>();

                    // On est dans un groupe
                    GroupViewModel g = ((sender as TextBox).Tag as GroupViewModel);
                    foreach (vue_judoka vjudoka in g.Group.Items)
                    {
                        // Null items are skipped, as are rows already at the target value, so
                        // re-entering the same number causes no database write.
                        if (vjudoka == null || vjudoka.serie == serie)
                            continue;

                        Judoka judoka_tmp = null;
                        using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                            set.serie = serie;
                            judoka_tmp = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                            judoka_Changed.Add(judoka_tmp);
                        }
                    }

                    DialogControleur.DC.Update_Judoka(judoka_Changed, this);
                }
            }
        }

        /* Validation des champs modifiés*/
        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Same flow as Serie_LostFocus_1, applied to the serie2 field. Rows already at the new
            // value are skipped, and changes go out in one batch.
            if (sender is TextBox)
            {
                int serie = 0;
                if (!Int32.TryParse((sender as TextBox).Text, out serie))
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                    validationError.ErrorContent = "Ce n'est pas une série valide.";
                    Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                }
                else
                {
                    Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

                    List<Judoka> judoka_Changed = new List<Judoka>();

                    // On est dans un groupe
                    GroupViewModel g = ((sender as TextBox).Tag as GroupViewModel);
                    foreach (vue_judoka vjudoka in g.Group.Items)
                    {
                        if (vjudoka == null || vjudoka.serie2 == serie)
                            continue;

                        Judoka judoka_tmp = null;
                        using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                            set.serie2 = serie;
                            judoka_tmp = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                            judoka_Changed.Add(judoka_tmp);
                        }
                    }

                    DialogControleur.DC.Update_Judoka(judoka_Changed, this);
                }
            }
        }

        /* Validation des champs modifiés*/
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Handles the per-row weight box, whose Tag is the row's vue_judoka. The text is
            // parsed with the invariant culture, and a bad value only marks the box invalid.
            if (sender is TextBox)
            {
                vue_judoka vjudoka = (sender as TextBox).Tag as noyau.model.vue_judoka;

                decimal poids = 0;
                // Commas become points, so "72,45" and "72.45" both parse as 72.45 under the
                // invariant culture, whatever the system locale.
                string s = (sender as TextBox).Text.ToString().Replace(",", ".");
                if (!Decimal.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out poids))
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                    validationError.ErrorContent = "Ce n'est pas un poids valide.";
                    Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                }
                else
                {
                    Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                    // On truncate pour eviter la surptation d'affichage
                    poids = Math.Truncate(poids * 10) / 10;
                    // By here the weight has been cut to one decimal without rounding: 72.49
                    // becomes 72.4. The comparison uses the cut value, so typing 72.45 over a
                    // stored 72.4 saves nothing.
                    if (vjudoka == null || vjudoka.poidsMesure == poids)
                        return;

                    Judoka jud = null;
                    using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                    {
                        SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                        set.poids = poids;
                        jud = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                    }

                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { jud }, this);
                }
            }
        }

        /// <summary>
        /// Flèches haut et bas, ou Entrée : passe à la même cellule de la ligne voisine ; la cellule
        /// quittée s'enregistre en perdant le focus.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selecting all the text on focus means typing replaces the old weight instead of adding
        /// to it.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
        }

        /// <summary>
        /// Sets present for every row in _source in parallel. Each iteration uses its own context
        /// and saves it, with the last two SetInscription arguments false. The value is read from
        /// the header box, so checking and unchecking share this path. Rows still blocked by
        /// payment are counted, and one Update_Judoka call refreshes everything at the end.
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            List<Judoka> new_val = new List<Judoka>();
            List<vue_epreuve> vepreuves = DialogControleur.DC.vepreuves.ToList();
            int judo_list_count = _source.Count;

            // The parallel loop runs over this List copy of _source rather than the bound
            // collection.
            List<vue_judoka> judokaDispa = _source.ToList();

            bool present = (sender as CheckBox).IsChecked.Value;

            // Gestion particulière des paiements
            string statutPaiementProbleme = null;
            int nombreJudokasNonAutorises = 0;
            object lockPaiement = new object();

            Parallel.ForEach(
                judokaDispa, judoka =>
                    {
                        // The busy indicator is raised inside every iteration and closed once
                        // after the loop.
                        DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");

                        using (noyau.model.JudoEntities DC = new noyau.model.JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            SetInscriptionStruct set = new SetInscriptionStruct(judoka);
                            set.present = present;
                            noyau.model.Judoka judoka_tmp = OutilsInscription.SetInscription(judoka, set, this, DC, false, false);

                            // Gestion des paiements
                            // On teste pour savoir si l'utilisateur n'a pas été autorisé à outrepasser la date limite de paiement
                            // d'IMPAYE ou de LIMITE
                            // Si statut = Impaye ou LIMITE alors on test si la personne est bien autorisée malgré tout
                            // Si judoka.autoriseCombattre == true alors c'est que l'utulisateur s'est fait autorisé à outrepasser

                            if (judoka.estPayante
                                && (judoka.statutPaiement == ((StatutPaiementEnum)StatutPaiementEnum.IMPAYE).ToValue() 
                                || judoka.statutPaiement == ((StatutPaiementEnum)StatutPaiementEnum.LIMITE).ToValue())
                                && judoka.autoriseCombattre == false && judoka_tmp.autoriseCombattre == false)
                            {
                                // Iterations run concurrently, so the counter is incremented
                                // atomically.
                                Interlocked.Increment(ref nombreJudokasNonAutorises);

                                lock (lockPaiement)
                                {
                                    // Only one status is kept for the message. Under
                                    // Parallel.ForEach, which blocked row sets it first is not
                                    // fixed.
                                    if (statutPaiementProbleme == null)
                                        statutPaiementProbleme = judoka.statutPaiement;
                                }
                            }

                            // List<T>.Add is not thread-safe, so concurrent adds are serialised on
                            // the list's SyncRoot.
                            using (var l = TimedLock.Lock(((ICollection)new_val).SyncRoot))
                            {
                                new_val.Add(judoka_tmp);
                            }
                            DC.SaveChanges();
                        }
                    }
                );
            
            DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");

            // Gestion des paiements
            if (nombreJudokasNonAutorises == 1)
            {
                StatutPaiementEnum paiement = statutPaiementProbleme.ByValue();
                // With exactly one blocked judoka the alert quotes its stored payment status. With
                // two or more a generic alert is shown.
                string message = "Le judoka n'est pas autorisé à combattre !\nPaiement: "
                    + statutPaiementProbleme;
                LogTools.Alert(message, "Opération Impossible");
            }
            else if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\nVérifier le paiement.", "Opération Impossible");
            }

            DialogControleur.DC.Update_Judoka(new_val, this);
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                vue_judoka vjudoka = (sender as CheckBox).Tag as noyau.model.vue_judoka;
                // Ne doit pas se déclancher si mise a jourIHM
                if (vjudoka == null || vjudoka.present == (sender as CheckBox).IsChecked.Value)
                    return;

                Judoka judoka = null;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                    set.present = (sender as CheckBox).IsChecked.Value;
                    judoka = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                }

                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        /// <summary>
        /// The grade combo's Tag is the row. Nothing happens when no grade is chosen or it equals
        /// the current one.
        /// </summary>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender is RadComboBox)
            {
                RadComboBox c = (RadComboBox)sender;

                Ceintures ceinture = c.SelectedItem as Ceintures;
                noyau.model.vue_judoka vjudoka = c.Tag as noyau.model.vue_judoka;
                if (vjudoka == null || ceinture == null || vjudoka.ceinture == ceinture.id)
                    return;


                Judoka judoka = null;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);                    
                    set.grade = ceinture.id;                    
                    judoka = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                }

                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);

                // After saving, the combo is re-selected from the grade on the entity
                // SetInscription returned. If that grade differs from the chosen one, the combo
                // shows the stored grade.
                c.SelectedItem = ((ICollection<Ceintures>)c.ItemsSource).FirstOrDefault(o => o.id == judoka.ceinture);
            }
        }

        /// <summary>
        /// The team combo's Tag is the row. Picking the placeholder (negative id) opens the team
        /// editor for this judoka: on OK the new team is assigned, and on cancel the combo goes
        /// back to the judoka's current team.
        /// </summary>
        private void Equipe_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender is RadComboBox)
            {
                RadComboBox c = (RadComboBox)sender;

                noyau.model.vue_judoka vjudoka = c.Tag as noyau.model.vue_judoka;
                Equipe equipe = c.SelectedItem as Equipe;

                if (equipe == null)
                    return;

                // creation
                if (equipe.id < 0)
                {
                    EditEquipe editEquipe = new EditEquipe(null, vjudoka);
                    editEquipe.ShowDialog();
                    if (editEquipe.DialogResult.HasValue && editEquipe.DialogResult.Value)
                    {
                        equipe = editEquipe.equipe;
                    }
                    else
                    {
                        SelectEquipeInComboById(c, vjudoka.equipe);
                        return;
                    }
                }


                // Also covers a dialog that returned OK without a team, and a choice equal to the
                // current team. Neither writes anything.
                if (vjudoka == null || equipe == null || vjudoka.equipe == equipe.id)
                    return;


                Judoka judoka = null;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                    set.equipe = equipe.id;
                    judoka = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                }

                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender is RadComboBox)
            {
                RadComboBox c = (RadComboBox)sender;

                noyau.model.vue_judoka vjudoka = c.Tag as noyau.model.vue_judoka;
                if (vjudoka == null)
                    return;                

                // The observation code saved is the item's position in the combo, so the order of
                // the combo's items defines the stored values.
                int obs = c.SelectedIndex;
                if (vjudoka == null || vjudoka.observation == obs)
                    return;


                Judoka judoka = null;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                    set.observation = obs;
                    judoka = OutilsInscription.SetInscription(vjudoka, set, this, DC, true);
                }

                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        /// <summary>
        /// Only combos named "Equipe" are given the shared team list, and only while unbound. They
        /// all share one instance, which the ItemsSourceEquipe setter extends.
        /// </summary>
        private void Equipe_Loaded_1(object sender, RoutedEventArgs e)
        {
            RadComboBox c = (RadComboBox)sender;

            if (c.Name == "Equipe")
            {
                if (c.ItemsSource == null)
                {
                    c.ItemsSource = _sourceEquipe;
                }
            }
        }
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            UpdateControl();
        }

        /// <summary>
        /// Each filter left empty matches every row. The competition filter alone at id 3 keeps
        /// every row with idcompet 3. Sex is matched by the selected item's Name against lib_sexe,
        /// and results are ordered by nom.
        /// </summary>
        private List<vue_judoka> ApplyFiltre()
        {
            List<vue_judoka> items_tmp = new List<vue_judoka>();
            Competition competition = ComboCompétition.SelectedItem as Competition;
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            RadComboBoxItem sexe = ComboSexe.SelectedItem as RadComboBoxItem;            
            vue_epreuve epreuve = ComboEpreuve.SelectedItem as vue_epreuve;

            // vjudokas belongs to the controller and is read under its SyncRoot with TimedLock,
            // the same lock PresentEquipe_Click takes.
            using (var l = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
            {
                items_tmp = DialogControleur.DC.vjudokas.Where(o =>
                    (competition == null || o.idcompet == competition.id) &&
                    (epreuve == null || o.idepreuve == epreuve.id) &&
                    (sexe == null || o.lib_sexe == sexe.Name) &&
                    (cateAge == null || o.categorie == cateAge.id)
                    ).OrderBy(o => o.nom).ToList();
            }

            return items_tmp;
        }

        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing all four filters and rebuilding fills _source with every row from vjudokas.
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            UpdateControl();
        }
        /* ---------------------------- TRI -------------------- */

        private void OrderBySerie_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Each header handler passes a sort key and a starting direction. Clicking the same
            // header again flips the direction instead, through OrderGridView.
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

        private void OrderByPresent_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Descending on a boolean lists present judokas before absent ones.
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

        private void OrderByGrade_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ceinture", ListSortDirection.Ascending, true);
        }

        private void OrderByObservation_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("observation", ListSortDirection.Descending, true);
        }

        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The epreuve header sorts on poidsMin, the key OrderGridView also uses as the primary
            // sort.
            OrderGridView("poidsMin", ListSortDirection.Ascending, true);
        }

        private void OrderByNaissance_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("naissance", ListSortDirection.Ascending, true);
        }

        private void OrderByClub_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("nomClub", ListSortDirection.Descending, true);
        }

        private void OrderByComite_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("comite", ListSortDirection.Descending, true);
        }

        private void OrderByLigue_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ligue", ListSortDirection.Descending, true);
        }

        private void OrderByPays_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("codeIJFPays", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Groups on the integer team id in ascending order. The group header content is the text
        /// "Equipe".
        /// </summary>
        private void SetGroupByEquipe()
        {
            GridView1.GroupDescriptors.Clear();

            GridView1.GroupDescriptors.Add(new GroupDescriptor<vue_judoka, int, int>
            {
                GroupingExpression = (o => o.equipe),
                DisplayContent = "Equipe",
                SortDirection = System.ComponentModel.ListSortDirection.Ascending
            });
        }

        /// <summary>
        /// With change true and the same key, the direction flips: nom ascending clicked again
        /// becomes nom descending, while a click on serie starts serie ascending. The setters pass
        /// the current key and direction with change false, so they re-apply without flipping.
        /// </summary>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            if (_sortBy == by && change)            
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;            
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }

            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);

            if (view != null)
            {
                if (view.CanSort)
                {
                    view.SortDescriptions.Clear();
                    // poidsMin always sorts first and nom last, so the chosen column orders rows
                    // only within one poidsMin value and ties fall back to name.
                    view.SortDescriptions.Add(new SortDescription("poidsMin", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                    view.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                }
            }

            // The grid is bound to the sorted default view of _source, not the raw collection.
            // UpdateControl's in-place edits are then sorted as they arrive.
            GridView1.ItemsSource = view;
            // Team grouping is added back after each sort, so teams stay the outer level above the
            // column ordering.
            SetGroupByEquipe();

            // Set styles des colonnes
            foreach (Telerik.Windows.Controls.GridViewColumn column in GridView1.Columns)
            {
                // Header arrows are set by hand: the chosen column shows its direction, nom always
                // shows ascending, and every other column shows none.
                if (column.UniqueName == by) // Mise a jour style colonnes                            
                    column.SortingState = (_sortDirection == ListSortDirection.Ascending) ? SortingState.Ascending : SortingState.Descending;
                else if (column.UniqueName == "nom")
                    column.SortingState = SortingState.Ascending;
                else
                    column.SortingState = SortingState.None;
            }
        }

        /// <summary>
        /// Deletion is all or nothing. If any selected judoka appears in a Participant row, an
        /// alert is shown and none are removed. The Delete key reaches this with null arguments,
        /// since neither is read.
        /// </summary>
        private void Removejudoka_Click(object sender, RoutedEventArgs e)
        {
            ICollection<vue_judoka> getList = new List<vue_judoka>();

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                List<Participant> participants = DC.Participant.ToList();

                foreach (vue_judoka vj in GridView1.SelectedItems)
                {
                    if (participants.Count(o => o.judoka == vj.id) > 0)
                    {
                        string message = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats!";
                        string title = "Suppression impossible";
                        LogTools.Alert(message, title);
                        return;
                    }

                    getList.Add(vj);
                }
            }

            DialogControleur.DC.Remove_Judoka(getList, this);
        }

        private void RemoveEquipe_Click(object sender, RoutedEventArgs e)
        {
            ICollection<Equipe> getList = new List<Equipe>();

            RadButton button = (RadButton)sender;
            GroupViewModel view = button.Tag as GroupViewModel;
            // The team id comes from the first judoka row in the clicked group header, so the
            // group must contain at least one vue_judoka.
            int equipeId = view.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                Equipe found = DC.Equipe.FirstOrDefault(o => o.id == equipeId);
                if (found != null)
                    getList.Add(found);
            }

            if (getList.Count() > 0)
            {
                ConfirmWindow w = new ConfirmWindow(new DialogParameters
                {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Etes-vous sûr de vouloir supprimer cette équipe ?",
                    Header = "Suppression de cette équipe"
                });

                w.ShowDialog();
                // dialog OUI
                if (w.DialogResult.HasValue && w.DialogResult.Value)
                    AppGestion.Controles.DialogControleur.DC.Remove_Equipe(getList, this);
            }
            // Marking the click handled stops it from bubbling further up from the group header.
            e.Handled = true;
        }

        /// <summary>
        /// Sélection d'un fichier de compétition (.xml) et lancement de l'import en tâche de fond
        /// </summary>
        private void ImportEquipe_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            var dlg = new OpenFileDialog();
            // Only .xml competition files are offered. The chosen path is passed to ImportWork as
            // the only element of the worker argument array.
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = "Fichier de compétition (.xml)|*.xml";

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                WorkerImport.RunWorkerAsync(new object[] { dlg.FileName });              
            }
        }

        /// <summary>
        /// Lecture des équipes du fichier (tâche de fond), puis mise à jour des listes sur le thread de l'IHM
        /// </summary>
        private void ImportWork(object s, DoWorkEventArgs args)
        {
            // Runs on the worker thread. The busy indicator opened here is closed in
            // ImportCompleted.
            DialogControleur.DC.MI_In(true, "Chargement ...");
            // Reads the path back from the one-element array built in ImportEquipe_Click. A
            // missing argument gives null.
            string file = (args.Argument as object[])?.FirstOrDefault() as string;
            ICollection<Judoka> judokas = new List<Judoka>();
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                try
                {
                    // LectureXML_Equipe.LectureEquipes reads the teams from the file for the
                    // current competition, with DC.MI_Dert passed as a callback. Only their ids
                    // are kept, to load every judoka assigned to those teams.
                    List<int> ids = LectureXML_Equipe.LectureEquipes(file, DialogControleur.DC.competition, DC, DialogControleur.DC.MI_Dert).Select(o => o.id).ToList();
                    judokas = DC.Judoka.Where(o => ids.Contains(o.equipe)).ToList();
                }
                catch (Exception ex)
                {
                    // A failed read is only logged. The judoka list stays empty, and the update
                    // below still runs with no items.
                    LogTools.Log(ex, LogTools.Level.ERROR);
                }
            }

            // The controller's update touches collections bound to the grid, so it is sent to the
            // UI thread at Background priority.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                DialogControleur.DC.Update_Judoka(judokas, this);
            }, DispatcherPriority.Background);
        }

        private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
        }

        private void EditEquipe_Click(object sender, RoutedEventArgs e)
        {
            RadButton button = (RadButton)sender;
            GroupViewModel view = button.Tag as GroupViewModel;
            // Like RemoveEquipe_Click, the team is identified through the first judoka row of the
            // clicked group.
            int equipeId = view.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                Equipe equipe = DC.Equipe.FirstOrDefault(o => o.id == equipeId);
                this.EditEquipe(equipe, DC);
            }
        }

        /// <summary>
        /// A team id with no database row is ignored. On OK the edited team goes to Update_Equipe.
        /// </summary>
        private void EditEquipe(Equipe equipe, JudoEntities DC)
        {
            if (equipe != null)
            {
                EditEquipe edit = new EditEquipe(equipe, null);
                edit.ShowDialog();
                if (edit.DialogResult.HasValue && edit.DialogResult.Value)
                {
                    DialogControleur.DC.Update_Equipe(new List<Equipe>() { equipe }, this);
                }
            }
        }

        /// <summary>
        /// Marks a whole group present or absent. Each row is read again from the controller's
        /// vjudokas under its lock rather than trusted from the group. Only rows whose present
        /// value differs are updated, with points also set to 100. The changes go out in one batch
        /// with a null second argument.
        /// </summary>
        private void PresentEquipe_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            bool present = (bool)check.IsChecked;
            GroupViewModel view = check.Tag as GroupViewModel;

            // abort mission is view is not a GroupViewModel.
            if (view == null) return;

            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                List<Judoka> updateList = new List<Judoka>();
                foreach (noyau.model.vue_judoka vj in view.Group.Items.OfType<vue_judoka>())
                {
                    // Prob. d'acces conc.
                    vue_judoka vjudoka = null;
                    using (var l = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                    {
                        vjudoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == vj.id);
                    }
                    if (vjudoka.present != present)
                    {
                        SetInscriptionStruct set = new SetInscriptionStruct(vjudoka);
                        set.points = 100;
                        set.present = present;
                        Judoka judoka_changed = OutilsInscription.SetInscription(vjudoka, set, null, DC, true);
                        updateList.Add(judoka_changed);
                    }
                }

                if (updateList.Count > 0)
                    DialogControleur.DC.Update_Judoka(updateList, null);
            }
        }

        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete with a selection asks for confirmation before running the same removal as the
            // button. Delete is always marked handled, even with no selection, so the grid never
            // handles the key itself.
            if (e.Key == Key.Delete)
            {
                if (GridView1.SelectedItems.Count() > 0)
                {
                    ConfirmWindow w = new ConfirmWindow(new DialogParameters
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                        Header = "Suppression judoka"
                    });

                    w.ShowDialog();
                    // dialog OUI
                    if (w.DialogResult.HasValue && w.DialogResult.Value)
                        Removejudoka_Click(null, null);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Linear scan that selects the first team with the given id. If none matches, the
        /// selection is left unchanged.
        /// </summary>
        private void SelectEquipeInComboById(RadComboBox comboBoxEquipe, int equipeId)
        {
            int i = 0;

            foreach (object item in comboBoxEquipe.ItemsSource)
            {
                Equipe equipe = (Equipe)item;
                if (equipe.id == equipeId)
                {
                    comboBoxEquipe.SelectedIndex = i;
                    break;
                }
                i++;
            }
        }

        private void Equipe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadComboBox c = (RadComboBox)sender;
            vue_judoka vjudoka = c.Tag as vue_judoka;
        }

        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Payment status sorts ascending first, within each poidsMin group like every other
            // column.
            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
    }
}
