/*
 * Lets an operator reopen a combat that already has a result, change its score, penalties, winner
 * and fighter states, and send the corrected result again. The constructor copies the keys of the
 * controller's combat and rencontre result collections into two lists. Picking an entry in either
 * list goes through SetCurrent, which fills the names, score digits, shido counts and state boxes,
 * and loads the private counters that mirror them. The plus and minus buttons and the state boxes
 * edit those counters and fields, then SetEtat and SetScore redraw the controls. Saving reads the
 * controls back, rebuilds the combat picked in the combat list, refreshes its sheets, sends it,
 * replaces it in the result collection, redraws the main screen's pending list and writes to file.
 */
using System.Collections.Generic;
using System.Linq;
using Tools.Enum;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Interaction logic for UndoCombatWindow.xaml
    /// </summary>
    public partial class UndoCombatWindow : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Ippon
        /// </summary>
        int Ippon1 = 0;
        /// <summary>
        /// Ippon
        /// </summary>
        int Ippon2 = 0;
        /// <summary>
        /// Wazari
        /// </summary>
        int Waza1 = 0;
        /// <summary>
        /// Wazari
        /// </summary>
        int Waza2 = 0;
        /// <summary>
        /// Yuko.
        /// </summary>
        int Yuko1 = 0;
        /// <summary>
        /// Yuko.
        /// </summary>
        int Yuko2 = 0;
        /// <summary>
        /// Shido counters for each side, loaded by SetCurrent and changed by AddPoints; Save reads
        /// these only when the shido text box does not parse as a number, such as when it shows a
        /// state letter.
        /// </summary>
        int Shido1 = 0;
        int Shido2 = 0;
        /// <summary>
        /// Kinza values for the loaded combat, passed unchanged to combat.Save; SetCurrent sets
        /// them to zero when the competition does not display kinzas.
        /// </summary>
        int kinza1 = 0;
        int kinza2 = 0;

        /// <summary>
        /// State of each fighter as SetEtat draws it; Etat_Click sets it from a state box, and
        /// SetCurrent sets it from the stored code.
        /// </summary>
        EtatCombattantEnum etat1 = EtatCombattantEnum.Combat;
        EtatCombattantEnum etat2 = EtatCombattantEnum.Combat;
        /// <summary>
        /// Builds the two pick lists, hiding each list that turns out empty; colours are set first
        /// so the J1 and J2 brushes exist before the bindings use them.
        /// </summary>
        public UndoCombatWindow()
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
            SetCouleurs();
            Controles.DialogControleur DC = Controles.DialogControleur.DC;
            IList<KernelImpl.Noyau.Deroulement.Combat> combats = null;
            // The keys are copied with ToList while the collection's SyncRoot is held, so the list
            // stays fixed even if another thread later adds results.
            using (global::Tools.Outils.TimedLock.Lock((DC.ResultsCombats as System.Collections.ICollection).SyncRoot))
            {
                combats = DC.ResultsCombats.Select(o => o.Key).ToList();
            }
            // The list box is bound to the copied list, so results recorded after the window opens
            // do not appear in it.
            ListBoxUndoCombats.ItemsSource = combats;
            if (combats.Count == 0)
            {
                ListBoxUndoCombats.Visibility = System.Windows.Visibility.Collapsed;
            }
            IList<KernelImpl.Noyau.Deroulement.Rencontre> rencontres = null;
            // Same snapshot as for combats, taken under the rencontre collection's own SyncRoot.
            using (global::Tools.Outils.TimedLock.Lock((DC.ResultsRencontres as System.Collections.ICollection).SyncRoot))
            {
                rencontres = DC.ResultsRencontres.Select(o => o.Key).ToList();
            }
            ListBoxUndoRencontres.ItemsSource = rencontres;
            if (rencontres.Count == 0)
            {
                ListBoxUndoRencontres.Visibility = System.Windows.Visibility.Collapsed;
            }
            InitKinzas();
        }
        public void InitKinzas()
        {
        }
        /// <summary>
        /// Points the J1 and J2 resource keys at the colour resources named after the controller's
        /// colour for each side, e.g. a colour value Blue picks ColorBlueBackground and
        /// ColorBlueForeground.
        /// </summary>
        public void SetCouleurs()
        {
            Controles.DialogControleur DC = Controles.DialogControleur.DC;
            // The old keys are removed first because ResourceDictionary.Add throws when the key is
            // already present, which would happen on a second call.
            Resources.Remove("J1Background");
            Resources.Remove("J1Foreground");
            Resources.Remove("J2Background");
            Resources.Remove("J2Foreground");
            Resources.Add("J1Background", Resources["Color" + DC.couleur1.ToString() + "Background"]);
            Resources.Add("J1Foreground", Resources["Color" + DC.couleur1.ToString() + "Foreground"]);
            Resources.Add("J2Background", Resources["Color" + DC.couleur2.ToString() + "Background"]);
            Resources.Add("J2Foreground", Resources["Color" + DC.couleur2.ToString() + "Foreground"]);
        }
        /// <summary>
        /// mouse selection for editing combat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxUndoRencontres_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Controles.DialogControleur DC = Controles.DialogControleur.DC;
            // Only a Rencontre item passes the cast; clearing the selection yields null and leaves
            // the edit panel unchanged.
            KernelImpl.Noyau.Deroulement.Rencontre rencontre = ListBoxUndoRencontres.SelectedItem as KernelImpl.Noyau.Deroulement.Rencontre;
            if (rencontre == null)
            {
                return;
            }

            // The rencontre carries no kinzas, so they come from the combat whose id matches
            // rencontre.combat; with no match both are passed as zero.
            KernelImpl.Noyau.Deroulement.Combat combat = Controles.DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == rencontre.combat);
            KernelImpl.Noyau.Participants.Judoka j1 = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka1);
            KernelImpl.Noyau.Participants.Judoka j2 = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka2);
            // Only the panel is loaded here; Save acts on the combat list's selection, so a
            // rencontre picked alone gives Save nothing to save.
            SetCurrent(j1, j2, rencontre.score1, rencontre.score2, rencontre.penalite1, rencontre.penalite2, rencontre.etatJ1, rencontre.etatJ2, combat == null ? 0 : combat.kinza1, combat == null ? 0 : combat.kinza2);

        }
        /// <summary>
        /// mouse selection for editing combat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxUndoCombats_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Controles.DialogControleur DC = Controles.DialogControleur.DC;
            // The picked combat is the one Save later reads back through SelectedItem.
            KernelImpl.Noyau.Deroulement.Combat combat = ListBoxUndoCombats.SelectedItem as KernelImpl.Noyau.Deroulement.Combat;
            if (combat == null)
            {
                return;
            }

            // Fighters are found by id among the server participants; an id with no match yields
            // null and an empty name in SetCurrent.
            KernelImpl.Noyau.Participants.Judoka j1 = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == combat.participant1);
            KernelImpl.Noyau.Participants.Judoka j2 = DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == combat.participant2);

            SetCurrent(j1, j2, combat.score1, combat.score2, combat.penalite1, combat.penalite2, combat.etatJ1, combat.etatJ2, combat.kinza1, combat.kinza2);

        }

        /// <summary>
        /// setup edit panni value and colors from combat
        /// </summary>
        private void SetCurrent(KernelImpl.Noyau.Participants.Judoka j1, KernelImpl.Noyau.Participants.Judoka j2, int s1, int s2, int pen1, int pen2, int etat1, int etat2, int kinza1_value, int kinza2_value)
        {
            // Resets the panel from a stored result: names, the three score digits, shido counts,
            // state boxes, the state fields and the kinza fields, first for side 1 and then for
            // side 2.
            InitKinzas();

            // A missing fighter gives an empty name, so a previous selection's name does not
            // linger.
            if (j1 != null)
            {
                Nom1.Text = j1.prenom + " " + j1.nom;
            }
            else
            {
                Nom1.Text = "";
            }

            if (j2 != null)
            {
                Nom2.Text = j2.prenom + " " + j2.nom;
            }
            else
            {
                Nom2.Text = "";
            }
            // The score is a three digit number, one digit per level: hundreds for ippon, tens for
            // waza-ari, units for yuko. Padding to three characters gives, e.g., s1 = 12 becomes
            // "012": ippon 0, waza-ari 1, yuko 2. The split assumes a value from 0 to 999; from
            // 1000 up only the first three digits are read.
            string score = "";
            if (s1 >= 100)
            {
                score = s1.ToString();
            }
            else if (s1 >= 10)
            {
                score = "0" + s1.ToString();
            }
            else
            {
                score = "00" + s1.ToString();
            }
            // Each digit fills both its text box and its counter, so later plus or minus clicks
            // start from the loaded value.
            IpponText1.Text = score.ElementAt(0).ToString();
            Ippon1 = int.Parse(score.ElementAt(0).ToString());
            WazaAriText1.Text = score.ElementAt(1).ToString();
            Waza1 = int.Parse(score.ElementAt(1).ToString());
            YukoText1.Text = score.ElementAt(2).ToString();
            Yuko1 = int.Parse(score.ElementAt(2).ToString());

            // The shido count is stored whole, not split into digits.
            ShidoText1.Text = pen1.ToString();
            Shido1 = pen1;

            // State codes map to boxes: 7 winner, 2 A, 3 F, 4 M, 5 H, 6 X; any other code leaves
            // every box unchecked. At most one box is checked, since the code can match only one
            // value.
            Vainqueur1.IsChecked = (etat1 == 7);
            A1.IsChecked = (etat1 == 2);
            M1.IsChecked = (etat1 == 4);
            F1.IsChecked = (etat1 == 3);
            H1.IsChecked = (etat1 == 5);
            X1.IsChecked = (etat1 == 6);

            score = "";
            if (s2 >= 100)
            {
                score = s2.ToString();
            }
            else if (s2 >= 10)
            {
                score = "0" + s2.ToString();
            }
            else
            {
                score = "00" + s2.ToString();
            }
            IpponText2.Text = score.ElementAt(0).ToString();
            Ippon2 = int.Parse(score.ElementAt(0).ToString());
            WazaAriText2.Text = score.ElementAt(1).ToString();
            Waza2 = int.Parse(score.ElementAt(1).ToString());
            YukoText2.Text = score.ElementAt(2).ToString();
            Yuko2 = int.Parse(score.ElementAt(2).ToString());

            ShidoText2.Text = pen2.ToString();
            Shido2 = pen2;

            Vainqueur2.IsChecked = (etat2 == 7);
            A2.IsChecked = (etat2 == 2);
            M2.IsChecked = (etat2 == 4);
            F2.IsChecked = (etat2 == 3);
            H2.IsChecked = (etat2 == 5);
            X2.IsChecked = (etat2 == 6);
            // The stored codes 2 to 7 are the values of the states the boxes show; any other code is Combat.
            this.etat1 = etat1 >= 2 && etat1 <= 7 ? (EtatCombattantEnum)etat1 : EtatCombattantEnum.Combat;
            this.etat2 = etat2 >= 2 && etat2 <= 7 ? (EtatCombattantEnum)etat2 : EtatCombattantEnum.Combat;
            // Kinzas are kept only when the competition shows them; otherwise both fields become
            // zero and Save writes zero kinzas.
            if (Controles.DialogControleur.DC.ServerData.competition.afficheKinzas)
            {
                kinza1 = kinza1_value;
                kinza2 = kinza2_value;
            }
            else
            {
                kinza1 = 0;
                kinza2 = 0;
            }
        }
        private void ButSaveCombat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Controles.DialogControleur DC = Controles.DialogControleur.DC;

            // Save works only from the combat list; a picked rencontre is not saved here.
            KernelImpl.Noyau.Deroulement.Combat combat = ListBoxUndoCombats.SelectedItem as KernelImpl.Noyau.Deroulement.Combat;
            // A missing selection or a negative combat id ends the save with nothing changed.
            if (combat == null || combat.id < 0)
            {
                return;
            }

            // Rebuilds the score from the three boxes as ippon times 100, plus waza-ari times 10,
            // plus yuko. Example: 1, 2 and 0 give 120. A counter raised past 9 still adds in:
            // waza-ari 12 adds 120. A box holding anything other than a whole number makes
            // int.Parse throw.
            int score1 = int.Parse(IpponText1.Text) * 100 + int.Parse(WazaAriText1.Text) * 10 + int.Parse(YukoText1.Text);
            int score2 = int.Parse(IpponText2.Text) * 100 + int.Parse(WazaAriText2.Text) * 10 + int.Parse(YukoText2.Text);
            int? vainqueur = null;
            // If both winner boxes are checked, side 1 wins because it is tested first; with
            // neither checked the winner stays null.
            if (Vainqueur1.IsChecked.Value)
            {
                vainqueur = combat.participant1;
            }
            else if (Vainqueur2.IsChecked.Value)
            {
                vainqueur = combat.participant2;
            }
            //Behavior n'est pas geré en modif
            int Shido1 = int.TryParse(ShidoText1.Text, out int parsedShido1) ? parsedShido1 : this.Shido1;
            int Shido2 = int.TryParse(ShidoText2.Text, out int parsedShido2) ? parsedShido2 : this.Shido2;
            // The boxes are read directly rather than the etat fields, in a fixed order: winner
            // first, then A, M, F, H, X; the first checked box decides, and none checked gives
            // Combat.
            EtatCombattantEnum etat1 = Vainqueur1.IsChecked.Value ? EtatCombattantEnum.Gagnant : A1.IsChecked.Value ? EtatCombattantEnum.Abstention : M1.IsChecked.Value ? EtatCombattantEnum.Medical : F1.IsChecked.Value ? EtatCombattantEnum.Forfait : H1.IsChecked.Value ? EtatCombattantEnum.Hors_Combat : X1.IsChecked.Value ? EtatCombattantEnum.Exclusion : EtatCombattantEnum.Combat;
            EtatCombattantEnum etat2 = Vainqueur2.IsChecked.Value ? EtatCombattantEnum.Gagnant : A2.IsChecked.Value ? EtatCombattantEnum.Abstention : M2.IsChecked.Value ? EtatCombattantEnum.Medical : F2.IsChecked.Value ? EtatCombattantEnum.Forfait : H2.IsChecked.Value ? EtatCombattantEnum.Hors_Combat : X2.IsChecked.Value ? EtatCombattantEnum.Exclusion : EtatCombattantEnum.Combat;

            // Writes the edited values into the combat object before its sheets are rebuilt from
            // it.
            combat.Save(vainqueur, score1, score2, kinza1, kinza2, Shido1, Shido2, 0, 0, etat1, etat2, DC.ServerData);

            //sauvegarde feuille
            IList<KernelImpl.Noyau.Deroulement.Feuille> oldFs = null;
            using (global::Tools.Outils.TimedLock.Lock((DC.ResultsFeuilles as System.Collections.ICollection).SyncRoot))
            {
                using (global::Tools.Outils.TimedLock.Lock((DC.ServerData.Deroulement.Feuilles as System.Collections.ICollection).SyncRoot))
                {
                    oldFs = DC.ResultsFeuilles.Concat(DC.ServerData.Deroulement.Feuilles).ToList();
                }
            }
            // Update returns the sheets touched by this combat; each replaces any entry in the
            // results sheet list with the same id and is then added, so a sheet id is present once
            // after the loop if it was present at most once before.
            IList<KernelImpl.Noyau.Deroulement.Feuille> fs = combat.Update(DC.ServerData);
            using (global::Tools.Outils.TimedLock.Lock((DC.ResultsFeuilles as System.Collections.ICollection).SyncRoot))
            {
                foreach (var f in fs)
                {
                    // Only the first entry with a matching id is removed per sheet.
                    if (DC.ResultsFeuilles.Count(o => o.id == f.id) > 0)
                    {
                        var item = DC.ResultsFeuilles.FirstOrDefault(o => o.id == f.id);
                        DC.ResultsFeuilles.Remove(item);
                    }
                    DC.ResultsFeuilles.Add(f);
                }
            }
            try
            {
                // The combat is sent as XML over the current client connection; any exception here
                // goes to the catch block instead.
                JudoClient.Communication.Deroulement.SendResultCombat(DC.Connection.Client, combat.ToXml(DC.ServerData));
                //clean Combats
                KernelImpl.Noyau.Deroulement.Combat toRemove = null;
                using (global::Tools.Outils.TimedLock.Lock((DC.ResultsCombats as System.Collections.ICollection).SyncRoot))
                {
                    // The lookup is by id, because the edited combat may be a different object
                    // from the key already stored.
                    toRemove = DC.ResultsCombats.Keys.FirstOrDefault(o => o.id == combat.id);
                }
                if (toRemove != null)
                {
                    DC.ResultsCombats.Remove(toRemove);
                }
                // Send success and failure both end with the combat stored under the value false,
                // replacing any older entry with the same id.
                DC.ResultsCombats.Add(combat, false);
            }
            catch
            {
                // In this path the lookup, removal and insert all run while the lock is held.
                using (global::Tools.Outils.TimedLock.Lock((DC.ResultsCombats as System.Collections.ICollection).SyncRoot))
                {
                    KernelImpl.Noyau.Deroulement.Combat toRemove = DC.ResultsCombats.Keys.FirstOrDefault(o => o.id == combat.id);
                    if (toRemove != null)
                    {
                        DC.ResultsCombats.Remove(toRemove);
                    }
                    DC.ResultsCombats.Add(combat, false);
                }
            }
            finally
            {
                // Runs on the UI thread at background priority, because it changes the main
                // screen's controls.
                global::Tools.Outils.OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
                {
                    //update control display
                    using (global::Tools.Outils.TimedLock.Lock((DC.ServerData.Deroulement.Combats as System.Collections.ICollection).SyncRoot))
                    {
                        Controles.DialogControleur.CS.Combats.Clear();
                        // Rebuilds the main screen's list from combats that have no winner and two
                        // assigned participants, ordered by their programmation value.
                        foreach (KernelImpl.Noyau.Deroulement.Combat c in DC.ServerData.Deroulement.Combats.Where(o => o.vainqueur == null && o.participant1 != null && o.participant2 != null).OrderBy(o => o.programmation))
                        {
                            Controles.DialogControleur.CS.Combats.Add(c);
                        }
                        // With no pending combats the waiting message is shown and the combat grid
                        // hidden; otherwise the grid is shown and the message cleared.
                        if (Controles.DialogControleur.CS.Combats.Count == 0)
                        {
                            Controles.DialogControleur.DC.MI_In(true, "Attente de nouveaux combats ...");
                            Controles.DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            Controles.DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Visible;
                            Controles.DialogControleur.DC.MI_In(false, "Attente de nouveaux combats ...");
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
                // Persists the data to file on every path out of the save, whether or not the send
                // succeeded.
                Tools.FileTools.SaveInFile();
            }
        }
        /// <summary>
        /// Event button plus ou moins pour les ippon/waza/yuko/shido
        /// </summary>
        private void AddPoints(object sender, System.Windows.RoutedEventArgs e)
        {
            // The sender must be a RadButton; the case is chosen by the button's name, and a name
            // not listed changes nothing before the redraw.
            Telerik.Windows.Controls.RadButton button = (Telerik.Windows.Controls.RadButton)sender;
            switch (button.Name)
            {
                case "IpponAdd1":
                    // Increments have no upper bound, so a counter can pass 9 and its box then
                    // shows two digits.
                    Ippon1 += 1;
                    IpponText1.Text = Ippon1.ToString();
                    break;
                case "IpponAdd2":
                    Ippon2 += 1;
                    IpponText2.Text = Ippon2.ToString();
                    break;
                case "IpponRemove1":
                    // Decrements stop at zero, e.g. a counter at 0 stays 0.
                    Ippon1 = (Ippon1 > 0 ? Ippon1 - 1 : Ippon1);
                    IpponText1.Text = Ippon1.ToString();
                    break;
                case "IpponRemove2":
                    Ippon2 = (Ippon2 > 0 ? Ippon2 - 1 : Ippon2);
                    IpponText2.Text = Ippon2.ToString();
                    break;
                case "WazaAriAdd1":
                    Waza1 += 1;
                    WazaAriText1.Text = Waza1.ToString();
                    break;
                case "WazaAriAdd2":
                    Waza2 += 1;
                    WazaAriText2.Text = Waza2.ToString();
                    break;
                case "WazaAriRemove1":
                    Waza1 = (Waza1 > 0 ? Waza1 - 1 : Waza1);
                    WazaAriText1.Text = Waza1.ToString();
                    break;
                case "WazaAriRemove2":
                    Waza2 = (Waza2 > 0 ? Waza2 - 1 : Waza2);
                    WazaAriText2.Text = Waza2.ToString();
                    break;
                case "ShidoAdd1":
                    Shido1 += 1;
                    ShidoText1.Text = Shido1.ToString();
                    break;
                case "ShidoAdd2":
                    Shido2 += 1;
                    ShidoText2.Text = Shido2.ToString();
                    break;
                case "ShidoRemove1":
                    Shido1 = (Shido1 > 0 ? Shido1 - 1 : Shido1);
                    ShidoText1.Text = Shido1.ToString();
                    break;
                case "ShidoRemove2":
                    Shido2 = (Shido2 > 0 ? Shido2 - 1 : Shido2);
                    ShidoText2.Text = Shido2.ToString();
                    break;
                case "YukoAdd1":
                    Yuko1 += 1;
                    YukoText1.Text = Yuko1.ToString();
                    break;
                case "YukoAdd2":
                    Yuko2 += 1;
                    YukoText2.Text = Yuko2.ToString();
                    break;
                case "YukoRemove1":
                    Yuko1 = (Yuko1 > 0 ? Yuko1 - 1 : Yuko1);
                    YukoText1.Text = Yuko1.ToString();
                    break;
                case "YukoRemove2":
                    Yuko2 = (Yuko2 > 0 ? Yuko2 - 1 : Yuko2);
                    YukoText2.Text = Yuko2.ToString();
                    break;
            }
            // SetEtat runs first and SetScore last, so every score and shido box ends up showing
            // its counter value.
            SetEtat();
            SetScore();
        }

        private void Etat_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The guard tests the main screen's current combat, not this window's selection; when
            // it is null the box's own tick still changes but the etat fields do not.
            if (Controles.DialogControleur.DC.GestionCombat.CurrentCombat == null)
            {
                return;
            }
            // Each box sets the state of its own side only: checking it sets that state,
            // unchecking it returns the side to Combat. Other boxes on that side are then cleared
            // by SetEtat.
            switch (((System.Windows.Controls.CheckBox)sender).Name)
            {
                case "A1":
                    if (A1.IsChecked.Value)
                    {
                        etat1 = EtatCombattantEnum.Abstention;
                    }
                    else
                    {
                        etat1 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "A2":
                    if (A2.IsChecked.Value)
                    {
                        etat2 = EtatCombattantEnum.Abstention;
                    }
                    else
                    {
                        etat2 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "M1":
                    if (M1.IsChecked.Value)
                    {
                        etat1 = EtatCombattantEnum.Medical;
                    }
                    else
                    {
                        etat1 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "M2":
                    if (M2.IsChecked.Value)
                    {
                        etat2 = EtatCombattantEnum.Medical;
                    }
                    else
                    {
                        etat2 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "F1":
                    if (F1.IsChecked.Value)
                    {
                        etat1 = EtatCombattantEnum.Forfait;
                    }
                    else
                    {
                        etat1 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "F2":
                    if (F2.IsChecked.Value)
                    {
                        etat2 = EtatCombattantEnum.Forfait;
                    }
                    else
                    {
                        etat2 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "H1":
                    if (H1.IsChecked.Value)
                    {
                        etat1 = EtatCombattantEnum.Hors_Combat;
                    }
                    else
                    {
                        etat1 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "H2":
                    if (H2.IsChecked.Value)
                    {
                        etat2 = EtatCombattantEnum.Hors_Combat;
                    }
                    else
                    {
                        etat2 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "X1":
                    if (X1.IsChecked.Value)
                    {
                        etat1 = EtatCombattantEnum.Exclusion;
                    }
                    else
                    {
                        etat1 = EtatCombattantEnum.Combat;
                    }
                    break;
                case "X2":
                    if (X2.IsChecked.Value)
                    {
                        etat2 = EtatCombattantEnum.Exclusion;
                    }
                    else
                    {
                        etat2 = EtatCombattantEnum.Combat;
                    }
                    break;
            }
            // Same redraw order as in AddPoints.
            SetEtat();
            SetScore();
        }
        /// <summary>
        /// Copies every counter into its text box, undoing any letter or forced ippon that SetEtat
        /// wrote.
        /// </summary>
        public void SetScore()
        {
            IpponText1.Text = Ippon1.ToString();
            IpponText2.Text = Ippon2.ToString();
            WazaAriText1.Text = Waza1.ToString();
            WazaAriText2.Text = Waza2.ToString();
            YukoText1.Text = Yuko1.ToString();
            YukoText2.Text = Yuko2.ToString();
            ShidoText1.Text = Shido1.ToString();
            ShidoText2.Text = Shido2.ToString();
        }
        /// <summary>
        /// Redraws the five state boxes of each side from the etat fields, so at most one is
        /// checked per side; the winner boxes are not touched. A checked state puts its letter in
        /// that side's shido box and "1" in the other side's ippon box.
        /// </summary>
        public void SetEtat()
        {
            // Example: etat1 is Medical, so M1 is checked and A1, F1, H1 and X1 are cleared.
            A1.IsChecked = (etat1 == EtatCombattantEnum.Abstention);
            A2.IsChecked = (etat2 == EtatCombattantEnum.Abstention);
            M1.IsChecked = (etat1 == EtatCombattantEnum.Medical);
            M2.IsChecked = (etat2 == EtatCombattantEnum.Medical);
            F1.IsChecked = (etat1 == EtatCombattantEnum.Forfait);
            F2.IsChecked = (etat2 == EtatCombattantEnum.Forfait);
            H1.IsChecked = (etat1 == EtatCombattantEnum.Hors_Combat);
            H2.IsChecked = (etat2 == EtatCombattantEnum.Hors_Combat);
            X1.IsChecked = (etat1 == EtatCombattantEnum.Exclusion);
            X2.IsChecked = (etat2 == EtatCombattantEnum.Exclusion);
            ShidoText1.Text = Shido1.ToString();
            ShidoText2.Text = Shido2.ToString();
            // Checks run in a fixed order, and SetEtat keeps at most one box checked per side, so
            // each side's shido box gets at most one letter.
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
            // Three shido gives the other side an ippon of 1; only the exact text "3" matches, so
            // a state letter does not count.
            if (ShidoText2.Text == "3")
            {
                IpponText1.Text = "1";
            }
            if (ShidoText1.Text == "3")
            {
                IpponText2.Text = "1";
            }
        }
    }
}
