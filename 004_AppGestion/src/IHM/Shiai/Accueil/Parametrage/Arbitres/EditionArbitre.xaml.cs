/*
 * Edits or creates a referee record in a dialog window. The constructor fills the form from the
 * referee passed in; a null referee means a new one and leaves the fields blank. On validation the
 * fields are checked, and the record is either inserted with placeholder values or reloaded by id
 * in a fresh database context. Each differing field is then copied onto the record, and a change
 * flag is raised for name, first name, sex, birth date and club. Arbitrage data is refreshed and
 * the dialog closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Arbitres
{
    /// <summary>
    /// Logique d'interaction pour EditionArbitre.xaml
    /// </summary>
    public partial class EditionArbitre : RadWindow
    {
        /// <summary>
        /// Null while creating; on save it is replaced by the record created or reloaded in the
        /// save context, which the Arbitre property then exposes to the caller.
        /// </summary>
        private noyau.model.Arbitre _arbitre = null;

        /// <summary>
        /// Récupération Arbitre en cours de modification
        /// </summary>
        /// <value>
        /// Instance de type Arbitre qui a était crée ou modifiée.
        /// </value>
        public noyau.model.Arbitre Arbitre
        {
            get { return _arbitre; }
        }



        #region Constructeur
        public EditionArbitre(noyau.model.Arbitre pers)
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);

            this.CBClub.ItemsSource = Controles.DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            System.Collections.Generic.IList<noyau.model.vue_epreuve> Epreuves = Controles.DialogControleur.DC.vepreuves.ToList();

            _arbitre = pers;
            if(pers != null)
            {
                this.TBLicence.Text = _arbitre.licence;
                this.TBNom.Text = _arbitre.nom;
                this.TBPrenom.Text = global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom);
                this.RadioFemmes.IsChecked = _arbitre.sexe;
                this.RadioHomme.IsChecked = !_arbitre.sexe;
                this.DPnaissance.Text = _arbitre.naissance.ToString("dd/MM/yyyy");
                // The club is selected by matching its id against the referee's club field.
                this.CBClub.SelectedItem = Controles.DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _arbitre.club);

            }
            // A new referee starts with the present box checked.
            this.CBPresent.IsChecked = pers != null ? pers.present : true;
            // Licence is locked only when editing a referee that already has a non-blank licence;
            // new referees and those without one can still type it.
            this.TBLicence.IsReadOnly = (pers != null && !string.IsNullOrWhiteSpace(pers.licence)) ? true : false;

        }
		#endregion

		#region Event

		#region bouton

		/// <summary>
		/// Sauvegarde des modifications
		/// </summary>
		/// <param name="sender">
		/// Control qui a invoqué la méthode
		/// </param>
		/// <param name="e">
		/// Parameters returned from the event.
		/// </param>
		private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            string strErreur = "";
            if (string.IsNullOrWhiteSpace(this.TBNom.Text)) { strErreur += "Le nom est obligatoire !\n"; }
            if (string.IsNullOrWhiteSpace(this.TBPrenom.Text)) { strErreur += "Le prénom est obligatoire !\n"; }

            // Stays at 1 January 1900 when the date box is blank, so a blank birth date is saved
            // as that date; dates before 1900 are rejected below.
            DateTime dtest = new DateTime(1900, 1, 1);
            if (!string.IsNullOrWhiteSpace(this.DPnaissance.Text))
            {
                if (!(DateTime.TryParse(this.DPnaissance.Text, out dtest)) || (dtest < new DateTime(1900, 1, 1)))
                {
                    strErreur += "Le format de date de naissance n'est pas correct !\n"; 
                }
            }


            if (!string.IsNullOrWhiteSpace(this.TBLicence.Text))
            {
                if (!global::Tools.Outils.OutilsTools.RegexLicence.IsMatch(this.TBLicence.Text)) { strErreur += "Le format de la licence n'est pas correct !\n"; }
            }

            // Messages are accumulated first so every invalid field is reported in one alert.
            if (!string.IsNullOrWhiteSpace(strErreur))
            {
                global::Tools.Outils.LogTools.Alert(strErreur, "Champs obligatoires", "OK");
                return;
            }
            using (noyau.model.JudoEntities dbContext = new noyau.model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // The new record is saved first with empty placeholders, so each comparison below
                // sees a difference (e.g. stored nom "" against typed "Dupont") and sets
                // modification to true.
                if (_arbitre == null)
                {
                    _arbitre = new noyau.model.Arbitre();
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
                    dbContext.Arbitre.Add(_arbitre);
                    dbContext.SaveChanges();
                }
                else
                {
                    // Reloaded in this context so the later SaveChanges tracks the edits.
                    _arbitre = dbContext.Arbitre.FirstOrDefault(o => o.id == _arbitre.id);
                }
                // Compared case-insensitively and stored in uppercase: stored "DUPONT" and typed
                // "dupont" count as equal, so nothing changes.
                if (_arbitre.nom.ToUpper() != this.TBNom.Text.ToUpper())
                {
                    _arbitre.modification = true;
                    _arbitre.nom = this.TBNom.Text.ToUpper();
                }
                // Both sides go through FormatPrenom, so differences that formatting removes are
                // not counted as changes.
                if (global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom) != global::Tools.Outils.OutilsTools.FormatPrenom(this.TBPrenom.Text))
                {
                    _arbitre.modification = true;
                    _arbitre.prenom = global::Tools.Outils.OutilsTools.FormatPrenom(this.TBPrenom.Text);
                }
                // A licence change is saved without raising the modification flag.
                if (_arbitre.licence != this.TBLicence.Text)
                {
                    _arbitre.licence = this.TBLicence.Text;
                }
                if (_arbitre.sexe != this.RadioFemmes.IsChecked)
                {
                    _arbitre.modification = true;
                    _arbitre.sexe = (bool)this.RadioFemmes.IsChecked;
                }
                // Only the date part is compared and stored, so a time of day never counts as a
                // change.
                if (_arbitre.naissance.Date != dtest.Date)
                {
                    _arbitre.modification = true;
                    _arbitre.naissance = dtest.Date;
                }
                // With no club selected, club is null and the referee keeps its current club.
                var club = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.Equals(this.CBClub.SelectedItem));
                if (club != null && _arbitre.club != club.id)
                {
                    _arbitre.modification = true;
                    _arbitre.club = club.id;
                }
                // Presence is written on every save, whether or not it changed.
                _arbitre.present = (bool)this.CBPresent.IsChecked;
                dbContext.SaveChanges();
            }

            // Runs after the context is disposed, so the refresh follows the saved changes.
            Controles.DialogControleur.DC.GestionClients.UpdateArbitrage();

            this.DialogResult = true;
            this.Close();
        }
		/// <summary>
		/// Ajouter un Club
		/// </summary>
		/// <param name="sender">
		/// Control qui a invoqué la méthode
		/// </param>
		/// <param name="e">
		/// Parameters returned from the event.
		/// </param>
		private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            Judokas.EditionClubs edit = new Judokas.EditionClubs();
            edit.ShowDialog();
            // A non-null Club means the club editor produced one; the list is reloaded and that
            // club is selected by id.
            if (edit.Club != null)
            {
                this.CBClub.ItemsSource = Controles.DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                this.CBClub.SelectedItem = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
            }
        }
        #endregion



        #endregion
    }
}
