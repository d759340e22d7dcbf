/*
 * Lists every commissaire row in GridView1, sorted by name, and searches them by licence number.
 * InitialisationControl reloads the full list; it runs at construction and after the add dialog
 * closes. A BackgroundWorker runs the search through OutilsRechercheXml.RechercheCommissaireWork.
 * It receives a new context, the search text and the grid. The search button, the Return key
 * command and the clear button each cancel a running search, or otherwise start a new one.
 * RechercheCompleted turns a cancellation into a restart with the current text. The Present and
 * Responsable checkboxes write their flag straight to the database. A grid row with id 0 and a
 * remoteID is first created from the judoka XML list.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Commissaires
{
    public partial class ListeCommissaires : UserControl
    {
        /// <summary>
        /// Cancellation is enabled because a cancel is how a running search gets restarted.
        /// </summary>
        private System.ComponentModel.BackgroundWorker WorkerRecherche = null;

        ObservableCollection<Commissaire> _source = null;

        public ListeCommissaires()
        {
            InitializeComponent();
            WorkerRecherche = new System.ComponentModel.BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheCommissaireWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;

            CommandBinding RechercheBinding = new CommandBinding(Command.StartStopRecherche);
            RechercheBinding.Executed += this.CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(RechercheBinding);
            // Return triggers the same command as the search path, so pressing Enter also cleans
            // up scanned input.
            this.InputBindings.Add(new KeyBinding(Command.StartStopRecherche, Key.Return, ModifierKeys.None));
            InitialisationControl();
        }

        public void InitialisationControl()
        {
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The context is disposed after loading, so the grid holds rows no longer tracked
                // by any context; the checkbox handlers therefore reload each row before saving.
                _source = new ObservableCollection<Commissaire>(entities.Commissaire.OrderBy(o => o.nom));
            }

            GridView1.ItemsSource = _source;
            GridView1.Rebind();

        }

        private void RechercheCompleted(object s, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            // A cancelled search is relaunched with whatever text the box holds now. Pressing
            // search or clear while a search runs therefore ends with a search for the latest
            // input. A search that finishes normally needs nothing more here.
            if (args.Cancelled)
            {
                JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // Each run gets its own context. The array order (context, text, grid) is what the
                // DoWork handler receives as its argument.
                WorkerRecherche.RunWorkerAsync(new object[] { entities, TBNumLicence.Text, GridView1 });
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
                JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { entities, TBNumLicence.Text, GridView1 });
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
                JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // traite code barre
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);

                WorkerRecherche.RunWorkerAsync(new object[] { entities, TBNumLicence.Text, GridView1 });
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The text is cleared before cancelling, so the restart in RechercheCompleted also
            // searches with an empty string.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { entities, "", GridView1 });
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void Addcommissaire_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditionCommissaire fichetir = new EditionCommissaire(null);
                fichetir.ShowDialog();
                // The full list is reloaded whatever the dialog result, which replaces any search
                // result shown in the grid.
                InitialisationControl();
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog are logged at INFO level and not rethrown.
                LogTools.Log(ex, LogTools.Level.INFO);
            }
        }
        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) return;

            // The checkbox Tag carries the Commissaire of its grid row.
            Commissaire entiteJudo = (sender as CheckBox).Tag as Commissaire;
            using (JudoEntities dc = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Commissaire entite = null;

                // An id of 0 with a remoteID marks a row that comes from the judoka XML list and
                // is not yet in the database.
                if (entiteJudo.id == 0 && !string.IsNullOrEmpty(entiteJudo.remoteID))
                {
                    // creation
                    System.Xml.XmlNode judoka = DialogControleur.DC.ListJudoka.DocumentElement.SelectNodes("descendant::judoka").Cast<System.Xml.XmlNode>().FirstOrDefault(o => o.Attributes?["ID"]?.Value == entiteJudo.remoteID);
                    if (judoka != null)
                    {
                        OutilsRechercheXml.CreateCommissaireByXml(judoka, dc);
                    }
                    // If no node matched and no row already has this remoteID, entite is null and
                    // nothing is saved.
                    entite = dc.Commissaire.FirstOrDefault(o => o.remoteID == entiteJudo.remoteID);
                    if (entite == null) return;
                    // The new id is written back into the grid's object, so later clicks on this
                    // row take the update branch instead of creating again.
                    entiteJudo.id = entite.id;
                }
                else
                {
                    entite = dc.Commissaire.FirstOrDefault(o => o.id == entiteJudo.id);
                }

                entite.present = ((CheckBox)sender).IsChecked.Value;
                dc.SaveChanges();
            }
        }
        private void Responsable_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) return;

            Commissaire entiteJudo = (sender as CheckBox).Tag as Commissaire;
            using (JudoEntities dc = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Commissaire entite = null;

                // Uses the same create-on-first-click path as Present_Click_1, so either checkbox
                // can be the one that inserts the row.
                if (entiteJudo.id == 0 && !string.IsNullOrEmpty(entiteJudo.remoteID))
                {
                    // creation
                    System.Xml.XmlNode judoka = DialogControleur.DC.ListJudoka.DocumentElement.SelectNodes("descendant::judoka").Cast<System.Xml.XmlNode>().FirstOrDefault(o => o.Attributes?["ID"]?.Value == entiteJudo.remoteID);
                    if (judoka != null)
                    {
                        OutilsRechercheXml.CreateCommissaireByXml(judoka, dc);
                    }
                    entite = dc.Commissaire.FirstOrDefault(o => o.remoteID == entiteJudo.remoteID);
                    if (entite == null) return;
                    entiteJudo.id = entite.id;
                }
                else
                {
                    entite = dc.Commissaire.FirstOrDefault(o => o.id == entiteJudo.id);
                }

                // Only the responsable flag is written; the other fields of the reloaded row are
                // saved unchanged.
                entite.estResponsable = ((CheckBox)sender).IsChecked.Value;
                dc.SaveChanges();
            }
        }
    }
}
