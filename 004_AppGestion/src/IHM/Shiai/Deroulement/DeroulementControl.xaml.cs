/*
 * Shows the competition's mats, each backed by a DecoupageTapis held in liste_decoupage, numbered
 * from 0 up to competition.nbTapis. Mat 0 appears in its own list, ListTapis0, which is only
 * filled when the control is not read-only. InitialisationControl loads the competition, the group
 * view and the combat list in one context, then creates any missing mat entries and refreshes
 * every entry. UpdateDecoupage is called after a phase split: it first pushes the phase into every
 * mat, then reloads data for mat 0 only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AppGestion.noyau.model;
using System.Collections.ObjectModel;
using AppGestion.IHM.Tools.Deroulement;
using AppGestion.noyau.Tools;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AppGestion.Controles;

namespace AppGestion.IHM.Shiai.Deroulement
{
	/// <summary>
	/// Logique d'interaction pour DeroulementControl.xaml
	/// </summary>
	public partial class DeroulementControl : UserControl
    {
        /// <summary>
        /// Public so that drag handlers elsewhere can find a group's mat by number; entries are
        /// reused across calls instead of being rebuilt.
        /// </summary>
        public ObservableCollection<DecoupageTapis> liste_decoupage = new ObservableCollection<DecoupageTapis>();

        /// <summary>
        /// Must be set before InitialisationControl runs, because it decides whether ListTapis0
        /// gets a source.
        /// </summary>
        public bool readOnly = false;
        public DeroulementControl(bool readOnly= false)
        {

            InitializeComponent();
            this.readOnly = readOnly;
            InitialisationControl();
        }

        public void InitialisationControl()
        {
            Competition competition = null;
            List<vue_groupe> liste_groupe = new List<vue_groupe>();
            ICollection<vue_combat> liste_combat = new List<vue_combat>();
            using (JudoEntities entities = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                competition = entities.Competition.FirstOrDefault();
                liste_groupe = entities.vue_groupe.ToList();
                // Combats are filtered by the competition type held in DialogControleur, not by
                // the entity loaded just above.
                liste_combat = entities.ListeCombat(AppGestion.Controles.DialogControleur.DC.competition.type).ToList();
            }

            // The upper bound is inclusive, so nbTapis = 3 gives entries 0, 1, 2 and 3. This loop
            // needs a Competition row; if FirstOrDefault returns null, reading nbTapis throws.
            for (int i = 0; i <= competition.nbTapis; i++)
            {
                // Looking up by number lets repeated calls update the existing entry instead of
                // adding a duplicate.
                DecoupageTapis decoupage = liste_decoupage.FirstOrDefault(o => o.numero == i);
                if (decoupage == null)
                {
                    decoupage = new DecoupageTapis(i);
                    liste_decoupage.Add(decoupage);
                }
                decoupage.UpdateTapis(liste_groupe, liste_combat);
            }

            // Real mats (number 1 and above) go to ListTapis; mat 0 is kept apart.
            this.ListTapis.ItemsSource = liste_decoupage.Where(o => o.numero > 0);
            if (!readOnly)
            {
                this.ListTapis0.ItemsSource = liste_decoupage.Where(o => o.numero == 0);
            }
        }

        public void UpdateDecoupage(Phase phase)
        {
            
            // Every mat, including 0, receives the phase first; only mat 0 then gets fresh group
            // and combat data.
            foreach (DecoupageTapis decoupage in this.liste_decoupage)
            {
                decoupage.UpdateDecoupage(phase);
            }
            List<vue_groupe> liste_groupe = new List<vue_groupe>();
            ICollection<vue_combat> liste_combat = new List<vue_combat>();
            using (JudoEntities entities = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                liste_groupe = entities.vue_groupe.ToList();
                liste_combat = entities.ListeCombat(AppGestion.Controles.DialogControleur.DC.competition.type).ToList();

            }
            // Mat 0 is recreated if the list does not yet hold it.
            DecoupageTapis decoupage0 = liste_decoupage.FirstOrDefault(o => o.numero == 0);
            if (decoupage0 == null)
            {
                decoupage0 = new DecoupageTapis(0);
                liste_decoupage.Add(decoupage0);
            }
            decoupage0.UpdateTapis(liste_groupe, liste_combat);

            // Runs even when read-only, so ListTapis0 gets a source after a split regardless of
            // the flag.
            this.ListTapis0.ItemsSource = liste_decoupage.Where(o => o.numero == 0);
            
        }
    }
}
