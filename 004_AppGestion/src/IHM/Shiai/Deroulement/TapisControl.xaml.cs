/*
 * Shows one mat's part of the schedule, a list of super-groups (each holding groups) and the
 * ordered list of fights, and lets the user move them by Telerik drag and drop within a mat or
 * between mats. The bound DecoupageTapis is kept in _context and read by the drop and completion
 * handlers. A drag carries a GroupeDraggedItem or CombatDraggedItem under the "ID" key. The drop
 * handler on the target sets dropCompleted and applies the move, then the completion handler on
 * the source removes or restores items according to that flag. After each move the change goes to
 * OutilsDeroulement.ModificationGroupes or ModificationCombats and EnvoieDeroulement, and the
 * fight counters are recomputed; buttons also export, print, import or export XML results.
 */
using AppGestion.Controles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.IHM.Tools.Deroulement;
using System.Collections.ObjectModel;
using Telerik.Windows.DragDrop;
using AppGestion.noyau.model;
using AppGestion.IHM.Shiai.Epreuves;
using AppGestion.Server.Communication;
using System.Xml.Linq;
using AppGestion.noyau.Tools;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using Tools.Outils;
using AppGestion.IHM.Tools;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.Controls;
using AppGestion.IHM.Tools.Converter;
using System.Windows.Data;
using System.Diagnostics;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace AppGestion.IHM.Shiai.Deroulement
{
	/// <summary>
	/// Logique d'interaction pour TapisControl.xaml
	/// </summary>
	public partial class TapisControl : UserControl
	{
		/// <summary>
		/// Set in UserControl_DataContextChanged to the bound DecoupageTapis, and null while the
		/// DataContext is anything else; the drag and drop handlers and the per-mat buttons read
		/// its lists and numero.
		/// </summary>
		private DecoupageTapis _context = null;

		public TapisControl()
		{
			this.InitializeComponent();

			//Poignée de déplacement
			DragDropManager.AddDropHandler(Groupes, OnDropGroupes, true);
			DragDropManager.AddDragDropCompletedHandler(Groupes, OnDragCompletedGroupes);
			DragDropManager.AddDragEnterHandler(Groupes, OnDragEnterGroupes);
			DragDropManager.AddDragLeaveHandler(Groupes, OnDragLeaveGroupes);

			// The fight list also gets a ListBox drag behavior with AllowReorder set, and the
			// drag-initialize and drop handlers are registered with handledEventsToo true so they
			// still run once that behavior has handled the event.
			TapisCombatDragDropBehavior bef = new TapisCombatDragDropBehavior();
			bef.AllowReorder = true;
			ListBoxDragDrop.SetBehavior(Combats, bef);
			DragDropManager.AddDragInitializeHandler(Combats, OnDragInitializeCombats, true);
			DragDropManager.AddDropHandler(Combats, OnDropCombats, true);
			DragDropManager.AddDragDropCompletedHandler(Combats, OnDragCompletedCombats);
			DragDropManager.AddDragEnterHandler(Combats, OnDragEnterCombats);
			DragDropManager.AddDragLeaveHandler(Combats, OnDragLeaveCombats);
		}

		/// <summary>
		/// Does nothing unless ItemsSource is an ObservableCollection&lt;vue_combat&gt;, for
		/// example before binding.
		/// </summary>
		void InitialiseCombats()
		{
			if (Combats.ItemsSource is ObservableCollection<vue_combat> combats)
			{
				// The estimate is 1.5 times the summed combat_temps, taken as seconds and
				// truncated to whole hours and minutes; 50 fights of 300 give 22500 s, 375 min,
				// shown as 6h. 15mn.
				double temps = combats.Sum(o => o.combat_temps * 1.5);
				double nb_min = (temps / 60.0);
				int nb_heure = (int)(nb_min / 60);
				int nb_minute = (int)(nb_min - (60 * nb_heure));
				TextBlockNbCombats.Text = "Nombre de combats : " + combats.Count.ToString();
				TextBlockNbTemps.Text = "Temps estimé : " + nb_heure + "h. " + nb_minute + "mn.";
			}
		}
		/// <summary>
		/// Sizes the control 20 units below the current height of the schedule view, then fills in
		/// the counters.
		/// </summary>
		private void Groupes_Loaded(object sender, RoutedEventArgs e)
		{
			DeroulementControl d = Controles.DialogControleur.windows_shiai.GetDeroulement();
			this.Height = d.ActualHeight - 20;
			InitialiseCombats();
		}

		#region Gestion Groupe

		/// <summary>
		/// Suppression des groupes de leur container une fois le déplacement terminé
		/// </summary>
		private void OnDragCompletedGroupes(object sender, DragDropCompletedEventArgs args)
		{

			GroupeDraggedItem ddp;
			// Any failure to read the payload, or a payload that is not a group drag, ends the
			// handler with nothing changed.
			try
			{
				ddp = ((IDragPayload)args.Data).GetData("ID") as GroupeDraggedItem;
			}
			catch
			{
				return;
			}
			if (ddp == null)
			{
				return;
			}
			// If no target accepted the drop, each dragged group missing from its original
			// super-group goes back at indexGroupe; after a completed drop the groups are removed
			// from the super-group at indexSuperGroupe, which the drop handler may have shifted by
			// one. Empty super-groups are then dropped, iterating over a copy so the list can
			// change.
			using (TimedLock.Lock(((ICollection)_context.liste_superGroupe).SyncRoot))
			{
				foreach (vue_groupe groupe in ddp.groupes)
				{
					if (!ddp.dropCompleted)
					{
						if (!_context.liste_superGroupe.ElementAt(ddp.indexSuperGroupe).groupes.Contains(groupe))
						{
							_context.liste_superGroupe.ElementAt(ddp.indexSuperGroupe).groupes.Insert(ddp.indexGroupe, groupe);
						}
					}
				}

				foreach (vue_groupe groupe in ddp.groupes)
				{
					if (ddp.dropCompleted)
					{
						if (_context.liste_superGroupe.ElementAt(ddp.indexSuperGroupe).groupes.Contains(groupe))
						{
							_context.liste_superGroupe.ElementAt(ddp.indexSuperGroupe).groupes.Remove(groupe);
						}
					}
				}

				// on retire les supers groupes vides
				foreach(SuperGroupe gr in _context.liste_superGroupe.ToList())
				{
					if(gr.groupes.Count == 0)
					{
						_context.liste_superGroupe.Remove(gr);
					}
				}
			}
			// Fights may have left or joined this mat with their groups, so the counters are
			// recomputed after the schedule for this mat is sent.
			OutilsDeroulement.ModificationGroupes(_context.numero);
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
			InitialiseCombats();
		}

		/// <summary>
		/// Insertion du groupe glissé déposé dans le container
		/// </summary>
		private void OnDropGroupes(object sender, DragEventArgs args)
		{
			Groupes.Background = new SolidColorBrush() { Color = Colors.Transparent };
			GroupeDraggedItem ddp;
			try
			{
				ddp = ((DataObject)args.Data).GetData("ID") as GroupeDraggedItem;
			}
			catch
			{
				return;
			}
			if (ddp == null || ddp.dropCompleted)
			{
				return;
			}
			// Setting the flag and writing it back into the data object applies a drag only once
			// and tells the completion handler on the source that the groups must be removed
			// there.
			ddp.dropCompleted = true;
			((DataObject)args.Data).SetData("ID", ddp);
			// Position in Groupes before which the dragged groups go, computed by GetIndexBypoint
			// from the pointer.
			int index = GetIndexBypoint<SuperGroupe>(Groupes, args);

			// The mat number is read from the Tag of Groupes, which must parse as an int.
			int tapis = int.Parse(Groupes.Tag.ToString());
			// Dropping a super-group onto its own slot on the same mat would put the copy before
			// the original, so it goes after it: dragged from index 2 and dropped at 2, the copy
			// is inserted at 3 and the completion handler then empties and removes index 2.
			// Dropping after the original needs no adjustment.
			if (ddp.tapis == tapis && index == ddp.indexSuperGroupe)
			{
				index++;
			}
			else if (ddp.tapis == tapis && index < ddp.indexSuperGroupe && !ddp.dropInSuperGroupe)
			{
				// The insertion ahead of the original shifts it one step down the list.
				ddp.indexSuperGroupe++;
				((DataObject)args.Data).SetData("ID", ddp);
			}

			// si on deplace un Super groupe dans un autre endroit sans toucher l'autre tapis
			if (!ddp.dropInSuperGroupe)
			{
				// All dragged groups go into one new SuperGroupe inserted at index; with
				// dropInSuperGroupe set, no super-group is created here.
				SuperGroupe sg = new SuperGroupe();
				foreach (vue_groupe groupe in ddp.groupes)
				{
					sg.groupes.Add(groupe);
				}

				using (TimedLock.Lock(((ICollection)_context.liste_superGroupe).SyncRoot))
				{
					_context.liste_superGroupe.Insert(index, sg);
				}
			}

			// Each group switches to this mat, and its fights move from the DecoupageTapis whose
			// numero equals the group's previous groupe_tapis to this one with combat_tapis
			// updated; a DecoupageTapis with that number is expected to exist. On the same mat the
			// fights are removed and appended to the end of the same list.
			foreach (vue_groupe groupe in ddp.groupes)
			{
				int old_Tapis = groupe.groupe_tapis;
				groupe.groupe_tapis = tapis;

				var deroulements = Controles.DialogControleur.windows_shiai.GetDeroulement();
				var dec_old = deroulements.liste_decoupage.FirstOrDefault(o => o.numero == old_Tapis);
				var dec_new = this._context;

				using (TimedLock.Lock(((ICollection)dec_old.combats).SyncRoot))
				{
					using (TimedLock.Lock(((ICollection)dec_new.combats).SyncRoot))
					{
						// The ToList copy allows removing from dec_old.combats while iterating.
						IList<vue_combat> combats = dec_old.combats.Where(o => o.combat_groupe == groupe.groupe_id).ToList();
						foreach (vue_combat combat in combats)
						{
							dec_old.combats.Remove(combat);
							combat.combat_tapis = tapis;
							dec_new.combats.Add(combat);
						}

						// Remaining fight count recounted from this mat's list once the group's
						// fights have arrived.
						groupe.nb_combats_restant1 = _context.combats.Count(o => o.combat_groupe == groupe.groupe_id);
					}
				}
			}

			OutilsDeroulement.ModificationGroupes(_context.numero);
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
			InitialiseCombats();

		}

		/// <summary>
		/// Light coral when the payload is not a group drag, light green when it is flagged
		/// IsInTapis, otherwise transparent; leave and drop reset it.
		/// </summary>
		private void OnDragEnterGroupes(object sender, DragEventArgs e)
		{
			var data = ((DataObject)e.Data).GetData("ID") as GroupeDraggedItem;
			if (data == null)
			{
				Groupes.Background = new SolidColorBrush() { Color = Colors.LightCoral };
			}
			else if (data.IsInTapis)
			{
				Groupes.Background = new SolidColorBrush() { Color = Colors.LightGreen };
			}
			else
			{
				Groupes.Background = new SolidColorBrush() { Color = Colors.Transparent };
			}
		}

		private void OnDragLeaveGroupes(object sender, DragEventArgs e)
		{
			Groupes.Background = new SolidColorBrush() { Color = Colors.Transparent };
		}

		#endregion

		#region Gestion Combat

		/// <summary>
		/// Initialise l'ID des items déplacés du container
		/// </summary>
		private void OnDragInitializeCombats(object sender, DragInitializeEventArgs args)
		{
			// Each selected fight is stored with its current index in _context.combats, in
			// selection order, so a failed drop can put the fights back where they were.
			IDragPayload dp = args.Data as IDragPayload;
			CombatDraggedItem item = new CombatDraggedItem();

			foreach (vue_combat combat in Combats.SelectedItems)
			{
				item.combats.Add(combat);
				item.index.Add(_context.combats.IndexOf(combat));
			}
			item.dropCompleted = false;
			dp.SetData("ID", item);
			args.Data = dp;
		}

		/// <summary>
		/// Suppression des combats de leur container une fois le déplacement terminé
		/// </summary>
		private void OnDragCompletedCombats(object sender, DragDropCompletedEventArgs args)
		{
			int tapis;
			CombatDraggedItem ddp;
			try
			{
				ddp = ((IDragPayload)args.Data).GetData("ID") as CombatDraggedItem;
			}
			catch
			{
				return;
			}
			if (ddp == null)
			{
				return;
			}

			// As with groups, a failed drop reinserts each missing fight at the index recorded
			// when the drag began, in ascending order of those indexes. A successful drop removes
			// the dragged fights from this list.
			if (!ddp.dropCompleted)
			{
				// Fights dragged from indexes 5 and 2 are restored at 2 first, then at 5, so each
				// insertion lands at its original place without shifting the other.
				foreach (int i in Enumerable.Range(0, ddp.combats.Count).OrderBy(k => ddp.index.ElementAt(k)))
				{
					if (!_context.combats.Contains(ddp.combats.ElementAt(i)))
					{
						_context.combats.Insert(ddp.index.ElementAt(i), ddp.combats.ElementAt(i));
					}
				}
			}

			if (ddp.dropCompleted)
			{
				for (int i = 0; i < ddp.combats.Count; i++)
				{
					_context.combats.Remove(ddp.combats.ElementAt(i));
				}
			}

			// The DecoupageTapis is looked up by the Tag number; each group in it owning a dragged
			// fight gets nb_combats_restant1 recounted from that mat's fight list.
			tapis = int.Parse(Groupes.Tag.ToString());
			foreach (vue_combat combat in ddp.combats)
			{
				var deroulements = Controles.DialogControleur.windows_shiai.GetDeroulement();

				var dec = deroulements.liste_decoupage.FirstOrDefault(o => o.numero == tapis);
				if (dec != null)
				{
					using (TimedLock.Lock(((ICollection)dec.liste_superGroupe).SyncRoot))
					{
						foreach (var gr in dec.liste_superGroupe)
						{
							foreach (vue_groupe groupe in gr.groupes.Where(o => o.groupe_id == combat.combat_groupe))
							{
								groupe.nb_combats_restant1 = dec.combats.Count(o => o.combat_groupe == groupe.groupe_id);
							}
						}
					}
				}
			}

			OutilsDeroulement.ModificationCombats(_context.numero);
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
			InitialiseCombats();
		}

		/// <summary>
		/// Insertion du combats glissé déposé dans le container
		/// </summary>
		private void OnDropCombats(object sender, DragEventArgs args)
		{
			Combats.Background = new SolidColorBrush() { Color = Colors.Transparent };
			CombatDraggedItem ddp = ((DataObject)args.Data).GetData("ID") as CombatDraggedItem;
			if (ddp == null || ddp.dropCompleted)
			{
				return;
			}
			// As for groups, the flag is written back so the drag is applied once and the source
			// removes its copies.
			ddp.dropCompleted = true;
			((DataObject)args.Data).SetData("ID", ddp);

			int tapis = 0;
			int numero = int.Parse(Groupes.Tag.ToString());
			// Each fight takes the combat_programmation of the fight before its current position
			// in this list, the next fight's when it is first, or the current time when it is
			// alone; a fight at index 3 takes index 2's time. combat_tapis then becomes the Tag
			// number.
			foreach (vue_combat combat in ddp.combats)
			{
				tapis = combat.combat_tapis;
				int old_index_combat = _context.combats.IndexOf(combat);
				// si le combat passe devant le premier combat du tapis
				if (old_index_combat == 0 && _context.combats.Count > 1)
				{
					combat.combat_programmation = _context.combats.ElementAt(old_index_combat + 1).combat_programmation;
				}
				// si le combat est le seul combat du tapis
				else if (old_index_combat == 0 && _context.combats.Count == 1)
				{
					combat.combat_programmation = DateTime.Now;
				}
				// si le combat passe derrière un autre combat du tapis
				else
				{
					combat.combat_programmation = _context.combats.ElementAt(old_index_combat - 1).combat_programmation;
				}
				combat.combat_tapis = int.Parse(Groupes.Tag.ToString());
			}

			OutilsDeroulement.ModificationCombats(_context.numero);
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
			InitialiseCombats();
		}

		/// <summary>
		/// Light green only for a fight drag, light coral otherwise.
		/// </summary>
		private void OnDragEnterCombats(object sender, DragEventArgs e)
		{
			var data = ((DataObject)e.Data).GetData("ID") as CombatDraggedItem;
			if (data == null)
			{
				Combats.Background = new SolidColorBrush() { Color = Colors.LightCoral };
			}
			else
				Combats.Background = new SolidColorBrush() { Color = Colors.LightGreen };
		}

		private void OnDragLeaveCombats(object sender, DragEventArgs e)
		{
			Combats.Background = new SolidColorBrush() { Color = Colors.Transparent };
		}

		/// <summary>
		/// The four export and print buttons differ only in Tapis, null for all mats or this mat's
		/// numero, and Print; the shiai window runs StoryboardCache before the modal dialog and
		/// StoryboardMontre after it closes.
		/// </summary>
		private void ButExport_Click(object sender, RoutedEventArgs e)
		{
			ExportControl frm = new ExportControl(4);
			frm.Epreuve = null;
			frm.Phase = null;
			frm.Tapis = null;
			frm.Print = false;
			DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
			frm.ShowDialog();
			DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
		}

		/// <summary>
		/// Same export, limited to this mat's numero.
		/// </summary>
		private void ButExportTapis_Click(object sender, RoutedEventArgs e)
		{
			ExportControl frm = new ExportControl(4);
			frm.Epreuve = null;
			frm.Phase = null;
			frm.Tapis = _context.numero;
			frm.Print = false;
			DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
			frm.ShowDialog();
			DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
		}

		private void PrintButton_Click(object sender, RoutedEventArgs e)
		{
			ExportControl frm = new ExportControl(4);
			frm.Epreuve = null;
			frm.Phase = null;
			frm.Tapis = null;
			frm.Print = true;
			DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
			frm.ShowDialog();
			DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
		}

		private void PrintButtonTapis_Click(object sender, RoutedEventArgs e)
		{
			ExportControl frm = new ExportControl(4);
			frm.Epreuve = null;
			frm.Phase = null;
			frm.Tapis = _context.numero;
			frm.Print = true;
			DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
			frm.ShowDialog();
			DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
		}

		/// <summary>
		/// Shared by import and export; it runs after DoWork ends, clears the loading indicator and
		/// shows the message of any exception DoWork threw.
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
		/// This runs on the worker thread; the file dialog is opened on the UI thread. The loading
		/// indicator is cleared in RunWorkerCompleted whether or not a file was chosen.
		/// </summary>
		private void Importer(object sender, DoWorkEventArgs args)
		{
			System.ComponentModel.BackgroundWorker worker = sender as BackgroundWorker;
			Dispatcher.Invoke(new Action(() => DialogControleur.DC.MI_In(true, "Chargement ...")));
			OpenFileDialog dialogue = new OpenFileDialog();
			dialogue.DefaultExt = ".xml";
			dialogue.Filter = "Fichier de sauvegarde |*.xml";
			// Only a true dialog result goes on; cancelling simply ends the work.
			if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dialogue.ShowDialog())) == true)
			{
				string Filename = dialogue.FileName;
				using (FileStream fs = new FileStream(Filename, System.IO.FileMode.Open))
				{
					XDocument xDoc = XDocument.Load(fs);
					IList<int> judokas = new List<int>();
					IList<Combat> combats = new List<Combat>();
					// Only the first serverjudo element is used; a file without one raises an
					// alert and stops.
					var serverjudokas = xDoc.Descendants("serverjudo").FirstOrDefault();
					if (serverjudokas == null)
					{
						string msg = "Le format de fichier est incorect !";
						string titre = "Imporation";
						LogTools.Alert(msg, titre, "OK");
						return;
					}
					// With a running server the results are saved through its TraitementCS;
					// otherwise a new TraitementCS saves them through a JudoEntities context
					// opened on ChaineConnexion and disposed after the call.
					if (DialogControleur.DC.GestionClients.Server != null)
					{
						DialogControleur.DC.GestionClients.Server.TraitementCS.SaveResultatCombats(serverjudokas);
					}
					else
					{
						using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
						{
							new TraitementCS(null).SaveResultatCombats(serverjudokas, context, ref combats, ref judokas);
						}
					}
				}
			}
		}
		/// <summary>
		/// The import runs on a new BackgroundWorker so reading and saving stay off the UI thread;
		/// RunWorkerCompleted clears the indicator.
		/// </summary>
		private void ButImporter_Click_1(object sender, RoutedEventArgs e)
		{
			var worker = new BackgroundWorker();
			worker.DoWork += Importer;
			worker.RunWorkerCompleted += RunWorkerCompleted;
			worker.WorkerReportsProgress = false;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// The XML is built from the database before the save dialog opens, so it is produced even
		/// when the dialog is cancelled.
		/// </summary>
		private void Exporter(object sender, DoWorkEventArgs args)
		{
			System.ComponentModel.BackgroundWorker worker = sender as BackgroundWorker;
			Dispatcher.Invoke(new Action(() => DialogControleur.DC.MI_In(true, "Chargement ...")));
			XDocument xml = null;
			using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			{
				xml = Server.Communication.Common.ExportCS(context);
			}
			SaveFileDialog dialogue = new SaveFileDialog();
			dialogue.DefaultExt = ".xml";
			dialogue.Filter = "Fichier de sauvegarde |*.xml";
			// Show save file dialog box
			Nullable<bool> result = (bool?)Dispatcher.Invoke(new Func<bool?>(() => dialogue.ShowDialog()));

			// Process save file dialog box results
			if (result == true)
			{
				// Save document
				string Filename = dialogue.FileName;
				// FileMode.Create overwrites a file that already exists.
				using (FileStream fs = new FileStream(Filename, System.IO.FileMode.Create))
				{
					xml.Save(fs);
				}
			}



		}
		/// <summary>
		/// Same worker setup as the import, running Exporter.
		/// </summary>
		private void ButExporter_Click_1(object sender, RoutedEventArgs e)
		{
			var worker = new BackgroundWorker();
			worker.DoWork += Exporter;
			worker.RunWorkerCompleted += RunWorkerCompleted;
			worker.WorkerReportsProgress = false;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerAsync();
		}
		/// <summary>
		/// Sends this mat's schedule again with no change.
		/// </summary>
		private void ButSynchro_Click(object sender, RoutedEventArgs e)
		{
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
		}
		#endregion



		/// <summary>
		/// This and ButColapse_Click_1 show or hide the collapsible grid and swap which of the two
		/// toggle buttons is visible.
		/// </summary>
		private void ButVisible_Click_1(object sender, RoutedEventArgs e)
		{
			GridColapsable.Visibility = Visibility.Visible;
			ButColapse.Visibility = Visibility.Visible;
			ButVisible.Visibility = Visibility.Collapsed;
		}

		private void ButColapse_Click_1(object sender, RoutedEventArgs e)
		{
			GridColapsable.Visibility = Visibility.Collapsed;
			ButColapse.Visibility = Visibility.Collapsed;
			ButVisible.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Each new DecoupageTapis gets handlers so its changes resend the schedule and its fight
		/// list changes refresh the counters.
		/// </summary>
		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			_context = this.DataContext as DecoupageTapis;

			if (_context != null)
			{
				_context.OnContextChanged += OnContextChanged;
				_context.OnListeCombatsChanged += OnListeCombatsChanged;
			}

			// Tapis 0 : on n'affiche que les groupes, regroupés par épreuve
			if (_context != null && _context.numero == 0)
			{
				// Rows 0 and 3 size to content and row 2 takes the remaining space, since the
				// fight list and its controls are hidden.
				GridDeroulement.RowDefinitions[0].Height = new GridLength(2, GridUnitType.Auto);
				GridDeroulement.RowDefinitions[2].Height = new GridLength(2, GridUnitType.Star);
				GridDeroulement.RowDefinitions[3].Height = new GridLength(2, GridUnitType.Auto);
				PanelTitle.Visibility = Visibility.Collapsed;
				Combats.Visibility = Visibility.Collapsed;
				ControlCombat.Visibility = Visibility.Collapsed;
				PanelButton.Visibility = Visibility.Visible;

				// Super-groups are grouped by their first group's epreuve_id through
				// EpreuveConverter, then sorted by that group's sex label, minimum weight and
				// label; these paths use groups[0], which is why empty super-groups are removed
				// after a group move.
				ICollectionView view = CollectionViewSource.GetDefaultView(_context.liste_superGroupe);
				if (view != null && view.CanGroup)
				{
					view.GroupDescriptions.Clear();
					var epreuveGroupby = new PropertyGroupDescription("groupes[0].epreuve_id", new EpreuveConverter());
					view.GroupDescriptions.Add(epreuveGroupby);
				}
				if (view != null && view.CanSort)
				{
					view.SortDescriptions.Clear();
					SortDescription sd = new SortDescription("groupes[0].epreuve_libsexe", ListSortDirection.Ascending);
					view.SortDescriptions.Add(sd);
					sd = new SortDescription("groupes[0].epreuve_poidsMin", ListSortDirection.Ascending);
					view.SortDescriptions.Add(sd);
					sd = new SortDescription("groupes[0].groupe_libelle", ListSortDirection.Ascending);
					view.SortDescriptions.Add(sd);
				}
			}
		}

		/// <summary>
		/// Any change reported by the context sends this mat's schedule again.
		/// </summary>
		private void OnContextChanged(object sender)
		{
			OutilsDeroulement.EnvoieDeroulement(_context.numero);
		}


		/// <summary>
		/// Refreshes the fight count and estimated time whenever the context reports its fight list
		/// changed.
		/// </summary>
		private void OnListeCombatsChanged(object sender)
		{
			InitialiseCombats();
		}


		/// <summary>
		/// True when point, in target's coordinates, falls inside the bounds of target's
		/// descendants.
		/// </summary>
		private static bool IsMouseOverTarget(Visual target, Point point)
		{
			var bounds = VisualTreeHelper.GetDescendantBounds(target);
			return bounds.Contains(point);
		}

		/// <summary>
		/// Walks the item containers in order and returns the first index whose container has the
		/// pointer above its middle, or the item count when none does, meaning the end. With three
		/// items of height 40 and the pointer 90 px below the top, item 0 gives Y 90, item 1 gives
		/// 50, item 2 gives 10 &lt; 20, so the result is 2. ItemsSource must be an
		/// ObservableCollection&lt;T&gt;.
		/// </summary>
		private static int GetIndexBypoint<T>(ItemsControl list, DragEventArgs args)
		{
			int count = (list.ItemsSource as ObservableCollection<T>).Count;
			int index = 0;
			bool found = false;
			while (!found)
			{
				if (index == count)
				{
					found = true;
				}
				else
				{
					// Items whose container has not been generated, or is not a ContentPresenter,
					// are skipped.
					ContentPresenter itemContainer = list.ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;
					if (itemContainer == null)
					{
						index++;
						continue;
					}
					Point itemPosition = args.GetPosition(itemContainer);
					if (itemPosition.Y < 0 || itemPosition.Y < (itemContainer.ActualHeight / 2.0))
					{
						found = true;
					}
					else index++;
				}
			}
			return index;
		}
	}
}
