/*
 * A WPF control lists competition events in a Telerik grid bound to the shared
 * DialogControleur.DC.vepreuves collection. UpdateControls brings each event's phases and fight
 * counts up to date from the database, then groups the grid by competition, age category and sex.
 * Buttons and double-click open FenetreEditEpreuve to add or edit events, and deletion is refused
 * while judokas are registered. XML import and morphological-group creation run on
 * BackgroundWorkers, which queue refreshes onto the UI thread and hide the loading indicator when
 * they complete. The context menu stores its clicked row in _clickedelement, and the group worker
 * reads that row later.
 */
using AppGestion.Controles;
using AppGestion.noyau;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.Tools;
using AppGestion.noyau.model;
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Windows.Controls;
using Tools.Outils;
using Telerik.Windows.Controls;
using System.Windows;
using Telerik.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data.Common;
using System.Data;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Telerik.Windows.Controls.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections;
using Telerik.Windows.Controls.GridView;
using Control = System.Windows.Controls.Control;

namespace AppGestion.IHM.Individuel.Accueil.Epreuves
{
	/// <summary>
	/// Logique d'interaction pour ListeEpreuves.xaml
	/// </summary>
	public partial class ListeEpreuves : UserControl
 {
	 /// <summary>
	 /// Runs ImportWork with no progress reporting or cancellation. A BackgroundWorker throws if
	 /// RunWorkerAsync is called while it is still busy.
	 /// </summary>
	 private BackgroundWorker WorkerImport = null;
	 private BackgroundWorker WorkerGroupeMorph = null;

	 /// <summary>
	 /// Set by GridContextMenu_Opened when the menu opens over a row. It is read by
	 /// GridContextMenu_ItemClick and afterwards by GroupeMorphWork on the worker thread, so it
	 /// must point to the same event until that work ends.
	 /// </summary>
	 private vue_epreuve _clickedelement = null;
	 
	 public ListeEpreuves()
		{
			InitializeComponent();
			
			// Both workers are wired before the first refresh so that the buttons can start them
			// at any time afterwards.
			WorkerImport = new BackgroundWorker();
			WorkerImport.WorkerReportsProgress = false;
			WorkerImport.WorkerSupportsCancellation = false;
			WorkerImport.DoWork += ImportWork;
			WorkerImport.RunWorkerCompleted += ImportCompleted;
			WorkerGroupeMorph = new BackgroundWorker();
			WorkerGroupeMorph.WorkerReportsProgress = false;
			WorkerGroupeMorph.WorkerSupportsCancellation = false;
			WorkerGroupeMorph.DoWork += GroupeMorphWork;
			WorkerGroupeMorph.RunWorkerCompleted += GroupeMorphCompleted;
			// The context is disposed once UpdateControls returns; the queued grid setup uses only
			// DialogControleur state, never this context.
			using (JudoEntities dC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			{
				UpdateControls(dC);
			}
		}
	 public void UpdateControls(JudoEntities DC)
	 {
		 // All fights and phases are loaded into memory once, and each event's counts are then
		 // computed from these lists.
		 List<Combat> cs = DC.Combat.ToList();
		 List<Phase> ps = DC.Phase.ToList();
		 foreach (var ep in DialogControleur.DC.vepreuves)
		 {
			 List<Phase> newps = ps.Where(o => o.epreuve == ep.id).ToList();
			 // The index advances only when a phase is kept, because RemoveAt shifts later items
			 // down. With [A,B,C] where B was deleted: i=0 keeps A, i=1 removes B, C moves to
			 // index 1, and i=1 keeps C.
			 for (int i = 0; i < ep.phases.Count;)
				 if (newps.Count(o => o.id == ep.phases.ElementAt(i).id) == 0)
					 ep.phases.RemoveAt(i);
				 else i++;
			 // Phases missing from the event's list are added, and each phase's counts and state
			 // are then recalculated.
			 foreach (var phase in newps)
			 {
				 vue_epreuve_phase p = ep.phases.FirstOrDefault(o => o.id == phase.id);
				 if (p == null)
				 {
					 p = new vue_epreuve_phase(phase);
					 ep.phases.Add(p);
				 }
				 // For type 1, nbcombat counts fights with no winner yet. For type 2, undecided
				 // fights are split by whether reference starts with "1" into nbcombat and
				 // nbcombatRep. Other types keep their old counts.
				 if (p.type_phase == 1)
				 {
					 p.nbcombattotal = cs.Count(o => o.phase == phase.id);
					 p.nbcombat = cs.Count(o => o.phase == phase.id && o.vainqueur.HasValue == false);
					 p.valid = phase == null ? -1 : phase.etat;
				 }
				 else if (p.type_phase == 2)
				 {
					 p.nbcombattotal = cs.Count(o => o.phase == phase.id);
					 p.nbcombat = cs.Count(o => o.phase == phase.id && o.vainqueur.HasValue == false && o.reference.StartsWith("1"));
					 p.nbcombatRep = cs.Count(o => o.phase == phase.id && !o.reference.StartsWith("1") && o.vainqueur.HasValue == false);
					 p.valid = phase == null ? -1 : phase.etat;
				 }
					 
			 }
		 }

		 // The grid binding and grouping are queued onto the UI thread at Background priority.
		 global::Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current, new Action(() =>
		{
			RadGridView1.ItemsSource = DialogControleur.DC.vepreuves;
			// Clearing first keeps repeated refreshes from stacking duplicate groupings.
			RadGridView1.GroupDescriptors.Clear();
			// Competition grouping is added when the events span several competitions, and also
			// when the list is empty, since a distinct count of 0 is not 1.
			if (DialogControleur.DC.vepreuves.Select(o => o.competition).Distinct().Count() != 1)
				RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
				{
					DisplayContent = "Épreuve",
					GroupingExpression = i => i.nom_compet,
					SortDirection = System.ComponentModel.ListSortDirection.Ascending
				});
			RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
			{
				DisplayContent = "Catégorie d'âge",
				GroupingExpression = i => i.nom_cateage
			});
			RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
			{
				DisplayContent = "Sexe",
				GroupingExpression = i => i.lib_sexe,
				SortDirection = System.ComponentModel.ListSortDirection.Ascending
			});
			// Adding and importing events is turned off for team competitions.
			if (DialogControleur.DC.competition.IsEquipe())
			{
				AddCate.IsEnabled = false;
				ImportEpreuve.IsEnabled = false;
			}

			AnimationManager.SetAnimationSelector(GridContextMenu, null);
			// The context menu items come from OutilsMenu.CreerMenuGroupeMorpho.
			GridContextMenu.ItemsSource = OutilsMenu.CreerMenuGroupeMorpho();
		}), System.Windows.Threading.DispatcherPriority.Background);
	 }

	 private void AddCate_Click(object sender, RoutedEventArgs e)
	 {
		 using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
		 {
			 FenetreEditEpreuve page = null;
			 // The first listed event supplies the age category and sex used to prefill the new
			 // one. With an empty list, the editor opens blank.
			 vue_epreuve ep = DialogControleur.DC.vepreuves.FirstOrDefault();
			 if (ep != null)
			 {
				 CategorieAge cat = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == ep.categorieAge);
				 Competition compet = DialogControleur.DC.competition;
				 page = new FenetreEditEpreuve(cat, ep.sexe, compet.id, DC);
			 }
			 else
				 page = new FenetreEditEpreuve((Epreuve)null, DC);
			 page.ShowDialog();
			 // If the window returns no Epreuve, the whole list is reloaded. Otherwise only the
			 // view row of the saved event is fetched by id and merged in.
			 if (page.DialogResult.HasValue && page.DialogResult.Value)
			 {
				 if (page.Epreuve == null)
					 DialogControleur.DC.Update_Epreuve(DC);
				 else
				 {
					 vue_epreuve newEp = DC.vue_epreuve.FirstOrDefault(o => o.id == page.Epreuve.id);
					 DialogControleur.DC.Update_EditEpreuve(newEp, DC);
				 }
			 }
		 }
	 }
	 /// <summary>
	 /// Runs on the worker thread. The file name is the first element of the object array built in
	 /// ImportEpreuve_Click.
	 /// </summary>
	 private void ImportWork(object s, DoWorkEventArgs args)
	 {
		 BackgroundWorker worker = s as BackgroundWorker;
		 DialogControleur.DC.MI_In(true, "Chargement ...");
		 string filename = (args.Argument as object[]).FirstOrDefault() as string;
		 ICollection<vue_epreuve> vue_epreuve = new List<vue_epreuve>();
		 // Format errors are logged at ERROR and all other errors at FATAL. Neither is rethrown,
		 // so ImportCompleted sees no error and the UI refresh below is still queued.
		 using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			 try
			 {
				 ICollection<Epreuve> es = LectureXML.LectureEpreuves(filename, DC, null, DialogControleur.DC.MI_Dert);
				 // Collects the view rows of database events whose id is not among the events just
				 // read.
				 foreach(var ep in DC.vue_epreuve)
				 {
					 if(es.Count(o => o.id == ep.id) == 0)
						 vue_epreuve.Add(ep);
				 }
			 }
			 catch (global::Tools.CustomException.XmlFormatException err) 
			 { global::Tools.Outils.LogTools.Log(err, global::Tools.Outils.LogTools.Level.ERROR); }
			 catch (Exception xerr) 
			 { global::Tools.Outils.LogTools.Log(xerr, global::Tools.Outils.LogTools.Level.FATAL); }
		 // The event list is reloaded on the UI thread with a fresh context whether the import
		 // succeeded or not.
		 global::Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current, new Action(() =>
										       {
											       using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
												       DialogControleur.DC.Update_Epreuve(DC);
											       App.DoEvents();
										       }), System.Windows.Threading.DispatcherPriority.Background); 
	}
	 /// <summary>
	 /// Hides the loading indicator shown in ImportWork.
	 /// </summary>
	 private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
	 {
		 DialogControleur.DC.MI_In(false, "Chargement ...");
	 }

	 private void ImportEpreuve_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog diag = new OpenFileDialog();
			diag.DefaultExt = ".xml";
		 	diag.Filter = "Fichier de compétition (.xml)|*.xml";

			if(diag.ShowDialog() == true)
			{
				// The path is wrapped in an object array to match the cast in ImportWork.
				WorkerImport.RunWorkerAsync(new object[]{diag.FileName});
			}
		}

	 private void RadGridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			{
			 // Nothing happens when no row is selected.
			 vue_epreuve ve = (vue_epreuve)RadGridView1.SelectedItem;
			 if (ve == null)
				 return;
			 Epreuve ep = DC.Epreuve.FirstOrDefault(o => o.id == ve.id);
			 FenetreEditEpreuve page = new FenetreEditEpreuve(ep, DC);
			 page.ShowDialog();
			 if (page.DialogResult.HasValue && page.DialogResult.Value)
			 {
				 // The view row is read again after saving so the shared list gets the edited
				 // values.
				 vue_epreuve newEp = DC.vue_epreuve.FirstOrDefault(o => o.id == ve.id);
				 DialogControleur.DC.Update_EditEpreuve(newEp, DC);
			 }
			}
		}


		private void RadGridView1_Grouping(object sender, GridViewGroupingEventArgs e)
		{
			// Removing a grouping level is cancelled, so the levels set in UpdateControls stay in
			// place; other grouping actions go through.
			if (e.Action == GroupingEventAction.Remove)
				e.Cancel = true;
		}

	 private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
	 {
		 // The grid fills the control minus margins. At 800×600 with a 40-pixel button panel, it
		 // becomes 780×550.
		 RadGridView1.Width = e.NewSize.Width - 20;
		 RadGridView1.Height = e.NewSize.Height - PanelButtons.ActualHeight - 10;
	 }

	 private void RadGridView1_DataLoaded(object sender, EventArgs e)
	 {
		 // Resizing is attached only after data has loaded and detached again when loading starts.
		 SizeChanged += Page_SizeChanged;
	 }
	 private void RadGridView1_DataLoading(object sender, GridViewDataLoadingEventArgs e)
	 {
		 SizeChanged -= Page_SizeChanged;
	 }

	 private void RemoveCate_Click(object sender, RoutedEventArgs e)
	 {
		 vue_epreuve ve = (vue_epreuve)RadGridView1.SelectedItem;
		 if (ve == null)
		 {
			 string message = "Aucune épreuve n'est sélectionnée !";
			 string title = "Suppression d'épreuve";
			 global::Tools.Outils.LogTools.Alert(message, title, "OK");
		 }
		 else
			using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			{
				// Any registration in EpreuveJudoka blocks deletion.
				int i = DC.EpreuveJudoka.Count(o => o.epreuve == ve.id);
				if (i > 0)
				{
					string message = "Des judoka sont incris à cette épreuve.\nImpossible de la supprimer.";
					string title = "Suppression d'épreuve";
					global::Tools.Outils.LogTools.Alert(message, title , "OK");
					return;
				}
				Epreuve ep = DC.Epreuve.FirstOrDefault(o => o.id == ve.id);
				// The database row is deleted and saved before the shared collection and
				// DialogControleur are updated.
				DC.Epreuve.Remove(ep);
				DC.SaveChanges();
				DialogControleur.DC.vepreuves.Remove(ve);
				DialogControleur.DC.Delete_Epreuve(ve, DC);
			}
	 }

	 private void GridContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
	 {
		 List<vue_judoka> judokas = null;
		 // The clicked event's judokas are copied with ToList while TimedLock holds the
		 // collection's SyncRoot. The worker gets that copy, not the live collection.
		 using (TimedLock.Lock(((object)DialogControleur.DC.vjudokas as ICollection).SyncRoot))
		 {
			 judokas = DialogControleur.DC.vjudokas.Where(o => o.idepreuve == this._clickedelement.id).ToList();
		 }

		// If the dialog is not confirmed, the worker still starts, receiving -1 for both values.
		int nbInPoule = -1;
		int ecart = -1;
		Phase p = null;
		using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
			p = DC.Phase.FirstOrDefault(o => o.epreuve == this._clickedelement.id);
		// An existing phase means a draw has been made, and groups can then no longer be created.
		if (p != null)
		{
			string message = "Un tirage a déjà été fait sur cette épreuve, il n'est plus possible de créer des groupes morphologiques !";
			string title = "Groupes morphologiques";
			global::Tools.Outils.LogTools.Alert(message, title, "OK");

		}
		else
		{
			GrMorphoWindow _diag = new GrMorphoWindow();
			// The main window is animated hidden while the modal dialog is open and shown again
			// after it closes.
			DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
			_diag.ShowDialog();
			DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
			if (_diag.DialogResult != null && _diag.DialogResult.Value == true)
			{
				nbInPoule = _diag.NbInPoule;
				ecart = _diag.Ecart;
			}
			WorkerGroupeMorph.RunWorkerAsync(new object[] { judokas, nbInPoule, ecart });
		}
	 }

	 private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
	 {
		 GridViewRow r = this.GridContextMenu.GetClickedElement<GridViewRow>();
		 if (r != null)
		 {
			 this._clickedelement = r.DataContext as vue_epreuve;
			 this.GridContextMenu.Visibility = Visibility.Visible;
		 }
		 else
			 this.GridContextMenu.Visibility = Visibility.Collapsed;
	 }

	 private void GroupeMorphWork(object s, DoWorkEventArgs args)
	 {
		 BackgroundWorker worker = s as BackgroundWorker;
		 // The arguments are unpacked in the order GridContextMenu_ItemClick packs them: judokas,
		 // nbInPoule, ecart.
		 List<vue_judoka> judokas = (args.Argument as object[]).ElementAt(0) as List<vue_judoka>;
		 int nbInPoule = (int)(args.Argument as object[]).ElementAt(1);
		 int ecart = (int)(args.Argument as object[]).ElementAt(2);

		DialogControleur.DC.MI_In(true, "Calcul des groupes morphologiques ...");
		List<List<vue_judoka>> groupes = OutilsFormule.CreerGroupeMorpho(judokas, nbInPoule, ecart);
		List<Epreuve> epreuves = new List<Epreuve>();
		ICollection<Judoka> old_values = new List<Judoka>();
		using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
		{
			// One event per group copies the clicked event's fields. With three groups for
			// "Minimes", the names are "Gr1 Minimes" to "Gr3 Minimes".
			for (int i = 1; i <= groupes.Count; i++)
			{
				DialogControleur.DC.MI_In(true, "Création des groupes morphologiques ...");
				Epreuve ep = new Epreuve();
				ep.competition = this._clickedelement.competition;
				ep.remoteID = "0";
				DC.Epreuve.Add(ep);
				epreuves.Add(ep);
				ep.nom = "Gr" + i + " " + this._clickedelement.nom;
				ep.anneeMax = this._clickedelement.anneeMax;
				ep.anneeMin = this._clickedelement.anneeMin;
				ep.categorieAge = this._clickedelement.categorieAge;
				ep.categoriePoids = this._clickedelement.categoriePoids;
				ep.ceintureMax = this._clickedelement.ceintureMax;
				ep.ceintureMin = this._clickedelement.ceintureMin;
				ep.debut = this._clickedelement.debut;
				ep.fin = this._clickedelement.fin;
				ep.poidsMax = this._clickedelement.poidsMax;
				ep.poidsMin = this._clickedelement.poidsMin;
				ep.sexe = this._clickedelement.sexe;
			}
			// Saving assigns the new ids. The epreuves list keeps group order, so index groupe-1
			// matches group groupe.
			DC.SaveChanges();

			DialogControleur.DC.updateCompetition();
			// The shared list is rebuilt, sorted by sex descending, minimum year descending, then
			// weight bounds. This must happen before the loop below, which finds each new event's
			// view row in it.
			DialogControleur.DC.vepreuves = new ObservableCollection<vue_epreuve>(DC.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList());
			
			for (int groupe = 1; groupe <= groupes.Count; groupe++)
			{
				DialogControleur.DC.MI_In(true, "Affectation aux groupes morphologiques ...");
				foreach (var judoka in groupes.ElementAt(groupe - 1))
				{
					// Each judoka is saved and re-registered into its group's event marked
					// present. The returned Judoka is collected for Update_Judoka.
					Judoka old = OutilsInscription.GetJudokaByVueJudoka(judoka, DC);
					DC.SaveChanges();
					OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(judoka);
					struc.epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == epreuves.ElementAt(groupe - 1).id);
					struc.present = true;
					old = OutilsInscription.SetInscription(judoka, struc, null, DC, true, true);
					DC.SaveChanges();
					old_values.Add(old);
				}

			}
		}
		// The event list and the changed judokas are refreshed on the UI thread.
		global::Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current, new Action(() =>
			{
				using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
				{
					DialogControleur.DC.Update_Epreuve(DC);
					DialogControleur.DC.Update_Judoka(old_values, this);
				}
			}), System.Windows.Threading.DispatcherPriority.Background);
	 }

	 private void GroupeMorphCompleted(object s, RunWorkerCompletedEventArgs args)
	 {
		 DialogControleur.DC.MI_In(false, "Chargement ...");
		 // Earlier steps were saved one by one, so a failure can leave some groups in place. The
		 // list is reloaded and the user is warned. The indicator is hidden in every case.
		 if (args.Error != null)
		 {
			 global::Tools.Outils.LogTools.Log(args.Error, global::Tools.Outils.LogTools.Level.ERROR);
			 using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
				 DialogControleur.DC.Update_Epreuve(DC);
			 string message = "Une erreur est survenue lors de la création des groupes morphologiques.\nCertaines épreuves ont pu être créées partiellement.";
			 string title = "Groupes morphologiques";
			 global::Tools.Outils.LogTools.Alert(message, title, "OK");
		 }
	 }

	 private void BT_AV_Click(object sender, RoutedEventArgs e)
	 {
		 // Toggles row details for every row between visible and collapsed.
		 if (RadGridView1.RowDetailsVisibilityMode == GridViewRowDetailsVisibilityMode.Visible)
			 RadGridView1.RowDetailsVisibilityMode = GridViewRowDetailsVisibilityMode.Collapsed;
		 else
			 RadGridView1.RowDetailsVisibilityMode = GridViewRowDetailsVisibilityMode.Visible;
	 }

 }
}
