/*
 * Lists the competition's events in a grouped grid and handles adding, editing, deleting,
 * importing from XML and opening the repechage pool window. The constructor sets up a background
 * worker for the import and fills the grid once. Every handler opens its own short-lived database
 * context from DialogControleur.DC.ChaineConnexion and disposes it before returning. The grid is
 * bound to the shared list DialogControleur.DC.vepreuves. UpdateControls refreshes each entry's
 * phase counts and then rebinds the grid on the UI thread. The handlers change the database first
 * and then ask DialogControleur.DC to refresh or remove entries.
 */
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.Tools;
using AppGestion.noyau.model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace AppGestion.IHM.Shiai.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour ListeEpreuves.xaml
    /// </summary>
    public partial class ListeEpreuves : UserControl
    {
        /// <summary>
        /// Created once and reused for every import. Starting a second import while one is running
        /// makes RunWorkerAsync throw InvalidOperationException, because the worker is still busy.
        /// </summary>
        private BackgroundWorker WorkerImport = null;

        public ListeEpreuves()
        {
            InitializeComponent();

            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += ImportWork;
            WorkerImport.RunWorkerCompleted += ImportCompleted;
            // UpdateControls reads everything it needs into lists before returning. The part it
            // queues on the UI thread does not use DC, so disposing the context here does not
            // affect that part.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                UpdateControls(DC);
            }
        }

        /// <summary>
        /// Met à jour les phases des épreuves (le shiai n'a que des poules) puis la grille et son menu
        /// </summary>
        public void UpdateControls(JudoEntities DC)
        {
            // All fights and phases are loaded into memory once. The per-phase counts below then
            // run over these lists instead of querying the database once per event.
            List<Combat> cs = DC.Combat.ToList();
            List<Phase> ps = DC.Phase.ToList();
            foreach (var ep in DialogControleur.DC.vepreuves)
            {
                // These are the phases this event has in the database right now. Entries in
                // ep.phases that are not among them are dropped by the loop below.
                List<Phase> newps = ps.Where(o => o.epreuve == ep.id).ToList();
                // L'index n'avance que si la phase est gardée : RemoveAt décale les suivantes
                for (int i = 0; i < ep.phases.Count;)
                    if (newps.Count(o => o.id == ep.phases.ElementAt(i).id) == 0)
                        ep.phases.RemoveAt(i);
                    else i++;
                // Missing phases are added. Existing vue_epreuve_phase objects are kept and
                // updated rather than replaced.
                foreach (var phase in newps)
                {
                    vue_epreuve_phase p = ep.phases.FirstOrDefault(o => o.id == phase.id);
                    if (p == null)
                    {
                        p = new vue_epreuve_phase(phase);
                        ep.phases.Add(p);
                    }
                    // For example, a phase with 10 fights, 4 of which have a winner, gets
                    // nbcombattotal 10 and nbcombat 6.
                    p.nbcombattotal = cs.Count(o => o.phase == phase.id);
                    // Un combat reste à faire tant qu'il n'a pas de vainqueur
                    p.nbcombat = cs.Count(o => o.phase == phase.id && o.vainqueur.HasValue == false);
                    p.valid = phase.etat;
                }
            }

            // Peut venir d'un thread de travail : la grille et le menu sont mis à jour sur le thread de l'IHM
            global::Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current, new Action(() =>
            {
                RadGridView1.ItemsSource = DialogControleur.DC.vepreuves;
                // The descriptors are cleared first so that repeated calls do not stack grouping
                // levels.
                RadGridView1.GroupDescriptors.Clear();
                // Le niveau compétition n'est ajouté que si la liste en compte plusieurs
                if (DialogControleur.DC.vepreuves.Select(o => o.competition).Distinct().Count() != 1)
                    RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
                    {
                        DisplayContent = "Épreuve",
                        GroupingExpression = i => i.nom_compet,
                        SortDirection = ListSortDirection.Ascending
                    });
                // Age category and then sex are always added, after the optional competition
                // level.
                RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
                {
                    DisplayContent = "Catégorie d'âge",
                    GroupingExpression = i => i.nom_cateage
                });
                RadGridView1.GroupDescriptors.Add(new GroupDescriptor<vue_epreuve, string, int>()
                {
                    DisplayContent = "Sexe",
                    GroupingExpression = i => i.lib_sexe,
                    SortDirection = ListSortDirection.Ascending
                });
                GridContextMenu.ItemsSource = OutilsMenu.CreerMenuPouleRatrapage();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Opens the event editor. On OK it reloads either the whole list or only the event the
        /// editor returns.
        /// </summary>
        private void AddCate_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                FenetreEditEpreuve page = null;
                // La nouvelle épreuve reprend la catégorie d'âge et le sexe de la première listée
                vue_epreuve ep = DialogControleur.DC.vepreuves.FirstOrDefault();
                if (ep != null)
                {
                    // cat is null when no loaded age category has the listed event's id. It is
                    // passed on to the editor as it is.
                    CategorieAge cat = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == ep.categorieAge);
                    page = new FenetreEditEpreuve(cat, ep.sexe, DialogControleur.DC.competition.id, DC);
                }
                else
                    page = new FenetreEditEpreuve((Epreuve)null, DC);
                page.ShowDialog();
                // DialogResult is nullable. Closing the window without OK leaves it null or false,
                // and nothing is refreshed.
                if (page.DialogResult.HasValue && page.DialogResult.Value)
                {
                    // Sans épreuve rendue, toute la liste est rechargée
                    if (page.Epreuve == null)
                        DialogControleur.DC.Update_Epreuve(DC);
                    else
                        DialogControleur.DC.Update_EditEpreuve(DC.vue_epreuve.FirstOrDefault(o => o.id == page.Epreuve.id), DC);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It shows the busy message, imports the file chosen in
        /// ImportEpreuve_Click and logs any error: an XML format error at ERROR level, anything
        /// else at FATAL. It then queues a full list reload on the UI thread.
        /// </summary>
        private void ImportWork(object s, DoWorkEventArgs args)
        {
            DialogControleur.DC.MI_In(true, "Chargement ...");
            // The argument is the one-element object array built by ImportEpreuve_Click, with the
            // file path at index 0.
            string filename = (args.Argument as object[]).FirstOrDefault() as string;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                try
                {
                    LectureXML.LectureEpreuves(filename, DC, null, DialogControleur.DC.MI_Dert);
                }
                catch (global::Tools.CustomException.XmlFormatException err)
                { global::Tools.Outils.LogTools.Log(err, global::Tools.Outils.LogTools.Level.ERROR); }
                catch (Exception xerr)
                { global::Tools.Outils.LogTools.Log(xerr, global::Tools.Outils.LogTools.Level.FATAL); }
            // Les erreurs d'import sont seulement journalisées : la liste est rafraîchie dans tous les cas
            global::Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current, new Action(() =>
            {
                // A new context is opened because the import's context has already been disposed
                // by this point.
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    DialogControleur.DC.Update_Epreuve(DC);
                App.DoEvents();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Hides the busy message that ImportWork showed. RunWorkerCompleted fires once DoWork
        /// returns, and ImportWork itself catches import errors.
        /// </summary>
        private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.DC.MI_In(false, "Chargement ...");
        }

        /// <summary>
        /// Only .xml files are offered. Cancelling the dialog starts nothing.
        /// </summary>
        private void ImportEpreuve_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog diag = new OpenFileDialog();
            diag.DefaultExt = ".xml";
            diag.Filter = "Fichier de compétition (.xml)|*.xml";
            if (diag.ShowDialog() == true)
            {
                WorkerImport.RunWorkerAsync(new object[] { diag.FileName });
            }
        }

        /// <summary>
        /// Edits the selected event. A double-click with no selection does nothing.
        /// </summary>
        private void RadGridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            vue_epreuve ve = (vue_epreuve)RadGridView1.SelectedItem;
            if (ve == null)
                return;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The editor receives the Epreuve entity with the selected row's id, loaded from
                // this context.
                FenetreEditEpreuve page = new FenetreEditEpreuve(DC.Epreuve.FirstOrDefault(o => o.id == ve.id), DC);
                page.ShowDialog();
                if (page.DialogResult.HasValue && page.DialogResult.Value)
                {
                    DialogControleur.DC.Update_EditEpreuve(DC.vue_epreuve.FirstOrDefault(o => o.id == ve.id), DC);
                }
            }
        }

        /// <summary>
        /// Les niveaux de groupement fixes (compétition, âge, sexe) ne peuvent pas être retirés
        /// </summary>
        private void RadGridView1_Grouping(object sender, GridViewGroupingEventArgs e)
        {
            // Only removals are cancelled. Other grouping actions go through.
            if (e.Action == GroupingEventAction.Remove)
                e.Cancel = true;
        }

        /// <summary>
        /// Deletes the selected event, but only when no judoka is registered to it. The row is
        /// removed from the database and saved first, then removed from the shared list, and
        /// DialogControleur.DC is then told of the deletion.
        /// </summary>
        private void RemoveCate_Click(object sender, RoutedEventArgs e)
        {
            vue_epreuve ve = (vue_epreuve)RadGridView1.SelectedItem;
            if (ve == null)
            {
                global::Tools.Outils.LogTools.Alert("Aucune épreuve n'est sélectionnée !", "Suppression d'épreuve", "OK");
                return;
            }
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Une épreuve qui a des inscrits ne peut pas être supprimée
                if (DC.EpreuveJudoka.Count(o => o.epreuve == ve.id) > 0)
                {
                    global::Tools.Outils.LogTools.Alert("Des judoka sont incris à cette épreuve.\nImpossible de la supprimer.", "Suppression d'épreuve", "OK");
                    return;
                }
                DC.Epreuve.Remove(DC.Epreuve.FirstOrDefault(o => o.id == ve.id));
                DC.SaveChanges();
                DialogControleur.DC.vepreuves.Remove(ve);
                DialogControleur.DC.Delete_Epreuve(ve, DC);
            }
        }

        /// <summary>
        /// Menu « Poules de rattrapage » : la fenêtre choisit les judokas puis crée la poule (ControleurShiai.AddPouleRattrapage)
        /// </summary>
        private void GridContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // ShowDialog blocks. The shiai window is hidden while the repechage dialog is open and
            // shown again only after the dialog closes.
            PouleRattrapageWindow diag = new PouleRattrapageWindow();
            DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            diag.ShowDialog();
            DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
        }
    }
}
