/*
 * Dialog window that creates a club attached to a league and a committee. The constructor fills
 * both combo boxes from the shared lists in DialogControleur.DC. On validation, a selected entry
 * is reused, while text typed with nothing selected becomes a new league or committee. Each new
 * entity goes into a JudoEntities context, saved once, and into the shared lists, so other screens
 * see it without reloading.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;

using Telerik.Windows.Controls;

using Tools.Outils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AppGestion.IHM.Shiai.Accueil.Judokas
{
    public partial class EditionClubs : RadWindow
    {
        /// <summary>
        /// Null until validation creates the club; read it after the window closes with
        /// DialogResult true.
        /// </summary>
        public Club Club
        {
            get { return _club; }
        }

        private Club _club = null;

        public EditionClubs()
        {
            InitializeComponent();
            this.ShowInTaskbar();

            // Display copies prefix the name with the id, e.g. id "75" and name "Paris" show as
            // "75 - Paris"; validation maps the selection back to the real Comite.
            List<ComiteStruct> temp = new();
            foreach (var item in DialogControleur.DC.Comites)
            {
                temp.Add(new ComiteStruct() { id = item.id, ligue = item.ligue, nom = item.id + " - " + item.nom });
            }

            CBComite.ItemsSource = temp;
            CBLigue.ItemsSource = DialogControleur.DC.Ligues;
        }

        #region events

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Comite comite = null;
                Ligue ligue = null;

                if (CBLigue.SelectedItem != null)
                {
                    ligue = CBLigue.SelectedItem as Ligue;
                }
                else
                {
                    // Both calls return the same value because Ligues is changed only after this
                    // object is built.
                    ligue = new()
                    {
                        id = CalculeIdLigueNegatif(),
                        code = CalculeIdLigueNegatif(),
                        nom = CBLigue.SearchText,
                        nomCourt = CBLigue.SearchText
                    };

                    context.Ligue.Add(ligue);
                    DialogControleur.DC.Ligues.Add(ligue);
                }

                if (CBComite.SelectedItem != null)
                {
                    ComiteStruct c = CBComite.SelectedItem as ComiteStruct;
                    // Matched on both id and league, the pair the display copy kept.
                    comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == c.id && o.ligue == c.ligue);
                }
                else
                {
                    // Uses ligue.id, so a league created just above is linked to this committee.
                    comite = new Comite
                    {
                        id = CBComite.SearchText,
                        code = CBComite.SearchText,
                        secteur = "FFJ",
                        nom = CBComite.SearchText,
                        ligue = ligue.id
                    };

                    context.Comite.Add(comite);
                    DialogControleur.DC.Comites.Add(comite);
                }

                // The club is built only while none exists for this window, so it is never added
                // twice.
                if (_club == null)
                {
                    _club = new Club
                    {
                        id = CalculeIdClub(),
                        comite = comite.id,
                        ligue = ligue.id,
                        nom = TBNom.Text,
                        nomCourt = TBNomCourt.Text
                    };

                    context.Club.Add(_club);
                    DialogControleur.DC.Clubs.Add(_club);
                }
                // One save stores every new league, committee and club together.
                context.SaveChanges();
            }

            this.DialogResult = true;
            this.Close();
        }

        #endregion events

        #region Accesseurs

        /// <summary>
        /// Searches downward from -1 for the first unused id, e.g. with "-1" and "-2" taken it
        /// returns "-3".
        /// </summary>
        private string CalculeIdLigueNegatif()
        {
            int num = -1;
            while (DialogControleur.DC.Ligues.Count(o => o.id == num.ToString()) > 0)
            {
                num -= 1;
            }
            return num.ToString();
        }

        /// <summary>
        /// Same downward search, over the shared club list.
        /// </summary>
        private string CalculeIdClub()
        {
            int num = -1;
            while (DialogControleur.DC.Clubs.Count(o => o.id == num.ToString()) > 0)
            {
                num -= 1;
            }
            return num.ToString();
        }

        #endregion Accesseurs
    }
}
