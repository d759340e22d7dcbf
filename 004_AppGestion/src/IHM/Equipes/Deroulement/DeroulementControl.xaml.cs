/*
 * Builds the per-mat view of the competition. Each refresh loads the competition, the group view
 * and the fight list, feeds them to one DecoupageTapis per mat number, and binds two lists:
 * numbered mats in one and entry 0 in the other. UpdateDecoupage pushes a phase change to every
 * entry, but it reloads data only for entry 0.
 */
using static AppGestion.Controles.DialogControleur;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Equipes.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour DeroulementControl.xaml
    /// </summary>
    public partial class DeroulementControl : UserControl
    {
        /// <summary>
        /// When true, entry 0 is not bound by InitialisationControl.
        /// </summary>
        public bool readOnly = false;

        /// <summary>
        /// Holds one entry per mat number, 0 included; both displayed lists filter this same
        /// collection.
        /// </summary>
        public ObservableCollection<DecoupageTapis> liste_decoupage =new ObservableCollection<DecoupageTapis>();
        public DeroulementControl(bool readOnly=false)
        {
            InitializeComponent();
            this.readOnly = readOnly;

            InitialisationControl();
        }

        public void InitialisationControl()
        {
            liste_decoupage.Clear();
            Competition compet = null;
            List<vue_groupe> liste_groupe = new List<vue_groupe>();
            ICollection<vue_combat> liste_combats = new List<vue_combat>();
            using (JudoEntities entities = new JudoEntities(DC.ChaineConnexion))
            {
                compet = entities.Competition.FirstOrDefault();
                liste_groupe = entities.vue_groupe.ToList();
                liste_combats = entities.ListeCombat(DC.competition.type).ToList();
            }

            // The bound is inclusive, so nbTapis = 4 yields entries 0 to 4, five in all.
            for (int i = 0; i <= compet.nbTapis; i++)
            {
                DecoupageTapis phase = liste_decoupage.FirstOrDefault(o => o.numero == i);
                if(phase==null)
                {
                    phase = new DecoupageTapis(i);
                    liste_decoupage.Add(phase);
                }
                phase.UpdateTapis(liste_groupe, liste_combats);
            }
            // These are lazy filters over the collection: numero above 0 feeds the main list, and
            // numero 0 feeds the second list.
            ListTapis.ItemsSource = liste_decoupage.Where(o => (o.numero > 0));
            if (!readOnly)
            {
                ListTapis0.ItemsSource = liste_decoupage.Where(o => (o.numero==0));
            }
        }

        /// <summary>
        /// Applies the phase to every mat entry, then refreshes entry 0 alone from freshly loaded
        /// groups and fights.
        /// </summary>
        public void UpdateDecoupage(Phase phase)
        {
            foreach (DecoupageTapis decoup in liste_decoupage)
            {
                decoup.UpdateDecoupage(phase);
            }

            List<vue_groupe> liste_groupe = new List<vue_groupe>();
            ICollection<vue_combat> liste_combats = new List<vue_combat>();
            using (JudoEntities entities = new JudoEntities(DC.ChaineConnexion))
            {
                liste_groupe = entities.vue_groupe.ToList();
                liste_combats = entities.ListeCombat(DC.competition.type).ToList();
            }
            // Entry 0 is recreated if missing, so the refresh below always has a target.
            // ItemsSource is reassigned here even when readOnly is true.
            DecoupageTapis phase0 = liste_decoupage.FirstOrDefault(o => o.numero == 0);
            if (phase0 == null)
            {
                phase0 = new DecoupageTapis(0);
                liste_decoupage.Add(phase0);
            }

            phase0.UpdateTapis(liste_groupe, liste_combats);
            ListTapis0.ItemsSource = liste_decoupage.Where(o => (o.numero == 0));
        }
    }

}
