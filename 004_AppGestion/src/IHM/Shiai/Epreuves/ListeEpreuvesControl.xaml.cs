/*
 * Builds a side panel that lists events (epreuves) grouped by competition, and keeps one
 * EpreuveControl per event id to show when an item is clicked. InitTree clears all state and
 * replays ModifyEpreuve for each event in DialogControleur.DC.vepreuves. ModifyEpreuve is also the
 * add, update and delete path: it refreshes the shared vjudokas_epreuve cache under locks, creates
 * competition panels on demand in name order, and inserts the event at its position among that
 * competition's events. _controls, _epreuves and the list boxes' ObservableCollections must stay
 * in step, because clicks look up _epreuves by item id. Weigh-in XML import and export run on
 * BackgroundWorker threads and share one completion handler.
 */
using Tools.Outils;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppGestion.noyau.model;
using Tools;
using AppGestion.Controles;
using System.Xml.Linq;
using System.Collections;
using Microsoft.Win32;
using AppGestion.Server.Communication;
using System.IO;
using static Tools.Outils.OutilsTools;

namespace AppGestion.IHM.Shiai.Epreuves
{
	public partial class ListeEpreuvesControl : UserControl
	{
		/// <summary>
		/// One competition's entry: its id, its name (used to keep panels sorted), the panel bar
		/// built for it, and its list groups.
		/// </summary>
		private class ListCompetitionStruct
		{
			public int competition { get; set; }
			public string nom { get; set; }
			public RadPanelBar panelCompet { get; set; }
			public List<ListCateAgeStruct> cateage { get; set; }
		}

		/// <summary>
		/// A list group inside a competition. ModifyEpreuve only ever creates categorieAge 0, so
		/// each competition holds a single list.
		/// </summary>
		private class ListCateAgeStruct
		{
			public int categorieAge { get; set; }
			public RadListBox listBox { get; set; }
		}

		/// <summary>
		/// Event id to detail control. ModifyEpreuve fills it, and GetEpreuve and CatePoids_Click
		/// read it.
		/// </summary>
		private IDictionary<int, EpreuveControl> _epreuves = new Dictionary<int, EpreuveControl>();

		/// <summary>
		/// Returns null instead of throwing when no control exists for the id.
		/// </summary>
		public EpreuveControl GetEpreuve(int epreuveId)
		{
			if (_epreuves.ContainsKey(epreuveId))
				return _epreuves[epreuveId];
			return null;
		}

		List<ListCompetitionStruct> _controls = new List<ListCompetitionStruct>();
        /// <summary>
        /// Builds the whole tree at once with a context that is disposed afterwards; MI receives
        /// loading progress.
        /// </summary>
        public ListeEpreuvesControl(OutilsTools.MontreInformation1 MI)
        {
            InitializeComponent();
			using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			{
                InitTree(DC, MI);
            }
		}

        /// <summary>
        /// Rebuilds the tree without progress reporting.
        /// </summary>
        public void UpdateControls(JudoEntities DC)
        {
            InitTree(DC, null);
        }

        public void InitTree(JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
			_epreuves.Clear();
			_controls.Clear();
			Tree.Children.Clear();
			// Takes a snapshot so that the count m is fixed while each event is replayed.
			ICollection<vue_epreuve> epreuves = DialogControleur.DC.vepreuves.ToList();
			int i = 0;
			int m = epreuves.Count;
			foreach (var epreuve in epreuves)
			{
				if (MI != null)
				{
					i++;
					// Integer progress from just above 20 up to 100: with m = 4 the calls report
					// 40, 60, 80 and 100.
					MI(i * 80 / m + 20, 100, "Chargement des " + epreuve.ToString());
				}

				ModifyEpreuve(epreuve, false, DC);
			}
		}

		/// <summary>
		/// Inserts a vertical stack at index in Tree, holding a name header and a dark-themed
		/// RadPanelBar, so that visual order matches the order of _controls.
		/// </summary>
		private RadPanelBar CreatePanelCompetition(Competition competition, int index)
		{
			StackPanel panel = new StackPanel();
			panel.Orientation = Orientation.Vertical;
			Tree.Children.Insert(index, panel);

			StackPanel h = new StackPanel();
			h.VerticalAlignment = VerticalAlignment.Top;

			TextBlock t = new TextBlock();
			t.Text = competition.nom;
			t.Style = Resources["Header1TextStyle"] as Style;
			h.Children.Add(t);
			panel.Children.Add(h);

			RadPanelBar panelBar = new RadPanelBar();
			StyleManager.SetTheme(panelBar, new Expression_DarkTheme());
			panel.Children.Add(panelBar);
			return panelBar;
		}

		/// <summary>
		/// Adds an expanded "Tous" item holding a RadListBox drawn with ListEpreuveTemplate;
		/// mouse-up on the list is routed to CatePoids_Click.
		/// </summary>
		private RadListBox CreatePanelCategorieAge(vue_epreuve epreuve, RadPanelBar panelBar)
		{
			var selectPanel = new RadPanelBarItem();
			selectPanel.Header = "Tous";
			selectPanel.ExpandAll();
			panelBar.Items.Add(selectPanel);

			RadListBox panelItem = new RadListBox();
			StyleManager.SetTheme(panelItem, new Expression_DarkTheme());
			panelItem.ItemTemplate = this.Resources["ListEpreuveTemplate"] as DataTemplate;
			selectPanel.Items.Add(panelItem);
			panelItem.MouseUp += new MouseButtonEventHandler(CatePoids_Click);
			return panelItem;
		}

		/// <summary>
		/// Adds, replaces or (with delete) removes one event in the cache, the panels and
		/// _epreuves. Calling it for an id already present replaces the old entry.
		/// </summary>
		public void ModifyEpreuve(vue_epreuve epreuve, bool delete, JudoEntities DC)
		{
			// Takes the vjudokas lock and then the vjudokas_epreuve lock, and rebuilds this
			// event's judoka list from vjudokas. On delete the cache entry is only removed.
			using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
			using (TimedLock.Lock((DialogControleur.DC.vjudokas_epreuve as ICollection).SyncRoot))
			{
				if (DialogControleur.DC.vjudokas_epreuve.ContainsKey(epreuve.id))
					DialogControleur.DC.vjudokas_epreuve.Remove(epreuve.id);

			if (!delete)
				DialogControleur.DC.vjudokas_epreuve.Add(epreuve.id, DialogControleur.DC.vjudokas.Where(o => o.idepreuve == epreuve.id).ToList());
			}

			ListCompetitionStruct competition = _controls.FirstOrDefault(o => o.competition == epreuve.competition);
			if (competition == null)
			{
				// If the competition is missing from the database, the method returns here, after
				// the cache has already been updated.
				Competition competitionDb = DC.Competition.FirstOrDefault(o => o.id == epreuve.competition);
				if (competitionDb == null)
					return;
				// Insertion point is the first existing entry whose name sorts after the new one:
				// with "A" and "C" present, "B" gets index 1.
				int index = 0;
				foreach (var item in _controls)
				{
					if (item.nom.CompareTo(epreuve.nom_compet) > 0)
						break;
					index++;
				}
				competition = new ListCompetitionStruct()
				{
					competition = epreuve.competition,
					nom = epreuve.nom_compet,
					panelCompet = CreatePanelCompetition(competitionDb, index),
					cateage = new List<ListCateAgeStruct>()
				};
				_controls.Insert(index, competition);
			}

			// Reuses the competition's single list, creating it with an empty observable source on
			// first use.
			ListCateAgeStruct cateAgeCollection = competition.cateage.FirstOrDefault(o => o.categorieAge == 0);
			if (cateAgeCollection == null)
			{
				RadListBox listPanel = CreatePanelCategorieAge(epreuve, competition.panelCompet);
				listPanel.ItemsSource = new ObservableCollection<vue_epreuve>();
				
				cateAgeCollection = new ListCateAgeStruct()
				{
					categorieAge = 0,
					listBox = listPanel
				};

				competition.cateage.Add(cateAgeCollection);
			}

			// An existing control means an update, so the old item is removed from every list
			// before it is re-added below.
			if (_epreuves.ContainsKey(epreuve.id))  // modfy epreuve = remove first
			{
				_epreuves.Remove(epreuve.id);

				foreach (var cate in _controls)
				{
					foreach (var pouleItems in cate.cateage)
					{
						vue_epreuve e = (pouleItems.listBox.ItemsSource as ObservableCollection<vue_epreuve>).Where(o => o.id == epreuve.id).FirstOrDefault();
						if (e != null)
						{
							(pouleItems.listBox.ItemsSource as ObservableCollection<vue_epreuve>).Remove(e);
						}
					}
				}
			}

			if (!delete)
			{
				// Counts events of the same competition that come before this id in vepreuves.
				// With same-competition ids ordered 5, 9, 12, event 12 gets index 2.
				int indexDb = 0;
				foreach (var item in DialogControleur.DC.vepreuves)
				{
					if (item.competition != epreuve.competition)
						continue;
					if (item.id == epreuve.id)
						break;
					indexDb++;
				}
				// Each insert creates a fresh detail control, initialised for the "Inscription"
				// view.
				EpreuveControl epreuveControls = new EpreuveControl(epreuve, false);
				_epreuves.Add(epreuve.id, epreuveControls);
				epreuveControls.InitControls(epreuve, "Inscription");
				(cateAgeCollection.listBox.ItemsSource as ObservableCollection<vue_epreuve>).Insert(indexDb, epreuve);
			}
		}

        /// <summary>
        /// Shared completion handler for import and export: hides the wait indicator and alerts
        /// with the message of any exception raised in DoWork.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null)
                LogTools.Alert(args.Error.Message, "Erreur", "OK");
        }
        /// <summary>
        /// Runs on a worker thread, so the file dialog is shown through the Dispatcher. The file
        /// must contain a "serverjudo" element somewhere; otherwise an alert is shown and nothing
        /// is saved.
        /// </summary>
        private void Importer(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            DialogControleur.DC.MI_In(true, "Chargement ...");

            var openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".xml";
            openFileDialog.Filter = "Fichier de sauvegarde |*.xml";
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => openFileDialog.ShowDialog())) == true)
            {
                string filename = openFileDialog.FileName;

                using (FileStream stream = new FileStream(filename, FileMode.Open))
                {
                    XDocument XdocResultat = XDocument.Load(stream);
                    XElement resultat = XdocResultat.Descendants("serverjudo").FirstOrDefault();
                    if (resultat == null)
                    {
                        string msg = "Le format de fichier est incorect !";
                        string title = "Imporation";
                        LogTools.Alert(msg, title, "OK");
                        return;
                    }

                    IList<Judoka> judokas = new List<Judoka>();
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        // Saves the registration results and collects the affected judokas through
                        // the ref list, which then drives Update_Judoka.
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(resultat, DC, ref judokas, false);
                    }
                    DialogControleur.DC.Update_Judoka(judokas, null);
                }
            }
        }

        /// <summary>
        /// Starts the import off the UI thread. Cancellation is enabled, but Importer never checks
        /// for it.
        /// </summary>
        private void ButImporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Importer;
            bw.RunWorkerCompleted += RunWorkerCompleted;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the export document before asking for a file name, so cancelling the dialog
        /// discards work already done. FileMode.Create overwrites an existing file.
        /// </summary>
        private void Exporter(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            DialogControleur.DC.MI_In(true, "Chargement ...");

            XDocument Resultat = null;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Resultat = Server.Communication.Common.ExportPesee(DC);
            }
            
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.Filter = "Fichier de sauvegarde |*.xml";
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => saveFileDialog.ShowDialog())) == true)
            {
                string filename = saveFileDialog.FileName;

                using (FileStream os = new FileStream(filename, FileMode.Create))
                {
                    Resultat.Save(os);
                }
            }
        }

        private void ButExporter_Click_1(object sender, RoutedEventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += Exporter;
            bw.RunWorkerCompleted += RunWorkerCompleted;
            bw.WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Walks up from the clicked element to its RadListBoxItem; clicks outside an item find
        /// none and are ignored. Sets the window title from the event's category labels and shows
        /// its control. This relies on _epreuves holding every id that is in the lists.
        /// </summary>
        private void CatePoids_Click(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement originalFE = e.OriginalSource as FrameworkElement;
			RadListBoxItem radListBoxItem = originalFE.ParentOfType<RadListBoxItem>();
			if (radListBoxItem != null)
			{
				vue_epreuve epreuve = radListBoxItem.DataContext as vue_epreuve;
				DialogControleur.windows_shiai.Epreuve_Name.Content = $"{epreuve.nom_cateage} {epreuve.lib_sexe} {epreuve.nom_catepoids}";
				EpreuveControl epreuveControl = _epreuves[epreuve.id];
				TransitionPanel.Content = epreuveControl;
			}
		}

        /// <summary>
        /// Shows the tree and the collapse button and lays the menu out horizontally;
        /// ButColapse_Click_1 reverses each of these settings.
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
