/*
 * Keeps a WPF grid of judokas in step with a filtered, name-ordered copy of
 * DialogControleur.DC.vjudokas, held in an observable collection that is edited in place. The
 * constructor sets up a BackgroundWorker for licence searches, binds the Return key to the
 * start/stop search command, and loads the belt, competition, age-category and event choices. Each
 * in-grid edit (presence, points, weight, grade, observation) and each context-menu enrolment
 * builds an OutilsInscription.SetInscriptionStruct from the row. It saves that struct through
 * OutilsInscription.SetInscription with a short-lived JudoEntities, then passes the returned
 * Judoka records to DC.Update_Judoka. The last sort column and direction are kept in two fields,
 * so reassigning ItemsSource reapplies the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AppGestion.noyau.model;
using AppGestion.Controles;
using AppGestion.IHM.Shiai.Accueil.Epreuves;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using AppGestion.noyau.Tools;
using System.Threading;
using System.Globalization;
using log4net;
using Timer = System.Threading.Timer;
using System.Collections.ObjectModel;

using Tools.Enum;
using Tools.Outils;
using Tools.Windows;
using EditionJudoka = AppGestion.IHM.Individuel.Accueil.Judokas.EditionJudoka;

namespace AppGestion.IHM.Shiai.Accueil.Judokas
{
    /// <summary>
    /// Interaction logic for ListeJudoka.xaml
    /// </summary>
    public partial class ListeJudoka : UserControl
    {


        #region Propriétés
        /// <summary>
        /// Element sur lequel a eu lieu le clique droit pour le menu context en cours
        /// </summary>
        vue_judoka _clickedelement = null;

        /// <summary>
        /// Propriété contenant les éléments à afficher
        /// </summary>
        public ObservableCollection<vue_judoka> ItemsSource {
            // Returns the same collection that UpdateControl edits in place, so removals made
            // through this getter also change _source.
            get { return _source; }
            // Assigning reapplies the remembered column and direction with change set to false, so
            // the current direction is kept rather than toggled.
            set { _source = value; OrderGridView(_sortBy, _sortDirection, false); }
        }
        /// <summary>
        /// Rows shown in the grid. UpdateControl adds, removes and replaces items here instead of
        /// building a new collection, so the grid's binding and sort stay on one object.
        /// </summary>
        ObservableCollection<vue_judoka> _source = null;

        /// <summary>
        /// Current sort column. OrderGridView compares the requested column against this one to
        /// decide whether a click flips the direction.
        /// </summary>
        string _sortBy = "nom";
        /// <summary>
        /// Paired with _sortBy. A fresh control therefore starts ordered by nom ascending.
        /// </summary>
        ListSortDirection _sortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Belt choices for the grade column. The constructor fills them with the grades whose id
        /// is below OutilsTools.Grade7D_ID, ordered by their ordre field.
        /// </summary>
        ICollection<Ceintures> _ceintures = new List<Ceintures>();

        /// <summary>
        /// Runs the licence search off the UI thread with OutilsRechercheXml.RechercheJudokaWork.
        /// Cancellation is enabled because the start/stop handlers cancel a running search instead
        /// of starting a second one.
        /// </summary>
        BackgroundWorker WorkerRecherche = null;
        #endregion



        #region Constructeur

        public ListeJudoka()
        {
            // Must run first, because the following lines use the named elements GridView1, the
            // filter combos and the header checkbox.
            InitializeComponent();

            // WorkerRecherche
            WorkerRecherche = new System.ComponentModel.BackgroundWorker();
            // Progress reports are off: only the completion handler reads the worker's outcome.
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += new DoWorkEventHandler(OutilsRechercheXml.RechercheJudokaWork);
            WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);

            // Init
            _source = new ObservableCollection<vue_judoka>();
            // The grid is bound to _source before InitialisationControl runs, so the first
            // UpdateControl fills rows straight into what the grid displays.
            GridView1.ItemsSource = _source;

            // The command binding and the Return key binding both route to
            // CommandBinding_StartStopRecherche. Enter therefore starts a search when the worker
            // is idle and cancels it when busy.
            CommandBinding commandBindingStart = new CommandBinding(AppGestion.IHM.Tools.Command.StartStopRecherche);
            commandBindingStart.Executed += new ExecutedRoutedEventHandler(CommandBinding_StartStopRecherche);
            this.CommandBindings.Add(commandBindingStart);

            InputBinding inputBindingenter = new KeyBinding() { Command = AppGestion.IHM.Tools.Command.StartStopRecherche, Key = Key.Return };
            this.InputBindings.Add(inputBindingenter);

            // ToList materialises the belt list once, so later grade edits read a fixed set.
            _ceintures = AppGestion.Controles.DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();

            // Runs after the command bindings, so the first list load, competitions and combos are
            // ready before the control is shown.
            InitialisationControl();
            
        }
        // Initialisation des composants du control - appelée au démarrage
        public void InitialisationControl()
        {
            // Filling _source comes first, because the header checkbox state below is computed
            // from it.
            UpdateControl();
            // The header is ticked only when no listed judoka has present false. An empty list
            // counts as all present: 0 absent rows out of 0 gives true.
            if (_source.Count(o => o.present == false) == 0)
            {
                CheckBoxHeaderPresent.IsChecked = true;
            }
            else
            {
                CheckBoxHeaderPresent.IsChecked = false;
            }
            // Re-assigning the same collection runs the setter, which applies the default nom
            // ascending sort through OrderGridView.
            ItemsSource = _source;

            // A short-lived JudoEntities on the shared connection string. ToList loads the
            // competitions before the context is disposed.
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                ComboCompétition.ItemsSource = DC.Competition.OrderBy(o => o.nom).ToList();
            }

            // categorie age
            ComboCateAge.ItemsSource = (AppGestion.Controles.DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMax).ToList());
            // épreuve
            ComboEpreuve.ItemsSource = AppGestion.Controles.DialogControleur.DC.vepreuves.ToList();


            // The payment status column is shown only when the current competition's estPayante is
            // true.
            columnStatutPaiement.IsVisible = AppGestion.Controles.DialogControleur.DC.competition.estPayante;





        }

        // Permet de mettre à jour la liste des judokas de l'ihm 
        public void UpdateControl()
        {
            // charge la liste des judokas de la dc à la liste de l'ihm
            List<vue_judoka> judokaFiltered = ApplyFiltre();

            // Il faut donc supprimer ceux qui n'existent plus !
            // Ajoute/Supprime les nouveaux/anciens judokas  
            List<vue_judoka> judokaremove = new List<vue_judoka>();

            // judoka à supprimer
            var judokaexist = _source.Where(o => judokaFiltered.FirstOrDefault(x => x.id == o.id) == null).ToList();

            // Despite its name, judokaexist holds the rows to drop: judokas in _source whose id no
            // longer appears in the filtered list. Matching is by id only.
            foreach (var o in judokaexist)
            {
                judokaremove.Add(o);
            }

            // Rows are removed one at a time from the front of the copy, so _source is never
            // iterated while it is being modified.
            while (judokaremove.Count > 0)
            {
                vue_judoka judoka = judokaremove.ElementAt(0);
                judokaremove.RemoveAt(0);
                ItemsSource.Remove(judoka);
            }

            // Each filtered judoka is appended when its id is new, or replaces the entry at the
            // same index when Equals reports a difference. Example: _source ids {1,2,3} and
            // filtered ids {2,3,4} drop 1, append 4, and swap 2 or 3 only if their data changed.
            foreach (var judoka in judokaFiltered)
            {
                var findjudoka = _source.Where(o => o.id == judoka.id).FirstOrDefault();
                if (findjudoka == null)
                {
                    _source.Add(judoka);
                    continue;
                }
                if (!judoka.Equals(findjudoka))
                {
                    var i = _source.IndexOf(findjudoka);
                    _source[i] = judoka;
                }
            }

            // Re-evaluated on every refresh, so the column follows the estPayante flag of the
            // competition current at that moment.
            columnStatutPaiement.IsVisible = AppGestion.Controles.DialogControleur.DC.competition.estPayante;

        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);


        }

        #endregion

        #region Utilisation - Générale

        /// <summary>
        /// Permet l'action lors du clic sur ajouter un judoka
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddJudoka_Click(object sender, RoutedEventArgs e)
        {
            // The editor opens with no judoka. Only a true DialogResult sends the new ed.Judoka to
            // Update_Judoka together with this list; a cancel or a closed window changes nothing.
            EditionJudoka ed = new EditionJudoka(null, null, true);
            ed.ShowDialog();
            if (ed.DialogResult.HasValue && ed.DialogResult.Value)
            {
                // Update la liste des judokas
                AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { ed.Judoka }, this);
            }

        }



        #endregion

        #region Utilisation - Recherche

        /// <summary>
        /// Clears the four filter combos before searching, so the result is not narrowed by an
        /// earlier filter.
        /// </summary>
        public void Rechercher(string text)
        {
            // reset combo box
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            // The array order (text, grid, source collection, null) is what RechercheJudokaWork
            // receives as its argument. RunWorkerAsync throws InvalidOperationException on a busy
            // worker, which is why the callers check IsBusy first.
            WorkerRecherche.RunWorkerAsync(new object[] { text, GridView1, _source, null });
        }

        private void RechercheCompleted(Object s, RunWorkerCompletedEventArgs args)
        {
            // A cancelled search is started again with the current TBNumLicence text. This is how
            // the clear and start/stop handlers get a fresh search after cancelling a running one.
            if (args.Cancelled == true)
            {
                Rechercher(TBNumLicence.Text);
            }
            else
            {
                // A Result equal to 1, with a non-empty licence box and at least one row, opens
                // the editor for the first row. It then clears the box and reruns an empty search
                // to show the full list again. The cast requires the worker to set an int Result.
                if ((int)args.Result == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
                {
                    using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                    {
                        Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(_source.FirstOrDefault(), DC);
                        EditJudoka(judoka, DC);
                    }
                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
               }
                 else if (_source.Count == 0 && AppGestion.Controles.DialogControleur.DC.LastResultScan != null)
                {
                    // With no matches and a pending scan, the scan text is split on ';' and fields
                    // 0, 2 and 3 are read, so it must hold at least four fields. For example,
                    // "A;B;C;D" gives licence A, prenom C and nom D.
                    var valueqrcode = AppGestion.Controles.DialogControleur.DC.LastResultScan.Split(';');
                    var licence = valueqrcode[0];
                    var prenom = valueqrcode[2];
                    var nom = valueqrcode[3];

                    // Demande si le judoka non enregistré doit être enregistré
                    DialogParameters dialogParameters = new DialogParameters
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Aucun judoka avec la licence " + licence + " n'est inscrit.\n",
                        Header = "Ajouter un judoka",
                    };
                    // The question text is built from the licence, first name and last name taken
                    // from the scan.
                    dialogParameters.Content += "Voulez-vous incrire " + prenom + " " + nom + " ?";
                    ConfirmWindow win = new ConfirmWindow(dialogParameters);
                    win.ShowDialog();
                    // On Yes, OutilsQrCode.CreateJudokaByQrCode builds the judoka from the whole
                    // scan string, and that judoka opens in the editor.
                    if (win.DialogResult.HasValue && win.DialogResult.Value)
                    {
                        using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            Judoka judoka = AppGestion.noyau.Tools.OutilsQrCode.CreateJudokaByQrCode(AppGestion.Controles.DialogControleur.DC.LastResultScan, DC);
                            EditJudoka(judoka, DC);
                        }
                    }
                    // The scan is cleared before the empty rerun. Without this, the rerun could
                    // find an empty list with the scan still pending and ask the same question
                    // again.
                    AppGestion.Controles.DialogControleur.DC.LastResultScan = null;
                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                    // Returning here skips the general clear below, which has already been done.
                    return;
                }
                // Every other completion also drops the pending scan, so an old scan cannot
                // trigger the registration prompt on a later empty search.
                AppGestion.Controles.DialogControleur.DC.LastResultScan = null;                 

            }
        }

        /// <summary>
        /// Acts as a start/stop toggle. A cancel leads RechercheCompleted to restart the search
        /// with the box's current text.
        /// </summary>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(TBNumLicence.Text);
            }
        }

        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                // Unlike the button path, the keyboard/command path first passes the text through
                // OutilsTools.ScanneTraiteLicence and writes the result back into the box.
                TBNumLicence.Text = global::Tools.Outils.OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                Rechercher(TBNumLicence.Text);
            }
        }

        // Bouton de suppresion de la recherche
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The box is emptied before cancelling, so the restart triggered in RechercheCompleted
            // searches with empty text.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(TBNumLicence.Text);
            }
        }

        #endregion

        #region Utilisation - Grid View
        // Edition d'un judoka
        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            // A null judoka, for example when no record matches the row, is ignored. Only a true
            // dialog result sends the edited judoka to Update_Judoka.
            if (judoka != null)
            {
                EditionJudoka ed = new EditionJudoka(judoka, null, true);
                ed.ShowDialog();
                if (ed.DialogResult.HasValue && ed.DialogResult.Value)
                {
                    AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }
        }

        // Validation via menu context de l'edition d'un judoka
        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries the row. A missing Tag, or one that is not a vue_judoka,
            // ends the handler.
            vue_judoka vue_judoka = (sender as FrameworkElement).Tag as vue_judoka;
            if (vue_judoka == null)
                return;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vue_judoka, DC);
                EditJudoka(judoka, DC);
            }
        }

        // Edition judoka via double click sur la gridview
        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // ParentOfType climbs from the clicked visual to its row. A double-click on a header
            // or on empty space finds no row and does nothing.
            var clickedElement = e.OriginalSource as FrameworkElement;
            var gridViewRow = clickedElement.ParentOfType<GridViewRow>();
            if (gridViewRow != null)
            {
                vue_judoka vue_judoka = (vue_judoka)gridViewRow.Item;
                using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vue_judoka, DC);
                    EditJudoka(judoka, DC);
                }
            }

        }




        /// <summary>
        /// Clears the menu's animation selector and fills the menu from
        /// OutilsMenu.CreerMenuEpreuves. GridContextMenu_ItemClick_1 reads each clicked item's Tag
        /// either as a vue_epreuve or as an int.
        /// </summary>
        public void CreerContextMenu(JudoEntities DC)
        {
            Telerik.Windows.Controls.Animation.AnimationManager.SetAnimationSelector(GridContextMenu, null);
            GridContextMenu.ItemsSource = OutilsMenu.CreerMenuEpreuves(DC);
        }

        // Clique droit pour inscrire un judoka
        private void GridContextMenu_ItemClick_1(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem selectedItem = e.Source as RadMenuItem;
            // A Tag that is not a vue_epreuve leaves epreuve null, which selects the branch below.
            vue_epreuve epreuve = (selectedItem as FrameworkElement).Tag as vue_epreuve;
            ICollection<Judoka> returnlist = new List<Judoka>();
            ICollection<vue_judoka> selecteditems = new List<vue_judoka>();
            // Si on a rien de sélectionné, on prend le judoka du clique, sinon les judokas sélectionnés
            if (GridView1.SelectedItems.Count == 0)
            {
                // With nothing selected, the handler uses the row under the right-click, which
                // GridContextMenu_Opened_1 stored in _clickedelement.
                selecteditems.Add(_clickedelement);
            }
            else
            {
                foreach (var item in GridView1.SelectedItems)
                {
                    selecteditems.Add((vue_judoka)item);
                }
            }           
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                
                if (epreuve == null)
                {
                    // An int Tag of 0 opens FenetreEditEpreuve, prefilled from the first judoka's
                    // age category, sex (true gives 1, false gives 0) and competition. The created
                    // Epreuve is reloaded as a vue_epreuve and passed to Update_EditEpreuve.
                    if ((selectedItem as FrameworkElement).Tag != null && (int)(selectedItem as FrameworkElement).Tag == 0)
                    {
                        vue_judoka vj = selecteditems.FirstOrDefault();
                        var cateage = AppGestion.Controles.DialogControleur.DC.cateAges.Where(o => o.id == vj.categorie).FirstOrDefault();
                        var compet = vj.idcompet;
                        FenetreEditEpreuve win = new FenetreEditEpreuve(cateage, vj.sexe == true ? 1 : 0, compet, DC);
                        win.ShowDialog();
                        if (win.DialogResult.HasValue && win.DialogResult.Value)
                        {
                            Epreuve ep = win.Epreuve;
                            epreuve = DC.vue_epreuve.FirstOrDefault(o => o.id == ep.id);
                            // Ajoute l'épreuve à la liste view à la liste des résultats 
                            AppGestion.Controles.DialogControleur.DC.Update_EditEpreuve(epreuve, DC);
                        }
                    }
                    // Any other Tag, or a cancelled event window, leaves no event, and the handler
                    // stops before enrolling anyone.
                    if (epreuve == null)
                        return;

                }

                // Each judoka is enrolled as present in the chosen event, with its own SaveChanges
                // per row. The returned Judoka records are collected and sent to Update_Judoka in
                // one call after the context is disposed.
                foreach (vue_judoka judoka in selecteditems)
                {          
                    OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
                    param.present = true;
                    param.epreuve = epreuve;
                    Judoka jscore = OutilsInscription.SetInscription(judoka, param, null, DC, false, true);

                    DC.SaveChanges();

                    returnlist.Add(jscore);
                }
                
            }

          

            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(returnlist, this);
            // Clearing the selection makes the next menu use fall back to the right-clicked row
            // instead of reusing this selection.
            GridView1.SelectedItems.Clear();
        }

        // open Context Menu
        private void GridContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            // Lors de l'ouverture du menu il faut regarder sur quel élément a eu lieu l'action 
            GridViewRow gridView = GridContextMenu.GetClickedElement<GridViewRow>();
            // The menu is shown only when the right-click lands on a row, and _clickedelement
            // takes that row's DataContext. A click elsewhere collapses the menu and keeps the
            // previous _clickedelement.
            if (gridView != null)
            {
                _clickedelement = (gridView as FrameworkElement).DataContext as vue_judoka;
                GridContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                GridContextMenu.Visibility = Visibility.Collapsed;
            }

        }

        #endregion

        #region Utilisation - Redimensionnement fenetre
        // Redimensionnement du GridView quand on agrandit la fenetre
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Calcul de la nouvelle hauteur de la gridview
            var mainWindow = GridView1.Parent.ParentOfType<ListeJudoka>();
            // Height comes from the enclosing ListeJudoka found above the grid's parent, less 30
            // and the height of Ligne2.
            var totalHeight =  mainWindow.ActualHeight;
            var Line2Height = Ligne2.ActualHeight;
            var newHeight = totalHeight - 30 -(Line2Height );
            // Example: a 700-pixel control with a 120-pixel Ligne2 gives 700 - 30 - 120 = 550. A
            // 400-pixel control with the same Ligne2 gives 250, which is raised to the 300
            // minimum.
            GridView1.Height = Math.Max(newHeight, 300);
        }
        #endregion

        #region Utilisation - Scanner
        // Evènement pour le start/stop du scan 
        private void BoutonScanner_Click(object sender, RoutedEventArgs e)
        {
            ((AppGestion.Controles.DialogControleur.DC) as AppGestion.Controles.ControleurShiai).ListeJudokaActive = this;
            // This list is registered as ListeJudokaActive on the shared controller before the
            // scanner starts.
            AppGestion.Controles.DialogControleur.DC.Scanner.Start();

        }
        #endregion

        #region Utilisation - Pesée
        // Evènement pour la paramétrisation de la balance 
        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current Pesee is closed before the settings window opens. It is replaced only
            // when the window returns true; otherwise the closed instance stays assigned.
            AppGestion.Controles.DialogControleur.DC.Pesee.Close();
            AppGestion.IHM.Common.ParametragePesee pw = new AppGestion.IHM.Common.ParametragePesee();
            pw.ShowDialog();
            if (pw.DialogResult == true)
            {
                AppGestion.Controles.DialogControleur.DC.Pesee = pw.Pesee;
            }
        }
        #endregion

        #region Utilisation - GridView
        /// <summary>
        /// Haut/Bas/Entrée dans une cellule de saisie : le focus passe à la ligne voisine.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            // Up moves focus up; Down and Enter move it down. Marking these keys handled stops the
            // grid from processing them as well. Other keys pass through.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        private void Points_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // The handler is shared by the points TextBoxes, and any other sender is ignored.
            if (!(sender is TextBox))
                return;
            vue_judoka judoka = (sender as TextBox).Tag as vue_judoka;
            int points = 0;
            // Vérifie si le texte dans la textbox est un entier correct (la bijection l'empeche mais en cas de perte de focus ...)
            if (int.TryParse((sender as TextBox).Text, out points) == false)
            {
                // Indique que le text n'est pas val)ide
                // Dossier de la source : https://msdn.microsoft.com/fr-fr/library/ff743786(v=vs.110).aspx
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                // A non-integer entry marks the TextBox binding invalid with this message and
                // stops without saving. A later valid entry clears the mark just below.
                validationError.ErrorContent = "Ce n'est pas un nombre de points valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                return;
            }
            // Reset l'erreur
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            // No write happens when the row has no vue_judoka Tag or the points are unchanged.
            if (judoka == null || judoka.points == points)
                return;

            // Only points is set on a struct built from the row. SetInscription saves it and
            // returns the Judoka passed to Update_Judoka.
            OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
            param.points = points;

            Judoka jscore = null;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                jscore = OutilsInscription.SetInscription(judoka, param, this, DC, true, true);
            }

            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { jscore }, this);
        }

        // Modif poids quand on quitte le textbox
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            vue_judoka judoka = (sender as TextBox).Tag as vue_judoka;
            decimal poids = 0;
            // Commas become dots and parsing uses InvariantCulture, so "72,56" and "72.56" both
            // read as 72.56. NumberStyles.Float allows no group separator, so "1.234,5" becomes
            // "1.234.5" and fails.
            var _poidsconvert = (sender as TextBox).Text.ToString().Replace(",", ".");
            // vérification si le poids est une valeur correct (la btiejection l'empeche mais en cas de perte de focus ...)
            if (decimal.TryParse(_poidsconvert, NumberStyles.Float, CultureInfo.InvariantCulture, out poids) == false)
            {
                // Indique que le text n'est pas val)ide
                // Dossier de la source : https://msdn.microsoft.com/fr-fr/library/ff743786(v=vs.110).aspx
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                // An unparsable weight marks the binding invalid and stops without saving.
                validationError.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                return;
            }
            // Reset l'erreur
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            // limitation à 1 chiffre après la virgule 
            poids = Math.Truncate(poids * 10) / 10;
            // The weight was truncated to one decimal just above, so 72.56 becomes 72.5 rather
            // than 72.6. A value equal to poidsMesure is not written again.
            if (judoka == null || judoka.poidsMesure == poids)
                return;

            OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
            param.poids = poids;

            Judoka jscore = null;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                jscore = OutilsInscription.SetInscription(judoka, param, this, DC, true, true);

            }
            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { jscore }, this);
        }
        /// <summary>
        /// Selecting all on focus lets a typed weight replace the old one without first deleting
        /// it.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Sets the present flag of every listed judoka to the header's state. The work runs in
        /// parallel, with each item using its own JudoEntities and SaveChanges.
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            List<Judoka> new_val = new List<Judoka>();
            // The loop iterates this copy rather than _source itself.
            var judokas = _source.ToList();
            var present = CheckBoxHeaderPresent.IsChecked.Value;

            string statutPaiementProbleme = null;
            int nombreJudokasNonAutorises = 0;
            // Guards statutPaiementProbleme, so only the first status written by any thread is
            // kept. Which judoka counts as first depends on thread scheduling.
            object lockPaiement = new object(); // Pour éviter les conditions de course

            // Each iteration opens its own JudoEntities, so no context is shared between threads.
            Parallel.ForEach(judokas, (vue_judoka judoka) =>
            {
                AppGestion.Controles.DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");
                OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
                param.present = present;
                using (JudoEntities _DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
                {
                    Judoka jscore = OutilsInscription.SetInscription(judoka, param, this, _DC, false, false);

                    // A row counts as refused when its competition is paying, its status is Payé
                    // or Gratuit, and autoriseCombattre is false both on the row and on the saved
                    // result.
                    if (judoka.estPayante && ( judoka.statutPaiement == StatutPaiementEnum.Payé.ToValue() || judoka.statutPaiement == StatutPaiementEnum.Gratuit.ToValue()) && !judoka.autoriseCombattre && !jscore.autoriseCombattre)
                    {
                        // Interlocked keeps the count correct when several threads increment it at
                        // once.
                        Interlocked.Increment(ref nombreJudokasNonAutorises);

                        lock (lockPaiement) // Pour éviter les conditions de course
                        {
                            if (statutPaiementProbleme == null)
                            {
                                statutPaiementProbleme = judoka.statutPaiement;
                            }
                        }

                    }

                    // List<T>.Add is not thread-safe, so results are added under a TimedLock on
                    // the list's SyncRoot.
                    using (TimedLock.Lock(((System.Collections.ICollection)new_val).SyncRoot))
                    {
                        new_val.Add(jscore);
                    }

                    _DC.SaveChanges();
                }
            });
            // Runs after Parallel.ForEach returns, which happens only once every item has
            // finished.
            AppGestion.Controles.DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
            // Exactly one refused judoka gets a message that includes its payment status. Two or
            // more get a single generic message.
            if(nombreJudokasNonAutorises == 1)
            {
                var statut = StatutPaiementEnum_Extension.ByValue(statutPaiementProbleme);
 
                var msg = "Le judoka n'est pas autorisé à combattre !\n" + "Paiement: " + statutPaiementProbleme;
                LogTools.Alert(msg, "Opération Impossible", "OK");


            }
            else if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\nVérifier le paiement.", "Opération Impossible", "OK");
            }
            
            // All saved results are sent to Update_Judoka in one call after the loop.
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new_val, this);
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            // The handler is shared by the row checkboxes. It writes only when the checkbox state
            // differs from the row's present flag.
            if (!(sender is CheckBox))
                return;
            vue_judoka judoka = (sender as CheckBox).Tag as vue_judoka;
            if (judoka == null || judoka.present == (sender as CheckBox).IsChecked.Value)
                return;
            OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka) ;
            param.present = (sender as CheckBox).IsChecked.Value;

            Judoka jscore = null;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion)) jscore = OutilsInscription.SetInscription(judoka, param, this, DC, true, true);

            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { jscore }, this);
        }


        /// <summary>
        /// Modif grade quand on quitte la combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // The grade is read from the combo's selected Ceintures item, and the row comes from
            // the combo's Tag.
            if (!(sender is RadComboBox))
                return;
            RadComboBox cmb = (RadComboBox)sender;


            Ceintures ceinture = cmb.SelectedItem as Ceintures;

            vue_judoka judoka = (cmb as FrameworkElement).Tag as vue_judoka;

            // Nothing is saved when there is no row, no selected belt, or the belt is unchanged.
            if (judoka == null || ceinture == null || judoka.ceinture == ceinture.id)
                return;

            OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
            param.grade = ceinture.id;

            // After saving, the combo is reset to the belt stored in the returned Judoka. If that
            // differs from the choice, the combo shows the stored belt.
            Judoka j = null;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                j = OutilsInscription.SetInscription(judoka, param, this, DC, true, true);
            }

            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { j }, this);

            // on reset comboobox
            cmb.SelectedItem = (cmb.ItemsSource as ICollection<Ceintures>).FirstOrDefault(o => o.id == j.ceinture);
        }

        /// <summary>
        /// Modif observation quand on quitte la combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            vue_judoka judoka = (sender as RadComboBox).Tag as vue_judoka;
            if (judoka == null)
                return;
            // The saved observation is the combo's SelectedIndex, so item positions are the stored
            // values. An empty selection gives -1.
            int observation = (int)(sender as RadComboBox).SelectedIndex;
            if (judoka == null || judoka.observation == observation)
                return;

            OutilsInscription.SetInscriptionStruct param = new OutilsInscription.SetInscriptionStruct(judoka);
            param.observation = observation ;

            Judoka jscore = null;
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                jscore = OutilsInscription.SetInscription(judoka, param, this, DC, true, true);
            }

            // Update la liste des judokas
            AppGestion.Controles.DialogControleur.DC.Update_Judoka(new List<Judoka>() { jscore }, this);
        }
        #endregion

        #region Utilisation - Filtre

        /// <summary>
        /// Action effectuée lors de l'appui sur le bouton filtrer 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // Rebuilds the list from the current combo choices.
            UpdateControl();
        }

        private List<vue_judoka> ApplyFiltre()
        {
            // Each combo left empty means no constraint on that field. Sex is matched by comparing
            // lib_sexe with the selected item's Name.
            var judokaFiltered = new List<vue_judoka>();
            Competition compet = ComboCompétition.SelectedItem as Competition;
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            RadComboBoxItem sexe = ComboSexe.SelectedItem as RadComboBoxItem;
            vue_epreuve epreuve = ComboEpreuve.SelectedItem as vue_epreuve;

            // The query runs under a TimedLock on vjudokas' SyncRoot, so it does not read the
            // shared list while other code holding that lock changes it.
            using (TimedLock.Lock((AppGestion.Controles.DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
            {
                // Example: with only competition A chosen, every judoka of A is returned, ordered
                // by nom.
                judokaFiltered = AppGestion.Controles.DialogControleur.DC.vjudokas
                        .Where(o => (compet == null || o.idcompet == compet.id)
                                 && (epreuve == null || o.idepreuve == epreuve.id)
                                 && (sexe == null || o.lib_sexe == sexe.Name)
                                 && (cateAge == null || o.categorie == cateAge.id))
                        .OrderBy(o => o.nom)
                        .ToList();
            }
            return judokaFiltered;
        }
        /// <summary>
        /// Action effectuée lors de l'appui sur le bouton du fitlre annuler (reset au fitre vide)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing all four combos makes the next UpdateControl show every judoka.
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;

            UpdateControl();

        }

        #endregion

        #region Utilisation - Ordre de classement
        /// <summary>
        /// Trie la gridiew pour ordonner par numéro de serie 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderBySerie_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The first click sorts ascending; clicking the same header again flips the direction
            // through OrderGridView.
            OrderGridView("serie", ListSortDirection.Ascending, true);
        }

        private void OrderBySerie2_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("serie2", ListSortDirection.Ascending, true);
        }


        /// <summary>
        /// Trie la gridview pour ordonner par poids
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByPoids_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("poidsMesure", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Trie la gridview pour ordonner par presence
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByPresent_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Presence starts descending, so present judokas (true) come before absent ones.
            OrderGridView("present", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Trie la gridiew pour ordonner par nom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByNom_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("nom", ListSortDirection.Ascending, true);
        }

        // ordonne par prénom
        private void OrderByPrenom_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("prenom", ListSortDirection.Ascending, true);
        }
        /// <summary>
        /// Trie la gridiew pour ordonner par grade
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByGrade_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ceinture", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Trie la gridiew pour ordonner par observation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByObservation_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Observation starts descending, so higher values come first.
            OrderGridView("observation", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Trie la gridiew pour ordonner par epreuve
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The event column sorts on poidsMin.
            OrderGridView("poidsMin", ListSortDirection.Ascending, true);
        }

        // ordonne par date de naissance
        private void OrderByNaissance_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("naissance", ListSortDirection.Ascending, true);
        }

        // ordonne par club
        private void OrderByClub_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Club, committee, league and country columns start descending.
            OrderGridView("clubNomCourt", ListSortDirection.Descending, true);
        }

        // ordonne par comite
        private void OrderByComite_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("comiteNomCourt", ListSortDirection.Descending, true);
        }

        // ordonne par ligue
        private void OrderByLigue_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ligueNomCourt", ListSortDirection.Descending, true);
        }

        // ordonne par pays
        private void OrderByPays_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("codeIJFPays", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Shared by every header handler and by the ItemsSource setter. The change flag decides
        /// whether a repeat request on the same column toggles the direction.
        /// </summary>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            // Example: while sorted by nom ascending, clicking the name header gives descending.
            // Clicking weight next gives ascending, the value passed as dir.
            if (_sortBy == by && change)
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }
            // Check si grid est correct (pour de brute force des clique)
            ICollectionView dataView = CollectionViewSource.GetDefaultView(GridView1.ItemsSource);
            // A null or non-sortable view skips the sort, but the grid is still rebound at the
            // end.
            if (dataView != null && dataView.CanSort == true)
            {
                // Old sort descriptions are cleared so only the requested column and the nom
                // tie-breaker apply.
                dataView.SortDescriptions.Clear();
                dataView.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                // Ajout d'un tri du nom 
                dataView.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                // Remise à blanc des icones de tri
                foreach (Telerik.Windows.Controls.GridViewColumn i in (this.GridView1.Columns as Collection<Telerik.Windows.Controls.GridViewColumn>))
                {
                    // The header arrows match the sort: the sorted column shows its direction, nom
                    // shows ascending, and every other column shows none. When the sort is by nom,
                    // the first branch wins.
                    if (i.UniqueName == by)
                    {
                        i.SortingState = _sortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
                    }
                    else if (i.UniqueName == "nom")
                    {
                        i.SortingState = SortingState.Ascending;
                    }
                    else
                    {
                        i.SortingState = SortingState.None;
                    }
                }

            }
            // The grid is bound to the default view, which carries the sort descriptions just set.
            GridView1.ItemsSource = dataView;
        }
        #endregion




        /// <summary>
        /// All Participant rows are loaded once. If any selected judoka appears as a participant's
        /// judoka, an alert is shown and nothing is removed, including the selected judokas checked
        /// before it.
        /// </summary>
        private void Removejudoka_Click(object sender, RoutedEventArgs e)
        {
            ICollection<vue_judoka> lists = new List<vue_judoka>();
            using (JudoEntities DC = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                var judo_participants = DC.Participant.ToList();
                foreach (vue_judoka vj in GridView1.SelectedItems)
                {
                    // Pas d'action si le judoka est en cours de combat
                    if (judo_participants.Where(o => o.judoka == vj.id).Count() > 0)
                    {
                        var msg = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats!";
                        var caption = "Suppression impossible";
                        LogTools.Alert(msg, caption, "OK");
                        return;

                    }
                    lists.Add(vj);
                }
            }
                // The selected judokas go to Remove_Judoka as one batch with this list. An empty
                // selection sends an empty list.
                AppGestion.Controles.DialogControleur.DC.Remove_Judoka(lists, this);
        }
        /// <summary>
        /// Delete asks for confirmation before removing the selection, and the removal then goes
        /// through the same checks as Removejudoka_Click.
        /// </summary>
        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (((ObservableCollection<object>)GridView1.SelectedItems).Count() > 0)
                {
                    DialogParameters dialogParameters = new DialogParameters
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                        Header = "Suppression judoka",
                    };
                    ConfirmWindow win = new ConfirmWindow(dialogParameters);
                    win.ShowDialog();
                    if (win.DialogResult.HasValue && win.DialogResult.Value)
                    {
                        Removejudoka_Click(null, null);
                    }
                }
                // Delete is marked handled even with nothing selected, so the grid never processes
                // the key itself.
                e.Handled = true;
            }
        }
        /// <summary>
        /// The first click on the payment header sorts ascending; a repeat click flips the
        /// direction.
        /// </summary>
        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
    }
}
