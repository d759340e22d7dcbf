/*
 * Runs a Telerik dialog that creates or edits a judoka and enters them in an event in one pass.
 * The four-argument constructor fills the lists from the shared DialogControleur.DC data and from
 * the database, then copies the existing judoka's values into the controls. The three-argument
 * constructor can also open a public display on a second screen that reads the *Saisie properties,
 * refreshed through PropertyChanged. ButValider_Click checks the form, writes the judoka to a new
 * JudoEntities context, copies the matching shared vue_judoka row and hands it to
 * OutilsInscription.SetInscription. The sex buttons and the competition box rebuild the event list
 * through ChangeEpreuve.
 */
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Accueil.Judokas
{
    public partial class EditionJudoka : Telerik.Windows.Controls.RadWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// After a successful validation this holds the judoka returned by SetInscription, so
        /// callers can read it once the dialog has closed.
        /// </summary>
        public Judoka Judoka { get { return _judoka; } }
        Judoka _judoka = null;
        /// <summary>
        /// Events currently offered in CBEpreuve; ChangeEpreuve replaces this list each time sex or
        /// competition changes.
        /// </summary>
        IList<vue_epreuve> _epreuves = new List<vue_epreuve>();
        /// <summary>
        /// Event given to the constructor, matched in the shared list; ChangeEpreuve selects it
        /// again after each rebuild of the list.
        /// </summary>
        vue_epreuve _epreuve = null;

        /// <summary>
        /// Valeurs saisies montrées par l'affichage public du Shiai (AffichageEditionJudoka)
        /// </summary>
        public string NomPrenomSaisie { get { return TBNom.Text + ", " + TBPrenom.Text; } }
        public string DateNaissanceSaisie { get { return DPnaissance.Text; } }
        public string GradeSaisie { get { return (CBGrade.SelectedItem as Ceintures)?.nom; } }
        public string EpreuveSaisie { get { return (CBEpreuve.SelectedItem as vue_epreuve)?.nom; } }
        public string PoidsSaisie { get { return TBPoidsMes.Text + " kg"; } }
        /// <summary>
        /// Only the three-argument constructor sets this, for example "12 pts"; otherwise it stays
        /// null.
        /// </summary>
        public string PointsRestantsSaisie { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fills the lists first, then hides the payment controls unless the given event's
        /// competition is paying, and finally copies the existing judoka's values in. Setting
        /// RadioFemmes here fires ChangeEpreuve, which filters the event list before the judoka's
        /// own event is selected again.
        /// </summary>
        public EditionJudoka(Judoka pers, Epreuve epreuve, bool present, bool ac)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);

            // Récupération du poids mesuré sur le poid
            if (DialogControleur.DC.Pesee.IsOpen())
            {
                // While the scale is open, the box follows its Poids property and shows for
                // example 72.46 as "72.5 KG"; an existing judoka's stored weight assigned at the
                // end of the constructor replaces this text.
                Binding binding = new Binding("Poids")
                {
                    StringFormat = "{0:F1} KG",
                    Source = DialogControleur.DC.Pesee
                };
                TBPoidsMes.SetBinding(TextBox.TextProperty, binding);
            }

            // The starting grade list stops below Grade7D_ID; for an existing judoka it is
            // narrowed again further down.
            CBGrade.ItemsSource = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID);
            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            CBPays.ItemsSource = DialogControleur.DC.Pays.OrderBy(o => o.nom).ToList();

            if (pers != null)
            {
                // The stored payment status value is mapped to its enum and shown as text; a new
                // judoka shows A_DETERMINER and is allowed to fight by default.
                labelStatutPaiementValue.Content = StatutPaiementEnum_Extension.ToString(StatutPaiementEnum_Extension.ByValue(pers.statutPaiement));
                CBAutoriseCombattre.IsChecked = pers.autoriseCombattre;
            }
            else
            {
                labelStatutPaiementValue.Content = StatutPaiementEnum_Extension.ToString(StatutPaiementEnum.A_DETERMINER);
                CBAutoriseCombattre.IsChecked = true;
            }

            _epreuves = DialogControleur.DC.vepreuves.ToList();
            var competitions = new List<Competition>();
            // Competitions are read in a short-lived context; the list stays usable after disposal
            // and is searched again below for the paying flag.
            using (var jContext = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                competitions = jContext.Competition.ToList();
                CBCompetition.ItemsSource = competitions;
            }

            CBEpreuve.ItemsSource = _epreuves;

            _judoka = pers;

            // Payment controls start hidden and are shown only when the event's competition has
            // estPayante set.
            labelStatutPaiementValue.Visibility = Visibility.Collapsed;
            labelStatutPaiement.Visibility = Visibility.Collapsed;
            CBAutoriseCombattre.Visibility = Visibility.Collapsed;

            if (epreuve != null)
            {
                _epreuve = _epreuves.FirstOrDefault(o => (o.id == epreuve.id));
                CBEpreuve.SelectedItem = _epreuve;
                CBCompetition.SelectedValue = _epreuve.competition;
                var c = competitions.FirstOrDefault(o => o.id == epreuve.competition);
                if (c != null)
                {
                    labelStatutPaiementValue.Visibility = c.estPayante ? Visibility.Visible : Visibility.Collapsed;
                    labelStatutPaiement.Visibility = c.estPayante ? Visibility.Visible : Visibility.Collapsed;
                    CBAutoriseCombattre.Visibility = c.estPayante ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            // Default observation; replaced below by the value stored on the judoka's view row
            // when one exists.
            CBObservation.SelectedIndex = 0;

            if(pers != null)
            {
                // A judoka at Grade1D_ID or above gets a list holding only their current grade, so
                // it cannot be changed here; below that, only grades under Grade1D_ID are offered.
                if (_judoka.ceinture >= OutilsTools.Grade1D_ID)
                    CBGrade.ItemsSource = new List<Ceintures>() { DialogControleur.DC.Grades.FirstOrDefault(o => o.id == _judoka.ceinture) };
                else
                    CBGrade.ItemsSource = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade1D_ID);

                TBLicence.Text = _judoka.licence;
                TBNom.Text = _judoka.nom.ToUpper();
                TBPrenom.Text = _judoka.prenom.FormatPrenom();
                RadioFemmes.IsChecked = _judoka.sexe;
                RadioHomme.IsChecked = !_judoka.sexe;
                DPnaissance.Text = _judoka.naissance.ToString("dd/MM/yyyy");
                // The index is looked up in the list just set, so it matches whichever of the two
                // lists is in use.
                CBGrade.SelectedIndex = CBGrade.Items.IndexOf(DialogControleur.DC.Grades.FirstOrDefault(o => o.id == _judoka.ceinture));
                CBClub.SelectedItem = _judoka.Club;
                CBPays.SelectedItem = _judoka.Pays;
                vue_judoka vj = null;
                // The shared vjudokas list is read and added to under this same lock in both
                // constructors and in ButValider_Click.
                using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == Judoka.id);
                }
                if (vj != null)
                {
                    // The event recorded on the view row takes precedence over the one passed to
                    // the constructor.
                    var cm = _epreuves.FirstOrDefault(o => o.id == vj.idepreuve);
                    if (cm != null)
                    {
                        CBEpreuve.SelectedItem = cm;
                        CBCompetition.SelectedValue = cm.competition;
                    }
                    CBObservation.SelectedIndex = vj.observation;
                }
                // The stored weight is divided by 1000 for display: 72500 becomes "72.5".
                TBPoidsMes.Text = (_judoka.poidsMesure / 1000.0).ToString("0.0");
            }
            // An existing judoka keeps their stored presence; the present argument only applies to
            // a new one.
            CBPresent.IsChecked = pers != null ? pers.present : present;
            // A licence already stored cannot be edited; a new judoka or a blank licence leaves
            // the box editable.
            TBLicence.IsReadOnly = (pers != null && !string.IsNullOrWhiteSpace(pers.licence));
        }

        /// <summary>
        /// Shiai : pour un judoka existant, la saisie est aussi montrée sur le second écran s'il y en a un
        /// </summary>
        public EditionJudoka(Judoka pers, Epreuve epreuve, bool present) : this(pers, epreuve, present, false)
        {
            // A new judoka or a single screen skips the public display, so no change handlers are
            // attached and PointsRestantsSaisie stays null.
            if (pers == null || System.Windows.Forms.Screen.AllScreens.Length < 2)
                return;
            vue_judoka vj = null;
            using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
            {
                vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == pers.id);
            }
            // Points come from the shared view row, with 0 when the judoka has none there.
            PointsRestantsSaisie = (vj != null ? vj.points : 0) + " pts";

            // Takes the working area of the first screen that is not the primary one.
            System.Drawing.Rectangle zone = System.Windows.Forms.Screen.AllScreens.First(o => !o.Primary).WorkingArea;
            var affichage = new Shiai.Accueil.Judokas.AffichageEditionJudoka(this);
            affichage.WindowStartupLocation = WindowStartupLocation.Manual;
            affichage.Top = zone.Top;
            affichage.Left = zone.Left;
            affichage.Show();
            // Maximizing after Show lets the window fill the screen whose corner was set through
            // Top and Left.
            affichage.WindowState = WindowState.Maximized;
            // L'affichage public se ferme avec la fenêtre, quelle que soit la sortie
            Closed += (s, e) => affichage.Close();

            // Each of these edits raises PropertyChanged so the public display re-reads the values
            // being typed.
            TBNom.TextChanged += Saisie_Changed;
            TBPrenom.TextChanged += Saisie_Changed;
            DPnaissance.SelectedDateChanged += Saisie_Changed;
            CBGrade.SelectionChanged += Saisie_Changed;
            CBEpreuve.SelectionChanged += Saisie_Changed;
            TBPoidsMes.TextChanged += Saisie_Changed;
        }

        private void Saisie_Changed(object sender, RoutedEventArgs e)
        {
            // An empty property name tells WPF bindings that every property changed, so all
            // *Saisie values are read again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Collects every problem before showing one alert, so the user sees all of them at once.
        /// The date must parse and lie between 1 January 1900 and today minus three years; a judoka
        /// born two years ago is rejected. A blank date produces both the required and the format
        /// message.
        /// </summary>
        private bool VerifyCoherance()
        {
            string mess = "";
            if (String.IsNullOrWhiteSpace(TBNom.Text))
                mess += "Le nom est obligatoire !\n";
            if (String.IsNullOrWhiteSpace(TBPrenom.Text))
                mess += "Le prénom est obligatoire !\n";
            if (String.IsNullOrWhiteSpace(DPnaissance.Text))
                mess += "La date de naissance est obligatoire !\n";
            DateTime dtNaissance = DateTime.MinValue;
            if (!DateTime.TryParse(DPnaissance.Text, out dtNaissance) || dtNaissance < new DateTime(1900, 1, 1) || dtNaissance > (DateTime.Today.AddYears(-3)))
                mess += "Le format de date de naissance n'est pas correct !\n";

            if (CBEpreuve.SelectedItem == null)
                mess += "L'épreuve est obligatoire !\n";

            if (!string.IsNullOrWhiteSpace(mess))
            {
                LogTools.Alert(mess, "Champs obligatoires", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters: the judoka must exist in this context before its view row is looked up,
        /// and its own fields are saved before the inscription call, which works on the cloned row
        /// in the same context.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            bool bverif = VerifyCoherance();
            if (!bverif) return;

            using (JudoEntities jContext = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                DateTime dt = DateTime.MinValue;
                // The result is ignored because VerifyCoherance has already parsed this same text.
                DateTime.TryParse(DPnaissance.Text, out dt);

                int invalidLicence = 0;
                int suffixe = 0;
                string invLicence = "";
                // Builds a placeholder licence for a blank entry from the highest "invalid_"
                // suffix found. With INVALID_3 then invalid_7 it yields "INVALID_4" and then
                // "invalid_8", keeping the prefix of the licence matched. A suffix that does not
                // parse counts as 0, and with no match the result stays "".
                foreach (Judoka jk in jContext.Judoka)
                {
                    if (jk.licence.ToLower().Contains("invalid_"))
                    {
                        char[] delimiterChars = { '_' };
                        string[] licence = jk.licence.Split(delimiterChars);
                        Int32.TryParse(licence[1], out suffixe);
                        if (suffixe >= invalidLicence)
                        {
                            invalidLicence = suffixe;
                            suffixe++;
                            invLicence = licence[0] + "_" + suffixe.ToString();
                        }
                    }
                }

                if (_judoka == null)
                {
                    _judoka = new Judoka();
                    // The category is derived from the birth year through LectureXML.GetCategorie.
                    _judoka.categorie = LectureXML.GetCategorie(dt.Year);
                    _judoka.ceinture = (CBGrade.SelectedItem != null ? ((Ceintures)CBGrade.SelectedItem).id : 0);
                    // A missing club selection falls back to "ETR" and a missing country to
                    // DC.DefaultPays.
                    _judoka.club = (CBClub.SelectedItem != null ? ((Club)CBClub.SelectedItem).id : "ETR");
                    _judoka.datePesee = DateTime.Now;
                    _judoka.etat = 0;
                    _judoka.licence = (TBLicence.Text == "" ? invLicence : TBLicence.Text);
                    _judoka.modeControle = 1;
                    _judoka.modePesee = 1;
                    _judoka.modification = true;
                    _judoka.naissance = dt.Date;
                    _judoka.nom = TBNom.Text.ToUpper();
                    _judoka.passeport = false;
                    _judoka.pays = (CBPays.SelectedItem != null ? ((Pays)CBPays.SelectedItem).code : DialogControleur.DC.DefaultPays.code);
                    _judoka.poids = 0;
                    _judoka.poidsMesure = 0;
                    _judoka.prenom = TBPrenom.Text.FormatPrenom();
                    _judoka.present = false;
                    _judoka.sexe = RadioFemmes.IsChecked.Value;
                    _judoka.remoteID = "";
                    _judoka.qualifieE0 = 0;
                    _judoka.qualifieE1 = 0;
                    _judoka.ajoute = true;
                    _judoka.equipe = 0;

                    // The new judoka is saved here, before the view lookup by _judoka.id below.
                    jContext.Judoka.Add(_judoka);
                    jContext.SaveChanges();
                }
                else
                {
                    // An existing judoka is loaded again into this context so that the changes
                    // below are tracked and saved at the next SaveChanges.
                    _judoka = jContext.Judoka.FirstOrDefault(o => o.id == _judoka.id);
                }

                vue_judoka vj = null;
                using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _judoka.id);

                    if (vj == null)
                    {
                        // A judoka not yet in the shared list gets their row from the database
                        // view, and it is added under the lock.
                        vj = jContext.vue_judoka.FirstOrDefault(o => o.id == _judoka.id);
                        DialogControleur.DC.vjudokas.Add(vj);
                    }
                }

                // Changes go onto this copy, which carries the new values to SetInscription; the
                // row held in the shared list is not edited by this method.
                vue_judoka vjbiss = vj.Clone();

                // Each changed field marks the judoka as modified, except the licence, which is
                // updated without setting that flag.
                if (_judoka.nom.ToUpper() != TBNom.Text.ToUpper())
                {
                    _judoka.modification = true;
                    _judoka.nom = TBNom.Text.ToUpper();
                    vjbiss.nom = TBNom.Text.ToUpper();
                }
                if (_judoka.prenom.FormatPrenom() != TBPrenom.Text.FormatPrenom())
                {
                    _judoka.modification = true;
                    _judoka.prenom = TBPrenom.Text.FormatPrenom();
                    vjbiss.prenom = TBPrenom.Text.FormatPrenom();
                }
                if(_judoka.licence != TBLicence.Text)
                {
                    _judoka.licence = (TBLicence.Text == ""? invLicence : TBLicence.Text);
                    vjbiss.licence = (TBLicence.Text == "" ? invLicence : TBLicence.Text);
                }
                if (_judoka.sexe != RadioFemmes.IsChecked.Value)
                {
                    _judoka.modification = true;
                    _judoka.sexe = RadioFemmes.IsChecked.Value;
                    vjbiss.sexe = RadioFemmes.IsChecked.Value;
                }
                if (_judoka.naissance.Date != dt.Date)
                {
                    _judoka.modification = true;
                    _judoka.naissance = dt.Date;
                    _judoka.categorie = LectureXML.GetCategorie(dt.Year); 
                    vjbiss.naissance = dt.Date;
                    vjbiss.categorie = LectureXML.GetCategorie(dt.Year);
                }
                // A club or country with no selection keeps the stored value.
                if (CBClub.SelectedItem != null && _judoka.club != ((Club)CBClub.SelectedItem).id)
                {
                    _judoka.modification = true;
                    _judoka.club = ((Club)CBClub.SelectedItem).id;
                    vjbiss.club = ((Club)CBClub.SelectedItem).id;
                }
                if (CBPays.SelectedItem != null && _judoka.pays != ((Pays)CBPays.SelectedItem).code)
                {
                    _judoka.modification = true;
                    _judoka.pays = ((Pays)CBPays.SelectedItem).code;
                    vjbiss.pays = ((Pays)CBPays.SelectedItem).code;
                }

                // Written every time, even while the check box is hidden for a free competition.
                _judoka.autoriseCombattre = CBAutoriseCombattre.IsChecked.Value;

                jContext.SaveChanges();

                decimal d = default(decimal);
                // The box can hold a bound "72,5 KG" or a typed "72.5"; both become 72.5, since
                // the Float style accepts the trailing space. Text that does not parse gives 0.
                string s = TBPoidsMes.Text.Replace(",", ".").Replace("KG", "");
                decimal.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);

                // Without a selected grade, the stored grade is kept.
                int grade = CBGrade.SelectedItem != null ? ((Ceintures)CBGrade.SelectedItem).id : _judoka.ceinture;
                bool bprese = CBPresent.IsChecked.Value;

                int observation = 0;
                // With no observation selected the index is -1, so 0 is used instead.
                if (CBObservation.SelectedIndex >= 0)
                {
                    observation = CBObservation.SelectedIndex;
                }

                vue_epreuve ep = null;
                if (CBEpreuve.SelectedItem != null)
                {
                    ep = ((vue_epreuve)CBEpreuve.SelectedItem);
                    // The judoka returned here replaces _judoka and is what the Judoka property
                    // exposes after the dialog closes.
                    _judoka = OutilsInscription.SetInscription(vjbiss
                         , new OutilsInscription.SetInscriptionStruct(vjbiss) { epreuve = ep, present = bprese, poids = d, observation = observation, naissance = dt, grade = grade }
                         , null, jContext, true, true);
                    jContext.SaveChanges();
                }
            }
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Copies the current scale reading once as plain text, for example 72.46 as "72.5".
        /// </summary>
        private void ButPoids_Click_1(object sender, RoutedEventArgs e)
        {
            TBPoidsMes.DataContext = null;
            TBPoidsMes.Text = DialogControleur.DC.Pesee.Poids.ToString("0.0");
        }

        /// <summary>
        /// The null check covers calls made while InitializeComponent is still building the
        /// controls, when fields named later are still null. Events are filtered by sex (1 for
        /// women, 0 for men) and, when a competition is selected, by its id. Payment controls
        /// change only when a competition is selected; otherwise they keep their visibility.
        /// </summary>
        private void ChangeEpreuve()
        {
            if (CBEpreuve != null)
            {
                Competition competition = null;
                if (CBCompetition.SelectedItem != null)
                {
                    competition = (Competition)CBCompetition.SelectedItem;
                }

                int comp = CBCompetition.SelectedItem != null ? ((Competition)CBCompetition.SelectedItem).id : 0;
                int sex = RadioFemmes.IsChecked.Value ? 1 : 0;

                _epreuves = DialogControleur.DC.vepreuves.Where(o => o.sexe == sex).ToList();

                if (comp != 0)
                    _epreuves = _epreuves.Where(o => o.competition == comp).ToList();

                CBEpreuve.ItemsSource = _epreuves;

                if (_epreuve != null)
                {
                    CBEpreuve.SelectedItem = _epreuve;
                }

                if (competition != null)
                {
                    labelStatutPaiement.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed; ;
                    labelStatutPaiementValue.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed; ;
                    CBAutoriseCombattre.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed; ;
                }
            }
        }

        private void RadioFemmes_Checked(object sender, RoutedEventArgs e)
        {
            // Clears the other button, then rebuilds the event list for the chosen sex; the check
            // covers calls made before RadioHomme exists.
            if (RadioHomme != null)
            {
                RadioHomme.IsChecked = false;
            }
            ChangeEpreuve();
        }

        private void RadioHomme_Checked(object sender, RoutedEventArgs e)
        {
            // Same as RadioFemmes_Checked for the other sex.
            if (RadioFemmes != null)
            {
                RadioFemmes.IsChecked = false;
            }
            ChangeEpreuve();
        }

        /// <summary>
        /// Changing the competition narrows the event list and updates the payment controls.
        /// </summary>
        private void CBCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeEpreuve();
        }

        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            EditionClubs edit = new EditionClubs();
            edit.ShowDialog();
            // The box list is rebuilt so it holds the new club, and the club is searched again so
            // the selected item is the shared instance held in DC.Clubs.
            if(edit.Club != null)
            {
                CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o=>o.id == edit.Club.id);
            }
        }
    }
}
