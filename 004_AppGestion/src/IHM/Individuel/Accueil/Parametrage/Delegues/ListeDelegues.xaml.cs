/*
 * User control showing the delegates in a grid, sorted by name. The list is loaded once at
 * construction. It is queried again after a delegate is successfully created through EditDelegue.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using AppGestion.noyau.model;
using AppGestion.Controles;
using Telerik.Windows.Controls.GridView;
using System.Linq;
using AppGestion.noyau.Tools;
using System.Windows;
using AppGestion.IHM.Tools;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Delegues
{
    /// <summary>
    /// Logique d'interaction pour ListeDelegues.xaml
    /// </summary>
    public partial class ListeDelegue : UserControl
    {
        
        #region GridView source

        private ObservableCollection<Delegue> _source = null;

        #endregion

        public ListeDelegue()
        {
            InitializeComponent();

            InitialisationControl();
        }

        public void InitialisationControl()
        {
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Enumerated into the collection while the context is still open.
                _source = new ObservableCollection<Delegue>(context.Delegue.OrderBy(o => o.nom));
            }
            GridView1.ItemsSource = _source;
            GridView1.Rebind();
        }

       
        private void AddDelegue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditDelegue edit = new EditDelegue(null);
                edit.ShowDialog();
                if (edit.DialogResult.HasValue && edit.DialogResult.Value)
                {               
                    // On confirmation the grid gets a newly queried collection, while _source
                    // keeps the list loaded at initialisation. Errors are logged.
                    GridView1.ItemsSource = new ObservableCollection<Delegue>(new JudoEntities(DialogControleur.DC.ChaineConnexion).Delegue.OrderBy(o => o.nom));
                    GridView1.Rebind();
                }
            }
            catch (Exception ex)
            {
                global::Tools.Outils.LogTools.Log(ex);
            }
        }
    }
}
