/*
 * Shows every délégué in a grid sorted by nom. Each add, edit or delete is followed by a full
 * reload from the database. Adding and double-clicking a row open EditDelegue. The remove button
 * deletes the délégué bound to its row.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tools.Outils;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Delegues
{
    public partial class ListeDelegues
    {
        /// <summary>
        /// This is rebuilt on each reload instead of being updated in place, so the grid always
        /// shows what is in the database.
        /// </summary>
        private ObservableCollection<Delegue> _source = null;
        public ListeDelegues()
        {
            InitializeComponent();
            InitialisationControl();

        }

        public void InitialisationControl()
        {
            using (JudoEntities bdd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                _source = new ObservableCollection<Delegue>(bdd.Delegue.OrderBy(o => o.nom));
            }
            GridView1.ItemsSource = _source;
        }

        private void AddDelegue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var edit = new EditDelegue(null);
                edit.ShowDialog();

                // The list is reloaded even when the dialog was cancelled. Errors from the dialog
                // are logged rather than shown.
                InitialisationControl();
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
        }

        private void RemoveDelegue_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the délégué of its grid row. It is deleted straight away
            // by reloading it by id in a new context.
            var del = ((RadButton)sender).DataContext as Delegue;
            using (JudoEntities bdd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var deltemp = bdd.Delegue.FirstOrDefault(o=>o.id == del.id);
                bdd.Delegue.Remove(deltemp);
                bdd.SaveChanges();
                InitialisationControl();
            }
        }

        private void GridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dep = e.OriginalSource as FrameworkElement;
            // The grid row is found by going up from the clicked element. Double-clicks outside a
            // row, such as on the header, do nothing.
            var row = dep.ParentOfType<GridViewRow>();

            if (row != null)
            {
                Delegue item = (Delegue)row.Item;

                var edit = new EditDelegue(item);
                edit.ShowDialog();

                InitialisationControl();
            }
        }
    }
}
