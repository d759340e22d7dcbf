/*
 * Edits a single commissaire in a dialog window, either an existing one that is passed in or a new
 * one when null is passed. The constructor fills the club list and copies the record into the
 * form. ButValider_Click checks the fields and writes them to the database through a fresh
 * JudoEntities context. It then refreshes the arbitration data of the connected clients and closes
 * the dialog with a true result. ButAddClub_Click lets the user create a club without leaving the
 * form and selects it.
 */
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Accueil.Judokas;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Commissaires
{
    public partial class EditionCommissaire
    {
        /// <summary>
        /// Holds the record that was saved, so after Valider it points to the entity from the save
        /// context, including a newly created one.
        /// </summary>
        public Commissaire Commissaire { get => _commissaire; }
        private Commissaire _commissaire = null;

        public EditionCommissaire(Commissaire pers)
        {
            InitializeComponent();
            this.ShowInTaskbar();

            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            IList<vue_epreuve> eps = DialogControleur.DC.vepreuves.ToList();


            _commissaire = pers;

            if (pers != null)
            {
                TBLicence.Text = _commissaire.licence;
                TBNom.Text = _commissaire.nom.ToUpper();
                TBPrenom.Text = _commissaire.prenom.FormatPrenom();
                RadioFemmes.IsChecked = _commissaire.sexe;
                RadioHomme.IsChecked = !_commissaire.sexe;
                DPnaissance.Text = _commissaire.naissance.ToString("dd/MM/yyyy");
                // The club is looked up by id in the club list, so a stored club id that matches
                // no club leaves nothing selected.
                CBClub.SelectedItem = DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _commissaire.club);
            }
            // A new commissaire is present by default.
            CBPresent.IsChecked = pers != null ? pers.present : true;

            // Once an existing commissaire has a non-blank licence, the licence field can no
            // longer be edited.
            TBLicence.IsReadOnly = pers != null && !string.IsNullOrWhiteSpace(pers.licence);

        }

        private void ButValider_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var chaine = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text)) { chaine += "Le nom est obligatoire !\n"; }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text)) { chaine += "Le prénom est obligatoire !\n"; }
            // An empty date field keeps this 1900-01-01 value, and that value is what gets saved
            // and used to work out the category.
            DateTime naiss = new DateTime(1900, 1, 1);
            if (!string.IsNullOrWhiteSpace(DPnaissance.Text))
            {
                // A date that parses but falls before 1900 is rejected too, for example
                // 15/03/1890.
                if (!DateTime.TryParse(DPnaissance.Text, out naiss) || naiss < new DateTime(1900, 1, 1))
                {
                    chaine += "Le format de date de naissance n'est pas correct !\n";
                }
            }

            if (!string.IsNullOrWhiteSpace(TBLicence.Text) && !OutilsTools.RegexLicence.IsMatch(TBLicence.Text))
            {
                chaine += ("Le format de la licence n'est pas correct !\n");
            }

            // All messages are gathered first so the user sees every problem in one alert, and
            // nothing is written to the database.
            if (!string.IsNullOrWhiteSpace(chaine))
            {
                LogTools.Alert(chaine, "Champs obligatoire", "OK");
                return;
            }

            using (JudoEntities bdd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // A new record is first saved with blank defaults so that it exists in the
                // database. The code below then fills it in and saves it a second time.
                if (_commissaire == null)
                {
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
                    _commissaire.ligue = "";
                    _commissaire.pays = 0;
                    _commissaire.present = false;
                    _commissaire.remoteID = "";
                    _commissaire.estResponsable = false;

                    bdd.Commissaire.Add(_commissaire);
                    bdd.SaveChanges();
                }
                else
                {
                    // The passed-in instance is reloaded from this context so that SaveChanges
                    // picks up the edits made below.
                    _commissaire = bdd.Commissaire.FirstOrDefault(o => o.id == _commissaire.id);
                }
                // The names are compared in upper case, so a change in case only, such as "dupont"
                // to "DUPONT", does not set the modification flag.
                if (_commissaire.nom.ToUpper() != TBNom.Text.ToUpper())
                { _commissaire.modification = true; _commissaire.nom = TBNom.Text.ToUpper(); }
                if (_commissaire.prenom.FormatPrenom() != TBPrenom.Text.FormatPrenom())
                { _commissaire.modification = true; _commissaire.prenom = TBPrenom.Text.FormatPrenom(); }
                // The licence is copied without setting the modification flag, unlike the name,
                // sex, birth date and club.
                if (_commissaire.licence != TBLicence.Text)
                {
                    _commissaire.licence = TBLicence.Text;
                }
                if (_commissaire.sexe != RadioFemmes.IsChecked)
                { _commissaire.modification = true; _commissaire.sexe = RadioFemmes.IsChecked.Value; }
                if (_commissaire.naissance.Date != naiss.Date)
                { _commissaire.modification = true; _commissaire.naissance = naiss.Date; }
                // The category is recomputed from the birth year on every save, even when the date
                // did not change.
                _commissaire.categorie = LectureXML.GetCategorie(naiss.Year);
                _commissaire.present = CBPresent.IsChecked.Value;
                var clubChoisi = DialogControleur.DC.Clubs.FirstOrDefault(o => object.Equals(o, CBClub.SelectedItem));
                // When no club is selected, the stored club is kept as it is.
                if (clubChoisi != null && _commissaire.club != clubChoisi.id)
                {
                    _commissaire.modification = true;
                    _commissaire.club = clubChoisi.id;
                }

                bdd.SaveChanges();
            }

            DialogControleur.DC.GestionClients.UpdateArbitrage();
            DialogResult = true;
            Close();
        }

        private void ButAddClub_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var edit = new EditionClubs();
            edit.ShowDialog();

            // A null Club is read as the club dialog having been closed without creating a club.
            // In that case the list and the current selection stay unchanged.
            if (edit.Club != null)
            {
                CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs
                            .FirstOrDefault(o => o.id == edit.Club.id);
            }
        }
    }
}
