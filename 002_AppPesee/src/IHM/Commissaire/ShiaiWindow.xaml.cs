/*
 * Window where weigh-in staff list registered judokas in a Telerik grid, filter them by
 * competition, age category, sex and event, search by licence on a background worker, and edit
 * weight, points, presence, observation and belt in place, each change being saved as soon as the
 * cell loses focus. Grid rows are vue_judoka objects kept in _source and rebuilt from the Judoka
 * model list by BindJudoka. Each edit handler first stores its row in _currentJudoka, then finds
 * the matching Judoka by id and passes both to OutilsInscription before saving. OrderGridView
 * reapplies _sortBy and _sortDirection whenever the source is replaced, so a chosen sort survives
 * filtering and searching. The window also imports and exports XML backups, restarts the scale
 * connection and starts the webcam scanner, and it asks for confirmation before the application
 * closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Win32;
using System.ComponentModel;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using AppPesee.Tools;
using AppPesee.noyau;
using AppPesee.Controles;
using AppPesee.IHM.Commissaire;
using AppPesee.IHM.Server;
using Tools.Outils;
using Tools.Windows;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;

namespace AppPesee.IHM.Commissaire
{
    public partial class ShiaiWindow :  Window ,ICommissaireWindow
    {
        #region "Propriétés"
        /// <summary>
        /// Grid rows. Setting this reapplies the current sort through OrderGridView with change
        /// false, so the sort key and direction stay as they were instead of toggling.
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
        /// Setting this also calls OrderGridView with the stored sort, which acts on the view of
        /// _source.
        /// </summary>
        public ObservableCollection<Equipe> ItemsSourceEquipe
        {
            get { return _sourceEquipe; }
            set
            {
                _sourceEquipe = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }

        /// <summary>
        /// Row being worked on, shared by every handler. Each handler sets it before calling
        /// EditJudoka or OutilsInscription, which read it.
        /// </summary>
        vue_judoka _currentJudoka=null;
        /// <summary>
        /// Runs OutilsRecherche.RechercheWork; it can be cancelled, and its completion goes to
        /// RechercheCompleted.
        /// </summary>
        BackgroundWorker WorkerRecherche = null;
        /// <summary>
        /// Runs the judoka file import; it cannot be cancelled.
        /// </summary>
        BackgroundWorker WorkerImport = null;
        /// <summary>
        /// Created once and then cleared and refilled in place, so the default collection view that
        /// OrderGridView sorts stays tied to this instance.
        /// </summary>
        private ObservableCollection<vue_judoka> _source = new ObservableCollection<vue_judoka>();
        private ObservableCollection<Equipe> _sourceEquipe = null;
        /// <summary>
        /// Default sort is by name, ascending.
        /// </summary>
        private string _sortBy = "nom";
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;
        #endregion
        /// <summary>
        /// Builds the window, binds the connection and scale indicators, hands the judoka list on
        /// for display, and wires both background workers.
        /// </summary>
        public ShiaiWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            Outils.InitDialogControleur(this);


            NetworkConnecte.DataContext = DialogControleur.DC;
            NetworkNonConnecte.DataContext = DialogControleur.DC;

            DialogControleur DC = DialogControleur.DC;

            // Passes the full judoka list to DialogControleur.CS.BindJudoka, the same call the
            // filter buttons make.
            DialogControleur.CS.BindJudoka(DC.ServerData.Participants.Judokas);

            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            // The search worker gets its arguments from Rechercher as an object array of the
            // controller, the search text and _source.
            WorkerRecherche.DoWork += new DoWorkEventHandler(OutilsRecherche.RechercheWork);
            WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);


            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += new DoWorkEventHandler(OutilsRecherche.ImportWork);
            WorkerImport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OutilsRecherche.ImportCompleted);


            // Return anywhere in the window runs the StartStopRecherche command, handled by
            // CommandBinding_StartStopRecherche.
            InputBindings.Add(new KeyBinding() { Command = Tools.Command.StartStopRecherche, Key = Key.Return });

            // The three scale indicators bind to the current Pesee object; BoutonPesee_Click binds
            // them again when that object is replaced.
            numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;

            // The button for loading old data is shown only when FileTools finds such data at
            // startup.
            if (FileTools.ExistOldData())
            {
                BoutonLoadOld.Visibility = Visibility.Visible;
            }
            else
            {
                BoutonLoadOld.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Rebuilds the rows from a list of judokas, creating one vue_judoka per Judoka. An empty
        /// list leaves an empty grid.
        /// </summary>
        public void BindJudoka(IList<KernelImpl.Noyau.Participants.Judoka> judokas)
        {
            this._source.Clear();
            foreach (Judoka j in judokas)
            {
                this._source.Add(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j,DialogControleur.DC.ServerData));
            }
            // Assigning the same instance still runs the setter, which reapplies the current sort
            // to the new rows.
            this.ItemsSource = _source;
        }

        #region "Filtres"
        /// <summary>
        /// Keeps the judokas whose event matches every filter that is set. An empty combo (null
        /// item, or index -1 for sex) places no constraint. When any filter is set, a judoka with
        /// no event (getEpreuve returns null) is dropped. For example, with a competition chosen
        /// and sex index 1, only judokas whose event has that competition id and sexe 1 remain. The
        /// result is sorted by name.
        /// </summary>
        private void ButtonFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            //CompetitionFilter
            Competition competition = ComboCompétition.SelectedItem as Competition;
            // cateAgeFilter
            CategorieAge cateAge = ComboCateAge.SelectedItem as CategorieAge;
            // sexeFilter
            int sexe = shiai_ComboSexe.SelectedIndex;
            // epreuveFilter
            Epreuve epreuve = ComboEpreuve.SelectedItem as Epreuve;

            DialogControleur DC = DialogControleur.DC;
            List<Judoka> list = DC.ServerData.Participants.Judokas.Where(o => (
                (competition == null || Outils.getEpreuve(o) != null && Outils.getEpreuve(o).competition ==  competition.id) &&
                (cateAge == null || Outils.getEpreuve(o) != null && Outils.getEpreuve(o).categorieAge ==  cateAge.id) &&
                (sexe == -1 || Outils.getEpreuve(o) != null && Outils.getEpreuve(o).sexe ==  sexe) &&
                (epreuve == null || Outils.getEpreuve(o) != null && Outils.getEpreuve(o).id ==  epreuve.id)

                )).OrderBy(o => o.nom).ToList();

            // The filtered list goes through the same binding call as the full list in the
            // constructor.
            DialogControleur.CS.BindJudoka(list);

        }

        /// <summary>
        /// Empties all four filter combos and shows the full judoka list again.
        /// </summary>
        private void ButtonClearFiltrer_Click_1(object sender, RoutedEventArgs e)
        {
            ComboCompétition.SelectedItem = null;
            ComboCateAge.SelectedItem = null;
            shiai_ComboSexe.SelectedItem = null;
            ComboEpreuve.SelectedItem = null;
            DialogControleur DC = DialogControleur.DC;
            DialogControleur.CS.BindJudoka(DC.ServerData.Participants.Judokas);
        }
        #endregion
        #region  actions liées au judoka (Import / Create / Edit)
        /// <summary>
        /// Asks for a judoka XML file and hands its path to the import worker inside an object
        /// array.
        /// </summary>
        private void Importejudoka_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de judoka (.xml)|*.xml";
            if (dlg.ShowDialog()==true)
            {
                WorkerImport.RunWorkerAsync(new object[] { dlg.FileName});
            }
            else
            {
                // When the dialog is cancelled, the busy indicator is switched off in case it is
                // showing.
                RadBusyIndicator1.IsBusy = false;
            }
        }

        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
            OutilsRecherche.RemoveListJudoka();
        }
        /// <summary>
        /// Opens an empty editor for a new judoka. Only an OK result updates, saves and rebinds the
        /// grid.
        /// </summary>
        private void Addjudoka_Click(object sender, RoutedEventArgs e)
        {
            EditionJudoka dlg = new EditionJudoka(null);
            if ((dlg.ShowDialog() == true))
            {
                OutilsInscription.UpdateJudoka(dlg.Judoka);
                DialogControleur.DC.SaveInscription(dlg.Judoka);
                GridView1.Rebind();
            }
        }

        #endregion


        /// <summary>
        /// Starts the search worker. RunWorkerAsync throws if the worker is already running, so the
        /// callers check IsBusy first or call this from RechercheCompleted, when the worker has
        /// already finished.
        /// </summary>
        public void Rechercher(DialogControleur DC, string text)
        {
            WorkerRecherche.RunWorkerAsync(new object[] { DC, text, _source });
        }

        /// <summary>
        /// Runs when a search ends. A cancelled search is started again with the text now in the
        /// box, so Start/Stop during a search restarts it with the newest text. Otherwise one match
        /// with non-empty text opens that judoka's editor; no match with a stored QR scan offers to
        /// register the scanned judoka. Both branches then clear the text and search again with it
        /// empty.
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (args.Cancelled == true)
            {
                DialogControleur DC = DialogControleur.DC;
                Rechercher(DC, TBNumLicence.Text);
            }
            else
            {
                /// une seule valeur dans la liste il faut ajouter le judoka ou l'editer 
                if ((_source.Count == 1) && (TBNumLicence.Text != "") && (_source.FirstOrDefault() != null))
                {
                    DialogControleur DC = DialogControleur.DC;
                    // Exactly one row matched a typed licence, so it is edited at once and the box
                    // is reset for the next judoka.
                    _currentJudoka = _source.FirstOrDefault();
                    EditJudoka();
                    TBNumLicence.Text = "";
                       Rechercher(DC, TBNumLicence.Text);
                }
                /// pas de judoka dans la liste mais un qr code est present ajouter le judoka 
                else if ((_source.Count == 0) && (DialogControleur.DC.Gestion_WebCam.LastResultScan != null))
                {
                    // The scan is split on ';'. Field 0 is shown as the licence, field 2 as the
                    // last name and field 3 as the first name, so at least four fields are needed
                    // here.
                    string[] QrCodeResult = DialogControleur.DC.Gestion_WebCam.LastResultScan.Split(';');
                      
                            string sLic = QrCodeResult[0];
                            string sPrenom = QrCodeResult[3];
                            string sNom = QrCodeResult[2];
                            /// proposer d'ajouter le judoka scanné 
                            DialogParameters dSet = new DialogParameters();
                            dSet.OkButtonContent = "Oui";
                            dSet.CancelButtonContent = "Non";
                            dSet.Content = "Aucun judoka avec la licence " + sLic + " n'est inscrit.\n";
                            dSet.Content += "Voulez-vous incrire " + sNom + " " + sPrenom + " ?";
                            dSet.Header = "Ajouter un judoka";
                            ConfirmWindow cwSet = new ConfirmWindow(dSet);
                            cwSet.ShowDialog();
                            if (cwSet.DialogResult == true)
                            { /// crée le judoka à partir du qrcode
                                // CreateJudokaByQrCode sets _currentJudoka to null when no licence
                                // is found in the scan, and the editor is then skipped.
                                CreateJudokaByQrCode(DialogControleur.DC.Gestion_WebCam.LastResultScan);
                                if (_currentJudoka != null)
                                {
                                    EditJudoka();
                                }
                            }
                            // The scan is consumed here whatever the answer, so it is not offered
                            // again after the next search.
                            DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
                            TBNumLicence.Text = "";
                        Rechercher(DialogControleur.DC, TBNumLicence.Text);
                    
                }
                else
                {
                    // Any other outcome also discards a stored scan, so an old scan is not used
                    // for a later search.
                    DialogControleur.DC.Gestion_WebCam.LastResultScan = null;
                }
            }

        }

        /// <summary>
        /// Turns a QR scan into the current row. The licence is taken by regex from the whole
        /// string; without a match _currentJudoka becomes null. If a judoka with that licence
        /// already exists it is reused. Otherwise a new one is built from the ';' fields: 1 sex
        /// ("F" gives true), 2 last name in upper case, 3 first name, 4 birth date as dd/MM/yyyy
        /// and 5 club, so six fields are needed.
        /// </summary>
        private void CreateJudokaByQrCode(string qrcode)
        {
            DialogControleur DC = DialogControleur.DC;
            string licjudoka = "";
            if (OutilsTools.RegexLicence.IsMatch(qrcode))
            {
                Match m = OutilsTools.RegexLicence.Match(qrcode);
                licjudoka = m.Value;
            }
            else
            {
                _currentJudoka = null;
                return;
            }
            // An exact licence match means the person is already known, and no new judoka is made.
            Judoka j = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.licence ==  licjudoka);


            if (j == null)
            {
                string[] QrCodeResult = qrcode.Split(';');

                DateTime naissance = XMLTools.LectureDate(QrCodeResult[4], "dd/MM/yyyy");
                j = DialogControleur.Manager.ManagerParticipants.CreateJudoka();

                if (DC.ServerData.Categories.CAges != null)
                {
                    // Picks the first age category whose year range holds the birth year: for a
                    // birth in 2010, a category with anneeMin 2009 and anneeMax 2010 matches. With
                    // no match, or no categories at all, the category is 0.
                    CategorieAge cage = DC.ServerData.Categories.CAges.FirstOrDefault(o => o.anneeMax >= naissance.Year && ! (o.anneeMin > naissance.Year));
                    j.categorie = cage != null ? cage.id : 0;
                }
                else
                {
                    j.categorie = 0;
                }
                j.ceinture = 0; // obligatoirement 
                j.club = QrCodeResult[5];
                j.datePesee = DateTime.Now;
                j.etat = 0;
                j.remoteID = "";
                j.licence = licjudoka;
                j.modeControle = 0;
                j.modePesee = 0;
                j.modification = false;
                j.naissance = naissance;
                j.nom = QrCodeResult[2].ToUpper();
                j.prenom = OutilsTools.FormatPrenom(QrCodeResult[3]);
                j.passeport = false;
                j.pays = 250;
                j.poids = 0;
                j.poidsMesure = 0;
                j.present = false;
                // Marks the judoka as added from this window.
                j.ajoute = true;
                // A judoka created here gets a negative id so it cannot clash with ids from the
                // server. If every id is positive it gets -1; otherwise it gets one below the
                // smallest. With ids {3, 7} or none it gets -1; with {-2, 5} it gets -3.
                int id = DC.ServerData.Participants.Judokas.Any() ? DC.ServerData.Participants.Judokas.Min(o => o.id) : 0;
                j.id = (id > 0 ? -1 : id - 1);
                j.sexe = QrCodeResult[1] == "F" ? true : false;
                // The new judoka is added to the model list before the view row is made, so the id
                // lookup in EditJudoka can find it.
                DC.ServerData.Participants.Judokas.Add(j);
            }
            _currentJudoka = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j,DC.ServerData);
        }
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                DialogControleur DC = DialogControleur.DC;
                Rechercher(DC, TBNumLicence.Text );
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                DialogControleur DC = DialogControleur.DC;
                Rechercher(DC, TBNumLicence.Text);
            }
        }

        #region "Edit Judoka"
        /// <summary>
        /// Opens the editor for _currentJudoka, which must not be null. A row with id 0 or below
        /// and a remoteId is first created through OutilsInscription.CreateJudoka. The Judoka is
        /// then found by id. If there is no match nothing opens, and only an OK result updates and
        /// saves.
        /// </summary>
        private void EditJudoka()
        {
            DialogControleur DC = DialogControleur.DC;
            if (_currentJudoka.id <= 0 && ! String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id ==  _currentJudoka.id);
            if (judoka != null)
            {
                EditionJudoka dlg = new EditionJudoka(judoka);
                if (dlg.ShowDialog() == true)
                {
                    OutilsInscription.UpdateJudoka(dlg.Judoka);
                    DialogControleur.DC.SaveInscription(dlg.Judoka);
                }
            }
        }

        /// <summary>
        /// The edit button carries its row in Tag; a button without a vue_judoka there does
        /// nothing.
        /// </summary>
        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadButton ).Tag as vue_judoka == null)
                return;
            _currentJudoka = (sender as RadButton).Tag as vue_judoka;
            EditJudoka();
        }
        #endregion
        /// <summary>
        /// Fits the grid to the window: window height minus (100 + height of Ligne2), with 300 as
        /// the lower limit. A window of 800 with Ligne2 at 150 gives 550; a window of 500 gives
        /// 250, so 300 is used.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double actuelwindow = GridView1.Parent.ParentOfType<Window>().ActualHeight;
            double actuel = Ligne2.ActualHeight;
            double newval = (actuelwindow - (100 + actuel));

            GridView1.Height = Math.Max(newval, 300);
        }

        private void BoutonFindServer_Click_1(object sender, EventArgs e)
        {          
            RechercheServer dlg = new RechercheServer();
            dlg.ShowDialog();
        }
        

        /// <summary>
        /// Restores a backup. The file must be valid XML and hold a "valeur" element at any depth;
        /// the first one is passed to Importer. A parse error or a missing element shows an alert
        /// and stops, and the using block closes the stream on either return.
        /// </summary>
        private void ButImport_Click_1(object sender, EventArgs e)
        {
            // Configure open file dialog box 
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";



            // Show open file dialog box 
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                // Load document 
                string filename = dlg.FileName;
                using (FileStream fs = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    System.Xml.Linq.XDocument document;
                    try
                    {
                        document = System.Xml.Linq.XDocument.Load(fs);
                    }
                    catch (System.Xml.XmlException)
                    {
                        LogTools.Alert("Le format de fichier est incorect !", "Imporation", "OK");
                        return;
                    }
                    System.Xml.Linq.XElement valeur = document.Descendants("valeur").FirstOrDefault();
                    if (valeur == null)
                    {                        
                        string messageBoxText = "Le format de fichier est incorect !";
                        string caption = "Imporation";
                        LogTools.Alert(messageBoxText, caption, "OK");
                        return;
                    }
                    DialogControleur.DC.Importer(valeur);
                }
            }

        }

        /// <summary>
        /// Writes a backup as serverjudo/valeur, with a date attribute in dd-MM-yyyy and the
        /// elements from Exporter as children, which is the shape ButImport_Click_1 reads back. The
        /// document is built before the dialog opens and is dropped if it is cancelled.
        /// </summary>
        private void ButExport_Click_1(object sender, EventArgs e)
        {
            System.Xml.Linq.XDocument document = new System.Xml.Linq.XDocument();
            System.Xml.Linq.XElement serverjudo = new System.Xml.Linq.XElement("serverjudo");
            document.Add(serverjudo);
            System.Xml.Linq.XElement valeur = new System.Xml.Linq.XElement("valeur");
            serverjudo.Add(valeur);
            valeur.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            foreach (System.Xml.Linq.XElement xe in DialogControleur.DC.Exporter())
            {
                valeur.Add(xe);
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";



            // Show save file dialog box 
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results 
            if (result == true)
            {
                // Save document 
                string filename = dlg.FileName;
                // FileMode.Create overwrites a file that already exists.
                using (FileStream fs = new System.IO.FileStream(filename, FileMode.Create))
                {
                    document.Save(fs);
                }
            }
            
        }


        #region "Pesée et camera"
        /// <summary>
        /// Starts the webcam scanner. RechercheCompleted reads LastResultScan from the same
        /// Gestion_WebCam object.
        /// </summary>
        private void BoutonScanner_Click(object sender, EventArgs e)
        {
            DialogControleur.DC.Gestion_WebCam.Scanner.Start();
        }


        #endregion
        private void GridView1_Grouping_1(object sender, GridViewGroupingEventArgs e)
        {
        }
        #region "Edition du Grid"
        /// <summary>
        /// Saves a points edit when the cell loses focus. Text that is not an integer marks the
        /// binding invalid with a message and saves nothing. A valid entry clears the error, and an
        /// unchanged value returns early. The new points go into a SetInscriptionStruct built from
        /// the row, and SetEpreuveJudoka applies them. A result of 5 then calls HorsPoids before
        /// the judoka is updated and saved.
        /// </summary>
        private void Points_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if ((sender is TextBox) == false)
                return;
            _currentJudoka = (sender as TextBox).Tag as vue_judoka;
            int newPoints = 0;
            if (int.TryParse((sender as TextBox).Text, out newPoints) == false)
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un nombre de points valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            DialogControleur DC = DialogControleur.DC;
            int res;
            Judoka j = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            if ((_currentJudoka == null) || _currentJudoka.points == newPoints)
                return;

            OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            Struct.points = newPoints;
            res = OutilsInscription.SetEpreuveJudoka(Struct,j,null);
            if (res == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }
            OutilsInscription.UpdateJudoka(j);
            DialogControleur.DC.SaveInscription(j);
        }

        /// <summary>
        /// Saves a weight edit when the cell loses focus. A comma is read as a decimal point, and
        /// parsing uses the invariant culture, so "62,45" and "62.45" both give 62.45. The value is
        /// in kilograms and is truncated to one decimal place: 72.38 becomes 72.3. It is then
        /// converted to whole grams and compared with poidsMesure, and an unchanged weight returns
        /// without saving.
        /// </summary>
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if ((sender is TextBox) == false)
                return;
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as TextBox).Tag as vue_judoka;
      
            if (_currentJudoka == null)
                return;
            // Here only id 0 with a remoteId leads to CreateJudoka, while EditJudoka also accepts
            // negative ids.
            if (_currentJudoka.id == 0  && ! String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id ==  _currentJudoka.id);

            string str = (sender as TextBox).Text.ToString().Replace(",", ".");
            double dec = 0.00;
            int res;
            if (double.TryParse(str,System.Globalization.NumberStyles.Float ,System.Globalization.CultureInfo.InvariantCulture  ,out dec) == false)
            {
                BindingExpression be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), be);
                    validationError.ErrorContent = "Ce n'est pas un poids valide.";
                    Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                    return;
                }
            }
            else
            {
                BindingExpression be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (be != null) Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            }

            dec = Math.Truncate(dec * 10) / 10;
            int grammes = (int)(dec * 1000);
            if (_currentJudoka.poidsMesure == grammes)
                return;

            OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            Struct.poids = (float)dec;
            // A result of 5 leads to HorsPoids, as in the other edit handlers.
            res = OutilsInscription.SetEpreuveJudoka(Struct,judoka,null);
            if (res == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }
            OutilsInscription.UpdateJudoka(judoka);
            DialogControleur.DC.SaveInscription(judoka);
            // Refreshes the grid's totals, which depend on the new weight.
            GridView1.CalculateAggregates();
        }

        /// <summary>
        /// Saves a change of the present box. Clicking a box whose state already matches the row
        /// saves nothing. Otherwise the same struct, HorsPoids and save sequence as for weight
        /// runs, and the grid totals are refreshed.
        /// </summary>
        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if ((sender is CheckBox) == false)
                return;
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as CheckBox).Tag as vue_judoka;
            if (_currentJudoka == null || _currentJudoka.present == (sender as CheckBox).IsChecked.Value)
                return;


            if (_currentJudoka.id == 0 && ! String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id ==  _currentJudoka.id);

            OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            Struct.present = (sender as CheckBox).IsChecked.Value;
            int res = OutilsInscription.SetEpreuveJudoka(Struct,judoka,null);
            if (res == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }

            OutilsInscription.UpdateJudoka(judoka);
            DialogControleur.DC.SaveInscription(judoka);
            GridView1.CalculateAggregates();
        }

        /// <summary>
        /// Saves an observation. The combo's SelectedIndex is stored as the observation value; an
        /// index of -1 (nothing selected) or an unchanged value is ignored.
        /// </summary>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if ((sender is RadComboBox) == false)
                return;
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as vue_judoka;
            if (_currentJudoka == null)
                return;
            if (_currentJudoka.id == 0 && ! String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id==_currentJudoka.id);
            RadComboBox combo = (RadComboBox)sender;
            int obs = combo.SelectedIndex;
            if (obs < 0 || obs == _currentJudoka.observation)
                return;


            OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            Struct.observation = obs;
            int res = OutilsInscription.SetEpreuveJudoka(Struct,judoka,null);
            if (res == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }

            OutilsInscription.UpdateJudoka(judoka);
            DialogControleur.DC.SaveInscription(judoka);
        }

        /// <summary>
        /// Saves a belt change. A selection that is not a Ceintures marks the binding invalid. A
        /// grade whose id is Grade1D_ID or above is refused with an alert, and the combo is put
        /// back to the judoka's current belt. An accepted grade is written to the Judoka itself,
        /// while the struct is built from the row, which still holds the old belt.
        /// </summary>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if ((sender is RadComboBox) == false)
                return;
            DialogControleur DC = DialogControleur.DC;
            _currentJudoka = (sender as RadComboBox).Tag as vue_judoka;
            if (_currentJudoka == null)
                return;
            if (_currentJudoka.id == 0 && ! String.IsNullOrEmpty(_currentJudoka.remoteId))
            {
                OutilsInscription.CreateJudoka(_currentJudoka);
            }
            Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentJudoka.id);
            RadComboBox combo = (RadComboBox)sender;
            Ceintures grade = combo.SelectedItem as Ceintures;
            if (grade == null)
            {
                BindingExpression be = (sender as RadComboBox).GetBindingExpression(Selector.SelectedValueProperty);
                if (be != null)
                {
                    ValidationError validationError = new ValidationError(new ExceptionValidationRule(), be);
                    validationError.ErrorContent = "Ce n'est pas une ceinture valide.";
                    Validation.MarkInvalid((sender as RadComboBox).GetBindingExpression(Selector.SelectedValueProperty), validationError);
                }
                return;
            }
            else
            {
                BindingExpression be = (sender as RadComboBox).GetBindingExpression(Selector.SelectedValueProperty);
                if (be != null) Validation.ClearInvalid((sender as RadComboBox).GetBindingExpression(Selector.SelectedValueProperty));
            }
            if (grade == null || grade.id == _currentJudoka.ceinture)
                return;
            if (grade.id >= OutilsTools.Grade1D_ID)
            {
                string texte =  "Ce grade doit être modifié par la FEDERATION EXEMPLE !";
                string titre = "Opération Impossible";
                LogTools.Alert( texte, titre, "OK") ;
                combo.SelectedItem = DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == _currentJudoka.ceinture);
                return;
            }
            judoka.ceinture = grade.id;

            OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
            int res = OutilsInscription.SetEpreuveJudoka(Struct,judoka,null);
            if (res == 5)
            {
                OutilsInscription.HorsPoids(_currentJudoka);
            }

            OutilsInscription.UpdateJudoka(judoka);
            DialogControleur.DC.SaveInscription(judoka);
        }
        #endregion
        
        /// <summary>
        /// Checks again that old data exists before loading it, since the button's visibility was
        /// set only at startup.
        /// </summary>
        private void BoutonLoadOld_Click_1(object sender,RoutedEventArgs e)
        {
            if (FileTools.ExistOldData())
            {
                FileTools.LoadOldData();
            }
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The scale connection is closed before the settings dialog opens, and opened again
            // when the dialog is cancelled.
            DialogControleur.DC.Gestion_Pesee.Pesee.Close();
            ParametragePesee dlg = new ParametragePesee();
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                // The new scale object replaces the old one, so the three indicators are bound to
                // it again; otherwise they would keep showing the closed connection.
                DialogControleur.DC.Gestion_Pesee.Pesee = dlg.Pesee;
                numericIndicator.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
                RectNotStable.DataContext = DialogControleur.DC.Gestion_Pesee.Pesee;
            }
            else
            {
                DialogControleur.DC.Gestion_Pesee.Pesee.Open();
            }
        }

        /// <summary>
        /// Double-clicking a row opens its editor. Clicks that do not land inside a GridViewRow,
        /// such as on a header or empty space, are ignored.
        /// </summary>
        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = e.OriginalSource as FrameworkElement;
            GridViewRow item = fe.ParentOfType<GridViewRow>();
            if (item != null)
            {
                DialogControleur DC = DialogControleur.DC;
                _currentJudoka = (vue_judoka)item.Item;
                EditJudoka();
            }
        }

        /// <summary>
        /// Flèches haut et bas, ou Entrée : passe à la même cellule de la ligne voisine ; la cellule
        /// quittée s'enregistre en perdant le focus.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves down just as Down does, since only Up maps to the upward direction.
            // Handled stops the key from going on to other handlers.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects the whole weight text on focus, so a typed value replaces the old one.
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if ((sender is TextBox) == false)
                return;
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Closes the scale connection and stops the scanner before shutting the application down,
        /// so closing this window ends the program.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            DialogControleur.DC.Gestion_Pesee.Pesee.Close();
            DialogControleur.DC.Gestion_WebCam.Scanner.FinalStop();
            App.Current.Shutdown();
        }

        /// <summary>
        /// Asks before closing; only a false result from the confirmation box cancels the close.
        /// </summary>
        private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogParameters dSet = new DialogParameters();
            dSet.OkButtonContent = "Oui";
            dSet.CancelButtonContent = "Non";
            dSet.Content = "Voulez-vous vraiment fermer l'application ?";
            dSet.Header = "Fermeture de l'application";
            ConfirmWindow cwSet = new ConfirmWindow(dSet);
            cwSet.ShowDialog();
            if (cwSet.DialogResult == false)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sets every row in _source, that is the list now shown, to present or absent from the
        /// header box. Each judoka is saved one by one, and then all of them are passed to
        /// UpdateJudokas in a single call.
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            RadBusyIndicator1.IsIndeterminate = true;
            RadBusyIndicator1.BusyContent = "Mise à jour ...";
            RadBusyIndicator1.IsBusy = true;
            bool cbpresent = (sender as CheckBox).IsChecked.Value;
            List<Judoka> lj = new List<Judoka>();
            foreach (vue_judoka vj in _source)
            {
              
                    // Lets the UI handle pending messages so the busy indicator can draw during a
                    // long loop.
                    App.DoEvents();
                    DialogControleur DC = DialogControleur.DC;
                    Judoka judoka = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id ==  vj.id);
                    _currentJudoka = vj;
                    OutilsInscription.SetInscriptionStruct Struct = new OutilsInscription.SetInscriptionStruct(_currentJudoka);
                    Struct.present = cbpresent;
                    // non, hors poids on continue
                    int res = OutilsInscription.SetEpreuveJudoka(Struct,judoka,null);

                    DialogControleur.DC.SaveInscription(judoka);
                    lj.Add(judoka);
            }

            // Only after the loop are the grid totals refreshed and the busy indicator hidden.
            OutilsInscription.UpdateJudokas(lj);
            GridView1.CalculateAggregates();
            RadBusyIndicator1.IsBusy = false;

        }

        #region "OrderBy partie header du grid"
        /// <summary>
        /// Each header handler passes the column key and the direction used when that column is
        /// first chosen; clicking the same header again reverses it.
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

        private void OrderByPays_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            OrderGridView("pays", ListSortDirection.Descending, true);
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
        /// Applies a sort to the view of _source. With change true and the same key as before, the
        /// direction flips; otherwise the key and direction given are stored. Name, ascending, is
        /// always added as the second key. The column whose UniqueName matches the key shows the
        /// direction, the "nom" column shows ascending, and every other column shows none. Example:
        /// clicking weight sorts it ascending, clicking it again sorts it descending, and clicking
        /// name gives name ascending.
        /// </summary>
        private void OrderGridView(string by, ListSortDirection dir, bool change)
        {
            if (_sortBy == by & change == true)
            {
                _sortDirection = (_sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
            }
            else
            {
                _sortBy = by;
                _sortDirection = dir;
            }
            ICollectionView cv = CollectionViewSource.GetDefaultView(_source);
            // When the view cannot sort, no sort is applied, but the view is still set as the
            // grid's source.
            if (cv != null && cv.CanSort)
            {
                cv.SortDescriptions.Clear();
                cv.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                cv.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));

                foreach (Telerik.Windows.Controls.GridViewColumn gc in GridView1.Columns)
                {
                    if (gc.UniqueName == by)
                    {
                        gc.SortingState = (_sortDirection == ListSortDirection.Ascending ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending);
                    }
                    else if (gc.UniqueName == "nom")
                    {
                        gc.SortingState = Telerik.Windows.Controls.SortingState.Ascending;
                    }
                    else
                    {
                        gc.SortingState = Telerik.Windows.Controls.SortingState.None;
                    }
                }
            }
            // The grid is given the sorted view rather than the collection, so the sort
            // descriptions take effect.
            GridView1.ItemsSource = cv;
        }
        #endregion
        // surcharge des interfaces
        public Window MainWindow
        {
            get
            {
                return this;
            }
        }

        public RadBusyIndicator RadBusyIndicator1
        {
            get
            {
                return shiai_RadBusyIndicator1;
            }
        }

        public RadGridView GridView1
        {
            get
            {
                return shiai_GridView1;
            }
        }
        public TextBox TBNumLicence1
        {
            get
            {
                return TBNumLicence;
            }
        }

        public RadComboBox ComboCompétition
        {
            get
            {
                return shiai_ComboCompétition;
            }
        }

        public RadComboBox ComboCateAge
        {
            get
            {
                return shiai_ComboCateAge;
            }
        }

        public RadComboBox ComboEpreuve
        {
            get
            {
                return shiai_ComboEpreuve;
            }
        }

        /// <summary>
        /// Runs LogTools.EnregistreLog when the log command fires.
        /// </summary>
        public void CommandBinding_Log(object sender, ExecutedRoutedEventArgs e)
        {
            LogTools.EnregistreLog();
        }
        /// <summary>
        /// Same toggle as the search button: cancelling a running search makes RechercheCompleted
        /// start it again with the current text, and with no search running one starts now.
        /// </summary>
        public void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy == true)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                DialogControleur DC = DialogControleur.DC;
                Rechercher(DC, TBNumLicence.Text);
            }
        }

    }
}
