/*
 * Shows the events of DialogControleur.DC.vepreuves in a grouped grid and keeps each row's
 * per-phase fight counters in step with the database. The constructor wires a background worker
 * for XML import and fills the grid once through UpdateControls. The add, edit, delete and import
 * handlers each open their own short-lived JudoEntities context from
 * DialogControleur.DC.ChaineConnexion and pass it to DialogControleur.DC refresh methods. Import
 * reads off the UI thread and sends its refresh back to the UI thread. The grid's resize handler
 * is attached only between a DataLoaded and the next DataLoading.
 */
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Epreuves;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Tools.CustomException;
using Tools.Outils;
using Microsoft.Win32;
using LogTools = Tools.Outils.LogTools;


namespace AppGestion.IHM.Equipes.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour ListeEpreuves.xaml
    /// </summary>
    public partial class ListeEpreuves : UserControl
    {
        /// <summary>
        /// Created once, with no progress or cancellation support; calling RunWorkerAsync again
        /// while it is busy makes BackgroundWorker throw InvalidOperationException.
        /// </summary>
        BackgroundWorker WorkerImport = null;

        public ListeEpreuves()
        {
            InitializeComponent();
            // Init Import
            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += ImportWork;
            WorkerImport.RunWorkerCompleted += ImportCompleted;

            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                UpdateControls(DC);
            }
        }

        /// <summary>
        /// Reconciles the phases held by each row of DialogControleur.DC.vepreuves with the Phase
        /// table, recomputes their counters, then rebinds the grid; DC is only read, and the caller
        /// owns and disposes it.
        /// </summary>
        public void UpdateControls(JudoEntities DC)
        {
            // Both tables are loaded into memory once, so the many Count calls below run on lists
            // instead of querying per phase.
            var combats = DC.Combat.ToList();
            var phases = DC.Phase.ToList();

            foreach (var ep1 in DialogControleur.DC.vepreuves_equipe)
            {
                // Phases are matched on the team event id, so the same set l is copied into every
                // row that shares that id_epreuve_equipe.
                var l = phases.Where(o => o.epreuve == ep1.id).ToList();
                foreach (var ep in DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == ep1.id).ToList())
                {
                    // The index only advances when nothing is removed, because RemoveAt shifts the
                    // next phase into the current slot; phases whose id is no longer in l are
                    // dropped.
                    for (var index = 0; index < ep.phases.Count;)
                    {
                        if (l.Count(o => o.id == ep.phases.ElementAt(index).id) == 0)
                        {
                            ep.phases.RemoveAt(index);
                        }
                        else
                        {
                            index++;
                        }
                    }

                    foreach (var phase in l)
                    {
                        // Phases missing from the row are added, so after this loop the row holds
                        // a phase for each entry of l and no others.
                        var p1 = ep.phases.FirstOrDefault(o => o.id == phase.id);
                        if (p1 == null)
                        {
                            p1 = new vue_epreuve_phase(phase);
                            ep.phases.Add(p1);
                        }

                        // Type 1 counts every fight of the phase and those with no winner yet:
                        // with 10 fights of which 4 have vainqueur null, nbcombattotal is 10 and
                        // nbcombat is 4. Other type values keep their previous counters.
                        if (p1.type_phase == 1)
                        {
                            p1.nbcombattotal = combats.Count(o => o.phase == phase.id);
                            p1.nbcombat = combats.Count(o => o.phase == phase.id && o.vainqueur == null);
                            p1.valid = phase?.etat ?? -1;

                        }
                        else if (p1.type_phase == 2)
                        {
                            p1.nbcombattotal = combats.Count(o => o.phase == phase.id);
                            // Type 2 splits undecided fights by reference: those starting with "1"
                            // go to nbcombat, all others to nbcombatRep, while nbcombattotal still
                            // counts both.
                            p1.nbcombat = combats.Count(o => o.phase == phase.id && o.vainqueur == null && o.reference.StartsWith("1"));
                            p1.nbcombatRep = combats.Count(o => o.phase == phase.id && !o.reference.StartsWith("1") && o.vainqueur == null);
                            p1.valid = phase?.etat ?? -1;
                        }
                    }
                }
            }
            RadGridView1.ItemsSource = DialogControleur.DC.vepreuves;
            RadGridView1.GroupDescriptors.Clear();
            // A competition level is added only when the rows come from more than one competition.
            // The team event level below is always added, so Clear first stops levels piling up on
            // each call.
            if (DialogControleur.DC.vepreuves.Select(i => i.competition).Distinct().Count() != 1)
            {
                RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
                {
                    GroupingExpression = (i => i.nom_compet),
                    DisplayContent = "Épreuve",
                    SortDirection = ListSortDirection.Ascending,
                });
            }
            RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
            {
                GroupingExpression = (i => i.lib_epreuve_equipe),
                DisplayContent = "Equipe",
                SortDirection = ListSortDirection.Ascending,
            });

        }

        /// <summary>
        /// Pre-fills the editor with the age category, sex and current competition of the first
        /// listed event, when there is one.
        /// </summary>
        private void AddCate_Click(object sender, RoutedEventArgs e)
        {
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                FenetreEditEpreuve page = null;
                var model = DialogControleur.DC.vepreuves.FirstOrDefault();
                if (model != null)
                {
                    var cg = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == model.categorieAge);
                    var idc = DialogControleur.DC.competition.id;
                    page = new FenetreEditEpreuve(cg, model.sexe, idc, DC);
                }
                else
                {
                    page = new FenetreEditEpreuve(null, DC);
                }
                page.ShowDialog();
                if (page.DialogResult == true)
                {
                    // A null Epreuve after confirmation triggers a full reload; otherwise only the
                    // rows of the edited team event are refreshed with the same context.
                    if (page.Epreuve == null)
                    {
                        DialogControleur.DC.Update_Epreuve(DC);
                    }
                    else
                    {
                        foreach (var i in DC.vue_epreuve.Where(o => o.id_epreuve_equipe == page.Epreuve.id))
                            DialogControleur.DC.Update_EditEpreuve(i, DC);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and reads the XML file passed as the first element of the
        /// argument array. Failures go only to the log, so the refresh below still runs.
        /// </summary>
        private void ImportWork(object s, DoWorkEventArgs args)
        {
            var backGroundWorker = s as BackgroundWorker;
            // Paired with the MI_In(false, ...) call in ImportCompleted, which BackgroundWorker
            // raises once DoWork returns or throws.
            DialogControleur.DC.MI_In(true, "Chargement ...");

            var file = (args.Argument as object[])?.FirstOrDefault() as string;

            ICollection<vue_epreuve> optionalepreuve = new List<vue_epreuve>();

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Import
                try
                {
                    // Import Epreuves
                    var epreuves = LectureXML.LectureEpreuves(file, DC, null, DialogControleur.DC.MI_Dert);
                    // on garde que les facultatif
                    foreach (var ep in DC.vue_epreuve)
                    {
                        if (epreuves.Count(o => o.id == ep.id) == 0)
                        {
                            optionalepreuve.Add(ep);
                        }
                    }
                }
                catch (XmlFormatException ex)
                {
                    // A malformed file is logged at ERROR and any other failure at ALL; neither is
                    // rethrown.
                    LogTools.Log(ex, LogTools.Level.ERROR);
                }
                catch (Exception ex)
                {
                    LogTools.Log(ex, LogTools.Level.ALL);
                }
            }

            // The reload changes DialogControleur.DC, which feeds the bound grid, so it is sent to
            // the UI dispatcher at Background priority. It opens its own context because the
            // import context is already disposed.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    DialogControleur.DC.Update_Epreuve(DC);
                }
                App.DoEvents();
            }, DispatcherPriority.Background);

        }
        void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
        }



        private void ImportEpreuve_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "Fichier de compétition (.xml)|*.xml";
            var result = openFileDialog1.ShowDialog();

            // Only a confirmed dialog starts the import; the chosen path travels in an object
            // array that ImportWork unpacks.
            if (result == true)
            {
                // Charge les compétitions
                WorkerImport.RunWorkerAsync(new object[] { openFileDialog1.FileName });
            }
        }


        /// <summary>
        /// Opens the editor on the team event of the double-clicked row; a double-click with no
        /// selection does nothing.
        /// </summary>
        private void RadGridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = (vue_epreuve)RadGridView1.SelectedItem;
            if (model == null) return;
            using (var DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var ep = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == model.id_epreuve_equipe);
                var page = new FenetreEditEpreuve(ep, DC);
                page.ShowDialog();
                if (page.DialogResult == true)
                {
                    // After confirmation only the first row of that team event is refreshed,
                    // whereas AddCate_Click refreshes each one.
                    var v = DC.vue_epreuve.FirstOrDefault(o => o.id_epreuve_equipe == ep.id);
                    DialogControleur.DC.Update_EditEpreuve(v, DC);
                }
            }
        }

        /// <summary>
        /// Cancelling Move stops the user from reordering the grouping levels built in
        /// UpdateControls.
        /// </summary>
        private void RadGridView1_Grouping(object sender, GridViewGroupingEventArgs e)
        {
            if (e.Action == GroupingEventAction.Move)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Fits the grid to the control minus margins and the button panel: at 800 by 600 with a
        /// panel 40 high, the grid becomes 780 by 550.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RadGridView1.Width = e.NewSize.Width - 20;
            RadGridView1.Height = e.NewSize.Height - PanelButtons.ActualHeight - 10;
        }

        private void RadGridView1_DataLoaded(object sender, System.EventArgs e)
        {
            // Attaching here and detaching on DataLoading keeps a single subscription as long as
            // the two events alternate, and stops resizing while the grid reloads.
            this.SizeChanged += Page_SizeChanged;
        }

        private void RadGridView1_DataLoading(object sender, GridViewDataLoadingEventArgs e)
        {
            this.SizeChanged -= Page_SizeChanged;
        }

        /// <summary>
        /// Deletes the selected event unless judokas are registered in it. Its team event is
        /// deleted as well when no other listed event shares it.
        /// </summary>
        private void RemoveCate_Click(object sender, RoutedEventArgs e)
        {
            var model = (vue_epreuve)RadGridView1.SelectedItem;
            if (model == null)
            {
                string errormsg = "Aucune épreuve n'est sélectionnée !";
                string msgtitle = "Suppression d'épreuve";
                LogTools.Alert(errormsg, msgtitle, "OK");
                return;
            }

            using (var dc = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                int nb = dc.EpreuveJudoka.Count(o => o.epreuve == model.id);
                if (nb > 0)
                {
                    string errormsg = "Des judoka sont inscris à cette épreuve.\nImpossible de la supprimer.";
                    string msgtitle = "Suppression d'épreuve";
                    LogTools.Alert(errormsg, msgtitle, "OK");
                    return;
                }

                var aSuppr = dc.Epreuve.FirstOrDefault(o => o.id == model.id);
                dc.Epreuve.Remove(aSuppr);
                // The row leaves the in-memory list before the count below; otherwise it would
                // count itself and the team event would never be deleted.
                DialogControleur.DC.vepreuves.Remove(model);
                // Si elles n'ont plus d'égal, on les supprimer !
                if (DialogControleur.DC.vepreuves.Count(o => o.id_epreuve_equipe == model.id_epreuve_equipe) == 0)
                {
                    var sup = dc.Epreuve_Equipe.FirstOrDefault(o => o.id == model.id_epreuve_equipe);
                    dc.Epreuve_Equipe.Remove(sup);
                }
                // A single SaveChanges commits both deletions; Delete_Epreuve then runs with the
                // same context.
                dc.SaveChanges();
                DialogControleur.DC.Delete_Epreuve(model, dc);

            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the export in print mode with Epreuve, Phase and Tapis left null.
            var exportControl = new ExportControl(0);
            exportControl.Epreuve = null;
            exportControl.Phase = null;
            exportControl.Tapis = null;
            exportControl.Print = true;


            // ShowDialog blocks, so the team window plays StoryboardCache before the export opens
            // and StoryboardMontre only after it closes.
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            exportControl.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");

        }
    }
}
