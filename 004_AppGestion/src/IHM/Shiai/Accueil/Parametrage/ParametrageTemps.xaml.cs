/*
 * Edits the fight times per age category and sex in a grid of `ParamTemps` rows. The constructor
 * reads every `GestionTemps` row and the cached age categories, then builds two rows per category,
 * F then H. It splits the stored seconds into minutes and seconds. Each row's `PropertyChanged`
 * writes that row back at once, inserting the `GestionTemps` record if missing. It then refreshes
 * the shared `DialogControleur.DC.GestionTemps` list.
 */
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageTemps.xaml
    /// </summary>
    public partial class ParametrageTemps : UserControl
    {
        public ParametrageTemps()
        {
            InitializeComponent();

            List<ParamTemps> tempsp = new List<ParamTemps>();

            ICollection<GestionTemps> listTemps = new List<GestionTemps>();
            List<CategorieAge> listCate = new List<CategorieAge>();
            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                listTemps = db.GestionTemps.ToList();
                // Categories come from the in-memory cache, not from `db`, ordered from the
                // highest `anneeMin` down.
                listCate = Controles.DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMin).ToList();
            }
            foreach (CategorieAge cateAge in listCate)
            {


                // A true `sexe` means F and false means H, the same mapping
                // `Temps_PropertyChanged` uses when saving.
                GestionTemps tempsF = listTemps.FirstOrDefault(o => o.CateAge == cateAge.id && o.sexe);

                // A category with no stored row shows all zeros; no record is created until the
                // user edits a value. Stored seconds are split, e.g. `tempsCombat` 270 gives 4 mn
                // and 30 s.
                ParamTemps pf = new ParamTemps
                {
                    cateAge = cateAge,
                    sexe = "F",
                    tempsCombatMn = (tempsF == null ? 0 : tempsF.tempsCombat / 60),
                    tempsCombatS = (tempsF == null ? 0 : tempsF.tempsCombat % 60),
                    tempsRecuperationMn = (tempsF == null ? 0 : tempsF.tempsRecuperation / 60),
                    tempsRecuperationS = (tempsF == null ? 0 : tempsF.tempsRecuperation % 60),
                    tempsHippon=(tempsF == null ? 0 : tempsF.tempsHippon),
                    tempsWazaAri=(tempsF == null ? 0 : tempsF.tempsWazaAri),
                    tempsYuko = (tempsF == null ? 0 : tempsF.tempsYuko)
                };
                // The handler is attached after the object initializer, so the initial values are
                // set before it exists.
                pf.PropertyChanged += Temps_PropertyChanged;
                tempsp.Add(pf);



                GestionTemps tempsH = listTemps.FirstOrDefault(o => o.CateAge == cateAge.id && !o.sexe);

                ParamTemps ph = new ParamTemps
                {
                    cateAge = cateAge,
                    sexe = "H",
                    tempsCombatMn = (tempsH == null ? 0 : tempsH.tempsCombat / 60),
                    tempsCombatS = (tempsH == null ? 0 : tempsH.tempsCombat % 60),
                    tempsRecuperationMn = (tempsH == null ? 0 : tempsH.tempsRecuperation / 60),
                    tempsRecuperationS = (tempsH == null ? 0 : tempsH.tempsRecuperation % 60),
                    tempsHippon =(tempsH == null ? 0 : tempsH.tempsHippon),
                    tempsWazaAri = (tempsH == null ? 0 : tempsH.tempsWazaAri),
                    tempsYuko = (tempsH == null ? 0 : tempsH.tempsYuko)
                };
                ph.PropertyChanged += Temps_PropertyChanged;
                tempsp.Add(ph);
            }
            GridTempsCombats.ItemsSource = tempsp;
        }

        private void Temps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            using (JudoEntities db = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                ParamTemps tps = (ParamTemps)sender;
                // Finds the stored row for this category and sex, mapping "F" to true; each
                // property change rewrites the whole row.
                GestionTemps tempsF = db.GestionTemps.FirstOrDefault(o => o.CateAge == tps.cateAge.id && o.sexe == (tps.sexe == "F"));
                if (tempsF == null)
                {
                    // il faut ajouter les parametres
                    tempsF = new GestionTemps();
                    db.GestionTemps.Add(tempsF);
                }
                tempsF.CateAge = tps.cateAge.id;
                tempsF.sexe = (tps.sexe == "F");

                // Minutes and seconds are joined back into seconds, e.g. 4 mn 30 s gives 270.
                tempsF.tempsCombat = tps.tempsCombatMn * 60 + tps.tempsCombatS;
                tempsF.tempsRecuperation = tps.tempsRecuperationMn * 60 + tps.tempsRecuperationS;
                tempsF.tempsHippon=tps.tempsHippon;
                tempsF.tempsWazaAri = tps.tempsWazaAri;
                tempsF.tempsYuko = tps.tempsYuko;
                db.SaveChanges();
                // After saving, the shared list is reloaded from the database, so other code
                // reading it sees the new times.
                Controles.DialogControleur.DC.GestionTemps = db.GestionTemps.ToList();


            }
        }

    }
}
