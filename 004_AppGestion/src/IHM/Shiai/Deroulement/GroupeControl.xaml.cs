/*
 * Code-behind for a single group tile; when loaded, it keeps the vue_groupe that the markup placed
 * in GridGroupe's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau.model;


namespace AppGestion.IHM.Shiai.Deroulement
{
	/// <summary>
	/// Logique d'interaction pour GroupeControl.xaml
	/// </summary>
	public partial class GroupeControl : UserControl
    {

        private vue_groupe _groupe = null;
        public GroupeControl()
        {

            this.InitializeComponent();
        }
        
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Read at Loaded time; the result is null when the Tag is not a vue_groupe.
            _groupe = this.GridGroupe.Tag as vue_groupe;
        }
	}

}
