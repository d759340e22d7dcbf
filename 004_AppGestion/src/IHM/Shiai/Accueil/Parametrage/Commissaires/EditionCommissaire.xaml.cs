/*
 * Creates or edits one commissaire record in a dialog. The constructor fills the controls from the
 * record it is given, or leaves them blank when given null. ButValider_Click collects every input
 * error into one alert and stops if there are any. Otherwise it opens a JudoEntities context. For
 * a new record it first inserts and saves a row of defaults; for an existing one it reloads the
 * row by id. It then copies the changed fields, saves, and calls UpdateArbitrage. ButAddClub_Click
 * opens the club dialog and refreshes the club list.
 */
using AppGestion.Controles;
using AppGestion.IHM.Shiai.Accueil.Judokas;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Tools.Outils;
using Vue = AppGestion.noyau.model.vue_epreuve;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage.Commissaires
{
    public partial class EditionCommissaire : RadWindow
    {
        /// <summary>
        /// After a successful validation this holds the row that was created or reloaded in the
        /// saving context, not the instance passed to the constructor.
        /// </summary>
        public Commissaire Commissaire { get { return _commissaire; } }

        Commissaire _commissaire = null;

        public EditionCommissaire(Commissaire pers)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            System.Collections.Generic.IList<Vue> epreuves = DialogControleur.DC.vepreuves.ToList();

            _commissaire = pers;
            if (pers != null)
            {
                TBLicence.Text = _commissaire.licence;
                TBNom.Text = _commissaire.nom.ToUpper();
                TBPrenom.Text = OutilsTools.FormatPrenom(_commissaire.prenom);
                RadioFemmes.IsChecked = _commissaire.sexe;
                RadioHomme.IsChecked = !_commissaire.sexe;
                DPnaissance.Text = _commissaire.naissance.ToString("dd/MM/yyyy");
                // The record's club field holds a club id, so the selection is found by id in the
                // name-sorted club list.
                CBClub.SelectedItem = DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _commissaire.club);
            }
            // A new record defaults to present; an existing one shows its stored flag.
            CBPresent.IsChecked = pers != null ? pers.present : true;
            // The licence is locked only for an existing record that already has a non-blank
            // licence, so a record without one can still be given one.
            TBLicence.IsReadOnly = pers != null && !string.IsNullOrWhiteSpace(pers.licence);

        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            string message = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
            {
                message += "Le nom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
            {
                message += "Le prénom est obligatoire !\n";
            }
            // When the date field is empty, ans stays at 1 Jan 1900, and that value is saved as
            // the birth date. For example, an empty field stores 1900-01-01 and the category
            // becomes GetCategorie(1900).
            DateTime ans = new DateTime(1900, 1, 1);
            if (!string.IsNullOrWhiteSpace(DPnaissance.Text))
            {
                // A date that parses but falls before 1900 is rejected as well.
                if ((!DateTime.TryParse(DPnaissance.Text, out ans)) || ans < new DateTime(1900, 1, 1))
                {
                    message += "Le format de date de naissance n'est pas correct !\n";
                }
            }
            if (!string.IsNullOrWhiteSpace(TBLicence.Text))
            {
                if (!OutilsTools.RegexLicence.IsMatch(TBLicence.Text))
                {
                    message += "Le format de la licence n'est pas correct !\n";
                }
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                LogTools.Alert(message, "Champs obligatoires", "OK");
                return;
            }

            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_commissaire == null)
                { // creation
                    // The defaults are saved at once, so the comparisons below see empty name
                    // fields and set modification to true for any name that is typed in.
                    _commissaire = new Commissaire();
                    _commissaire.licence = "";
                    _commissaire.nom = "";
                    _commissaire.prenom = "";
                    _commissaire.naissance = DateTime.Now;
                    _commissaire.sexe = false;
                    _commissaire.categorie = 0;
                    _commissaire.modification = false;
                    _commissaire.club = "";
                    _commissaire.clubID = "";
                    _commissaire.comite = "";
                    _commissaire.ligue= "";
                    _commissaire.pays = 0;
                    _commissaire.present = false;
                    _commissaire.remoteID = "";
                    _commissaire.estResponsable = false;
                    entities.Commissaire.Add(_commissaire);
                    entities.SaveChanges();
                }
                else
                { // modification
                    // Reloading in this context makes the changes below tracked by the
                    // entities.SaveChanges call at the end.
                    _commissaire = entities.Commissaire.FirstOrDefault(o => o.id == _commissaire.id);
                }

                // Only name, first name, sex, birth date and club set modification. Licence,
                // category and presence changes do not.
                if (_commissaire.nom.ToUpper() != TBNom.Text.ToUpper())
                {
                    _commissaire.modification = true;
                    _commissaire.nom = TBNom.Text.ToUpper();
                }
                // Both sides go through FormatPrenom, so a difference only in formatting counts as
                // no change.
                if (OutilsTools.FormatPrenom(_commissaire.prenom) != OutilsTools.FormatPrenom(TBPrenom.Text))
                {
                    _commissaire.modification = true;
                    _commissaire.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
                }
                if (_commissaire.licence != TBLicence.Text)
                {
                    _commissaire.licence = TBLicence.Text;
                }
                if (_commissaire.sexe != RadioFemmes.IsChecked)
                {
                    _commissaire.modification = true;
                    _commissaire.sexe = RadioFemmes.IsChecked.Value;
                }
                if (_commissaire.naissance.Date != ans.Date)
                {
                    _commissaire.modification = true;
                    _commissaire.naissance = ans.Date;
                }
                var club = DialogControleur.DC.Clubs.ToList().FirstOrDefault(o => o.Equals(CBClub.SelectedItem));
                // With no club selected, the stored club is left as it is.
                if (club != null && _commissaire.club != club.id)
                {
                    _commissaire.modification = true;
                    _commissaire.club = club.id;
                }
                // The category is recomputed from the birth year on every validation, even when
                // the date did not change.
                _commissaire.categorie = LectureXML.GetCategorie(ans.Year);
                _commissaire.present = CBPresent.IsChecked.Value;
                entities.SaveChanges();
            }

            DialogControleur.DC.GestionClients.UpdateArbitrage();
            DialogResult = true;
            Close();
        }

        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            EditionClubs edit = new EditionClubs();
            edit.ShowDialog();
            if (edit.Club != null)
            {
                // The box list is rebuilt from the club list in DialogControleur.DC, so it holds
                // the new club.
                CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
            }
        }
    }
}
