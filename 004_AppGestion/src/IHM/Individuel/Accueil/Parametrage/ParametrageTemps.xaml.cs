/*
 * Shows a grid of fight time settings with one row per age category and sex, and writes each edit
 * straight to the database. The constructor loads every GestionTemps record and the age
 * categories, then builds a female and a male ParamTemps row per category, splitting stored second
 * totals into minutes and seconds. Each row's PropertyChanged event goes to Temps_PropertyChanged,
 * which saves the whole row and reloads the list of times held by DialogControleur.DC.
 */
using AppGestion.Controles;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AppGestion.noyau.model;
using System.Data.SqlClient;
using Tools.Enum;
using AppGestion.IHM.Tools;
using Telerik.Windows.Controls;
using Tools.Outils;
using AppGestion.noyau.Tools;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    /// <summary>
    /// Interaction logic for ParametrageTemps.xaml
    /// </summary>
    public partial class ParametrageTemps : UserControl
    {
        public ParametrageTemps()
        {
            InitializeComponent();
            List<ParamTemps> lstTemps = new List<ParamTemps>();
            ICollection<GestionTemps> lstGestionTemps = new List<GestionTemps>();
            List<CategorieAge> cateAges = new List<CategorieAge>();
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                lstGestionTemps = bd.GestionTemps.ToList();
                // agées descendantes
                cateAges = DialogControleur.DC.cateAges.OrderByDescending(o => o.anneeMin).ToList();
            }

           
            // Every category gets two rows, female first, whether or not records exist; a missing
            // record shows all zeros.
            foreach (CategorieAge cateAge in cateAges)
            {
                // les femmes
                GestionTemps tempsF = lstGestionTemps.FirstOrDefault(o => o.CateAge == cateAge.id && o.sexe);
                // In GestionTemps, sexe true marks the female record. Times are stored in seconds:
                // a tempsCombat of 270 shows as 4 minutes through division and 30 seconds through
                // the remainder.
                ParamTemps paramTempsF = new ParamTemps()
                {
                    cateAge = cateAge,
                    sexe = "F",
                    tempsCombatMn = tempsF == null ? 0 : ((tempsF.tempsCombat) / 60),
                    tempsCombatS = tempsF == null ? 0 : ((tempsF.tempsCombat) % 60),
                    tempsRecuperationMn = tempsF == null ? 0 : ((tempsF.tempsRecuperation) / 60),
                    tempsRecuperationS = tempsF == null ? 0 : ((tempsF.tempsRecuperation) % 60),
                    tempsHippon = tempsF == null ? 0 : tempsF.tempsHippon,
                    tempsWazaAri = tempsF == null ? 0 : tempsF.tempsWazaAri,
                    tempsYuko = tempsF == null ? 0 : tempsF.tempsYuko
                    
                };
                // The handler is attached only after the initializer has filled the row, so
                // building the grid triggers no save.
                paramTempsF.PropertyChanged += Temps_PropertyChanged;
                lstTemps.Add(paramTempsF);
                // les hommes
                GestionTemps tempsH = lstGestionTemps.FirstOrDefault(o => o.CateAge == cateAge.id && !o.sexe);
                ParamTemps paramTempsM = new ParamTemps()
                {
                    cateAge = cateAge,
                    sexe = "H",
                    tempsCombatMn = tempsH == null ? 0 : ((tempsH.tempsCombat) / 60),
                    tempsCombatS = tempsH == null ? 0 : ((tempsH.tempsCombat) % 60),
                    tempsRecuperationMn = tempsH == null ? 0 : ((tempsH.tempsRecuperation) / 60),
                    tempsRecuperationS = tempsH == null ? 0 : ((tempsH.tempsRecuperation) % 60),
                    tempsHippon = tempsH == null ? 0 : tempsH.tempsHippon,
                    tempsWazaAri = tempsH == null ? 0 : tempsH.tempsWazaAri,
                    tempsYuko = tempsH == null ? 0 : tempsH.tempsYuko

                };
                paramTempsM.PropertyChanged += Temps_PropertyChanged;
                lstTemps.Add(paramTempsM);
            }
            GridTempsCombats.ItemsSource = lstTemps;
        }

      

        private void Temps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            using (JudoEntities bd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ParamTemps param = (ParamTemps)sender;
                // The record is matched by category id and sex flag. If none exists, a new one is
                // added, so the first edit of a row that showed zeros creates its record.
                GestionTemps tempExist = bd.GestionTemps.FirstOrDefault(o => o.CateAge == param.cateAge.id && o.sexe == (param.sexe == "F"));
                if (tempExist == null)
                {
                    tempExist = new GestionTemps();
                    bd.GestionTemps.Add(tempExist);
                }
                tempExist.CateAge = param.cateAge.id;
                tempExist.sexe = param.sexe == "F";
                // Minutes and seconds are merged back into seconds: 4 and 30 give 270.
                tempExist.tempsCombat = param.tempsCombatMn * 60 + param.tempsCombatS;
                tempExist.tempsRecuperation = param.tempsRecuperationMn * 60 + param.tempsRecuperationS;
                tempExist.tempsHippon =  param.tempsHippon;
                tempExist.tempsWazaAri =  param.tempsWazaAri;
                tempExist.tempsYuko =  param.tempsYuko;
                bd.SaveChanges();
                // After saving, the shared list is reloaded from the database so
                // DialogControleur.DC.GestionTemps holds the values just written.
                DialogControleur.DC.GestionTemps = bd.GestionTemps.ToList();
            }
        }
    }
}
