/*
 * Shows referees from the database in a grid and searches them by licence number on a
 * BackgroundWorker whose work runs in OutilsRechercheXml.RechercheArbitreWork, given a new
 * context, the search text and the grid as an object array. Each trigger cancels a running search
 * or starts one; when a cancelled search completes, another starts with the text then in the box,
 * so pressing again restarts with the latest value. The checkbox handlers store a referee's
 * present and responsible flags, first creating its database row from the XML licence list when it
 * has none.
 */
using AppGestion.Controles;
using AppGestion.IHM;
using AppGestion.IHM.Tools;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Collections.ObjectModel;
using Tools.Outils;
using System.Data.Entity;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres
{
    /// <summary>
    /// Logique d'interaction pour ListeArbitres.xaml
    /// </summary>
    public partial class ListeArbitres : UserControl
    {
         /// <summary>
         /// All referees sorted by nom, loaded at start and bound to GridView1.
         /// </summary>
         private ObservableCollection<Arbitre> _source = null;

         BackgroundWorker WorkerRecherche = null;
        public ListeArbitres()
        {
            InitializeComponent();
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            // Needed because every trigger calls CancelAsync while a search runs.
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheArbitreWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            CommandBinding binding = new CommandBinding(Command.StartStopRecherche);
            binding.Executed += CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(binding);

            // Return with no modifier fires the start/stop command, so Enter runs or stops the
            // search.
            this.InputBindings.Add(new KeyBinding(Command.StartStopRecherche, Key.Return, ModifierKeys.None));

            InitialisationControl();

        }
        public void InitialisationControl()
        {
            using (JudoEntities ents = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The ObservableCollection constructor enumerates the query, so it runs while the
                // context is still open.
                _source = new ObservableCollection<Arbitre>(ents.Arbitre.OrderBy(o=>o.nom));
            }
            GridView1.ItemsSource = _source;
            GridView1.Rebind();
        }

        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // Only a cancelled run restarts; a run that ends normally leaves things as they are.
            if (args.Cancelled)
            {
                JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { ctx, TBNumLicence.Text, GridView1 }); 
            }
        }

        private void BoutonRechercheLicence_Click_1(object sender, RoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { ctx, TBNumLicence.Text, GridView1 }); 
            }
        }
        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // On the command path the licence text goes through
                // OutilsTools.ScanneTraiteLicence and is written back to the box before the search
                // uses it.
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                WorkerRecherche.RunWorkerAsync(new object[] { ctx, TBNumLicence.Text , GridView1 }); 
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // Cleared first so the restart after a cancellation also searches with an empty text.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { ctx, "" , GridView1 }); 
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void AddArbitre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditionArbitre edit = new EditionArbitre(null);
                
                edit.ShowDialog();
                if (edit.DialogResult.HasValue && edit.DialogResult.Value)
                {
                    JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                    // After a referee is saved, the search reruns with an empty text.
                    WorkerRecherche.RunWorkerAsync(new object[] { ctx, "", GridView1 }); 
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }


        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) return;
            var arb = (sender as CheckBox).Tag as Arbitre;
            using (JudoEntities ents = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Arbitre a = null;
                // An id of 0 with a remoteID marks a row from the XML licence list with no
                // database row yet; the judoka node with that ID attribute is passed with this
                // context to OutilsRechercheXml.CreateArbitreByXml, then the row is looked up by
                // remoteID.
                if (arb.id == 0 && !string.IsNullOrEmpty(arb.remoteID))
                {
                    XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", arb.remoteID));
                    if (node != null)
                    {
                        OutilsRechercheXml.CreateArbitreByXml(node, ents);
                    }
                    a = ents.Arbitre.FirstOrDefault(o => o.remoteID == arb.remoteID);
                    // If no row exists even then, the click is not stored.
                    if (a == null) return;
                    // Writing the id back onto the grid item makes later clicks on this row use
                    // the direct lookup by id.
                    arb.id = a.id;
                }
                else
                {
                    a = ents.Arbitre.FirstOrDefault(o => o.id == arb.id);
                }
                a.present = (sender as CheckBox).IsChecked.Value;
                ents.SaveChanges();
            }

        }

        private void Responsable_Click_1(object sender, RoutedEventArgs e)
        {
            // Same flow as Present_Click_1, storing estResponsable instead of present.
            if (!(sender is CheckBox)) return;
            var arb = (sender as CheckBox).Tag as Arbitre;
            using (JudoEntities ents = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Arbitre a = null;
                if (arb.id == 0 && !string.IsNullOrEmpty(arb.remoteID))
                {
                    XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", arb.remoteID));
                    if (node != null)
                    {
                        OutilsRechercheXml.CreateArbitreByXml(node, ents);
                    }
                    a = ents.Arbitre.FirstOrDefault(o => o.remoteID == arb.remoteID);
                    if (a == null) return;
                    arb.id = a.id;
                }
                else
                {
                    a = ents.Arbitre.FirstOrDefault(o => o.id == arb.id);
                }
                a.estResponsable = (sender as CheckBox).IsChecked.Value;
                ents.SaveChanges();
            }

        }
    }
}
