/*
 * Edits an existing referee or creates a new one in a dialog window. The constructor fills the
 * form from the given Arbitre, or leaves it blank when null, and loads the clubs sorted by name.
 * Validation collects every input error first. It then opens a database context and, for a new
 * referee, inserts a placeholder row before copying the changed fields onto the tracked entity and
 * saving. It then calls UpdateArbitrage on the client manager and closes with DialogResult true.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage.Arbitres
{
  public partial class EditionArbitre : Telerik.Windows.Controls.RadWindow
  {
    /// <summary>
    /// After a successful save this returns the entity loaded in the save context, not the instance
    /// given to the constructor.
    /// </summary>
    public Arbitre Arbitre { get { return _arbitre; } }
    private Arbitre _arbitre = null;

    public EditionArbitre(Arbitre pers)
    {
      InitializeComponent();
      global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
      CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();

      IList<vue_epreuve> listEpreuve = DialogControleur.DC.vepreuves.ToList();
      
      _arbitre = pers;
      if (pers != null)
      {
        TBLicence.Text = _arbitre.licence;
        TBNom.Text = _arbitre.nom;
        TBPrenom.Text = global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom);
        // The form treats sexe true as female, so the two radio buttons are always set to opposite
        // states.
        RadioFemmes.IsChecked = _arbitre.sexe;
        RadioHomme.IsChecked = !_arbitre.sexe;
        DPnaissance.Text = _arbitre.naissance.ToString("dd/MM/yyyy");
        // Club is matched by id against the stored club string; if no club matches, nothing is
        // selected.
        CBClub.SelectedItem = DialogControleur.DC.Clubs.OrderBy(o => o.nom).FirstOrDefault(o => o.id == _arbitre.club);  
      }
      // A new referee defaults to present.
      CBPresent.IsChecked = pers?.present ?? true;
      // The licence is locked only when an existing referee already has one, so new referees or
      // those without a licence can type it.
      TBLicence.IsReadOnly = !string.IsNullOrWhiteSpace(pers?.licence);
    }

    private void ButValider_Click(object sender, RoutedEventArgs e)
    {
      string error = "";
      if (string.IsNullOrWhiteSpace(TBNom.Text))
        error += "Le nom est obligatoire !\n";
      if (string.IsNullOrWhiteSpace(TBPrenom.Text))
        error += "Le prénom est obligatoire !\n";

      // An empty birth date falls back to 1 January 1900, while a typed date before then is
      // rejected; for example "31/12/1899" adds an error.
      DateTime naissance = new DateTime(1900, 1, 1);
      if (!string.IsNullOrWhiteSpace(DPnaissance.Text))
      {
        if (!DateTime.TryParse(DPnaissance.Text, out naissance) || naissance < new DateTime(1900, 1, 1))
          error += "Le format de date de naissance n'est pas correct !\n";
      }

      if(!string.IsNullOrWhiteSpace(TBLicence.Text) && !global::Tools.Outils.OutilsTools.RegexLicence.IsMatch(TBLicence.Text))
        error += "Le format de la licence n'est pas correct !\n";

      // All errors are shown together in one alert and nothing is written to the database.
      if (!string.IsNullOrWhiteSpace(error))
      {
        global::Tools.Outils.LogTools.Alert(error, "Champs obligatoire");
        return;
      }

      using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
      {
        // The placeholder row is saved first so it gets an id. Its empty name then differs from
        // the required typed name, so the comparisons below always set modification for a new
        // referee.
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
          _arbitre = context.Arbitre.FirstOrDefault(o => o.id == _arbitre.id);

        // Names are compared case-insensitively and stored in upper case. Name, first name, sex,
        // birth date and club set modification, but licence and presence do not.
        if (_arbitre.nom.ToUpper() != TBNom.Text.ToUpper())
        {
          _arbitre.modification = true;
          _arbitre.nom = TBNom.Text.ToUpper();
        }

        if (global::Tools.Outils.OutilsTools.FormatPrenom(_arbitre.prenom) != global::Tools.Outils.OutilsTools.FormatPrenom(TBPrenom.Text))
        {
          _arbitre.modification = true;
          _arbitre.prenom = global::Tools.Outils.OutilsTools.FormatPrenom(TBPrenom.Text);
        }

        if (_arbitre.licence != TBLicence.Text)
        {
          _arbitre.licence = TBLicence.Text;
        }

        if (_arbitre.sexe != RadioFemmes.IsChecked)
        {
          _arbitre.modification = true;
          // Value assumes the radio button is never in the indeterminate state.
          _arbitre.sexe = RadioFemmes.IsChecked.Value;
        }

        // Only the date part is compared and stored, so the time of day is dropped.
        if (_arbitre.naissance.Date != naissance.Date)
        {
          _arbitre.modification = true;
          _arbitre.naissance = naissance.Date;
        }

        Club club = CBClub.SelectedItem as Club;
        // With no club selected, the stored club is left unchanged.
        if (club != null && _arbitre.club != club.id)
        {
          _arbitre.modification = true;
          _arbitre.club = club.id;
        }

        _arbitre.present = CBPresent.IsChecked.Value;

        context.SaveChanges();
      }
      DialogControleur.DC.GestionClients.UpdateArbitrage();
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Opens the club creation dialog. If a club came back, the sorted list is rebound and the new
    /// club is selected by id.
    /// </summary>
    private void ButAddClub_Click(object sender, RoutedEventArgs e)
    {
      IHM.Equipes.Accueil.Judokas.EditionClubs edit = new IHM.Equipes.Accueil.Judokas.EditionClubs();

      edit.ShowDialog();
      if (edit.Club != null)
      {
        CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
        CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
      }
    }
  }
}
