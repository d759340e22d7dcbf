/*
 * Dialog that creates a club, plus a league and a committee from the typed text when none is
 * picked, and writes them in one database context and into the shared lists of
 * DialogControleur.DC. The validate handler resolves the league first, then the committee that
 * points to it, then the club that points to both, and saves once; callers read the result through
 * Club.
 */
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.noyau.Struct;
using AppGestion.Controles;
using System.Data.Entity;
using Tools.Outils;

namespace AppGestion.IHM.Equipes.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour EditionClubs.xaml
    /// </summary>
    public partial class EditionClubs : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Null until validation has created a club in this dialog.
        /// </summary>
        public Club Club
        {
            get
            {
                return _club;
            }
        }

        private Club _club = null;
        public EditionClubs()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            List<ComiteStruct> listNewComite = new List<ComiteStruct>();
            foreach (var comite in DialogControleur.DC.Comites)
            {
                // Committees are shown through copies whose nom carries the id as prefix, e.g. id
                // "12" and nom "Nord" display "12 - Nord"; validation maps the copy back to the
                // real Comite.
                listNewComite.Add(new ComiteStruct() { id = comite.id, ligue = comite.ligue, nom = comite.id + " - " + comite.nom });
            }
            CBComite.ItemsSource = listNewComite;
            CBLigue.ItemsSource = DialogControleur.DC.Ligues;
        }


        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities ents = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Comite comite = null;
                Ligue ligue = null;
                if (CBLigue.SelectedItem != null)
                {
                    ligue = CBLigue.SelectedItem as Ligue;
                }
                else
                {
                    ligue = new Ligue();
                    // No league picked: its id and code take the first negative number not yet
                    // used as a league id, e.g. with "-1" and "-2" taken the loop stops at -3.
                    int c = -1;
                    while (DialogControleur.DC.Ligues.Count(o => o.id == c.ToString()) > 0) c--;
                    ligue.id = c.ToString();
                    ligue.code = c.ToString();
                    ligue.nom = CBLigue.SearchText;
                    ligue.nomCourt = CBLigue.SearchText;
                    ents.Ligue.Add(ligue);
                    // Added to the context so SaveChanges writes it, and to the shared list so
                    // later free-id searches skip it.
                    DialogControleur.DC.Ligues.Add(ligue);

                }

                if (CBComite.SelectedItem != null)
                {
                    var com = CBComite.SelectedItem as ComiteStruct;
                    // The selection is a display copy, so the entity is found again by matching
                    // both id and ligue.
                    comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == com.id && o.ligue == com.ligue);
                }
                else
                {
                    // No committee picked: a committee is created from the typed text, with the
                    // first free negative id as id and code. It links to the league resolved
                    // above, so the league must be settled first.
                    comite = new Comite();
                    int c = -1;
                    while (DialogControleur.DC.Comites.Count(o => o.id == c.ToString()) > 0) c--;
                    comite.id = c.ToString();
                    comite.code = comite.id;
                    comite.secteur = "FFJ";
                    comite.nom = CBComite.SearchText;
                    comite.ligue = ligue.id;
                    ents.Comite.Add(comite);
                    DialogControleur.DC.Comites.Add(comite);

                }

                // The club gets its own free negative id the same way and takes the ids resolved
                // above.
                if (_club == null)
                {
                    _club = new Club();
                    int c = -1;
                    while (DialogControleur.DC.Clubs.Count(o => o.id == c.ToString()) > 0) c--;
                    _club.id = c.ToString();
                    _club.comite = comite.id;
                    _club.ligue = ligue.id;
                    _club.nom = TBNom.Text;
                    _club.nomCourt = TBNomCourt.Text;
                    ents.Club.Add(_club);
                    DialogControleur.DC.Clubs.Add(_club);
                }
                ents.SaveChanges();

                

            }
            // A true result tells the caller that Club holds the new club.
            this.DialogResult = true;
            this.Close();
        }

        
    }
}
