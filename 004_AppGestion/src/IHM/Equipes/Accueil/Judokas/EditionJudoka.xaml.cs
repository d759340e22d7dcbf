/*
 * A WPF dialog that creates or edits a competitor and writes that competitor's registration to an
 * event. The constructor fills the combo boxes from the shared lists on DialogControleur.DC and
 * from a database read of competitions. For an existing competitor it then copies the record into
 * the controls and selects the event and observation found in the cached view row. ChangeEpreuve
 * refilters the event list whenever the sex or the competition changes. Validation checks the
 * required fields, inserts or reloads the competitor, copies changed fields onto it and onto a
 * clone of its view row, saves, then hands the clone to OutilsInscription.SetInscription; every
 * access to DC.vjudokas here takes a TimedLock on its SyncRoot.
 */
using AppGestion.Controles;
using AppGestion.noyau;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Tools;
using Tools.Enum;
using Tools.Outils;
using Keyboard = System.Windows.Input.Keyboard;

namespace AppGestion.IHM.Equipes.Accueil.Judokas
{
    /// <summary>
    /// Logique d'interaction pour EditionJudoka.xaml
    /// </summary>
    public partial class EditionJudoka
    {

        /// <summary>
        /// After a successful validation this holds the record returned by
        /// OutilsInscription.SetInscription, so the caller can read the saved competitor once
        /// DialogResult is true.
        /// </summary>
        public Judoka Judoka => _judoka;
        private Judoka _judoka = null;
        /// <summary>
        /// Events offered in CBEpreuve; replaced by the constructor and by every ChangeEpreuve
        /// call.
        /// </summary>
        private IList<vue_epreuve> _epreuves = new List<vue_epreuve>();
        /// <summary>
        /// When not null, every event list built here keeps only events whose id_epreuve_equipe
        /// equals this object's id.
        /// </summary>
        private Epreuve_Equipe _epEquipe = null;

        /// <summary>
        /// A null pers means a new competitor; present only sets the presence box in that case,
        /// since an existing record's own flag wins.
        /// </summary>
        public EditionJudoka(Judoka pers, Epreuve_Equipe ep_eq, bool present)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            //gestion Pesee
            if (DialogControleur.DC.Pesee.IsOpen())
            {
                // Shows the live scale weight with one decimal and a " KG" suffix, e.g. 72.46
                // shows as "72.5 KG"; ButValider strips that suffix before parsing.
                Binding b = new Binding("Poids");
                b.StringFormat = "{0:F1} KG";
                b.Source = DialogControleur.DC.Pesee;
                TBPoidsMes.SetBinding(TextBox.TextProperty, b);
            }

            // Default grade list for a new competitor; an existing competitor gets a narrower list
            // below.
            CBGrade.ItemsSource = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID);
            CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
            CBPays.ItemsSource = DialogControleur.DC.Pays.OrderBy(o => o.nom).ToList();

            // Teams are added to Items rather than bound through ItemsSource, because
            // CBEquipe_SelectionChanged later adds a newly created team with Items.Add, which WPF
            // refuses while ItemsSource is set.
            foreach (Equipe k in OutilsNavigation.GetListeJudoka(DialogControleur.windows_equipe).ItemsSourceEquipe)
            {
                CBEquipe.Items.Add(k);
            }

            var competitions = new List<Competition>();
            using (JudoEntities ent = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                // The list is materialised before the context is disposed, so it can still be
                // searched below for the paying flag.
                competitions = ent.Competition.ToList();
                CBCompetition.ItemsSource = competitions;
            }
            
            _epEquipe = ep_eq;
            if(ep_eq != null)
            {
                _epreuves = DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == ep_eq.id).ToList();
            } else
            {
                _epreuves = DialogControleur.DC.vepreuves.ToList();
            }
            
            CBEpreuve.ItemsSource = _epreuves;
    
            _judoka = pers;

            // Default observation; replaced by the view row's value when one is found.
            CBObservation.SelectedIndex = 0;

            if (pers != null)
            {
                //grade

                if (_judoka.ceinture >= OutilsTools.Grade1D_ID)
                {
                    CBGrade.ItemsSource = new List<Ceintures>() { DialogControleur.DC.Grades.FirstOrDefault(o => o.id == _judoka.ceinture) }; //Il peut arriver exeptionellement des cas ou le lictficateur dispose d'un grade suppérieur au management pour des cas exeptionel
                }
                else {
                    CBGrade.ItemsSource = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade1D_ID);
                }
                
                
                TBLicence.Text = _judoka.licence;
                TBNom.Text = _judoka.nom.ToUpper();
                TBPrenom.Text = OutilsTools.FormatPrenom(_judoka.prenom);
                // Changing either radio button raises its Checked handler, which runs
                // ChangeEpreuve and replaces _epreuves with a list filtered by sex, so the event
                // lookup further down searches that filtered list.
                RadioFemmes.IsChecked = _judoka.sexe;
                RadioHomme.IsChecked = !_judoka.sexe;
                // Written as day/month/year; VerifyCoherance and ButValider read it back with
                // DateTime.TryParse.
                DPnaissance.Text = _judoka.naissance.ToString("dd/MM/yyyy");
               
                
                // If no team matches the stored id, nothing is selected and VerifyCoherance will
                // refuse to save until one is chosen.
                foreach (Equipe k in CBEquipe.Items)
                {
                    if (k.id == _judoka.equipe)
                    {
                        CBEquipe.SelectedItem = k;
                    }
                }

                // IndexOf returns -1 when the belt is not in the current list, which leaves the
                // grade box empty.
                CBGrade.SelectedIndex = CBGrade.Items.IndexOf(DialogControleur.DC.Grades.OrderBy(o => o.ordre).FirstOrDefault(o => o.id == _judoka.ceinture));
                CBClub.SelectedItem = _judoka.Club;
                CBPays.SelectedItem = _judoka.Pays;

                vue_judoka vj = null;
                using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == Judoka.id);
                }
                labelStatutPaiementValue.Content = StatutPaiementEnum_Extension.ToString(StatutPaiementEnum_Extension.ByValue(pers.statutPaiement));
                CBAutoriseCombattre.IsChecked = pers.autoriseCombattre;

                // The payment controls start hidden and are shown only when the competitor's event
                // belongs to a paying competition.
                labelStatutPaiementValue.Visibility = Visibility.Collapsed;
                labelStatutPaiement.Visibility = Visibility.Collapsed;
                CBAutoriseCombattre.Visibility = Visibility.Collapsed;
                
                if (vj !=null )
                {
                    // An event outside the current list, for example one excluded by ep_eq or the
                    // sex filter, is not selected.
                    var epreuve = _epreuves.FirstOrDefault(o=>o.id==vj.idepreuve);
                    if (epreuve != null)
                    {
                        CBEpreuve.SelectedItem = epreuve;
                        CBCompetition.SelectedValue = epreuve.competition;
                        //afficher le statut
                        var comp= competitions.FirstOrDefault(o => o.id == vj.idcompet);
                        if (comp != null)
                        {
                            labelStatutPaiementValue.Visibility = comp.estPayante ? Visibility.Visible : Visibility.Collapsed;
                            labelStatutPaiement.Visibility = comp.estPayante ? Visibility.Visible : Visibility.Collapsed;
                            CBAutoriseCombattre.Visibility = comp.estPayante ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                    // The observation is stored as the combo box index.
                    CBObservation.SelectedIndex=vj.observation;
                }
                
                // The stored weight is divided by 1000 for display, e.g. 72500 shows as "72.5" (or
                // "72,5", depending on the culture).
                TBPoidsMes.Text = (_judoka.poidsMesure / 1000.0).ToString("0.0");
            }

            CBPresent.IsChecked = pers?.present ?? present;
            // Once a competitor has a licence it can no longer be edited here; new competitors and
            // those without one can type it.
            TBLicence.IsReadOnly = pers != null && !string.IsNullOrWhiteSpace(pers.licence);
        }
        
        /// <summary>
        /// Collects every failed rule into one message and shows a single alert, returning false if
        /// any rule failed. The birth date must parse, must not be before the lower bound in the
        /// code, and must be at least three years before today; a failed parse leaves dt at
        /// MinValue and is reported by the same message.
        /// </summary>
        private bool VerifyCoherance()
        {
            string mess = "";
            if (string.IsNullOrWhiteSpace(TBNom.Text))
                mess += "Le nom est obligatoire !\n";
            if (string.IsNullOrWhiteSpace(TBPrenom.Text))
                mess += "Le prénom est obligatoire !\n";
            if (string.IsNullOrWhiteSpace(DPnaissance.Text))
                mess += "La date de naissance est obligatoire !\n";
            if (CBEquipe.SelectedItem == null)
                mess += "L'équipe est obligatoire !\n";

            DateTime dt = DateTime.MinValue;

            if (!(DateTime.TryParse(DPnaissance.Text, out dt) && dt >= new DateTime(1900, 1, 1)) || dt > DateTime.Today.AddYears(-3))
            {
                mess += "Le format de date de naissance n'est pas correct !\n";
            }

            if (CBEpreuve.SelectedItem == null)
                mess += "L'épreuve est obligatoire !\n";

            if (!string.IsNullOrWhiteSpace(mess))
            {
                LogTools.Alert(mess, "Champs obligatoire", "OK"); return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing is written unless VerifyCoherance passes; all database work then runs in one
        /// context and ends with the dialog closing with a true result.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            //verifier les champ
            var ok = VerifyCoherance();
            if (!ok)
            {
                return;
            }

            //on enregistre
            using (var ent = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                DateTime dt = DateTime.MinValue;
                // The text already parsed in VerifyCoherance, so dt holds the validated birth date
                // here.
                DateTime.TryParse(DPnaissance.Text, out dt);

                // A new competitor is inserted with defaults: belt 0 when no grade is chosen, club
                // "ETR" when none is chosen, the default country when none is chosen, and team 0,
                // since the real team is passed to SetInscription below. SaveChanges runs at once
                // so the record gets the id the view lookup needs.
                if (_judoka == null)
                {
                    _judoka = new Judoka();
                    _judoka.categorie = LectureXML.GetCategorie(dt.Year);
                    _judoka.ceinture = ((Ceintures)CBGrade.SelectedItem)?.id ?? 0;
                    _judoka.club = ((Club)CBClub.SelectedItem)?.id ?? "ETR";
                    _judoka.datePesee = DateTime.Now;
                    _judoka.etat = 0;
                    _judoka.licence = TBLicence.Text;
                    _judoka.modeControle = 1;
                    _judoka.modePesee = 1;
                    _judoka.modification = true;
                    _judoka.naissance = dt.Date;
                    _judoka.nom = TBNom.Text.ToUpper();
                    _judoka.passeport = false;
                    _judoka.pays = CBPays.SelectedItem != null
                        ? (((Pays)(object)CBPays.SelectedItem).code)
                        : DialogControleur.DC.DefaultPays.code;
                    _judoka.poids = 0;
                    _judoka.poidsMesure = 0;
                    _judoka.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
                    _judoka.present = false;
                    _judoka.sexe = RadioFemmes.IsChecked.Value;
                    _judoka.remoteID = "";
                    _judoka.qualifieE0 = 0;
                    _judoka.qualifieE1 = 0;
                    _judoka.ajoute = true;
                    _judoka.equipe = 0;

                    ent.Judoka.Add(_judoka);
                    ent.SaveChanges();
                }
                else
                {
                    // An existing competitor is reloaded in this context so the field changes
                    // below are tracked and saved by SaveChanges.
                    _judoka = ent.Judoka.FirstOrDefault(o => o.id == _judoka.id);
                }

                vue_judoka vj = null;

                // chargement associer pour reecrire;
                using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {

                    // The cached view row is used when present; otherwise it is read from the
                    // database and added to the shared cache.
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _judoka.id);
                    if (vj == null)
                    {
                        vj = ent.vue_judoka.FirstOrDefault(o => o.id == _judoka.id);
                        DialogControleur.DC.vjudokas.Add(vj);
                    }
                }
                // Edits go to a clone, so the cached row stays unchanged here; the clone is what
                // SetInscription receives.
                var vj_clone = vj.Clone();

                // Each field is written only when it differs from the stored value; these changes
                // also set the modification flag, except a licence change, which does not.
                if (_judoka.nom.ToUpper() != TBNom.Text.ToUpper())
                {
                    _judoka.modification = true;
                    _judoka.nom = TBNom.Text.ToUpper();
                    vj_clone.nom = TBNom.Text.ToUpper();
                }

                if (OutilsTools.FormatPrenom(_judoka.prenom) != OutilsTools.FormatPrenom(TBPrenom.Text))
                {
                    _judoka.modification = true;
                    _judoka.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
                    vj_clone.prenom = OutilsTools.FormatPrenom(TBPrenom.Text);
                }

                if (_judoka.licence != TBLicence.Text)
                {
                    _judoka.licence = TBLicence.Text;
                    vj_clone.licence = TBLicence.Text;
                }

                if (_judoka.sexe != RadioFemmes.IsChecked)
                {
                    _judoka.modification = true;
                    _judoka.sexe = RadioFemmes.IsChecked.Value;
                    vj_clone.sexe = RadioFemmes.IsChecked.Value;
                }

                // A new birth year also recomputes the category from LectureXML.GetCategorie.
                if (_judoka.naissance.Date != dt.Date)
                {
                    _judoka.modification = true;
                    _judoka.naissance = dt.Date;
                    _judoka.categorie = LectureXML.GetCategorie(dt.Year);
                    vj_clone.naissance = dt.Date;
                    vj_clone.categorie = LectureXML.GetCategorie(dt.Year);
                }

                if (CBClub.SelectedItem != null && _judoka.club != ((Club)CBClub.SelectedItem).id)
                {
                    _judoka.modification = true;
                    _judoka.club = ((Club)CBClub.SelectedItem).id;
                    vj_clone.club = ((Club)CBClub.SelectedItem).id;
                }

                if (CBPays.SelectedItem != null && _judoka.pays != ((Pays)(object)CBPays.SelectedItem).code)
                {
                    _judoka.modification = true;
                    _judoka.pays = ((Pays)(object)CBPays.SelectedItem).code;
                    vj_clone.pays = ((Pays)(object)CBPays.SelectedItem).code;
                }

                decimal mesPoids = 0;
                // Turns the displayed weight back into a number, e.g. "72,5 KG" becomes "72.5 "
                // and parses as 72.5 with the invariant culture; a text that does not parse leaves
                // the weight at 0.
                string p = TBPoidsMes.Text.Replace(",", ".").Replace("KG", "");
                decimal.TryParse(p, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out mesPoids);

                // Without a selected grade, the competitor's current belt is kept.
                int grade = ((Ceintures)CBGrade.SelectedItem)?.id ?? _judoka.ceinture;
                bool present = CBPresent.IsChecked.Value;
                int observation = 0;
                // No selection (index -1) is stored as observation 0.
                if (CBObservation.SelectedIndex >= 0)
                {
                    observation = CBObservation.SelectedIndex;
                }
                // VerifyCoherance has already refused an empty team selection, so the cast result
                // is not null here.
                int equipe = (CBEquipe.SelectedItem as Equipe).id;
                _judoka.autoriseCombattre = CBAutoriseCombattre.IsChecked.Value;

                // Saves the field changes before the registration is written.
                ent.SaveChanges();

                // mise à jour inscription
                vue_epreuve epreuve = null;
                if (CBEpreuve.SelectedItem != null)
                {
                    epreuve = CBEpreuve.SelectedItem as vue_epreuve;
                    // The registration is built from the clone plus the grade, presence, weight,
                    // event, observation, team and birth date read from the form, and the returned
                    // record replaces _judoka.
                    _judoka = OutilsInscription.SetInscription(
                        vj_clone,
                        new OutilsInscription.SetInscriptionStruct(vj_clone)
                        {
                            grade = grade,
                            present = present,
                            poids = mesPoids,
                            epreuve = epreuve,
                            observation = observation,
                            equipe = equipe,
                            naissance = dt.Date,
                        },
                        null,
                        ent,
                        true,
                        true);

                    ent.SaveChanges();
                }
            }

            DialogResult = true;
            Close();
        }
        

        /// <summary>
        /// Copies the current scale weight with one decimal and no unit suffix.
        /// </summary>
        private void ButPoids_Click_1(object sender, RoutedEventArgs e)
        {
            TBPoidsMes.Text = DialogControleur.DC.Pesee.Poids.ToString("0.0");
        }

        /// <summary>
        /// Rebuilds the event list from the selected sex and competition. The null check lets it
        /// run from handlers raised before the event box exists.
        /// </summary>
        private void ChangeEpreuve()
        {
            if (CBEpreuve == null)
                return;

            
            Competition competition = null;
            if (CBCompetition.SelectedItem != null)
            {
                competition = (Competition) CBCompetition.SelectedItem;
            }

            var competition_id = (CBCompetition.SelectedItem as Competition)?.id ?? 0;
            // Female is sex code 1, male 0, matching the sexe field of the events.
            var sexe = RadioFemmes.IsChecked.Value ? 1 : 0;

            // The events are filtered by the selected sex and, when a competition is chosen, by
            // that competition. Any ep_eq filter given to the constructor is kept.
            _epreuves = DialogControleur.DC.vepreuves.Where(o => o.sexe == sexe && (_epEquipe == null || o.id_epreuve_equipe == _epEquipe.id)).ToList();
            if (competition_id != 0)
            {
                _epreuves = _epreuves.Where(o => o.competition == competition_id).ToList();
            }
            CBEpreuve.ItemsSource = _epreuves;


            //afficher le statut
            if (competition != null)
            {
                labelStatutPaiement.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed;
                labelStatutPaiementValue.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed;
                CBAutoriseCombattre.Visibility = competition.estPayante ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Each sex handler clears the other radio button before refiltering the events.
        /// </summary>
        private void RadioFemmes_Checked(object sender, RoutedEventArgs e)
        {

            if (RadioHomme != null)
                RadioHomme.IsChecked = false;

            ChangeEpreuve();
        }

        private void RadioHomme_Checked(object sender, RoutedEventArgs e)
        {
            if (RadioFemmes != null)
                RadioFemmes.IsChecked = false;

            ChangeEpreuve();
        }

        private void CBCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeEpreuve();
        }

        private void ButAddClub_Click(object sender, RoutedEventArgs e)
        {

            // acceder à l'edition des clubs
            EditionClubs edit = new EditionClubs();
            // The club editor is modal, so its Club property is read only after it closes.
            edit.ShowDialog();

            //après retour si un objet club existe l'integré
            if (edit.Club != null)
            {
                // The combo list is reloaded from DC.Clubs, so the new club can be reselected by id.
                CBClub.ItemsSource = DialogControleur.DC.Clubs.OrderBy(o => o.nom).ToList();
                CBClub.SelectedItem = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == edit.Club.id);
            }

        }

        private void CBEquipe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var t = CBEquipe.SelectedItem as Equipe;
            if (t == null)
                return;

            // A team with a negative id is an entry for creating a new team. It opens the team
            // editor, and if that editor is cancelled, the previous selection is restored.
            if (t.id < 0)
            {
                //creation nom nom nomequipe;
                vue_judoka vj = null;
                using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
                {
                    // With no edited competitor, _judoka is null here and no view row is looked up.
                    vj = _judoka == null ? null : DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _judoka.id);
                }

                // The team editor receives the current competitor's view row, which is null for a
                // new competitor.
                EditEquipe editEquipe = new EditEquipe(null, vj);
                editEquipe.ShowDialog();
                if (editEquipe.DialogResult != null && editEquipe.DialogResult.Value)
                {
                    t = editEquipe.equipe;
                    // The new team is added to Items, which is allowed because the list was filled
                    // item by item in the constructor.
                    CBEquipe.Items.Add(t);
                    CBEquipe.SelectedItem = t;
                }
                else
                {
                    // Restoring the previous item raises this handler again; that item is the
                    // earlier selection, or null, which returns at once.
                    CBEquipe.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                }
            }
        }
    }
}
