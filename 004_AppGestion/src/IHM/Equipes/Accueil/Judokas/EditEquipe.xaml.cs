/*
 * Shows a dialog that adds or edits a team (Equipe), with its name, club, committee, league and
 * country, using lookup lists cached on DialogControleur.DC. The constructor fills the combo boxes
 * and, in edit mode, preselects the team's event, club and country. On OK, ValideCoherence checks
 * the required fields, then SaveClub resolves or creates the league, committee and club before the
 * team is updated or inserted. For a new team with an event chosen, either the given judoka is
 * entered in that event or team members are created and registered. The two SelectionChanged
 * handlers keep committee and league in step with the chosen club.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using AppGestion.noyau;
using Telerik.Windows.Controls;
using Tools.Outils;
using AppGestion.noyau.Tools;


namespace AppGestion.IHM.Equipes.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour EditEquipe.xaml
    /// </summary>
    public partial class EditEquipe : RadWindow
    {
        Equipe _equipe = null;
        vue_judoka _judoka = null;
        /// <summary>
        /// Read by the caller after the dialog closes; in add mode it holds the newly inserted team
        /// once OK succeeds.
        /// </summary>
        public Equipe equipe { get { return _equipe; } }
        public vue_judoka judoka { get { return _judoka; } }
        /// <summary>
        /// Display copies of the cached committees whose nom reads "id - nom"; the committee combo
        /// is bound to these, so lookups map back to Comite by id and ligue.
        /// </summary>
        List<ComiteStruct> comites = new List<ComiteStruct>();

        /// <summary>
        /// A null equipe means add mode; a non-null judoka ties a new team to that judoka's team
        /// event.
        /// </summary>
        public EditEquipe(Equipe equipe, vue_judoka judoka)
        {
            InitializeComponent();
            
            OutilsTools.ShowInTaskbar(this);
            _equipe = equipe;
            if (_equipe != null)
            {
                this.Header = "Edition d'une équipe";
            }
            else
            {
                this.Header = "Ajout d'une équipe";
                // The event combo is enabled here only in add mode with no judoka, since otherwise
                // the event is fixed by the team or the judoka.
                if(judoka == null)
                {
                    CBEpreuve.IsEnabled = true;
                }
            }
            #region Chargement comBox
            foreach (Comite comite in DialogControleur.DC.Comites)
            {
                comites.Add(new ComiteStruct()
                {
                    id=comite.id,
                    ligue=comite.ligue,
                    nom = comite.id + " - " + comite.nom
                });
            }
            CBComite.ItemsSource = comites;
            CBEpreuve.ItemsSource = DialogControleur.DC.vepreuves_equipe;


            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o=>o.nom).ToList();
            CBLigue.ItemsSource = DialogControleur.DC.Ligues.OrderBy(o=>o.nom).ToList();
            CBPays.ItemsSource = DialogControleur.DC.Pays.OrderBy(o=>o.nom).ToList();
            #endregion

            #region initialisation vue judoka
            if (judoka != null)
            {
                _judoka = judoka;
                using(JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // Preselects the judoka's team event from the cached event list.
                    CBEpreuve.SelectedItem = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _judoka.idepreuve_equipe);
                }
            }
            #endregion

            if (equipe != null)
            {
                TextBoxNom.Text = equipe.libelle;

                vue_judoka vj = null;
                // Takes a lock on the shared judoka collection's SyncRoot while searching it, so
                // the read is serialized with other code that locks the same root.
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == equipe.id);
                }
                // The event comes from the first judoka found in the team; when there is none, vj
                // is null, the predicate is false for every item, and no event is selected.
                CBEpreuve.SelectedItem = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => vj != null && o.id == vj.idepreuve_equipe);

                Club c = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == equipe.club);
                CBClub.SelectedItem = c;
                CBPays.SelectedItem = equipe.Pays;
            }
                       
        }

        /// <summary>
        /// Gathers every missing field into one message instead of stopping at the first, shows it
        /// once, and returns false if anything is missing.
        /// </summary>
        private bool ValideCoherence()
        {
            string mess = "";
            if (string.IsNullOrWhiteSpace(TextBoxNom.Text))
            {
                mess += "Le nom de l'équipe est obligatoire !\n";
            }
            if (CBClub.SelectedItem == null)
            {
                mess += "Le club est obligatoire !\n";
            }
            if (CBComite.SelectedItem == null)
            {
                mess += "Le comité est obligatoire !\n";
            }
            if (CBLigue.SelectedItem == null)
            {
                mess += "La ligue est obligatoire !\n";
            }
            if (CBPays.SelectedItem == null)
            {
                mess += "Le pays est obligatoire !\n";
            }
            if (!string.IsNullOrWhiteSpace(mess))
            {
                LogTools.Alert(mess,"Champs obligatoire(s)", "OK");
                return false;
            }
            return true;
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            bool ok = ValideCoherence();
            if (!ok)
            {
                return;
            }
            // One context serves the whole save, so the club, the team and any entries are written
            // through the same connection.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The club is resolved or created first so its id is available for the team.
                Club club = SaveClub(DC);
                if (_equipe != null)
                {
                    // Reloads the team in this context by id, so that changes to the properties
                    // are tracked and written by SaveChanges.
                    Equipe eq = DC.Equipe.FirstOrDefault(o => o.id == _equipe.id);
                    eq.libelle = TextBoxNom.Text;
                    if (club != null)
                    {
                        eq.club = club.id;
                    }

                    Pays p = (Pays)CBPays.SelectedItem;
                    if (CBPays.SelectedItem != null)
                    {
                        eq.pays = p.code;
                    }
                    // These casts rely on ValideCoherence having required a committee and a
                    // league.
                    eq.comite = ((ComiteStruct)CBComite.SelectedItem).id;
                    eq.ligue = ((Ligue)CBLigue.SelectedItem).id;

                    DC.SaveChanges();
                    // Setting DialogResult to true tells the caller that the team was saved.
                    DialogResult = true;
                    this.Close();
                    return;
                }
                ComiteStruct com = CBComite.SelectedItem as ComiteStruct;
                vue_epreuve_equipe ve_eq = CBEpreuve.SelectedItem as vue_epreuve_equipe;
                Ligue ligue = CBLigue.SelectedItem as Ligue;

                _equipe = new Equipe();
                _equipe.club = club != null ? club.id : "";
                // Falls back to the default country when none is selected.
                _equipe.pays = CBPays.SelectedItem!=null?((Pays)CBPays.SelectedItem).code:DialogControleur.DC.DefaultPays.code;
                _equipe.remoteId = "";
                _equipe.libelle = TextBoxNom.Text;
                _equipe.comite = com.id;
                _equipe.ligue = ligue.id;

                DC.Equipe.Add(_equipe);
                // The team is saved here, before any entries are created, so that its id can be
                // used below.
                DC.SaveChanges();
                if (ve_eq != null)
                {
                    if (_judoka != null)
                    {
                        // An entry is created only when the judoka has no EpreuveJudoka row at
                        // all, for any event; an existing row is left as it is.
                        EpreuveJudoka ej = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == _judoka.id);
                        if (ej == null)
                        {
                            ej = new EpreuveJudoka();
                            ej.judoka = _judoka.id;
                            // Finds the Epreuve linked to the selected team event and enters the
                            // judoka in it, with its counters set to zero.
                            Epreuve ep = DC.Epreuve.FirstOrDefault(o => o.epreuve_equipe == ve_eq.id);
                            ej.epreuve = ep.id;
                            ej.etat = 2;
                            ej.serie = 0;
                            ej.serie2 = 0;
                            ej.classement = 0;
                            ej.observation = 0;
                            DC.EpreuveJudoka.Add(ej);
                        }

                    }
                    else if (_judoka == null)
                    {
                        // Creates the team members for the chosen event, then loads the judoka
                        // view once so that each new member can be matched to its view row by id.
                        ICollection<Judoka> lJudokas = _equipe.CreateJudoka(ve_eq, DC);
                        ICollection<vue_judoka> lvjudoka = DC.vue_judoka.ToList();
                        List<Judoka> pi = new List<Judoka>();
                        foreach (var j in lJudokas)
                        {
                            var vj = lvjudoka.FirstOrDefault(o => o.id == j.id);
                            OutilsInscription.SetInscriptionStruct inscription = new OutilsInscription.SetInscriptionStruct(vj);
                            // Each member is registered as present, with 100 points, in the new
                            // team.
                            inscription.points = 100;
                            inscription.present = true;
                            inscription.equipe = _equipe.id;
                            Judoka j1 = OutilsInscription.SetInscription(vj, inscription, null, DC, true, true);
                            pi.Add(j1);

                        }
                        // Pushes the registered judokas into the shared cache.
                        DialogControleur.DC.Update_Judoka(pi, null);
                    }
                }
                // Writes the entries or registrations added above.
                DC.SaveChanges();
            }
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// For the league, the committee and the club, uses the selected item or builds a new
        /// entity named from the combo's typed search text. Each new entity is added to both the
        /// context and the shared cache. All of them are saved before the method returns the club.
        /// </summary>
        private Club SaveClub(JudoEntities DC)
        {
            Comite c = null;
            Ligue l=null;
            if (CBLigue.SelectedItem != null)
            {
                l = CBLigue.SelectedItem as Ligue;
            }
            else
            {
                l = new Ligue();
                // Finds a free negative id by counting down from -1; for example, if "-1" and "-2"
                // already exist, the new league gets "-3". The ids are compared as strings.
                int li = -1;
                while (DialogControleur.DC.Ligues.Count(o => o.id == li.ToString()) > 0)
                {
                    li--;
                }

                l.id = li.ToString();
                l.code = li.ToString();
                l.nom = CBLigue.SearchText;
                l.nomCourt = CBLigue.SearchText;

                DC.Ligue.Add(l);
                DialogControleur.DC.Ligues.Add(l);
            }

            if (CBComite.SelectedItem != null)
            {
                ComiteStruct com = CBComite.SelectedItem as ComiteStruct;
                // The combo holds ComiteStruct copies, so the real Comite is looked up in the
                // cache by both id and ligue.
                c = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == com.id && o.ligue == com.ligue);
            }
            else
            {
                c = new Comite();
                int li = -1;
                while (DialogControleur.DC.Comites.Count(o => o.id == li.ToString()) > 0)
                {
                    li--;
                }
                c.id = li.ToString();
                c.code = c.id;
                c.secteur = "FFJ";
                c.nom = CBComite.SearchText;
                // A new committee is attached to the league resolved above, so l must already be
                // set.
                c.ligue = l.id;

                DC.Comite.Add(c);
                DialogControleur.DC.Comites.Add(c);
            }
            Club club = CBClub.SelectedItem as Club;
            if (club == null)
            {
                club = new Club();
                int li = -1;
                while (DialogControleur.DC.Clubs.Count(o => o.id == li.ToString()) > 0)
                {
                    li--;
                }
                club.id = li.ToString();
                // A new club is linked to the committee and league resolved just before it.
                club.comite = c.id;
                club.ligue = l.id;
                club.nom = CBClub.SearchText;
                club.nomCourt = CBClub.SearchText;

                DC.Club.Add(club);
                DialogControleur.DC.Clubs.Add(club);

            }
            DC.SaveChanges();
            return club;
        }

        /// <summary>
        /// Sélectionne le comite et la ligue du club
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBClub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Club club = CBClub.SelectedItem as Club;
            if (club == null)
            {
                return;
            }

            // Detaches the committee handler so that setting the committee here does not run
            // CBComite_SelectionChanged; the league is set directly from the club instead.
            CBComite.SelectionChanged -= CBComite_SelectionChanged;

            // Matches on both id and ligue, the same way SaveClub finds the committee.
            CBComite.SelectedItem = comites.FirstOrDefault(o => o.id == club.comite && o.ligue==club.ligue);
            CBLigue.SelectedItem = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == club.ligue);

            CBComite.SelectionChanged += CBComite_SelectionChanged;
        }

        private void CBComite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComiteStruct comite = CBComite.SelectedItem as ComiteStruct;
            if (comite == null)
            {
                return;
            }
            // Detaches the club handler while the league is set, and reattaches it once the league
            // is set.
            CBClub.SelectionChanged -= CBClub_SelectionChanged;

            CBLigue.SelectedItem = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == comite.ligue);

            CBClub.SelectionChanged += CBClub_SelectionChanged;
        }

    }
}
