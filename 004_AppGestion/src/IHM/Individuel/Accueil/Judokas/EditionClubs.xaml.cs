/*
 * Lets the user pick or type a league and a committee, and creates a new club with a name and
 * short name. The constructor fills both combo boxes from the shared DialogControleur.DC lists.
 * The validate handler resolves the league first, then the committee, which needs the league's id,
 * then the club, which needs both ids. Each entity it creates is added to a JudoEntities context,
 * where a single SaveChanges call persists it, and also to the matching DC list so other screens
 * see it without reloading.
 */
namespace AppGestion.IHM.Individuel.Accueil.Judokas
{
    using AppGestion.Controles;
    using AppGestion.noyau.model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Data;
    using global::Tools.Outils;

    /// <summary>
    /// Logique d'interaction pour EditionClubs.xaml
    /// </summary>
    public partial class EditionClubs : RadWindow
    {
        /// <summary>
        /// Holds the club created by the dialog; callers read it after ShowDialog has set
        /// DialogResult to true.
        /// </summary>
        public Club Club
        {
            get { return _club; }
        }
        Club _club = null;

        public EditionClubs()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            // Committees are wrapped so the combo displays "id - nom" while keeping id and ligue,
            // which are needed to find the real Comite on validation.
            List<noyau.Struct.ComiteStruct> source = new List<noyau.Struct.ComiteStruct>();
            foreach (Comite comite in DialogControleur.DC.Comites)
            {
                source.Add(new noyau.Struct.ComiteStruct { ligue = comite.ligue, id = comite.id, nom = comite.id + " - " + comite.nom });
            }
            this.CBComite.ItemsSource = source;
            this.CBLigue.ItemsSource = DialogControleur.DC.Ligues;
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Comite comite = null;
                Ligue ligue = null;

                // When nothing is selected, the text typed into the combo becomes the name of a
                // new league.
                if (this.CBLigue.SelectedItem != null)
                {
                    ligue = this.CBLigue.SelectedItem as Ligue;
                }
                else
                {
                    ligue = new Ligue();
                    // A new id is the first unused negative number, counting down from -1. If "-1"
                    // and "-2" already exist in DC.Ligues, the new league gets "-3". Ids are
                    // strings, so the check compares their text form.
                    int incrCls = -1;
                    while (DialogControleur.DC.Ligues.Count(o => o.id == incrCls.ToString()) > 0)
                    {
                        incrCls--;
                    }

                    ligue.id = incrCls.ToString();
                    ligue.code = incrCls.ToString();
                    ligue.nom = this.CBLigue.SearchText;
                    ligue.nomCourt = this.CBLigue.SearchText;

                    context.Ligue.Add(ligue);
                    DialogControleur.DC.Ligues.Add(ligue);
                }

                if (this.CBComite.SelectedItem != null)
                {
                    noyau.Struct.ComiteStruct com = this.CBComite.SelectedItem as noyau.Struct.ComiteStruct;
                    // The real committee is matched on both id and ligue, as carried by the
                    // wrapper.
                    comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == com.id && o.ligue == com.ligue);
                }
                else
                {
                    comite = new Comite();
                    // Uses the same descending negative-id scheme, checked against DC.Comites.
                    int incrCls = -1;
                    while (DialogControleur.DC.Comites.Count(o => o.id == incrCls.ToString()) > 0)
                    {
                        incrCls--;
                    }

                    comite.id = incrCls.ToString();
                    comite.code = comite.id;
                    comite.secteur = "FENNEVIA";
                    comite.nom = this.CBComite.SearchText;
                    // This depends on the league having been resolved or created above.
                    comite.ligue = ligue.id;

                    context.Comite.Add(comite);
                    DialogControleur.DC.Comites.Add(comite);
                }

                // A club is created only when the dialog does not hold one yet.
                if (_club == null)
                {
                    _club = new Club();
                    int incrCls = -1;
                    while (DialogControleur.DC.Clubs.Count(o => o.id == incrCls.ToString()) > 0)
                    {
                        incrCls--;
                    }

                    _club.id = incrCls.ToString();
                    _club.comite = comite.id;
                    _club.ligue = ligue.id;

                    _club.nom = this.TBNom.Text;
                    _club.nomCourt = this.TBNomCourt.Text;

                    context.Club.Add(_club);
                    DialogControleur.DC.Clubs.Add(_club);
                }

                // Persists whichever of the league, committee and club were added to this context;
                // selected existing items are never attached to it.
                context.SaveChanges();
            }
            this.DialogResult = true;
            this.Close();
        }

    }
}
