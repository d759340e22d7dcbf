using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using System.IO;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telerik.Windows.Controls.GridView;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Globalization;
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.Tools;
using AppGestion.noyau.model;
using Microsoft.Win32;
using System.Xml.Linq;
using AppGestion.Server.Communication;
using Tools.Outils;
using Tools.Windows;
using AppGestion.IHM.Shiai.Accueil.Judokas;
using EditionJudoka = AppGestion.IHM.Individuel.Accueil.Judokas.EditionJudoka;
using AppGestion.IHM.Shiai.Accueil.Epreuves;
using Tools.Enum;

namespace AppGestion.IHM.Shiai.Epreuves.Inscription {
    ///////////
    // Class //
    ///////////
    public partial class InscriptionControl : UserControl, InterfaceUserControl {
        //////////
        // Var. //
        //////////

        /// <summary>
        /// L'epreuve en cours
        /// </summary>
        private vue_epreuve _epreuve = null;
        public vue_epreuve Epreuve {
            get { return _epreuve; }
            set { this._epreuve = value; }
        }

        /// <summary>
        /// La liste des judokas de l'epreuve
        /// </summary>
        private ObservableCollection<AppGestion.noyau.model.vue_judoka> _source = null;
        public ObservableCollection<vue_judoka> ItemsSource { 
            get { return _source; }
            set { 
                _source = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }

        /// <summary>
        /// Le judoka qui a provoqué le menu contextuel
        /// </summary>
        private vue_judoka _clickedelement = null;
        
        /// <summary>
        /// Control parent
        /// </summary>
        private EpreuveControl _parent = null;

        // Order var.
        private string _sortBy = "nom";
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;

        // Grades
        private ICollection<Ceintures> _ceintures = new List<Ceintures>();

        /// <summary>
        /// Le worker de recherche judoka
        /// </summary>
        private BackgroundWorker WorkerRecherche = null;

        /// <summary>
        /// Le constructeur
        /// </summary>
        public InscriptionControl(EpreuveControl parent, vue_epreuve epreuve) {
            InitializeComponent();
            this._parent = parent;
            this._epreuve = epreuve;
            // Init worker recherche
            this.WorkerRecherche = new BackgroundWorker();
            this.WorkerRecherche.WorkerReportsProgress = false;
            this.WorkerRecherche.WorkerSupportsCancellation = true;
            this.WorkerRecherche.DoWork += OutilsRechercheXml.RechercheJudokaWork;
            this.WorkerRecherche.RunWorkerCompleted += RechercheCompleted;
            // Commandes
            CommandBinding cb = new CommandBinding();
            cb.Command = Command.StartStopRecherche;
            cb.Executed += CommandBinding_StartStopRecherche;
            // Command binding
            this.CommandBindings.Add(cb);
            this.InputBindings.Add(new KeyBinding(Command.StartStopRecherche, Key.Enter, ModifierKeys.None));
            // Grade
            this._ceintures = DialogControleur.DC.Grades.Where(o=>o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();

        }

        /// <summary>
        /// Initialisation finale
        /// </summary>
        public void InitialisationControl() {
            // Si pas d'épreuve => fini
            if (this._epreuve == null) return;
            // Chargement judoka
            this._source = new ObservableCollection<vue_judoka>(new List<vue_judoka>(DialogControleur.DC.vjudokas_epreuve[this._epreuve.id]));
            // Goes through the property setter, not the field alone, so the saved sort (name
            // ascending by default) is applied and the grid receives a sorted view.
            this.ItemsSource = this._source;
            // Checbox header present
            if (DialogControleur.DC.vjudokas_epreuve[this._epreuve.id].Count(o=>!o.present) == 0) this.CheckBoxHeaderPresent.IsChecked = true;
            // Creation context menu
            CreerContextMenu();
            this.columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        /// <summary>
        /// MAJ de la list des epreuves
        /// </summary>
        public void UpdateControl(List<Judoka> judokasToUpdate) {
            // Liste noyau
            List<vue_judoka> ListTo = new List<vue_judoka>();
            // Cherche les judoka ajouté
            foreach(vue_judoka judoka in this._source) {
                // Rows whose id is no longer in the controller's list are collected first and
                // removed afterwards, because removing from _source while enumerating it would
                // throw.
                if (DialogControleur.DC.vjudokas_epreuve[this._epreuve.id].FirstOrDefault(o => o.id == judoka.id) == null) ListTo.Add(judoka);
            }
            // Les supprimes
            while (ListTo.Count > 0) {
                vue_judoka judoka = ListTo.ElementAt(0);
                ListTo.RemoveAt(0);
                this.ItemsSource.Remove(judoka);
            }
            // Cherche les nouveaux et rempli la liste
            foreach (vue_judoka judoka in DialogControleur.DC.vjudokas_epreuve[this._epreuve.id]) {
                // Rows are matched by id and not by reference, because the controller hands over
                // new objects after each reload.
                vue_judoka judokaOrig = this._source.FirstOrDefault(o => o.id == judoka.id);
                if (judokaOrig == null) {
                    judoka.CalculeCombatPoint();
                    this._source.Add(judoka);
                } else {
                    bool force = false;
                    if(judokasToUpdate.FirstOrDefault(o => o.id == judoka.id) != null){
                        force = true;
                    }
                    // The non-short-circuit "|" evaluates both sides; a row is replaced when its
                    // data differs or when the caller named the athlete in judokasToUpdate, so an
                    // edited athlete is redrawn even when Equals reports no change.
                    if (!judoka.Equals(judokaOrig) | force) {
                        int index = this._source.IndexOf(judokaOrig);
                        // Replacing by index keeps the row at the same slot of the collection; the
                        // sorted view places it again.
                        this._source[index] = judoka;
                    }
                }
            }
            this.columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        /// <summary>
        /// Recherche
        /// </summary>
        /// <param name="text"></param>
        public void Rechercher(String text) {
            // Recherche Public XML
            this.WorkerRecherche.RunWorkerAsync(new object[]{ text, this.GridView1, this._source, this._epreuve});
        }

        /// <summary>
        /// Fin du worker recherche
        /// </summary>
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args) {
            // Si annulé => relance
            if (args.Cancelled) {
                // A cancel from the search button, Enter or reset is a restart request: the worker
                // is stopped and then started again with whatever the search box now holds.
                this.Rechercher(TBNumLicence.Text);
                return;
            }
            // Si un seul resultat et que ce n'est pas dans l'epreuve en cours => on l'edit
            if ((Int32)args.Result == 1 && this.TBNumLicence.Text != "" && _source.FirstOrDefault() != null) {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(_source.FirstOrDefault(), DC);
                    EditJudoka(judoka, DC);
                }
                // Relance recherche
                this.TBNumLicence.Text = "";
                this.Rechercher(this.TBNumLicence.Text);
                // Si pas resultat mais qrqode
                DialogControleur.DC.LastResultScan = null;
            }else if (_source.Count == 0 && DialogControleur.DC.LastResultScan != null) {
                // Decoupe bague
                string[] tab = DialogControleur.DC.LastResultScan.Split(';');
                // The scanned code is split on ';': field 0 is the licence, field 2 the first
                // name, field 3 the surname. A code with fewer than four fields makes these reads
                // throw.
                string numLic = tab[0];
                string prenom = tab[2];
                string nom = tab[3];
                // Ajouter le judoka ?
                ConfirmWindow fenetre = new ConfirmWindow(new DialogParameters() {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Aucun judoka avec la licence " + numLic + " n'est inscrit.\n" +
                    "Voulez-vous incrire " + prenom + " " + nom + " ?",
                    Header = "Ajouter un judoka"
                });
                // The athlete is created from the scan only when staff confirm; LastResultScan is
                // cleared either way, so the same scan is never offered twice.
                fenetre.ShowDialog();
                // DialogResult is nullable: closing the window without a button leaves it null,
                // which counts as "No".
                if (fenetre.DialogResult.HasValue && fenetre.DialogResult.Value) {
                    // Create judoka from qrcode
                    using(JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        Judoka judoka = OutilsQrCode.CreateJudokaByQrCode(DialogControleur.DC.LastResultScan, DC);
                        this.EditJudoka(judoka, DC);
                    }
                }
                // Relance recherche
                DialogControleur.DC.LastResultScan = null;
                this.TBNumLicence.Text = "";
                this.Rechercher(this.TBNumLicence.Text);
                return;
            }
            // Si pas resultat mais qrqode
            DialogControleur.DC.LastResultScan = null;
        }

        /// <summary>
        /// Bouton validation de la recherche
        /// </summary>
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e) {
            // Lien avec le worker
            if (this.WorkerRecherche.IsBusy) this.WorkerRecherche.CancelAsync();
            else this.Rechercher(this.TBNumLicence.Text);
        }

        /// <summary>
        /// Bouton reset de la recherche
        /// </summary>
        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e) {
            // Pas de texte
            this.TBNumLicence.Text = "";
            // Lien avec le worker
            if (this.WorkerRecherche.IsBusy) this.WorkerRecherche.CancelAsync();
            else this.Rechercher(this.TBNumLicence.Text);
        }

        /// <summary>
        /// Evemt binding
        /// </summary>
        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e) {
            // Lien avec le worker
            if (this.WorkerRecherche.IsBusy) this.WorkerRecherche.CancelAsync();
            else {
                // Traitement du numlic
                this.TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(this.TBNumLicence.Text);
                this.Rechercher(this.TBNumLicence.Text);
            }
        }

        /// <summary>
        /// Hide ItsManager
        /// </summary>
        private void RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs args) {
            // Shared completion handler for import and export: it hides the loading overlay shown
            // in their DoWork, including when the file dialog was cancelled or the file was
            // rejected.
            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null) {
                LogTools.Alert(args.Error.Message, "Erreur", "OK");
            }
        }

        /// <summary>
        /// Gestion des tâches d'importation des pesées
        /// </summary>
        private void Importer(Object sender, DoWorkEventArgs args) {
            // Runs inside DoWork, so it is not on the UI thread; the file dialog is opened on the
            // UI thread through the dispatcher.
            BackgroundWorker worker = sender as BackgroundWorker;
            // On affiche le cache
            DialogControleur.DC.MI_In(true, "Chargement ...");
            // Demande le nom du fichier
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Affiche de énéteur de fichier
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog())) == true) {
                // On recupére le chemin
                String filename = dlg.FileName;
                // On charge le fichier          
                using (FileStream fs = new FileStream(filename, FileMode.Open)) {
                    // Only files that contain a "serverjudo" element are accepted; any other XML
                    // is refused before the database is touched.
                    XDocument document = XDocument.Load(fs);
                    XElement server = document.Descendants("serverjudo").FirstOrDefault();
                    // On vérifie que le format est correct
                    if (server == null) {
                        string message = "Le format de fichier est incorect !";
                        string caption = "Imporation";
                        LogTools.Alert(message, caption, "OK");
                        return;
                    }
                    // On recupére les resultats
                    IList<Judoka> judokas = new List<Judoka>();
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                        // On met en base de données
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(server, DC, ref judokas, false);
                    }
                    // Chargement des judoka
                    DialogControleur.DC.Update_Judoka(judokas, this);
                }
            }
        }

        /// <summary>
        /// Evenement sur bouton import
        /// </summary>
        private void ButImporter_Click_1(object sender, RoutedEventArgs e) {
            // Creation du thread de reception
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Importer;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Gestion des tâches d'exportation des pesées
        /// </summary>
        private void Exporter(Object sender, DoWorkEventArgs args) {
            BackgroundWorker worker = sender as BackgroundWorker;
            // On affiche le cache
            DialogControleur.DC.MI_In(true, "Chargement ...");
            // Export xml
            XDocument document = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // The export document is built before the save dialog opens, so cancelling the
                // dialog still pays for the query.
                document = AppGestion.Server.Communication.Common.ExportPesee(DC);
            }
            // Demande le nom du fichier
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Affiche de énéteur de fichier
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog())) == true) {
                // On recupére le chemin
                String filename = dlg.FileName;
                // On charge le fichier            
                using (FileStream fs = new FileStream(filename, FileMode.Create)) {
                    document.Save(fs);
                }
            }
        }

        /// <summary>
        /// Evenement sur export clique
        /// </summary>
        private void ButExporter_Click_1(object sender, RoutedEventArgs e) {
            // Creation du thread de reception
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Exporter;
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Evenement clique sur Addjudoka
        /// </summary>
        private void Addjudoka_Click(object sender, RoutedEventArgs e) {
            // Recupere l'epreuve
            int idEp = this._epreuve.id;
            // The event is loaded from a short-lived context that is disposed before the edit
            // window opens; the window gets a detached entity.
            AppGestion.noyau.model.Epreuve epreuve = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                epreuve = DC.Epreuve.FirstOrDefault(o => o.id == idEp);
            }
            // Fenetre edition judoka
            EditionJudoka fenetre = new EditionJudoka(null, epreuve, true);
            fenetre.ShowDialog();
            // Only a confirmed edit refreshes the screens; a cancelled window changes nothing.
            if (fenetre.DialogResult == true) {
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { fenetre.Judoka }, this);
            }
        }

        /// <summary>
        /// Evenement clique sur Editjudoka
        /// </summary>
        private void Editjudoka_Click(object sender, RoutedEventArgs e) {
            vue_judoka vjudoka = (sender as RadButton).Tag as vue_judoka;
            if (vjudoka == null) return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                EditJudoka(judoka, DC);
            }
        }

        /// <summary>
        /// Double clique on grid
        /// </summary>
        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e) {
            var grid = e.OriginalSource as FrameworkElement;
            // Walks up from the clicked element to its grid row; a double-click on a header or on
            // empty space finds no row and is ignored.
            var clickedRow = grid.ParentOfType<GridViewRow>();
            if (clickedRow != null) {
                vue_judoka vjudoka = (vue_judoka)((RadRowItem)clickedRow).Item;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                    EditJudoka(judoka, DC);
                }
            }
        }
        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            // GetJudokaByVueJudoka can return null; in that case no window opens.
            if (judoka != null)
            {
                // Recupere l'epreuve
                Epreuve epreuve = DC.Epreuve.FirstOrDefault(o => o.id == this._epreuve.id);
                // Fenetre edition judoka
                EditionJudoka fenetre = new EditionJudoka(judoka, epreuve, true);
                fenetre.ShowDialog();
                if (fenetre.DialogResult == true)
                {
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }
        }
        /// <summary>
        /// Creation du menu contextuel
        /// </summary>
        public void CreerContextMenu() {
            // Pour eviter requete sql critique
            AnimationManager.SetAnimationSelector(GridContextMenu, null);
            // Creation
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // The menu lists every event; each item's Tag holds either a vue_epreuve to move
                // the athlete into, or the int 0 for the entry that creates a new event.
                GridContextMenu.ItemsSource = noyau.Tools.OutilsMenu.CreerMenuEpreuves(DC);
            }

        }

        /// <summary>
        /// Evenement sur le clique de l'info dans le context menu
        /// </summary>
        private void GridContextMenu_ItemClick_1(object sender, Telerik.Windows.RadRoutedEventArgs e) {
            // Recupere l'epreuve cliquée
            RadMenuItem origine = e.Source as RadMenuItem;
            vue_epreuve epreuve = (origine).Tag as vue_epreuve;
            // Edition epreuve ?
            if (epreuve == null) {
                // Tag 0 opens the event editor for the age category and sex of the first selected
                // athlete, or with no row selected of the row under the mouse; the new event then
                // becomes the move target.
                if(origine.Tag != null && (int)origine.Tag == 0) {
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                        vue_judoka judoka = (GridView1.SelectedItems.FirstOrDefault() ?? this._clickedelement) as vue_judoka;
                        noyau.model.CategorieAge cat = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == judoka.categorie);
                        int idCompet = judoka.idcompet;
                        FenetreEditEpreuve fenetre = new FenetreEditEpreuve(cat, judoka.sexe ? 1 : 0, idCompet, DC);
                        fenetre.ShowDialog();
                        if (fenetre.DialogResult == true) {
                            // L'epreuve a été modifiée
                            AppGestion.noyau.model.Epreuve ep = fenetre.Epreuve;
                            epreuve = DC.vue_epreuve.FirstOrDefault(o => o.id == ep.id);
                            DialogControleur.DC.Update_EditEpreuve(epreuve, DC);
                        }
                    }
                }
                // Stops here when the editor was cancelled or the clicked item carried neither an
                // event nor 0.
                if (epreuve == null) return;
            }
            // Resultat
            ICollection<Judoka> new_val = new List<Judoka>();
            ICollection<vue_judoka> judokas = new List<vue_judoka>();
            // With no selection, only the row under the mouse when the menu opened (recorded by
            // GridContextMenu_Opened_1) is moved.
            if (GridView1.SelectedItems.Count == 0) judokas.Add(this._clickedelement);
            else {
                foreach (vue_judoka judoka in GridView1.SelectedItems) judokas.Add(judoka);
            }
            // Modif judoka
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                foreach (vue_judoka judoka in judokas) {
                    // On essaie de modifier la présence
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(judoka);
                    // A moved athlete is always set present in the target event, whatever their
                    // presence was here.
                    prms.present = true;
                    prms.epreuve = epreuve;
                    Judoka judo = OutilsInscription.SetInscription(judoka, prms, null, DC, false, true);
                    // Saves after each athlete, so a failure part way leaves the earlier moves
                    // already written.
                    DC.SaveChanges();
                    new_val.Add(judo);
                }
            }
            // Chargement des judoka
            DialogControleur.DC.Update_Judoka(new_val, this);
            // Clears the selection so the next right-click acts on the row under the mouse rather
            // than on rows that have already moved.
            this.GridView1.SelectedItems.Clear();
        }

        /// <summary>
        /// Prepare le context menu
        /// </summary>
        private void GridContextMenu_Opened_1(object sender, RoutedEventArgs e) {
            // Recupere l'element sous la souris
            var grid = GridContextMenu.GetClickedElement<GridViewRow>();
            // The menu only shows when the right-click hit a row; on headers or empty space it
            // stays hidden.
            if (grid != null) {
                this._clickedelement = grid.DataContext as vue_judoka;
                this.GridContextMenu.Visibility = Visibility.Visible;
            } else {
                this.GridContextMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Export des tableux de poules des participants
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e) {
            // This opens the same export window with the same settings as the Print button; Print
            // stays false in both.
            ExportControl fenetre = new ExportControl(1);
            fenetre.Epreuve = this._epreuve;
            fenetre.Phase = null;
            fenetre.Tapis = null;
            fenetre.Print = false;
            // Barre de chargement
            DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            // Dialog
            fenetre.ShowDialog();
            // Barre de chargement
            DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
                    
        }

        /// <summary>
        /// Imprimer le tableau
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e) {

            ExportControl fenetre = new ExportControl(1);
            fenetre.Epreuve = this._epreuve;
            fenetre.Phase = null;
            fenetre.Tapis = null;
            fenetre.Print = false;
            // Barre de chargement
            DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            // Dialog
            fenetre.ShowDialog();
            // Barre de chargement
            DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
        }

        /// <summary>
        /// Clique sur bouton scanner
        /// </summary>
        private void BoutonScanner_Click(object sender, RoutedEventArgs e) {
            // On met l'inscription actif
            (DialogControleur.DC as ControleurShiai).InscriptionActive = this;
            // On lance le scanner
            DialogControleur.DC.Scanner.Start();
        }

        /// <summary>
        /// Clic du bouton paramétrage de la pesée
        /// </summary>
        private void BoutonPesee_Click(object sender, RoutedEventArgs e) {
            // On ferme la connexion si besoin de l'ancien serveur
            DialogControleur.DC.Pesee.Close();
            // On ouvre la fenêtre de paramétrage
            Common.ParametragePesee parametreSp = new Common.ParametragePesee();
            // The old weigh-in link is closed before the settings window opens and is only
            // replaced on OK; a cancel leaves the closed connection in place.
            parametreSp.ShowDialog();
            // Si on a pas cliqué sur annuler on récupére les nouveaux paramétres
            if (parametreSp.DialogResult == true)
            {
                DialogControleur.DC.Pesee = parametreSp.Pesee;
            }
        }

        /// <summary>
        /// Evento sur le resize (resize tous les participant de l'extraction)
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Calc
            double height = this.ActualHeight; // UserControl actual size
            double titleheight = Menu.ActualHeight; // Sous Menu size
            // The grid gets the control height minus the menu height and a fixed 100 for the
            // search row and margins, but never less than 300. For example, 700 − (100 + 40) =
            // 560, while 350 − (100 + 40) = 210 becomes 300.
            double gridheight = height - (100 + titleheight);
            // Set
            GridView1.Height = Math.Max(gridheight, 300);
        }

        /// <summary>
        /// Event Points text lose focus
        /// </summary>
        /// <summary>
        /// Haut/Bas/Entrée dans une cellule de saisie : le focus passe à la ligne voisine.
        /// </summary>
        private void Nav_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Enter)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(e.Key == Key.Up ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                e.Handled = true;
            }
        }

        private void Points_LostFocus_1(object sender, RoutedEventArgs e) {
            if ((sender as TextBox == null)) return;
            vue_judoka vjudoka = (sender as TextBox).Tag as vue_judoka;
            int value = 0;
            // Invalid text marks the cell in error and stops without saving; the bound value stays
            // as it was until a valid number is entered.
            if (!Int32.TryParse((sender as TextBox).Text, out value)) {
                // Affiche un message d'erreur
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un nombre de points valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            // Nothing is saved when the value has not changed, so leaving a cell without editing
            // causes no database call.
            if ((vjudoka == null) || (vjudoka.points == value)) return;
            OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(vjudoka);
            prms.points = value;
            // Essaie de changer la valeur
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                Judoka judoka = OutilsInscription.SetInscription(vjudoka, prms, this, DC, true, true);
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        /// <summary>
        /// Event Grade changed
        /// </summary>
        private void Grade_LostFocus_1(object sender, RoutedEventArgs e) {
            if ((sender as RadComboBox == null)) return;
            RadComboBox box = (RadComboBox)sender;
            // Ceinture
            Ceintures ceinture = box.SelectedItem as Ceintures;
            if (ceinture == null) return;
            vue_judoka vjudoka = (sender as RadComboBox).Tag as vue_judoka;
            if ((vjudoka != null && ceinture != null) && (vjudoka.ceinture != ceinture.id)) {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    // On essaie de modifier le grade
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(vjudoka);
                    prms.grade = ceinture.id;
                    Judoka judoka = OutilsInscription.SetInscription(vjudoka, prms, this, DC, true, true);
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                    // The box is set back to the grade the database actually holds, so a change
                    // that SetInscription refused does not stay on screen.
                    box.SelectedItem = (box.ItemsSource as ICollection<AppGestion.noyau.model.Ceintures>).FirstOrDefault(o => o.id == judoka.ceinture);
                }
                return;
            }

        }

        /// <summary>
        /// the poids lose focus
        /// </summary>
        private void Poids_LostFocus_1(object sender, RoutedEventArgs e) {
            if (sender as TextBox == null) return;
            vue_judoka vjudoka = (sender as TextBox).Tag as vue_judoka;
            decimal value = 0;
            // A comma is turned into a point and the text is parsed with the invariant culture, so
            // "72,35" and "72.35" both read as 72.35 whatever the machine's locale.
            String toParse = (sender as TextBox).Text.ToString().Replace(",", ".");
            if (!decimal.TryParse(toParse, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
                // Affiche un message d'erreur
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(),
                (sender as TextBox).GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty), validationError);
                return;
            }
            Validation.ClearInvalid((sender as TextBox).GetBindingExpression(TextBox.TextProperty));
            // On truncate a un chiffre apres la virgule
            value = Math.Truncate(value * 10) / 10;
            if (vjudoka != null && (vjudoka.poidsMesure != value)) {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    // On essaie de modifier le poids
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(vjudoka);
                    // Weight and presence pass the current event to SetInscription; points, grade
                    // and observation do not.
                    prms.epreuve = this._epreuve;
                    prms.poids = value;
                    Judoka judoka = OutilsInscription.SetInscription(vjudoka, prms, this, DC, true, true);
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
                return;
            }
        }

        /// <summary>
        /// Event poids select all
        /// </summary>
        private void Poids_GotFocus_1(object sender, RoutedEventArgs e) {
            // supprime le contenu de la control si necessaire
            if (sender as TextBox == null) return;
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Event clique check item of listview
        /// </summary>
        private void Present_Click_1(object sender, RoutedEventArgs e) {
            // Bouton
            if (sender as CheckBox == null) return;
            vue_judoka vjudoka = (sender as CheckBox).Tag as vue_judoka;
            // Checked and Unchecked also fire when a refresh updates the OneWay binding; comparing
            // with the row value keeps these from writing to the database again.
            if (vjudoka != null && vjudoka.present != (bool)(sender as CheckBox).IsChecked) {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    // On essaie de modifier la présence
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(vjudoka);
                    prms.epreuve = _epreuve;
                    prms.present = (bool)(sender as CheckBox).IsChecked;
                    Judoka judoka = OutilsInscription.SetInscription(vjudoka, prms, this, DC, true, true);
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }
        }

        /// <summary>
        /// Event obs changed
        /// </summary>
        private void Observation_LostFocus_1(object sender, RoutedEventArgs e) {
            if ((sender as RadComboBox == null)) return;
            vue_judoka vjudoka = (sender as RadComboBox).Tag as vue_judoka;
            if (vjudoka == null) return;
            // The stored observation is the item index: 0 blank, 1 Abandon, 2 Forfait, 3
            // Disqualifié. Reordering the items in the XAML changes what the stored values mean.
            int idx = (sender as RadComboBox).SelectedIndex;
            // On essaie de modifier l'observation
            if ((vjudoka != null) && (vjudoka.observation != idx)) {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(vjudoka);
                    prms.observation = idx;
                    Judoka judoka = OutilsInscription.SetInscription(vjudoka, prms, this, DC, true, true);
                    DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
                }
            }
        }

        /// <summary>
        ///  Event on check all
        /// </summary>
        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e) {
            ICollection<Judoka> new_val = new List<Judoka>();
            // On recupere les epreuves pour limiter les req SQL
            List<AppGestion.noyau.model.vue_epreuve> vepreuves = DialogControleur.DC.vepreuves.ToList();
            // On met à jour toutes les epreuves avec ce simple outil
            int total = _source.Count;
            List<vue_judoka> alljudokas = this._source.ToList();
            // Every row, visible or filtered out, gets the header box state; the header click is
            // the only trigger.
            bool present = (bool)(sender as CheckBox).IsChecked;
            
            // Variables pour tracker les problèmes de paiement
            string statutPaiementProbleme = null;
            int nombreJudokasNonAutorises = 0;
            object lockPaiement = new object();

            // Each athlete is handled on a pool thread with its own context, since a context must
            // not be shared between threads. MI_In is therefore called from worker threads, once
            // per athlete.
            Parallel.ForEach(alljudokas, judoka => {

                DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");

                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // On essaie de modifier la présence
                    OutilsInscription.SetInscriptionStruct prms = new OutilsInscription.SetInscriptionStruct(judoka);
                    prms.present = present;
                    // Runs with both flags false, unlike the single-cell handlers; refusals are
                    // counted here and reported once after the loop instead of once per athlete.
                    Judoka judoData = OutilsInscription.SetInscription(judoka, prms, this, DC, false, false);
                    
                    // Vérification du statut de paiement pour les comps payantes
                    if (judoka.estPayante && 
                        (judoka.statutPaiement == StatutPaiementEnum_Extension.ToValue(StatutPaiementEnum.STATUT_ATTENTE_PAIEMENT) || 
                         judoka.statutPaiement == StatutPaiementEnum_Extension.ToValue(StatutPaiementEnum.STATUT_IMPAYE)) && 
                        judoka.autoriseCombattre == false &&
                        judoData.autoriseCombattre == false)
                    {
                        // The count uses Interlocked because several threads add to it at once;
                        // the lock ensures only the first problem status is kept for the
                        // single-athlete message.
                        Interlocked.Increment(ref nombreJudokasNonAutorises);
                        lock (lockPaiement)
                        {
                            if (statutPaiementProbleme == null)
                                statutPaiementProbleme = judoka.statutPaiement;
                        }
                    }
                    
                    // List<T> is not thread-safe, so additions go through a lock on its SyncRoot.
                    using (TimedLock lockThis = TimedLock.Lock(((ICollection)new_val).SyncRoot))
                    {
                        new_val.Add(judoData);
                    }
                    DC.SaveChanges();
                }
            }); // FIN LOOP Parallel

            // On fini la mise à jour de l'IHM
            DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
            
            // Message si judokas non autorisés
            if (nombreJudokasNonAutorises == 1)
            {
                StatutPaiementEnum statutEnum = StatutPaiementEnum_Extension.ByValue(statutPaiementProbleme);
                string msg = "Le judoka n'est pas autorisé à combattre !\nPaiement: " + statutPaiementProbleme;
                LogTools.Alert(msg, "Opération Impossible", "OK");
            }
            else if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\nVérifier le paiement.", "Opération Impossible", "OK");
            }
            
            // Chargement des judoka
            DialogControleur.DC.Update_Judoka(new_val, this);
        }
        /// <summary>
        /// Sous menu serie
        /// </summary>
        private void OrderBySerie_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("points", ListSortDirection.Ascending, true);
        }
        /// <summary>
        /// Sous menu serie2
        /// </summary>
        private void OrderBySerie2_MouseUp_1(object sender, MouseButtonEventArgs e) {
            // No column header in the XAML calls this handler or OrderByEpreuve_MouseUp_1.
            this.OrderGridView("serie2", ListSortDirection.Ascending, true);
        }
        /// <summary>
        /// Sous menu poids
        /// </summary>
        private void OrderByPoids_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("poidsMesure", ListSortDirection.Ascending, true);
        }
        /// <summary>
        /// Sous menu present
        /// </summary>
        private void OrderByPresent_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("present", ListSortDirection.Descending, true);
        }
        /// <summary>
        /// Sous menu Nom
        /// </summary>
        private void OrderByNom_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("nom", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Sous menu prenom
        /// </summary>
        private void OrderByPrenom_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("prenom", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Sous menu grade
        /// </summary>
        private void OrderByGrade_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("ceinture", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Sous menu observation
        /// </summary>
        private void OrderByObservation_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("observation", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Sous menu epreuve
        /// </summary>
        private void OrderByEpreuve_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("poidsMin", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Sous menu annee naissance
        /// </summary>
        private void OrderByNaissance_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("naissance", ListSortDirection.Ascending, true);
        }

        /// <summary>
        /// Sous menu club
        /// </summary>
        private void OrderByClub_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("clubNomCourt", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Sous menu comite
        /// </summary>
        private void OrderByComite_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("comiteNomCourt", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Sous menu ligue
        /// </summary>
        private void OrderByLigue_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("ligueNomCourt", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Sous menu pays
        /// </summary>
        private void OrderByPays_MouseUp_1(object sender, MouseButtonEventArgs e) {
            this.OrderGridView("codeIJFPays", ListSortDirection.Descending, true);
        }

        /// <summary>
        /// Tri l'affichage des judoka
        /// </summary>
        private void OrderGridView(String by, ListSortDirection dir, bool change) {
            // On modifie les vars globales pour plus tard
            if (_sortBy == by && change) _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else {
                _sortBy = by;
                _sortDirection = dir;
            }
            // On recupere la structure de la gridview
            ICollectionView view = CollectionViewSource.GetDefaultView(_source);
            if (view != null && view.CanSort) {
                // On les trie
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(by, _sortDirection));
                // Name is always the tie-breaker, so rows with equal keys stay in a fixed order.
                view.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                // Colors headers
                foreach (Telerik.Windows.Controls.GridViewColumn col in this.GridView1.Columns) {
                    // The grid sorts by itself only through the view (CanUserSortColumns is
                    // false); header arrows are set by hand to match.
                    if (col.UniqueName == by) col.SortingState = _sortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
                    else if(col.UniqueName == "nom") col.SortingState = SortingState.Ascending;
                    else col.SortingState = SortingState.None;
                }
            }
            // The grid is bound to the sorted view, not to _source, so the sort applies without
            // copying the rows.
            GridView1.ItemsSource = view;
        }
        #region Poids et surplaces
        /// <summary>
        /// Event qualifié passage changed
        /// </summary>
        private void Qualifie_LostFocus(object sender, RoutedEventArgs e) {
            if ((sender as CheckBox == null)) return;
            vue_judoka vjudoka = (sender as CheckBox).Tag as vue_judoka;
            // qualifie1 and qualifieE1 are stored the other way round from the box: checked is 0,
            // unchecked is 1.
            if (vjudoka == null || vjudoka.qualifie1 == ((bool)(sender as CheckBox).IsChecked ? 0 : 1)) return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                Judoka judoka = noyau.Tools.OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                judoka.qualifieE1 = (bool)(sender as CheckBox).IsChecked ? 0 : 1;
                DC.SaveChanges();
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        #endregion

        #region Insc Button
        private void Removejudoka_Click(object sender, RoutedEventArgs e) {
            // On recupere les judoka
            ICollection<vue_judoka> judokas = new List<vue_judoka>();
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // On verifie qu'ils n'ont pas de combats
                List<Participant> allPart = DC.Participant.ToList();
                // Removal stops at the first selected athlete found among participants, and then
                // nothing is removed, not even athletes checked earlier.
                foreach (vue_judoka vj in GridView1.SelectedItems) {
                    // On vérifie qu'il n'est pas dans un combat
                    if (allPart.Count(o => o.judoka == vj.id) > 0) {
                        string message = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats!";
                        string caption = "Suppression impossible";
                        LogTools.Alert(message, caption, "OK");
                        return;
                    }
                    judokas.Add(vj);
                }                
            }
            // On supprimes
            DialogControleur.DC.Remove_Judoka(judokas, this);
        }
        /// <summary>
        /// Avant d'afficher la fenetre
        /// </summary>
        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e) {
            // A J edit
            if (e.Key == Key.Delete) {
                if (GridView1.SelectedItems.Count() > 0) {
                    ConfirmWindow fenetre = new ConfirmWindow(new DialogParameters() {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                        Header = "Suppression judoka"
                    });
                    fenetre.ShowDialog();
                    if (fenetre.DialogResult.HasValue && fenetre.DialogResult.Value) {
                        // Delete only asks for confirmation when rows are selected, and it is
                        // always marked handled so the grid's own delete never runs.
                        Removejudoka_Click(null, null);
                    }
                }
                // Pas d'autres actions
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Evenement sur le bouton de change (vers pesée)
        /// </summary>
        private void ButCheck_Click(object sender, RoutedEventArgs e) {
            // Despite the button label, this switches the main window to the inscription view of
            // the same event.
            DialogControleur.windows_shiai.AnimationWin.ChangeToInscription(_epreuve);
        }

        /// <summary>
        /// Sous menu statut paiement
        /// </summary>
        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            this.OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
    }
}
