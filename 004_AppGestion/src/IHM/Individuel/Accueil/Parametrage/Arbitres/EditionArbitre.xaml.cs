/*
 * Modal window that creates or edits a referee. The constructor fills the form from the given
 * referee, or leaves it blank when given null, which means a new referee. The validate handler
 * collects every input error into one alert. Only when there are none does it write the referee
 * through a fresh database context, notify the client manager and close with a positive result.
 * The add-club button opens the club editor and reselects the club it returns. The Arbitre
 * property exposes the entity that was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppGestion.noyau.model;
using AppGestion.Controles;
using AppGestion.IHM.Tools;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Arbitres
{
    /// <summary>
    /// Logique d'interaction pour EditionArbitre.xaml
    /// </summary>
    public partial class EditionArbitre : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Null until validation when creating. After a successful save it holds the entity created
        /// or reloaded in the save context, which callers read through Arbitre.
        /// </summary>
        private Arbitre _arbitre = null;
        public Arbitre Arbitre { get { return _arbitre; } }

        public EditionArbitre(Arbitre pers)
        {
            InitializeComponent();

            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            // Clubs are listed by name. The same ordering is rebuilt when a club is added.
            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();

            IList<vue_epreuve> epreuveList = DialogControleur.DC.vepreuves.ToList();

            _arbitre = pers;
            if (pers != null)
            {             

                TBLicence.Text = _arbitre.licence;
                TBNom.Text = _arbitre.nom;
                TBPrenom.Text = global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom);

                // A true sexe value means female, so exactly one of the two radio buttons is
                // checked.
                RadioFemmes.IsChecked = _arbitre.sexe;
                RadioHomme.IsChecked = !_arbitre.sexe;

                DPnaissance.Text = _arbitre.naissance.ToString("dd/MM/yyyy");

                // If no club has the referee's club id, FirstOrDefault gives null and the combo
                // box shows no selection.
                CBClub.SelectedItem = DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _arbitre.club);
            }

            // New referees start as present. Existing ones keep their stored flag.
            CBPresent.IsChecked = pers != null ? pers.present : true;
            // The licence can be edited only on a new referee or on one whose stored licence is
            // blank.
            TBLicence.IsReadOnly = pers != null && !string.IsNullOrWhiteSpace(pers.licence);
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            string messageInfo = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
            {
                messageInfo += "Le nom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
            {
                messageInfo += "Le prénom est obligatoire !\n";
            }
            
            // A blank birth date field is saved as 1 January 1900. For a new referee this always
            // differs from the placeholder DateTime.Now, so it is written.
            DateTime date = new DateTime(1900, 1, 1);
            if (!string.IsNullOrWhiteSpace(DPnaissance.Text))
            {
                // Parsing follows the current culture. A date before 1900, or an unparsable one,
                // adds an error and blocks the save.
                if (!DateTime.TryParse(DPnaissance.Text, out date) || date < new DateTime(1900, 1, 1))
                {
                    messageInfo += "Le format de date de naissance n'est pas correct !\n";
                }
            }
            // The licence is optional. Its format is checked only when something was typed.
            if (!string.IsNullOrWhiteSpace(TBLicence.Text) && !global::Tools.Outils.OutilsTools.RegexLicence.IsMatch(TBLicence.Text))
            {
                messageInfo += "Le format de la licence n'est pas correct !\n";
            }

            if (!string.IsNullOrWhiteSpace(messageInfo))
            {
                global::Tools.Outils.LogTools.Alert(messageInfo, "Champs obligatoires", "OK");
            }
            else
            {
                using (JudoEntities context = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                {
                    // A new referee is first inserted with placeholder values and saved, so that
                    // it gets an id. The comparisons below then see, for example, nom "" against
                    // the typed name, write the real values and set modification.
                    if (_arbitre == null)
                    {
                        _arbitre = new Arbitre();
                        _arbitre.licence = "";
                        _arbitre.nom = "";
                        _arbitre.prenom = "";
                        _arbitre.naissance = DateTime.Now;
                        _arbitre.sexe = false;
                        _arbitre.modification = false;
                        _arbitre.club = "";
                        _arbitre.comite = "";
                        _arbitre.ligue = "";
                        _arbitre.pays = 0;
                        _arbitre.present = false;
                        _arbitre.remoteID = "";
                        _arbitre.estResponsable = false;
                        context.Arbitre.Add(_arbitre);
                        context.SaveChanges();
                    }
                    else
                    {
                        // Reloads the entity by id so that this context tracks the changes. The
                        // instance passed to the constructor is not attached to it.
                        _arbitre = context.Arbitre.FirstOrDefault(o => o.id == _arbitre.id);
                    }

                    // The name is compared and stored in upper case. "dupont" against a stored
                    // "DUPONT" counts as no change.
                    if (_arbitre.nom.ToUpper() != TBNom.Text.ToUpper())
                    {
                        _arbitre.modification = true;
                        _arbitre.nom = TBNom.Text.ToUpper();
                    }
                    // Both sides go through FormatPrenom, so a first name that differs only in
                    // formatting is not a change.
                    if (global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom) != global::Tools.Outils.OutilsTools.FormatPrenom(TBPrenom.Text))
                    {
                        _arbitre.modification = true;
                        _arbitre.prenom = global::Tools.Outils.OutilsTools.FormatPrenom(TBPrenom.Text);
                    }
                    // A licence change updates the value without setting modification. The same
                    // holds for present below.
                    if (_arbitre.licence != TBLicence.Text)
                    {
                        _arbitre.licence = TBLicence.Text;
                    }
                    if (_arbitre.sexe != RadioFemmes.IsChecked)
                    {
                        _arbitre.modification = true;
                        _arbitre.sexe = RadioFemmes.IsChecked.Value;
                    }
                    // Only the date parts are compared. The time of day is dropped when storing.
                    if (_arbitre.naissance.Date != date.Date)
                    {
                        _arbitre.modification = true;
                        _arbitre.naissance = date.Date;
                    }
                    _arbitre.present = CBPresent.IsChecked.Value;
                    // Finds the selected club among the controller's clubs. With no selection the
                    // stored club stays as it was, which is "" for a new referee.
                    var clubChoisi = DialogControleur.DC.Clubs.AsEnumerable().FirstOrDefault(o => Equals(o, CBClub.SelectedItem));
                    if (clubChoisi != null && _arbitre.club != clubChoisi.id)
                    {
                        _arbitre.modification = true;
                        _arbitre.club = clubChoisi.id;
                    }
                    context.SaveChanges();
                }

                // Runs only after the commit. The positive DialogResult is what makes
                // ListeArbitres relaunch its search.
                DialogControleur.DC.GestionClients.UpdateArbitrage();
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// When the club editor returns a club, the list is reloaded so that it contains the club,
        /// which is then selected.
        /// </summary>
        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            AppGestion.IHM.Individuel.Accueil.Judokas.EditionClubs edit = new Judokas.EditionClubs();
            edit.ShowDialog();

            if (edit.Club != null)
            {
                CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
            }
        }

    }
}
