/*
 * Manages the schedule of one mat: it shows the mat's groups, bundled into super-groups, and its
 * ordered fights, and lets the user move both by drag and drop between mats. It keeps each group's
 * count of remaining fights and an estimated total time up to date, and offers XML import, export
 * and printing. The DecoupageTapis taken from DataContext is the shared state that every handler
 * edits. A drop handler on the target mat sets dropCompleted on the dragged payload. The source
 * mat's completed handler then either puts the items back, when the drop failed, or removes them.
 * After each change the handlers call OutilsDeroulement.ModificationGroupes or
 * ModificationCombats, then EnvoieDeroulement with the mat number, and refresh the counters.
 */
using AppGestion.IHM.Equipes.Epreuves;
using AppGestion.IHM.Tools.Converter;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace AppGestion.IHM.Equipes.Deroulement;
/// <summary>
/// Logique d'interaction pour TapisControl.xaml
/// </summary>
public partial class TapisControl {
	/// <summary>
	/// Mat split bound through DataContext and assigned in UserControl_DataContextChanged; the drag
	/// handlers that test it do nothing while it is null.
	/// </summary>
	private Tools.Deroulement.DecoupageTapis? _context = null;

	/// <summary>
	/// Drop handlers are registered with handledEventsToo set to true, so they still run after the
	/// list behaviours have marked the event handled.
	/// </summary>
	public TapisControl() {
		InitializeComponent();

		// ajout des behaviors
		Telerik.Windows.DragDrop.DragDropManager.AddDropHandler(Groupes, OnDropGroupes, true);
		Telerik.Windows.DragDrop.DragDropManager.AddDragDropCompletedHandler(Groupes, OnDragCompletedGroupes);
		Telerik.Windows.DragDrop.DragDropManager.AddDragEnterHandler(Groupes, OnDragEnterGroupes);
		Telerik.Windows.DragDrop.DragDropManager.AddDragLeaveHandler(Groupes, OnDragLeaveGroupes);

		// Fights can be reordered inside the list through this behaviour. OnDragInitializeCombats
		// then replaces the payload with a CombatDraggedItem stored under the key "ID", which
		// every other fight handler reads back.
		Telerik.Windows.DragDrop.Behaviors.ListBoxDragDrop.SetBehavior(Combats, new TapisCombatDragDropBehavior() { AllowReorder = true });
		Telerik.Windows.DragDrop.DragDropManager.AddDragInitializeHandler(Combats, OnDragInitializeCombats, true);
		Telerik.Windows.DragDrop.DragDropManager.AddDropHandler(Combats, OnDropCombats, true);
		Telerik.Windows.DragDrop.DragDropManager.AddDragDropCompletedHandler(Combats, OnDragCompletedCombats);
		Telerik.Windows.DragDrop.DragDropManager.AddDragEnterHandler(Combats, OnDragEnterCombats);
		Telerik.Windows.DragDrop.DragDropManager.AddDragLeaveHandler(Combats, OnDragLeaveCombats);
	}

	/// <summary>
	/// Evaluate la masse de travail par heures
	/// </summary>
	private void InitialiseCombats() {
		// Only works when the list is bound to an ObservableCollection<vue_combat>; otherwise both
		// text blocks keep their old text. Each fight's combat_temps is weighted by the number of
		// vepreuves entries whose id_epreuve_equipe equals its epreuve_id, then summed in seconds.
		// Example: 4548 s gives 75.8 minutes.
		if (Combats.ItemsSource is ObservableCollection<vue_combat> liste_combat) {
			// Calcul le temps à attendre en secondes
			double dix = liste_combat.Sum(o => o.combat_temps * 1.0 *
				Controles.DialogControleur.DC.vepreuves.Count(u => u.id_epreuve_equipe == o.epreuve_id));
			// conversion en minutes
			double minutes = dix / 60.0;

			// Calcul la masse de travail
			int heures = (int)( minutes / 60.0 );
			// Remainder after whole hours, truncated by the int cast: 75.8 minutes gives heures 1
			// and minute 15, shown as "1h. 15mn.".
			int minute = (int)( minutes - 60 * heures );

			TextBlockNbCombats.Text = "Nombre de combats : " + liste_combat.Count;
			TextBlockNbTemps.Text = "Temps estimé : " + heures + "h. " + minute + "mn.";
		}
	}

	/// <summary>
	/// Sizes the control to the parent DeroulementControl height minus 20 pixels before filling the
	/// counters.
	/// </summary>
	private void Groupes_Loaded(object sender, RoutedEventArgs e) {
		// Redimensionne la hauteur des listes de combats
		DeroulementControl dctrl = OutilsNavigation.GetDeroulement(Controles.DialogControleur.windows_equipe);
		Height = dctrl.ActualHeight - 20;
		InitialiseCombats();
	}

	#region Gestion des Groupes
	/// <summary>
	/// Runs on the mat where a group drag started. Reading the payload can throw when it holds
	/// something else, and that ends the handler silently. If no target accepted the drop, each
	/// dragged group that is missing from its original super-group is put back at its recorded
	/// indexGroupe. The work runs under a TimedLock on the collection's SyncRoot.
	/// </summary>
	private void OnDragCompletedGroupes(object sender, Telerik.Windows.DragDrop.DragDropCompletedEventArgs args) {
		GroupeDraggedItem? arg = null;
		try {
			arg = ( (Telerik.Windows.DragDrop.Behaviors.IDragPayload)args.Data ).GetData("ID") as GroupeDraggedItem;
		} catch { return; }
		if (arg == null || _context == null) {
			return;
		}
		using (global::Tools.Outils.TimedLock verrou = global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)_context.liste_superGroupe).SyncRoot)) {
			foreach (vue_groupe groupe in arg.groupes) {
				if (!arg.dropCompleted) {
					if (!_context.liste_superGroupe.ElementAt(arg.indexSuperGroupe).groupes.Contains(groupe)) {
						_context.liste_superGroupe.ElementAt(arg.indexSuperGroupe).groupes.Insert(arg.indexGroupe, groupe);
					}
				}
			}
			// Iterates over a ToList copy so that removing empty super-groups does not change the
			// collection being enumerated.
			foreach (SuperGroupe super_groupe in _context.liste_superGroupe.ToList()) {
				if (super_groupe.groupes.Count == 0) {
					_context.liste_superGroupe.Remove(super_groupe);
				}
			}
			foreach (SuperGroupe super_groupe in _context.liste_superGroupe.ToList()) {
				if (super_groupe.groupes.Count == 0) {
					_context.liste_superGroupe.Remove(super_groupe);
				}
			}
		}

		int tapis = Convert.ToInt32(Groupes.Tag);
		// Marks the groups as changed and sends this mat's schedule, then recomputes the fight
		// count and the time.
		OutilsDeroulement.ModificationGroupes(_context.numero);
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
		InitialiseCombats();
	}

	/// <summary>
	/// Runs on the target mat. It ignores payloads that are not a GroupeDraggedItem, drops that
	/// were already handled, and a control with no split. Setting dropCompleted and writing the
	/// payload back tells the source's completed handler not to restore the groups.
	/// </summary>
	private void OnDropGroupes(object sender, Telerik.Windows.DragDrop.DragEventArgs args) {
		Groupes.Background = new System.Windows.Media.SolidColorBrush {
			Color = System.Windows.Media.Colors.Transparent
		};

		if (((DataObject)args.Data).GetData("ID") is not GroupeDraggedItem arg || arg.dropCompleted || _context is null) {
			return;
		}
		arg.dropCompleted = true;
		((DataObject)args.Data).SetData("ID", arg);

		// Position of the super-group under the cursor, worked out by GetIndexBypoint.
		int index = GetIndexBypoint<SuperGroupe>(Groupes, args);
		int tapis = Convert.ToInt32(Groupes.Tag);

		// When groups are dropped on their own mat at their own super-group, the new one goes just
		// after it. Example: from index 2 on mat 3, dropped at index 2 on mat 3, it is inserted at
		// 3.
		if (arg.tapis == tapis && index == arg.indexSuperGroupe) {
			index++;
		}

		// Unless the drop targets an existing super-group, the dragged groups are wrapped in a new
		// SuperGroupe inserted at the computed index.
		if (!arg.dropInSuperGroupe) {
			SuperGroupe temp = new SuperGroupe();
			foreach (vue_groupe groupe in arg.groupes) {
				temp.groupes.Add(groupe);
			}
			using (global::Tools.Outils.TimedLock verrou = global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)_context.liste_superGroupe).SyncRoot)) {
				_context.liste_superGroupe.Insert(index, temp);
			}
		}

		// Traitement des groupes
		foreach (vue_groupe groupe in arg.groupes) {
			// Each group moves to this mat. Its fights leave the split whose numero equals the
			// group's previous mat and join this split with combat_tapis updated.
			// nb_combats_restant1 is then recounted here. If no split has the old number, only
			// groupe_tapis changes.
			int old_Tapis = groupe.groupe_tapis;
			groupe.groupe_tapis = tapis;
			// recherche du decoupage d'origine
			DeroulementControl parent = OutilsNavigation.GetDeroulement(Controles.DialogControleur.windows_equipe);
			DecoupageTapis? result = parent.liste_decoupage.FirstOrDefault(o => o.numero == old_Tapis);
			if (result is not null) {
				var listecombat = result.combats.Where(o => o.combat_groupe == groupe.groupe_id).ToList();
				foreach (var combat in listecombat) {
					result.combats.Remove(combat);
					combat.combat_tapis = tapis;
					_context.combats.Add(combat);
				}
				groupe.nb_combats_restant1 = _context.combats.Count(o => o.combat_groupe == groupe.groupe_id);
			}
		}

		int tapis1 = Convert.ToInt32(Groupes.Tag);
		OutilsDeroulement.ModificationGroupes(_context.numero);
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
		InitialiseCombats();
	}

	/// <summary>
	/// Colour feedback: light coral for a payload that is not a group, light green when the
	/// payload's IsInTapis is set, transparent otherwise.
	/// </summary>
	private void OnDragEnterGroupes(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
		if (((DataObject)e.Data).GetData("ID") is not GroupeDraggedItem arg) {
			Groupes.Background = new System.Windows.Media.SolidColorBrush {
				Color = System.Windows.Media.Colors.LightCoral
			};
		} else if (arg.IsInTapis) {
			Groupes.Background = new System.Windows.Media.SolidColorBrush {
				Color = System.Windows.Media.Colors.LightGreen
			};
		} else {
			Groupes.Background = new System.Windows.Media.SolidColorBrush {
				Color = System.Windows.Media.Colors.Transparent
			};
		}
	}

	private void OnDragLeaveGroupes(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
		Groupes.Background = new System.Windows.Media.SolidColorBrush {
			Color = System.Windows.Media.Colors.Transparent
		};
	}
	#endregion

	#region Gestion des combats
	/// <summary>
	/// Builds the fight payload from the ListBox's selected items. It records each fight's index in
	/// this mat's combats list at drag start, so a failed drop can put it back in place.
	/// </summary>
	private void OnDragInitializeCombats(object sender, Telerik.Windows.DragDrop.DragInitializeEventArgs args) {
		Telerik.Windows.DragDrop.Behaviors.IDragPayload newData = args.Data as Telerik.Windows.DragDrop.Behaviors.IDragPayload;
		if (newData is null) {
			return;
		}

		CombatDraggedItem arg = new CombatDraggedItem();

		foreach (vue_combat combat in ( (System.Windows.Controls.ListBox)sender ).SelectedItems) {
			if (combat is not null) {
				arg.combats.Add(combat);
				arg.index.Add(_context.combats.IndexOf(combat));
			}
		}
		arg.dropCompleted = false;
		newData.SetData("ID", arg);
		args.Data = newData;
	}

	private void OnDragCompletedCombats(object sender, Telerik.Windows.DragDrop.DragDropCompletedEventArgs args) {
		CombatDraggedItem? arg = null;
		try {
			arg = ( (Telerik.Windows.DragDrop.Behaviors.IDragPayload)args.Data ).GetData("ID") as CombatDraggedItem;
		} catch { return; }
		if (_context is null || arg is null) {
			return;
		}
		// If the drop failed, each combat returns to the index it had at drag start. Indices are
		// applied in ascending order, so each one is used as it was recorded.
		if (!arg.dropCompleted) {
			foreach (int i in Enumerable.Range(0, arg.combats.Count).OrderBy(k => arg.index.ElementAt(k))) {
				if (!_context.combats.Contains(arg.combats.ElementAt(i))) {
					_context.combats.Insert(arg.index.ElementAt(i), arg.combats.ElementAt(i));
				}
			}

		}
		// After a successful drop, the dragged fights are taken out of this mat's list.
		if (arg.dropCompleted) {
			for (int i = 0; i < arg.combats.Count; i++) {
				_context.combats.Remove(arg.combats.ElementAt(i));
			}
		}
		// Recounts the remaining fights of each dragged fight's group, within the split whose
		// numero is this control's Tag.
		int old_Tapis = Convert.ToInt32(Groupes.Tag);
		DeroulementControl parent = OutilsNavigation.GetDeroulement(Controles.DialogControleur.windows_equipe);

		foreach (vue_combat combat in arg.combats) {
			DecoupageTapis? result = parent.liste_decoupage.FirstOrDefault(o => o.numero == old_Tapis);
			if (result is not null) {
				using (global::Tools.Outils.TimedLock verrou = global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)result.liste_superGroupe).SyncRoot)) {
					foreach (SuperGroupe groupe in result.liste_superGroupe) {
						foreach (vue_groupe groupe1 in groupe.groupes.Where(o => o.groupe_id == combat.combat_groupe)) {
							groupe1.nb_combats_restant1 = result.combats.Count(o => o.combat_groupe == groupe1.groupe_id);
						}
					}
				}
			}
		}
		int tapis = Convert.ToInt32(Groupes.Tag);
		OutilsDeroulement.ModificationCombats(_context.numero);
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
		InitialiseCombats();
	}

	/// <summary>
	/// Runs on the target mat. It reads each dragged fight's position in this mat's combats list,
	/// then gives the fight a start time and this mat's number.
	/// </summary>
	private void OnDropCombats(object sender, Telerik.Windows.DragDrop.DragEventArgs args) {
		Combats.Background = new System.Windows.Media.SolidColorBrush {
			Color = System.Windows.Media.Colors.Transparent
		};

		if (((DataObject)args.Data).GetData("ID") is not CombatDraggedItem arg || arg.dropCompleted || _context is null) {
			return;
		}
		arg.dropCompleted = true;
		((DataObject)args.Data).SetData("ID", arg);

		int old_Tapis = 0;
		int tapis = Convert.ToInt32(Groupes.Tag);
		foreach (vue_combat combat in arg.combats) {
			old_Tapis = combat.combat_tapis;

			// The start time is copied from a neighbour. First with others after it: the next
			// fight's time. Alone: DateTime.Now. Otherwise the previous fight's time, so a fight
			// at index 3 takes the one from index 2.
			int myIndex = _context.combats.IndexOf(combat);
			if (myIndex == 0 && _context.combats.Count > 1) {
				combat.combat_debut = _context.combats.ElementAt(myIndex + 1).combat_debut;
			} else if (myIndex == 0 && _context.combats.Count == 1) {
				combat.combat_debut = DateTime.Now;
			} else {
				combat.combat_debut = _context.combats.ElementAt(myIndex - 1).combat_debut;
			}
			combat.combat_tapis = Convert.ToInt32(Groupes.Tag);
		}
		int tapis1 = Convert.ToInt32(Groupes.Tag);
		OutilsDeroulement.ModificationCombats(_context.numero);
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
		InitialiseCombats();
	}


	/// <summary>
	/// Light green when the payload holds fights, light coral for anything else.
	/// </summary>
	private void OnDragEnterCombats(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
		if (((DataObject)e.Data).GetData("ID") is not CombatDraggedItem) {
			Combats.Background = new System.Windows.Media.SolidColorBrush {
				Color = System.Windows.Media.Colors.LightCoral
			};
		} else {
			Combats.Background = new System.Windows.Media.SolidColorBrush {
				Color = System.Windows.Media.Colors.LightGreen
			};
		}
	}

	private void OnDragLeaveCombats(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
		Combats.Background = new System.Windows.Media.SolidColorBrush {
			Color = System.Windows.Media.Colors.Transparent
		};
	}
	#endregion

	#region Import / export XML de l'equipe
	/// <summary>
	/// Opens ExportControl in mode 4 for this mat only, with no epreuve or phase and printing off.
	/// The team window is hidden by a storyboard while the modal dialog is open and shown again
	/// afterwards.
	/// </summary>
	private void ButExport_Click(object sender, RoutedEventArgs e) {
		ExportControl export = new ExportControl(4);
		export.Epreuve = null;
		export.Phase = null;
		export.Tapis = Convert.ToInt32(Groupes.Tag);
		export.Print = false;
		Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
		_ = export.ShowDialog();
		Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
	}

	/// <summary>
	/// Same as the export button, with Print set to true.
	/// </summary>
	private void PrintButton_Click(object sender, RoutedEventArgs e) {
		ExportControl export = new ExportControl(4);
		export.Epreuve = null;
		export.Phase = null;
		export.Tapis = Convert.ToInt32(Groupes.Tag);
		export.Print = true;
		Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
		_ = export.ShowDialog();
		Controles.DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
	}

	/// <summary>
	/// Shared by the import and export workers: hides the loading indicator and shows the message
	/// of any exception thrown in DoWork.
	/// </summary>
	private void RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs args) {
		Controles.DialogControleur.DC.MI_In(false, "Chargement ...");
		if (args.Error != null) {
			global::Tools.Outils.LogTools.Alert(args.Error.Message, "Erreur", "OK");
		}
	}

	/// <summary>
	/// Runs on the BackgroundWorker thread; the file dialog is opened on the UI thread. The loading
	/// indicator is hidden again by RunWorkerCompleted.
	/// </summary>
	private void Importer(object? sender, DoWorkEventArgs args) {
		_ = (sender as BackgroundWorker);
		Dispatcher.Invoke(() => Controles.DialogControleur.DC.MI_In(true, "Chargement ..."));
		OpenFileDialog dlg = new OpenFileDialog();
		dlg.DefaultExt = ".xml"; // Default file extension
		dlg.Filter = "Fichier de sauvegarde |*.xml"; // Filter files by extension
		// The dialog is shown through the Dispatcher. Cancelling it, or a null result, skips the
		// whole import.
		if (Dispatcher.Invoke(() => dlg.ShowDialog().GetValueOrDefault())) {
			string path = dlg.FileName;
			using (FileStream fic = new FileStream(path, FileMode.Open)) {
				XDocument document = XDocument.Load(fic);
				IList<int> liste_epreuves = new List<int>();
				IList<Combat> liste_combats = new List<Combat>();
				// recupération de la balise serverjudo
				XElement? judo = document.Descendants("serverjudo").FirstOrDefault();
				// The file must contain a serverjudo element at any depth; otherwise an alert is
				// shown and nothing is saved.
				if (judo is null) {
					string message = "Le format de fichier est incorect !";
					string caption = "Imporation";
					global::Tools.Outils.LogTools.Alert(message, caption, "OK");
					return;
				}
				/// si le serveur est démarré
				if (Controles.DialogControleur.DC.GestionClients.Server != null) {
					Controles.DialogControleur.DC.GestionClients.Server.TraitementCS.SaveResultatCombats(judo);
				} else {
					// With no running server, a new JudoEntities context built from the connection
					// string saves fight results, then meeting results. The lists passed by ref
					// gather the fights and epreuves involved.
					using (var context1 = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion)) {
						new Server.Communication.TraitementCS(null).SaveResultatCombats(judo, context1, ref liste_combats, ref liste_epreuves);
						new Server.Communication.TraitementCS(null).SaveResultatRencontres(judo, context1, ref liste_combats, ref liste_epreuves);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs Importer on a BackgroundWorker so that loading and saving stay off the UI thread;
	/// RunWorkerCompleted handles the end.
	/// </summary>
	private void ButImporter_Click_1(object sender, RoutedEventArgs e) {
		BackgroundWorker worker = new BackgroundWorker();
		worker.DoWork += Importer;
		worker.RunWorkerCompleted += RunWorkerCompleted;
		worker.WorkerReportsProgress = false;
		worker.WorkerSupportsCancellation = true;
		worker.RunWorkerAsync();
	}

	/// <summary>
	/// The database is exported to an XDocument before the save dialog opens, so the read happens
	/// even when the user then cancels.
	/// </summary>
	private void Exporter(object? sender, DoWorkEventArgs args) {
		_ = (sender as BackgroundWorker);
		Dispatcher.Invoke(() => Controles.DialogControleur.DC.MI_In(true, "Chargement ..."));
		XDocument doc;
		using (var context1 = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion)) {
			doc = Server.Communication.Common.ExportCS(context1);
		}
		SaveFileDialog dlg = new SaveFileDialog();
		dlg.DefaultExt = ".xml";
		dlg.Filter = "Fichier de sauvegarde |*.xml";

		bool? result = Dispatcher.Invoke(() => dlg.ShowDialog());

		if (result == true) {
			string path = dlg.FileName;

			// FileMode.Create overwrites a file that already exists at the chosen path.
			using (FileStream fic = new FileStream(path, FileMode.Create)) {
				doc.Save(fic);
			}
		}
	}

	private void ButExporter_Click_1(object sender, RoutedEventArgs e) {
		BackgroundWorker worker = new BackgroundWorker();
		worker.DoWork += Exporter;
		worker.RunWorkerCompleted += RunWorkerCompleted;
		worker.WorkerReportsProgress = false;
		worker.WorkerSupportsCancellation = true;
		worker.RunWorkerAsync();
	}

	/// <summary>
	/// Sends this mat's schedule again without changing it.
	/// </summary>
	private void ButSynchro_Click(object sender, RoutedEventArgs e) {
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
	}

	#endregion

	/// <summary>
	/// Shows the collapsible grid; exactly one of the two toggle buttons stays visible.
	/// </summary>
	private void ButVisible_Click_1(object sender, RoutedEventArgs e) {
		GridColapsable.Visibility = System.Windows.Visibility.Visible;
		ButColapse.Visibility = System.Windows.Visibility.Visible;
		ButVisible.Visibility = System.Windows.Visibility.Collapsed;
	}

	/// <summary>
	/// Hides the collapsible grid and brings back the button that reopens it.
	/// </summary>
	private void ButColapse_Click_1(object sender, RoutedEventArgs e) {
		GridColapsable.Visibility = System.Windows.Visibility.Collapsed;
		ButColapse.Visibility = System.Windows.Visibility.Collapsed;
		ButVisible.Visibility = System.Windows.Visibility.Visible;
	}

	/// <summary>
	/// Subscribes to the new split's events. For mat number 0 only, the title is hidden and the
	/// rows are resized. The super-group view is then grouped by the first group's epreuve_id
	/// through EpreuveConverter. It is sorted by that group's sex label, minimum weight and label.
	/// </summary>
	private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
		_context = this.DataContext as DecoupageTapis;
		if (_context != null) {
			_context.OnContextChanged += OnContextChanged;
			_context.OnListeCombatsChanged += OnListeCombatsChanged;
		}

		if (_context != null && _context.numero == 0) {
			GridDeroulement.RowDefinitions[0].Height = new System.Windows.GridLength(2.0, System.Windows.GridUnitType.Auto);
			GridDeroulement.RowDefinitions[1].Height = new System.Windows.GridLength(2.0, System.Windows.GridUnitType.Star);
			GridDeroulement.RowDefinitions[2].Height = new System.Windows.GridLength(2.0, System.Windows.GridUnitType.Star);
			PanelTitle.Visibility = System.Windows.Visibility.Collapsed;

			// Enleve les groups et sort par defaut
			ICollectionView? view = CollectionViewSource.GetDefaultView(_context.liste_superGroupe);
			if (view != null && view.CanGroup) {
				view.GroupDescriptions.Clear();
				var groupDescription = new PropertyGroupDescription("groupes[0].epreuve_id", new EpreuveConverter());
				view.GroupDescriptions.Add(groupDescription);
			}

			if (view != null && view.CanSort) {
				view.SortDescriptions.Clear();
				var sort = new SortDescription("groupes[0].epreuve_libsexe", ListSortDirection.Ascending);
				view.SortDescriptions.Add(sort);
				sort = new SortDescription("groupes[0].epreuve_poidsMin", ListSortDirection.Ascending);
				view.SortDescriptions.Add(sort);
				sort = new SortDescription("groupes[0].groupe_libelle", ListSortDirection.Ascending);
				view.SortDescriptions.Add(sort);
			}
		}
	}

	/// <summary>
	/// A change in the split sends this mat's schedule again.
	/// </summary>
	private void OnContextChanged(object? sender) {
		OutilsDeroulement.EnvoieDeroulement(_context.numero);
	}

	/// <summary>
	/// A change in the fight list only refreshes the count and the estimated time.
	/// </summary>
	private void OnListeCombatsChanged(object? sender) {
		InitialiseCombats();
	}

	#region Methodes utiles
	/// <summary>
	/// True when the point, expressed in target's coordinates, lies inside the bounds of target's
	/// visual descendants.
	/// </summary>
	private static bool IsMouseOverTarget(System.Windows.Media.Visual target, System.Windows.Point point) {
		System.Windows.Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(target);
		return bounds.Contains(point);
	}

	/// <summary>
	/// Returns the insertion index for a drop: the first item whose vertical midpoint is below the
	/// cursor. Items without a ContentPresenter container, such as ones not generated, are skipped.
	/// Count is returned when the cursor is below all of them. Example: three 40-pixel items with
	/// the cursor 15 pixels into item 1 give 1. ItemsSource must be an
	/// ObservableCollection&lt;T&gt;.
	/// </summary>
	private static int GetIndexBypoint<T>(System.Windows.Controls.ItemsControl list, Telerik.Windows.DragDrop.DragEventArgs args) {
		int boucle = ( list.ItemsSource as ObservableCollection<T> ).Count;
		int cpt = 0;
		bool find = false;

		while (!find) {
			if (cpt == boucle) {
				find = true;
			} else {
				System.Windows.Controls.ContentPresenter? myListBoxItem
					= list.ItemContainerGenerator.ContainerFromIndex(cpt) as System.Windows.Controls.ContentPresenter;

				if (myListBoxItem is null) {
					cpt++;
					continue;
				}

				System.Windows.Point point = args.GetPosition(myListBoxItem);

				if (point.Y < 0 || point.Y < myListBoxItem.ActualHeight / 2.0) {
					find = true;
				} else cpt++;
			}
		}
		return cpt;
	}
	#endregion
}
