/*
 * Creates a team event (Epreuve_Equipe) with its weight-category events (Epreuve), or edits an
 * existing one. Both constructors fill the pick lists through InitDataSource. The creation path
 * then preselects a competition and an age category, while the edit path selects the values stored
 * in DialogControleur.DC.vepreuves. ChargePoids fills the grid with the stored Epreuve rows in
 * edit mode, or otherwise with unsaved rows built from the weight categories of the chosen age and
 * competition. ButtonSave_Click saves the header, deletes stored events no longer in the grid,
 * adds or updates the rest, rebuilds judokas of the affected teams, refreshes DialogControleur.DC
 * lists and closes the window.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tools;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Equipes.Accueil.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour FenetreEditEpreuve.xaml
    /// </summary>
    public partial class FenetreEditEpreuve : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Backing field; when non-null it sends ChargePoids and ButtonSave_Click down their edit
        /// branches instead of building a new event.
        /// </summary>
        private Epreuve_Equipe _epreuve = null;
        public Epreuve_Equipe Epreuve
        {
            get
            {
                return _epreuve;
            }
            set
            {
                // Only a non-null event with a different id reinitialises the window; assigning
                // null or the same id changes nothing. The field is set before InitWindow because
                // InitWindow and ChargePoids read the field, not the parameter.
                if (value != null && (_epreuve == null || _epreuve.id != value.id))
                {
                    _epreuve = value;
                    InitWindow(value);
                }
            }
        }

        /// <summary>
        /// Context passed to the constructor; reads and writes of Epreuve, Epreuve_Equipe and
        /// Competition go through it, whereas the age and belt lists come from DialogControleur.DC.
        /// </summary>
        JudoEntities dc = null;

        /// <summary>
        /// Creation constructor; dc is assigned before InitWindow because InitDataSource reads
        /// dc.Competition.
        /// </summary>
        public FenetreEditEpreuve(CategorieAge cateAge, int sexe, int competition, JudoEntities DC)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            dc = DC;

            InitWindow(cateAge, competition);
        }

        /// <summary>
        /// Edit constructor; _epreuve is set before InitWindow so that its edit branch runs.
        /// </summary>
        public FenetreEditEpreuve(Epreuve_Equipe epreuve, JudoEntities DC)
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            dc = DC;
            _epreuve = epreuve;
            InitWindow(_epreuve);
        }

        /// <summary>
        /// Initialise les listes de choix
        /// </summary>
        void InitDataSource()
        {
            // Belts are limited to ids below OutilsTools.Grade7D_ID and ordered by ordre; the same
            // list backs both belt combos, so one index means the same belt in each.
            IList<Ceintures> listGrade = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();
            List<CategorieAge> listCateAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();

            TBCeintureMin.ItemsSource = listGrade;
            TBCeintureMax.ItemsSource = listGrade;
            ComboAge.ItemsSource = listCateAge;

            // Subscribed in code, so every age change reloads the grid through ChargePoids.
            ComboAge.SelectionChanged += ComboAge_SelectionChanged;

            CBCompetition.ItemsSource = dc.Competition.ToList();
            // Defaults to the first competition; the creation path then overrides it in
            // InitCompetition.
            CBCompetition.SelectedIndex = 0;
        }

        /// <summary>
        /// Initialise la fenêtre pour la modification d'une épreuve
        /// </summary>
        /// <param name="epreuve"></param>
        void InitWindow(Epreuve_Equipe epreuve)
        {
            InitDataSource();

            // Tests the field rather than the parameter, so the Epreuve setter and the edit
            // constructor both rely on _epreuve being assigned first.
            if (_epreuve != null)
            {
                // Rebuilt with the same filter and order as in InitDataSource, so an index found
                // here is the matching position in the belt combos.
                IList<Ceintures> listGrade = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();
                List<CategorieAge> listCateAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();

                // The stored age and belt values are read from the first vue_epreuve row linked to
                // this team event.
                vue_epreuve ep = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id_epreuve_equipe == _epreuve.id);

                CBCompetition.SelectedValue = _epreuve.competition;

                Header = "Modifier une épreuve";
                ComboAge.SelectedIndex = ComboAge.Items.IndexOf(dc.CategorieAge.FirstOrDefault(o => o.id == ep.categorieAge));
                // When no belt has the stored id, IndexOf(null) returns -1 and the combo is left
                // with no selection.
                TBCeintureMin.SelectedIndex = listGrade.IndexOf(listGrade.FirstOrDefault(o => o.id == ep.ceintureMin));
                TBCeintureMax.SelectedIndex = listGrade.IndexOf(listGrade.FirstOrDefault(o => o.id == ep.ceintureMax));

                // Fills the grid with the stored events, since _epreuve is set.
                ChargePoids();
            }
        }

        /// <summary>
        /// Initialise la fenêtre pour la pré-sélection de l'age
        /// </summary>
        /// <param name="cateAge"></param>
        void InitCateAge(CategorieAge cateAge)
        {
            // Without an age, the first age category is selected and both belts are cleared (-1
            // means no selection).
            if (cateAge == null)
            {
                Header = "Nouvelle épreuve";
                ComboAge.SelectedIndex = 0;
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;

                ChargePoids();
            }
            else
            {
                IList<Ceintures> listGrade = DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade7D_ID).OrderBy(o => o.ordre).ToList();
                List<CategorieAge> listCateAge = DialogControleur.DC.cateAges.OrderBy(o => o.ordre).ToList();

                Header = "Nouvelle épreuve";
                // The id is looked up in a list ordered like the combo's source, so its index is
                // the combo position; an unknown id yields -1.
                ComboAge.SelectedIndex = listCateAge.IndexOf(listCateAge.FirstOrDefault(o => o.id == cateAge.id));
                TBCeintureMin.SelectedIndex = -1;
                TBCeintureMax.SelectedIndex = -1;

                // Setting SelectedIndex fires SelectionChanged only when the index changes, so
                // this explicit call fills the grid even when it did not.
                ChargePoids();
            }
        }

        /// <summary>
        /// Initialise la fenêtre pour la pré-sélection de la compétition
        /// </summary>
        /// <param name="competition"></param>
        void InitCompetition(int competition)
        {
            // Selects the combo item whose value equals the given competition id.
            CBCompetition.SelectedValue = competition;
        }

        /// <summary>
        /// Initialise la fenêtre pour la création d'une épreuve
        /// </summary>
        /// <param name="cateAge"></param>
        /// <param name="competition"></param>
        void InitWindow(CategorieAge cateAge, int competition)
        {
            InitDataSource();
            try
            {
                // The competition is selected before the age category so that ChargePoids, run by
                // the age selection, reads that competition's discipline and flags. Failures are
                // logged and the window still opens.
                InitCompetition(competition);
                InitCateAge(cateAge);
            }
            catch (Exception e)
            {
                LogTools.Log(e);
            }
        }

        /// <summary>
        /// Evenement lors du changement de catégorie d'age
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboAge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exceptions are logged and not rethrown from the UI event.
            try { ChargePoids(); }
            catch (Exception ex) { LogTools.Log(ex); }
        }

        /// <summary>
        /// Evenement lors du changement du sexe séléctionné
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioFemmes_Checked(object sender, RoutedEventArgs e)
        {
            // Same reload as for an age change; ChargePoids does not read this radio button and
            // always lists both values of sexe.
            try { ChargePoids(); }
            catch (Exception ex) { LogTools.Log(ex); }
        }

        /// <summary>
        /// Génère les catgéories de poids en fonction de la compétition
        /// </summary>
        void ChargePoids()
        {
            // Edit mode shows the stored events of this team event; the year boxes take their
            // bounds from the first of them.
            if (_epreuve != null)
            {
                IList<Epreuve> epreuves = dc.Epreuve.Where(o => o.epreuve_equipe == _epreuve.id).ToList();

                TBAnneeMin.Text = epreuves.FirstOrDefault().anneeMin.ToString();
                TBAnneeMax.Text = epreuves.FirstOrDefault().anneeMax.ToString();

                GridHomme.ItemsSource = new ObservableCollection<Epreuve>(epreuves);
            }
            else if (ComboAge != null)
            {
                CategorieAge cateAge = (CategorieAge)ComboAge.SelectedItem;

                if (cateAge != null)
                {
                    TBAnneeMin.Text = cateAge.anneeMin.ToString();
                    TBAnneeMax.Text = cateAge.anneeMax.ToString();

                    // Defaults used when no competition is selected or it is not found in dc:
                    // Officielle discipline, not shiai, not para.
                    CompetitionDisciplineEnum disci = CompetitionDisciplineEnum.Officielle;

                    Competition compet = CBCompetition.SelectedItem as Competition;

                    bool esthsi = false;
                    bool estpara = false;
                    if (compet != null)
                    {
                        Competition cmpt;
                        // Re-read by id from dc so the discipline and flags come from this
                        // context's entity.
                        cmpt = dc.Competition.FirstOrDefault(o => o.id == compet.id);
                        if (cmpt != null)
                        {
                            disci = cmpt.discipline.ByString2();
                            esthsi = cmpt.IsShiai();
                            estpara = cmpt.EstPara;
                        }
                    }


                    // Categories obtained with 0 and then with 1 as first argument are
                    // concatenated, dropping any with id 0, so the first set is listed first in
                    // the grid.
                    List<CategoriePoids> list = CategoriePoids.ListeCate(0, cateAge.id, true, esthsi, estpara, disci.ToString2(), dc).Where(o => o.id != 0).ToList();
                    list = list.Concat(CategoriePoids.ListeCate(1, cateAge.id, true, esthsi, estpara, disci.ToString2(), dc).Where(o => o.id != 0)).ToList();

                    List<Epreuve> listeEpreuve = new List<Epreuve>();
                    foreach (var cate in list)
                    {
                        // Each row stays unsaved: its id keeps its default, epreuve_equipe is 0,
                        // the competition comes from DialogControleur.DC.competition and an
                        // unselected belt gives 0.
                        Epreuve eg = new Epreuve();
                        eg.competition = DialogControleur.DC.competition.id;
                        eg.nom = cate.nom;
                        eg.anneeMax = cateAge.anneeMax;
                        eg.anneeMin = cateAge.anneeMin;
                        eg.categorieAge = cateAge.id;
                        eg.categoriePoids = cate.id;
                        eg.ceintureMax = ((Ceintures)TBCeintureMax.SelectedItem)?.id ?? 0;
                        eg.ceintureMin = ((Ceintures)TBCeintureMin.SelectedItem)?.id ?? 0;
                        eg.debut = DateTime.Now;
                        eg.fin = DateTime.Now;
                        eg.poidsMax = cate.poidsMax;
                        eg.poidsMin = cate.poidsMin;
                        eg.sexe = cate.sexe;
                        eg.remoteID = "0";
                        eg.epreuve_equipe = 0;
                        listeEpreuve.Add(eg);
                    }

                    // A new collection replaces the grid source on each reload, so rows edited in
                    // the grid are discarded when the age or competition changes.
                    GridHomme.ItemsSource = new ObservableCollection<Epreuve>(listeEpreuve);
                }
            }
        }

        /// <summary>
        /// Evenement lors de la demande de validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // Nothing is saved when the grid has no rows; the finally block still closes
                    // the window, with DialogResult left unset.
                    if (GetSourceGrid().Count == 0) { return; }

                    Epreuve_Equipe equipe_ep = _epreuve;
                    Competition compet = CBCompetition.SelectedItem as Competition;
                    CategorieAge cateAge = (CategorieAge)ComboAge.SelectedItem;
                    List<Equipe> listEquipeToUpdate;

                    // New header: the name comes from TextBoxNom or else the age name followed by
                    // a space, and epreuveRef is -1. SaveChanges runs at once so equipe_ep.id
                    // holds the stored id used below for queries and for epreuve_equipe of new
                    // rows.
                    if (equipe_ep == null)
                    {
                        equipe_ep = new Epreuve_Equipe();
                        if (!string.IsNullOrWhiteSpace(TextBoxNom.Text))
                        {
                            equipe_ep.libelle = TextBoxNom.Text;
                        }
                        else
                        {
                            equipe_ep.libelle = $"{cateAge.nom} ";
                        }
                        equipe_ep.competition = compet.id;
                        equipe_ep.debut = DateTime.Now;
                        equipe_ep.fin = DateTime.Now;
                        equipe_ep.remoteID = "0";

                        int valMax = cateAge.anneeMax;
                        // TryParse sets the out value to 0 on failure, so the fallback is
                        // reassigned; for example "abc" gives cateAge.anneeMax, while "2010" gives
                        // 2010.
                        if (!int.TryParse(TBAnneeMax.Text, out valMax)) valMax = cateAge.anneeMax;
                        equipe_ep.anneeMax = valMax;

                        int valMin = cateAge.anneeMin;
                        if (!int.TryParse(TBAnneeMin.Text, out valMin)) valMin = cateAge.anneeMin;
                        equipe_ep.anneeMin = valMin;

                        equipe_ep.categorieAge = cateAge.id;
                        equipe_ep.ceintureMax = ((Ceintures)TBCeintureMax.SelectedItem)?.id ?? 0;
                        equipe_ep.ceintureMin = ((Ceintures)TBCeintureMin.SelectedItem)?.id ?? 0;
                        equipe_ep.epreuveRef = -1;

                        dc.Epreuve_Equipe.Add(equipe_ep);

                        dc.SaveChanges();
                    }
                    else if (!string.IsNullOrWhiteSpace(TextBoxNom.Text))
                    {
                        // An existing header gets only its name changed, and only when the box is
                        // not blank; it is re-read from dc so the change is tracked by this
                        // context. Its years and belts stay as stored.
                        equipe_ep = dc.Epreuve_Equipe.FirstOrDefault(o => o.id == _epreuve.id);
                        equipe_ep.libelle = TextBoxNom.Text;
                        dc.SaveChanges();
                    }

                    listEquipeToUpdate = new List<Equipe>();
                    // Teams are collected from distinct equipe values in vue_judoka before any
                    // event is deleted, while the view still links them to this team event.
                    foreach (var id in dc.vue_judoka.Where(o => o.idepreuve_equipe == equipe_ep.id).Select(o => o.equipe).Distinct())
                    {
                        Equipe eq = dc.Equipe.FirstOrDefault(o => o.id == id);
                        if (eq != null)
                        {
                            listEquipeToUpdate.Add(eq);
                        }
                    }

                    // All stored events of the team event; used both to find removals and as the
                    // lookup for rows to update.
                    List<Epreuve> epToDelete = dc.Epreuve.Where(o => o.epreuve_equipe == equipe_ep.id).ToList();

                    IList<Epreuve> epSource = GetSourceGrid();
                    List<Epreuve> epToRemoveInDB = new List<Epreuve>();
                    foreach (Epreuve ep in epToDelete)
                    { 
                        // A stored event whose id matches no grid row is removed; rows built by
                        // ChargePoids keep their default id and so never match a stored one.
                        if (epSource.Count(o=>o.id== ep.id) == 0)
                        {
                            epToRemoveInDB.Add(ep);
                        }
                    }

                    // For each removed event its judokas are removed first, then the event itself,
                    // with one SaveChanges per event.
                    while (epToRemoveInDB.Count > 0)
                    {
                        Epreuve ep = epToRemoveInDB.FirstOrDefault();
                        epToRemoveInDB.RemoveAt(0);

                        ep.RemoveJudokas(dc);

                        dc.Epreuve.Remove(ep);
                        dc.SaveChanges();
                    }

                    List<Epreuve> listeH = new List<Epreuve>();
                    List<Epreuve> listeF = new List<Epreuve>();
                    foreach (Epreuve ep in GetSourceGrid())
                    {
                        // A grid row matching a stored event is updated in place; otherwise a new
                        // Epreuve linked to equipe_ep.id is added to dc.
                        Epreuve nouveau = epToDelete.FirstOrDefault(o => o.id == ep.id);

                        if (nouveau == null)
                        {
                            nouveau = new Epreuve();
                            nouveau.competition = compet.id;
                            nouveau.debut = DateTime.Now;
                            nouveau.fin = DateTime.Now;
                            nouveau.remoteID = "0";
                            nouveau.epreuve_equipe = equipe_ep.id;

                            dc.Epreuve.Add(nouveau);
                        }

                        nouveau.nom = ep.nom;

                        // Every row gets the header's year bounds, parsed again with the same
                        // fallback, and the belts currently selected, or 0 when none.
                        int valMax = cateAge.anneeMax;
                        if (!int.TryParse(TBAnneeMax.Text, out valMax)) valMax = cateAge.anneeMax;
                        nouveau.anneeMax = valMax;

                        int valMin = cateAge.anneeMin;
                        if (!int.TryParse(TBAnneeMin.Text, out valMin)) valMin = cateAge.anneeMin;
                        nouveau.anneeMin = valMin;

                        nouveau.categorieAge = cateAge.id;
                        nouveau.categoriePoids = ep.categoriePoids;
                        nouveau.ceintureMax = ((Ceintures)TBCeintureMax.SelectedItem)?.id ?? 0;
                        nouveau.ceintureMin = ((Ceintures)TBCeintureMin.SelectedItem)?.id ?? 0;
                        nouveau.poidsMax = ep.poidsMax;
                        nouveau.poidsMin = ep.poidsMin;
                        nouveau.sexe = ep.sexe;

                        // Rows are split by sexe 0 and 1; any other value goes into neither list.
                        if (ep.sexe == 0) listeH.Add(nouveau);
                        if (ep.sexe == 1) listeF.Add(nouveau);
                    }

                    // type becomes 1 only when both lists have rows; otherwise it keeps its
                    // existing value.
                    if (listeH.Count > 0 && listeF.Count > 0)
                    {
                        equipe_ep.type = 1;
                    }


                    // A single SaveChanges persists every added or updated event and the type
                    // change.
                    dc.SaveChanges();

                    List<Judoka> judokas = new List<Judoka>();
                    foreach (Equipe eq in listEquipeToUpdate)
                    {
                        // The view row for this team event is read again for each team; each
                        // team's CreateJudoka result is appended to one list.
                        vue_epreuve_equipe epreuve = dc.vue_epreuve_equipe.FirstOrDefault(o => o.id == equipe_ep.id);

                        judokas = judokas.Concat(eq.CreateJudoka(epreuve, dc)).ToList();
                    }

                    // The collected judokas are passed on, then the team-event list is reloaded by
                    // anneeMin descending and the event list by sexe and anneeMin descending, then
                    // poidsMin and poidsMax ascending.
                    DialogControleur.DC.Update_Judoka(judokas, null);

                    DialogControleur.DC.updateCompetition();

                    DialogControleur.DC.vepreuves_equipe = (dc.vue_epreuve_equipe.OrderByDescending(o => o.anneeMin)).ToList();
                    DialogControleur.DC.vepreuves = new ObservableCollection<vue_epreuve>(dc.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList());


                    // Reached only after the whole save succeeds; on an exception the error is
                    // logged and DialogResult is left unset.
                    DialogResult = true;


                }
                catch (Exception ex)
                {
                    LogTools.Log(ex);
                }
            }
            finally //Garanti la fermeture de la fenêtre
            {
                // Runs in every case, including the early return for an empty grid.
                Close();
            }
        }

        /// <summary>
        /// Returns null when ItemsSource is not an ObservableCollection&lt;Epreuve&gt;; ChargePoids
        /// always assigns one.
        /// </summary>
        ObservableCollection<Epreuve> GetSourceGrid()
        {
            return GridHomme.ItemsSource as ObservableCollection<Epreuve>;
        }
    }
}
