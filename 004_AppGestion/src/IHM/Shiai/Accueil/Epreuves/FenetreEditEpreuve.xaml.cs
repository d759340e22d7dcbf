/*
 * Dialog that creates or edits competition events (Epreuve) in the JudoEntities context it is
 * given. One constructor prepares a blank form from a default age category, sex and competition.
 * The other loads an existing event into the form. Both fill the belt, age and competition lists
 * first. Choosing an age category copies its birth years and reloads the men's and women's
 * weight-category grids for the selected competition's discipline. On save, either one event is
 * written from the single-event fields or, when CheckMorph is checked, one new event per weight
 * category selected in each grid; the context is then saved and the shared event list in
 * DialogControleur.DC is rebuilt.
 */
using AppGestion.Controles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tools;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Shiai.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour FenetreEditEpreuve.xaml
    /// </summary>
    public partial class FenetreEditEpreuve : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Fiche à éditer
        /// </summary>
        private noyau.model.Epreuve _epreuve = null;
        public noyau.model.Epreuve Epreuve
        {
            get
            {
                return _epreuve;
            }
            set
            {
                // Setting an event with a different id, or null on either side, replaces the field
                // and rebuilds the form. Setting the same id again keeps the current form and its
                // input.
                if (_epreuve == null || value == null || _epreuve.id != value.id)
                {
                    _epreuve = value;
                    InitWindow(value);
                }
            }
        }
        /// <summary>
        /// Entity context passed in by the caller, used to read competitions and weight categories
        /// and for every write; nothing here creates or disposes it.
        /// </summary>
        private noyau.model.JudoEntities dc = null;

        /// <summary>
        /// Opens the window in creation mode with the given age category (null picks the first
        /// one), sex and competition preselected.
        /// </summary>
        public FenetreEditEpreuve(noyau.model.CategorieAge cateAge, int sexe, int competition, noyau.model.JudoEntities DC)
        {

            InitializeComponent();

            // Pour les fenêtres modale
            OutilsTools.ShowInTaskbar(this);

            this.dc = DC;
            InitWindow(cateAge, sexe, competition);
        }

        public FenetreEditEpreuve(noyau.model.Epreuve epreuve, noyau.model.JudoEntities DC)
        {
            InitializeComponent();

            // Pour les fenêtres modale
            OutilsTools.ShowInTaskbar(this);

            this.dc = DC;
            // Set before InitWindow because that method reads the field, not its argument.
            _epreuve = epreuve;
            InitWindow(epreuve);
        }

        private void InitDataSource()
        {

            // Belts are taken with ids below Grade7D_ID, ordered by ordre. The same list backs
            // both belt combos, so the ids read at save time come from one source.
            IList<noyau.model.Ceintures> listeCein = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList<noyau.model.Ceintures>();
            List<noyau.model.CategorieAge> listeCategorieAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList<noyau.model.CategorieAge>();

            TBCeintureMin.ItemsSource = listeCein;
            TBCeintureMax.ItemsSource = listeCein;
            ComboAge.ItemsSource = listeCategorieAge;
            // Hooked here so that ChargePoids runs whenever the age index is set by the Init
            // methods as well as by the user.
            ComboAge.SelectionChanged += ComboAge_SelectionChanged;
            CBCompetition.ItemsSource = dc.Competition.ToList();
            // The first competition is preselected until the Init methods choose one.
            CBCompetition.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the form from _epreuve; when it is null only the lists are loaded.
        /// </summary>
        private void InitWindow(noyau.model.Epreuve epreuve)
        {
            InitDataSource();
            
            if (_epreuve != null)
            {
                // Re-read with the same filters and order as InitDataSource, so the indexes found
                // here match the combo items.
                IList<noyau.model.Ceintures> listeCein = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList<noyau.model.Ceintures>();
                List<noyau.model.CategorieAge> listeCategorieAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList<noyau.model.CategorieAge>();

                // Editing changes one event, so the multi-category mode is switched off and
                // locked.
                CheckMorph.IsChecked = false;
                CheckMorph.IsEnabled = false;

                InitCatePoids();

                // The competition is selected before the age category so that ChargePoids, run by
                // the age change, loads weight categories for this event's competition.
                CBCompetition.SelectedValue = _epreuve.competition;
                Header = "Modifier une épreuve";

                // IndexOf on the FirstOrDefault result gives -1 when the stored id is not in the
                // list, which leaves the combo empty; e.g. a belt id at or above Grade7D_ID is
                // filtered out and so shows no selection.
                ComboAge.SelectedIndex = listeCategorieAge.IndexOf(listeCategorieAge.FirstOrDefault(o => o.id == _epreuve.categorieAge));
                TBCeintureMin.SelectedIndex = listeCein.IndexOf(listeCein.FirstOrDefault(o => o.id == _epreuve.ceintureMin));
                TBCeintureMax.SelectedIndex = listeCein.IndexOf(listeCein.FirstOrDefault(o => o.id == _epreuve.ceintureMax));

                // Called directly too, since setting an index equal to the current one raises no
                // selection change.
                ChargePoids();

                // A sex value matching neither enum member leaves both radios as they were.
                if (_epreuve.sexe == (int)global::Tools.Enum.Sexe.MASCULIN)
                {
                    RadioFemmes.IsChecked = false;
                    RadioHomme.IsChecked = true;
                }

                if (_epreuve.sexe == (int)global::Tools.Enum.Sexe.FEMININ)
                {
                    RadioFemmes.IsChecked = true;
                    RadioHomme.IsChecked = false;
                }

                TextBoxMin.Text = _epreuve.poidsMin.ToString();
                TextBoxMax.Text = _epreuve.poidsMax.ToString();

                // Written after ChargePoids, which fills these boxes with the age category's
                // years, so the event's own years win.
                TBAnneeMax.Text = _epreuve.anneeMax.ToString();
                TBAnneeMin.Text = _epreuve.anneeMin.ToString();

                TextBoxNom.Text = _epreuve.nom.ToString();
            }

        }

        /// <summary>
        /// Resets the form for a new event: single-event layout, no belt limits, and the given age
        /// category, or the first one when null; ChargePoids then loads its years and weight grids.
        /// </summary>
        private void InitCateAge(noyau.model.CategorieAge cateAge)
        {
            IList<noyau.model.Ceintures> listeCein = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList<noyau.model.Ceintures>();
            List<noyau.model.CategorieAge> listeCategorieAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList<noyau.model.CategorieAge>();

            if (cateAge == null)
            {
                CheckMorph.IsChecked = false;
                InitCatePoids();
                Header = "Nouvelle épreuve";
                ComboAge.SelectedIndex = 0;
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;
                ChargePoids();

            }

            else
            if (cateAge != null)
            {
                CheckMorph.IsChecked = false;
                InitCatePoids();
                Header = "Nouvelle épreuve";
                // Gives -1 when the category is not in the ordered list, leaving no age selected
                // and ChargePoids with nothing to load.
                ComboAge.SelectedIndex = listeCategorieAge.IndexOf(listeCategorieAge.FirstOrDefault(o => o.id == cateAge.id));
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;
                ChargePoids();
            }

        }

        /// <summary>
        /// Same radio mapping as edit mode; any other value changes nothing.
        /// </summary>
        private void InitSexe(int sexe)
        {
            if (sexe == (int)global::Tools.Enum.Sexe.MASCULIN)
            {
                RadioFemmes.IsChecked = false;
                RadioHomme.IsChecked = true;
            }

            if (sexe == (int)global::Tools.Enum.Sexe.FEMININ)
            {
                RadioFemmes.IsChecked = true;
                RadioHomme.IsChecked = false;
            }
        }

        private void InitCompetition(int competition)
        {
            CBCompetition.SelectedValue = competition;
        }

        /// <summary>
        /// Creation-mode setup; unlike edit mode, the multi-category check stays enabled.
        /// </summary>
        private void InitWindow(noyau.model.CategorieAge cateAge,int sexe,int competition)
        {
            // On affiche les grades
            InitDataSource();

            // An exception here is only logged; the window still opens with whatever was already
            // set.
            try
            {
                CheckMorph.IsEnabled = true;
                // Competition is chosen before the age category so that ChargePoids reads the
                // right discipline.
                InitCompetition(competition);
                InitCateAge(cateAge);
                InitSexe(sexe);

            }
            catch (Exception ex)
            {
                // Log d'erreur
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }

        private void ComboAge_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Errors while reloading are logged without any message to the user.
                ChargePoids();
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// Copies the selected age category's birth-year bounds into the year boxes and reloads
        /// both weight grids; with no age category selected nothing changes.
        /// </summary>
        private void ChargePoids()
        {
            if (ComboAge != null)
            {
                noyau.model.CategorieAge chAge = (noyau.model.CategorieAge)ComboAge.SelectedItem;

                if (chAge != null)
                {
                    TBAnneeMin.Text = chAge.anneeMin.ToString();
                    TBAnneeMax.Text = chAge.anneeMax.ToString();

                    // decipline par défaut
                    CompetitionDisciplineEnum enumDiscipline = CompetitionDisciplineEnum.KATA_SHOZEI;
                    // Without a selected competition, or one not found in dc, the defaults stay:
                    // KATA_SHOZEI discipline, not shiai, not para.
                    noyau.model.Competition compet = CBCompetition.SelectedItem as noyau.model.Competition;
                    bool estShiai = false;
                    bool estPara = false;

                    if (compet != null)
                    {
                        // The competition is read again from dc by id to take its discipline,
                        // shiai and para flags.
                        noyau.model.Competition competFound = dc.Competition.FirstOrDefault(o => o.id == compet.id);
                        if (competFound != null)
                        {
                            enumDiscipline = competFound.discipline.ByString2();
                            estShiai = competFound.IsShiai();
                            estPara = competFound.EstPara;
                        }
                    }

                    // First argument 0 fills the men's grid and 1 the women's; entries whose id is
                    // 0 are left out of both.
                    GridHomme.ItemsSource = noyau.model.CategoriePoids.ListeCate(0, chAge.id, false, estShiai, estPara, enumDiscipline.ToString2(), dc).Where(o => o.id != 0);

                    GridFemme.ItemsSource = noyau.model.CategoriePoids.ListeCate(1, chAge.id, false, estShiai, estPara, enumDiscipline.ToString2(), dc).Where(o => o.id != 0);
                }
            }
        }

        /// <summary>
        /// On success the context is saved, the competition update and event-list refresh run, and
        /// the window closes.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pas de catégorie de poids
                int poidsMin = 0;
                // An empty or non-numeric weight gives 0, which both the generated name and the
                // stored bounds then use.
                int.TryParse(TextBoxMin.Text, out poidsMin);
                int poidsMax = 0;
                int.TryParse(TextBoxMax.Text, out poidsMax);

                noyau.model.Competition competition = CBCompetition.SelectedItem as noyau.model.Competition;

                // Unchecked means single-event mode, used for both creating and editing.
                if (!CheckMorph.IsChecked.Value)
                {


                    noyau.model.Epreuve epreuve = null;

                    // In edit mode the event is loaded from dc by id and changed in place;
                    // otherwise a new one with remoteID "0" is added to dc.
                    if (_epreuve != null)
                    {
                        epreuve = dc.Epreuve.FirstOrDefault(o => o.id == _epreuve.id);
                    }
                    else
                    {
                        epreuve = new noyau.model.Epreuve();
                        epreuve.remoteID = "0";
                        dc.Epreuve.Add(epreuve);
                    }

                    // With no age category selected, categ is null and the next uses of it throw
                    // into the catch.
                    noyau.model.CategorieAge categ = (noyau.model.CategorieAge)ComboAge.SelectedItem;
                    if (!string.IsNullOrWhiteSpace(TextBoxNom.Text))
                    {
                        epreuve.nom = TextBoxNom.Text;
                    }
                    else
                    {
                        // Generated name example: category "Cadets", men, min 60 and max 0 gives
                        // "Cadets H + 60 kg"; with max 66 it gives "Cadets H - 66 kg".
                        epreuve.nom = categ.nom + " " + (RadioHomme.IsChecked.Value ? "H" : "F") + " " + (poidsMax == 0 ? "+ " : "- ") + (poidsMax == 0 ? poidsMin : poidsMax) + " kg";
                    }
                    int anneeMax = categ.anneeMax;
                    // TryParse writes 0 when the text does not parse, so the category default is
                    // assigned again in that case.
                    if (!int.TryParse(TBAnneeMax.Text, out anneeMax)) anneeMax = categ.anneeMax;
                    epreuve.anneeMax = anneeMax;
                    int anneeMin = categ.anneeMin;
                    if (!int.TryParse(TBAnneeMin.Text, out anneeMin)) anneeMin = categ.anneeMin;
                    epreuve.anneeMin = anneeMin;
                    epreuve.categorieAge = categ.id;
                    // Single-event mode stores no weight category, only the typed bounds.
                    epreuve.categoriePoids = 0;
                    // No belt selected stores 0 for that bound.
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    // Start and end are both set to the current time.
                    epreuve.debut = System.DateTime.Now;

                    epreuve.fin = System.DateTime.Now;

                    epreuve.poidsMax = poidsMax;
                    epreuve.poidsMin = poidsMin;
                    epreuve.sexe = RadioHomme.IsChecked.Value ? (int)global::Tools.Enum.Sexe.MASCULIN : (int)global::Tools.Enum.Sexe.FEMININ;
                    // competition is dereferenced without a check, so saving with no competition
                    // selected throws; the catch shows the error and the window stays open.
                    epreuve.competition = competition.id;
                    // Saved before updateCompetition and the list refresh so that both see the new
                    // or changed event.
                    dc.SaveChanges();

                    // update compétition épreuve pour sortie Web
                    DialogControleur.DC.updateCompetition();

                    _epreuve = epreuve;
                    // The shared event list is rebuilt from vue_epreuve, sexe descending then nom,
                    // so that other views show the change.
                    DialogControleur.DC.vepreuves = new System.Collections.ObjectModel.ObservableCollection<noyau.model.vue_epreuve>(dc.vue_epreuve.OrderByDescending(o => o.sexe).ThenBy(o => o.nom).ToList<noyau.model.vue_epreuve>());
                    DialogResult = true;
                    Close();
                    return;
                }


                int anneeMaxMorph = int.Parse(TBAnneeMax.Text);
                int anneeMinMorph = int.Parse(TBAnneeMin.Text);

                // Each selected men's weight category becomes one new men's event, named from the
                // age category and the weight category and taking that category's weight bounds.
                // Belts and years are shared by all of them.
                foreach (noyau.model.CategoriePoids item in GridHomme.SelectedItems)
                {

                    noyau.model.Epreuve epreuve = new noyau.model.Epreuve();
                    // With no competition selected, this throws on the first selected item. With
                    // nothing selected in either grid, no event is added, yet the save still
                    // completes and the window closes.
                    epreuve.competition = competition.id;
                    epreuve.remoteID = "0";
                    dc.Epreuve.Add(epreuve);

                    noyau.model.CategorieAge categ = (noyau.model.CategorieAge)ComboAge.SelectedItem;
                    epreuve.nom = categ.nom + " H " + item.nom;
                    // The years are parsed before the loops, so an empty or non-numeric year
                    // throws before any event is added to dc.
                    epreuve.anneeMax = anneeMaxMorph;
                    epreuve.anneeMin = anneeMinMorph;
                    epreuve.categorieAge = categ.id;
                    epreuve.categoriePoids = item.id;
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    epreuve.debut = System.DateTime.Now;

                    epreuve.fin = System.DateTime.Now;

                    epreuve.poidsMax = item.poidsMax;
                    epreuve.poidsMin = item.poidsMin;
                    epreuve.sexe = (int)global::Tools.Enum.Sexe.MASCULIN;





                }

                // Same as the men's loop, with " F " in the name and the feminine sex.
                foreach (noyau.model.CategoriePoids item in GridFemme.SelectedItems)
                {

                    noyau.model.Epreuve epreuve = new noyau.model.Epreuve();
                    epreuve.competition = competition.id;
                    epreuve.remoteID = "0";
                    dc.Epreuve.Add(epreuve);

                    noyau.model.CategorieAge categ = (noyau.model.CategorieAge)ComboAge.SelectedItem;
                    epreuve.nom = categ.nom + " F " + item.nom;
                    epreuve.anneeMax = anneeMaxMorph;
                    epreuve.anneeMin = anneeMinMorph;
                    epreuve.categorieAge = categ.id;
                    epreuve.categoriePoids = item.id;
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((noyau.model.Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    epreuve.debut = System.DateTime.Now;

                    epreuve.fin = System.DateTime.Now;

                    epreuve.poidsMax = item.poidsMax;
                    epreuve.poidsMin = item.poidsMin;
                    epreuve.sexe = (int)global::Tools.Enum.Sexe.FEMININ;




                }

                // One SaveChanges writes all the events created by both loops together.
                dc.SaveChanges();

                // update compétition épreuve pour sortie Web
                DialogControleur.DC.updateCompetition();



                DialogControleur.DC.vepreuves = new System.Collections.ObjectModel.ObservableCollection<noyau.model.vue_epreuve>(dc.vue_epreuve.OrderByDescending(o => o.sexe).ThenBy(o => o.nom).ToList<noyau.model.vue_epreuve>());

                // In this branch, Close is left to the finally block.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
                // The events added before the failure leave the context, so a new try does not
                // save them twice.
                foreach (var entree in dc.ChangeTracker.Entries().Where(o => o.State == System.Data.Entity.EntityState.Added).ToList())
                    entree.State = System.Data.Entity.EntityState.Detached;
                // The exception message is shown to the user after it is logged.
                LogTools.Alert(ex.Message, "Erreur", "OK");
            }
            finally
            {
                // The window closes only when the save completed, DialogResult then being true;
                // after a failure it stays open with the input kept.
                if (DialogResult == true) this.Close();
            }
        }

        /// <summary>
        /// Switches the layout. Checked shows both weight grids and hides the sex radios, weight
        /// boxes, PanelMorh and the name; unchecked does the reverse. Only visibility changes, and
        /// the values stay.
        /// </summary>
        private void InitCatePoids()
        {
            if (CheckMorph.IsChecked.Value)
            {
                PanelFemme.Visibility = System.Windows.Visibility.Visible;
                PanelHomme.Visibility = System.Windows.Visibility.Visible;

                RadioFemmes.Visibility = System.Windows.Visibility.Collapsed;
                RadioHomme.Visibility = System.Windows.Visibility.Collapsed;

                LabelMin.Visibility = System.Windows.Visibility.Collapsed;
                LabelMax.Visibility = System.Windows.Visibility.Collapsed;

                TextBoxMin.Visibility = System.Windows.Visibility.Collapsed;
                TextBoxMax.Visibility = System.Windows.Visibility.Collapsed;
                PanelMorh.Visibility = System.Windows.Visibility.Collapsed;
                TextBoxNom.Visibility = System.Windows.Visibility.Collapsed;
                LabelNom.Visibility = System.Windows.Visibility.Collapsed;

            }
            else
            {
                PanelFemme.Visibility = System.Windows.Visibility.Collapsed;
                PanelHomme.Visibility = System.Windows.Visibility.Collapsed;

                RadioFemmes.Visibility = System.Windows.Visibility.Visible;
                RadioHomme.Visibility = System.Windows.Visibility.Visible;
                LabelMin.Visibility = System.Windows.Visibility.Visible;
                LabelMax.Visibility = System.Windows.Visibility.Visible;

                TextBoxMin.Visibility = System.Windows.Visibility.Visible;
                TextBoxMax.Visibility = System.Windows.Visibility.Visible;
                PanelMorh.Visibility = System.Windows.Visibility.Visible;
                TextBoxNom.Visibility = System.Windows.Visibility.Visible;
                LabelNom.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            // Re-applies the layout from the checkbox's current state.
            InitCatePoids();
        }
    }
}
