/*
 * Lists the judokas of the loaded competition in a Telerik grid and lets the user filter, search,
 * sort and edit them in place, import and export data, set up the scale and start the QR scanner.
 * The data comes from DialogControleur.DC.ServerData.Participants.Judokas. BindJudoka turns each
 * Judoka into a vue_judoka row in _source, and OrderGridView wraps _source in a sorted default
 * view that becomes the grid's ItemsSource. The inline edit handlers all follow one path: take the
 * row from the control's Tag into _currentJudoka, look up the matching Judoka by id, call
 * OutilsInscription.SetEpreuveJudoka, then UpdateJudoka, then SaveInscription. Searches run on
 * WorkerRecherche. When a search is cancelled, RechercheCompleted starts a new one with the
 * current text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Tools.Outils;
using AppPesee.noyau;
using KernelImpl.Noyau.Organisation;
using System.Windows;
using KernelImpl.Noyau.Categories;
using Telerik.Windows.Controls.GridView;
using System.Windows.Input;
using AppPesee.Controles;
using Tools.Windows;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Windows.Controls;
using AppPesee.IHM;
using System.Windows.Data;
using Rectangle = System.Windows.Shapes.Rectangle;


namespace AppPesee.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour IndividuelleWindow.xaml
    /// </summary>
    public partial class IndividuelleWindow : Window, ICommissaireWindow
    {
        /// <summary>
        /// List from judoka
        /// </summary>
        public ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka> ItemsSource
        {
            // Stores the list and sorts it again by the current _sortBy and _sortDirection.
            // Passing false as the last argument keeps that key and direction as they are.
            set
            {
                _source = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
            get
            {
                return _source;
            }
        }
        /// <summary>
        /// List from équipe
        /// </summary>
        public ObservableCollection<KernelImpl.Noyau.Participants.Equipe> ItemsSourceEquipe
        {
            // The sort call works on the judoka rows in _source, so the team list is only stored
            // here.
            set
            {
                _sourceEquipe = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
            get
            {
                return _sourceEquipe;
            }
        }

        /// <summary>
        /// The row the latest user action points at. Every handler sets it before calling
        /// EditJudoka, which reads it without a null check.
        /// </summary>
        KernelImpl.Noyau.Participants.vue_judoka _currentJudoka = null;

        /// <summary>
        /// Construction
        /// </summary>
        public IndividuelleWindow()
        {
            // Must run first, because the named XAML controls used below are created here.
            InitializeComponent();

            // This window is passed to Outils.InitDialogControleur before DialogControleur.DC is
            // read below.
            Outils.InitDialogControleur(this);
            NetworkConnecte.DataContext = (DialogControleur.DC);
            NetworkNonConnecte.DataContext = (DialogControleur.DC);

            // init binding
            DialogControleur dcIndiv = DialogControleur.DC;
            // Fills the grid with every registered judoka, going through DialogControleur.CS.
            DialogControleur.CS.BindJudoka(dcIndiv.ServerData.Participants.Judokas);

            //init background worker
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            // Cancellation must be supported, because the search buttons cancel a running search
            // and RechercheCompleted then starts it again.
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRecherche.RechercheWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            //init background for import
            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            // The import cannot be cancelled, and both its work and its completion are handled in
            // OutilsRecherche.
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += OutilsRecherche.ImportWork;
            WorkerImport.RunWorkerCompleted += OutilsRecherche.ImportCompleted;

            //Init old data menu

            numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            // These three controls are bound to the current Pesee object itself, so
            // BoutonPesee_Click has to set them again when that object is replaced.
            RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;

            // The button for loading old data is shown only when old data exists at the moment the
            // window is built.
            if (Tools.FileTools.ExistOldData())
            {
                BoutonLoadOld.Visibility = Visibility.Visible;

            }
            else
            {
                BoutonLoadOld.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// background worker for search
        /// </summary>
        private BackgroundWorker WorkerRecherche = null;
        /// <summary>
        /// background worker for import
        /// </summary>
        private BackgroundWorker WorkerImport = null;
        /// <summary>
        /// The same collection instance is kept for the whole life of the window. BindJudoka clears
        /// and refills it, so the default view built on it in OrderGridView is always built on this
        /// instance.
        /// </summary>
        private ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka> _source = new ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka>();

        /// <summary>
        /// Stays null until ItemsSourceEquipe is set.
        /// </summary>
        private ObservableCollection<KernelImpl.Noyau.Participants.Equipe> _sourceEquipe = null;
        /// <summary>
        /// Récupération de la licence
        /// </summary>
        public System.Windows.Controls.TextBox TBNumLicence1
        {
            // Gives code outside the window access to the licence text box declared in XAML.
            get { return TBNumLicence; }
        }
        /// <summary>
        /// the grille view controle
        /// </summary>

        public Telerik.Windows.Controls.RadGridView GridView1
        {
            get { return Ind_GridView1; }
        }

        /// <summary>
        /// Competition selected Box
        /// </summary>
        public Telerik.Windows.Controls.RadComboBox ComboCompétition
        {
            get { return Ind_ComboCompétition; }
        }

        /// <summary>
        /// Categorie Box
        /// </summary>
        public RadComboBox ComboCateAge
        {
            get { return Ind_ComboCateAge; }
        }
        /// <summary>
        /// Epreuve Box
        /// </summary>
        public RadComboBox ComboEpreuve
        {
            get { return Ind_ComboEpreuve; }
        }

        /// <summary>
        /// The sort key starts as "nom" ascending and is changed only by OrderGridView.
        /// </summary>
        private string _sortBy = "nom";

        private System.ComponentModel.ListSortDirection _sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// le MainWindow
        /// </summary>
        public Window MainWindow
        {
            // Returns this window itself.
            get { return this; }
        }

        public RadBusyIndicator RadBusyIndicator1 { get => Ind_RadBusyIndicator1; }




        /*
         * Section controle
         */

        public void BindJudoka(IList<KernelImpl.Noyau.Participants.Judoka> judokas)
        {
            // Clears and refills _source instead of replacing it. An empty input list leaves the
            // grid empty.
            _source.Clear();
            foreach (KernelImpl.Noyau.Participants.Judoka j in judokas)
            {
                _source.Add(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j, DialogControleur.DC.ServerData));
            }
            // Assigning the property runs OrderGridView, so the new rows appear sorted by the
            // current key.
            ItemsSource = _source;
            // The payment status column is shown only when the loaded competition has estPayante
            // set.
            columnStatutPaiement.IsVisible = DialogControleur.DC.ServerData.competition.estPayante;
        }
        /// <summary>
        /// filtre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // A null selection, or a sex index of -1, puts no constraint on that criterion.
            Competition competition = ComboCompétition.SelectedItem as Competition;
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            int sexe = Ind_ComboSexe.SelectedIndex;
            Epreuve epreuve = ComboEpreuve.SelectedItem as Epreuve;
            // recherche
            DialogControleur dc = DialogControleur.DC;

            // Each active criterion requires the judoka to have an event (Outils.getEpreuve not
            // null) whose field matches. A judoka with no event is kept only when all four
            // criteria are unset. For example, competition id 3 with sex index 1 keeps only
            // judokas whose event has competition 3 and sexe 1, ordered by nom.
            List<KernelImpl.Noyau.Participants.Judoka> judokas = dc.ServerData.Participants.Judokas.Where(o => (competition == null || (Outils.getEpreuve(o) != null && Outils.getEpreuve(o).competition == competition.id)) &&
                (cateAge == null || (Outils.getEpreuve(o) != null && Outils.getEpreuve(o).categorieAge == cateAge.id)) &&
                (sexe == -1 || (Outils.getEpreuve(o) != null && Outils.getEpreuve(o).sexe == sexe)) &&
                (epreuve == null || (Outils.getEpreuve(o) != null && Outils.getEpreuve(o).id == epreuve.id))).OrderBy(o => o.nom).ToList();

            DialogControleur.CS.BindJudoka(judokas);

        }
        /// <summary>
        /// Clear filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting SelectedItem to null also sets the sex box's SelectedIndex to -1, which the
            // filter treats as no constraint.
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            Ind_ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            // recherche
            DialogControleur dc = DialogControleur.DC;
            // Shows the full list again, without any filter.
            DialogControleur.CS.BindJudoka(dc.ServerData.Participants.Judokas);
        }

        /// <summary>
        /// import judoka
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Importejudoka_Click(object sender, RoutedEventArgs e)
        {
            // Opens a dialog to choose an XML file of judokas.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Default file extension 
            dlg.DefaultExt = ".xml";
            // Filter files by extension 
            dlg.Filter = "Fichier de judoka (.xml)|*.xml";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // The worker receives the chosen path inside a one-element object array. If the dialog
            // is cancelled, the busy indicator is only switched off.
            if (result == true)
            {
                WorkerImport.RunWorkerAsync(new object[] { dlg.FileName });
            }
            else
                RadBusyIndicator1.IsBusy = false;
        }
        /// <summary>
        /// Remove judokas to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
            // The removal itself is done by OutilsRecherche.RemoveListJudoka.
            OutilsRecherche.RemoveListJudoka();
        }
        /// <summary>
        /// Add Judoka
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Addjudoka_Click(object sender, RoutedEventArgs e)
        {
            // Passing null opens the editor for a new judoka. Only a confirmed dialog saves it and
            // rebinds the grid.
            EditionJudoka j = new EditionJudoka(null);
            if (j.ShowDialog() == true)
            {
                OutilsInscription.UpdateJudoka(j.Judoka);
                DialogControleur.DC.SaveInscription(j.Judoka);
                GridView1.Rebind();
            }

        }
        /// <summary>
        /// search result event
        /// </summary>
        /// <param name="s"></param>
        /// <param name="args"></param>
        void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // Cancelling is how the search buttons restart a running search. BackgroundWorker
            // throws if RunWorkerAsync is called while it is busy, so the new search is started
            // here, after IsBusy has gone back to false.
            if (args.Cancelled)
            {
                // new search
                DialogControleur dc = DialogControleur.DC;
                Rechercher(dc, TBNumLicence.Text);
            }
            else
            {
                // With non-empty text and exactly one row found, the editor opens on that row. The
                // text is then cleared and an empty search runs to show the full list again. The
                // type check also fails when the first row is null.
                if (_source.Count == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() is KernelImpl.Noyau.Participants.vue_judoka)
                {
                    DialogControleur dc = DialogControleur.DC;
                    _currentJudoka = _source.FirstOrDefault();
                    EditJudoka();
                    TBNumLicence.Text = "";
                    Rechercher(dc, TBNumLicence.Text);
                    
                }
                else if (_source.Count == 0 && DialogControleur.DC.Gestion_WebCam.LastResultScan != null)
                {
                    // The last QR scan is split on ';'. Fields 0, 2 and 3 are used for the licence
                    // and the names, so the scan must have at least four fields.
                    string[] QrcodeProperty = DialogControleur.DC.Gestion_WebCam.LastResultScan.Split(';');
                    string licjudoka = QrcodeProperty[0];
                    string nomcourt = QrcodeProperty[2];
                    string prenom = QrcodeProperty[3];
                    ConfirmWindow wd = new ConfirmWindow(new DialogParameters()
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Aucun judoka avec la licence " + licjudoka + " n'est inscrit.\n" + "Voulez-vous incrire " + nomcourt + " " + prenom + " ?",
                        Header = "Ajouter un judoka"
                    });
                    wd.ShowDialog();

                    // Only an explicit Yes creates the judoka. Closing the dialog any other way
                    // counts as No.
                    if (wd.DialogResult.HasValue && wd.DialogResult.Value)
                    {
                        // Sets _currentJudoka to the new or existing row, or to null when no
                        // licence is found in the scan.
                        CreateJudokaByQrCode(DialogControleur.DC.Gestion_WebCam.LastResultScan);
                        if (_currentJudoka != null)
                        {
                            EditJudoka();
                        }
                    }
                    // Clears the scan so that a later empty result does not ask about it again.
                    // The return skips the clearing further down.
                    DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
                    TBNumLicence.Text = "";
                    Rechercher(DialogControleur.DC, TBNumLicence.Text);
                    return;
                }
                // In every other case the scan is dropped too, so a scan is used at most once.
                DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
            }
        }
        /// <summary>
        /// Create a judoka with the date of a qrcode
        /// </summary>
        /// <param name="qrcode"> the qrcode</param>
        private void CreateJudokaByQrCode(string qrcode)
        {
            // Builds a Judoka from the QR scan, or reuses the registered one with the same
            // licence, and leaves its row view in _currentJudoka.
            DialogControleur dc = DialogControleur.DC;
            string licjudoka = "";
            // The licence is the text matched by OutilsTools.RegexLicence anywhere in the scan,
            // not field 0. Without a match, nothing is created and _currentJudoka is set to null.
            if (OutilsTools.RegexLicence.IsMatch(qrcode))
            {
                Match IDLic = OutilsTools.RegexLicence.Match(qrcode);
                licjudoka = IDLic.Value;
            }
            else
            {
                _currentJudoka = null;
                return;

            }
            // If a judoka with this licence is already registered, it is reused and only its row
            // view is built.
            KernelImpl.Noyau.Participants.Judoka judoka = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.licence == licjudoka);
            if (judoka == null)
            {

                // Fields used by position: 1 is the sex, 2 the last name, 3 the first name, 4 the
                // birth date in dd/MM/yyyy, and 5 the club. The scan therefore needs at least six
                // fields.
                string[] QrcodeProperty = qrcode.Split(';');
                DateTime naissance = XMLTools.LectureDate(QrcodeProperty[4], "dd/MM/yyyy");
                judoka = DialogControleur.Manager.ManagerParticipants.CreateJudoka();

                if (dc.ServerData.Categories.CAges != null)
                {
                    // Takes the first age category with anneeMin <= birth year <= anneeMax. For
                    // example, a birth year of 2010 fits a category with anneeMin 2009 and
                    // anneeMax 2010. If none fits, or no categories are loaded, the category is 0.
                    CategorieAge cAge = dc.ServerData.Categories.CAges.FirstOrDefault(o => o.anneeMax >= naissance.Year && o.anneeMin <= naissance.Year);
                    judoka.categorie = cAge != null ? cAge.id : 0;
                }
                else
                {
                    judoka.categorie = 0;
                }
                judoka.ceinture = 0;

                judoka.club = QrcodeProperty[5];

                // The weigh-in date is the moment of creation.
                judoka.datePesee = DateTime.Now;

                judoka.etat = 0;

                judoka.remoteID = "";

                judoka.licence = licjudoka;

                judoka.modeControle = 0;

                judoka.modePesee = 0;

                judoka.modification = false;

                judoka.naissance = naissance;

                // The last name is stored in upper case, and the first name goes through
                // OutilsTools.FormatPrenom.
                judoka.nom = QrcodeProperty[2].ToUpper();

                judoka.prenom = OutilsTools.FormatPrenom(QrcodeProperty[3]);
                judoka.passeport = false;
                judoka.pays = 250;
                judoka.poids = 0;
                judoka.poidsMesure = 0;
                judoka.present = false;
                // Marks the judoka as added in this application.
                judoka.ajoute = true;
                // A new judoka gets an id below every existing one, and never above -1. With a
                // minimum id of 12 it gets -1, with -3 it gets -4, and with an empty list it gets
                // 0 - 1 = -1.
                int id = dc.ServerData.Participants.Judokas.Any() ? dc.ServerData.Participants.Judokas.Min(o => o.id) : 0;
                judoka.id = id > 0 ? -1 : id - 1;
                // The sex is true only when field 1 is exactly "F".
                judoka.sexe = QrcodeProperty[1] == "F";
                // The judoka is added to the shared list before its row view is built.
                dc.ServerData.Participants.Judokas.Add(judoka);

            }
            _currentJudoka = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(judoka, dc.ServerData);
          
        }
        /// <summary>
        /// Click on rechercher licence
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle. A running search is cancelled and RechercheCompleted restarts it
            // with the current text; otherwise a search starts now.
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();

            }
            else
            {
                DialogControleur dc = DialogControleur.DC;
                Rechercher(dc, TBNumLicence.Text);
            }
        }
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The text is cleared first, so either path ends with a search on empty text.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();

            }
            else
            {
                DialogControleur dc = DialogControleur.DC;
                Rechercher(dc, TBNumLicence.Text);
            }
        }

        /// <summary>
        /// Function for search
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="text"></param>
        public void Rechercher(DialogControleur DC, string text)
        {
            // Callers must make sure the worker is idle. The connection, the text and the shared
            // _source collection go to OutilsRecherche.RechercheWork as one object array.
            WorkerRecherche.RunWorkerAsync(new object[] { DC, text, _source });
        }
        /// <summary>
        /// Edit Judoka
        /// </summary>
        private void EditJudoka()
        {
            // Requires _currentJudoka to be set.
            DialogControleur dc = DialogControleur.DC;
            
            // A row with id <= 0 and a remote id goes through OutilsInscription.CreateJudoka
            // before the lookup. The inline handlers apply this step only when the id is exactly
            // 0.
            if (_currentJudoka.id <= 0 && !String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            // If no registered judoka has this id, no editor opens and nothing changes.
            KernelImpl.Noyau.Participants.Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            if (j != null)
            {
                EditionJudoka je = new EditionJudoka(j);
                // Changes are applied and saved only when the editor returns true.
                if (je.ShowDialog() == true)
                {
                    OutilsInscription.UpdateJudoka(je.Judoka);

                    DialogControleur.DC.SaveInscription(je.Judoka);
                }
            }
            
        }
        /// <summary>
        /// Edit a judoka to click on the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is the row object, a vue_judoka; the editor is opened on it.
            if (!((sender as RadButton).Tag is KernelImpl.Noyau.Participants.vue_judoka))
                return;
            // The grid's edit button carries its row in Tag.
            _currentJudoka = (sender as RadButton).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            EditJudoka();
        }
        /// <summary>
        /// Changement de dimension de la fenêtre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid height is the window height minus 100 minus the height of Ligne2, with a
            // minimum of 300. For example, 800 - (100 + 150) gives 550, while a 400-high window
            // gives 150, which is raised to 300.
            double height = GridView1.Parent.ParentOfType<Window>().ActualHeight;
            double h2 = Ligne2.ActualHeight;
            double hg = height - (100 + h2);
            GridView1.Height = Math.Max(hg, 300);
        }
        /// <summary>
        /// Recheche du serveur
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BoutonFindServer_Click_1(object sender, EventArgs e)
        {
            // Opens the server search dialog as a modal window.
            AppPesee.IHM.Server.RechercheServer r = new Server.RechercheServer();
            r.ShowDialog();
        }
        /// <summary>
        /// Import résult
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButImport_Click_1(object sender, EventArgs e)
        {
            // Reads a saved XML file and passes its first "valeur" element to
            // DialogControleur.DC.Importer.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Default file extension 
            dlg.DefaultExt = ".xml";
            // Filter files by extension 
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string f = dlg.FileName;

                // Donne le résultat simplement
                using (System.IO.FileStream fs = new System.IO.FileStream(f, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {

                    XDocument d;
                    try
                    {
                        // A file that is not valid XML shows an alert and imports nothing.
                        d = XDocument.Load(fs);
                    }
                    catch (System.Xml.XmlException)
                    {
                        LogTools.Alert("Le format de fichier est incorect !", "Imporation", "OK");
                        return;
                    }
                    // The first "valeur" element is searched at any depth. A file without one
                    // shows the same alert.
                    XElement valeur = d.Descendants("valeur").FirstOrDefault();
                    if (valeur == null)
                    {
                        String mess = "Le format de fichier est incorect !";
                        String titre = "Imporation";
                        LogTools.Alert(mess, titre, "OK");
                        return;
                    }
                    DialogControleur.DC.Importer(valeur);
                }
            }
        }
        /// <summary>
        /// Export file with result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButExport_Click_1(object sender, EventArgs e)
        {
            // new document
            XDocument doc = new XDocument();
            // Builds a serverjudo root holding one valeur element, with today's date in dd-MM-yyyy
            // and the elements returned by Exporter. This is done before the save dialog, so
            // cancelling the dialog discards it.
            XElement balise = new XElement("serverjudo");

            doc.Add(balise);

            // valeur
            XElement valeur = new XElement("valeur");
            balise.Add(valeur);
            valeur.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));

            foreach (XElement v in DialogControleur.DC.Exporter())
            {
                valeur.Add(v);
            }
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Default file extension 
            dlg.DefaultExt = ".xml";
            // Filter files by extension 
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string f = dlg.FileName;

                // Donne le résultat simplement
                using (System.IO.FileStream fs = new System.IO.FileStream(f, System.IO.FileMode.Create))
                {
                    doc.Save(fs);
                }
            }
          
        }
        /// <summary>
        /// Start Scanner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BoutonScanner_Click(object sender, EventArgs e)
        {

            // Starts the scanner. RechercheCompleted reads Gestion_WebCam.LastResultScan when a
            // search returns no rows.
            DialogControleur.DC.Gestion_WebCam.Scanner.Start();
        }
        /// <summary>
        /// Group off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridView1_Grouping_1(object sender, GridViewGroupingEventArgs e)
        {
        }
        /// <summary>
        /// Saves a weight typed into a grid cell. The row comes from the text box's Tag.
        /// </summary>
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.TextBox))
                return;
            DialogControleur dc = DialogControleur.DC;
            _currentJudoka = (sender as System.Windows.Controls.TextBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null)
            {
                return;
            }

            // A row with id 0 and a remote id is first created through
            // OutilsInscription.CreateJudoka.
            if (_currentJudoka.id == 0 && !String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }

            KernelImpl.Noyau.Participants.Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            // A decimal comma is accepted by turning it into a point before an invariant-culture
            // parse. For example, "72,5" becomes "72.5".
            string value = (sender as System.Windows.Controls.TextBox).Text.ToString().Replace(",", ".");
            double p = 0;
            // Text that does not parse marks the cell's binding as invalid and stops. Valid text
            // clears any earlier error mark.
            if (!Double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out p))
            {

                BindingExpression bindingExpr = (sender as System.Windows.Controls.TextBox).GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                if (bindingExpr != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), bindingExpr);
                    validationError.ErrorContent = "Ce n'est pas un poids valide.";
                    Validation.MarkInvalid(bindingExpr, validationError);
                    return;
                }
            }
            else
            {
                BindingExpression bindingExpr = (sender as System.Windows.Controls.TextBox).GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                if (bindingExpr != null)
                {
                    Validation.ClearInvalid(bindingExpr);
                }
            }
            // Keeps one decimal by truncating and stores the result in grams. For example, 72.56
            // becomes 72.5 and then 72500. If this equals poidsMesure, nothing is saved.
            p = Math.Truncate(p * 10) / 10;
            int n = (int)(p * 1000);
            if (_currentJudoka.poidsMesure == n)
            {
                return;

            }
            // The change is applied to the judoka through a SetInscriptionStruct built from the
            // row. A result of 5 also calls OutilsInscription.HorsPoids before the update and the
            // save.
            OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            struc.poids = (float)p;

            int result = OutilsInscription.SetEpreuveJudoka(struc, j);
            if (result == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }
            OutilsInscription.UpdateJudoka(j);
            DialogControleur.DC.SaveInscription(j);
            // Recomputes the grid's aggregate values after the change.
            GridView1.CalculateAggregates();
        }

        /// <summary>
        /// Saves a change of presence. Nothing happens if the row is missing or the box already
        /// matches the stored state.
        /// </summary>
        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox))
                return;
            DialogControleur dc = DialogControleur.DC;
            _currentJudoka = (sender as System.Windows.Controls.CheckBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null || _currentJudoka.present == (sender as CheckBox).IsChecked.Value)
            {

                return;
            }
            if (_currentJudoka.id == 0 && !String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            // A judoka with no event (idepreuve 0) gets the full editor instead of a presence
            // change.
            if (_currentJudoka.idepreuve == 0)
            {
                EditionJudoka je = new EditionJudoka(j);
                if (je.ShowDialog() == true)
                {
                    OutilsInscription.UpdateJudoka(je.Judoka);
                    DialogControleur.DC.SaveInscription(je.Judoka);
                    GridView1.CalculateAggregates();
                }
                return;
            }
            OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            // The new presence comes from the box's IsChecked value.
            struc.present = (sender as CheckBox).IsChecked.Value;

            int result = OutilsInscription.SetEpreuveJudoka(struc, j);
            if (result == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }
            OutilsInscription.UpdateJudoka(j);
            DialogControleur.DC.SaveInscription(j);
            GridView1.CalculateAggregates();

        }

        /// <summary>
        /// Saves an observation change. The combo's SelectedIndex is used directly as the
        /// observation value.
        /// </summary>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            DialogControleur dc = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;

            if (_currentJudoka == null)
            {
                return;
            }

            if (_currentJudoka.id == 0 && !String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox comboBox = (RadComboBox)sender;
            int selected = comboBox.SelectedIndex;
            // No selection (-1), or the same value as the row, leaves everything unchanged.
            if (selected == -1)
            {
                return;

            }
            if (selected == _currentJudoka.observation)
                return;

            OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            struc.observation = selected;

            int result = OutilsInscription.SetEpreuveJudoka(struc, j);
            if (result == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }
            OutilsInscription.UpdateJudoka(j);
            DialogControleur.DC.SaveInscription(j);
        }

        /// <summary>
        /// Saves a grade change. The row comes from the combo's Tag.
        /// </summary>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            DialogControleur dc = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as KernelImpl.Noyau.Participants.vue_judoka;
            if (_currentJudoka == null)
            {
                return;
            }
            if (_currentJudoka.id == 0 && !String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            KernelImpl.Noyau.Participants.Judoka j = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox comboBox = (RadComboBox)sender;
            Ceintures c = comboBox.SelectedItem as Ceintures;
            // A selection that is not a Ceintures marks the binding as invalid. A valid one clears
            // any earlier mark.
            if (c == null)
            {
                BindingExpression bindingExpr = (sender as RadComboBox).GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty);
                if (bindingExpr != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), bindingExpr);
                    validationError.ErrorContent = "Ce n'est pas une ceinture valide.";
                    Validation.MarkInvalid(bindingExpr, validationError);
                    return;
                }
            }
            else
            {
                BindingExpression bindingExpr = (sender as RadComboBox).GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty);
                if (bindingExpr != null)
                {
                    Validation.ClearInvalid(bindingExpr);
                }
            }

            // Stops when there is no valid grade or the grade has not changed.
            if ((c == null) || c.id == _currentJudoka.ceinture)
            {
                return;
            }

            // Grades whose id is OutilsTools.Grade1D_ID or higher cannot be set here. An alert is
            // shown and the combo goes back to the stored grade.
            if (c.id >= OutilsTools.Grade1D_ID)
            {
                String mess = "Ce grade doit être modifié par la FRANCE JUDO !";
                String titre = "Opération Impossible";
                LogTools.Alert(mess, titre, "OK");
                comboBox.SelectedItem = dc.ServerData.Categories.Grades.FirstOrDefault(o => o.id == _currentJudoka.ceinture);

            }
            else
            {
                // The grade is written to the Judoka first, so that SetEpreuveJudoka and the save
                // both see it.
                j.ceinture = c.id;
                OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(_currentJudoka);


                int result = OutilsInscription.SetEpreuveJudoka(struc, j);
                if (result == 5)
                {
                    OutilsInscription.HorsPoids(_currentJudoka);
                }
                OutilsInscription.UpdateJudoka(j);
                DialogControleur.DC.SaveInscription(j);
            }
        }



        /// <summary>
        /// Charge les anciennes donnée !! attention fichier maintien
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BoutonLoadOld_Click_1(object sender, RoutedEventArgs e)
        {
            // Checks again at click time, since the button's visibility was decided only when the
            // window was built.
            if (Tools.FileTools.ExistOldData())
            {
                Tools.FileTools.LoadOldData();
            }

        }

        /// <summary>
        /// Lancement fenêtre de pesée
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The scale connection is closed before the settings dialog so the new settings can
            // open it again; on cancel it is opened again.
            DialogControleur.DC.Gestion_Pesee.Pesee.Close();
           
            ParametragePesee p = new ParametragePesee();
            p.ShowDialog();
            if (p.DialogResult == true)
            {
                // On OK, the new scale object replaces the old one and the three indicators are
                // bound to it again.
                DialogControleur.DC.Gestion_Pesee.Pesee = p.Pesee;
                numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            }
            else
            {
                DialogControleur.DC.Gestion_Pesee.Pesee.Open();
            }
        }

        private void GridView1_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DialogControleur dc = DialogControleur.DC;
            var originalSource = e.OriginalSource as FrameworkElement;
            var r = originalSource.ParentOfType<GridViewRow>();
            // check gridviewrow existence to avoid clicking empty place in gridview
            if (r != null)
            {
                // Each grid row's Item is a vue_judoka.
                _currentJudoka = (KernelImpl.Noyau.Participants.vue_judoka)r.Item;
                EditJudoka();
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
                // Marks the key as handled after moving focus, so no other handler processes it.
                // Enter moves down, like the Down arrow.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects the whole weight when the cell gets focus, so typing replaces it.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.TextBox))
            {

                return;
            }
            Keyboard.Focus(sender as System.Windows.Controls.TextBox);
            (sender as System.Windows.Controls.TextBox).SelectAll();
        }

        /// <summary>
        /// Closing this window closes the scale connection, stops the scanner for good and shuts
        /// down the application.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            DialogControleur.DC.Gestion_Pesee.Pesee.Close();
       
            DialogControleur.DC.Gestion_WebCam.Scanner.FinalStop();
            System.Windows.Application.Current.Shutdown();

        }

        private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ConfirmWindow wd = new ConfirmWindow(new DialogParameters()
            {
                OkButtonContent = "Oui",
                CancelButtonContent = "Non",
                Content = "Voulez-vous vraiment fermer l'application ?",
                Header = "Fermeture de l'application"
            });



            wd.ShowDialog();
            // Only an explicit No cancels the closing. A dialog closed without a result lets the
            // window close.
            if (wd.DialogResult.HasValue)
            {
                bool result = wd.DialogResult.Value;
                if (!result)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Event for "Is Present" change in header
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            // Sets the presence of every row currently in _source, which may be filtered, to the
            // header box's state. Each judoka is saved as it goes, and UpdateJudokas runs once at
            // the end.
            RadBusyIndicator1.IsIndeterminate = true;
            RadBusyIndicator1.BusyContent = "Mise à jour ...";
            RadBusyIndicator1.IsBusy = true;

            bool present = (sender as CheckBox).IsChecked.Value;
            List<KernelImpl.Noyau.Participants.Judoka> judokas = new List<KernelImpl.Noyau.Participants.Judoka>();
            foreach (KernelImpl.Noyau.Participants.vue_judoka vj in _source)
            {
                // Lets the busy indicator repaint while the loop runs on the UI thread.
                App.DoEvents();
                DialogControleur dc = DialogControleur.DC;
                KernelImpl.Noyau.Participants.Judoka judoka = dc.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == vj.id);
                _currentJudoka = vj;

                OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
                struc.present = present;
                // Unlike Present_Click, rows without an event are not sent to the editor, and the
                // result is not checked for HorsPoids.
                int result = OutilsInscription.SetEpreuveJudoka(struc, judoka);
                DialogControleur.DC.SaveInscription(judoka);

                judokas.Add(judoka);
            }
            OutilsInscription.UpdateJudokas(judokas);
            GridView1.CalculateAggregates();
            RadBusyIndicator1.IsBusy = false;
        }
        ///
        /// search
        /// 
        /// <summary>
        /// start and stop search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            // Does the same start/stop as the search button, but through a command binding.
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();

            }
            else
            {
                DialogControleur dc = DialogControleur.DC;
                Rechercher(dc, TBNumLicence.Text);
            }
        }
        /// <summary>
        /// save log management
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            // Saving the log is left to LogTools.EnregistreLog.
            LogTools.EnregistreLog();
        }
        /// <summary>
        /// Order the grid view
        /// </summary>
        /// <param name="by"> field of colone</param>
        /// <param name="dir"> direction</param>
        /// <param name="change"> change direction fj</param>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            // When change is true and the same key is clicked again, the direction flips;
            // otherwise the given key and direction are used. For example, from nom ascending,
            // clicking nom gives descending, clicking poids gives poidsMesure ascending, and
            // clicking poids again gives descending.
            if (_sortBy == by && change)
            {
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;

            }
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }

            // Sorts through the default view of _source, so the collection itself keeps its order.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);

            if (view != null && view.CanSort)
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                // The secondary key is prenom when sorting by nom, and nom ascending in every
                // other case. Rows with equal keys therefore stay in name order.
                view.SortDescriptions.Add(new SortDescription(by == "nom" ? "prenom" : "nom", ListSortDirection.Ascending));
                // Sets the header arrows to match. The sorted column shows its direction, the nom
                // column shows ascending as the secondary key, and every other column shows none.
                foreach (Telerik.Windows.Controls.GridViewColumn c in GridView1.Columns)
                {
                    if (c.UniqueName == by)
                    {
                        c.SortingState = _sortDirection == ListSortDirection.Ascending ? Telerik.Windows.Controls.SortingState.Ascending :
                            Telerik.Windows.Controls.SortingState.Descending;
                    }
                    else if (c.UniqueName == "nom")
                    {
                        c.SortingState = Telerik.Windows.Controls.SortingState.Ascending;
                    }
                    else
                        c.SortingState = Telerik.Windows.Controls.SortingState.None;
                }
            }

            // The grid always shows the view, not _source itself.
            GridView1.ItemsSource = view;
        }

        private void OrderByPoids_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Each key string must match both a vue_judoka property and a column's UniqueName for
            // the sort and the header arrows to work. The first click on a column uses that
            // column's default direction, which is descending for presence, observation, club,
            // committee, league and points.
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
    }

}
