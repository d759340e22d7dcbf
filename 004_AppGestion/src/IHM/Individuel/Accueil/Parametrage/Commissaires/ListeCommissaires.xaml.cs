/*
 * A user control that lists commissaires in a grid, searches them by licence, opens the editor to
 * add one, and toggles the present and responsible flags. Initial loading reads every record,
 * ordered by name, into an ObservableCollection. Searches run on a BackgroundWorker whose work is
 * OutilsRechercheXml.RechercheCommissaireWork. It receives an object array holding a new
 * JudoEntities context, the search text and the grid. A request made while the worker is busy
 * cancels it, and RechercheCompleted restarts it with the current text, so the latest request
 * wins. The check-box handlers write straight to the database, first creating the record from the
 * XML list when a row has only a remote ID.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Commissaires
{
    /// <summary>
    /// Logique d'interaction pour ListeCommissaires.xaml
    /// </summary>
    public partial class ListeCommissaires : System.Windows.Controls.UserControl
    {
        private BackgroundWorker WorkerRecherche = null;
        private System.Collections.ObjectModel.ObservableCollection<Commissaire> _source = null;

        public ListeCommissaires()
        {
            InitializeComponent();
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            // Cancellation must be enabled because every start request cancels a run that is still
            // busy.
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += OutilsRechercheXml.RechercheCommissaireWork;
            WorkerRecherche.RunWorkerCompleted += RechercheCompleted;
            System.Windows.Input.CommandBinding bin = new System.Windows.Input.CommandBinding(Command.StartStopRecherche);
            bin.Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CommandBinding_StartStopRecherche);
            this.CommandBindings.Add(bin);
            // Enter goes through CommandBinding_StartStopRecherche, which also cleans the text
            // with ScanneTraiteLicence.
            this.InputBindings.Add(new System.Windows.Input.KeyBinding() { Command = Command.StartStopRecherche, Key = System.Windows.Input.Key.Enter });
            InitialisationControl();
        }

        public void InitialisationControl()
        {
            //chargement de la liste des commissaires
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The query is turned into a collection before the context is disposed, so the
                // grid holds loaded objects.
                _source = new System.Collections.ObjectModel.ObservableCollection<Commissaire>(bd.Commissaire.OrderBy(o=>o.nom));
            }
            this.GridView1.ItemsSource = _source;
            GridView1.Rebind();
        }

        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // Only a cancelled run is restarted, using the text box as it is now. A run that
            // finishes normally needs nothing more from this handler.
            if (args.Cancelled)
            {
                JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { bd, TBNumLicence.Text, GridView1 });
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
                JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { bd, TBNumLicence.Text, GridView1 });
            }
        }

        private void CommandBinding_StartStopRecherche(Object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // Scanned input is normalized only on this path, not when the search button is
                // clicked.
                TBNumLicence.Text = OutilsTools.ScanneTraiteLicence(this.TBNumLicence.Text);
                WorkerRecherche.RunWorkerAsync(new object[] { bd, TBNumLicence.Text, GridView1 });
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The text is cleared before cancelling, so a restart from RechercheCompleted searches
            // with empty text.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { bd, "", GridView1 });
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void Addcommissaire_Click(object sender, RoutedEventArgs e)
        {
            //ajout d'un nouveau commissaire
            try
            {
                EditionCommissaire EP = new EditionCommissaire(null); 
                EP.ShowDialog();
                // The list is searched again only when the editor returns true. If the worker is
                // busy, RunWorkerAsync throws InvalidOperationException, which the catch logs.
                if (EP.DialogResult.HasValue && EP.DialogResult.Value)
                {
                    JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                    WorkerRecherche.RunWorkerAsync(new object[] { bd, "", GridView1 });
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            //gestion de la case à cocher
            if (!(sender is CheckBox))
                return;
            // Each row's check box carries its Commissaire in Tag.
            Commissaire commissaire = ((CheckBox)sender).Tag as Commissaire;
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Commissaire bdudoka = null;
                // An id of 0 with a remote ID marks a row that comes from the XML list and is not
                // yet in the database. The XPath picks the judoka whose ID attribute equals
                // remoteID. After CreateCommissaireByXml, the record is fetched again by remoteID.
                // If it is still missing, the click is not saved.
                if (commissaire.id == 0 && !string.IsNullOrEmpty(commissaire.remoteID))
                {
                    //le commissaire n'est pas encore en base on le rajoute !
                    XmlNode n = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", commissaire.remoteID));
                    if (n != null)
                    {
                        OutilsRechercheXml.CreateCommissaireByXml(n, bd);
                    }
                    bdudoka = bd.Commissaire.FirstOrDefault(o => o.remoteID == commissaire.remoteID);
                    if (bdudoka == null)
                        return;
                    // Storing the new id makes later clicks on this row take the lookup by id.
                    commissaire.id = bdudoka.id;
                }
                else
                {
                    bdudoka = bd.Commissaire.FirstOrDefault(o => o.id == commissaire.id);
                }
                // IsChecked already holds the new state when Click fires.
                bdudoka.present = ((CheckBox)sender).IsChecked.Value;
                bd.SaveChanges();
            }
        }

        private void Responsable_Click_1(object sender, RoutedEventArgs e)
        {
            //gestion de la case à cocher
            if (!(sender is CheckBox))
                return;
            // Same flow as Present_Click_1, but it writes estResponsable.
            Commissaire commissaire = ((CheckBox)sender).Tag as Commissaire;
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Commissaire bdudoka = null;
                if (commissaire.id == 0 && !string.IsNullOrEmpty(commissaire.remoteID))
                {
                    //le commissaire n'est pas encore en base on le rajoute !
                    XmlNode n = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", commissaire.remoteID));
                    if (n != null)
                    {
                        OutilsRechercheXml.CreateCommissaireByXml(n, bd);
                    }
                    bdudoka = bd.Commissaire.FirstOrDefault(o => o.remoteID == commissaire.remoteID);
                    if (bdudoka == null)
                        return;
                    commissaire.id = bdudoka.id;
                }
                else
                {
                    bdudoka = bd.Commissaire.FirstOrDefault(o => o.id == commissaire.id);
                }
                // Saved immediately, independent of the present flag.
                bdudoka.estResponsable = ((CheckBox)sender).IsChecked.Value;
                bd.SaveChanges();
            }
        }
    }
}
