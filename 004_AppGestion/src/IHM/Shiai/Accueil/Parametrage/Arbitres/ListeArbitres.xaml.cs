using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Arbitres
{
    /// <summary>
    /// Logique d'interaction pour ListeArbitres.xaml
    /// </summary>
    public partial class ListeArbitres : UserControl
    {
        private BackgroundWorker WorkerRecherche = null;
        private System.Collections.ObjectModel.ObservableCollection<noyau.model.Arbitre> _source = null;
        public ListeArbitres()
        {
            InitializeComponent();
            //Background Worker Recherche 
            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            WorkerRecherche.DoWork += new DoWorkEventHandler(noyau.Tools.OutilsRechercheXml.RechercheArbitreWork);
            WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);

            //Fonction de recherche
            var StartStopBinding = new CommandBinding(AppGestion.IHM.Tools.Command.StartStopRecherche);
            StartStopBinding.Executed += CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(StartStopBinding);

            // Return runs the same command as the search, so a barcode scanner ending its input
            // with Return starts a search at once.
            this.InputBindings.Add(new KeyBinding() { Command = AppGestion.IHM.Tools.Command.StartStopRecherche, Key = Key.Return });

            InitialisationControl();
        }


        /// <summary>
        /// Nouvelle instance pour recharger la vue
        /// </summary>
        public void InitialisationControl()
        {
            // The context is disposed at the end of the block, so the grid holds detached
            // entities; the checkbox handlers reload each referee by id in their own context
            // before saving.
            using (var dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // Referees are listed sorted by name; the collection is rebuilt on each call, so
                // edits made elsewhere appear only after this reload.
                _source = new System.Collections.ObjectModel.ObservableCollection<noyau.model.Arbitre>(dbContext.Arbitre.OrderBy(o => o.nom));
            }
            ((Telerik.Windows.Controls.DataControl)this.GridView1).ItemsSource = _source;

            
            Telerik.Windows.Controls.DataControl D = this.GridView1 as Telerik.Windows.Controls.DataControl;
            // Rebind forces the grid to refresh even when the ItemsSource assignment alone does
            // not redraw it.
            D.Rebind();
        }






        /// <summary>
        /// Fin de la recherche : relance si elle a été annulée.
        /// </summary>
        /// <param name="s">Not used.</param>
        /// <param name="args">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/>
        /// instance containing the event data.</param>
        private void RechercheCompleted(object s, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            //Si c'est annulé on relance pour que cela soit le dernier relancé
            if (args.Cancelled)
            {
                noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion);
                // A cancelled search is restarted here with the current text, so the last request
                // typed is the one that finally runs; CancelAsync alone only flags the worker and
                // cannot start a new run while IsBusy is still true.
                WorkerRecherche.RunWorkerAsync(new object[] { dbContext, this.TBNumLicence.Text, this.GridView1 });
            }
        }



        private void BoutonRechercheLicence_Click_1(object sender, RoutedEventArgs e)
        {
            //si c'est en cours on stop et on recommence
            if (WorkerRecherche.IsBusy)
            {
                // Only requests cancellation; the new search starts from RechercheCompleted once
                // the running one reports Cancelled.
                WorkerRecherche.CancelAsync();
            }
            else
            {
                noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { dbContext, this.TBNumLicence.Text, this.GridView1 });
            }
        }



        /// <summary>
        /// Commands the binding_ start stop recherche.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
        {
            //si c'est en cours on stop et on recommence
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion);

                //On vérifie si ce n'est pas un code barre
                this.TBNumLicence.Text = global::Tools.Outils.OutilsTools.ScanneTraiteLicence(this.TBNumLicence.Text);

                WorkerRecherche.RunWorkerAsync(new object[] { dbContext, this.TBNumLicence.Text, this.GridView1 });
            }
        }



        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The text is cleared first so that a search restarted after cancellation also runs
            // with an empty filter.
            this.TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion);
                // An empty filter is passed so the search brings back the full list.
                WorkerRecherche.RunWorkerAsync(new object[] { dbContext, "", this.GridView1 });
            }
        }




        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #region Evennement menu contextuel - Ajout

        /// <summary>
        /// Ajout d'un Arbitre
        /// </summary>
        /// <param name="sender">
        /// Control qui a invoqué la méthode
        /// </param>
        /// <param name="e">
        /// Parameters returned from the event.
        /// </param>
        private void AddArbitre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditionArbitre pw = new EditionArbitre(null);
                pw.ShowDialog();

                if (pw.DialogResult.HasValue && pw.DialogResult.Value == true)
                {
                    // The list is reloaded only when the dialog was validated; a cancelled dialog
                    // leaves the grid unchanged.
                    InitialisationControl();
                }
            }
            catch (Exception ex) { global::Tools.Outils.LogTools.Log(ex, global::Tools.Outils.LogTools.Level.RELEASE); }
        }

        #endregion

        #region Evennement CheckBox

        /// <summary>
        /// basculement présent
        /// </summary>
        /// <param name="sender">
        /// Control qui a invoqué la méthode
        /// </param>
        /// <param name="e">
        /// Parameters returned from the event.
        /// </param>
        private void Present_Click_1(object sender, RoutedEventArgs e)
		{
			if (!(sender is CheckBox)) { return; }
			using (noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
			{
				noyau.model.Arbitre Arbitre = (sender as CheckBox).Tag as noyau.model.Arbitre;
				noyau.model.Arbitre arbitre = null;
				// A row with id 0 and a remoteID comes from the judoka XML document and has no
				// database record yet; it is created from its XML node before the flag can be
				// saved.
				if (Arbitre.id == 0 && !string.IsNullOrEmpty(Arbitre.remoteID))
				{
					//Il faut rechercher l'arbitre dans le doc
					System.Xml.XmlNode xnRemote = Controles.DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", Arbitre.remoteID));
					if (xnRemote != null)
					{
						noyau.Tools.OutilsRechercheXml.CreateArbitreByXml(xnRemote, dbContext);
					}
					arbitre = dbContext.Arbitre.FirstOrDefault(o => o.remoteID == Arbitre.remoteID);
					if (arbitre == null) { return; }
                    // The new database id is written back to the bound row so a second click finds
                    // the record by id instead of creating it again.
                    Arbitre.id = arbitre.id;
				}
				else
				{
					arbitre = dbContext.Arbitre.FirstOrDefault(o => o.id == Arbitre.id);
				}

				// The stored flag takes the checkbox state after the click, so the database
				// follows what the user sees.
				arbitre.present = ((CheckBox)sender).IsChecked.Value;
				dbContext.SaveChanges();

			}
		}


		/// <summary>
		/// basculement responsable
		/// </summary>
		/// <param name="sender">
		/// Control qui a invoqué la méthode
		/// </param>
		/// <param name="e">
		/// Parameters returned from the event.
		/// </param>
		private void Responsable_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) { return; }
            using (noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                noyau.model.Arbitre Arbitre = (sender as CheckBox).Tag as noyau.model.Arbitre;
				noyau.model.Arbitre arbitre = null;
				// Same lookup as for the presence flag: a row known only by remoteID is first
				// created in the database from the XML document.
				if (Arbitre.id == 0 && !string.IsNullOrEmpty(Arbitre.remoteID))
				{
					//Il faut rechercher l'arbitre dans le doc
					System.Xml.XmlNode xnRemote = Controles.DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", Arbitre.remoteID));
					if (xnRemote != null)
					{
						noyau.Tools.OutilsRechercheXml.CreateArbitreByXml(xnRemote, dbContext);
					}
					arbitre = dbContext.Arbitre.FirstOrDefault(o => o.remoteID == Arbitre.remoteID);
					if (arbitre == null) { return; }
					// Keeps the grid row tied to the new record so later clicks go through the id
					// lookup.
					Arbitre.id = arbitre.id;
				}
				else
				{
					arbitre = dbContext.Arbitre.FirstOrDefault(o => o.id == Arbitre.id);
				}
				arbitre.estResponsable = ((CheckBox)sender).IsChecked.Value;
				dbContext.SaveChanges();
            }
        }
        #endregion
    }
}
