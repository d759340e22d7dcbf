/*
 * Lists the entrants of one event in a Telerik grid and lets the user edit them in place, search
 * them by licence, move them to other events, delete them, and import or export XML files. The
 * rows come from DialogControleur.DC.vjudokas_epreuve for the event's id: InitialisationControl
 * copies that list into _source, and UpdateControl later brings _source back in line with it. Most
 * edits open a short-lived JudoEntities context, write through OutilsInscription.SetInscription,
 * then hand the returned Judoka entities to DialogControleur.DC.Update_Judoka along with this
 * control. InitialisationControl has to run before UpdateControl or a search, since _source is
 * null until then. The grid is bound to the collection's default view, whose sort is held in
 * _sortBy and _sortDirection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppGestion.noyau.model;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.Controls.GridView;
using AppGestion.Server.Communication;
using Tools.Windows;
using AppGestion.IHM.Tools;
using Tools.Enum;
using Tools.Outils;
using AppGestion.IHM.Common;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Accueil.Judokas;
using AppGestion.IHM.Individuel.Accueil.Epreuves;

namespace AppGestion.IHM.Individuel.Epreuves.Inscription
{
    /// <summary>
    /// Logique d'interaction pour InscriptionControl.xaml
    /// </summary>
    public partial class InscriptionControl : UserControl, InterfaceUserControl
    {
        // element actuel
        vue_judoka _clickedelement = null;
        EpreuveControl _parent = null;
        vue_epreuve _epreuve = null;
        ObservableCollection<vue_judoka> _source = null;
        /// <summary>
        /// Current sort column and direction, starting on nom ascending; OrderGridView updates them
        /// and the ItemsSource setter reapplies them, so a refreshed collection keeps the user's
        /// sort.
        /// </summary>
        string _sortBy = "nom";
        ListSortDirection _sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Belt grades with an id below OutilsTools.Grade7D_ID, ordered by their ordre field,
        /// copied by ToList when the control is built; later changes to DialogControleur.DC.Grades
        /// do not reach this list.
        /// </summary>
        readonly ICollection<Ceintures> _ceintures =
                           DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();


        #region properties

        /// <summary>
        /// Get and Set Epreuve
        /// </summary>
        public vue_epreuve Epreuve
        {
            get
            {
                return _epreuve;
            }
            set
            {
                _epreuve = value;
            }
        }

        /// <summary>
        /// Setting the collection re-sorts it with change set to false, so the stored column and
        /// direction are reapplied rather than toggled, and the grid is rebound to the sorted
        /// default view.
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
        #endregion

        #region constructor

        /// <summary>
        /// Constructor,
        /// </summary>
        public InscriptionControl(EpreuveControl parent, vue_epreuve epreuve)
        {
            // Only stores the owner and the event and wires the search worker and the Enter key;
            // no rows are loaded until InitialisationControl runs.
            InitializeComponent();
            _parent = parent;
            _epreuve = epreuve;

            // The search runs off the UI thread in OutilsRechercheXml.RechercheJudokaWork.
            // Cancellation is enabled because the search buttons and the Enter command stop a
            // running search instead of starting a second one, and RunWorkerAsync on a busy worker
            // throws.
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheJudokaWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            // create binding for close window
            CommandBinding startStopRechercheBinding = new CommandBinding(Command.StartStopRecherche);
            startStopRechercheBinding.Executed += CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(startStopRechercheBinding);

            // Enter pressed inside this control, when no child element has already handled it,
            // raises StartStopRecherche, which either cancels the running search or processes the
            // licence text and searches.
            this.InputBindings.Add(new KeyBinding(Command.StartStopRecherche, Key.Enter, ModifierKeys.None));
        }
        #endregion

        #region update

        /// <summary>
        /// Declared here but assigned in the constructor; the null initializer runs before the
        /// constructor body, so it does not undo that assignment.
        /// </summary>
        private BackgroundWorker WorkerRecherche = null;

        /// <summary>
        /// initialisation control
        /// </summary>
        public void InitialisationControl()
        {
            // Without an event nothing is loaded and _source stays null, so UpdateControl and
            // Rechercher must not be called in that state.
            if (_epreuve == null)
                return;

            // The new collection holds the same vue_judoka objects as the cached list but is a
            // separate list, so adding or removing rows here does not change the cache.
            _source = new ObservableCollection<vue_judoka>(DialogControleur.DC.vjudokas_epreuve[_epreuve.id]);

            // Goes through the property setter so the stored sort is applied and the grid receives
            // the sorted view.
            ItemsSource = _source;

            // The header box starts checked when no entrant is absent, which includes an event
            // with no entrants (a count of 0).
            if (DialogControleur.DC.vjudokas_epreuve[_epreuve.id].Count(o => !o.present) == 0)
                CheckBoxHeaderPresent.IsChecked = true;

            // creation du contextMenu
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Filled from OutilsMenu.CreerMenuEpreuves with a context that lives only for this
                // call.
                CreerContextMenu(DC);
            }

            // The payment-status column is shown only when the competition is a paying one;
            // UpdateControl checks this again on each refresh.
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        /// <summary>
        /// Brings _source in line with the cache in three passes: drop rows whose id left the
        /// cache, append rows whose id is new, and replace rows whose object differs under
        /// vue_judoka.Equals. Replacing by index keeps the row in place and lets the collection
        /// notify the grid. Example: source ids {1,2,3} and cache ids {2,3,4} with 3 changed: 1 is
        /// removed, 4 appended, 3 replaced.
        /// </summary>
        public void UpdateControl()
        {
            // Removals are collected first because removing from _source while enumerating it
            // would throw InvalidOperationException.
            List<vue_judoka> _toremove = new List<vue_judoka>();
            // Test recherche des element a supprimer
            foreach (var judoka in _source)
            {
                if (DialogControleur.DC.vjudokas_epreuve[_epreuve.id].FirstOrDefault(o => o.id == judoka.id) == null)
                {
                    _toremove.Add(judoka);
                }
            }

            // suppression
            while (_toremove.Count > 0)
            {
                vue_judoka judoka = _toremove.ElementAt(0);

                _toremove.RemoveAt(0);
                // ItemsSource returns _source, so this removes from the same collection that is
                // enumerated below.
                ItemsSource.Remove(judoka);

            }

            foreach (var judoka in DialogControleur.DC.vjudokas_epreuve[_epreuve.id])
            {
                vue_judoka itInMyObject = _source.FirstOrDefault(o => o.id == judoka.id);
                if (itInMyObject == null)
                {
                    _source.Add(judoka);
                }
                // mettre a jour le judoka
                else if (!judoka.Equals(itInMyObject))
                {
                    // modifier l'element
                    int indexof = _source.IndexOf(itInMyObject);
                    _source[indexof] = judoka;
                }
            }

            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;

            // Rebind makes the grid refresh after the collection changes above.
            GridView1.Rebind();
        }

        #endregion

        #region recherche

        /// <summary>
        /// RechercheJudokaWork reads the array in the order text, grid, collection, event. Calling
        /// this while the worker is busy makes RunWorkerAsync throw, so callers either check IsBusy
        /// first or call from the completion handler, when the worker is no longer busy.
        /// </summary>
        public void Rechercher(string text)
        {
            WorkerRecherche.RunWorkerAsync(new object[] { text, GridView1, _source, _epreuve });
        }

        /// <summary>
        /// Handles the end of a search. A cancelled search is restarted at once with the box's
        /// current text, which is how cancel-then-restart yields a search on the latest text.
        /// Otherwise three cases: a result of 1 with a non-empty box and a row in _source opens the
        /// first row for editing; no rows with a pending scan result offers to create the scanned
        /// entrant; anything else only drops the scan result. Every non-cancelled path clears
        /// LastResultScan.
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled)
            {
                Rechercher(this.TBNumLicence.Text);
            }
            else
            {
                // Recherche terminé
                if ((int)args.Result == 1 && this.TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
                {
                    using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        // The first row of the filtered collection is loaded as a Judoka entity in
                        // the same context EditJudoka uses; afterwards the box is cleared and an
                        // empty search is run again.
                        Judoka j = _source.FirstOrDefault().GetJudokaByVueJudoka(DC);

                        EditJudoka(j, DC);
                    }
                    TBNumLicence.Text = "";
                    Rechercher(this.TBNumLicence.Text);

                    DialogControleur.DC.LastResultScan = null;
                }
                else if (_source.Count == 0 && DialogControleur.DC.LastResultScan != null)
                {
                    // LastResultScan is split on ';' and fields 0, 2 and 3 fill the message, so it
                    // must carry at least four fields or the indexing throws
                    // IndexOutOfRangeException.
                    ConfirmWindow c = new ConfirmWindow(new DialogParameters()
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Aucun judoka avec la licence " + DialogControleur.DC.LastResultScan.Split(';')[0] + " n'est inscrit.\n" +
                                  "Voulez-vous incrire " + DialogControleur.DC.LastResultScan.Split(';')[2] + " " + DialogControleur.DC.LastResultScan.Split(';')[3] + " ?",
                        Header = "Ajouter un judoka",
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    });
                    c.ShowDialog();
                    if (c.DialogResult.HasValue && c.DialogResult.Value)
                    {
                        using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            // The entrant is built from the raw scan string by
                            // OutilsQrCode.CreateJudokaByQrCode and opened in the edit dialog; it
                            // reaches Update_Judoka only if that dialog is confirmed.
                            Judoka vj = OutilsQrCode.CreateJudokaByQrCode(DialogControleur.DC.LastResultScan, DC);
                            EditJudoka(vj, DC);
                        }
                    }
                    DialogControleur.DC.LastResultScan = null;
                    // Cleared and searched again whether or not the user accepted.
                    TBNumLicence.Text = "";
                    Rechercher(this.TBNumLicence.Text);
                }
                else
                    DialogControleur.DC.LastResultScan = null;
            }
        }

        /// <summary>
        /// Works as a toggle: a running search is cancelled and RechercheCompleted then restarts
        /// it; an idle worker starts a search on the box text.
        /// </summary>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(this.TBNumLicence.Text);
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {

            // The text is cleared before cancelling so that the restart RechercheCompleted
            // performs after the cancel searches on an empty box.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                Rechercher(this.TBNumLicence.Text);
            }
        }

        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                // Scanner input is first passed through OutilsTools.ScanneTraiteLicence and
                // written back to the box, so a restart after a later cancel also uses the
                // processed text.
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                Rechercher(this.TBNumLicence.Text);
            }
        }
        #endregion

        #region import/export
        /// <summary>
        /// Shared completion handler for the import and export workers: it ends the loading state
        /// started in their DoWork and shows any exception those methods threw, since
        /// BackgroundWorker catches DoWork exceptions into args.Error.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null)
            {
                LogTools.Alert(args.Error.Message, "Erreur", "OK");
            }
        }

        /// <summary>
        /// Runs on a worker thread. The file dialog is shown on the UI thread through
        /// Dispatcher.Invoke and its boxed bool? result is cast back; a cancelled dialog ends the
        /// method and the completion handler still ends the loading state. A file without a
        /// serverjudo element is rejected with a message; otherwise SaveResultatInscription stores
        /// it and fills the newValueAdd list, which Update_Judoka receives after the context is
        /// disposed. An unreadable file throws, and the exception reaches args.Error.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            DialogControleur.DC.MI_In(true, "Chargement ...");

            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.Filter = "Fichier de sauvegarde |*.xml";

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = (bool?)Dispatcher.Invoke(new Func<bool?>(() => saveFileDialog.ShowDialog()));

            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                // Open document 
                string filename = saveFileDialog.FileName;
                // ouvrir le fichier, si problème, message....
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    XDocument doc = XDocument.Load(fs);
                    // Descendants searches the whole tree, so a serverjudo element at any depth is
                    // accepted and only the first one is used.
                    XElement element = doc.Descendants("serverjudo").FirstOrDefault();
                    if (element == null)
                    {
                        // Erreur " Le format de fichier est incorect !"
                        string message = "Le format de fichier est incorect !";
                        string title = "Imporation";
                        LogTools.Alert(message, title, "OK");
                        return;
                    }
                    IList<Judoka> newValueAdd = new List<Judoka>();

                    using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(element, DC, ref newValueAdd, false);
                    }
                    DialogControleur.DC.Update_Judoka(newValueAdd, this);
                }
            }
        }

        /// <summary>
        /// Runs Importer on a fresh BackgroundWorker so file reading and database writes do not
        /// block the UI; RunWorkerCompleted ends the loading state.
        /// </summary>
        private void ButImporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Importer;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread and builds the export document from the database before asking
        /// for a file name, so the export is computed even if the user then cancels the dialog.
        /// FileMode.Create replaces an existing file of the same name.
        /// </summary>
        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            DialogControleur.DC.MI_In(true, "Chargement ...");
            XDocument doc = null;
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                doc = AppGestion.Server.Communication.Common.ExportPesee(DC);
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.Filter = "Fichier de sauvegarde |*.xml";

            // Display SaveFileDialog by calling ShowDialog method 
            bool? result = (bool?)Dispatcher.Invoke(new Func<bool?>(() => saveFileDialog.ShowDialog()));

            // Get the selected file name
            if (result == true)
            {
                // Open document 
                string filename = saveFileDialog.FileName;
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    doc.Save(fs);
                }
            }
        }

        /// <summary>
        /// Same pattern as the import button, with Exporter as the work.
        /// </summary>
        private void ButExporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Exporter;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;

            worker.RunWorkerAsync();
        }
        #endregion

        /// <summary>
        /// Loads the event entity in a context that is disposed before the dialog opens, then opens
        /// EditionJudoka with null as the judoka. On OK the dialog's Judoka goes to Update_Judoka;
        /// on cancel nothing changes.
        /// </summary>
        private void Addjudoka_Click(object sender, RoutedEventArgs e)
        {
            int epreuveId = _epreuve.id;
            Epreuve epreuve = null;
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                epreuve = DC.Epreuve.FirstOrDefault(o => o.id == epreuveId);
            }

            EditionJudoka window = new EditionJudoka(null, epreuve, true, false);
            window.ShowDialog();

            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                // Modification d'un judoka
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { window.Judoka }, this);
            }
        }

        /// <summary>
        /// Opens the edit dialog for an entity the caller loaded; the event is read from the same
        /// context, which the caller keeps open until the modal dialog returns. A null judoka does
        /// nothing.
        /// </summary>
        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            if (judoka != null)
            {
                // on edite
                Epreuve epreuve = DC.Epreuve.FirstOrDefault(o => o.id == this._epreuve.id);
                EditionJudoka editionJudoka = new EditionJudoka(judoka, epreuve, true, true);
                editionJudoka.ShowDialog();

                if (editionJudoka.DialogResult.HasValue && editionJudoka.DialogResult.Value)
                {
                    // Modification d'un judoka
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { editionJudoka.Judoka }, this);
                }
            }
        }

        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The row button's Tag holds that row's vue_judoka; a missing Tag ends the handler.
            vue_judoka judoka = (sender as RadButton).Tag as vue_judoka;

            if (judoka == null)
                return;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Judoka j = judoka.GetJudokaByVueJudoka(DC);
                EditJudoka(j, DC);
            }
        }

        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its GridViewRow; a double-click on a header or
            // on empty space finds no row and does nothing.
            var element = e.OriginalSource as FrameworkElement;
            var row = element.ParentOfType<GridViewRow>();
            if (row != null)
            {
                vue_judoka j = (vue_judoka)row.Item;

                using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Judoka judoka = j.GetJudokaByVueJudoka(DC);
                    EditJudoka(judoka, DC);
                }
            }
        }

        public void CreerContextMenu(JudoEntities DC)
        {
            // The menu animation is switched off before the items are replaced by the events
            // OutilsMenu.CreerMenuEpreuves returns for the given context.
            AnimationManager.SetAnimationSelector(GridContextMenu, null);
            GridContextMenu.ItemsSource = OutilsMenu.CreerMenuEpreuves(DC);
        }

        /// <summary>
        /// Targets are the selected rows, or the row recorded when the menu opened if none is
        /// selected. Each target is set to the chosen event and marked present through
        /// SetInscription, with a save before and after, and the resulting entities go to
        /// Update_Judoka in one call once the context is closed.
        /// </summary>
        private void GridContextMenu_ItemClick_1(object sender, RadRoutedEventArgs e)
        {
            RadMenuItem item = e.Source as RadMenuItem;
            vue_epreuve epreuve = item.Tag as vue_epreuve;

            ICollection<Judoka> newvalue = new List<Judoka>();
            // miseajour context menu
            // Fonction qui permet de changer d'epreuve un judoka ou de l'inscrire a une epreuve
            // epreuve == null si on a click sur nouvelle epreuve, default ou aucune epreuve
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // A menu item's Tag is either a vue_epreuve or the int 0. The int 0 means the user
                // asked to create a new event, seeded with the first selected entrant's (or, with
                // no selection, the clicked row's) age category, sex and competition. If the
                // dialog is cancelled, or the item is any
                // other kind, nothing happens.
                if (epreuve == null)
                {
                    if (item != null && item.Tag != null && (int)item.Tag == 0)
                    {
                        // Prefers the first selected row and falls back to the row recorded by
                        // GridContextMenu_Opened_1.
                        vue_judoka vj = (GridView1.SelectedItems.FirstOrDefault() ?? _clickedelement) as vue_judoka;
                        CategorieAge ce = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == vj.categorie);

                        // Sex is passed as 1 when vj.sexe is true and as 0 when it is false or
                        // null.
                        FenetreEditEpreuve fee = new FenetreEditEpreuve(ce, vj.sexe == true ? 1 : 0, vj.idcompet, DC);
                        fee.ShowDialog();

                        if (fee.DialogResult.HasValue && fee.DialogResult.Value)
                        {
                            Epreuve e_ = fee.Epreuve;
                            epreuve = DC.vue_epreuve.FirstOrDefault(o => o.id == e_.id);
                            // The new event is read back as a vue_epreuve and registered with the
                            // controller before any entrant is moved into it.
                            DialogControleur.DC.Update_EditEpreuve(epreuve, DC);
                        }
                    }

                    // Also reached after a cancelled dialog, so nothing is moved.
                    if (epreuve == null)
                        return;
                }

                List<vue_judoka> judokas = new List<vue_judoka>();

                if (GridView1.SelectedItems.Count == 0)
                    judokas.Add(_clickedelement);
                else foreach (vue_judoka selected in GridView1.SelectedItems)
                        judokas.Add(selected);

                foreach (var vj in judokas)
                {
                    Judoka j = vj.GetJudokaByVueJudoka(DC);
                    // Changes are saved before and after SetInscription, so each entrant is
                    // committed within its own iteration.
                    DC.SaveChanges();
                    OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(vj);
                    m_param.epreuve = epreuve;
                    m_param.present = true;
                    // The fifth argument is true only for a one-entrant move; the sixth is true
                    // here, whereas the header presence batch passes false.
                    j = OutilsInscription.SetInscription(vj, m_param, null, DC, judokas.Count == 1, true);
                    DC.SaveChanges();
                    newvalue.Add(j);
                }
            }

            DialogControleur.DC.Update_Judoka(newvalue, this);
            // Clearing the selection makes the next menu action fall back to the clicked row.
            GridView1.SelectedItems.Clear();
        }

        private void GridContextMenu_Opened_1(object sender, RoutedEventArgs e)
        {
            // Records the row under the pointer for the item handler; when opened outside a row
            // the menu is collapsed, so no item can act without a target.
            GridViewRow row = GridContextMenu.GetClickedElement<GridViewRow>();
            if (row != null)
            {
                this._clickedelement = row.DataContext as vue_judoka;
                GridContextMenu.Visibility = Visibility.Visible;
            }
            else
                GridContextMenu.Visibility = Visibility.Collapsed;
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Opens the export dialog for this event only, with Phase and Tapis set to null and
            // Print false. The main window is hidden by the StoryboardCache animation while the
            // modal dialog is open and shown again by StoryboardMontre afterwards.
            ExportControl export = new ExportControl(1);
            export.Epreuve = _epreuve;
            export.Phase = null;
            export.Tapis = null;
            export.Print = false;

            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            export.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            ExportControl export = new ExportControl(1);
            export.Epreuve = _epreuve;
            export.Phase = null;
            export.Tapis = null;
            // Same as Export_Click, with Print set to true.
            export.Print = true;

            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            export.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
        }

        private void BoutonScanner_Click(object sender, RoutedEventArgs e)
        {
            // connection
            (DialogControleur.DC as ControleurIndividuel).InscriptionActive = this;
            // This control is registered as the controller's InscriptionActive before the scanner
            // starts; the cast requires DialogControleur.DC to be a ControleurIndividuel.
            DialogControleur.DC.Scanner.Start();
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current Pesee is closed before the settings dialog opens; it is replaced only on
            // OK, so after a cancel the old one stays closed.
            DialogControleur.DC.Pesee.Close();

            ParametragePesee ps = new ParametragePesee();
            ps.ShowDialog();
            if (ps.DialogResult.GetValueOrDefault())
            {
                DialogControleur.DC.Pesee = ps.Pesee;
            }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double gridheight = this.ActualHeight;
            double paneheight = Menu.ActualHeight;

            // Reserves 100 units plus the menu height and keeps at least 300. Example:
            // ActualHeight 800 with a menu of 150 gives 550; ActualHeight 350 with a menu of 100
            // gives 150, raised to 300.
            double height = gridheight - (100.0 + paneheight);

            GridView1.Height = Math.Max(height, 300.0);
        }

        /// <summary>
        /// Commits the first series number when the cell loses focus. Text that does not parse as
        /// an int, for example "12a" or an empty box, marks the binding invalid with a message and
        /// writes nothing; valid text clears that mark. An unchanged value or a missing row also
        /// writes nothing; otherwise SetInscription stores the value, with this control passed
        /// along, and Update_Judoka receives the result.
        /// </summary>
        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            vue_judoka j = (sender as TextBox).Tag as vue_judoka;
            int hasVal = 0;
            if (!int.TryParse((sender as TextBox).Text, out hasVal))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                    (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty),
                    validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

            if (j == null || j.serie == hasVal)
                return;

            Judoka jud = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                m_param.serie = hasVal;
                jud = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { jud }, this);
        }

        /// <summary>
        /// Same flow as Serie_LostFocus_1, applied to the second series value, serie2.
        /// </summary>
        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            vue_judoka j = (sender as TextBox).Tag as vue_judoka;
            int hasVal = 0;
            if (!int.TryParse((sender as TextBox).Text, out hasVal))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                    (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty),
                    validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

            if (j == null || j.serie2 == hasVal)
                return;

            Judoka jud = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                m_param.serie2 = hasVal;
                jud = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { jud }, this);
        }

        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            RadComboBox combo = sender as RadComboBox;
            // Only a Ceintures selection is accepted; with anything else the entrant is left
            // unchanged.
            Ceintures newCeinture = combo.SelectedItem as Ceintures;

            if (newCeinture == null)
            {
                return;
            }

            vue_judoka j = combo.Tag as vue_judoka;
            if (j == null || newCeinture == null || j.ceinture == newCeinture.id)
                return;

            Judoka judoka = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                m_param.grade = newCeinture.id;
                judoka = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);

            // After the update the combo is set to the grade the returned entity holds, so it
            // shows what was stored even if that differs from the one picked. This requires the
            // combo's ItemsSource to be an ICollection<Ceintures>.
            combo.SelectedItem = (combo.ItemsSource as ICollection<Ceintures>).FirstOrDefault(o => o.id == judoka.ceinture);
        }

        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;

            vue_judoka j = (sender as TextBox).Tag as vue_judoka;

            decimal hasVal = 0.0m;
            // Commas become dots and the text is parsed with the invariant culture, so "65,47" and
            // "65.47" both read as 65.47; NumberStyles.Float also accepts a sign, an exponent and
            // surrounding spaces, but not thousands separators.
            string ToParse = (sender as TextBox).Text.ToString().Replace(',', '.');
            if (!decimal.TryParse(ToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out hasVal))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                    (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty),
                    validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));

            // Truncates to one decimal rather than rounding: 65.47 becomes 654.7, then 654, then
            // 65.4; 65.49 also gives 65.4, and -1.25 gives -1.2 because truncation goes toward
            // zero. The comparison below uses this truncated value.
            hasVal = Math.Truncate(hasVal * 10m) / 10m;

            if (j == null || j.poidsMesure == hasVal)
                return;

            Judoka jud = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                // The event is passed along with the weight, unlike the series, grade and
                // observation edits.
                m_param.epreuve = _epreuve;
                m_param.poids = (decimal)hasVal;
                jud = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { jud }, this);
        }



        /// <summary>
        /// Haut/Bas/Entrée dans une cellule de saisie : le focus passe à la ligne voisine.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus down just like the Down key, and marking the key handled stops any
            // further KeyUp handling.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            (sender as TextBox).SelectAll();
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox))
                return;
            vue_judoka j = (sender as CheckBox).Tag as vue_judoka;

            // Nothing is written when the row already holds the box's state; IsChecked.Value
            // requires a two-state box.
            if (j == null || j.present == (sender as CheckBox).IsChecked.Value)
                return;

            Judoka judoka = null;
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                m_param.epreuve = _epreuve;
                m_param.present = (sender as CheckBox).IsChecked.Value;
                judoka = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }

            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
        }

        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;

            vue_judoka j = (sender as RadComboBox).Tag as vue_judoka;

            if (j == null)
                return;
            // The observation is stored as the combo's SelectedIndex, so it follows item order;
            // with no selection the index is -1, and that value is compared and saved as it is.
            int hasVal = (sender as RadComboBox).SelectedIndex;
            if (j == null || j.observation == hasVal)
                return;

            Judoka jud = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(j);
                m_param.observation = hasVal;
                jud = OutilsInscription.SetInscription(j, m_param, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { jud }, this);
        }

        private void Qualifie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            RadComboBox combo = sender as RadComboBox;

            if (combo.SelectedItem == null)
                return;

            vue_judoka j = (sender as RadComboBox).Tag as vue_judoka;
            // The items are boxed ints and are cast directly. The value is compared with qualifie1
            // on the view but written to qualifieE1 on the entity and saved in this context,
            // without going through SetInscription.
            int valeurCombo = (int)combo.SelectedItem;

            if (j == null || j.qualifie1 == valeurCombo)
                return;

            Judoka judoka = null;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                judoka = j.GetJudokaByVueJudoka(DC);
                // change qualifie
                judoka.qualifieE1 = valeurCombo;
                DC.SaveChanges();
            }

            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
        }

        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {

            // PESEE ou UPDATE present judoka ?
            List<Judoka> new_val = new List<Judoka>();
            List<vue_epreuve> vepreuves = DialogControleur.DC.vepreuves.ToList();
            int count = _source.Count;
            List<vue_judoka> vjudokas = _source.ToList();
            // Sets the presence of every entrant in the list to the header box's state, read from
            // the box itself. Works on a copy of _source; Parallel.ForEach runs the updates
            // concurrently but blocks this handler until all finish, with one JudoEntities context
            // per entrant because a context is not meant for use from several threads at once.
            // Afterwards a single entrant blocked by payment gets a message with its status,
            // several get a general message, and all results go to Update_Judoka in one call.
            bool present = ((CheckBox)sender).IsChecked.Value;
            string statutPaiementProbleme = null;

            int nombreJudokasNonAutorises = 0;
            object lockPaiement = new object();

            DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");

            // new_val is filled under TimedLock on its SyncRoot and the counter is raised with
            // Interlocked, because List<T> and a plain increment do not synchronise concurrent
            // access.
            Parallel.ForEach(vjudokas, judoka =>
            {
                using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    OutilsInscription.SetInscriptionStruct m_param = new OutilsInscription.SetInscriptionStruct(judoka);
                    m_param.present = present;
                    Judoka jud = OutilsInscription.SetInscription(judoka, m_param, this, DC, false, false);

                    // Si le judoka est présent et n'est pas autorisé a combattre, on compte le nombre de judoka pas autorisé
                    if (judoka.estPayante &&
                        (judoka.statutPaiement == StatutPaiementEnum.EN_ATTENTE.ToValue() ||
                        judoka.statutPaiement == StatutPaiementEnum.VALIDATION_EN_COURS.ToValue()) &&
                        judoka.autoriseCombattre == false && jud.autoriseCombattre == false)
                    {
                        // On compte le nombre de judoka pas autorisé a combattre
                        System.Threading.Interlocked.Increment(ref nombreJudokasNonAutorises);

                        // Si on a pas recupéré le problème pour le paiement on le fait en prenant un lock
                        lock (lockPaiement)
                        {
                            // Keeps the status of whichever counted entrant takes the lock first;
                            // that order varies between threads, but the status is shown only when
                            // exactly one entrant was counted.
                            if (statutPaiementProbleme == null)
                                statutPaiementProbleme = judoka.statutPaiement;
                        }
                    }

                    using (TimedLock tlock = TimedLock.Lock(((ICollection)new_val).SyncRoot))
                    {
                        new_val.Add(jud);
                    }
                    DC.SaveChanges();

                }
            });
            DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");

            // on signale que le judoka n'a pas le droit de combattre
            if (nombreJudokasNonAutorises == 1)
            {
                StatutPaiementEnum statutPaiement = statutPaiementProbleme.ByValue();

                string message = "Le judoka n'est pas autorisé à combattre !";
                message += "\nPaiement: " + statutPaiementProbleme;

                LogTools.Alert(message, "Opération Impossible", "OK");
            }

            if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\nVérifier le paiement.", "Opération Impossible", "OK");
            }
            DialogControleur.DC.Update_Judoka(new_val, this);
        }

        #region order by
        /// <summary>
        /// Each header handler passes its column's property and a starting direction, and clicking
        /// the same header again reverses it; present, observation, ac, clubNomCourt,
        /// comiteNomCourt, ligueNomCourt and codeIJFPays start descending.
        /// </summary>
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

        private void OrderByGrade_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ceinture", ListSortDirection.Ascending, true);
        }

        private void OrderByObservation_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("observation", ListSortDirection.Descending, true);
        }

        private void OrderByAC_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("ac", ListSortDirection.Descending, true);
        }

        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The event column sorts on poidsMin.
            OrderGridView("poidsMin", ListSortDirection.Ascending, true);
        }

        private void OrderByNaissance_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("naissance", ListSortDirection.Ascending, true);
        }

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

        private void OrderByQualifie_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("qualifie", ListSortDirection.Ascending, true);
        }

        private void OrderByClasement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("classement", ListSortDirection.Ascending, true);
        }
        #endregion orderby

        /// <summary>
        /// Order Gridview
        /// </summary>
        /// <param name="by"></param>
        /// <param name="dir"></param>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            // With change true, picking the current column flips the direction; otherwise the
            // column and the given direction are stored. Example: a Poids click sorts ascending, a
            // second one descending, then a Nom click sorts ascending. The ItemsSource setter
            // passes change false with the stored pair, which leaves it unchanged.
            if (_sortBy == by & change)
            {
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }
            ICollectionView collect = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);
            if (collect != null && collect.CanSort)
            {

                collect.SortDescriptions.Clear();
                // nom ascending is added as a tie-breaker, so entrants with equal weight appear by
                // name; when sorting by nom it repeats the first key and changes nothing.
                collect.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                collect.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));


                // Header arrows follow the sort: the sorted column shows its direction, nom shows
                // ascending and the others show none; this depends on each column's UniqueName
                // matching its property name.
                foreach (var col in GridView1.Columns)
                {
                    if (col.UniqueName == by)
                    {
                        col.SortingState = _sortDirection == ListSortDirection.Ascending ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending;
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
            // The grid is bound to the default view rather than the raw collection, so the sort
            // descriptions set above take effect.
            GridView1.ItemsSource = collect;
        }

        private void Removejudoka_Click(object sender, RoutedEventArgs e)
        {
            ICollection<vue_judoka> newvalue = new List<vue_judoka>();

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Loads all participant rows once. If any selected entrant appears as a
                // participant, the whole deletion is cancelled with a message and nothing is
                // removed, not even the other selected rows. With no selection an empty list is
                // handed to Remove_Judoka.
                List<Participant> participants = DC.Participant.ToList();
                // on recupere les judoka a suppimer
                foreach (vue_judoka vj in GridView1.SelectedItems)
                {
                    if (participants.Count(o => o.judoka == vj.id) > 0)
                    {
                        string message = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats !";
                        string title = "Suppression impossible";
                        LogTools.Alert(message, title, "OK");
                        return;
                    }
                    newvalue.Add(vj);
                }
            }
            // suppression, mise a jour controle
            DialogControleur.DC.Remove_Judoka(newvalue, this);
        }

        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The preview phase sees Delete before the grid does; the key is marked handled even
            // with nothing selected, so the grid does not act on it, and rows are removed only
            // after the confirmation.
            if (e.Key == Key.Delete)
            {
                if (this.GridView1.SelectedItems.Count() > 0)
                {
                    ConfirmWindow c = new ConfirmWindow(new DialogParameters()
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                        Header = "Suppression judoka",
                    });
                    c.ShowDialog();
                    if (c.DialogResult.HasValue && c.DialogResult.Value)
                    {
                        // Null arguments are accepted because Removejudoka_Click does not read
                        // them.
                        Removejudoka_Click(null, null);
                    }
                }
                e.Handled = true;
            }
        }



        private void ButCheck_Click(object sender, RoutedEventArgs e)
        {
            // Switches the main window's animation to the inscription view for this event.
            DialogControleur.windows_individuel.AnimationWin.ChangeToInscription(_epreuve);
        }

        private void Uniform_Loaded(object sender, RoutedEventArgs e)
        {

        }


        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Payment status starts ascending, like most columns.
            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
    }
}
