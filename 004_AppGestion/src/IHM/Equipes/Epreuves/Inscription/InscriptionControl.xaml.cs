/*
 * Shows the judokas registered in one team event in a Telerik grid grouped by team, and writes
 * each edit of team, belt, series, qualification, weight, presence or observation to the database
 * when its cell loses focus or is clicked. Rows are copied from the controller cache
 * DialogControleur.DC.vjudokas_epreuve into _source by InitialisationControl and reconciled in
 * place by UpdateControl. Each edit opens its own JudoEntities context, writes through
 * OutilsInscription or the entity, and passes the changed Judoka rows to
 * DialogControleur.DC.Update_Judoka. A licence search runs on a reusable BackgroundWorker, and its
 * completion can open the edit window or offer to create a judoka from the last QR scan. The sort
 * key and direction in _sortBy and _sortDirection are reapplied to the grid's default view
 * whenever rows are set, and every sort re-adds the grouping by team.
 */
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Accueil.Judokas;
using AppGestion.IHM.Tools;
using AppGestion.noyau;
using AppGestion.noyau.Export;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Tools.Outils;
using Tools.Windows;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Epreuves.Inscription
{
    /// <summary>
    /// Logique d'interaction pour Inscription.xaml
    /// </summary>
    public partial class InscriptionControl : UserControl, InterfaceUserControl
    {
        /// <summary>
        /// Phase, mat and print flag, set only through the Phase, Tapis and Print properties;
        /// PeseeEquipe_Click copies them into the weigh-in export it starts.
        /// </summary>
        private AppGestion.noyau.model.Phase _phase;
        private int? _tapis;
        private bool _print;

        private EpreuveControl _parent = null;
        /// <summary>
        /// Team event whose judokas are listed; its id is the key into vjudokas_epreuve and into
        /// the Epreuve_Equipe lookup, so the methods that read it need it set
        /// (InitialisationControl returns early while it is null).
        /// </summary>
        private vue_epreuve_equipe _epreuve = null;

        public vue_epreuve_equipe Epreuve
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
        /// Backing list of grid rows; for events of type 1 OrderGridView replaces it with a new
        /// sorted collection, so a reference taken earlier then points at the old list.
        /// </summary>
        private ObservableCollection<vue_judoka> _source = null;
        /// <summary>
        /// Choices for the per-row team combo boxes: every Equipe read in the constructor, plus a
        /// pseudo entry with id -1 at index 0 that Equipe_LostFocus_1 treats as a request to create
        /// a team.
        /// </summary>
        private ObservableCollection<Equipe> _sourceEquipe = null;

        /// <summary>
        /// Current sort key and direction; OrderGridView flips the direction when the same key is
        /// chosen again from a header, and the ItemsSource setter reapplies them without flipping.
        /// </summary>
        string _sortBy = "nom";
        ListSortDirection _sortDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Setting the rows calls OrderGridView with change = false, so a new list appears already
        /// sorted and grouped by team.
        /// </summary>
        public ObservableCollection<vue_judoka> ItemsSource
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                OrderGridView(_sortBy, _sortDirection, false);
            }
        }

        /// <summary>
        /// The setter merges instead of replacing: an incoming team is appended only when no listed
        /// team has the same id, so combos bound to _sourceEquipe keep their items, including the
        /// -1 entry, and only gain new ones.
        /// </summary>
        public ObservableCollection<Equipe> ItemsSourceEquipe
        {
            get
            {
                return _sourceEquipe;
            }
            set
            {
                foreach (var equipe in value) 
                {
                    if (_sourceEquipe.Count(o => o.id == equipe.id) == 0) 
                    {
                        _sourceEquipe.Add(equipe);
                    }
                }
            }
        }

        ICollection<AppGestion.noyau.model.Ceintures> _ceintures = new List<AppGestion.noyau.model.Ceintures>();

        /// <summary>
        /// One search worker reused for every licence search; it supports cancellation so a new
        /// request while it is busy cancels it, and RechercheCompleted then restarts the search
        /// with the current text.
        /// </summary>
        private BackgroundWorker WorkerRecherche = null;

        /// <summary>
        /// Builds the search worker and the Return-key binding, loads the belt list and the team
        /// list; the judoka rows are loaded later by InitialisationControl, not here.
        /// </summary>
        public InscriptionControl(EpreuveControl parent, noyau.model.vue_epreuve_equipe epreuve)
        {
            // Initialisation
            InitializeComponent();
            _parent = parent;
            Epreuve = epreuve;

            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            // The DoWork handler receives the object array built in Rechercher: text, grid, source
            // list and event, in that order.
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheJudokaWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;
            // Binding
            this.CommandBindings.Add(new CommandBinding(Command.StartStopRecherche, CommandBinding_StartStopRecherche));
            this.InputBindings.Add(new KeyBinding() { Command = Command.StartStopRecherche, Key = Key.Return });



            // Récupération des ceintures du tableau d'organisation
            _ceintures = DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();
            // The belt list above keeps grades with id below OutilsTools.Grade7D_ID ordered by
            // ordre; teams are read once here and later additions arrive through
            // ItemsSourceEquipe.
            using (noyau.model.JudoEntities e = new noyau.model.JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                _sourceEquipe = new ObservableCollection<Equipe>(e.Equipe.ToList());
                // Inserted at index 0 so the creation entry shows first in every team combo; its
                // negative id is what Equipe_LostFocus_1 tests with valeur.id < 0.
                _sourceEquipe.Insert(0, new Equipe() { id = -1, libelle = "Nouvelle équipe" });
            }

        }

        // Fonction initilaisant le control
        public void InitialisationControl()
        {
            // Without an event there is no key into the cache, so the control stays empty.
            if (_epreuve == null)
                return;

            // A copy of the cached list is taken so grid sorting and removals act on _source and
            // not on the cache; assigning ItemsSource then runs OrderGridView, which applies the
            // sort and the team grouping.
            _source = new ObservableCollection<vue_judoka>(DialogControleur.DC.vjudokas_epreuve[_epreuve.id]);
            ItemsSource = _source;

            // select header
            if (DialogControleur.DC.vjudokas_epreuve[_epreuve.id].Count(o=>!o.present) == 0) 
            {
                // The header box starts checked only when no judoka is absent; an event with no
                // judokas also has an absent count of 0 and so starts checked.
                CheckBoxHeaderPresent.IsChecked = true;
            }

            // The payment status column is visible only when the competition is a paid one.
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        /// <summary>
        /// Reconciles _source with the cache in place instead of replacing it, so the grid keeps
        /// its view, grouping and sort: rows whose id left the cache are removed, new ids are
        /// appended and changed rows are swapped at the same index.
        /// </summary>
        public void UpdateControl()
        {
            // Ajout des nouveaux judokas
            // supression de la source des judokas à supprimer
            List<vue_judoka> source_judoka_supprimer = new List<vue_judoka>();
            // Removals are collected first because an ObservableCollection cannot be modified
            // while it is being enumerated.
            foreach (var judoka in _source)
            {
                if (DialogControleur.DC.vjudokas_epreuve[_epreuve.id].FirstOrDefault(o => o.id == judoka.id) == null)
                {
                    source_judoka_supprimer.Add(judoka);
                }
            }
            while (source_judoka_supprimer.Count > 0)
            {
                var judoka_suppr = source_judoka_supprimer.ElementAt(0);
                source_judoka_supprimer.RemoveAt(0);
                ItemsSource.Remove(judoka_suppr);
            }
            // mise à jour des judoka de l'épreuve
            foreach (var judoka in DialogControleur.DC.vjudokas_epreuve[_epreuve.id])
            {
                // Rows are matched by id; a match that is not Equals the cached object is replaced
                // at the same index, e.g. a row at index 3 whose cached copy changed becomes that
                // cached object at index 3.
                vue_judoka judoka_ = _source.FirstOrDefault(o => o.id == judoka.id);
                if (judoka_ == null)
                {
                    _source.Add(judoka);
                }
                else if (!judoka.Equals(judoka_))
                {
                    int idx = _source.IndexOf(judoka_);
                    _source[idx] = judoka;
                }
            }
            // gestion de la colone statut de paiement
            columnStatutPaiement.IsVisible = DialogControleur.DC.competition.estPayante;
        }

        public void UpdateControlForEquipe()
        {
            // UpdateControl edits _source in place; Rebind then makes the grid rebuild its team
            // groups from it.
            UpdateControl();
            this.GridView1.Rebind();
        }

        public void Rechercher(String text)
        {
            // Re-adds the team grouping, then starts the worker; RunWorkerAsync throws if the
            // worker is still busy, so callers cancel instead while IsBusy and RechercheCompleted
            // restarts the search.
            UpdateGroup();
            WorkerRecherche.RunWorkerAsync(new object[] { text, GridView1, _source, _epreuve });
        }
        // Gestion de la recherche
        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // A cancelled search is run again with whatever the box holds now, so cancel followed
            // by retyping acts as a restart.
            if (args.Cancelled)
            {
                Rechercher(TBNumLicence.Text);
            }
            else
            {
                // Result 1 with a non-empty box and at least one row: the first row is opened in
                // the edit window, then the box is cleared and the search rerun with empty text to
                // bring back the list, and the stored scan is dropped.
                if ((int)args.Result == 1 && TBNumLicence.Text != "" && _source.FirstOrDefault() != null)
                {
                    // Un judoka a été trouvé
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(_source.FirstOrDefault(), DC);
                        EditJudoka(judoka, DC);
                    }
                    TBNumLicence.Text = "";
                    Rechercher(TBNumLicence.Text);
                    DialogControleur.DC.LastResultScan = null;
                }
                else
                {
                    // No row matched and a QR scan is stored: offer to register the judoka that
                    // scan describes; in every other case the stored scan is discarded so a later
                    // manual search does not reuse it.
                    if (_source.Count == 0 && DialogControleur.DC.LastResultScan != null)
                    {
                        // The scan is split on semicolons and fields 0, 2 and 3 are taken as num,
                        // nom and prenom for the prompt.
                        var qrcode = DialogControleur.DC.LastResultScan.Split(';');
                        string num = qrcode[0];
                        string nom = qrcode[2];
                        string prenom = qrcode[3];
                        ConfirmWindow cf = new ConfirmWindow(new DialogParameters
                        {
                            OkButtonContent = "Oui",
                            CancelButtonContent = "Non",
                            Content = "Aucun judoka avec la licence "+num+" n'est inscrit.\n" + "Voulez-vous incrire " + nom + " " + prenom + " ?",
                            Header = "Ajouter un judoka",
                            DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        });
                        cf.ShowDialog();
                        // DialogResult is nullable; only an explicit Oui creates the judoka from
                        // the full scan text and opens it in the edit window within the same
                        // context.
                        if (cf.DialogResult.HasValue && cf.DialogResult.Value)
                        {
                            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                            {
                                Judoka judoka = OutilsQrCode.CreateJudokaByQrCode(DialogControleur.DC.LastResultScan, DC);
                                EditJudoka(judoka, DC);
                            }
                        }
                        // The scan is cleared whether or not the user accepted, so the prompt does
                        // not come back when the rerun search completes.
                        DialogControleur.DC.LastResultScan = null;
                        TBNumLicence.Text = "";
                        Rechercher(TBNumLicence.Text);
                    }
                    else
                        DialogControleur.DC.LastResultScan = null;
                }
            }
        }

        // Lancement de la recherche
        private void BoutonRechercheLicence_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts and cancels; after a cancel, RechercheCompleted restarts with
            // the current text.
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
                Rechercher(TBNumLicence.Text);
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing the box and searching with empty text brings back the full list; if a
            // search is running it is cancelled and its completion restarts with the now empty
            // text.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
                Rechercher(TBNumLicence.Text);
        }

        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
                WorkerRecherche.CancelAsync();
            else
            {
                // The box text is normalised by ScanneTraiteLicence and written back before
                // searching, so scanner input and typed input end up in the same form.
                TBNumLicence.Text = global::Tools.Outils.OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                Rechercher(TBNumLicence.Text);
            }
        }

        /// <summary>
        /// Shared completion for the import and export workers: it hides the loading indicator
        /// their DoWork side showed and shows the message of any exception DoWork threw.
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
        /// Runs on a worker thread; the file dialog is opened on the UI thread. The loading
        /// indicator comes off in RunWorkerCompleted.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The indicator is shown from the worker and hidden in RunWorkerCompleted, so it stays
            // up even when the dialog is cancelled or the file is rejected.
            DialogControleur.DC.MI_In(true, "Chargement ...");

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";

            // Show open file dialog box
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog())) == true)
            {
                // Open document
                string filename = dlg.FileName;

                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    XDocument doc = XDocument.Load(fs);

                    // The file must contain a serverjudo element at any depth; otherwise an alert
                    // is shown and the work ends before any database change.
                    var serverjudo = doc.Descendants("serverjudo").FirstOrDefault();
                    if (serverjudo == null)
                    {
                        LogTools.Alert("Le format de fichier est incorect !", "Imporation", "OK");
                        return;
                    }

                    IList<Judoka> modifies = new List<Judoka>();
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        // SaveResultatInscription fills modifies, passed by ref, with the judokas
                        // it changed; the context is disposed before the list is handed to the
                        // controller.
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(serverjudo, DC, ref modifies, false);
                    }

                    DialogControleur.DC.Update_Judoka(modifies, this);
                }
            }
        }
        private void ButImporter_Click_1(object sender, RoutedEventArgs e)
        {
            // Initialize the background worker.
            BackgroundWorker backgroundWorker;
            backgroundWorker = new BackgroundWorker();
            // A new worker is created on each click, with RunWorkerCompleted clearing the
            // indicator and reporting errors.
            backgroundWorker.DoWork += new DoWorkEventHandler(Importer);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.RunWorkerAsync();
        }

        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            DialogControleur.DC.MI_In(true, "Chargement ...");

            XDocument doc_export = null;
            using (JudoEntities judoEntities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The weigh-in XML is built from the database before the save dialog opens, so a
                // cancelled dialog just discards it.
                doc_export = AppGestion.Server.Communication.Common.ExportPesee(judoEntities);

            }
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";

            // Show save file dialog box
            bool? result = (bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog()));

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                string filename = dlg.FileName;
                // FileMode.Create overwrites a file that already exists at the chosen path.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    doc_export.Save(fs);
                }
            }
        }

        private void ButExporter_Click_1(object sender, RoutedEventArgs e)
        {
            // Initialize the background worker.
            BackgroundWorker backgroundWorker;
            backgroundWorker = new BackgroundWorker();
            // Same worker pattern as ButImporter_Click_1, with Exporter as the work.
            backgroundWorker.DoWork += new DoWorkEventHandler(Exporter);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.RunWorkerAsync();
        }

        private void Addjudoka_Click(object sender, RoutedEventArgs e)
        {
            // Opens the team editor with no team and no judoka; nothing is refreshed here after it
            // closes.
            var win = new EditEquipe(null, null);
            win.ShowDialog();
        }

        private void EditJudoka(Judoka judoka, JudoEntities DC)
        {
            // A null judoka opens nothing, which covers a view row with no matching entity.
            if (judoka == null)
                return;
            // The event entity is loaded from the same context as the judoka so the edit window
            // works on one context; only a confirmed dialog (true) sends the judoka to the
            // controller.
            Epreuve_Equipe epreuve = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == _epreuve.id);
            var win = new EditionJudoka(judoka, epreuve, true);
            win.ShowDialog();
            if (win.DialogResult.HasValue && win.DialogResult.Value)
            {
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka }, this);
            }
        }

        private void Editjudoka_Click(object sender, RoutedEventArgs e)
        {
            // The row comes from the button's Tag; a missing or non-vue_judoka Tag ends the
            // handler before any context is opened.
            vue_judoka vjudoka = (sender as RadButton).Tag as vue_judoka;
            if (vjudoka == null)
                return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Convert vue_judoka en Judoka
                Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(vjudoka, DC);
                EditJudoka(judoka, DC);
            }
        }

        private void GridView1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement o = e.OriginalSource as FrameworkElement;
            // The grid row containing the clicked element is searched upward; clicks outside a
            // row, such as on a header or empty space, give no row and are ignored.
            var gridRow = o.ParentOfType<GridViewRow>();
            if (gridRow != null)
            {
                var tag = gridRow.Item as vue_judoka;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Judoka judoka = OutilsInscription.GetJudokaByVueJudoka(tag, DC);
                    EditJudoka(judoka, DC);
                }
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Export window 1 for this event with no phase or mat; the team window runs its hide
            // storyboard while the modal export is open and its show storyboard after.
            var win = new ExportControl(1);
            win.Epreuve = _epreuve;
            win.Phase = null;
            win.Tapis = null;
            win.Print = false;
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            win.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as Export_Click but with Print set to true.
            var win = new ExportControl(1);
            win.Epreuve = _epreuve;
            win.Phase = null;
            win.Tapis = null;
            win.Print = true;
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            win.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }


        private void BoutonScanner_Click(object sender, RoutedEventArgs e)
        {
            (DialogControleur.DC as ControleurEquipe).InscriptionActive = this;
            DialogControleur.DC.Scanner.Start();
        }

        private void BoutonPesee_Click(object sender, RoutedEventArgs e)
        {
            // The current scale connection is closed before the settings dialog opens; only a
            // confirmed dialog installs the new Pesee, otherwise the closed object stays in place.
            DialogControleur.DC.Pesee.Close();
            AppGestion.IHM.Common.ParametragePesee p = new AppGestion.IHM.Common.ParametragePesee();
            p.ShowDialog();
            if (p.DialogResult.GetValueOrDefault())
                DialogControleur.DC.Pesee = p.Pesee;
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double totalheight = this.ActualHeight;
            double autreHeight = Menu.ActualHeight;
            // Grid height is the control height minus the menu height and 100, but at least 300:
            // 800 high with a 60 menu gives 640, while 350 high gives 190 and so 300.
            double size = totalheight - (100 + autreHeight);
            GridView1.Height = Math.Max(size, 300);
        }


        private void Equipe_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Saves a team change for one row when its combo loses focus; a focus loss with no
            // selection or no change writes nothing.
            if (!(sender is RadComboBox))
                return;
            var control = (sender as RadComboBox);
            // récupération du judoka voulu pour le changement d'équipe
            var judoka = control.Tag as vue_judoka;
            // récuparation de la valeur voulu pour la modification
            var valeur = control.SelectedItem as Equipe;
            if (valeur == null)
                return;

            // si vale = -1 : new equipe
            if (valeur.id < 0) 
            {
                var win = new EditEquipe(null, judoka);
                win.ShowDialog();
                if (win.DialogResult.HasValue && win.DialogResult.Value)
                {
                    valeur = win.equipe;
                }
                else 
                {
                    SelectEquipeInComboById(control, judoka.equipe);
                    return;
                }
            }

            // Modification (valeurs Non null, différents de la valeur saisie à la base)
            if (judoka == null || valeur == null || judoka.equipe == valeur.id)
                return;
            Judoka judoka_modifie = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The struct starts from the row's current values so only the team differs;
                // SetInscription writes through this context and returns the updated Judoka, which
                // is passed to the controller after the context is disposed.
                noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(judoka);
                s.equipe = valeur.id;
                judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(judoka, s, this, DC, true, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka_modifie }, this);
        }

        private void Grade_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            var control = (sender as RadComboBox);
            // récupération du grade voulu pour la modification
            var valeur = control.SelectedItem as AppGestion.noyau.model.Ceintures;
            // Same pattern as the team combo: a belt selection is saved only when it differs from
            // the judoka's ceinture.
            if (valeur == null)
                return;
            var judoka = control.Tag as vue_judoka;
            // Modification (valeurs Non null, différents de la valeur saisie à la base)
            if (judoka == null || valeur == null || judoka.ceinture == valeur.id)
                return;
            Judoka judoka_modifie = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(judoka);
                s.grade = valeur.id;

                judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(judoka, s, this, DC, true, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka_modifie }, this);
            // After the controller update the combo is set to the belt stored on the returned
            // judoka, so it shows the saved value rather than the raw choice.
            control.SelectedItem = (control.ItemsSource as ICollection<AppGestion.noyau.model.Ceintures>).FirstOrDefault(o => o.id == judoka_modifie.ceinture);
        }

        private void Serie_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // The series box belongs to a team group (its Tag is the GroupViewModel), so one valid
            // integer is written to every judoka of that group whose series differs.
            if (!(sender is TextBox))
                return;
            var control = (sender as TextBox);
            // contrôle dun'entier
            int valeur = 0;
            // Text that is not an integer marks the binding invalid with a message and saves
            // nothing: "2a" is refused, "3" is applied to the group.
            if (!int.TryParse(control.Text, out valeur))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), control.GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid(control.GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid(control.GetBindingExpression(TextBox.TextProperty));
                // récupération de tous les judokas du groupe
                var group = control.Tag as GroupViewModel;
                List<Judoka> new_val = new List<Judoka>();
                // Each changed judoka uses its own context; all results go to the controller in
                // one Update_Judoka call, which still runs with an empty list when no judoka
                // changed.
                foreach (vue_judoka judoka in group.Group.Items)
                {
                    if (judoka == null || judoka.serie == valeur)
                        continue;
                    var vjudoka = judoka as vue_judoka;
                    Judoka judoka_modifie = null;
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vjudoka);
                        s.serie = valeur;

                        judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(vjudoka, s, this, DC, true, true);

                        new_val.Add(judoka_modifie);
                    }
                }
                DialogControleur.DC.Update_Judoka(new_val, this);
            }
        }

        private void Serie2_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Same steps as Serie_LostFocus_1, applied to serie2 instead of serie.
            if (!(sender is TextBox))
                return;
            var control = (sender as TextBox);
            // contrôle dun'entier
            int valeur = 0;
            if (!int.TryParse(control.Text, out valeur))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), control.GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas une série valide.";
                Validation.MarkInvalid(control.GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid(control.GetBindingExpression(TextBox.TextProperty));
                // récupération de tous les judokas du groupe
                var group = control.Tag as GroupViewModel;
                List<Judoka> new_val = new List<Judoka>();
                foreach (vue_judoka judoka in group.Group.Items)
                {
                    if (judoka == null || judoka.serie2 == valeur)
                        continue;
                    var vjudoka = judoka as vue_judoka;
                    Judoka judoka_modifie = null;
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vjudoka);
                        s.serie2 = valeur;

                        judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(vjudoka, s, this, DC, true, true);
                        new_val.Add(judoka_modifie);
                    }
                }
                DialogControleur.DC.Update_Judoka(new_val, this);
            }
        }

        private void Qualifie_LostFocus(object sender, RoutedEventArgs e)
        {
            // Qualification combo of a team group: the selected value is written to qualifieE1 of
            // each member whose qualifie1 differs, through the entity and SaveChanges rather than
            // SetInscription.
            if (!(sender is RadComboBox))
                return;
            var control = (sender as RadComboBox);
            // contrôle dun'entier
            if (control.SelectedItem == null)
                return;
            // SelectedItem is unboxed straight to int, so the combo's items have to be boxed ints.
            int valeur = (int)control.SelectedItem;

            // récupération de tous les judokas du groupe
            var group = control.Tag as GroupViewModel;
            List<Judoka> new_val = new List<Judoka>();
            foreach (vue_judoka judoka in group.Group.Items)
            {
                if (judoka == null || judoka.qualifie1 == valeur)
                    continue;
                Judoka judoka_modifie = null;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    judoka_modifie = noyau.Tools.OutilsInscription.GetJudokaByVueJudoka(judoka, DC);
                    judoka_modifie.qualifieE1 = valeur;
                    DC.SaveChanges();
                    new_val.Add(judoka_modifie);

                }
            }
            // The controller is notified only when at least one judoka changed.
            if (new_val.Count > 0)
            {
                DialogControleur.DC.Update_Judoka(new_val, this);

            }
        }

        private void Poids_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox))
                return;
            var control = (sender as TextBox);
            // contrôle du poids
            var vj = control.Tag as vue_judoka;
            decimal resultat = 0;
            // A comma becomes a dot and the text is parsed with the invariant culture, so "62,35"
            // and "62.35" both read as 62.35.
            string e_ = control.Text.ToString().Replace(",", ".");

            if (!Decimal.TryParse(e_, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out resultat))
            {
                ValidationError validationError = new ValidationError(new ExceptionValidationRule(), control.GetBindingExpression(TextBox.TextProperty));
                validationError.ErrorContent = "Ce n'est pas un poids valide.";
                Validation.MarkInvalid(control.GetBindingExpression(TextBox.TextProperty), validationError);
            }
            else
            {
                Validation.ClearInvalid(control.GetBindingExpression(TextBox.TextProperty));
                // 1 chiffre après la virgule
                resultat = Math.Truncate(resultat * 10) / 10;

                // A weight equal to the stored one after truncation saves nothing.
                if (vj == null || vj.poidsMesure == resultat)
                    return;
                Judoka judoka_modifie = null;
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // Application d'une nouvelle catégorie de poids en fonction du poids saisi
                    // si le judoka n'a pas d'épreuve
                    vue_epreuve epreuve = null;

                    // A new weight category is chosen only when the judoka has no EpreuveJudoka
                    // row; then the first event of this team event with poidsMin <= weight <
                    // poidsMax and the same sex (true as 1) is used, e.g. 66.0 falls in [66, 73)
                    // and not in [60, 66); with no match the category stays null.
                    EpreuveJudoka ej = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == vj.id);
                    if (ej == null)
                        epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(
                            o => o.id_epreuve_equipe == _epreuve.id
                        && o.poidsMin <= resultat && resultat < o.poidsMax && o.sexe == (vj.sexe ? 1 : 0));


                    // s.epreuve stays null when the judoka already had an event or no range
                    // matched.
                    noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vj);
                    s.poids = resultat;
                    s.epreuve = epreuve;

                    judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(vj, s, this, DC, true, true);
                }

                DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka_modifie }, this);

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
                // Marking the key handled stops the grid from also acting on Up, Down or Enter
                // after focus has moved.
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
            var control = (sender as CheckBox);

            var vj = control.Tag as vue_judoka;
            // IsChecked.Value reads a two-state box; a click that leaves the state equal to the
            // row's present value saves nothing.
            if (vj == null || vj.present == control.IsChecked.Value)
                return;

            Judoka judoka_modifie = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vj);
                s.present = control.IsChecked.Value;

                // Presence goes through SetInscription2, unlike the other single-row edits, which
                // use SetInscription.
                judoka_modifie = noyau.Tools.OutilsInscription.SetInscription2(vj, s, this, DC, true);
            }
            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka_modifie }, this);


        }

        private void Observation_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadComboBox))
                return;
            var control = (sender as RadComboBox);
            // récupération du judoka voulu pour le changement d'observation
            var vjudoka = control.Tag as vue_judoka;
            if (vjudoka == null)
                return;
            // récuparation de la valeur voulu pour la modification
            int valeur = control.SelectedIndex;
            
            // Modification (valeurs Non null, différents de la valeur saisie à la base)
            if (vjudoka == null || vjudoka.observation == valeur)
                return;
            Judoka judoka_modifie = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vjudoka);
                s.observation = valeur;

                judoka_modifie = noyau.Tools.OutilsInscription.SetInscription(vjudoka, s, this, DC, true ,true);
            }


            DialogControleur.DC.Update_Judoka(new List<Judoka>() { judoka_modifie }, this);


        }

        private void Equipe_Loaded_1(object sender, RoutedEventArgs e)
        {
            RadComboBox control = (RadComboBox)sender;
            // Team combos are filled on load, only for controls named Equipe that have no items
            // yet, so every row shares the single _sourceEquipe list and sees teams added to it.
            if (control.Name == "Equipe" && control.ItemsSource == null)
            {
                control.ItemsSource = _sourceEquipe;
            }
        }

        private void CheckBoxHeaderPresent_Checked_1(object sender, RoutedEventArgs e)
        {
            // Sets every listed judoka present or absent in parallel with one context each, then
            // reports judokas whose payment keeps them from fighting and sends all results in one
            // Update_Judoka call.
            List<Judoka> new_val = new List<Judoka>();

            var vepreuves = DialogControleur.DC.vepreuves.ToList();
            int nbjudokas = _source.Count;
            var vjudkas = _source.ToList();
            // The checkbox is read once here on the UI thread; the parallel body runs on pool
            // threads and only uses this captured value.
            bool present_bool = ((CheckBox)sender).IsChecked.Value;

            // promotion traitement parallèle
            String statutPaiementProbleme = null;
            Int32 nombreJudokasNonAutorises = 0;
            object lockPaiement = new object();
            // Parallel.ForEach returns only after every judoka is processed, so the counters and
            // new_val are complete when the alerts below are chosen.
            Parallel.ForEach(vjudkas, judoka =>
            {
                DialogControleur.DC.MI_In(true, "Mise à jour IHM ...");
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(judoka);
                    s.present = present_bool;

                    // The two false arguments differ from the single-row edits; this body saves
                    // the context itself after adding the result.
                    var jloc = noyau.Tools.OutilsInscription.SetInscription(judoka, s, this, DC, false, false);

                    // si le judoka est payant, contrôle du statut de paiement
                    if (judoka.estPayante)
                    {
                        // A paying judoka is counted when its status is Present_prepaye or
                        // Inscrit_paye and neither the row before nor the judoka after the update
                        // may fight; the count uses Interlocked and the first status recorded, in
                        // no fixed order across threads, is kept under lockPaiement.
                        if ((judoka.statutPaiement == StatutPaiementEnum.Present_prepaye.ToValue() || judoka.statutPaiement == StatutPaiementEnum.Inscrit_paye.ToValue())
                            && !judoka.autoriseCombattre && !jloc.autoriseCombattre)
                        {
                            Interlocked.Increment(ref nombreJudokasNonAutorises);
                            lock (lockPaiement)
                            {
                                if (statutPaiementProbleme == null)
                                {
                                    statutPaiementProbleme = judoka.statutPaiement;
                                }
                            }
                        }
                    }

                    // List<T> is not thread-safe, so adds go through TimedLock on its SyncRoot.
                    using (TimedLock tl = TimedLock.Lock((new_val as System.Collections.ICollection).SyncRoot))
                    {
                        new_val.Add(jloc);
                    }
                    DC.SaveChanges();
                };
            });

            DialogControleur.DC.MI_In(false, "Mise à jour IHM ...");
            // One blocked judoka gets its payment status in the message; more than one gets a
            // general message asking to check payment.
            if (nombreJudokasNonAutorises == 1)
            {
                // un seul judoka non autorisé à combattre
                var statutPaiement = StatutPaiementEnum_Extension.ByValue(statutPaiementProbleme);
                var annonce = "Le judoka n'est pas autorisé à combattre !" + "\nPaiement: " + statutPaiementProbleme;
                LogTools.Alert(annonce, "Opération Impossible", "OK");
            }
            else if (nombreJudokasNonAutorises > 1)
            {
                LogTools.Alert("Plusieurs judokas ne sont pas autorisés à combattre !\n" +
                    "Vérifier le paiement.", "Opération Impossible", "OK");
            }
            // All results are pushed in one call, then the team grouping is rebuilt.
            DialogControleur.DC.Update_Judoka(new_val, this);
            UpdateGroup();
        }

        private void OrderByPoids_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Header clicks pass change = true: clicking the column already sorted flips its
            // direction, and the direction given here applies only when the key changes.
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
            // Club, comite, ligue and pays keys start in descending order on their first click.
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
        /// Events of type 1 with change false skip the view sort: _source is replaced by the order
        /// OutilsInscription.customSort returns and shown as is; every other case sorts the default
        /// view by poidsMin, the chosen key, then nom.
        /// </summary>
        private void OrderGridView(String by, ListSortDirection dir, bool change)
        {
            // Example: sorted by nom ascending, clicking Nom gives descending; clicking Poids next
            // sets poidsMesure ascending.
            if (_sortBy == by && change)
                _sortDirection = (_sortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
            {
                _sortBy = by;
                _sortDirection = dir;

            }
            if (_epreuve.type == 1 && !change) 
            {
                _source = OutilsInscription.customSort(_source.ToList());
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);
                this.GridView1.ItemsSource = view;
            }
            else 
            {
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);
                if (view != null && view.CanSort)
                {
                    view.SortDescriptions.Clear();
                    // poidsMin is the first key here, so the chosen key only orders rows within
                    // the same weight category, and nom breaks remaining ties.
                    view.SortDescriptions.Add(new SortDescription("poidsMin", ListSortDirection.Ascending));

                    view.SortDescriptions.Add(new SortDescription(_sortBy, _sortDirection));
                    view.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                    // The clicked column shows the current direction, nom shows ascending when it
                    // is not the clicked one, and every other column shows no arrow.
                    foreach (var column in this.GridView1.Columns)
                    {
                        if (column.UniqueName == by)
                            column.SortingState = (_sortDirection == ListSortDirection.Ascending) ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending;
                        else if (column.UniqueName == "nom")
                            column.SortingState = SortingState.Ascending;
                        else
                            column.SortingState = SortingState.None;
                    }
                }
                this.GridView1.ItemsSource = view;
            }
            // Regrouping by team runs after each sort so groups stay in place whatever the order.
            UpdateGroup();
        }
        /// <summary>
        /// Reapplies the stored sort to the current _source view with the same keys as
        /// OrderGridView, but without the type 1 branch and without regrouping.
        /// </summary>
        public void RebindGrid()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(_source);
            if (view != null && view.CanSort)
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription("poidsMin", ListSortDirection.Ascending));

                view.SortDescriptions.Add(new SortDescription(_sortBy, _sortDirection));
                view.SortDescriptions.Add(new SortDescription("nom", ListSortDirection.Ascending));
                foreach (var column in this.GridView1.Columns)
                {
                    if (column.UniqueName == _sortBy)
                        column.SortingState = (_sortDirection == ListSortDirection.Ascending) ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending;
                    else if (column.UniqueName == "nom")
                        column.SortingState = SortingState.Ascending;
                    else
                        column.SortingState = SortingState.None;
                }
            }


            this.GridView1.ItemsSource = view;
        }
        public void UpdateGroup()
        {
            // Any previous grouping is cleared first so repeated calls leave exactly one grouping,
            // by team id in ascending order.
            this.GridView1.GroupDescriptors.Clear();

            
            var gd_equipe= new GroupDescriptor<vue_judoka, Int32, Int32>()
            {
                GroupingExpression = judoka =>  judoka.equipe,
                DisplayContent = "Equipe",
                SortDirection = ListSortDirection.Ascending,
            };
            this.GridView1.GroupDescriptors.Add(gd_equipe);
        }

        private void Removejudoka_Click(object sender, RoutedEventArgs e)
        {
            // All selected rows are checked against Participant before anything is removed; if any
            // one is in a fight an alert is shown and none is removed.
            ICollection<vue_judoka> judokasToRemove = new List<vue_judoka>();
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Participants are loaded once into memory and searched for each selected row.
                var participants = DC.Participant.ToList();
                foreach (vue_judoka vj in this.GridView1.SelectedItems)
                {
                    if (participants.Count(o=>o.judoka == vj.id) > 0) 
                    {
                        string content = "Un ou plusieurs des judoka sélectionnés sont engagés dans des combats!";
                        string header = "Suppression impossible";
                        LogTools.Alert(content, header, "OK");
                        return;
                    }
                    judokasToRemove.Add(vj);
                }
            }
            // The removal is handed to the controller, which gets the whole list in one call.
            DialogControleur.DC.Remove_Judoka(judokasToRemove, this);
        }

        private void RemoveEquipe_Click(object sender, RoutedEventArgs e)
        {
            ICollection<Equipe> equipeToRemove = new List<Equipe>();
            RadButton button = (RadButton)sender;
            GroupViewModel groupe = button.Tag as GroupViewModel;
            // The team id comes from the first judoka of the group, since UpdateGroup groups rows
            // by team id.
            int id_equipe = groupe.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var equipe = DC.Equipe.FirstOrDefault(o => o.id == id_equipe);
                if (equipe != null)
                {
                    equipeToRemove.Add(equipe);
                }
            }
            if (equipeToRemove.Count() > 0)
            {
                ConfirmWindow cf = new ConfirmWindow(new DialogParameters
                {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Etes-vous sûr de vouloir supprimer cette équipe ?",
                    Header = "Suppression de cette équipe",
                });

                cf.ShowDialog();
                // The team is removed only after an explicit Oui; a team id with no database row
                // skips the prompt.
                if (cf.DialogResult.HasValue && cf.DialogResult.Value)
                {
                    DialogControleur.DC.Remove_Equipe(equipeToRemove, this);
                }
            }

            // Handled stops the click from routing further up the visual tree.
            e.Handled = true;
        }

        private void GridView1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Delete with a selection asks for confirmation, then runs the same removal as the
                // button; Removejudoka_Click does not read its arguments, so null is passed.
                if (GridView1.SelectedItems.Count() > 0)
                {
                    ConfirmWindow cf = new ConfirmWindow(new DialogParameters
                    {
                        OkButtonContent = "Oui",
                        CancelButtonContent = "Non",
                        Content = "Etes-vous sûr de vouloir supprimer les judoka sélectionnés ?",
                        Header = "Suppression judoka",
                    });

                    cf.ShowDialog();
                    if (cf.DialogResult.HasValue && cf.DialogResult.Value)
                    {
                        Removejudoka_Click(null, null);
                    }
                }

                // Delete is marked handled even with no selection, so the grid never applies its
                // own delete.
                e.Handled = true;
            }
        }

        private void EditEquipe_Click(object sender, RoutedEventArgs e)
        {
            RadButton button = (RadButton)sender;
            GroupViewModel groupe = button.Tag as GroupViewModel;
            // As in RemoveEquipe_Click, the team id is read from the group's first judoka.
            int id_equipe = groupe.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Equipe equipe = DC.Equipe.FirstOrDefault(o => o.id == id_equipe);
                EditEquipe(equipe, DC);
            }
        }

        private void EditEquipe(Equipe equipe, JudoEntities DC)
        {
            // A team id with no row gives null and opens nothing; only a confirmed editor sends
            // the team to the controller.
            if (equipe == null)
                return;
            var win = new EditEquipe(equipe, null);
            win.ShowDialog();
            if (win.DialogResult.HasValue && win.DialogResult.Value)
            {
                DialogControleur.DC.Update_Equipe(new List<Equipe>() { equipe }, this);
            }
        }

        // import équipe
        private void ImportEquipe_Click(object sender, RoutedEventArgs e)
        {
            // Reads an xlsx file and renames this team's placeholder judokas, whose nom contains
            // JUDOKA in any case, from its cells, walking the weight events of the team event in
            // poidsMin order.
            int equipe, epreuve_eq;
            RadButton button = (RadButton)sender;
            GroupViewModel groupe = button.Tag as GroupViewModel;
            
            // Team and team event ids both come from the group's first judoka.
            equipe = groupe.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;
            epreuve_eq = groupe.Group.Items.OfType<vue_judoka>().FirstOrDefault().idepreuve_equipe;

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Set filter for file extension and default file extension 
            dlg.Filter = "Fichier compétition (*.xlsx)|*.xlsx";

            // This handler runs on the UI thread, so the dialog is shown directly and the file is
            // read synchronously.
            if (dlg.ShowDialog() == true)
            {
                // Open document 
                string filename = dlg.FileName;
                var dt_engagement = ReadEngagement(filename);

                List<Judoka> judoka_modifie = new List<Judoka>();
                // Update Judoka
                var vjudokas = DialogControleur.DC.vjudokas.Where(o => o.equipe == equipe).ToList();

                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    int index_col = 0;
                    // Events with a null id_epreuve_equipe are excluded before comparing;
                    // index_col counts the events walked.
                    foreach (vue_epreuve epreuve in DialogControleur.DC.vepreuves.Where(o => (o.id_epreuve_equipe != null) && (o.id_epreuve_equipe == epreuve_eq)).OrderBy(o => o.poidsMin))
                    {
                        // n° idx dans le vue_judoka
                        int idx_judoka = 0;
                        // idx_judoka counts every judoka of the event, placeholder or not, so each
                        // judoka keeps its own row position.
                        foreach (var v in vjudokas.Where(o => o.idepreuve == epreuve.id))
                        {
                            if (v.nom.ToUpper().Contains("JUDOKA"))
                            {
                                var judoka = OutilsInscription.GetJudokaByVueJudoka(v, DC);

                                // Index = 8 + judoka position + 4 × event position: the first
                                // judoka of the first event reads index 8, the second judoka of
                                // the second event 9 + 1 + 4 − 1 = 13; on the first sheet index 8
                                // is sheet row 9, and positions 4 and 5 are columns E and F.
                                int row = 9 + idx_judoka + index_col * 4 - 1;
                                // Columns 4 and 5 of the row hold the surname and first name; the
                                // row is used when either one is filled. ReadEngagement places
                                // each cell at the position of its column letter, and a missing
                                // row or cell reads as empty.
                                string[] ligne = row < dt_engagement.Count ? dt_engagement.ElementAt(row) : new string[0];
                                string nom = ligne.Length > 4 ? ligne[4] : "";
                                string prenom = ligne.Length > 5 ? ligne[5] : "";
                                if (!String.IsNullOrWhiteSpace(nom) || !String.IsNullOrWhiteSpace(prenom))
                                {
                                    judoka.nom = nom;
                                    judoka.prenom = prenom;
                                    // Each rename is saved at once; the renamed judokas reach the
                                    // controller together after the loop.
                                    DC.SaveChanges();
                                    judoka_modifie.Add(judoka);
                                }
                            }
                            idx_judoka++;
                        }
                        index_col++;
                    }
                }
                DialogControleur.DC.Update_Judoka(judoka_modifie, this);
            }
        }
        // read excel
        private List<string[]> ReadEngagement(string filename)
        {
            // Returns one string array per sheet row for all worksheets in workbook order, each
            // array indexed by column position.
            List<string[]> vlist = new List<string[]>();
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(filename, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                SharedStringTablePart sstpart = workbookPart.SharedStringTablePart;

                // For each worksheet
                foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
                {
                    // The first SheetData of the worksheet is the one read.
                    SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                    // baseRow is where this worksheet starts in the list, so a later sheet's rows
                    // follow the earlier ones and its row 1 lands at index baseRow.
                    int baseRow = vlist.Count;
                    foreach (Row r in sheetData.Elements<Row>())
                    {
                        // Rows left out of the file are added as empty rows so list positions
                        // follow the sheet row numbers.
                        if (r.RowIndex != null)
                        {
                            // With baseRow 0, after row 2 at index 1, reaching row 5 adds two
                            // empty arrays for rows 3 and 4, so row 5 lands at index 4.
                            while (vlist.Count < baseRow + (long)r.RowIndex.Value - 1)
                                vlist.Add(new string[0]);
                        }
                        var l = r.Elements<Cell>().ToList();
                        string[] liste = new string[l.Count];
                        int i = 0;
                        foreach (var c in l)
                        {
                            if (c.CellValue != null)
                            {
                                if (sstpart != null)
                                {
                                    // A shared-string cell holds an index into the shared string
                                    // table; any other cell keeps its raw text, and a cell without
                                    // a value becomes "".
                                    if (c.DataType != null && c.DataType == CellValues.SharedString)
                                        liste[i] = sstpart.SharedStringTable.ChildElements[Int32.Parse(c.CellValue.InnerText)].InnerText;
                                    else
                                        liste[i] = c.CellValue.Text;
                                }
                                else
                                    liste[i] = c.CellValue.Text;
                            }
                            else
                            {
                                liste[i] = "";
                            }
                            i++;
                        }
                        // Cells are placed at the position of their column letter; missing cells
                        // leave empty strings.
                        int[] colonnes = new int[l.Count];
                        int suivante = 0;
                        // A cell's position is its column letter index but never before the slot
                        // after the previous cell, and a cell without a reference takes that next
                        // slot: cells at A, C and D give positions 0, 2 and 3 in a four-slot row
                        // with slot 1 empty.
                        for (int k = 0; k < l.Count; k++)
                        {
                            int col = l[k].CellReference != null ? ColonneIndex(l[k].CellReference.Value) : suivante;
                            colonnes[k] = Math.Max(col, suivante);
                            suivante = colonnes[k] + 1;
                        }
                        string[] ligneCellules = Enumerable.Repeat("", suivante).ToArray();
                        for (int k = 0; k < l.Count; k++)
                            ligneCellules[colonnes[k]] = liste[k];
                        vlist.Add(ligneCellules);
                    }
                }
            }
            return vlist;
        }

        /// <summary>
        /// Letters are read as base 26 with A = 1 up to the first non-letter, then 1 is subtracted:
        /// "E9" gives 5 and returns 4, "AA3" gives 27 and returns 26; no letters returns -1, which
        /// Math.Max in ReadEngagement replaces with the next free slot.
        /// </summary>
        private static int ColonneIndex(string reference)
        {
            int col = 0;
            foreach (char ch in reference ?? "")
            {
                if (!char.IsLetter(ch))
                    break;
                col = col * 26 + (char.ToUpperInvariant(ch) - 'A' + 1);
            }
            return col - 1;
        }

        private void PresentEquipe_Click(object sender, RoutedEventArgs e)
        {

            CheckBox button = (CheckBox)sender;
            // The new state is read from the group's checkbox and applied to every member whose
            // cached presence differs.
            bool present_bool = button.IsChecked.Value;
            GroupViewModel groupe = button.Tag as GroupViewModel;
            if (groupe == null)
                return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                List<Judoka> new_judoka = new List<Judoka>();
                foreach (vue_judoka vj0 in groupe.Group.Items.OfType<vue_judoka>())
                {
                    vue_judoka vj = null;
                    // Each row is looked up again in the controller's vjudokas under a lock on its
                    // SyncRoot, so the cached values, not the grid row, decide whether it changes.
                    using (TimedLock tl = TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
                    {
                        vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == vj0.id);
                    }

                    if (!(vj.present == present_bool))
                    {
                        noyau.Tools.OutilsInscription.SetInscriptionStruct s = new noyau.Tools.OutilsInscription.SetInscriptionStruct(vj);
                        s.present = present_bool;
                        // The caller is passed as null here and to Update_Judoka, unlike the other
                        // edits, which pass this control.
                        var jloc = noyau.Tools.OutilsInscription.SetInscription(vj, s, null, DC, true, true);

                        new_judoka.Add(jloc);
                    }
                }
                // The controller is notified only when at least one member changed.
                if (new_judoka.Count > 0)
                    DialogControleur.DC.Update_Judoka(new_judoka, null);
            }
        }

        private void ButCheck_Click(object sender, RoutedEventArgs e)
        {
            // Switches the team window's animated view to the registration screen for this event.
            DialogControleur.windows_equipe.AnimationWin.ChangeToInscription(_epreuve);
        }

        public Phase Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
            }
        }
        public int? Tapis
        {
            get
            {
                return _tapis;
            }
            set
            {
                _tapis = value;
            }
        }
        public bool Print
        {
            get
            {
                return _print;
            }
            set
            {
                _print = value;
            }
        }

        private void PeseeEquipe_Click(object sender, RoutedEventArgs e)
        {
            RadButton button = (RadButton)sender;
            GroupViewModel groupe = button.Tag as GroupViewModel;
            // The team id comes from the group's first judoka and the team is loaded before the
            // worker starts, since the export only needs its label.
            int id_equipe = groupe.Group.Items.OfType<vue_judoka>().FirstOrDefault().equipe;
            Equipe equipe = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                equipe = DC.Equipe.FirstOrDefault(o => o.id == id_equipe);
            }

            // Initialize the background worker.
            BackgroundWorker backgroundWorker;
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(ExportWorker.ExportWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportWorker.ExportCompleted);
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = false;

            // Landscape team registration export without logo, for this event with the stored
            // phase, mat and print flag; ExportWorker's handlers do the work and the completion.
            var export = new ExportStruct { WithLogo = false, Selected = ExportEnum.InscriptionEquipe, Landscape = true };

            export.Epreuves = new List<vue_epreuve_interface>() { _epreuve };
            export.Phases = new List<Phase>() { _phase };
            export.Tapis = _tapis;
            // The team label fills ExportPeseeClub when that field equals the empty string.
            if (export.ExportPeseeClub == "")
                export.ExportPeseeClub = equipe.libelle;
            export.Print = _print;
            backgroundWorker.RunWorkerAsync(export);
        }

        private void SelectEquipeInComboById(RadComboBox comboBoxEquipe, int equipeId) 
        {
            // Selects by index the first item whose id matches; with no match the selection is
            // left as it is, and each item is cast to Equipe without a check.
            int i = 0;
            foreach (var item in comboBoxEquipe.ItemsSource)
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

        private void OrderByStatutPaiement_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // Payment status sorting starts ascending and flips on a second click like the other
            // headers.
            OrderGridView("statutPaiement", ListSortDirection.Ascending, true);
        }
    }
}
