/*
 * Lists the delegates in a grid and lets the user add, edit or remove them. Each action uses its
 * own short-lived database context. The add button and a row double-click open `EditDelegue`, and
 * the remove button deletes the row by id. After each action `InitialisationControl` reloads the
 * whole list, so the grid always reflects the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppGestion.IHM.Shiai.Accueil.Parametrage.Delegues;
using System.Collections.ObjectModel;
using AppGestion.noyau.model;
using System.Resources;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tools;
using System.Data.OleDb;
using System.Data.Common;
using System.Data;
using AppGestion.Controles;
using Tools.Enum;
using Tools.Outils;
using System.Windows.Threading;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Delegues
{
    public partial class ListeDelegues
    {
        ObservableCollection<Delegue> _source = null;

        public ListeDelegues()
        {
            InitializeComponent();

            InitialisationControl();

        }



        public void InitialisationControl()
        {

            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // The query is enumerated into the collection inside the `using`, because the
                // context is disposed right after; the grid then holds detached entities sorted by
                // name.
                _source = new ObservableCollection<Delegue>(db.Delegue.OrderBy(o => o.nom));
            }
            this.GridView1.ItemsSource = _source;

        }



        private void RemoveDelegue_Click(object sender, RoutedEventArgs e)
        {

            // The remove button sits in a grid row, so its `DataContext` is that row's `Delegue`.
            Delegue filter = ((RadButton)sender).DataContext as Delegue;
            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // The row is looked up again by id in this context, because `Remove` needs an
                // entity tracked by `db`, not the detached one from the grid.
                Delegue elem = db.Delegue.FirstOrDefault(o => o.id == filter.id);
                db.Delegue.Remove(elem);
                db.SaveChanges();
            }
            InitialisationControl();
        }

        private void AddDelegue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditDelegue edit = new EditDelegue(null);
                edit.ShowDialog();
                // The list is reloaded after the dialog closes, whether the user saved or
                // cancelled.
                InitialisationControl();

            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
                return;
            }

        }

        private void GridView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            // Walks up the visual tree from the clicked element; double-clicks on the header or
            // empty space find no row and are ignored.
            var row = element.ParentOfType<GridViewRow>();
            if (row != null)
            {
                Delegue fiche = (Delegue)row.Item;
                EditDelegue edit=new EditDelegue(fiche);
                edit.ShowDialog();
                InitialisationControl();
            }
        }
    }
}
