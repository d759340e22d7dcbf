/*
 * Creates or edits Epreuve records for a competition in a dialog. With CheckMorph unchecked, it
 * saves one record built from the name, weight, year and belt fields. With CheckMorph checked, it
 * adds one record for each weight category row selected in the men's and women's grids. Both
 * constructors keep the given JudoEntities context, fill the combos through InitDataSource and
 * preset the fields, either from an existing record or from an age category, sex and competition.
 * Choosing an age category runs ChargePoids, which refills the year boxes and both weight grids
 * according to the selected competition. Saving writes through the kept context, refreshes the
 * lists held by DialogControleur.DC and closes the dialog.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Accueil.Epreuves
{
    /// <summary>
    /// Interaction logic for FenetreEditEpreuve.xaml
    /// </summary>
    public partial class FenetreEditEpreuve : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Record being edited; null while creating. After a single-record save it holds the saved
        /// entity.
        /// </summary>
        private Epreuve _epreuve = null;
        public Epreuve Epreuve
        {
            get
            {
                return _epreuve;
            }
            set
            {
                // The window is rebuilt only when nothing is loaded yet or the id changes, so
                // assigning the same record again keeps whatever the user has typed.
                if (_epreuve == null || _epreuve.id != value.id)
                {
                    _epreuve = value;
                    InitWindow(value);
                }

            }
        }
        /// <summary>
        /// Context used to read competitions and to save. The grade, age and weight lists come from
        /// DialogControleur.DC instead, so both constructors must set this before InitWindow reads
        /// dc.Competition.
        /// </summary>
        JudoEntities dc = null;
        public FenetreEditEpreuve(CategorieAge cateAge, int sexe, int competition, JudoEntities DC)
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
            dc = DC;
            InitWindow(cateAge, sexe, competition);
        }

        public FenetreEditEpreuve(Epreuve epreuve, JudoEntities DC)
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
            dc = DC;
            // The field is set directly rather than through the property, so InitWindow runs once
            // here.
            _epreuve = epreuve;
            InitWindow(epreuve);
        }



        private void InitDataSource()
        {

            // Both belt combos share one list, filtered by id below Grade7D_ID and sorted by
            // ordre.
            IList<Ceintures> listeG = DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID)
                .OrderBy(o => o.ordre).ToList();
            List<CategorieAge> cateAges = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();
            TBCeintureMin.ItemsSource = listeG;
            TBCeintureMax.ItemsSource = listeG;
            ComboAge.ItemsSource = cateAges;
            // The handler is attached after ItemsSource is set, so only later selections of an age
            // category refill the weight grids.
            ComboAge.SelectionChanged += ComboAge_SelectionChanged;
            CBCompetition.ItemsSource = dc.Competition.ToList();
            // A default competition is selected so that ChargePoids always finds one; the init
            // methods replace it afterwards.
            CBCompetition.SelectedIndex = 0;
        }
        private void InitWindow(Epreuve epreuve)
        {
            InitDataSource();

            if (_epreuve != null)
            {
                // The same lists are rebuilt here only to turn stored ids into combo indexes.
                // IndexOf of a FirstOrDefault miss is -1, which clears the selection.
                IList<Ceintures> listeG = DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID)
                    .OrderBy(o => o.ordre).ToList();
                List<CategorieAge> cateAges = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();
                CheckMorph.IsChecked = false;
                // Editing is limited to one record, so batch creation is switched off.
                CheckMorph.IsEnabled = false;
                InitCatePoids();
                // The competition is chosen before the age category so the weight grids match it.
                CBCompetition.SelectedValue = _epreuve.competition;
                Header = "Modifier une épreuve";
                ComboAge.SelectedIndex = cateAges.IndexOf(cateAges.FirstOrDefault(o => o.id == _epreuve.categorieAge));
                TBCeintureMin.SelectedIndex = listeG.IndexOf(listeG.FirstOrDefault(o => o.id == _epreuve.ceintureMin));
                TBCeintureMax.SelectedIndex = listeG.IndexOf(listeG.FirstOrDefault(o => o.id == _epreuve.ceintureMax));

                ChargePoids();
                // Sex 0 checks the men's radio and 1 the women's; any other value leaves both
                // radios as they are.
                if (_epreuve.sexe == 0)
                {
                    RadioFemmes.IsChecked = false;
                    RadioHomme.IsChecked = true;

                }
                if (_epreuve.sexe == 1)
                {
                    RadioFemmes.IsChecked = true;
                    RadioHomme.IsChecked = false;
                }
                TextBoxMin.Text = _epreuve.poidsMin.ToString();
                TextBoxMax.Text = _epreuve.poidsMax.ToString();

                TBAnneeMax.Text = _epreuve.anneeMax.ToString();
                TBAnneeMin.Text = _epreuve.anneeMin.ToString();
                TextBoxNom.Text = _epreuve.nom.ToString();

            }
        }
        private void InitCateAge(CategorieAge cateAge)
        {
            IList<Ceintures> listeG = DialogControleur.DC.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade7D_ID)
                .OrderBy(o => o.ordre).ToList();
            List<CategorieAge> cateAges = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();
            // Both branches differ only in the age index. A null category selects the first entry
            // in ordre order, and both belt combos start empty.
            if (cateAge == null)
            {
                CheckMorph.IsChecked = false;
                InitCatePoids();
                Header = "Nouvelle épreuve";
                ComboAge.SelectedIndex = 0;
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;
                // Called explicitly because SelectionChanged does not fire when the index is
                // unchanged, for example when index 0 was already selected.
                ChargePoids();



            }
            else
            if (cateAge != null)
            {
                CheckMorph.IsChecked = false;
                InitCatePoids();
                Header = "Nouvelle épreuve";
                ComboAge.SelectedIndex = cateAges.IndexOf(cateAges.FirstOrDefault(o => o.id == cateAge.id));
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;
                ChargePoids();


            }

        }

        private void InitSexe(int sexe)
        {
            if (sexe == 0)
            {
                RadioFemmes.IsChecked = false;
                RadioHomme.IsChecked = true;
            }
            if (sexe == 1)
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
        /// Competition is selected first, so ChargePoids, run by the age selection, lists the
        /// weights of the requested competition.
        /// </summary>
        private void InitWindow(CategorieAge cateAge, int sexe, int competition)
        {
            InitDataSource();

            try
            {
                // New records may be created in batch, unlike edits.
                CheckMorph.IsEnabled = true;
                InitCompetition(competition);
                InitCateAge(cateAge);
                // Any exception during presetting is logged and the window still opens with
                // whatever was filled.
                InitSexe(sexe);

            }
            catch (Exception ex)
            {

                global::Tools.Outils.LogTools.Log(ex);
            }

        }



        private void ComboAge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ChargePoids();

            }
            catch (Exception exce)
            {

                global::Tools.Outils.LogTools.Log(exce);
            }
        }

        private void ChargePoids()
        {
            // Guards calls made before the combo exists.
            if (ComboAge != null)
            {
                CategorieAge catAge = (CategorieAge)ComboAge.SelectedItem;
                if (catAge != null)
                {

                    // The year boxes always take the selected category's years, which overwrites
                    // any typed value.
                    TBAnneeMin.Text = catAge.anneeMin.ToString();
                    TBAnneeMax.Text = catAge.anneeMax.ToString();
                    // INITIAL is used when no competition is selected or the selected id is not
                    // found in dc.
                    var discipline = global::Tools.Enum.CompetitionDisciplineEnum.INITIAL;

                    Competition compet = CBCompetition.SelectedItem as Competition;
                    bool _isShiai = false;
                    bool _isPara = false;
                    if (compet!=null)
                    {
                        // The competition is read again through dc by id so that its discipline,
                        // shiai and para flags come from the context used for saving.
                        var icompet = dc.Competition.FirstOrDefault(o => o.id == compet.id);
                        if (icompet != null)
                        {
                            discipline = icompet.discipline.ByString2();
                            _isShiai = icompet.IsShiai();
                            _isPara = icompet.EstPara;
                        }

                    }



                    // Rows with id 0 are left out of both grids. The first argument is the sex: 0
                    // for men, 1 for women.
                    GridHomme.ItemsSource = CategoriePoids.ListeCate(0, catAge.id, false, _isShiai, _isPara, discipline.ToString2(), dc).Where(o => o.id != 0);
                    GridFemme.ItemsSource = CategoriePoids.ListeCate(1, catAge.id, false, _isShiai, _isPara, discipline.ToString2(), dc).Where(o => o.id != 0);

                }
            }
        }

        /// <summary>
        /// Two modes: unchecked saves one event, new or edited; checked creates one event per
        /// selected weight row. The dialog closes once saved; an exception is logged and shown,
        /// and the dialog stays open with DialogResult unset.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                int POIDS_MIN = 0;
                int POIDS_MAX = 0;

                // A box that does not parse leaves 0.
                int.TryParse(TextBoxMin.Text, out POIDS_MIN);
                int.TryParse(TextBoxMax.Text, out POIDS_MAX);
                Competition compet = CBCompetition.SelectedItem as Competition;
                // Single-record mode.
                if (CheckMorph.IsChecked == false)
                {

                    Epreuve epreuve = null;
                    if (_epreuve != null)
                    {
                        // Editing reloads the record by id through dc, so the changes below are
                        // tracked by the context that saves them.
                        epreuve = dc.Epreuve.FirstOrDefault(o => o.id == _epreuve.id);

                    }
                    else
                    {
                        epreuve = new Epreuve
                        {
                            remoteID = "0"
                        };

                        dc.Epreuve.Add(epreuve);
                    }
                    CategorieAge catAge = (CategorieAge)ComboAge.SelectedItem;
                    if (!String.IsNullOrWhiteSpace(TextBoxNom.Text))
                    {
                        epreuve.nom = TextBoxNom.Text;
                    }
                    else
                    {
                        // Default name when the name box is blank, for example "Cadets H - 73 kg"
                        // for max 73. When max is 0 the name uses min instead, for example "Cadets
                        // H + 90 kg" for min 90.
                        epreuve.nom = catAge.nom + " " + (RadioHomme.IsChecked == true ? "H" : "F") + " " + ((POIDS_MAX == 0) ? "+ " : "- ") + ((POIDS_MAX == 0) ? POIDS_MIN : POIDS_MAX).ToString() + " kg";
                    }
                    // The age category's years are kept if the text box does not parse, because
                    // TryParse assigns 0 on failure; they are then assigned again.
                    int anneeMax = catAge.anneeMax;
                    if (!int.TryParse(TBAnneeMax.Text, out anneeMax)) anneeMax = catAge.anneeMax;
                    epreuve.anneeMax = anneeMax;
                    int annemin = catAge.anneeMin;
                    if (!int.TryParse(TBAnneeMin.Text, out annemin)) annemin = catAge.anneeMin;
                    epreuve.anneeMin = annemin;
                    epreuve.categorieAge = catAge.id;

                    List<CategoriePoids> poids = DialogControleur.DC.catePoids.Where(o => o.categorieAge == catAge.id).ToList();
                    // An edited record keeps its weight category. Otherwise the category is
                    // guessed from the name when it is still 0.
                    epreuve.categoriePoids = 0;
                    if (_epreuve!=null)
                    {
                        epreuve.categoriePoids = _epreuve.categoriePoids;
                    }
                   
                    if (epreuve.categoriePoids == 0)
                    {
                        // Takes the first run of two or three digits in the name, with a sign only
                        // if the sign touches the digits. In "Cadets H - 73 kg" the space leaves
                        // just "73". A minus sign is then prepended, giving "-73", which is looked
                        // up among the category's CategoriePoids names. With no match the category
                        // stays 0.
                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[+|-]??[0-9]{2,3}");
                        if (reg.IsMatch(epreuve.nom))
                        {
                            string poidsS = reg.Match(epreuve.nom).Value;
                            poidsS = (((poidsS.Contains("-") || poidsS.Contains("+")) ? "" : "-")) + poidsS;
                            CategoriePoids tmp = poids.FirstOrDefault(o => o.nom == poidsS);
                            if (tmp != null)
                            {
                                epreuve.categoriePoids = tmp.id;
                            }
                        }

                    }
                    // An empty belt selection is stored as id 0.
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    epreuve.debut = DateTime.Now;
                    epreuve.fin = DateTime.Now;


                    epreuve.poidsMax = POIDS_MAX;
                    epreuve.poidsMin = POIDS_MIN;
                    // Men are 0; any other state of the radios saves 1.
                    epreuve.sexe = (RadioHomme.IsChecked == true) ? 0 : 1;
                    // A null competition throws here, before SaveChanges; the catch block reports
                    // it.
                    epreuve.competition= compet.id;

                    dc.SaveChanges();
                    DialogControleur.DC.updateCompetition();
                    // From now on the property setter compares ids with the saved record.
                    _epreuve = epreuve;
                    // The shared event list is rebuilt from the database view, sorted by sex
                    // descending (women first), then by anneeMin descending, then by poidsMin and
                    // poidsMax.
                    DialogControleur.DC.vepreuves = new System.Collections.ObjectModel.ObservableCollection<vue_epreuve>(dc.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList());

                    this.DialogResult = true;
                    Close();
                    return;
                }



                // Creation by weight categories: names, weights and category come from each
                // selected row; the years must parse here, before any event is added to dc,
                // otherwise int.Parse throws, nothing is saved and the dialog stays open.
                int anneeMaxPoids = int.Parse(TBAnneeMax.Text);
                // Both years are parsed once and shared by every record created below.
                int anneeMinPoids = int.Parse(TBAnneeMin.Text);
                // One men's record per selected row, named after the age category and the row's
                // name. It takes the row's weights and id.
                foreach (CategoriePoids itemG in GridHomme.SelectedItems)
                {


                    Epreuve epreuve = new Epreuve
                    {
                        competition = compet.id,
                        remoteID = "0"
                    };
                    // Added before its fields are set, so a failure later in the loop leaves it in
                    // the context until the catch block detaches it.
                    dc.Epreuve.Add(epreuve);
                    CategorieAge catAge = (CategorieAge)ComboAge.SelectedItem;

                    epreuve.nom = catAge.nom + " H " + itemG.nom;
                    epreuve.anneeMax = anneeMaxPoids;
                    epreuve.anneeMin = anneeMinPoids;
                    epreuve.categorieAge = catAge.id;
                    epreuve.categoriePoids = itemG.id;
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    epreuve.debut = DateTime.Now;
                    epreuve.fin = DateTime.Now;


                    epreuve.poidsMax = itemG.poidsMax;
                    epreuve.poidsMin = itemG.poidsMin;
                    epreuve.sexe = 0;


                }

                // Same as the men's loop, for the women's grid with sex 1.
                foreach (CategoriePoids itemF in GridFemme.SelectedItems)
                {


                    Epreuve epreuve = new Epreuve
                    {
                        competition = compet.id,
                        remoteID = "0"
                    };
                    dc.Epreuve.Add(epreuve);
                    CategorieAge catAge = (CategorieAge)ComboAge.SelectedItem;

                    epreuve.nom = catAge.nom + " F " + itemF.nom;
                    epreuve.anneeMax = anneeMaxPoids;
                    epreuve.anneeMin = anneeMinPoids;
                    epreuve.categorieAge = catAge.id;
                    epreuve.categoriePoids = itemF.id;
                    epreuve.ceintureMax = (TBCeintureMax.SelectedItem != null) ? ((Ceintures)TBCeintureMax.SelectedItem).id : 0;
                    epreuve.ceintureMin = (TBCeintureMin.SelectedItem != null) ? ((Ceintures)TBCeintureMin.SelectedItem).id : 0;
                    epreuve.debut = DateTime.Now;
                    epreuve.fin = DateTime.Now;


                    epreuve.poidsMax = itemF.poidsMax;
                    epreuve.poidsMin = itemF.poidsMin;
                    epreuve.sexe = 1;

                }
                // Runs even when no row is selected, and the dialog then closes with DialogResult
                // true.
                dc.SaveChanges();
                DialogControleur.DC.updateCompetition();
                DialogControleur.DC.vepreuves = new System.Collections.ObjectModel.ObservableCollection<vue_epreuve>(dc.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList());

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                global::Tools.Outils.LogTools.Log(ex);
                // The events added before the failure leave the context, so a new try does not
                // save them twice.
                foreach (var entree in dc.ChangeTracker.Entries().Where(o => o.State == System.Data.Entity.EntityState.Added).ToList())
                    entree.State = System.Data.Entity.EntityState.Detached;
                // The error message is shown to the user after it has been logged.
                global::Tools.Outils.LogTools.Alert(ex.Message, "Erreur", "OK");
            }
            finally
            {
                // Closes after a batch save. A failed save leaves DialogResult unset, so the
                // dialog stays open.
                if (this.DialogResult == true) this.Close();
            }
        }
        private void InitCatePoids()
        {
            // Batch mode shows the two grids and hides the single sex, weight and name inputs,
            // because each record takes its name and weights from its row.
            if (CheckMorph.IsChecked == true)
            {
                PanelFemme.Visibility = Visibility.Visible;
                PanelHomme.Visibility = Visibility.Visible;
                RadioFemmes.Visibility = Visibility.Collapsed;
                RadioHomme.Visibility = Visibility.Collapsed;
                LabelMin.Visibility = Visibility.Collapsed;
                LabelMax.Visibility = Visibility.Collapsed;
                TextBoxMin.Visibility = Visibility.Collapsed;
                TextBoxMax.Visibility = Visibility.Collapsed;

                PanelMorh.Visibility = Visibility.Collapsed;
                TextBoxNom.Visibility = Visibility.Collapsed;
                LabelNom.Visibility = Visibility.Collapsed;


            }
            else

            {
                PanelFemme.Visibility = Visibility.Collapsed;
                PanelHomme.Visibility = Visibility.Collapsed;
                RadioFemmes.Visibility = Visibility.Visible;
                RadioHomme.Visibility = Visibility.Visible;
                LabelMin.Visibility = Visibility.Visible;
                LabelMax.Visibility = Visibility.Visible;
                TextBoxMin.Visibility = Visibility.Visible;
                TextBoxMax.Visibility = Visibility.Visible;
                PanelMorh.Visibility = Visibility.Visible;
                TextBoxNom.Visibility = Visibility.Visible;
                LabelNom.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Reapplies the layout for the current state of CheckMorph.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            InitCatePoids();

        }
    }
}
