/*
 * Control that, once loaded, keeps the group view object carried in its inner grid's Tag.
 */
using AppGestion.noyau.model;
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Equipes.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour GroupeControl.xaml
    /// </summary>
    public partial class GroupeControl : UserControl
    {
        private vue_groupe _groupe = null;

        public GroupeControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The as cast leaves the field null when Tag holds no vue_groupe.
            _groupe = GridGroupe.Tag as vue_groupe;
        }

    }
}
