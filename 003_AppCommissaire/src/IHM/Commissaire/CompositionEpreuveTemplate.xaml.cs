/*
 * A user control that shows one team's judoka choices for one event of one fight and keeps
 * selections consistent. Ticking a checkbox writes that judoka into the matching encounter's side,
 * and unticking clears that side. Any other judoka selected for the same event is unselected, and
 * the chosen judoka is made inactive in the team's other events. All of this state is read and
 * written through the shared DialogControleur.DC instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AppCommissaire.Controles;
using KernelImpl.Noyau.Organisation;
using Telerik.Windows.Controls;
using AppCommissaire.noyau.Struct;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour CompositionEpreuveTemplate.xaml
    /// </summary>
    public partial class CompositionEpreuveTemplate : UserControl
    {
        /// <summary>
        /// The fight id, the team side (1 or 2) and this event's composition, fixed at
        /// construction.
        /// </summary>
        CompositionEquipeStruct _composition = null;
        int _combat = 0;
        int _equipe = 0;

        public CompositionEpreuveTemplate(int combat, int equipe, CompositionEquipeStruct composition)
        {
            InitializeComponent();
            _combat = combat;
            _equipe = equipe;
            _composition = composition;

            // XAML bindings resolve against the composition passed in.
            this.DataContext = _composition;
        }
        
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cbx = (CheckBox)sender;
            // The enclosing list is coloured to show whether this event has a judoka for this
            // team.
            ItemsControl items = cbx.ParentOfType<ItemsControl>();
            DialogControleur dialog = DialogControleur.DC;
            CompositionCombatStruct compo_combat = dialog.CompositionCombat.FirstOrDefault(o => o.Combat == _combat);
            Epreuve epreuve = dialog.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == _composition.epreuve);
            // Tag must hold a boxed int judoka id, or the unboxing cast throws.
            int judoka = (int)cbx.Tag;

            if (_equipe == 1)
            {
                this.ChangeCompoEpreuve(compo_combat, epreuve, judoka, cbx.IsChecked.Value, 1);
                // Green when at least one judoka is selected for this event on team 1, red when
                // none is.
                if(compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Where(o => o.estSelect).Count() > 0)
                    items.Background = new SolidColorBrush(Colors.Green);
                else
                    items.Background = new SolidColorBrush(Colors.Red);
            }

            // Any team number other than 1 or 2 changes nothing here, though the refresh check
            // below still runs.
            if (_equipe == 2)
            {
                this.ChangeCompoEpreuve(compo_combat, epreuve, judoka, cbx.IsChecked.Value, 2);
                if (compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Where(o => o.estSelect).Count() > 0)
                    items.Background = new SolidColorBrush(Colors.Green);
                else
                    items.Background = new SolidColorBrush(Colors.Red);
            }

            // The refresh happens only for the current fight, before its timer starts, and when
            // the current encounter is this event.
            if (_combat == dialog.GestionCombat.CurrentCombat.id &&
                !dialog.GestionCombat.GestionTemps.IsStartCombat &&
                dialog.GestionCombat.CurrentRencontre != null &&
                dialog.GestionCombat.CurrentRencontre.CatePoids == epreuve.id)
            {
                //Actualise les listes des epreuves
                var temp = dialog.GestionCombat.CurrentRencontre;
                // Setting null first makes the second assignment a real change rather than a
                // same-value assignment.
                dialog.GestionCombat.CurrentRencontre = null;
                dialog.GestionCombat.CurrentRencontre = temp;
            }
        }

        private void UpdateAllJudoka(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, bool statusJudoka, int num)
        {
            CompositionEquipeStruct epreuveEquipe = ((num == 1) ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) : compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id));

            if(statusJudoka)
            {
                // Example: judokas 5 and 7 are in this event with 7 selected, and 5 is ticked. 7
                // is unselected and the recursive call reactivates 7 elsewhere, then 5 is
                // deactivated in other events.
                foreach (SelectJudokaStruct cc in epreuveEquipe.composition)
                {
                    if (cc.judoka != judoka && cc.estSelect)
                    {
                        cc.estSelect = false;
                        this.UpdateAllJudoka(compo_combat, epreuve, cc.judoka, false, num);
                    }
                }
            }

            List<CompositionEquipeStruct> otherEpreuve = (num == 1) ? compo_combat.equipe1.Where(o => o.epreuve != epreuve.id).ToList() : compo_combat.equipe2.Where(o => o.epreuve != epreuve.id).ToList();

            foreach(CompositionEquipeStruct cott in otherEpreuve)
            {
                foreach(SelectJudokaStruct cc in cott.composition)
                {
                    if(cc.judoka == judoka)
                    {
                        // Selected here means inactive in other events, and unselected means
                        // active again.
                        cc.estActif = !statusJudoka;
                    }
                }
            }
        }

        private void ChangeCompoEpreuve(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, bool newvalue, int num)
        {
            DialogControleur dialog = DialogControleur.DC;
            // The encounter for this fight and event; num chooses judoka1 or judoka2.
            var ren = dialog.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.combat == compo_combat.Combat && o.CatePoids == epreuve.id);
            CompositionEquipeStruct epreuveEquipe = (num == 1) ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) : compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);
            

            if (newvalue && num == 1)
            {
                
                ren.judoka1 = judoka;
            }
            else if (!newvalue && num == 1)
            {
                ren.judoka1 = null;
            }
            else if (newvalue && num == 2)
            {
                
                ren.judoka2 = judoka;
            }
            else if (!newvalue && num == 2)
            {
                ren.judoka2 = null;
            }

            // The encounter is updated first, then the team's selection and activity flags.
            this.UpdateAllJudoka(compo_combat, epreuve, judoka, newvalue, num);
        }
    }
}
