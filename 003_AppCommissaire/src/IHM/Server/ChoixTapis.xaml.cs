/*
 * Shows one entry per mat, numbered from 1 up to the count set through nbTapis and bound to
 * ListTapis; setting the count rebuilds the list, and clicking an entry's button stores its number
 * in DialogControleur.DC.Tapis and closes the window.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Tools.Struct;
using Tools.Outils;
using AppCommissaire.Controles;

#endregion // Using


namespace AppCommissaire.IHM.Server {
	/// <summary>
	/// Window listing the available mats so that the user can pick the one to work on
	/// </summary>
	public partial class ChoixTapis : RadWindow {

		public ChoixTapis() {
            this.InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            // The count is still 0 here, so the list stays empty until nbTapis is assigned.
            InitTapis();

        }

        private int _nbTapis = 0;
        public int nbTapis
        {
            get
            {
                return _nbTapis;
            }
            set
            {
                _nbTapis = value;
                // Each assignment rebuilds the list; for example, 3 gives entries "Tapis n°1" to
                // "Tapis n°3".
                InitTapis();
            }
        }

        private void InitTapis()
        {
            List<TapisStruct> td = new List<TapisStruct>();
            for (int i = 1; i <= _nbTapis; i++)
            {
                td.Add(new TapisStruct() { name = "Tapis n°" + i.ToString(), numero = i});
            }

            ListTapis.ItemsSource = td;
        }

        private void Button_Click_1(object sender, EventArgs e) {
            // The cast throws unless the button's Tag holds an int.
            int curNum = (int)((Button)sender).Tag;
            DialogControleur.DC.Tapis = curNum;
            this.Close();
        }


    }
}
