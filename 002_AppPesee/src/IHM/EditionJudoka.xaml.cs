/*
 * Drives a WPF dialog that creates or edits one judoka at weigh-in: the constructor fills the
 * lists from DialogControleur.DC.ServerData, copies an existing judoka into the controls, and
 * opens a second maximized window on another screen when more than one screen exists. The
 * text-changed and selection handlers copy control values into the *Saisie properties, which raise
 * PropertyChanged for anything bound to them. ChangeEpreuve filters the event list by sex and
 * competition whenever either changes. ButValider_Click runs VerifyCoherance, copies the form back
 * into the judoka, setting modification only for fields that really changed, and registers the
 * chosen event through OutilsInscription. Both closing paths also close the second window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using KernelImpl.Noyau.Categories;
using Tools.Enum;
using Tools.Outils;
using AppPesee.Controles;
using AppPesee.noyau;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Structures;
using KernelImpl.Noyau.Participants;
using System.Windows.Media;

namespace AppPesee.IHM
{
    public partial class EditionJudoka : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields hold the raw text from the controls; the getters below add display units
        /// or combine values.
        /// </summary>
        private string _nomSaisie;
        private string _prenomSaisie;
        private string _dateNaissanceSaisie;
        private string _gradeSaisie;
        private string _epreuveSaisie;
        private string _poidsSaisie;
        private string _pointsRestantsSaisie;

        /// <summary>
        /// Write-only: the name is shown only through NomPrenomSaisie, so the setter raises that
        /// property's notification rather than its own.
        /// </summary>
        private string NomSaisie
        {
            set
            {
                this._nomSaisie = value;
                OnPropertyChanged("NomPrenomSaisie");
            }
        }
        private string PrenomSaisie
        {
            set
            {
                this._prenomSaisie = value;
                OnPropertyChanged("NomPrenomSaisie");
            }
        }
        /// <summary>
        /// Joins both parts with a comma, e.g. nom "X" and prenom "Y" give "X, Y"; a part not yet
        /// set shows as empty.
        /// </summary>
        public string NomPrenomSaisie
        {
            get
            {
                return this._nomSaisie + ", " + this._prenomSaisie;
            }
        }
        public string DateNaissanceSaisie
        {
            get { return this._dateNaissanceSaisie; }
            set
            {
                this._dateNaissanceSaisie = value;
                OnPropertyChanged("DateNaissanceSaisie");
            }
        }
        public string GradeSaisie
        {
            get { return this._gradeSaisie; }
            set
            {
                this._gradeSaisie = value;
                OnPropertyChanged("GradeSaisie");
            }
        }
        public string EpreuveSaisie
        {
            get { return this._epreuveSaisie; }
            set
            {
                this._epreuveSaisie = value;
                OnPropertyChanged("EpreuveSaisie");
            }
        }
        /// <summary>
        /// The getter appends " kg" to whatever text was stored, e.g. "73.5" reads as "73.5 kg".
        /// </summary>
        public string PoidsSaisie
        {
            get { return _poidsSaisie + " kg"; }
            set
            {
                this._poidsSaisie = value;
                OnPropertyChanged("PoidsSaisie");
            }
        }
        /// <summary>
        /// The getter appends " pts", so "12" reads as "12 pts".
        /// </summary>
        public string PointsRestantsSaisie
        {
            get { return this._pointsRestantsSaisie + " pts"; }
            set
            {
                this._pointsRestantsSaisie = value;
                OnPropertyChanged("PointsRestantsSaisie");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Standard change notification; nothing is raised while no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Null for a new judoka until ButValider_Click creates one; callers read Judoka after the
        /// dialog returns true.
        /// </summary>
        private Judoka _judoka = null;
        public Judoka Judoka
        {
            get { return _judoka; }
        }
        /// <summary>
        /// Events currently offered in CBEpreuve; ChangeEpreuve replaces this list on every sex or
        /// competition change.
        /// </summary>
        IList<Epreuve> _epreuves = new List<Epreuve>();
        /// <summary>
        /// Event the judoka is already registered in, found in the constructor; ChangeEpreuve
        /// reselects it after refiltering.
        /// </summary>
        Epreuve _epreuve = null;
        /// <summary>
        /// Second window, created only when at least two screens exist; it is closed together with
        /// this dialog.
        /// </summary>
        AffichageEditionJudoka affichagePublic = null;

        /// <summary>
        /// A null argument means a new judoka: the form stays empty, presence is checked, and the
        /// second window is not opened.
        /// </summary>
        public EditionJudoka(Judoka pers)
        {
            InitializeComponent();

            if (pers != null)
            {
                System.Windows.Forms.Screen prim = null;
                System.Drawing.Rectangle WorkingArea = new System.Drawing.Rectangle();
                System.Windows.Forms.Screen sec = null;
                System.Drawing.Rectangle secondWorkingArea = new System.Drawing.Rectangle();
                // With two or more screens, prim becomes whichever of the first two is the primary
                // screen and sec the other one; with a single screen both point to that same
                // screen.
                if (System.Windows.Forms.Screen.AllScreens.Length > 1)
                {
                    if (System.Windows.Forms.Screen.AllScreens[0] == System.Windows.Forms.Screen.PrimaryScreen)
                    {
                        prim = System.Windows.Forms.Screen.AllScreens[0];
                        WorkingArea = prim.WorkingArea;
                        sec = System.Windows.Forms.Screen.AllScreens[1];
                        secondWorkingArea = sec.WorkingArea;
                    }
                    else
                    {
                        prim = System.Windows.Forms.Screen.AllScreens[1];
                        WorkingArea = prim.WorkingArea;
                        sec = System.Windows.Forms.Screen.AllScreens[0];
                        secondWorkingArea = sec.WorkingArea;
                    }
                }
                else
                {
                    prim = System.Windows.Forms.Screen.AllScreens[0];
                    WorkingArea = prim.WorkingArea;
                    sec = System.Windows.Forms.Screen.AllScreens[0];
                    secondWorkingArea = sec.WorkingArea;
                }
                if (affichagePublic == null)
                {
                    if (System.Windows.Forms.Screen.AllScreens.Length >= 2)
                    {
                        // The second window is placed at the top-left corner of the secondary
                        // screen's working area before being shown, and is maximized once it is
                        // shown.
                        affichagePublic = new AffichageEditionJudoka(this);
                        affichagePublic.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                        if (sec != null)
                        {
                            affichagePublic.Top = secondWorkingArea.Top;
                            affichagePublic.Left = secondWorkingArea.Left;
                        }
                        else
                        {
                            affichagePublic.Top = WorkingArea.Top;
                            affichagePublic.Left = WorkingArea.Left;
                        }
                        affichagePublic.Show();
                        affichagePublic.WindowState = System.Windows.WindowState.Maximized;
                    }
                }
            }
            // When the scale is open, the weight box is bound to the scale's Poids value with one
            // decimal and a " KG" suffix, e.g. 72 becomes "72.0 KG"; ButValider_Click removes "KG"
            // again before parsing.
            if (DialogControleur.DC.Gestion_Pesee.Pesee.IsOpen())
            {
                Binding b = new Binding("Poids");
                b.StringFormat = "{0:F1} KG";
                b.Source = DialogControleur.DC.Gestion_Pesee.Pesee;
                TBPoidsMes.SetBinding(TextBox.TextProperty, b);
            }

            // Default lists ordered by ordre or nom; for an existing judoka the grade list is
            // narrowed further down.
            CBGrade.ItemsSource = DialogControleur.DC.ServerData.Categories.Grades.OrderBy(o => o.ordre).ToList();
            CBClub.ItemsSource = DialogControleur.DC.ServerData.Structures.Clubs.OrderBy(o => o.nom).ToList();
            CBPays.ItemsSource = DialogControleur.DC.ServerData.Structures.LesPays.OrderBy(o => o.nom).ToList();
            // Teams can be chosen only when the current window is an EquipeWindow; otherwise a
            // single placeholder team with id 0 is added and hidden, so index 0 at the end of the
            // constructor selects it and the save reads id 0.
            if (DialogControleur.CS is IHM.Commissaire.EquipeWindow)
            {
                foreach (var e in DialogControleur.DC.ServerData.Participants.Equipes)
                {
                    CBEquipe.Items.Add(e);
                }
            }
            else
            {
                var e = DialogControleur.Manager.ManagerParticipants.CreateEquipe();
                e.id = 0;
                e.libelle = "Aucune";
                CBEquipe.Items.Add(e);
                CBEquipe.Visibility = Visibility.Collapsed;
                LBEquipe.Visibility = Visibility.Collapsed;
            }
            _epreuves = DialogControleur.DC.ServerData.Organisation.Epreuves.ToList();
            CBCompetition.ItemsSource = DialogControleur.DC.ServerData.Organisation.Competitions.ToList();
            CBEpreuve.ItemsSource = _epreuves;
            _judoka = pers;
            CBObservation.SelectedIndex = 0;
            CBEquipe.SelectedIndex = 0;
            if (null != pers)
            {
                this.DataContext = _judoka;
                // A grade at or above Grade1D_ID is locked: the list holds only that grade. Below
                // it, only grades under that threshold are offered, matching the refusal in
                // ButValider_Click.
                if (_judoka.ceinture >= OutilsTools.Grade1D_ID)
                {
                    CBGrade.ItemsSource = new List<Ceintures>() { DialogControleur.DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == _judoka.ceinture) };
                }
                else
                {
                    CBGrade.ItemsSource = DialogControleur.DC.ServerData.Categories.Grades.Where(o => o.id < OutilsTools.Grade1D_ID);
                }
                TBLicence.Text = _judoka.licence;
                TBNom.Text = _judoka.nom.ToUpper();
                TBPrenom.Text = OutilsTools.FormatPrenom(_judoka.prenom);
                // Checking a radio button may run ChangeEpreuve, which narrows CBEpreuve to that
                // sex's events before the registered event is selected below.
                RadioFemmes.IsChecked = _judoka.sexe;
                RadioHomme.IsChecked = !_judoka.sexe;
                DPnaissance.Text = _judoka.naissance.ToString("dd/MM/yyyy");
                foreach (var e in CBEquipe.Items)
                {
                    if ((e as KernelImpl.Noyau.Participants.Equipe).id == _judoka.equipe)
                    {
                        CBEquipe.SelectedItem = e as KernelImpl.Noyau.Participants.Equipe;
                    }
                }
                // IndexOf returns -1 when the judoka's grade is not among the offered items, which
                // leaves the box without a selection.
                CBGrade.SelectedIndex = CBGrade.Items
                    .IndexOf(DialogControleur.DC.ServerData.Categories.Grades.OrderBy(o => o.ordre).FirstOrDefault(o => o.id == _judoka.ceinture));
                CBClub.SelectedItem = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == _judoka.club);
                CBPays.SelectedItem = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == _judoka.pays);
                // Payment status and fight permission stay hidden unless the registered event
                // belongs to a paying competition.
                this.labelStatutPaiementValue.Visibility = Visibility.Collapsed;
                this.labelStatutPaiement.Visibility = Visibility.Collapsed;
                this.AutoriseCombattreLibelle.Visibility = Visibility.Collapsed;
                this.AutoriseCombattreValue.Visibility = Visibility.Collapsed;
                this.labelStatutPaiementValue.Content = StatutPaiementEnum_Extension.ToString(StatutPaiementEnum_Extension.ByValue(pers.statutPaiement));
                this.AutoriseCombattreValue.Content = pers.autoriseCombattre ? "Oui" : "Non";
                // Only the first registration found for this judoka sets the event, competition,
                // observation and remaining points shown.
                var eJs = DialogControleur.DC.ServerData.Participants.EJS.Where(o => o.judoka == pers.id).ToList();
                if (eJs.Count > 0)
                {
                    var eJ = eJs.FirstOrDefault();
                    var epreu = _epreuves.FirstOrDefault(o => o.id == eJ.epreuve);
                    if (epreu != null)
                    {
                        _epreuve = epreu;
                        CBEpreuve.SelectedItem = _epreuve;
                        CBCompetition.SelectedValue = _epreuve.competition;
                        var compet = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == _epreuve.competition);
                        if (compet != null)
                        {
                            labelStatutPaiementValue.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                            labelStatutPaiement.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                            AutoriseCombattreLibelle.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                            AutoriseCombattreValue.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                    CBObservation.SelectedIndex = eJ.observation;
                    NBPointRes.Text = eJ.points.ToString();
                }
                // The stored measured weight is divided by 1000 before display, e.g. 73500 becomes
                // "73.5"; the current culture may write "73,5", which ButValider_Click turns back
                // into a dot.
                TBPoidsMes.Text = (_judoka.poidsMesure / 1000.0).ToString("0.0");
                CBPresent.IsChecked = pers.present;
                // Seeds the mirrored properties once, because the change handlers may not have
                // seen the values assigned above.
                NomSaisie = TBNom.Text;
                PrenomSaisie = TBPrenom.Text;
                DateNaissanceSaisie = DPnaissance.Text;
                GradeSaisie = (CBGrade.SelectedItem == null) ? string.Empty : (CBGrade.SelectedItem as Ceintures).nom;
                EpreuveSaisie = (CBEpreuve.SelectedItem == null) ? string.Empty : (CBEpreuve.SelectedItem as Epreuve).nom;
                PoidsSaisie = TBPoidsMes.Text;
                PointsRestantsSaisie = NBPointRes.Text;
            }
            else
            {
                CBPresent.IsChecked = true;
            }
        }
        /// <summary>
        /// Gathers every failed rule into one message and shows a single alert. An empty date gives
        /// both the required-field message and the format message. The date must parse in the
        /// current culture and fall between 1900-01-01 and three years before today.
        /// </summary>
        private bool VerifyCoherance()
        {
            string mess = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
            {
                mess += "Le nom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
            {
                mess += "Le prénom est obligatoire !\n";
            }
            if (string.IsNullOrWhiteSpace(DPnaissance.Text))
            {
                mess += "La date de naissance est obligatoire !\n";
            }
            if (CBEquipe.SelectedItem == null && DialogControleur.CS is IHM.Commissaire.EquipeWindow)
            {
                mess += "L'équipe est obligatoire !\n";
            }
            DateTime dt = DateTime.MinValue;
            if (!DateTime.TryParse(DPnaissance.Text, out dt) || dt < new DateTime(1900, 1, 1) || dt > DateTime.Today.AddYears(-3))
            {
                mess += "Le format de date de naissance n'est pas correct !\n";
            }
            Ceintures g = CBGrade.SelectedItem as Ceintures;
            if (g != null)
            {
                g = DialogControleur.DC.ServerData.Categories.Grades.OrderBy(o => o.ordre).FirstOrDefault();
            }
            if (CBEpreuve.SelectedItem == null)
            {
                mess += "L'épreuve est obligatoire !\n";
            }
            if (!string.IsNullOrWhiteSpace(mess))
            {
                LogTools.Alert(mess, "Champs obligatoires", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing is saved unless VerifyCoherance passes. Afterwards the dialog result is set to
        /// true and both windows close.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            bool corectorder = VerifyCoherance();
            if (!corectorder) { return; }
            // A new judoka gets a negative id one below the current minimum, or -1 when no id is
            // negative or the list is empty; e.g. ids {-3, 5, 12} give -4. It is added to the
            // shared list before the form values are copied in.
            if (null == _judoka)
            {
                var id = DialogControleur.DC.ServerData.Participants.Judokas.Count > 0 ? DialogControleur.DC.ServerData.Participants.Judokas.Min(o => o.id) : 0;
                _judoka = DialogControleur.Manager.ManagerParticipants.CreateJudoka();
                // Blank defaults differ from the form values, so the comparisons that follow set
                // modification and copy each field.
                _judoka.id = (id >= 0) ? -1 : id - 1;
                _judoka.categorie = 0;
                _judoka.ceinture = 0;
                _judoka.club = "";
                _judoka.datePesee = DateTime.Now;
                _judoka.etat = 0;
                _judoka.licence = "";
                _judoka.modeControle = 1;
                _judoka.modePesee = 1;
                _judoka.modification = false;
                _judoka.naissance = DateTime.Now;
                _judoka.nom = "";
                _judoka.passeport = false;
                _judoka.pays = CBPays.SelectedItem != null ? (CBPays.SelectedItem as Pays).code : 250;
                _judoka.poids = 0;
                _judoka.poidsMesure = 0;
                _judoka.prenom = "";
                _judoka.present = false;
                _judoka.sexe = false;
                _judoka.ajoute = true;
                // remoteID combines the creation time and the new id, e.g.
                // "dd_MM_yyyy_HH_mm_ss_-4".
                _judoka.remoteID = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + "_" + _judoka.id.ToString();
                DialogControleur.DC.ServerData.Participants.Judokas.Add(_judoka);
            }
            // A judoka with id 0 and a non-empty remoteID is given a negative id: -1 when every id
            // is positive, otherwise the minimum minus one, e.g. min 0 gives -1.
            if (_judoka.id == 0
                && _judoka.remoteID != "")
            {
                var id = DialogControleur.DC.ServerData.Participants.Judokas.Min(o => o.id);
                _judoka.id = (id > 0) ? -1 : id - 1;
                DialogControleur.DC.ServerData.Participants.Judokas.Add(_judoka);
            }
            // Names are compared in upper case, so a change of case only does not count as a
            // modification.
            if (_judoka.nom.ToUpper() != TBNom.Text.ToUpper())
            {
                _judoka.modification = true;
                _judoka.nom = TBNom.Text.ToUpper();
            }
            if (OutilsTools.FormatPrenom(_judoka.prenom) != OutilsTools.FormatPrenom(TBPrenom.Text))
            {
                _judoka.modification = true;
                _judoka.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
            }
            if (_judoka.licence != TBLicence.Text)
            {
                _judoka.modification = true;
                _judoka.licence = TBLicence.Text;
            }
            // Female is stored as true; the radio's nullable value is compared directly with the
            // stored flag.
            if (_judoka.sexe != RadioFemmes.IsChecked)
            {
                _judoka.modification = true;
                _judoka.sexe = (bool)(RadioFemmes.IsChecked);
            }
            // VerifyCoherance has already parsed this text, so birth holds a real date here. A new
            // birth date also recomputes the age category from the birth year.
            var birth = DateTime.MinValue;
            DateTime.TryParse(DPnaissance.Text, out birth);
            if (_judoka.naissance.Date != birth.Date)
            {
                _judoka.modification = true;
                _judoka.naissance = birth.Date;
                var age = birth.Year;
                var cats = DialogControleur.DC.ServerData.Categories.CAges;
                _judoka.categorie = DialogControleur.DC.ServerData.GetCategorie(age);
            }
            if (CBGrade.SelectedItem != null && _judoka.ceinture != (CBGrade.SelectedItem as Ceintures).id)
            {
                // A grade at or above Grade1D_ID is refused for judokas that were not added
                // locally; an alert is shown, the old grade is kept, and saving goes on.
                if ((CBGrade.SelectedItem as Ceintures).id >= OutilsTools.Grade1D_ID 
                    && !_judoka.ajoute)
                {
                    string message = "Ce grade doit être modifié par la FRANCE JUDO !\n"
                        + "Le grade ne sera pas pris en compte.";
                    LogTools.Alert(message, "Opération Impossible", "OK");
                }
                else
                {
                    _judoka.ceinture = (CBGrade.SelectedItem as Ceintures).id;
                }
            }
            if (CBClub.SelectedItem != null && _judoka.club != (CBClub.SelectedItem as Club).id)
            {
                _judoka.club = (CBClub.SelectedItem as Club).id;
            }
            if (CBPays.SelectedItem != null && _judoka.pays != (CBPays.SelectedItem as Pays).code)
            {
                _judoka.pays = (CBPays.SelectedItem as Pays).code;
            }
            try
            {
                // Removes the "KG" suffix and turns a comma into a dot before parsing in the
                // invariant culture, e.g. "73,5 KG" gives poidsMesure 73500 and poidsKg 73.5. If
                // parsing fails, poidsMesure becomes 0 and poidsKg keeps its old value.
                string mes = TBPoidsMes.Text.Replace("KG", "").Trim().Replace(",", ".");
                _judoka.poidsMesure = (int)(float.Parse(mes, CultureInfo.InvariantCulture.NumberFormat) * 1000);
                _judoka.poidsKg = float.Parse(mes, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch
            {
                _judoka.poidsMesure = 0;
            }
            // A positive measured weight overrides the presence checkbox: the judoka becomes
            // present and the weight is also copied into poids. A present judoka gets etat 2.
            _judoka.present = (bool)(CBPresent.IsChecked);
            if (_judoka.poidsMesure > 0)
            {
                _judoka.poids = _judoka.poidsMesure;
                _judoka.present = true;
            }
            if (_judoka.present) { _judoka.etat = 2; }
            _judoka.equipe = (CBEquipe.SelectedItem as KernelImpl.Noyau.Participants.Equipe).id;
            int pts = 0;
            // Removes "Pts" and parses the rest as an invariant integer; text that does not parse
            // leaves 0 points.
            var strpt = NBPointRes.Text.Replace("Pts", "");
            int.TryParse(strpt, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out pts);
            Epreuve epreuv = null;
            if (CBEpreuve.SelectedItem != null)
            {
                epreuv = CBEpreuve.SelectedItem as Epreuve;
                // Registers the judoka in the selected event through OutilsInscription, passing
                // the observation index (0 when none is selected) and the remaining points.
                var vue = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(_judoka, DialogControleur.DC.ServerData);
                var strct = new OutilsInscription.SetInscriptionStruct(vue);
                int observation = 0;
                if (CBObservation.SelectedIndex >= 0)
                {
                    observation = CBObservation.SelectedIndex;
                }
                strct.observation = observation;
                strct.points = pts;
                var ret = OutilsInscription.SetEpreuveJudoka(strct, _judoka, epreuv);
            }
            this.DialogResult = true;
            this.Close();
            if (affichagePublic != null)
            {
                affichagePublic.Close();
            }
        }
        /// <summary>
        /// Sex maps to 1 for female and 0 for male. A competition id of 0, i.e. none selected,
        /// leaves the filter on sex only. The payment labels follow the selected competition and
        /// keep their current state when none is selected.
        /// </summary>
        private void ChangeEpreuve()
        {
            // Selection events can arrive while InitializeComponent is still building the window,
            // before CBEpreuve exists.
            if (CBEpreuve != null)
            {
                int competition = (CBCompetition.SelectedItem as Competition)?.id ?? 0;
                int sexe = (RadioFemmes.IsChecked.Value ? 1 : 0);
                _epreuves = DialogControleur.DC.ServerData.Organisation.Epreuves.Where(o => o.sexe == sexe).ToList();
                if (competition != 0)
                {
                    _epreuves = _epreuves.Where(o => o.competition == competition).ToList();
                }
                CBEpreuve.ItemsSource = _epreuves;
                // Reselects the registered event after ItemsSource is replaced, since replacing
                // the source clears the selection.
                if (_epreuve != null)
                {
                    var nex = _epreuves.FirstOrDefault(o => o.id == _epreuve.id);
                    CBEpreuve.SelectedItem = _epreuve;
                }
                Competition compet = null;
                if (CBCompetition.SelectedItem != null)
                {
                    compet = CBCompetition.SelectedItem as Competition;
                }
                if (compet != null)
                {
                    labelStatutPaiement.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                    labelStatutPaiementValue.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                    AutoriseCombattreLibelle.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                    AutoriseCombattreValue.Visibility = compet.estPayante ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The two radio buttons are kept exclusive by hand; the null check covers the other button
        /// not existing yet during initialization.
        /// </summary>
        private void RadioFemmes_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioHomme != null)
            {
                RadioHomme.IsChecked = false;
            }
            ChangeEpreuve();
        }

        private void RadioHomme_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioFemmes != null)
            {
                RadioFemmes.IsChecked = false;
            }
            ChangeEpreuve();
        }

        /// <summary>
        /// Changing the competition narrows the event list to that competition's events for the
        /// current sex.
        /// </summary>
        private void CBCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeEpreuve();
        }

        /// <summary>
        /// EditionClubs leaves Club null when nothing was created, and the list is then left
        /// unchanged.
        /// </summary>
        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {
            EditionClubs edit = new EditionClubs();
            edit.ShowDialog();
            if (edit.Club != null)
            {
                // La liste de la boîte est une copie : le nouveau club n'y est qu'une fois relue
                CBClub.ItemsSource = DialogControleur.DC.ServerData.Structures.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
            }
        }

        private void CBEquipe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var eqp = CBEquipe.SelectedItem as KernelImpl.Noyau.Participants.Equipe;
            if (eqp == null) { return; }
            // An entry with id -1 opens the team editor; the resulting team is added to the list
            // and selected. A cancelled editor gives back the team chosen before.
            if (eqp.id == -1)
            {
                var v = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(_judoka, DialogControleur.DC.ServerData);
                EditEquipe edite = new EditEquipe(null, v);
                edite.ShowDialog();
                if (edite.DialogResult == true)
                {
                    eqp = edite.equipe;
                }
                else
                {
                    // Putting back the previous item raises this handler again with that team,
                    // whose id is not -1, so it ends there.
                    CBEquipe.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                    return;
                }
                // CBEquipe is filled through Items, not ItemsSource, so the new team can be added
                // directly.
                CBEquipe.Items.Add(eqp);
                CBEquipe.SelectedItem = eqp;
            }
        }

        /// <summary>
        /// Closing this window by any path also closes the second screen window.
        /// </summary>
        private void MainRad_Closed_1(object sender, EventArgs e)
        {
            this.Close();
            if(affichagePublic!= null)
            {
                affichagePublic.Close();
            }
        }

        /// <summary>
        /// This and the following handlers copy each control's current value into the mirrored
        /// *Saisie properties.
        /// </summary>
        private void TBNom_TextChanged(object sender, TextChangedEventArgs e)
        {
            NomSaisie = TBNom.Text;
        }

        private void DPnaissance_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateNaissanceSaisie = DPnaissance.Text;
        }

        private void CBGrade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires whenever the grade selection changes, including when the constructor narrows
            // or sets the list.
            GradeSaisie = (CBGrade.SelectedItem as Ceintures).nom;
        }

        private void CBEpreuve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event list is replaced by ChangeEpreuve, which can briefly clear the selection;
            // the null check skips that case.
            if(CBEpreuve.SelectedItem != null)
                EpreuveSaisie = (CBEpreuve.SelectedItem as Epreuve).nom;
        }

        /// <summary>
        /// Receives the text from the scale binding as well as typed text.
        /// </summary>
        private void TBPoidsMes_TextChanged(object sender, TextChangedEventArgs e)
        {
            PoidsSaisie = TBPoidsMes.Text;
        }

        private void NBPointRes_TextChanged(object sender, TextChangedEventArgs e)
        {
            PointsRestantsSaisie = NBPointRes.Text;
        }

        private void TBPrenom_TextChanged(object sender, TextChangedEventArgs e)
        {
            PrenomSaisie = TBPrenom.Text;
        }
    }
}
