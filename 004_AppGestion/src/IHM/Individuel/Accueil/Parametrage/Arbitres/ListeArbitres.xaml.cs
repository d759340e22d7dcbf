/*
 * User control that lists referees in a grid and searches them by licence on a background worker.
 * The grid starts with every stored referee, sorted by name. Each search hands the worker an array
 * holding a new context, the search text and the grid. The search button and the Return key both
 * toggle the search: they cancel a running search or start a new one. A cancelled run is restarted
 * by the completion handler with the text then in the box. Row checkboxes save the present and
 * responsible flags immediately, first creating rows that exist only in the imported judoka XML.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Core;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Arbitres
{
    /// <summary>
    /// Logique d'interaction pour ListeArbitres.xaml
    /// </summary>
    public partial class ListeArbitres : UserControl
    {
        /// <summary>
        /// A BackgroundWorker refuses a second RunWorkerAsync while busy, so the toggle handlers
        /// check IsBusy before starting.
        /// </summary>
        BackgroundWorker WorkerRecherche = null;

        #region GridView source

        private ObservableCollection<Arbitre> _source = null;

        #endregion

        public ListeArbitres()
        {
            InitializeComponent();

            WorkerRecherche = new BackgroundWorker();
            WorkerRecherche.WorkerReportsProgress = false;
            WorkerRecherche.WorkerSupportsCancellation = true;
            // The work method receives the object array { context, licence text, grid } passed to
            // RunWorkerAsync.
            WorkerRecherche.DoWork += new DoWorkEventHandler(OutilsRechercheXml.RechercheArbitreWork);
            WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);

            // Binds StartStopRecherche to this control, so the Return key binding below triggers
            // the same toggle as the search button.
            CommandBinding CommandRefresh = new CommandBinding(Command.StartStopRecherche);
            CommandRefresh.Executed += CommandBinding_StartStopRecherche;
            this.CommandBindings.Add(CommandRefresh);

            KeyBinding KBRefresh = new KeyBinding(Command.StartStopRecherche, Key.Return, ModifierKeys.None);
            this.InputBindings.Add(KBRefresh);

            InitialisationControl();
        }

        public void InitialisationControl()
        {

            // source du gridview
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The ObservableCollection constructor enumerates the query, so the referees are
                // loaded before the context is disposed.
                _source = new ObservableCollection<Arbitre>(context.Arbitre.OrderBy(o => o.nom));
            }
            GridView1.ItemsSource = _source;
            GridView1.Rebind();
        }

        private void RechercheCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // Only cancelled runs restart. For example, a new licence typed during a search
            // followed by Return cancels the run, and this handler then searches for the new text.
            // Completed runs end here.
            if (args.Cancelled)
            {
                JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // Each run gets its own new context.
                WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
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
                JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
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
                JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                // Normalises the text with ScanneTraiteLicence and writes it back, so the box
                // shows the value actually searched. This happens only when starting a search.
                TBNumLicence.Text = global::Tools.Outils.OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
                WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
            }
        }

        private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
        {
            // The box is cleared first. A busy worker is cancelled and then restarted with the now
            // empty box, so both branches end in an unfiltered search.
            TBNumLicence.Text = "";
            if (WorkerRecherche.IsBusy)
            {
                WorkerRecherche.CancelAsync();
            }
            else
            {
                JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                WorkerRecherche.RunWorkerAsync(new object[] { context, "", GridView1 });
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Opens the editor in creation mode. On confirmation it reruns an unfiltered search so the
        /// new referee is listed. Exceptions are logged at ERROR level.
        /// </summary>
        private void AddArbitre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditionArbitre edit = new EditionArbitre(null);
                edit.ShowDialog();
                if (edit.DialogResult.HasValue && edit.DialogResult.Value)
                {
                    JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
                    WorkerRecherche.RunWorkerAsync(new object[] { context, "", GridView1 });
                }
            }
            catch (Exception ex)
            {
                global::Tools.Outils.LogTools.Log(ex, global::Tools.Outils.LogTools.Level.ERROR);
            }
        }

        private void Present_Click_1(object sender, RoutedEventArgs e)
        {
            // The checkbox Tag carries the row's Arbitre. Clicks from any other sender are
            // ignored.
            if (!(sender is CheckBox chk)) return;

            var arbitre = chk.Tag as Arbitre;
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Arbitre a = null;

                // An id of 0 with a remoteID marks a row that comes from the XML judoka list and
                // has no database row yet. The matching judoka node is turned into a referee, and
                // the referee is reloaded by remoteID.
                if (arbitre.id == 0 && !string.IsNullOrEmpty(arbitre.remoteID))
                {
                    XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", arbitre.remoteID));
                    if (node != null)
                    {
                        OutilsRechercheXml.CreateArbitreByXml(node, context);
                    }
                    a = context.Arbitre.FirstOrDefault(o => o.remoteID == arbitre.remoteID);
                    // If no referee could be created or found, the click is not saved.
                    if (a == null) return;
                    // Copying the new id back onto the row object sends later clicks on the same
                    // row through the id lookup.
                    arbitre.id = a.id;
                }
                else
                {
                    a = context.Arbitre.FirstOrDefault(o => o.id == arbitre.id);
                }

                a.present = chk.IsChecked.Value;
                // Each click is saved on its own, outside the search worker.
                context.SaveChanges();
            }
        }

        private void Responsable_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox chk)) return;

            var arbitre = chk.Tag as Arbitre;
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Arbitre a = null;

                // Same creation path as Present_Click_1, so either checkbox can be the first to
                // store an XML-only referee.
                if (arbitre.id == 0 && !string.IsNullOrEmpty(arbitre.remoteID))
                {
                    XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", arbitre.remoteID));
                    if (node != null)
                    {
                        OutilsRechercheXml.CreateArbitreByXml(node, context);
                    }
                    a = context.Arbitre.FirstOrDefault(o => o.remoteID == arbitre.remoteID);
                    if (a == null) return;
                    arbitre.id = a.id;
                }
                else
                {
                    a = context.Arbitre.FirstOrDefault(o => o.id == arbitre.id);
                }

                a.estResponsable = chk.IsChecked.Value;
                context.SaveChanges();
            }
        }
    }
}
