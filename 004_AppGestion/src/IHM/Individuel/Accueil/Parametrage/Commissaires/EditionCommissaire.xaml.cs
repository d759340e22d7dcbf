/*
 * A modal Telerik window that edits one Commissaire, or creates one when the constructor gets
 * null. The constructor fills the fields from the given record and loads the clubs from
 * DialogControleur.DC. Valider checks the fields, then opens a fresh JudoEntities context. It
 * either inserts and saves a placeholder record or reloads the existing one by id, copies the
 * edited values onto it, and saves again. It then calls UpdateArbitrage, sets DialogResult to true
 * and closes, so callers should read Commissaire only after a true result.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage.Commissaires
{
    /// <summary>
    /// Interaction logic for EditionCommissaire.xaml
    /// </summary>
    public partial class EditionCommissaire : RadWindow
    {
        /// <summary>
        /// Starts as the record passed in. After Valider it points to the entity added to, or
        /// reloaded from, that handler's context, not to the caller's object.
        /// </summary>
        private Commissaire _commissaire = null;
        public Commissaire Commissaire { get { return _commissaire; } }

        public EditionCommissaire(Commissaire pers )
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            this.CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            var comp = DialogControleur.DC.vepreuves.ToList();
            _commissaire = pers;
            if (pers != null)
            {
                this.TBLicence.Text = _commissaire.licence;
                this.TBNom.Text = _commissaire.nom.ToUpper();
                this.TBPrenom.Text = OutilsTools.FormatPrenom(_commissaire.prenom);
                // sexe true means female, so exactly one of the two radios starts checked.
                this.RadioFemmes.IsChecked = _commissaire.sexe;
                this.RadioHomme.IsChecked = !_commissaire.sexe;
                // Written as dd/MM/yyyy and read back in Valider with DateTime.TryParse, which
                // uses the current culture.
                this.DPnaissance.Text = _commissaire.naissance.ToString("dd/MM/yyyy");
                this.CBClub.SelectedItem = DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _commissaire.club);
            }
            // A new commissaire starts out ticked as present.
            this.CBPresent.IsChecked = pers != null ? pers.present : true;
            // The licence is locked only for an existing record that already has a non-blank
            // licence. New records and blank licences stay editable.
            TBLicence.IsReadOnly = pers != null && !string.IsNullOrWhiteSpace(pers.licence);
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // Messages pile up, so every problem shows in one alert.
            string erreur = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
            {
                erreur += "Le nom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
            {
                erreur += "Le prénom est obligatoire !\n";
            }
            // An empty birth date falls back to 1 Jan 1900. A typed date before that is refused.
            DateTime naissance = new DateTime(1900, 1, 1);
            if (!string.IsNullOrWhiteSpace(DPnaissance.Text))
            {
                if (!DateTime.TryParse(DPnaissance.Text, out naissance) || naissance < new DateTime(1900, 1, 1))
                    erreur += "Le format de date de naissance n'est pas correct !\n";
            }
            // The licence is optional. It is checked against RegexLicence only when filled in.
            if (!string.IsNullOrWhiteSpace(TBLicence.Text) && !OutilsTools.RegexLicence.IsMatch(this.TBLicence.Text))
            {
                erreur += "Le format de la licence n'est pas correct !\n";
            }
            if (!string.IsNullOrWhiteSpace(erreur))
            {
                LogTools.Alert(erreur, "Champs obligatoires", "OK");
                return;
            }
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (this._commissaire == null)
                {
                    // The placeholder is saved at once. Its empty nom then always differs from the
                    // typed name, so a new record gets modification = true: "" vs "DUPONT".
                    this._commissaire = new Commissaire() { licence = "", nom = "", prenom = "", naissance = DateTime.Now, sexe = false, categorie = 0, modification = false, club = "", clubID = "", comite = "", ligue = "", pays = 0, present = false, remoteID = "", estResponsable = false };
                    bd.Commissaire.Add(_commissaire);
                    bd.SaveChanges();
                }
                else
                {
                    // Reloading by id makes this context track the changes below. The caller's
                    // instance is not updated.
                    _commissaire = bd.Commissaire.FirstOrDefault(o => o.id == _commissaire.id);
                }
                // The comparison is case-insensitive, so changing "Dupont" to "DUPONT" does not
                // count as a change.
                if (_commissaire.nom.ToUpper() != TBNom.Text.ToUpper())
                {
                    _commissaire.modification = true;
                    _commissaire.nom = TBNom.Text.ToUpper();
                }
                if (OutilsTools.FormatPrenom(_commissaire.prenom) != OutilsTools.FormatPrenom(TBPrenom.Text))
                {
                    _commissaire.modification = true;
                    _commissaire.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
                }
                // A licence change is stored without setting modification.
                if (_commissaire.licence != TBLicence.Text)
                {
                    _commissaire.licence = TBLicence.Text;
                }
                if (_commissaire.sexe != RadioFemmes.IsChecked)
                {
                    _commissaire.modification = true;
                    _commissaire.sexe = RadioFemmes.IsChecked.Value;
                }
                if (_commissaire.naissance.Date != naissance.Date)
                {
                    _commissaire.modification = true;
                    _commissaire.naissance = naissance.Date;
                }
                // The category is recomputed from the birth year on every save. With no date
                // entered it is computed for 1900.
                _commissaire.categorie = noyau.LectureFile.LectureXML.GetCategorie(naissance.Year);
                // The club is matched by Equals against the selected item. With no selection, the
                // stored club stays as it was.
                var clubChoisi = DialogControleur.DC.Clubs.FirstOrDefault(o => o.Equals(CBClub.SelectedItem));
                if (clubChoisi != null && _commissaire.club != clubChoisi.id)
                {
                    _commissaire.modification = true;
                    _commissaire.club = clubChoisi.id;
                }
                _commissaire.present = this.CBPresent.IsChecked.Value;
                bd.SaveChanges();
            }
            // Runs after the context is disposed and the changes are saved.
            DialogControleur.DC.GestionClients.UpdateArbitrage();
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// If the club editor returned a club, the list is reloaded and that club is selected by
        /// id.
        /// </summary>
        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            Judokas.EditionClubs edit = new Judokas.EditionClubs();
            edit.ShowDialog();
            if (edit.Club != null)
            {
                this.CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o=>o.id == edit.Club.id);
            }
        }
    }
}
