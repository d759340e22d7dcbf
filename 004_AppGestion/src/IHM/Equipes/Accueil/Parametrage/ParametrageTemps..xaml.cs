/*
 * Edits, per age category and sex, the fight timing settings stored in the GestionTemps table. The
 * constructor builds one ParamTemps row for women and one for men for each category. Each row's
 * PropertyChanged handler saves it straight back to the database and refreshes the shared
 * DialogControleur.DC.GestionTemps list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageTemps.xaml
    /// </summary>
    public partial class ParametrageTemps : UserControl
    {
        public ParametrageTemps()
        {
            InitializeComponent();
            List<ParamTemps> param = new List<ParamTemps>();
            ICollection<GestionTemps> listTps = new List<GestionTemps>();
            List<CategorieAge> listeCategorieAge = new List<CategorieAge>();
            using (JudoEntities context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                listTps = context.GestionTemps.ToList();
                // Categories come from the cached DC list, with the highest anneeMin first.
                listeCategorieAge = DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMin).ToList();
            }
            foreach (CategorieAge cateAge in listeCategorieAge)
            {
                // sexe true is stored for "F" and false for "H"; when no row exists, every field
                // shows zero.
                var tpsF = listTps.FirstOrDefault(o => (o.CateAge == cateAge.id) && (o.sexe == true));
                // Stored seconds are split for editing: 150 gives 2 mn and 30 s.
                var pf = new ParamTemps
                { cateAge = cateAge, sexe = "F", tempsCombatMn = (tpsF?.tempsCombat ?? 0) / 60, tempsCombatS = (tpsF?.tempsCombat ?? 0) % 60, tempsRecuperationMn = (tpsF?.tempsRecuperation ?? 0) / 60, tempsRecuperationS = (tpsF?.tempsRecuperation ?? 0) % 60, tempsHippon = (tpsF?.tempsHippon ?? 0), tempsWazaAri = (tpsF?.tempsWazaAri ?? 0), tempsYuko = (tpsF?.tempsYuko ?? 0) };
                // Subscribing after the initializer means filling in the row does not trigger a
                // save.
                pf.PropertyChanged += Temps_PropertyChanged;
                param.Add(pf);
                var tpsH = listTps.FirstOrDefault(o => (o.CateAge == cateAge.id) && o.sexe == false);
                var ph = new ParamTemps
                { cateAge = cateAge, sexe = "H", tempsCombatMn = (tpsH?.tempsCombat ?? 0) / 60, tempsCombatS = (tpsH?.tempsCombat ?? 0) % 60, tempsRecuperationMn = (tpsH?.tempsRecuperation ?? 0) / 60, tempsRecuperationS = (tpsH?.tempsRecuperation ?? 0) % 60, tempsHippon = (tpsH?.tempsHippon ?? 0), tempsWazaAri = (tpsH?.tempsWazaAri ?? 0), tempsYuko = (tpsH?.tempsYuko ?? 0) };
                ph.PropertyChanged += Temps_PropertyChanged;
                param.Add(ph);
            }
            GridTempsCombats.ItemsSource = param;
        }

        private void Temps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change opens its own context and writes the whole row, creating it
            // when no entry exists yet for that category and sex.
            using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var tps = (ParamTemps)sender;
                var param = context.GestionTemps.FirstOrDefault(o => (o.CateAge== tps.cateAge.id)&&(o.sexe==(tps.sexe=="F")));
                if (param == null)
                {
                    param=new GestionTemps();
                    context.GestionTemps.Add(param);
                }
                param.CateAge = tps.cateAge.id;
                param.sexe = (tps.sexe == "F");
                // Minutes and seconds are recombined: 2 mn 30 s saves 150.
                param.tempsCombat = tps.tempsCombatMn * 60 + tps.tempsCombatS;
                param.tempsRecuperation = tps.tempsRecuperationMn * 60 + tps.tempsRecuperationS;
                param.tempsHippon = tps.tempsHippon;
                param.tempsWazaAri = tps.tempsWazaAri;
                param.tempsYuko = tps.tempsYuko;
                context.SaveChanges();
                // Reloads the full table into the shared cache so other code sees the new times.
                DialogControleur.DC.GestionTemps = context.GestionTemps.ToList();
            }
        }
    }
}
