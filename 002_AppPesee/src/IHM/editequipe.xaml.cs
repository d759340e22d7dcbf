/*
 * Provides a RadWindow dialog that creates or edits a team in the shared data reached through
 * DialogControleur.DC, optionally for one judoka. The constructor fills the event, club, committee
 * and league combo boxes and, when a judoka is given, preselects the team event reached through
 * that judoka's entry. On validation, a missing team is created first. The league, committee and
 * club are then taken from the selections or built from the typed text, in that order, so each new
 * child can store its parent's id. Finally, either the judoka's entry is moved to the chosen team
 * event or, with no judoka, two judokas are registered in each individual event of that team
 * event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using AppPesee.Controles;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;
using AppPesee.noyau;

namespace AppPesee.IHM
{
    /// <summary>
    /// Logique d'interaction pour EditEquipe.xaml
    /// </summary>
    public partial class EditEquipe : RadWindow
    {
        /// <summary>
        /// The team being edited, or after validation the team just created; it stays null when the
        /// dialog was opened without a team and never validated.
        /// </summary>
        public KernelImpl.Noyau.Participants.Equipe equipe
        {
            get { return _equipe; }
        }

        /// <summary>
        /// The judoka given to the constructor, or null; when set, validation moves only this
        /// judoka's entry instead of creating new judokas.
        /// </summary>
        public KernelImpl.Noyau.Participants.vue_judoka judoka
        {
            get { return _judoka; }
        }

        private KernelImpl.Noyau.Participants.Equipe _equipe = null;
        private KernelImpl.Noyau.Participants.vue_judoka _judoka = null;

        /// <summary>
        /// Either argument may be null; a null equipe makes ButValider_Click create and register a
        /// new team.
        /// </summary>
        public EditEquipe(KernelImpl.Noyau.Participants.Equipe equipe, KernelImpl.Noyau.Participants.vue_judoka judoka)
        {
            this.InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            _equipe = equipe;

            // The shared EpreuveEquipes list is bound as is, so the item found by the lookup below
            // is an item of the box and can be selected.
            CBEpreuve.ItemsSource = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes;
            
            if (judoka != null)
            {
                _judoka = judoka;
                // Lookup chain: judoka id, then its first EpreuveJudoka, then that entry's
                // Epreuve, then the Epreuve_Equipe it belongs to; if any link is missing, nothing
                // is preselected.
                EpreuveJudoka ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == judoka.id);
                if (ej != null)
                {
                    Epreuve ve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == ej.epreuve);
                    if (ve != null)
                        CBEpreuve.SelectedItem = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == ve.epreuve_equipe);
                }
            }

            // Each box gets a new list sorted by name but holding the same Club, Comite and Ligue
            // objects, so the selection handlers can select results found in the Structures lists.
            CBClub.ItemsSource = DialogControleur.DC.ServerData.Structures.Clubs.OrderBy(o => o.nom).ToList();
            CBComite.ItemsSource = DialogControleur.DC.ServerData.Structures.Comites.OrderBy(o => o.nom).ToList();
            CBLigue.ItemsSource = DialogControleur.DC.ServerData.Structures.Ligues.OrderBy(o => o.nom).ToList();

        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            if (_equipe == null)
            {
                // Local team ids start at -10 and go down until unused, e.g. with -10 and -11
                // already taken the new team gets -12.
                int id = -10;
                while ((from o in DialogControleur.DC.ServerData.Participants.Equipes where
                            o.id == id
                            select o).Count() > 0)
                {
                    id--;
                }
                _equipe = DialogControleur.Manager.ManagerParticipants.CreateEquipe();
                _equipe.id = id;
                _equipe.libelle = "";
                _equipe.club = "";
                _equipe.comite = "";
                _equipe.ligue = "";                
                _equipe.pays = 0;
                // remoteId is the creation time as day_month_year_hour_minute_second, then "_" and
                // the local id.
                _equipe.remoteId = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_" + id.ToString();
                DialogControleur.DC.ServerData.Participants.Equipes.Add(_equipe);
            }
            
            // From the form, only the name and, below, the club are written to the team, for new
            // and existing teams alike.
            _equipe.libelle = TextBoxNom.Text;

            Comite comite = null;
            Ligue ligue = null;

            // The league is resolved before the committee and club, because a new committee stores
            // ligue.id and a new club stores both ids.
            if (CBLigue.SelectedItem != null)
            {
                ligue = CBLigue.SelectedItem as Ligue;                
            }
            else
            {
                ligue = DialogControleur.Manager.ManagerStructures.CreateLigue();
                // Structure ids are strings; the search tries "-1", "-2" and so on until no league
                // uses it, and the name comes from the text typed in the box.
                int id = -1;
                while ((from o in DialogControleur.DC.ServerData.Structures.Ligues
                                    where
                                        o.id == id.ToString()
                                    select o).Count() > 0)
                {
                    id--;
                }
                ligue.id = id.ToString();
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
                // A new committee gets the same kind of negative id and is linked to the league
                // chosen or created just above.
                comite = DialogControleur.Manager.ManagerStructures.CreateComite();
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
                        
            // The cast yields null when nothing is selected, which leads to a new club built from
            // the typed text.
            Club club = CBClub.SelectedItem as Club;

            if (club == null)
            {
                club = DialogControleur.Manager.ManagerStructures.CreateClub();
                int id = -1;
                while ((from o in DialogControleur.DC.ServerData.Structures.Clubs
                        where
                            o.id == id.ToString()
                        select o).Count() > 0)
                {
                    id--;
                }
                club.id = id.ToString();
                club.comite = comite.id;
                club.ligue = ligue.id;
                club.nom = CBClub.SearchText;
                club.nomCourt = CBClub.SearchText;
                DialogControleur.DC.ServerData.Structures.Clubs.Add(club);
            }    
            
            if (club != null)
                _equipe.club = club.id; 

            // With no team event selected, no judoka or entry is touched; only the team and the
            // structures change.
            Epreuve_Equipe ve_eq = CBEpreuve.SelectedItem as Epreuve_Equipe;

            if (ve_eq != null)
            {
                if (_judoka != null)
                {
                    // An existing entry for the judoka is kept and only its event changes, to the
                    // first individual event of the team event. A new entry starts with etat 2
                    // and zero series, ranking and observation.
                    Epreuve epreuve_judoka = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.epreuve_equipe == ve_eq.id);
                    EpreuveJudoka new_ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == _judoka.id);
                    if (new_ej == null)
                    {
                        new_ej = DialogControleur.Manager.ManagerParticipants.CreateEpreuveJudoka();
                        new_ej.judoka = _judoka.id;
                        new_ej.epreuve = epreuve_judoka.id;
                        new_ej.etat = 2;
                        new_ej.serie = 0;
                        new_ej.serie2 = 0;
                        new_ej.classement = 0;
                        new_ej.observation = 0;
                        DialogControleur.DC.ServerData.Participants.EJS.Add(new_ej);
                    }

                    new_ej.epreuve = epreuve_judoka.id; 
                }
                else if (_judoka == null)
                {
                    CategorieAge ca = DialogControleur.DC.ServerData.Categories.CAges.FirstOrDefault(o => o.id == ve_eq.categorieAge);
                    // For every individual event of the team event, i takes the values 1 and 2.
                    // For example, three events produce six new judokas.
                    foreach (Epreuve epreuve in DialogControleur.DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == ve_eq.id).ToList())
                    {
                        for (int i = 1; i <= 2; i++)
                        {
                            int next_j = DialogControleur.DC.ServerData.Participants.Judokas.Count > 0 ? DialogControleur.DC.ServerData.Participants.Judokas.Min(o => o.id) : 0;
                            // Each new judoka is added to Judokas, wrapped in a vue_judoka to
                            // build the inscription struct for its event entry, then saved and
                            // updated.
                            Judoka new_judoka = _equipe.CreateJudoka(epreuve, i);
                            DialogControleur.DC.ServerData.Participants.Judokas.Add(new_judoka);
                            KernelImpl.Noyau.Participants.vue_judoka vue_judoka = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(new_judoka, DialogControleur.DC.ServerData);
                            OutilsInscription.SetInscriptionStruct str = new OutilsInscription.SetInscriptionStruct(vue_judoka);
                            int id_ej = OutilsInscription.SetEpreuveJudoka(str, new_judoka, epreuve);

                            DialogControleur.DC.SaveInscription(new_judoka);

                            OutilsInscription.UpdateJudoka(new_judoka);
                        }
                    }       
                }
            }

            // A true DialogResult tells the caller it can read equipe.
            this.DialogResult = true;
            this.Close();
        }

        private void CBClub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Club club = this.CBClub.SelectedItem as Club;

            if (club == null)
                return;

            // The committee handler is detached so that selecting the club's committee does not
            // run it, which would clear the club just chosen.
            CBComite.SelectionChanged -= CBComite_SelectionChanged;

            // The committee must match both the club's comite id and its ligue id; otherwise the
            // box is left with no selection.
            CBComite.SelectedItem = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == club.comite && o.ligue == club.ligue);
            CBLigue.SelectedItem = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
            
            CBComite.SelectionChanged += CBComite_SelectionChanged;
        }

        private void CBComite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Comite comite = CBComite.SelectedItem as Comite;

            if (comite == null)
                return;

            CBClub.SelectionChanged -= CBClub_SelectionChanged;

            // The club is set to null with its handler detached, and the league box is set to
            // follow the committee's ligue id.
            CBClub.SelectedItem = null;
            CBLigue.SelectedItem = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == comite.ligue);

            CBClub.SelectionChanged += CBClub_SelectionChanged;
        }
    }
}
