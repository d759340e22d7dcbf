/*
 * Lists delegates in a grid sorted by name and lets the user add, edit or delete them. Each action
 * ends by calling InitialisationControl, which rereads the table through a new short-lived
 * JudoEntities context and replaces the grid's source. This way the grid shows what the database
 * holds after the edit window closes or a deletion is saved.
 */
namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Delegues
{
    using AppGestion.Controles;
    using AppGestion.noyau.model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Linq;
    using Telerik.Windows.Controls.GridView;
    using global::Tools.Outils;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Logique d'interaction pour ListeDelegues.xaml
    /// </summary>
    public partial class ListeDelegues : UserControl
    {
        /// <summary>
        /// This collection is replaced on every reload rather than updated in place.
        /// </summary>
        ObservableCollection<Delegue> _source = null;
        public ListeDelegues()
        {
          InitializeComponent();
          this.InitialisationControl();  
        }

        public void InitialisationControl()
        {
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The collection constructor enumerates the query here, so the data is read before
                // the context is disposed.
                _source = new ObservableCollection<Delegue>(context.Delegue.OrderBy(o => o.nom));
            }
            this.GridView1.ItemsSource = _source;
        }

        private void AddDelegue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes null instead of an existing delegate, unlike the double-click path.
                EditDelegue win = new EditDelegue(null);
                win.ShowDialog();
                this.InitialisationControl();
            }
            catch (Exception Ex)
            {
                LogTools.Log(Ex, LogTools.Level.ERROR);
            }
        }


        private void RemoveDelegue_Click(object sender, RoutedEventArgs e)
        {
            Delegue deleg = ((RadButton)sender).DataContext as Delegue;
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The grid's object came from the context disposed at load time, so the same
                // delegate is fetched by id within this context before it can be removed.
                Delegue supCible = context.Delegue.FirstOrDefault(o => o.id == deleg.id);
                context.Delegue.Remove(supCible);
                context.SaveChanges();
                this.InitialisationControl();
            }

        }

        private void GridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ctrl = e.OriginalSource as FrameworkElement;
            // Climbing from the clicked element to its row means double-clicks on headers or empty
            // space find no row and do nothing.
            GridViewRow row = ctrl.ParentOfType<GridViewRow>();
            if (row != null)
            {

                Delegue deleg = (Delegue)row.Item;
                EditDelegue win = new EditDelegue(deleg);
                win.ShowDialog();
                this.InitialisationControl();
            }
        }
    }
}
