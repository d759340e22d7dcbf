/*
 * Code-behind for the team commissioner window. It handles picking a combat and then one of its
 * unfinished rencontres, and shows score, fighter states and timers read from
 * DialogControleur.DC.GestionCombat. Selecting a combat copies an ordered snapshot of its open
 * rencontres into _rencontres while the shared Rencontres collection is locked. Judokas are then
 * filled in from a stored composition, or from the composition dialog when none is stored, before
 * the draw and the JudoTV broadcasts run. The other handlers map clicked control names to score
 * and state changes; the public Set/Start methods redraw the display from GestionScore and
 * GestionTemps.
 */
using KernelImpl.Noyau.Deroulement;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AppCommissaire.Controles;
using Application = System.Windows.Application;
using Style = System.Windows.Style;
using static KernelImpl.JudoData;
using AppCommissaire.noyau;
using AppCommissaire.noyau.Struct;
using System.Windows.Media.Animation;
using AppCommissaire.noyau.Enum;
using Tools;
using Image = System.Windows.Controls.Image;
using log4net;
using System.Collections;
using System.Windows.Forms;
using Tools.Enum;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Interaction logic for EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, ICommissaireWindow
    {
        /// <summary>
        /// Runs when the combat list selection changes. An empty selection clears the current
        /// combat and rencontre, binds an empty rencontre list and hides the composition button. A
        /// Combat item becomes current only when no combat is current or its id differs, so picking
        /// the same combat again keeps the button states. The combat's open rencontres are then
        /// rebuilt, and if there are any the judokas are set, the draw runs and JudoTV is updated.
        /// </summary>
        private void Combats_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Defaults to prompting for a combat; the prompts swap once a Combat item is found in
            // the selection.
            messageSelectCombat.Visibility = Visibility.Visible;
            messageSelectRencontre.Visibility = Visibility.Hidden;
            DialogControleur dc = DialogControleur.DC;

            // AddedItems is empty when the selection is cleared, so everything tied to the
            // previous combat is reset here.
            if (e.AddedItems.Count == 0)
            {
                DialogControleur.DC.GestionCombat.CurrentRencontre = null;
                // A new collection is bound, so the rencontre list and the _rencontres field refer
                // to the same empty list.
                _rencontres = new ObservableCollection<Rencontre>();
                Equipe_ListBoxRencontre.ItemsSource = _rencontres;
                DialogControleur.DC.GestionCombat.CurrentCombat = null;
                ButtonAfficherCompo.Visibility = Visibility.Collapsed;
                return;
            }

            // An added item that is not a Combat leaves everything unchanged, except the prompt
            // visibility already set above.
            if (e.AddedItems[0] is Combat combat)
            {
                // Comparing by id, not by reference, keeps the current combat when an object with
                // the same id is selected again.
                if (DialogControleur.DC.GestionCombat.CurrentCombat == null || DialogControleur.DC.GestionCombat.CurrentCombat.id != combat.id)
                {
                    DialogControleur.DC.GestionCombat.CurrentCombat = combat;
                    ButtonAfficherCompo.Visibility = Visibility.Visible;
                    ButtonAfficherVainqueur.Visibility = Visibility.Collapsed;
                }

                // In both branches the prompt switches to choosing a rencontre, and the same query
                // runs.
                if (DialogControleur.DC.ServerData.competition.IsProLeague())
                {
                    messageSelectCombat.Visibility = Visibility.Hidden;
                    messageSelectRencontre.Visibility = Visibility.Visible;


                    // The lock on the collection's SyncRoot is held for the whole using statement,
                    // and the ObservableCollection constructor fully enumerates the query inside
                    // it. _rencontres is therefore a snapshot: only rencontres of this combat with
                    // no vainqueur, ordered by CatePoids descending.
                    using (global::Tools.Outils.TimedLock lock_Rencontres = global::Tools.Outils.TimedLock.Lock(((DialogControleur.DC.ServerData.Deroulement.Rencontres as ICollection).SyncRoot)))
                        _rencontres = new ObservableCollection<Rencontre>(
                               from r in dc.ServerData.Deroulement.Rencontres
                               where r.combat == combat.id
                                    && (r.vainqueur == null)
                               orderby r.CatePoids descending
                               select r
                             );
                }
                else
                {
                    messageSelectCombat.Visibility = Visibility.Hidden;
                    messageSelectRencontre.Visibility = Visibility.Visible;

                    // Same snapshot as the other branch: only unfinished rencontres of this
                    // combat, by CatePoids descending, built while the collection is locked.
                    using (global::Tools.Outils.TimedLock lock_Rencontres = global::Tools.Outils.TimedLock.Lock(((DialogControleur.DC.ServerData.Deroulement.Rencontres as ICollection).SyncRoot)))
                        _rencontres = new ObservableCollection<Rencontre>(
                            from r in dc.ServerData.Deroulement.Rencontres
                            where r.combat == combat.id
                                && (r.vainqueur == null)
                            orderby r.CatePoids descending
                            select r
                        );
                }
                // Binding the new snapshot replaces whatever list the previous combat showed.
                Equipe_ListBoxRencontre.ItemsSource = _rencontres;

                // When every rencontre of the combat already has a vainqueur, the composition,
                // draw and JudoTV steps are all skipped.
                if (_rencontres.Count != 0)
                {
                    DialogControleur.SPECT.CacherVainqueur();
                    DialogControleur.SPECT.ShowEquipes();

                    // A stored composition is found by combat id; null means none was recorded for
                    // this combat yet.
                    CompositionCombatStruct CompositionCourante =
                            dc.CompositionCombat.FirstOrDefault(o => o.Combat == combat.id);

                    // Without a stored composition, the modal dialog collects one. ShowDialog
                    // blocks until it closes.
                    if (CompositionCourante == null)
                    {
                        CompositionEquipeWindow COMPO = new CompositionEquipeWindow(combat);
                        COMPO.WindowState = WindowState.Maximized;
                        COMPO.ShowDialog();
                    
                        // UpdateRencontre runs only when the dialog returns true; cancelling or
                        // closing it goes straight on to the draw.
                        if (COMPO.DialogResult == true)
                        {
                            DialogControleur.DC.GestionCombat.UpdateRencontre();                        
                        }
                    }
                    else
                    {
                        // Each rencontre takes, for each team, the composition entry whose epreuve
                        // equals its CatePoids, then the first judoka of that entry flagged
                        // estSelect. For example, a rencontre with CatePoids X reads the epreuve X
                        // entry of equipe1 for judoka1 and the epreuve X entry of equipe2 for
                        // judoka2.
                        foreach (Rencontre rencontre in _rencontres)
                        {
                            CompositionEquipeStruct equipe1 =
                                CompositionCourante.equipe1
                                .FirstOrDefault(i => i.epreuve == rencontre.CatePoids);

                            CompositionEquipeStruct equipe2 =
                                CompositionCourante.equipe2
                                    .FirstOrDefault(i => i.epreuve == rencontre.CatePoids);

                            SelectJudokaStruct judoka1 =
                               equipe1.composition
                               .FirstOrDefault(o => o.estSelect);

                            SelectJudokaStruct judoka2 =
                               equipe2.composition
                               .FirstOrDefault(o => o.estSelect);

                            // The null-conditional leaves judoka1 or judoka2 null when no judoka
                            // of that entry is flagged estSelect.
                            rencontre.judoka1 = judoka1?.judoka;
                            rencontre.judoka2 = judoka2?.judoka;
                          }

                    }                  
                    
                    // Runs after the judokas are set, in both the dialog path and the stored
                    // composition path, and receives the ordered snapshot.
                    Outils.TirageRencontre(_rencontres, combat, dc);

                    // The selected combat is sent first, then the combat list.
                    DialogControleur.DC.GestionJudoTV.EnvoieCombatSelectionne();
                    DialogControleur.DC.GestionJudoTV.EnvoieListCombats();
                }
                // ListBoxRencontres is a different control from Equipe_ListBoxRencontre; its
                // selection is cleared only when it holds no items.
                if (ListBoxRencontres.Items.Count == 0)
                {
                    ListBoxRencontres.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Runs when the rencontre list selection changes. The select-rencontre prompt is shown
        /// first and is hidden again only when a rencontre is actually chosen.
        /// </summary>
        private void Rencontre_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            messageSelectRencontre.Visibility = Visibility.Visible;

            // A cleared selection drops the current rencontre and calls
            // DialogControleur.SPECT.ShowEquipes.
            if (e.AddedItems.Count == 0)
            {
                DialogControleur.DC.GestionCombat.CurrentRencontre = null;
                DialogControleur.SPECT.ShowEquipes();
                return;
            }
            else
            {
                // The chosen rencontre becomes current before EnvoieRencontreSelectionne runs, so
                // that call sees the new rencontre.
                Rencontre rencontre = e.AddedItems[0] as Rencontre;
                DialogControleur.DC.GestionCombat.CurrentRencontre = rencontre;
                messageSelectRencontre.Visibility = Visibility.Hidden;
                DialogControleur.DC.GestionJudoTV.EnvoieRencontreSelectionne();
            }
        }
        #region Rencontre
        /// <summary>
        /// Redraws both fighters' Ippon, Waza-ari, Yuko and Shido counts from GestionScore.Score.
        /// Each *_tmp value is handled on its own: a non-zero value enables that side's validate
        /// and remove osaekomi buttons and starts the matching storyboard. A zero value sets the
        /// text opacity back to 1 and stops the storyboard. This method only ever enables those
        /// buttons, never disables them.
        /// </summary>
        public void SetScore()
        {
            DialogControleur dc = DialogControleur.DC;
            // GetIppon and GetWaza take the fighter number, 1 or 2, plus a false flag; GetYuko and
            // GetShido take only the fighter number.
            IpponText1.Text = dc.GestionCombat.GestionScore.Score.GetIppon(1, false).ToString();
            IpponText2.Text = dc.GestionCombat.GestionScore.Score.GetIppon(2, false).ToString();
            WazaAriText1.Text = dc.GestionCombat.GestionScore.Score.GetWaza(1, false).ToString();
            WazaAriText2.Text = dc.GestionCombat.GestionScore.Score.GetWaza(2, false).ToString();
            YukoText1.Text = dc.GestionCombat.GestionScore.Score.GetYuko(1).ToString();
            YukoText2.Text = dc.GestionCombat.GestionScore.Score.GetYuko(2).ToString();

            ShidoText1.Text = dc.GestionCombat.GestionScore.Score.GetShido(1).ToString();
            ShidoText2.Text = dc.GestionCombat.GestionScore.Score.GetShido(2).ToString();


            // The storyboard is fetched by resource key; the Ippon, Waza and Yuko blocks for each
            // side repeat the same begin-or-stop pattern.
            Storyboard storyboardIppon1 = this.Resources["StoryboardIppon1"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Ippon1_tmp != 0)
            {
                ButValidOsaekomi1.IsEnabled = true;
                ButRemoveOsaekomi1.IsEnabled = true;
                storyboardIppon1.Begin();
            }
            else
            {
                // Opacity is set back to 1 so the text is fully shown again once no pending value
                // exists.
                IpponText1.Opacity = 1;
                storyboardIppon1.Stop();
            }
            Storyboard storyboardIppon2 = this.Resources["StoryboardIppon2"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Ippon2_tmp != 0)
            {
                ButValidOsaekomi2.IsEnabled = true;
                ButRemoveOsaekomi2.IsEnabled = true;
                storyboardIppon2.Begin();
            }
            else
            {
                IpponText2.Opacity = 1;
                storyboardIppon2.Stop();
            }
            Storyboard storyboardWaza1 = this.Resources["StoryboardWaza1"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Waza1_tmp != 0)
            {
                ButValidOsaekomi1.IsEnabled = true;
                ButRemoveOsaekomi1.IsEnabled = true;
                storyboardWaza1.Begin();
            }
            else
            {
                WazaAriText1.Opacity = 1;
                storyboardWaza1.Stop();
            }
            Storyboard storyboardWaza2 = this.Resources["StoryboardWaza2"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Waza2_tmp != 0)
            {
                ButValidOsaekomi2.IsEnabled = true;
                ButRemoveOsaekomi2.IsEnabled = true;
                storyboardWaza2.Begin();
            }
            else
            {
                WazaAriText2.Opacity = 1;
                storyboardWaza2.Stop();
            }
            Storyboard storyboardYuko1 = this.Resources["StoryboardYuko1"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Yuko1_tmp != 0)
            {
                ButValidOsaekomi1.IsEnabled = true;
                ButRemoveOsaekomi1.IsEnabled = true;
                storyboardYuko1.Begin();
            }
            else
            {
                YukoText1.Opacity = 1;
                storyboardYuko1.Stop();
            }
            Storyboard storyboardYuko2 = this.Resources["StoryboardYuko2"] as Storyboard;
            if (dc.GestionCombat.GestionScore.Score.Yuko2_tmp != 0)
            {
                ButValidOsaekomi2.IsEnabled = true;
                ButRemoveOsaekomi2.IsEnabled = true;
                storyboardYuko2.Begin();
            }
            else
            {
                YukoText2.Opacity = 1;
                storyboardYuko2.Stop();
            }
        }
        /// <summary>
        /// Shared click handler for the score buttons. The fighter, the score element and the
        /// action are all read from the lower-cased button Name. For example, ShidoAdd2 gives
        /// fighter 2, Shido and Add, and calls SetScore(2, Shido, Add, false). It returns at once
        /// only when neither a rencontre nor a combat is current.
        /// </summary>
        private void AddPoints(object sender, RoutedEventArgs e)
        {
            if (DialogControleur.DC.GestionCombat.CurrentRencontre == null && DialogControleur.DC.GestionCombat.CurrentCombat == null)
                return;

            // Keeps 0 when the name contains neither "1" nor "2", and that 0 is what SetScore
            // receives.
            int competiteur = 0;
            ScoreElementModifiedEnum scoreElement = ScoreElementModifiedEnum.Ippon;
            ScoreModifiedTypeEnum actionType = ScoreModifiedTypeEnum.Add;
            RadButton source = ((RadButton)sender);

            // "1" is tested before "2", so a name containing both digits counts as fighter 1.
            if (source.Name.ToLower().Contains("1"))
            {
                competiteur = 1;

                // ShidoText1 is read before SetScore changes the score. Adding a shido while the
                // text shows "2" disables the add button after this third shido. Any other shido
                // button on this side enables it again.
                if (source.Name.ToLower().Contains("shidoadd") && ShidoText1.Text == "2")
                {
                    ShidoAdd1.IsEnabled = false;
                }
                else if (source.Name.ToLower().Contains("shido"))
                {
                    ShidoAdd1.IsEnabled = true;
                }
            }
            else if (source.Name.ToLower().Contains("2"))
            {
                competiteur = 2;

                // Same shido rule for fighter 2: adding while ShidoText2 shows "2" disables
                // ShidoAdd2, and any other shido click enables it.
                if (source.Name.ToLower().Contains("shidoadd") && ShidoText2.Text == "2")
                {
                    ShidoAdd2.IsEnabled = false;
                }
                else if (source.Name.ToLower().Contains("shido"))
                {
                    ShidoAdd2.IsEnabled = true;
                }
            }

            // The first match wins, in the order ippon, wazaari, yuko, shido, kinza. A name
            // matching none keeps the Ippon default.
            if (source.Name.ToLower().Contains("ippon"))
            {
                scoreElement = ScoreElementModifiedEnum.Ippon;
            }
            else if (source.Name.ToLower().Contains("wazaari"))
            {
                scoreElement = ScoreElementModifiedEnum.WazaAri;
            }
            else if (source.Name.ToLower().Contains("yuko"))
            {
                scoreElement = ScoreElementModifiedEnum.Yuko;
            }
            else if (source.Name.ToLower().Contains("shido"))
            {
                scoreElement = ScoreElementModifiedEnum.Shido;
            }
            else if (source.Name.ToLower().Contains("kinza"))
            {
                scoreElement = ScoreElementModifiedEnum.Kinza;
            }

            // "add" is tested before "remove". A name with neither keeps the Add default.
            if (source.Name.ToLower().Contains("add"))
            {
                actionType = ScoreModifiedTypeEnum.Add;
            }
            else if (source.Name.ToLower().Contains("remove"))
            {
                actionType = ScoreModifiedTypeEnum.Substract;
            }

            DialogControleur.DC.GestionCombat.GestionScore.SetScore(competiteur, scoreElement, actionType, false);
        }
        #endregion
        #region Situations

        /// <summary>
        /// Runs when a state checkbox is clicked and no-ops without a current rencontre. It starts
        /// from both fighters' current states and changes only the clicked side. A ticked box sets
        /// its state, and an unticked box resets that side to Normal. Mapping: Vainqueur to
        /// Vainqueur, A to Absent, M to Malade, F to ForfaitMateriel, H to Hors_Tapis, X to
        /// ExclusionMedical; the suffix 1 or 2 picks the fighter.
        /// </summary>
        private void Etat_Click(object sender, RoutedEventArgs e)
        {
            if (DialogControleur.DC.GestionCombat.CurrentRencontre == null)
                return;

            EtatCombattantEnum etat1 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant1;
            EtatCombattantEnum etat2 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant2;

            // The switch matches on the control Name, so a name outside the listed cases leaves
            // both states as read.
            var sourceName = (sender as System.Windows.Controls.CheckBox).Name;
            switch (sourceName)
            {
                case "Vainqueur1":
                    {
                        if (Vainqueur1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.Vainqueur;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "Vainqueur2":
                    {
                        if (Vainqueur2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.Vainqueur;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "A1":
                    {
                        if (A1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.Absent;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "A2":
                    {
                        if (A2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.Absent;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "M1":
                    {
                        if (M1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.Malade;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "M2":
                    {
                        if (M2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.Malade;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "F1":
                    {
                        if (F1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.ForfaitMateriel;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "F2":
                    {
                        if (F2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.ForfaitMateriel;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "H1":
                    {
                        if (H1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.Hors_Tapis;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "H2":
                    {
                        if (H2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.Hors_Tapis;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "X1":
                    {
                        if (X1.IsChecked.Value)
                        {
                            etat1 = EtatCombattantEnum.ExclusionMedical;
                        }
                        else
                        {
                            etat1 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
                case "X2":
                    {
                        if (X2.IsChecked.Value)
                        {
                            etat2 = EtatCombattantEnum.ExclusionMedical;
                        }
                        else
                        {
                            etat2 = EtatCombattantEnum.Normal;
                        }
                        break;
                    }
            }

            // Both states are written back every time, including the side that did not change.
            DialogControleur.DC.GestionCombat.GestionScore.SetEtat(etat1, 1);
            DialogControleur.DC.GestionCombat.GestionScore.SetEtat(etat2, 2);
        }

        /// <summary>
        /// Redraws the state checkboxes and the Shido and Ippon texts from the score's fighter
        /// states. Each box is ticked only when its state is the current one, so at most one box
        /// per side is ticked, and none for Normal. After the numeric shido counts are written, a
        /// special state replaces its side's shido text with a letter and shows "1" in the
        /// opponent's Ippon text. This changes only the displayed text, not the score.
        /// </summary>
        public void SetEtat()
        {
            DialogControleur dc = DialogControleur.DC;
            EtatCombattantEnum etat1 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant1;
            EtatCombattantEnum etat2 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant2;

            Vainqueur1.IsChecked = etat1 == EtatCombattantEnum.Vainqueur;
            Vainqueur2.IsChecked = etat2 == EtatCombattantEnum.Vainqueur;
            A1.IsChecked = etat1 == EtatCombattantEnum.Absent;
            A2.IsChecked = etat2 == EtatCombattantEnum.Absent;
            M1.IsChecked = etat1 == EtatCombattantEnum.Malade;
            M2.IsChecked = etat2 == EtatCombattantEnum.Malade;
            F1.IsChecked = etat1 == EtatCombattantEnum.ForfaitMateriel;
            F2.IsChecked = etat2 == EtatCombattantEnum.ForfaitMateriel;
            H1.IsChecked = etat1 == EtatCombattantEnum.Hors_Tapis;
            H2.IsChecked = etat2 == EtatCombattantEnum.Hors_Tapis;
            X1.IsChecked = etat1 == EtatCombattantEnum.ExclusionMedical;
            X2.IsChecked = etat2 == EtatCombattantEnum.ExclusionMedical;

            // Numeric counts are written first so the state letters below can replace them.
            ShidoText1.Text = dc.GestionCombat.GestionScore.Score.Shido1.ToString();
            ShidoText2.Text = dc.GestionCombat.GestionScore.Score.Shido2.ToString();

            // Each state gives its side a letter (A, M, F, H or X) and the opponent "1". Because
            // at most one box per side is ticked, at most one block applies per side.
            if (A1.IsChecked.Value)
            {
                ShidoText1.Text = "A";
                IpponText2.Text = "1";
            }
            if (A2.IsChecked.Value)
            {
                ShidoText2.Text = "A";
                IpponText1.Text = "1";
            }
            if (M1.IsChecked.Value)
            {
                ShidoText1.Text = "M";
                IpponText2.Text = "1";
            }
            if (M2.IsChecked.Value)
            {
                ShidoText2.Text = "M";
                IpponText1.Text = "1";
            }
            if (F1.IsChecked.Value)
            {
                ShidoText1.Text = "F";
                IpponText2.Text = "1";
            }
            if (F2.IsChecked.Value)
            {
                ShidoText2.Text = "F";
                IpponText1.Text = "1";
            }
            if (H1.IsChecked.Value)
            {
                ShidoText1.Text = "H";
                IpponText2.Text = "1";
            }
            if (H2.IsChecked.Value)
            {
                ShidoText2.Text = "H";
                IpponText1.Text = "1";
            }
            if (X1.IsChecked.Value)
            {
                ShidoText1.Text = "X";
                IpponText2.Text = "1";
            }
            if (X2.IsChecked.Value)
            {
                ShidoText2.Text = "X";
                IpponText1.Text = "1";
            }
            // A shido text of exactly "3" gives the opponent "1" in Ippon; a text already replaced
            // by a letter never matches. Example: Shido2 = 3 with fighter 2 Normal shows "3" and
            // sets IpponText1 to "1".
            if (ShidoText2.Text == "3")
            {
                IpponText1.Text = "1";
            }
            if (ShidoText1.Text == "3")
            {
                IpponText2.Text = "1";
            }
        }
        #endregion        
        #region Time 

        /// <summary>
        /// Timer 0 writes the main clock as minutes and two-digit seconds, e.g. 125 s shows "2:05".
        /// Timers 1 and 2 write only the seconds part plus " s", so 12 s shows "12 s" and 65 s
        /// shows "05 s". Timer 1 also sets fighter 2's score texts back to full opacity, and timer
        /// 2 does the same for fighter 1. Any other timer value changes nothing.
        /// </summary>
        public void SetTimer(int timer, TimeSpan time)
        {
            if (timer == 0)
            {
                TextBlockTime.Text = time.ToString(@"m\:ss");
            }
            else if (timer == 1)
            {
                TextBlockTime1.Text = time.ToString(@"ss") + " s";
                IpponText2.Opacity = 1; WazaAriText2.Opacity = 1; YukoText2.Opacity = 1;
            }
            else if (timer == 2)
            {
                TextBlockTime2.Text = time.ToString(@"ss") + " s";
                IpponText1.Opacity = 1; WazaAriText1.Opacity = 1; YukoText1.Opacity = 1;
            }
        }

        /// <summary>
        /// Timer 0 colours the main clock yellow in golden score and white otherwise, then locks
        /// saving and both lists and enables the in-fight buttons. Timers 1 and 2 show that side's
        /// osaekomi display and either resume the storyboards or build new ones. tI, tW, tY and
        /// timemax are passed through unchanged to construct_Storyboard.
        /// </summary>
        public void StartTimer(int timer, double time, TimeSpan timemax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
        {
            switch (timer)
            {
                case 0:
                    {
                        if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
                        {
                            // A combat with isNewCombat takes golden score from its own
                            // goldenScore flag. Otherwise, and when no combat is current,
                            // GestionTemps.IsInGoldenScore decides.
                            if (DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
                            {
                                if (DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore)
                                {
                                    TextBlockTime.Foreground =
                                        new System.Windows.Media.SolidColorBrush
                                        {
                                            Color = System.Windows.Media.Colors.Yellow
                                        };
                                }
                                else
                                {
                                    TextBlockTime.Foreground =
                                        new System.Windows.Media.SolidColorBrush
                                        {
                                            Color = System.Windows.Media.Colors.White
                                        };
                                }
                            }
                            else
                            {
                                if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                                {
                                    TextBlockTime.Foreground =
                                        new System.Windows.Media.SolidColorBrush
                                        {
                                            Color = System.Windows.Media.Colors.Yellow
                                        };
                                }
                                else
                                {
                                    TextBlockTime.Foreground =
                                        new System.Windows.Media.SolidColorBrush
                                        {
                                            Color = System.Windows.Media.Colors.White
                                        };
                                }
                            }
                        }
                        else
                        {
                            if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
                            {
                                TextBlockTime.Foreground =
                                    new System.Windows.Media.SolidColorBrush
                                    {
                                        Color = System.Windows.Media.Colors.Yellow
                                    };
                            }
                            else
                            {
                                TextBlockTime.Foreground =
                                    new System.Windows.Media.SolidColorBrush
                                    {
                                        Color = System.Windows.Media.Colors.White
                                    };
                            }
                        }
                        // While the main clock runs, saving and both selection lists are disabled,
                        // so the current combat and rencontre cannot be changed mid-fight.
                        // LabelHajime then shows "Mate".
                        ButSaveCombat.IsEnabled = false;
                        ListBoxCombats.IsEnabled = false;
                        ListBoxRencontres.IsEnabled = false;
                        ButSonomama.IsEnabled = true;
                        LabelHajime.Content = "Mate";
                        ButOsaekomi1.IsEnabled = true;
                        ButOsaekomi2.IsEnabled = true;
                        ButHajime.IsEnabled = true;
                        break;
                    }
                // Fighter 1's osaekomi display is shown, with its label switched to "Toketa".
                case 1:
                    TextBlockTime1.Visibility = Visibility.Visible;
                    LabelOsaekomi1.Content = "Toketa";
                    TextBlockTime1.Visibility = Visibility.Visible;
                    R1.Visibility = Visibility.Visible;
                    // The flag is true when either fighter's osaekomi is marked started in
                    // GestionTemps.
                    bool osaekomi = false;

                    osaekomi = osaekomi || DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1;
                    osaekomi = osaekomi || DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2;

                    // With a non-zero time, a running osaekomi and an existing storyboard, both
                    // storyboards resume instead of being rebuilt.
                    if (time != 0 && osaekomi && _storyboard1 != null)
                    {
                        _storyboard1.Resume();
                        if (_storyboard2 != null)
                            _storyboard2.Resume();
                    }
                    else if (time == 0)
                    {
                        construct_Storyboard(1, timemax, tI, tW, tY);
                        if (R2.Visibility == Visibility.Collapsed)
                        {
                            construct_Storyboard(2, timemax, tI, tW, tY);
                        }
                    }
                    break;
                // Mirror of case 1 for fighter 2: shows its display and label, then resumes or
                // rebuilds.
                case 2:
                    TextBlockTime2.Visibility = Visibility.Visible;
                    LabelOsaekomi2.Content = "Toketa";
                    TextBlockTime2.Visibility = Visibility.Visible;
                    R2.Visibility = Visibility.Visible;

                    bool osaekomi1 = false;
                    osaekomi1 = osaekomi1 || DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1;
                    osaekomi1 = osaekomi1 || DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2;

                    // Resumes fighter 2's storyboard first, then fighter 1's if it exists.
                    if (time != 0 && osaekomi1 && _storyboard2 != null)
                    {
                        _storyboard2.Resume();
                        if (_storyboard1 != null)
                            _storyboard1.Resume();
                    }
                    else if (time == 0)
                    {
                        construct_Storyboard(2, timemax, tI, tW, tY);
                        if (R1.Visibility == Visibility.Collapsed)
                        {
                            construct_Storyboard(1, timemax, tI, tW, tY);
                        }
                    }
                    break;
            }
        }
       
        #endregion        
    }
}
