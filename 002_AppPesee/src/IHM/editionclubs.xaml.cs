/*
 * Provides a RadWindow dialog that creates a club in the shared structure data, building its
 * league and committee from the typed text when none is selected. On validation the league is
 * resolved first, then the committee linked to it, then the club linked to both and named from
 * TBNom and TBNomCourt. Each new object is added to DialogControleur.DC.ServerData.Structures.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using AppPesee.Controles;
using KernelImpl.Noyau.Structures;

namespace AppPesee.IHM
{
    /// <summary>
    /// Logique d'interaction pour EditionClubs.xaml
    /// </summary>
    public partial class EditionClubs : RadWindow
    {
        public EditionClubs()
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            // The shared lists are bound directly, so a selected item is the stored Comite or
            // Ligue object itself.
            CBComite.ItemsSource = DialogControleur.DC.ServerData.Structures.Comites;
            CBLigue.ItemsSource = DialogControleur.DC.ServerData.Structures.Ligues;
        }

        /// <summary>
        /// The club created on validation, or null before it; _club is assigned only in
        /// ButValider_Click.
        /// </summary>
        public KernelImpl.Noyau.Structures.Club Club
        {
            get { return _club; }
        }
        private KernelImpl.Noyau.Structures.Club _club = null;

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            Comite comite = null;            
            Ligue ligue = null;

            if (CBLigue.SelectedItem != null)
            {
                ligue = CBLigue.SelectedItem as Ligue;
            }
            else
            {
                ligue = DialogControleur.Manager.ManagerStructures.CreateLigue();
                // The loop finds the first unused "-1", "-2" and so on, but the stored id is the
                // timestamp, then "_" and that number.
                int id = -1;
                while ((from o in DialogControleur.DC.ServerData.Structures.Ligues
                        where
                            o.id == id.ToString()
                        select o).Count() > 0)
                {
                    id--;
                }
                ligue.id = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss")+"_"+id.ToString();
                ligue.nom = CBLigue.SearchText;
                ligue.nomCourt = CBLigue.SearchText;
                DialogControleur.DC.ServerData.Structures.Ligues.Add(ligue);
            }

            if (CBComite.SelectedItem != null)
            {
                comite = CBComite.SelectedItem as Comite;
            }
            else
            {
                comite = DialogControleur.Manager.ManagerStructures.CreateComite();
                // The committee id is just the negative number string, linked to the league
                // resolved above.
                int id = -1;
                while ((from o in DialogControleur.DC.ServerData.Structures.Comites
                        where
                            o.id == id.ToString()
                        select o).Count() > 0)
                {
                    id--;
                }
                comite.id = id.ToString();
                comite.nom = CBComite.SearchText;
                comite.ligue = ligue.id;
                DialogControleur.DC.ServerData.Structures.Comites.Add(comite);
            }

            // _club is always null on the first validation, so this branch creates a new club.
            if (_club == null)
            {
                _club = DialogControleur.Manager.ManagerStructures.CreateClub();
                int id = -1;
                while ((from o in DialogControleur.DC.ServerData.Structures.Clubs
                        where
                            o.id == id.ToString()
                        select o).Count() > 0)
                {
                    id--;
                }
                // The club id follows the same timestamp-and-number scheme as a new league.
                _club.id = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_" + id.ToString();
                _club.comite = comite.id;
                _club.ligue = ligue.id;
                _club.nom = TBNom.Text;
                _club.nomCourt = TBNomCourt.Text;
                DialogControleur.DC.ServerData.Structures.Clubs.Add(_club);
            }
                        
            this.DialogResult = true;
            this.Close();
        }
    }
}
