/*
 * Builds a navigation tree of events (epreuves), grouped by competition in name order and then by
 * age category, and shows the detail control of whichever event the user clicks. ModifyEpreuve
 * adds, refreshes or removes one event. It refreshes that event's cached judoka list, creates
 * competition and age-category panels on demand, and keeps _epreuves and the list boxes in step.
 * InitTree rebuilds everything by calling it for each event. XML import and export run on
 * BackgroundWorker threads, show their file dialogs through the dispatcher and share one
 * completion handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour ListeEpreuvesControl.xaml
    /// </summary>
    public partial class ListeEpreuvesControl : UserControl
    {
        /// <summary>
        /// Returns null rather than throwing when the event has no control yet, for example before
        /// InitTree has run or after the event was deleted.
        /// </summary>
        public EpreuveControl GetEpreuve(int epreuveId)
        {
            if (_epreuves.ContainsKey(epreuveId))
            {
                return _epreuves[epreuveId];
            }

            return null;

        }

        /// <summary>
        /// Inserts the competition's block at position index in Tree so that the visual order
        /// matches the name-sorted _controls list, and returns the empty panel bar that
        /// age-category items are added to.
        /// </summary>
        private RadPanelBar CreatePanelCompetition(Competition competition, int index)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Vertical;
            Tree.Children.Insert(index, stack);

            StackPanel stackTitle = new StackPanel() { VerticalAlignment = VerticalAlignment.Top };
            TextBlock title = new TextBlock();
            title.Text = competition.nom;
            title.Style = Resources["Header1TextStyle"] as Style;
            stackTitle.Children.Add(title);
            stack.Children.Add(stackTitle);

            RadPanelBar result = new RadPanelBar();
            StyleManager.SetTheme(result, new Expression_DarkTheme());
            stack.Children.Add(result);

            return result;

        }

        /// <summary>
        /// Creates one expandable item per age category inside the competition's panel bar; the
        /// caller must set ItemsSource to an ObservableCollection, because ModifyEpreuve casts it
        /// back to that type to insert and remove events.
        /// </summary>
        private RadListBox CreatePanelCategorieAge(vue_epreuve epreuve, RadPanelBar panelBar)
        {
            RadPanelBarItem item = new RadPanelBarItem();
            item.Header = epreuve.nom_cateage;
            item.ExpandAll();
            panelBar.Items.Add(item);
            RadListBox listBox = new RadListBox();
            StyleManager.SetTheme(listBox, new Expression_DarkTheme());
            listBox.ItemTemplate = Resources["ListEpreuveTemplate"] as DataTemplate;
            item.Items.Add(listBox);
            // Every age-category list shares this handler, which is how a click in any list
            // reaches the detail panel.
            listBox.MouseUp += CatePoids_Click;

            return listBox;

        }
        /// <summary>
        /// The tree is not built here; it stays empty until InitTree or UpdateControls is called.
        /// </summary>
        public ListeEpreuvesControl(OutilsTools.MontreInformation1 MI)
        {
            InitializeComponent();
        }

        public void UpdateControls(JudoEntities DC)
        {
            InitTree(DC, null);
        }

        /// <summary>
        /// Clears all three structures together so that no stale control or panel survives the
        /// rebuild. Events are then replayed in DialogControleur.DC.vepreuves order, which is also
        /// the order ModifyEpreuve uses to compute insert positions.
        /// </summary>
        public void InitTree(JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            _epreuves.Clear();
            _controls.Clear();
            Tree.Children.Clear();
            var listeEpreuve = DialogControleur.DC.vepreuves.ToList();
            int i = 0;
            int count = listeEpreuve.Count;
            foreach (var epreuve in listeEpreuve)
            {
                if (MI != null)
                {
                    i++;
                    // Progress runs from just above 20 up to 100: with 4 events, the first reports
                    // 1*80/4+20 = 40 and the last 100. With no events the loop never runs, so
                    // count is never a zero divisor.
                    MI.Invoke(i * 80 / count + 20, 100, "Chargement des " + epreuve.ToString());
                }
                ModifyEpreuve(epreuve, false, DC);
            }

        }

        /// <summary>
        /// Maps event id to its detail control; an id is present exactly while its event is shown
        /// in a list box.
        /// </summary>
        private IDictionary<int, EpreuveControl> _epreuves = new Dictionary<int, EpreuveControl>();
        /// <summary>
        /// One entry per competition shown, kept sorted by name in the same order as the blocks in
        /// Tree.
        /// </summary>
        private List<ListCompetitionStruct> _controls = new List<ListCompetitionStruct>();
        public void ModifyEpreuve(vue_epreuve epreuve, bool delete, JudoEntities DC)
        {

            // Both collections are locked, vjudokas outer and vjudokas_epreuve inner, so that the
            // per-event judoka list is rebuilt from a consistent snapshot; any other code that
            // takes both locks should use the same order.
            using (TimedLock lockJudokas = TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
            {
                using (TimedLock lockJudokasEpreuve = TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas_epreuve).SyncRoot))
                {
                    // The old list is dropped first because Add would throw on an existing key; on
                    // delete nothing is re-added, so the event loses its cached entry.
                    if (DialogControleur.DC.vjudokas_epreuve.ContainsKey(epreuve.id))
                    {
                        DialogControleur.DC.vjudokas_epreuve.Remove(epreuve.id);
                    }
                    if (!delete)
                    {
                        DialogControleur.DC.vjudokas_epreuve.Add(epreuve.id, DialogControleur.DC.vjudokas.Where(o => o.idepreuve == epreuve.id).ToList());
                    }
                }
            }
            //mise en place de la competition si besoin
            ListCompetitionStruct competStruct = _controls.FirstOrDefault(o => o.competition == epreuve.competition);
            if (competStruct == null)
            {
                Competition compet = DC.Competition.FirstOrDefault(o => o.id == epreuve.competition);
                // When the competition row cannot be found, the method returns before touching any
                // list box or _epreuves, so the event is simply not shown.
                if (compet == null) return; // c'est grav
                                            //On cherche le bon index à insérer dans l'arbrescence
                int index = 0;
                // Walks the sorted list and stops at the first competition whose name sorts after
                // the new one; for existing names A and C, a new B gets index 1.
                foreach (var itemCompet in _controls)
                {
                    if (itemCompet.nom.CompareTo(epreuve.nom_compet) > 0) break;
                    index++;
                }

                competStruct = new ListCompetitionStruct() { competition = epreuve.competition, nom = epreuve.nom_compet, panelCompet = CreatePanelCompetition(compet, index), cateage=new List<ListCateAgeStruct>() };
                _controls.Insert(index, competStruct);
            }

            ListCateAgeStruct cateageStruct = competStruct.cateage.FirstOrDefault(o => o.categorieAge == epreuve.categorieAge);
            // Age categories are appended in first-seen order, not sorted.
            if (cateageStruct == null)
            {
                var listbox = CreatePanelCategorieAge(epreuve, competStruct.panelCompet);
                listbox.ItemsSource = new ObservableCollection<vue_epreuve>();
                cateageStruct = new ListCateAgeStruct() { categorieAge = epreuve.categorieAge, listBox = listbox };
                competStruct.cateage.Add(cateageStruct);
            }


            // An existing entry is removed from every list box, not only the current one, because
            // the event's competition or age category may have changed since it was inserted.
            if (_epreuves.ContainsKey(epreuve.id))
            {
                _epreuves.Remove(epreuve.id);

                foreach (var competItem in _controls)
                {
                    foreach (var cateItem in competItem.cateage)
                    {
                        var item = (cateItem.listBox.ItemsSource as ObservableCollection<vue_epreuve>).FirstOrDefault(o => o.id == epreuve.id);
                        if (item != null)
                        {
                            (cateItem.listBox.ItemsSource as ObservableCollection<vue_epreuve>).Remove(item);
                        }
                    }
                }
            }

            if (!delete)
            {
                // The position is the number of events with the same competition and age category
                // that come before this one in vepreuves. If ids 5, 7 and 9 share a category, id 9
                // goes to position 2. The earlier events must already be in the list, or Insert
                // throws; InitTree guarantees this by walking vepreuves in the same order.
                int index = 0;
                foreach (var item in DialogControleur.DC.vepreuves)
                {

                    if (item.competition == epreuve.competition && item.categorieAge == epreuve.categorieAge)
                    {
                        if (item.id == epreuve.id) break;
                        index++;
                    }
                }

                var control = new EpreuveControl(epreuve, false);
                _epreuves.Add(epreuve.id, control);
                // The control is built once here and reused on every click, so the detail view
                // reflects the event as it was at its last ModifyEpreuve call.
                control.InitControls(epreuve, "Inscription");

                (cateageStruct.listBox.ItemsSource as ObservableCollection<vue_epreuve>).Insert(index, epreuve);
            }

        }

        private class ListCompetitionStruct
        {
            public int competition { get; set; }
            public string nom { get; set; }
            public RadPanelBar panelCompet { get; set; }

            public List<ListCateAgeStruct> cateage { get; set; }


        }

        private class ListCateAgeStruct
        {
            public int categorieAge { get; set; }

            public RadListBox listBox { get; set; }
        }

        /// <summary>
        /// Runs on the worker thread. The dialog is shown through Dispatcher.Invoke because it must
        /// run on the UI thread; cancelling it leaves the data untouched.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker BcW = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Chargement ...");

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Show open file dialog box
            Nullable<bool> result = (Nullable<bool>)Dispatcher.Invoke(new Func<Nullable<bool>>(() => dlg.ShowDialog()));

            // Process open file dialog box results
            if (result == true)
            {
                // Load document
                string filename = dlg.FileName;
                using (FileStream fileStream = new FileStream(filename, FileMode.Open))
                {
                    System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Load(fileStream);
                    var el = xml.Descendants("serverjudo").FirstOrDefault();
                    // A file without a serverjudo element is rejected with an alert and nothing is
                    // saved.
                    if (el == null)
                    {
                        string msg = "Le format de fichier est incorect !";
                        string instance = "Imporation";
                        LogTools.Alert(msg, instance, "OK");
                        return;
                    }
                    IList<Judoka> data = new List<Judoka>();
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        // Saves the imported results through a short-lived context and collects
                        // the affected judokas into data, which then refresh the shared state
                        // after the context is disposed.
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(el, DC, ref data, false);
                    }
                    DialogControleur.DC.Update_Judoka(data, null);
                }
            }

        }

        /// <summary>
        /// Shared by import and export: it hides the loading indicator shown in DoWork, and any
        /// exception thrown in DoWork arrives here as args.Error and is shown as an alert.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {


            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null)
            {
                LogTools.Alert(args.Error.Message, "Chargement ...", "OK");
            }

        }

        private void ButImporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker BcW = new BackgroundWorker();
            BcW.DoWork += new DoWorkEventHandler(Importer);
            BcW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            BcW.WorkerReportsProgress = false;
            BcW.WorkerSupportsCancellation = true;
            BcW.RunWorkerAsync();
        }

        /// <summary>
        /// The export document is built before the dialog opens, so the database is queried even
        /// when the user then cancels.
        /// </summary>
        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker BcW = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Chargement ...");

            System.Xml.Linq.XDocument xml = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                xml = AppGestion.Server.Communication.Common.ExportPesee(DC);
            }


            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            // Show save file dialog box
            Nullable<bool> result = (Nullable<bool>)Dispatcher.Invoke(new Func<Nullable<bool>>(() => dlg.ShowDialog()));

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                string filename = dlg.FileName;
                // FileMode.Create overwrites an existing file of the same name.
                using (FileStream fileStream = new FileStream(filename, FileMode.Create))
                {
                    xml.Save(fileStream);

                }
            }

        }

        private void ButExporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker BcW = new BackgroundWorker();
            BcW.DoWork += new DoWorkEventHandler(Exporter);
            BcW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            BcW.WorkerReportsProgress = false;
            BcW.WorkerSupportsCancellation = true;
            BcW.RunWorkerAsync();
        }

        /// <summary>
        /// Clicks outside a list item, such as on empty list space, find no RadListBoxItem and do
        /// nothing.
        /// </summary>
        private void CatePoids_Click(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as FrameworkElement;
            var catePoids = originalSource.ParentOfType<RadListBoxItem>();
            if (catePoids != null)
            {
                var selectedEpreuve = (catePoids as FrameworkElement).DataContext as vue_epreuve;
                foreach (var competItem in _controls)
                {
                    foreach (var cateItem in competItem.cateage)
                    {
                        // Clears selections in every other competition or age-category list, so
                        // that only the clicked list keeps a highlighted event.
                        if (competItem.competition != selectedEpreuve.competition || cateItem.categorieAge != selectedEpreuve.categorieAge)
                        {
                            cateItem.listBox.SelectedItems.Clear();
                        }
                    }
                }


                // The header is the age category, sex label and weight category joined by spaces.
                DialogControleur.windows_individuel.Epreuve_Name.Content = selectedEpreuve.nom_cateage + " " + selectedEpreuve.lib_sexe + " " + selectedEpreuve.nom_catepoids;
                // The indexer throws if the event has no control, so every event shown in a list
                // must have been added through ModifyEpreuve.
                EpreuveControl epreuve = _epreuves[selectedEpreuve.id];



                TransitionPanel.Content = epreuve;

            }
        }




        /// <summary>
        /// Expand and collapse are mirror images: each shows the tree or hides it, swaps which
        /// button is visible and switches the menu between horizontal and vertical layout.
        /// </summary>
        private void ButExpand_Click_1(object sender, RoutedEventArgs e)
        {
            Tree.Visibility = Visibility.Visible;
            ButColapse.Visibility = Visibility.Visible;
            ButExpand.Visibility = Visibility.Collapsed;
            MenuPanel.Orientation = Orientation.Horizontal;
        }

        private void ButColapse_Click_1(object sender, RoutedEventArgs e)
        {
            Tree.Visibility = Visibility.Collapsed;
            ButColapse.Visibility = Visibility.Collapsed;
            ButExpand.Visibility = Visibility.Visible;
            MenuPanel.Orientation = Orientation.Vertical;

        }
    }
}
