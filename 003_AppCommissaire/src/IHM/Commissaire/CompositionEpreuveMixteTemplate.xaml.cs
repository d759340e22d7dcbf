/*
 * Lets the user pick, for one team side, the judoka for one category of a mixed event, through
 * checkboxes whose data context is a CompositionEquipeStruct. Each click puts the judoka into
 * judoka1 or judoka2 of the meeting for that bout and category, or clears that slot. It then keeps
 * a single ticked judoka in the category and disables or re-enables the same judoka in the side's
 * other categories through estActif. The list is coloured green when someone is ticked and red
 * when nobody is. The current meeting is assigned again if it belongs to this category and its
 * clock has not started.
 */
using AppCommissaire.Controles;
using AppCommissaire.noyau.Struct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Logique d'interaction pour CompositionEpreuveMixteTemplate.xaml
    /// </summary>
    public partial class CompositionEpreuveMixteTemplate : UserControl
    {
        /// <summary>
        /// One side's composition for one category; its epreuve field selects the category.
        /// </summary>
        CompositionEquipeStruct _composition = null;
        /// <summary>
        /// Bout id used to look up the combat composition and the meeting.
        /// </summary>
        int _combat = 0;
        /// <summary>
        /// Side, 1 or 2; other values leave every click without effect.
        /// </summary>
        int _equipe = 0;
        public CompositionEpreuveMixteTemplate(int combat, int equipe, CompositionEquipeStruct composition)
        {
            InitializeComponent();
            _combat = combat;
            _equipe = equipe;
            _composition = composition;
            this.DataContext = _composition;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox Tag is cast to int as the judoka id, so it must hold a boxed int; the
            // enclosing ItemsControl gets the status colour.
            CheckBox chk = (CheckBox)sender;
            ItemsControl itctrl = chk.ParentOfType<ItemsControl>();

            DialogControleur dialogControleur = DialogControleur.DC;
            CompositionCombatStruct compo_combat = dialogControleur.CompositionCombat.FirstOrDefault(o => o.Combat == _combat);
            KernelImpl.Noyau.Organisation.Epreuve epreuve = dialogControleur.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == _composition.epreuve);

            int judoka = (int)chk.Tag;
            if (_equipe == 1)
            {
                ChangeCompoEpreuve(compo_combat, epreuve, judoka, chk.IsChecked.Value, 1);
                // Counted after ChangeCompoEpreuve, so judokas unticked there are no longer
                // counted.
                itctrl.Background = compo_combat.equipe1.FirstOrDefault(o=>o.epreuve == epreuve.id).composition.Count(o=>o.estSelect == true) > 0 ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
            }
            if (_equipe == 2)
            {
                ChangeCompoEpreuve(compo_combat, epreuve, judoka, chk.IsChecked.Value, 2);
                itctrl.Background = compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Count(o => o.estSelect == true) > 0 ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
            }

            // When this is the current bout, not yet started, and the current meeting is this
            // category, it is set to null and back, so its setter runs again after the slot
            // changed.
            if (_combat == dialogControleur.GestionCombat.CurrentCombat.id
                && dialogControleur.GestionCombat.GestionTemps.IsStartCombat == false
                && dialogControleur.GestionCombat.CurrentRencontre != null
                && dialogControleur.GestionCombat.CurrentRencontre.CatePoids == epreuve.id)
            { 
                var currenRenc = dialogControleur.GestionCombat.CurrentRencontre;
                dialogControleur.GestionCombat.CurrentRencontre = null;
                dialogControleur.GestionCombat.CurrentRencontre = currenRenc;
            }

        }

        private void UpdateAllJudoka(CompositionCombatStruct compo_combat, KernelImpl.Noyau.Organisation.Epreuve epreuve, int? judoka, bool statusJudoka, int num)
        {
            // Number 1 selects equipe1; every other value selects equipe2.
            CompositionEquipeStruct compo_equipe = num == 1 ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) : compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);

            // A tick unticks every other ticked judoka here; the recursive call passes false,
            // which re-enables that judoka in the other categories and does not enter this block
            // again.
            if (statusJudoka)
            {
                // remettre a false tout les others
                foreach (SelectJudokaStruct sel in compo_equipe.composition)
                {
                    if (sel.judoka != judoka && sel.estSelect)
                    {
                        sel.estSelect = false;
                        UpdateAllJudoka(compo_combat, epreuve, sel.judoka, false, num);
                    }
                }
            }

            // Example: with judoka 4 ticked in category A, entries for 4 in categories B and C of
            // this side get estActif false; an untick makes them true again.
            List<CompositionEquipeStruct> compo_autres = num == 1 ? compo_combat.equipe1.Where(o => o.epreuve != epreuve.id).ToList() : compo_combat.equipe2.Where(o => o.epreuve != epreuve.id).ToList();
            foreach (CompositionEquipeStruct compo_autre in compo_autres)
            {
                foreach (SelectJudokaStruct sel in compo_autre.composition)
                {
                    if (sel.judoka == judoka)
                    {
                        sel.estActif = !statusJudoka;
                    }
                }
            }
        }

        private void ChangeCompoEpreuve(CompositionCombatStruct compo_combat, KernelImpl.Noyau.Organisation.Epreuve epreuve, int? judoka, bool newvalue, int num)
        {
            DialogControleur dialogControleur = DialogControleur.DC;
            // Meeting of this bout for this category; the side chooses judoka1 or judoka2, set to
            // the judoka on a tick and to null on an untick.
            KernelImpl.Noyau.Deroulement.Rencontre rencontre = dialogControleur.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.combat == compo_combat.Combat && o.CatePoids == epreuve.id);
            CompositionEquipeStruct compo_equipe = num == 1 ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) : compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);

            if (newvalue && num == 1)
            {
                rencontre.judoka1 = judoka;
            }
            else if (!newvalue && num == 1)
            {
                rencontre.judoka1 = null;
            }
            else if (newvalue && num == 2)
            {
                rencontre.judoka2 = judoka;
            }
            else if (!newvalue && num == 2)
            {
                rencontre.judoka2 = null;
            }
            // Called after the slot is written, so flags in this category and other categories
            // match the click.
            UpdateAllJudoka(compo_combat, epreuve, judoka, newvalue, num);
        }
    }
}
