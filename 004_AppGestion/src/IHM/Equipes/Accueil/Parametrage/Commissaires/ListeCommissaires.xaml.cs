/*
 * Shows commissioners in a grid and lets the user search them by licence, add one, and set their
 * present and responsible flags. Searches run on one BackgroundWorker whose work is done by
 * OutilsRechercheXml.RechercheCommissaireWork. That routine receives an object array holding a new
 * context, the licence text and the grid. Triggering a search while one runs cancels it. The
 * completion handler then starts it again with the current text, so a second trigger acts as a
 * restart. The checkbox handlers write straight to the database, first creating the commissioner
 * from the judoka XML list when the row has no database id yet.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires
{
  /// <summary>
  /// Interaction logic for ListeCommissaires.xaml
  /// </summary>
  public partial class ListeCommissaires : UserControl
  {
    #region Variables

    /// <summary>
    /// One worker serves all searches, so handlers test IsBusy before calling RunWorkerAsync, which
    /// would throw on a busy worker.
    /// </summary>
    private BackgroundWorker WorkerRecherche = null;
    private ObservableCollection<Commissaire> _source = null;

    #endregion

    #region construction du control

    public ListeCommissaires()
    {
      InitializeComponent();
      WorkerRecherche = new BackgroundWorker();
      WorkerRecherche.WorkerReportsProgress = false;
      WorkerRecherche.WorkerSupportsCancellation = true;
      WorkerRecherche.DoWork += new DoWorkEventHandler(noyau.Tools.OutilsRechercheXml.RechercheCommissaireWork);
      WorkerRecherche.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RechercheCompleted);

      CommandBinding Command = new CommandBinding(IHM.Tools.Command.StartStopRecherche);
      Command.Executed += new ExecutedRoutedEventHandler(CommandBinding_StartStopRecherche);
      CommandBindings.Add(Command);
      // Pressing Enter runs the same start/stop command as the search handlers.
      InputBindings.Add(new KeyBinding() { Command = IHM.Tools.Command.StartStopRecherche, Key = Key.Return });

      InitialisationControl();
    }

    /// <summary>
    /// The first fill reads the database directly, sorted by name, without the worker or any
    /// licence filter.
    /// </summary>
    public void InitialisationControl()
    {
      using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
      {
        _source = new ObservableCollection<Commissaire>(context.Commissaire.OrderBy(o => o.nom));
      }

      GridView1.ItemsSource = _source;
      GridView1.Rebind();
    }

    #endregion

    #region functions

    void RechercheCompleted(object s, System.ComponentModel.RunWorkerCompletedEventArgs args)
    {
      // A cancelled run is immediately restarted with the text now in the box. A run that ends
      // normally is not restarted.
      if (args.Cancelled) //on a arreté sur detection d'un code barre on redemare
      {
        JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
        WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
      }
    }

    #endregion

    #region Action sur les controles

    private void BoutonRechercheLicence_Click_1(object sender, RoutedEventArgs e)
    {
      // While a search is running, a click only cancels it; RechercheCompleted performs the
      // restart.
      if (WorkerRecherche.IsBusy)
        WorkerRecherche.CancelAsync();
      else
      {
        JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
        WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
      }
    }

    private void CommandBinding_StartStopRecherche(object sender, ExecutedRoutedEventArgs e)
    {
      if (WorkerRecherche.IsBusy)
        WorkerRecherche.CancelAsync();
      else
      {
        JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
        // The typed or scanned licence is normalised and written back to the box before searching.
        TBNumLicence.Text = global::Tools.Outils.OutilsTools.ScanneTraiteLicence(TBNumLicence.Text);
        WorkerRecherche.RunWorkerAsync(new object[] { context, TBNumLicence.Text, GridView1 });
      }
    }

    private void BoutonDeleteRecherche_Click_1(object sender, RoutedEventArgs e)
    {
      // The text is cleared before cancelling, so the restart in RechercheCompleted searches with
      // an empty filter.
      TBNumLicence.Text = "";
      if (WorkerRecherche.IsBusy)
        WorkerRecherche.CancelAsync();
      else
      {
        JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
        WorkerRecherche.RunWorkerAsync(new object[] { context, "", GridView1 });
      }
    }

    #endregion

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
    }

    #region action button
    private void Addcommissaire_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        EditionCommissaire edit = new EditionCommissaire(null);
        edit.ShowDialog();
        // The list is refreshed only when the edit dialog was confirmed.
        if (edit.DialogResult.HasValue && edit.DialogResult.Value)
        {
          JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion);
          WorkerRecherche.RunWorkerAsync(new object[] { context, "", GridView1 });
        }
      }
      catch (Exception exp)
      {
        // Failures are only logged; the user sees no message.
        global::Tools.Outils.LogTools.Log(exp);
      }
    }

    private void Present_Click_1(object sender, RoutedEventArgs e)
    {
      if (!(sender is CheckBox))
        return;

      // Each row's checkbox carries its Commissaire in Tag.
      var shape = (sender as CheckBox).Tag as Commissaire;
      Commissaire o=null;

      using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
      {
        // Id 0 with a remoteID marks a row that comes from the XML judoka list and is not yet in
        // the database. It is created from the judoka node with that ID and then reloaded by
        // remoteID.
        if (shape.id == 0 && !string.IsNullOrEmpty(shape.remoteID))
        {
          XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", shape.remoteID));
          if(node != null)
            noyau.Tools.OutilsRechercheXml.CreateCommissaireByXml(node, context);

          o = context.Commissaire.FirstOrDefault(o1 => o1.remoteID == shape.remoteID);
          // If no row exists even after creation, the checkbox change is not saved.
          if (o == null)
            return;
          // Storing the new id on the row makes later clicks take the id branch instead of
          // creating it again.
          shape.id = o.id;
        }
        else
          o = context.Commissaire.FirstOrDefault(o1 => o1.id == shape.id);
        o.present = (sender as CheckBox).IsChecked.Value;
        context.SaveChanges();
      }
    }

    /// <summary>
    /// Follows the same lookup-or-create path as Present_Click_1, but saves estResponsable.
    /// </summary>
    private void Responsable_Click_1(object sender, RoutedEventArgs e)
    {
      if (!(sender is CheckBox))
        return;

      var shape = (sender as CheckBox).Tag as Commissaire;
      Commissaire o=null;

      using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
      {
        if (shape.id == 0 && !string.IsNullOrEmpty(shape.remoteID))
        {
          XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", shape.remoteID));
          if (node != null)
            noyau.Tools.OutilsRechercheXml.CreateCommissaireByXml(node, context);

          o = context.Commissaire.FirstOrDefault(o1 => o1.remoteID == shape.remoteID);
          if (o == null)
            return;
          shape.id = o.id;
        }
        else
          o = context.Commissaire.FirstOrDefault(o1 => o1.id == shape.id);
        o.estResponsable = (sender as CheckBox).IsChecked.Value;
        context.SaveChanges();
      }
    }

    #endregion
  }
}
