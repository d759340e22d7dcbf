/*
 * Builds and refreshes the DecoupageTapis entries shown in two lists: entry 0 goes to ListTapis0
 * and the numbered entries to ListTapis. InitialisationControl loads the competition, the
 * vue_groupe rows and the combat list in one short-lived context. It then makes sure one entry
 * exists per number from 0 to the competition's nbTapis and feeds each entry the loaded data.
 * UpdateDecoupage pushes a phase to every entry but reloads data for entry 0 only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Individuel.Deroulement
{
    /// <summary>
    /// Logique d'interaction pour DeroulementControl.xaml
    /// </summary>
    public partial class DeroulementControl : UserControl
    {
        /// <summary>
        /// Entries are looked up by numero before being created, so repeated calls reuse them and
        /// each number is added at most once.
        /// </summary>
        public ObservableCollection<DecoupageTapis> liste_decoupage = new ObservableCollection<DecoupageTapis>();
        public DeroulementControl(bool readOnly = false)
        {
            InitializeComponent();
            InitialisationControl();
        }

        public void InitialisationControl()
        {
            Competition comp      = null;
            List<vue_groupe> liste_vg = new List<vue_groupe>();
            ICollection<vue_combat> liste_vc = new List<vue_combat>();
            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                comp = ctx.Competition.FirstOrDefault();
                liste_vg = ctx.vue_groupe.ToList();
                liste_vc = ctx.ListeCombat(DialogControleur.DC.competition.type).ToList();
            }

            // The upper bound is inclusive: with nbTapis 3 the loop covers 0, 1, 2 and 3, giving
            // four entries.
            for (int i = 0; i <= comp.nbTapis; i++)
            {
                DecoupageTapis t = liste_decoupage.FirstOrDefault(o => o.numero == i) as DecoupageTapis;
                if (t == null)
                {
                    t = new DecoupageTapis(i);
                    liste_decoupage.Add(t);
                }
                t.UpdateTapis(liste_vg, liste_vc);
            }

            // These filters are plain queries rather than observable collections, so the lists do
            // not pick up later additions unless ItemsSource is assigned again, as UpdateDecoupage
            // does for ListTapis0.
            ListTapis.ItemsSource = liste_decoupage.Where(o => o.numero > 0);
            ListTapis0.ItemsSource = liste_decoupage.Where(o => o.numero == 0);
        }

        public void UpdateDecoupage(Phase phase)
        {
            foreach (DecoupageTapis d in liste_decoupage)
            {
                d.UpdateDecoupage(phase);
            }

            List<vue_groupe> liste_vg = new List<vue_groupe>();
            ICollection<vue_combat> liste_vc = new List<vue_combat>();
            using (JudoEntities ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                liste_vg = ctx.vue_groupe.ToList();
                liste_vc = ctx.ListeCombat(DialogControleur.DC.competition.type).ToList();
            }
            // Only entry 0 receives the freshly loaded groups and combats here; the numbered
            // entries keep what their last UpdateTapis gave them, apart from the phase pushed
            // above.
            DecoupageTapis t = liste_decoupage.FirstOrDefault(o => o.numero == 0) as DecoupageTapis;
            if (t == null)
            {
                t = new DecoupageTapis(0);
                liste_decoupage.Add(t);
            }
            t.UpdateTapis(liste_vg, liste_vc);
            ListTapis0.ItemsSource = liste_decoupage.Where(o => o.numero == 0);
        }
    }
}
