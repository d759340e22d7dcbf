/*
 * Runs a WPF window for managing judokas and their teams during weigh-in. It shows a sortable
 * Telerik grid of vue_judoka rows grouped by team, and lets the user filter, search by licence,
 * scan a code, import or export data, and edit cells in place. BindJudoka turns the Judoka records
 * held in DialogControleur.DC.ServerData into views stored in _source, and every change of item
 * source passes through OrderGridView, which rebuilds sorting and grouping. Each cell handler
 * takes its row from the control's Tag into the shared _currentJudoka, finds the matching Judoka
 * by id, recomputes its event through OutilsInscription.SetEpreuveJudoka, then updates and saves
 * it. Licence search runs on a cancellable BackgroundWorker, and its completion handler opens a
 * single match, offers to register a scanned judoka, or reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using AppPesee.Controles;
using AppPesee.Tools;
using Telerik.Windows.Controls;
using Tools.Outils;
using Tools.Windows;
using AppPesee.IHM.Server;
using Telerik.Windows.Controls.GridView;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Organisation;
using Microsoft.Win32;
using Telerik.Windows.Data;

namespace AppPesee.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        /// <summary>
        /// Assigning this source keeps the current sort column and direction, because OrderGridView
        /// is called with change set to false, and it rebuilds the team grouping.
        /// </summary>
        public ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka> ItemsSource
        {
            get { return _source; }
            set
            {
                _source = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }
        /// <summary>
        /// Setting the team list also re-sorts the judoka view, because OrderGridView always works
        /// on _source. Equipe_Loaded hands this list only to team combos that have no items yet.
        /// </summary>
        public ObservableCollection<KernelImpl.Noyau.Participants.Equipe> ItemsSourceEquipe
        {
            get { return _sourceEquipe; }
            set
            {
                _sourceEquipe = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }
        /// <summary>
        /// Shared by every row handler: each one overwrites it with the row it acts on before
        /// calling EditJudoka or building a SetInscriptionStruct, so it only holds the last row
        /// touched.
        /// </summary>
        KernelImpl.Noyau.Participants.vue_judoka _currentJudoka = null;

        // Command
        public static readonly RoutedUICommand LogCommand = new RoutedUICommand("Log", "Log", typeof(Window));
        BackgroundWorker WorkerRecherche = null;
        BackgroundWorker WorkerImport = null;
        ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka> _source = new ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka>();
        /// <summary>
        /// Stays null until BindJudoka runs, which the constructor does before any grid cell is
        /// loaded.
        /// </summary>
        ObservableCollection<KernelImpl.Noyau.Participants.Equipe> _sourceEquipe = null;
        /// <summary>
        /// Starts on nom ascending. A first click on the Nom header therefore flips the grid to
        /// descending, because OrderGridView toggles when the same column is chosen again.
        /// </summary>
        string _sortBy = "nom";
        ListSortDirection _sortDirection = ListSortDirection.Ascending;

        public EquipeWindow()
        {
            InitializeComponent();
            // Must run before DialogControleur.DC is read below, since every binding and the
            // initial judoka list come from it.
            noyau.Outils.InitDialogControleur(this);
            NetworkConnecte.DataContext = DialogControleur.DC;
            NetworkNonConnecte.DataContext = DialogControleur.DC;
            DialogControleur DC = DialogControleur.DC;
            // Fills the grid with all judokas known to the server data; filters and searches later
            // replace this content through the same method.
            BindJudoka(DC.ServerData.Participants.Judokas);
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            // Cancellation is required: search buttons cancel a running search, and
            // RechercheCompleted then starts a new one with the current text.
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += noyau.OutilsRecherche.RechercheWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            // The import worker's work and completion both belong to OutilsRecherche, so this
            // window is not told when an import ends.
            WorkerImport.DoWork += noyau.OutilsRecherche.ImportWork;
            WorkerImport.RunWorkerCompleted += noyau.OutilsRecherche.ImportCompleted;

            // The weight display and the two stability rectangles bind to the current Pesee
            // object; BoutonPesee_Click binds them again whenever that object is replaced.
            numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            // The button for loading older data is shown only if such data exists when the window
            // opens; BoutonLoadOld_Click checks again before loading.
            if (FileTools.ExistOldData())
            {
                BoutonLoadOld.Visibility = Visibility.Visible;
            }
            else
            {
                BoutonLoadOld.Visibility = Visibility.Collapsed;
            }
        }
        public void BindJudoka(IList<KernelImpl.Noyau.Participants.Judoka> judokas)
        {
            // Les équipes reçues avec les judokas : les cellules recréées y prennent leur liste
            _sourceEquipe = new ObservableCollection<KernelImpl.Noyau.Participants.Equipe>(DialogControleur.DC.ServerData.Participants.Equipes);
            // The same collection instance is kept and refilled, so the default view that
            // OrderGridView takes from it stays the same object.
            _source.Clear();
            foreach (Judoka j in judokas)
            {
                _source.Add(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j,DialogControleur.DC.ServerData));
            }
            // Reassigns the same collection only to go through the ItemsSource setter, which
            // reapplies sorting and team grouping.
            ItemsSource = _source;
        }
        /// <summary>
        /// Wires StartStopRecherche to Enter and Log to Ctrl+Shift+L, each with a command binding
        /// so the key reaches the handler.
        /// </summary>
        private void InitCommand()
        {
            CommandBinding binding = new CommandBinding(Command.StartStopRecherche);
            binding.Executed += this.CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(binding);
            this.InputBindings.Add(new KeyBinding(Command.StartStopRecherche, Key.Return, ModifierKeys.None));
            CommandBinding bindingLog = new CommandBinding(Command.Log);
            bindingLog.Executed += this.CommandBinding_Log;
            this.CommandBindings.Add(bindingLog);
            this.InputBindings.Add(new KeyBinding(Command.Log, Key.L, ModifierKeys.Shift | ModifierKeys.Control));
        }
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // An unset combo gives null, or -1 for the sex combo, and that criterion is then
            // skipped. Once any criterion is set, judokas without an event are dropped. For
            // example, choosing only a competition keeps judokas whose event has that competition
            // id.
            Competition comp = ComboCompétition.SelectedItem as Competition;
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            int sexe = Equ_ComboSexe.SelectedIndex;
            Epreuve eprv = ComboEpreuve.SelectedItem as Epreuve;
            DialogControleur DC = DialogControleur.DC;
            var judokas = DC.ServerData.Participants.Judokas
                .Where(o => comp == null || ((noyau.Outils.getEpreuve(o) != null) && noyau.Outils.getEpreuve(o).competition == comp.id))
                .Where(o => cateAge == null || ((noyau.Outils.getEpreuve(o) != null) && noyau.Outils.getEpreuve(o).categorieAge == cateAge.id))
                .Where(o => sexe == -1 || ((noyau.Outils.getEpreuve(o) != null) && noyau.Outils.getEpreuve(o).sexe == sexe))
                .Where(o => eprv == null || ((noyau.Outils.getEpreuve(o) != null) && noyau.Outils.getEpreuve(o).id == eprv.id))
                .OrderBy(o => o.nom).ToList();
            // The nom ordering is replaced by OrderGridView's sort once BindJudoka reassigns the
            // source.
            BindJudoka(judokas);
        }

        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // Clears every criterion and goes back to the full judoka list without reading the
            // combos again.
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            Equ_ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            DialogControleur DC = DialogControleur.DC;
            BindJudoka(DC.ServerData.Participants.Judokas);
        }
        private void Importejudoka_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de judoka (.xml)|*.xml";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // Only a confirmed dialog starts the import, passing the path in an object array.
            // Cancelling just hides the busy indicator.
            if (result == true)
            {
                WorkerImport.RunWorkerAsync(new object[] { dlg.FileName });
            }
            else
            {
                RadBusyIndicator1.IsBusy = false;
            }
        }

        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
           // The list is removed through OutilsRecherche with no confirmation asked in this
           // window.
           noyau.OutilsRecherche.RemoveListJudoka();
        }
        private void Addjudoka_Click(object sender, RoutedEventArgs e)
        {
            // Opens the team editor with neither a team nor a judoka, as a modal dialog; nothing
            // here reads its result.
            EditEquipe ej = new EditEquipe(null, null);
            ej.ShowDialog();
        }
        #region recherche
        /// <summary>
        /// Handles all three outcomes of a licence search, reading the result through the count of
        /// _source, which Rechercher hands to the worker.
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // A cancelled run comes from a search button or the command pressed while busy, so a
            // new search starts with whatever text the box now holds.
            if (args.Cancelled)
            {
                DialogControleur DC = DialogControleur.DC;
                Rechercher(DC, TBNumLicence.Text);
                return;
            }

            // Exactly one match for a non-empty text opens that judoka for editing, then clears
            // the box and searches with empty text to show the full list again.
            if (_source.Count == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
            {
                DialogControleur DC = DialogControleur.DC;
                _currentJudoka = _source.FirstOrDefault();
                EditJudoka();
                TBNumLicence.Text = "";
                Rechercher(DC, TBNumLicence.Text);
                return;
            }
            else if (_source.Count == 0 && DialogControleur.DC.Gestion_WebCam.LastResultScan != null)
            {
                // The scan string is split on ';' with the licence first and the last and first
                // names in the third and fourth fields, so it needs at least four fields here.
                string[] res = DialogControleur.DC.Gestion_WebCam.LastResultScan.Split(';');
                string lic = res[0];
                string nom = res[2];
                string prenom = res[3];
                // Question à afficher
                DialogParameters d = new DialogParameters()
                {
                    OkButtonContent = "Oui", CancelButtonContent = "Non",
                    Content = "Aucun judoka avec la licence " + lic + " n'est inscrit.\n",
                };
                d.Content += "Voulez-vous incrire " + nom + " " + prenom + " ?";
                d.Header = "Ajouter un judoka";
                ConfirmWindow cw = new ConfirmWindow(d);
                cw.ShowDialog();
                if (cw.DialogResult.HasValue && cw.DialogResult.Value)
                {
                    CreateJudokaByQrCode(DialogControleur.DC.Gestion_WebCam.LastResultScan);
                    if(_currentJudoka != null)
                    {
                        EditJudoka();
                    }
                }
                // The scan result is cleared on every path, so a later typed search never reuses
                // an old scan.
                DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
                TBNumLicence.Text = "";
                Rechercher(DialogControleur.DC, TBNumLicence.Text);
                return;
            }
            DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
            return;
        }
        /// <summary>
        /// Builds or finds a judoka from a scanned code and leaves its view in _currentJudoka, or
        /// null when the code holds no licence.
        /// </summary>
        private void CreateJudokaByQrCode(string qrcode)
        {
            DialogControleur dc = DialogControleur.DC;
            String licjudoka = "";
            // The licence is the first regex match in the whole code rather than the first field,
            // so it also works if that field carries extra characters.
            if (OutilsTools.RegexLicence.IsMatch(qrcode))
            {
                var match = OutilsTools.RegexLicence.Match(qrcode);
                licjudoka = match.Value;
            }
            else
            {
                _currentJudoka = null;
                return;
            }
            // An already known licence is reused as is; only an unknown one gets a new record
            // built from the fields.
            Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.licence == licjudoka);
            if (j == null)
            {
                string[] res = qrcode.Split(';');
                // The fifth field is read as a dd/MM/yyyy birth date and the sixth as the club.
                DateTime naissance = XMLTools.LectureDate(res[4], "dd/MM/yyyy");
                j = DialogControleur.Manager.ManagerParticipants.CreateJudoka();
                if (dc.ServerData.Categories.CAges != null)
                {
                    // Picks the first age category whose year range holds the birth year. For
                    // example, a judoka born in 2010 matches anneeMin 2009 and anneeMax 2010. If
                    // none matches, or there are no categories, the category is 0.
                    CategorieAge cateage = dc.ServerData.Categories.CAges.FirstOrDefault(
                        o => o.anneeMax >= naissance.Year && o.anneeMin <= naissance.Year);
                    j.categorie = cateage != null ? cateage.id : 0;
                }
                else
                {
                    j.categorie = 0;
                }
                j.ceinture = 0;
                j.club = res[5];
                j.datePesee = DateTime.Now;
                j.etat = 0;
                j.remoteID = "";
                j.licence = licjudoka;
                j.modeControle = 0;
                j.modePesee = 0;
                j.modification = false;
                j.naissance = naissance;
                j.nom = res[2].ToUpper();
                j.prenom = OutilsTools.FormatPrenom(res[3]);
                j.passeport = false;
                j.pays = 250;
                j.poids = 0;
                j.poidsMesure = 0;
                j.present = false;
                j.ajoute = true;
                // Gives the new judoka a negative id below every existing one. Ids {3, 7} give min
                // 3, so the id is -1; ids {-2, 5} give -3; an empty list gives 0, then -1.
                int id = dc.ServerData.Participants.Judokas.Any() ? dc.ServerData.Participants.Judokas.Min(o => o.id) : 0;
                j.id = id > 0 ? -1 : id - 1;
                // Sex is true only for the letter F in the second field.
                j.sexe = res[1] == "F";
                dc.ServerData.Participants.Judokas.Add(j);
            }
            // The view is built after the Judoka has been added to the list, so EditJudoka can
            // later find it by id.
            _currentJudoka = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j, dc.ServerData);
        }
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            // en cours de recherche
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            Rechercher(DC, TBNumLicence.Text);
        }
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The text is cleared before the cancel, so the restarted search in RechercheCompleted
            // runs with empty text and shows every judoka.
            TBNumLicence.Text = "";

            // en cours de recherche
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            Rechercher(DC, TBNumLicence.Text);
        }
        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException while a run is in
        /// progress, so every caller here either checks IsBusy first or calls from the completion
        /// handler.
        /// </summary>
        public void Rechercher(DialogControleur DC, string text)
        {
            WorkerRecherche.RunWorkerAsync(new object[] {DC,text,_source });
        }
        #endregion
        /// <summary>
        /// Needs _currentJudoka set. A view with an id of zero or less and a remoteId is first
        /// created through OutilsInscription, then the Judoka with the same id is edited; if none
        /// is found nothing opens. Changes are updated and saved only when the dialog returns true.
        /// </summary>
        private void EditJudoka()
        {
            DialogControleur DC = DialogControleur.DC;
            if (_currentJudoka.id <= 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka j = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            if( j != null)
            {
                EditionJudoka e = new EditionJudoka( j );
                if (e.ShowDialog() == true)
                {
                    AppPesee.noyau.OutilsInscription.UpdateJudoka(e.Judoka);
                    DialogControleur.DC.SaveInscription(e.Judoka);
                }
            }
        }

        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the row's vue_judoka.
            if ((sender as Button).Tag as KernelImpl.Noyau.Participants.vue_judoka == null)
            {
                return;
            }
            _currentJudoka = (sender as Button).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            EditJudoka();
        }

        /// <summary>
        /// The grid takes the window height minus 100 and minus the second row, but never less than
        /// 300. For example, 800 and 120 give 580, while 350 and 120 give 300.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var parent = GridView1.Parent.ParentOfType<Window>();
            double windowHeight = parent.ActualHeight;
            double ligne2height = Ligne2.ActualHeight;
            double newHeight = windowHeight - (100 + ligne2height);
            GridView1.Height = Math.Max(newHeight, 300);
        }

        /// <summary>
        /// Opens the server search dialog as a modal window.
        /// </summary>
        private void BoutonFindServer_Click_1(object sender, System.EventArgs e)
        {
            RechercheServer editJudoka = new RechercheServer();
            editJudoka.ShowDialog();
        }

        private void ButImport_Click_1(object sender, System.EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;
                // The file is opened read-only, and both a parse failure and a missing element end
                // with the same alert before anything is imported.
                using (FileStream a = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    XDocument xmlDoc;
                    try
                    {
                        xmlDoc = XDocument.Load(a);
                    }
                    catch (System.Xml.XmlException)
                    {
                        LogTools.Alert("Le format de fichier est incorect !", "Imporation", "OK");
                        return;
                    }

                    // Takes the first valeur element anywhere in the document, which matches the
                    // layout that ButExport_Click_1 writes under serverjudo.
                    XElement xValeur = xmlDoc.Descendants("valeur").FirstOrDefault();
                    if (xValeur == null)
                    {
                        string mess = "Le format de fichier est incorect !";
                        string title = "Imporation";
                        LogTools.Alert(mess, title, "OK");
                        return;
                    }

                    DialogControleur.DC.Importer(xValeur);
                }
            }
        }
        private void ButExport_Click_1(object sender, EventArgs e)
        {
            // Builds the whole document before asking for a path, so cancelling the dialog simply
            // drops it.
            XDocument xmlDoc = new XDocument();
            XElement xServeur = new XElement("serverjudo");
            xmlDoc.Add(xServeur);
            XElement xValeur = new XElement("valeur");

            xServeur.Add(xValeur);
            // The export date is written as day-month-year with dashes, for example 05-03-2024.
            xValeur.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            foreach(XElement x in DialogControleur.DC.Exporter())
            {
                xValeur.Add(x);
            }
            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // Save document
                string filename = dlg.FileName;
                // FileMode.Create replaces an existing file of the same name.
                using (FileStream a = new FileStream(filename, FileMode.Create))
                {
                    xmlDoc.Save(a);
                }
            }
        }

        #region Detail GridView
        private void BoutonScanner_Click(object sender, System.EventArgs e)
        {
            // Starts the webcam scanner; the scanned string is later read from LastResultScan by
            // RechercheCompleted.
            DialogControleur.DC.Gestion_WebCam.Scanner.Start();
        }
        private void GridView1_Grouping_1(object sender, GridViewGroupingEventArgs e)
        {
            return;
        }

        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
            {
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            // The TextBox Tag holds the row's vue_judoka; a missing Tag ends the handler.
            _currentJudoka = (sender as TextBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if( _currentJudoka == null)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka judo =
                DC.ServerData.Participants.Judokas.FirstOrDefault(o=>o.id == _currentJudoka.id);
            // A comma is turned into a dot and the text is parsed with the invariant culture, so
            // both 72,5 and 72.5 are read as 72.5.
            string str = (sender as TextBox ).Text.ToString().Replace(",",".");
            double poidsMesure = 0;
            if (!Double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out poidsMesure))
            {
                // Text that is not a number marks the binding invalid with a message and keeps the
                // old weight; a valid number clears any earlier error.
                BindingExpression bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), bindingExpression);
                    validationError.ErrorContent = "Ce n'est pas un poids valide.";
                    Validation.MarkInvalid(bindingExpression, validationError);
                    return;
                }
            }
            else
            {
                BindingExpression bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    Validation.ClearInvalid(bindingExpression);
                }
            }
            // Cuts the weight to one decimal and turns it into an integer in thousandths. For
            // example, 72.58 gives 725.8, truncated to 725, so 72.5 and then 72500. This is
            // compared with the stored poidsMesure.
            poidsMesure = Math.Truncate(poidsMesure * 10) / 10;
            int mesure = (int)(poidsMesure * 1000);
            if (_currentJudoka.poidsMesure == mesure)
            {
                return; // pas de changement
            }
            // calcul de l'epreuve
            noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                _currentJudoka)
            {
                poids = (float) poidsMesure,
            };
            // The new weight goes in through the struct built from the view, and the event is
            // computed on the matching Judoka. A return code of 5 leads to HorsPoids on the view
            // before the update and save.
            int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
            if (rc == 5)
            {
                AppPesee.noyau.OutilsInscription.HorsPoids(_currentJudoka);
            }
            noyau.OutilsInscription.UpdateJudoka(judo);
            DialogControleur.DC.SaveInscription(judo);
            // Recomputes the grid's aggregate rows so counts reflect the new weight.
            GridView1.CalculateAggregates();
        }
        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox))
            {
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as CheckBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            // Returns when the checkbox already matches the stored presence, so a click that
            // changes nothing does not save.
            if (_currentJudoka == null || _currentJudoka.present == (sender as CheckBox).IsChecked.Value)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka judo =
                DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                _currentJudoka)
            {
                present = (sender as CheckBox).IsChecked.Value,
            };
            int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
            if (rc == 5)
            {
                AppPesee.noyau.OutilsInscription.HorsPoids(_currentJudoka);
            }
            noyau.OutilsInscription.UpdateJudoka(judo);
            DialogControleur.DC.SaveInscription(judo);
            GridView1.CalculateAggregates();
        }

        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
            {
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka judo =
                DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox cb = (sender as RadComboBox);
            // The selected position is used directly as the observation code; -1, meaning no
            // selection, or an unchanged value is ignored.
            int observation = cb.SelectedIndex;
            if (observation < 0 || observation == _currentJudoka.observation)
            {
                return;
            }
            // calcul de l'epreuve
            noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                _currentJudoka) {
                    observation = observation,
                };
            int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
            if (rc == 5)
            {
                AppPesee.noyau.OutilsInscription.HorsPoids(_currentJudoka);
            }
            noyau.OutilsInscription.UpdateJudoka(judo);
            DialogControleur.DC.SaveInscription(judo);
        }

        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
            {
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka judo =
                DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox cb = (sender as RadComboBox);
            // A selection that is not a Ceintures marks the combo invalid and stops; a valid one
            // clears any earlier error.
            Ceintures grade = cb.SelectedItem as Ceintures;
            if (grade == null)
            {
                BindingExpression bindingExpression = (sender as RadComboBox).GetBindingExpression(RadComboBox.SelectedValueProperty);
                if (bindingExpression != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), bindingExpression);
                    validationError.ErrorContent = "Ce n'est pas une ceinture valide.";
                    Validation.MarkInvalid(bindingExpression, validationError);
                }
                return;
            }
            else
            {
                BindingExpression bindingExpression = (sender as RadComboBox).GetBindingExpression(RadComboBox.SelectedValueProperty);
                if (bindingExpression != null)
                {
                    Validation.ClearInvalid(bindingExpression);
                }
            }
            if (grade == null || grade.id == _currentJudoka.ceinture)
            {
                return;
            }
            // Grades from Grade1D_ID upward are refused with an alert, and the combo goes back to
            // the judoka's current grade so nothing is saved.
            if (grade.id >= OutilsTools.Grade1D_ID)
            {
                string mess = "Ce grade doit être modifié par la FRANCE JUDO !";
                string title = "Opération Impossible";
                LogTools.Alert(mess, title, "OK");
                cb.SelectedItem = DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == _currentJudoka.ceinture);
            }
            else
            {
                // The new grade is written on the Judoka itself before the struct is built from
                // the view, which still holds the old ceinture.
                judo.ceinture = grade.id;
                // calcul de l'epreuve
                noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                    _currentJudoka);
                int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
                if (rc == 5)
                {
                    AppPesee.noyau.OutilsInscription.HorsPoids(_currentJudoka);
                }
                noyau.OutilsInscription.UpdateJudoka(judo);
                DialogControleur.DC.SaveInscription(judo);
            }
        }
        private void Equipe_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
            {
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !string.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                noyau.OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka judo =
                DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox cb = (sender as RadComboBox);
            Equipe equipe = cb.SelectedItem as Equipe;
            // Nothing happens when the combo holds no Equipe or the same team as the judoka.
            if (equipe == null || judo.equipe == equipe.id)
            {
                return;
            }
            // Id -1 is the entry that creates a new team. If the dialog is cancelled, the cell
            // shows the judoka's team again and nothing changes.
            if(equipe.id == -1)
            {
                EditEquipe edit = new EditEquipe(null, _currentJudoka);
                edit.ShowDialog();
                if (edit.DialogResult == true)
                {
                    equipe = edit.equipe;
                }
                else
                {
                    cb.SelectedValue = judo.equipe;
                    return;
                }
            }
            // The team is written on the Judoka before the event is computed and saved, then the
            // aggregates are refreshed so the team groups update.
            judo.equipe = equipe.id;
            // calcul de l'epreuve
            noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                _currentJudoka);
            int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
            if (rc == 5)
            {
                AppPesee.noyau.OutilsInscription.HorsPoids(_currentJudoka);
            }
            noyau.OutilsInscription.UpdateJudoka(judo);
            DialogControleur.DC.SaveInscription(judo);
            GridView1.CalculateAggregates();
        }

        /// <summary>
        /// Only the combo named Equipe receives the team list, and only if it has none, so a combo
        /// that already holds items keeps its list when a row is reloaded.
        /// </summary>
        private void Equipe_Loaded(object sender, RoutedEventArgs e)
        {
            RadComboBox cb = (RadComboBox)sender;
            if (cb.Name == "Equipe" && cb.ItemsSource == null)
            {
                cb.ItemsSource = _sourceEquipe;
            }
        }
#endregion
        #region Tri sur le gridview
        /// <summary>
        /// Each header handler passes a property name and the direction for its first click;
        /// clicking the same header again flips the direction in OrderGridView.
        /// </summary>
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

            // Observation, present, club, committee, league and points start descending, while the
            // other columns start ascending.
            OrderGridView("observation", ListSortDirection.Descending, true);
        }
        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e)
        {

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
        private void OrderByPoints_MouseUp(object sender, MouseButtonEventArgs e)
        {

            OrderGridView("points", ListSortDirection.Descending, true);
        }
        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {

            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
        /// <summary>
        /// Sets presence on every row currently in _source, so only the filtered or searched
        /// judokas, not all of them.
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            RadBusyIndicator1.IsIndeterminate = true;
            RadBusyIndicator1.BusyContent = "Mise à jour ...";
            RadBusyIndicator1.IsBusy = true;
            bool has = (sender as CheckBox).IsChecked.Value;
            List<KernelImpl.Noyau.Participants.Judoka> listJudoka = new List<KernelImpl.Noyau.Participants.Judoka>();
            foreach (KernelImpl.Noyau.Participants.vue_judoka vj in _source)
            {
                // App.DoEvents lets the busy indicator repaint during the loop, which runs on the
                // UI thread.
                App.DoEvents();
                DialogControleur DC = DialogControleur.DC;
                KernelImpl.Noyau.Participants.Judoka judo =
                    DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == vj.id);
                noyau.OutilsInscription.SetInscriptionStruct jstr = new noyau.OutilsInscription.SetInscriptionStruct(
                    vj)
                {
                    present = has,
                };
                int rc = noyau.OutilsInscription.SetEpreuveJudoka(jstr, judo);
                // Each judoka is saved one at a time, but the update runs once for the whole list
                // after the loop. Unlike the per-row handlers, this loop neither creates remote
                // judokas nor calls HorsPoids.
                DialogControleur.DC.SaveInscription(judo);
                listJudoka.Add(judo);
            }
            noyau.OutilsInscription.UpdateJudokas(listJudoka);
            GridView1.CalculateAggregates();
            RadBusyIndicator1.IsBusy = false;
        }
        /// <summary>
        /// With change true and the same column, only the direction flips; otherwise the column and
        /// its given direction are stored. The view always sorts by poidsMin ascending first, then
        /// the chosen column, then nom ascending as a tie-break.
        /// </summary>
        void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            if (_sortBy == by & change)
            {
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }
            ICollectionView view = CollectionViewSource.GetDefaultView(_source);
            if (view != null && view.CanSort)
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription("poidsMin", ListSortDirection.Ascending));
                view.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                view.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                // The header arrows follow the same rule: the chosen column shows its direction,
                // nom shows ascending when it is not the chosen column, and every other column
                // shows none.
                foreach (var c in GridView1.Columns)
                {
                    if (c.UniqueName == by)
                    {
                        c.SortingState = _sortDirection == ListSortDirection.Ascending ?
                            SortingState.Ascending : SortingState.Descending;
                        continue;
                    }
                    if (c.UniqueName == "nom")
                    {
                        c.SortingState = SortingState.Ascending;
                        continue;
                    }
                    c.SortingState = SortingState.None;
                }
            }

            // The sorted view becomes the grid source, and the team grouping is cleared and added
            // again so exactly one Equipe group descriptor remains.
            GridView1.ItemsSource = view;
            GridView1.GroupDescriptors.Clear();
            this.GridView1.GroupDescriptors.Add(
            new GroupDescriptor<KernelImpl.Noyau.Participants.vue_judoka, int, string>()
            {
                GroupingExpression = i => i.equipe,
                DisplayContent = "Equipe",
                SortDirection = ListSortDirection.Ascending
            });
        }
        #endregion
        // interface
        public Window MainWindow
        {
            // The window itself is returned as the ICommissaireWindow main window.
            get { return this; }
        }
        public RadBusyIndicator RadBusyIndicator1
        {
            // These properties expose the window's Equ_-prefixed controls under the names
            // ICommissaireWindow uses.
            get { return Equ_RadBusyIndicator1; }
        }
        public RadGridView GridView1
        {
            get { return Equ_GridView1; }
        }
        public TextBox TBNumLicence1
        {
            get { return TBNumLicence; }
        }
        public RadComboBox ComboCompétition
        {
            get { return Equ_ComboCompétition; }
        }
        public RadComboBox ComboCateAge
        {
            get { return Equ_ComboCateAge; }
        }
        public RadComboBox ComboEpreuve
        {
            get { return Equ_ComboEpreuve; }
        }
        public void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            LogTools.EnregistreLog();
        }
        /// <summary>
        /// Same start-or-cancel toggle as the search button; InitCommand binds it to the Enter key.
        /// </summary>
        public void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            // en cours de recherche
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
                return;
            }
            DialogControleur DC = DialogControleur.DC;
            Rechercher(DC, TBNumLicence.Text);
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
                // Marking the key as handled stops later KeyUp handlers from acting on the same
                // key.
                e.Handled = true;
            }
        }

        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if(!(sender is TextBox))
            {
                return;
            }
            (sender as TextBox).SelectAll();
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
                // Closing this window closes the scale, stops the scanner for good and shuts down
                // the whole application.
                DialogControleur.DC.Gestion_Pesee.Pesee.Close();
            DialogControleur.DC.Gestion_WebCam.Scanner.FinalStop();
                Application.Current.Shutdown();
        }

        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            DialogParameters d = new DialogParameters()
            {
                OkButtonContent = "Oui",
                CancelButtonContent = "Non",
                Content = "Voulez-vous vraiment fermer l'application ?",
            };
            d.Header = "Fermeture de l'application";
            ConfirmWindow cw = new ConfirmWindow(d);
            cw.ShowDialog();
            // Only an explicit No cancels the closing; a confirm dialog closed with no result lets
            // the window close.
            if (cw.DialogResult.HasValue && !cw.DialogResult.Value)
            {
                e.Cancel = true;
            }
        }

        private void BoutonLoadOld_Click_1(object sender, RoutedEventArgs e)
        {
            // The old data is checked again, since the button's visibility was set only when the
            // window opened.
            if (!FileTools.ExistOldData())
            {
                return;
            }
            FileTools.LoadOldData();
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current scale is closed before configuring, and the new one is used only on OK;
            // on cancel the current one is opened again. The indicators are bound again because
            // they point at the old object.
            DialogControleur.DC.Gestion_Pesee.Pesee.Close();
            ParametragePesee win = new ParametragePesee();
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                // The scale object from the dialog replaces the current one, so the three
                // indicators must be given it as their DataContext.
                DialogControleur.DC.Gestion_Pesee.Pesee = win.Pesee;
                numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            }
            else
            {
                DialogControleur.DC.Gestion_Pesee.Pesee.Open();
            }

        }
        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the click; a double-click outside any row, such as on a header,
            // does nothing.
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            var row = fe.ParentOfType<GridViewRow>();
            if (row != null)
            {
                DialogControleur DC = DialogControleur.DC;
                _currentJudoka = (row as RadRowItem).Item as KernelImpl.Noyau.Participants.vue_judoka;
                EditJudoka();
            }
        }
    }
}
