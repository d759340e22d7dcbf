/*
 * Displays one group: once loaded, the control copies the vue_groupe held in its grid's Tag into a
 * private field, which stays null if the Tag holds anything else.
 */
using AppGestion.noyau.model;
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Individuel.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour GroupeControl.xaml
    /// </summary>
    public partial class GroupeControl : UserControl
    {
        vue_groupe _groupe = null;
        public GroupeControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            _groupe = GridGroupe.Tag as vue_groupe;
        }
    }
}
