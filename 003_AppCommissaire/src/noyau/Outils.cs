/*
 * Static helpers for a scoring station. InitDialogControleur places the operator window and a
 * spectator window on the available screens and stores them in DialogControleur's static slots;
 * InitCommand then wires routed commands and keyboard shortcuts to handlers on that window.
 * TirageRencontre reorders a team combat's rencontres by weight category and passes the result to
 * the spectator window. For pro-league competitions it rotates from a starting category drawn once
 * and shared through epreuveRef, using getOrdreCombatsProLeague2; otherwise it uses
 * getOrdreCombats. lecture_transmis_non_transmis and lecture_tapis read server XML into
 * DialogControleur state, and getPointsCombat and getBonusIpponCombat total scores over a combat's
 * rencontres. Most methods read DialogControleur.DC, so it must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;

using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using JudoClient.Communication;

using log4net;
using Tools.Outils;
using AppCommissaire.noyau.Enum;
using AppCommissaire.Controles;
using AppCommissaire.IHM;
using AppCommissaire.Tools;

namespace AppCommissaire.noyau
{
    public static class Outils
    {
        /// <summary>
        /// init dialog controlleur
        /// 
        /// </summary>
        /// <param name="main_win"></param>
        public static void InitDialogControleur(ICommissaireWindow main_win)
        {
            // When a window is already registered, it is only hidden, not closed, before main_win
            // replaces it in DialogControleur.CS.
            if (DialogControleur.CS != null)
            {
                DialogControleur.CS.MainWindow.Hide();
            }
            // The primary working area receives the operator window and the other area the
            // spectator window. With a single monitor, both variables point at the same working
            // area, so the two windows overlap.
            Screen mainScreen = null;
            Rectangle mainArea = default(Rectangle);
            Screen secondScreen = null;
            Rectangle secondArea = default(Rectangle);

            //gestion du multiscreen
            if (Screen.AllScreens.Length > 1)
            {
                // With two or more monitors, only the first two entries are considered. If entry 0
                // is the primary, it becomes the main screen; otherwise entry 1 is taken as main
                // and entry 0 as second.
                if (Screen.AllScreens[0] == Screen.PrimaryScreen)
                {
                    mainScreen = Screen.AllScreens[0];
                    mainArea = mainScreen.WorkingArea;
                    secondScreen = Screen.AllScreens[1];
                    secondArea = secondScreen.WorkingArea;
                }
                else
                {
                    mainScreen = Screen.AllScreens[1];
                    mainArea = mainScreen.WorkingArea;
                    secondScreen = Screen.AllScreens[0];
                    secondArea = secondScreen.WorkingArea;
                }
            }
            else
            {
                mainScreen = Screen.AllScreens[0];
                mainArea = mainScreen.WorkingArea;
                secondScreen = Screen.AllScreens[0];
                secondArea = secondScreen.WorkingArea;
            }

            DialogControleur.CS = main_win;
            // Manual startup placement lets Top and Left take effect. The window is moved to the
            // target monitor's corner before it is maximized, so the maximized state applies on
            // that monitor.
            DialogControleur.CS.MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            DialogControleur.CS.MainWindow.Top = mainArea.Top;
            DialogControleur.CS.MainWindow.Left = mainArea.Left;
            DialogControleur.CS.MainWindow.Show();
            DialogControleur.CS.MainWindow.WindowState = WindowState.Maximized;

            // The spectator window is created only once; later calls reuse the existing one and
            // leave its position as it is.
            if (DialogControleur.SPECT == null)
            {

                DialogControleur.SPECT = new SpectateurWindow();
                DialogControleur.SPECT.WindowStartupLocation = WindowStartupLocation.Manual;
                if (secondScreen != null)
                {
                    DialogControleur.SPECT.Top = secondArea.Top;
                    DialogControleur.SPECT.Left = secondArea.Left;
                }
                else
                {
                    DialogControleur.SPECT.Top = mainArea.Top;
                    DialogControleur.SPECT.Left = mainArea.Left;
                }

                DialogControleur.SPECT.Show();
                DialogControleur.SPECT.WindowState = WindowState.Maximized;
            }

			// Focus goes back to the operator window after the spectator window has been shown, so
			// keyboard input reaches the operator window where the shortcuts are bound.
			DialogControleur.CS.MainWindow.Focus();

            // ajoute les events de ICommand
            InitCommand();

            string color = DialogControleur.DC.ServerData.competition.couleur1;
            color = DialogControleur.DC.ServerData.competition.couleur2;
        }

        /// <summary>
        /// Registers the scoring commands on DialogControleur.CS.MainWindow, so CS must already be
        /// assigned. Each CommandBinding routes a command to the matching CommandBinding_* handler
        /// on CS, and the KeyBindings further down map keys to those same commands.
        /// </summary>
        private static void InitCommand()
        {
            CommandBinding cb;

            // The bindings are added to the window itself, so a routed command raised from any
            // focused element inside it bubbles up to one of these handlers.
            cb = new CommandBinding(Command.StartStopCombat);
            cb.Executed += DialogControleur.CS.CommandBinding_StartStopCombat;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.SonomamaYoshi);
            cb.Executed += DialogControleur.CS.CommandBinding_SonomamaYoshi;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            // PreviewKeyDown tunnels to the window before any child element handles the key, so CS
            // sees every keystroke in addition to the command bindings.
            DialogControleur.CS.MainWindow.PreviewKeyDown += DialogControleur.CS.MainWindow_PreviewKeyDown;

            cb = new CommandBinding(Command.StartStopOsaekomi1);
            cb.Executed += DialogControleur.CS.CommandBinding_StartStopOsaekomi1;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.StartStopOsaekomi2);
            cb.Executed += DialogControleur.CS.CommandBinding_StartStopOsaekomi2;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.ValidOsaekomi1);
            cb.Executed += DialogControleur.CS.CommandBinding_ValidOsaekomi1;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.ValidOsaekomi2);
            cb.Executed += DialogControleur.CS.CommandBinding_ValidOsaekomi2;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.RemoveOsaekomi1);
            cb.Executed += DialogControleur.CS.CommandBinding_RemoveOsaekomi1;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.RemoveOsaekomi2);
            cb.Executed += DialogControleur.CS.CommandBinding_RemoveOsaekomi2;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Ippon1_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Ippon1_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Ippon2_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Ippon2_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Ippon1_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Ippon1_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Ippon2_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Ippon2_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Wazari1_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Wazari1_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Wazari2_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Wazari2_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Wazari1_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Wazari1_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Wazari2_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Wazari2_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Yuko1_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Yuko1_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Yuko2_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Yuko2_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Yuko1_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Yuko1_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Yuko2_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Yuko2_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Shido1_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Shido1_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Shido2_Add);
            cb.Executed += DialogControleur.CS.CommandBinding_Shido2_Add;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Shido1_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Shido1_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Shido2_Remove);
            cb.Executed += DialogControleur.CS.CommandBinding_Shido2_Remove;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Log);
            cb.Executed += DialogControleur.CS.CommandBinding_Log;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            cb = new CommandBinding(Command.Font);
            cb.Executed += DialogControleur.CS.CommandBinding_Font;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);

            // Space is also bound on the combat and rencontre list boxes, so the start/stop
            // shortcut still fires when one of them has focus. The command they raise bubbles up
            // to the window's CommandBinding.
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.StartStopCombat, Key = Key.Space });
            DialogControleur.CS.ListBoxCombats.InputBindings.Add(new KeyBinding { Command = Command.StartStopCombat, Key = Key.Space });
            // ListBoxRencontres can be null, so its binding is added only when the list box
            // exists.
            if (DialogControleur.CS.ListBoxRencontres != null)
            {
                DialogControleur.CS.ListBoxRencontres.InputBindings.Add(new KeyBinding { Command = Command.StartStopCombat, Key = Key.Space });
            }
            // Side 1 uses the left-hand letters and side 2 the right-hand ones. A/Y add Ippon and
            // Q/H remove it; Z/U and S/J do the same for Wazari, E/I and D/K for Yuko, and R/O and
            // F/L for Shido.
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Ippon1_Add, Key = Key.A });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Ippon2_Add, Key = Key.Y });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Ippon1_Remove, Key = Key.Q });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Ippon2_Remove, Key = Key.H });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Wazari1_Add, Key = Key.Z });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Wazari2_Add, Key = Key.U });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Wazari1_Remove, Key = Key.S });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Wazari2_Remove, Key = Key.J });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Yuko1_Add, Key = Key.E });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Yuko2_Add, Key = Key.I });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Yuko1_Remove, Key = Key.D });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Yuko2_Remove, Key = Key.K });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Shido1_Add, Key = Key.R });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Shido2_Add, Key = Key.O });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Shido1_Remove, Key = Key.F });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Shido2_Remove, Key = Key.L });

            // The Osaekomi keys follow the same left/right split: V/N start or stop, C and comma
            // validate, X and period remove.
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.StartStopOsaekomi1, Key = Key.V });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.StartStopOsaekomi2, Key = Key.N });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.ValidOsaekomi1, Key = Key.C });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.ValidOsaekomi2, Key = Key.OemComma });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.RemoveOsaekomi1, Key = Key.X });

            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.RemoveOsaekomi2, Key = Key.OemPeriod });

            // L and F are already bound without modifiers to Shido removal. A KeyGesture matches
            // only its exact modifier set, so Ctrl+Shift+L and Ctrl+Shift+F reach Log and Font
            // instead.
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Log, Key = Key.L, Modifiers = ModifierKeys.Control | ModifierKeys.Shift });
            DialogControleur.CS.MainWindow.InputBindings.Add(new KeyBinding { Command = Command.Font, Key = Key.F, Modifiers = ModifierKeys.Control | ModifierKeys.Shift });
        }

        /// <summary>
        /// ordonne les rencontres selon le tirage au sort (règles de la pro ligue le cas échéant)
        /// </summary>
        /// <param name="_rencontres"></param>
        /// <param name="combat"></param>
        /// <param name="DC"></param>
        public static void TirageRencontre(System.Collections.ObjectModel.ObservableCollection<Rencontre> _rencontres, Combat combat, DialogControleur DC)
        {
            //listes des Epreuve pour le combat
            List<Epreuve> epreuves = DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == combat.epreuve).OrderBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList(); ;
            //rencontre existante pour le combat
            List<Rencontre> rencTemp = new List<Rencontre>();
            // rencTemp keeps, in weight order (poidsMin then poidsMax), the first rencontre found
            // for each category of the combat's team event. A rencontre whose CatePoids matches
            // none of these categories never enters rencTemp, so the sort below does not move it.
            foreach (var epreuve in epreuves)
            {
                Rencontre rencontre = _rencontres.FirstOrDefault(o => o.CatePoids == epreuve.id);
                if (rencontre != null)
                {
                    rencTemp.Add(rencontre);
                }
            }
            // An empty collection skips the reordering but is still passed to the spectator
            // window.
            if (_rencontres.Count > 0)
            {
                // _newordered maps target position to rencontre. Its keys run consecutively from 0
                // in insertion order, so sorting by key replays that order.
                Dictionary<int, Rencontre> _newordered = new Dictionary<int, Rencontre>();
                int i = 0;
                // Pro-league competitions use one starting category that is drawn once per team
                // event and shared through epreuveRef. Other competitions rotate from the combat's
                // own first_rencontre.
                if (DC.ServerData.competition.IsProLeague())
                {
                    Phase phase = AppCommissaire.Controles.DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase);
                    Epreuve_Equipe current_equipe = AppCommissaire.Controles.DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == phase.epreuve);

                    // epreuvesTotal is ordered by id, not by weight, and epreuveRef is used as an
                    // index into this id order. It also holds categories with no rencontre in this
                    // combat; those are dropped when the ordered list is matched against rencTemp.
                    List<Epreuve> epreuvesTotal = DC.ServerData.Organisation.Epreuves.Where(o => o.epreuve_equipe == combat.epreuve).OrderBy(o => o.id).ToList(); ;

                    int ReferenceTirage = 0;
                    // Si la reference n'a pas encore été set 
                    if (current_equipe.epreuveRef == -1)
                    {
                        // on détermine aléatoirement la catégorie de poids qui démarre la boucle
                        int result = 0;
                        // Without a random draw, the reference stays at index 0, the lowest id;
                        // with one, TirageTools.GetRandom is called with the category count.
                        // Either way the value is stored, so later combats of the same team event
                        // skip this branch.
                        if (DC.ServerData.competition.isRandomCombat)
                        {
                            result = TirageTools.GetRandom(epreuvesTotal.Count, 0);
                        }
                        current_equipe.epreuveRef = result;

                        // on envoi l'info a tout le monde
                        System.Xml.Linq.XElement elt = current_equipe.ToXml();
                        JudoClient.Communication.Deroulement.SendCategoriePoidsTireeAuSort(AppCommissaire.Controles.DialogControleur.DC.Connection.Client, elt);
                    }
                    ReferenceTirage = current_equipe.epreuveRef;

                    //ordonner les categories du jour
                    List<Epreuve> cateOrdonnees = new List<Epreuve>();

                    // The previous combat is the one whose numero is one less than this combat's.
                    // When it exists, its numero shifts the start so that successive combats begin
                    // at different categories (see getOrdreCombatsProLeague2).
                    Combat previousCombat = AppCommissaire.Controles.DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.numero == combat.numero - 1);

                    if (previousCombat != null)
                    {
                        cateOrdonnees = getOrdreCombatsProLeague2(epreuvesTotal, ReferenceTirage, previousCombat);
                    }
                    else
                    {
                        cateOrdonnees = getOrdreCombatsProLeague2(epreuvesTotal, ReferenceTirage);
                    }
                    //transformer la liste en dictionnary pour trier la collection générale
                    foreach (Epreuve epreuve in cateOrdonnees)
                    {
                        Rencontre rencontre = rencTemp.FirstOrDefault(o => o.CatePoids == epreuve.id);
                        if (rencontre != null)
                        {
                            _newordered.Add(i, rencontre);
                            i++;
                        }
                    }
                }
                else
                {
                    Phase phase = AppCommissaire.Controles.DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase);
                    Epreuve_Equipe current_equipe = AppCommissaire.Controles.DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == phase.epreuve);

                    //identifiants des catégories ayant une rencontre
                    HashSet<int> idsValides = rencTemp
                        .Select(r => r.CatePoids)
                        .ToHashSet();

                    // Only categories that have a rencontre in this combat are passed on, still in
                    // weight order, so getOrdreCombats rotates among played categories only.
                    List<Epreuve> filtrees = epreuves
                       .Where(e => idsValides.Contains(e.id))
                       .ToList();
                    //ordonner les categories du jour
                    List<Epreuve> cateOrdonnees = new List<Epreuve>();
                    cateOrdonnees = getOrdreCombats(combat, filtrees);
                    //transformer la liste en dictionnary pour trier la collection générale
                    i = 0;
                    foreach (Epreuve epreuve in cateOrdonnees)
                    {
                        Rencontre rencontre = rencTemp.FirstOrDefault(o => o.CatePoids == epreuve.id);
                        if (rencontre != null)
                        {
                            _newordered.Add(i, rencontre);
                            i++;
                        }
                    }
                }

                //trier la collection general
                int j = 0;
                // Each rencontre is moved in turn to position j, and ObservableCollection.Move
                // raises a change notification for each move. Items not in _newordered end up
                // after the ordered ones. Example: [C,A,B] with target order A,B,C: A moves to 0
                // giving [A,C,B], B moves to 1 giving [A,B,C], and C stays at 2.
                foreach (KeyValuePair<int, Rencontre> ordered in _newordered.OrderBy(o => o.Key))
                {
                    _rencontres.Move(_rencontres.IndexOf(ordered.Value), j);
                    j++;
                }
            }

            // The spectator window receives the same collection instance whether or not it was
            // reordered, so SPECT must already have been created by InitDialogControleur.
            AppCommissaire.Controles.DialogControleur.SPECT.SetRencontreOrdered(_rencontres);
        }

        /// <summary>
        /// Builds an alternating order. Entries with sexe 1 and sexe 0 are each sorted by name with
        /// names containing '-' placed first; OrderBy is stable, so the second sort keeps name
        /// order within each group, e.g. -52, -57, +70. The two lists are then interleaved pair by
        /// pair, sexe 1 first: with 3 and 2 entries the result is S1[0], S0[0], S1[1], S0[1],
        /// S1[2]. The competition flag isRandomCombat decides whether the list is then rotated.
        /// </summary>
        public static List<Epreuve> getOrdreCombats(Combat combat, List<Epreuve> epreuves, List<Rencontre> rencontres = null)
        {
            List<Epreuve> ordonees = new List<Epreuve>();
            //construction de la liste d'epreuves valides
            List<Epreuve> epreuvesValides = new List<Epreuve>();
            List<Epreuve> femmes = epreuves.Where(o => o.sexe == 1).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            List<Epreuve> hommes = epreuves.Where(o => o.sexe == 0).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            int i = Math.Max(femmes.Count, hommes.Count);
            List<Epreuve> liste = new List<Epreuve>();

            for (int j = 0; j < i; j++)
            {
                if (j < femmes.Count)
                    liste.Add(femmes[j]);
                if (j < hommes.Count)
                    liste.Add(hommes[j]);
            }
            epreuvesValides = liste;
            //tirage au sort
            if (AppCommissaire.Controles.DialogControleur.DC.ServerData.competition.isRandomCombat)
            {
                List<Epreuve> _tmp = new List<Epreuve>();

                // Rotation starts at the category whose id equals combat.first_rencontre. If none
                // matches, IndexOf on null gives -1 and the list is kept from index 0. Example:
                // [A,B,C,D] with C drawn yields [C,D,A,B].
                Epreuve cate = epreuvesValides.FirstOrDefault(o => o.id == combat.first_rencontre);
                int index = epreuvesValides.IndexOf(cate);
                if (index == -1)
                    index = 0;
                for (int rand = index; rand <= epreuvesValides.Count - 1; rand++)
                {
                    _tmp.Add(epreuvesValides.ElementAt(rand));
                }
                for (int rand = 0; rand < index; rand++)
                {
                    _tmp.Add(epreuvesValides.ElementAt(rand));
                }
                epreuvesValides = _tmp;
                return epreuvesValides;
            }

            //respect de l'ordre du tirage
            return epreuvesValides;
        }

        /// <summary>
        /// Repeats the order in which the given finished combat's rencontres began, shifted by one.
        /// Sorted by debut, everything from the second rencontre onward is listed first and the
        /// first is appended last, so [X,Y,Z] becomes [Y,Z,X]. The finished combat needs at least
        /// one rencontre, since index 0 is read unconditionally, and a CatePoids with no match in
        /// epreuves adds null.
        /// </summary>
        public static List<Epreuve> getOrdreCombatsProLeagueByLastCombat(Combat currentCombat, Combat dernierCombatTermine, List<Epreuve> epreuves)
        {
            List<Epreuve> rencontres = new List<Epreuve>();
            List<Rencontre> rencontresTerminees = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == dernierCombatTermine.id).OrderBy(o => o.debut).ToList();
            for(int i = 1; i < rencontresTerminees.Count; i++)
            {
                Epreuve epreuve = epreuves.FirstOrDefault(o => o.id == rencontresTerminees[i].CatePoids);
                rencontres.Add(epreuve);
            }

            Epreuve epreuveRef = epreuves.FirstOrDefault(o => o.id == rencontresTerminees[0].CatePoids);

            rencontres.Add(epreuveRef);
            return rencontres;
        }

        /// <summary>
        /// Starts from epreuves[indexDebut] and fills the rest with getNextEpreuveProLeague,
        /// alternating sexe. After a sexe-0 entry it asks the true list first, otherwise the false
        /// list, and falls back to the other list when the first request returns null. F holds the
        /// last chosen sexe-0 entry and H the last sexe-1 entry, passed on as the two previous
        /// entries. The loop runs epreuves.Count - 1 times and adds at most one entry per pass.
        /// </summary>
        public static List<Epreuve> getOrdreCombatsProLeague(Combat combat, List<Epreuve> epreuves, int indexDebut)
        {
            List<Epreuve> epreuvesValides = new List<Epreuve>();
            epreuvesValides.Add(epreuves[indexDebut]);
            //on cherche la prochaine epreuve (F et H)
            Epreuve F = epreuves[indexDebut].sexe == 0 ? epreuves[indexDebut] : null;
            Epreuve H = epreuves[indexDebut].sexe == 1 ? epreuves[indexDebut] : null;
            for (int i = 1; i < epreuves.Count; i++)
            {
                Epreuve e = null;
                if (epreuvesValides.Last().sexe == 0) //epreuve precedente femme donc on prend homme
                {
                    e = getNextEpreuveProLeague(epreuves, F, H, true);
                    if (e == null)
                    {
                        e = getNextEpreuveProLeague(epreuves, F, H, false);
                    }
                }
                else
                {
                    e = getNextEpreuveProLeague(epreuves, F, H, false);
                    if (e == null)
                    {
                        e = getNextEpreuveProLeague(epreuves, F, H, true);
                    }
                }
                if (e != null)
                {
                    if (e.sexe == 0)
                        F = e;
                    else
                        H = e;
                    epreuvesValides.Add(e);
                }
            }

            return epreuvesValides;
        }

        /// <summary>
        /// Picks the next category from one sexe list: true selects the sexe-1 list and false the
        /// sexe-0 list, each sorted by name with '-' names first. Both sexes need at least one
        /// entry, because First() is called on each. For false, lastEpreuveM is that list's
        /// previous entry and lastEpreuveF the other sexe's; for true the roles swap.
        /// </summary>
        public static Epreuve getNextEpreuveProLeague(List<Epreuve> epreuves, Epreuve lastEpreuveM, Epreuve lastEpreuveF, bool sexe)
        {
            Epreuve result = null;
            //recher suivant
            //get raws categories
            List<Epreuve> femmes = epreuves.Where(o => o.sexe == 0).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            List<Epreuve> hommes = epreuves.Where(o => o.sexe == 1).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            List<Epreuve> firstList = new List<Epreuve>();
            firstList.Add(femmes.First());
            firstList.Add(hommes.First());
            // Trier List
            firstList = firstList.OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            //Assemblage des listes
            List<Epreuve> liste = new List<Epreuve>();
            for (int i = 0; i < femmes.Count; i++)
            {
                if (firstList.First().sexe == 1) //masculin commence
                {
                    //masculin
                    if (hommes.ElementAtOrDefault(i) != null)
                        liste.Add(hommes.ElementAt(i));
                    //feminin
                    if (femmes.ElementAtOrDefault(i) != null)
                        liste.Add(femmes.ElementAt(i));
                }
                else //feminin commence
                {
                    //feminin
                    if (femmes.ElementAtOrDefault(i) != null)
                        liste.Add(femmes.ElementAt(i));
                    //masculin
                    if (hommes.ElementAtOrDefault(i) != null)
                        liste.Add(hommes.ElementAt(i));
                }
            }

            List<Epreuve> list;
            if (sexe)
            {
                list = hommes;
            }
            else
            {
                list = femmes;
            }

            // Recherche du type de la dernière épreuve
            bool t = false;
            int index = 0;
            // A known previous entry of the list yields the entry right after it. When it is null,
            // the first entry whose poidsMax reaches the other sexe's previous poidsMin is chosen;
            // a previous entry with poidsMin 63 selects the first entry with poidsMax of at least
            // 63.
            if (!sexe)
            {
                if (lastEpreuveM == null)
                {
                    Epreuve e = femmes.FirstOrDefault(o => o.poidsMax >= lastEpreuveF.poidsMin);
                    if (e != null)
                    {
                        index = femmes.IndexOf(e);
                        t = true;
                    }
                }
                else
                {
                    index = list.IndexOf(lastEpreuveM) + 1;
                }
            }
            else
            {
                if (lastEpreuveF == null)
                {
                    Epreuve e = hommes.FirstOrDefault(o => o.poidsMax >= lastEpreuveM.poidsMin);
                    if (e != null)
                    {
                        index = hommes.IndexOf(e);
                        t = true;
                    }
                }
                else
                {
                    index = list.IndexOf(lastEpreuveF) + 1;
                }
            }
            // Example: with 4 entries and the previous one at index 3, index becomes 4 and wraps
            // to 0.
            if (index == list.Count) //cas ou dernier passe au début
                index = 0;

            int forgetIt = 0;  // Milieu de la boucle
            // The loop stops at the first non-null entry, so it normally ends on its first pass;
            // forgetIt caps the scan at epreuves.Count steps.
            while (!t)
            {
                Epreuve e = list[index];
                if (e != null)
                {
                    t = true;
                }
                if (!t)
                {
                    index++;
                    if (index == epreuves.Count)
                        index = 0;

                    forgetIt++;
                    if (forgetIt == epreuves.Count)
                        t = true; //cas particulier combat terminé ou on a pas d'autre combats specifiques à un sexe donc on sort de la boucle
                }
            } // Fin while
            result = list[index];

            return result;
        }

        /// <summary>
        /// Produces the pro-league order for a combat. Sexe-0 and sexe-1 categories are each sorted
        /// by name with '-' names first. Whichever side's first entry sorts first under that same
        /// ordering opens every pair, and the lists are interleaved up to the longer one's length.
        /// The result is this list rotated to start at epreuves[indexDebut], so indexDebut indexes
        /// the caller's list, not the interleaved one. Both sexes need at least one entry because
        /// First() is called on each.
        /// </summary>
        public static List<Epreuve> getOrdreCombatsProLeague2(List<Epreuve> epreuves, int indexDebut, Combat previousCombat = null)
        {
            List<Epreuve> epreuvesValides = new List<Epreuve>();

            List<Epreuve> femmes = epreuves.Where(o => o.sexe == 0).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            List<Epreuve> hommes = epreuves.Where(o => o.sexe == 1).OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            List<Epreuve> firstList = new List<Epreuve>();
            firstList.Add(femmes.First());
            firstList.Add(hommes.First());

            // Trier First List
            firstList = firstList.OrderBy(o => o.nom).Cast<Epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            List<Epreuve> liste = new List<Epreuve>();

            for (int i = 0; i < Math.Max(femmes.Count, hommes.Count); i++)
            {
                if (firstList.First().sexe == 1) //masculin commence
                {
                    //masculin
                    if (hommes.ElementAtOrDefault(i) != null)
                        liste.Add(hommes.ElementAt(i));
                    //feminin
                    if (femmes.ElementAtOrDefault(i) != null)
                        liste.Add(femmes.ElementAt(i));
                }
                else //feminin commence
                {
                    //feminin
                    if (femmes.ElementAtOrDefault(i) != null)
                        liste.Add(femmes.ElementAt(i));
                    //masculin
                    if (hommes.ElementAtOrDefault(i) != null)
                        liste.Add(hommes.ElementAt(i));
                }
            }


            // Example: an interleaved list [a,b,c,d,e,f] with the reference at position 2 gives
            // [c,d,e,f,a,b] when there is no previous combat.
            int index = 0; // position de la catégorie de départ dans la liste
            Epreuve find = epreuves.ElementAt(indexDebut);
            index = liste.IndexOf(find);

            if (previousCombat != null)
            {
                // Each previous combat number moves the start one step further, wrapping modulo
                // the list length. With 6 entries, start 2 and previous numero 5, index is 7 and
                // becomes 1, so the order begins at the second entry.
                index = index + previousCombat.numero;

                if (index < liste.Count)
                {

                }
                else
                {
                    int i = index % liste.Count;
                    index = i;
                }
            }

            // The two loops rotate the list: first the entries from index to the end, then those
            // before index.
            for (int rand = index; rand <= liste.Count - 1; rand++)
            {
                epreuvesValides.Add(liste.ElementAt(rand));
            }
            for (int rand = 0; rand < index; rand++)
            {
                epreuvesValides.Add(liste.ElementAt(rand));
            }

            return epreuvesValides;
        }


        /// <summary>
        /// récupère les données des combats non transmis
        /// </summary>
        /// <param name="element"></param>
        public static void lecture_transmis_non_transmis(XElement element)
        {
            // Records which combats, rencontres and feuilles have been transmitted, reading an
            // element that holds nontransmis and transmis children. Each result is stored against
            // the ServerData object with the same id rather than the freshly read copy, so the
            // DC.Results* keys are objects already held in ServerData.
            DialogControleur DC = DialogControleur.DC;

            // The three result collections are locked in a fixed nesting order: combats, then
            // rencontres, then feuilles. Code that takes several of these locks together needs the
            // same order to avoid deadlock.
            using (TimedLock.Lock((DC.ResultsCombats as System.Collections.ICollection).SyncRoot))
            {
                using (TimedLock.Lock((DC.ResultsRencontres as System.Collections.ICollection).SyncRoot))
                {
                    using (TimedLock.Lock((DC.ResultsFeuilles as System.Collections.ICollection).SyncRoot))
                    {
                        int sdp = DC.Tapis;
                        //NONTRANSMIS
                        XElement nontransmis = element.Descendants("nontransmis").FirstOrDefault();
                        // Only combats on this station's tapis are kept, while the rencontres
                        // below are read without that filter.
                        ICollection<Combat> temp = DialogControleur.Manager.m_JudoData.Deroulement.LectureCombats(nontransmis).Where(o => o.tapis == sdp).ToList();
                        foreach (Combat combat in temp)
                        {
                            Combat search = DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == combat.id);
                            // Removing an existing key first lets Add set the new flag instead of
                            // colliding with the entry already present.
                            if (DC.ResultsCombats.ContainsKey(search))
                            {
                                DC.ResultsCombats.Remove(search);
                            }
                            DC.ResultsCombats.Add(search, false);
                        }
                        ICollection<Rencontre> _renc = DialogControleur.Manager.m_JudoData.Deroulement.LectureRencontres(nontransmis);
                        foreach (Rencontre rencontre in _renc)
                        {
                            Rencontre search = DC.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.id == rencontre.id);
                            if (DC.ResultsRencontres.ContainsKey(search))
                            {
                                DC.ResultsRencontres.Remove(search);
                            }
                            DC.ResultsRencontres.Add(search, false);
                        }

                        //TRANSMIS
                        XElement transmis = element.Descendants("transmis").FirstOrDefault();
                        // The transmis section is processed second, so an item listed in both
                        // sections ends with true.
                        temp = DialogControleur.Manager.m_JudoData.Deroulement.LectureCombats(transmis).Where(o => o.tapis == sdp).ToList();
                        foreach (Combat combat in temp)
                        {
                            Combat search = DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == combat.id);
                            if (DC.ResultsCombats.ContainsKey(search))
                            {
                                DC.ResultsCombats.Remove(search);
                            }
                            DC.ResultsCombats.Add(search, true);
                        }
                        _renc = DialogControleur.Manager.m_JudoData.Deroulement.LectureRencontres(transmis);
                        foreach (Rencontre rencontre in _renc)
                        {
                            Rencontre search = DC.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.id == rencontre.id);
                            if (DC.ResultsRencontres.ContainsKey(search))
                            {
                                DC.ResultsRencontres.Remove(search);
                            }
                            DC.ResultsRencontres.Add(search, true);
                        }

                        // Feuilles are read from the whole element rather than from one section,
                        // and carry no flag; the remove-then-add step keeps one copy of each
                        // sheet.
                        ICollection<Feuille> feuilles = DialogControleur.Manager.m_JudoData.Deroulement.LectureFeuilles(element);

                        // ServerData's feuille list is locked as well while it is searched.
                        using (TimedLock.Lock((DC.ServerData.Deroulement.Feuilles as System.Collections.ICollection).SyncRoot))
                        {
                            foreach (Feuille feuille in feuilles)
                            {
                                Feuille search = DC.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.id == feuille.id);
                                if (DC.ResultsFeuilles.Contains(search))
                                {
                                    DC.ResultsFeuilles.Remove(search);
                                }
                                DC.ResultsFeuilles.Add(search);
                            }
                        }
                    }
                }
            }
        }

        public static void lecture_tapis(XElement element)
        {
            // A missing tapis attribute reads as 0, as does an explicit 0. Both leave DC.Tapis
            // unchanged, so only a non-zero value replaces it.
            int n = XMLTools.LectureInt(element.Attribute("tapis"), 0);

            if (n != 0)
            {
                DialogControleur.DC.Tapis = n;
            }
        }

        /// <summary>
        /// Returns 1 when the participant's ippon count over all rencontres of the combat reaches
        /// 6, otherwise 0. Ippons count only from rencontres where the opponent's etat is 1 or 7:
        /// ippon1 for participant1 (opponent etatJ2) and ippon2 for participant2 (opponent etatJ1).
        /// Example: three such rencontres with 2 ippons each give 6 and a bonus of 1; a total of 5
        /// gives 0.
        /// </summary>
        public static int getBonusIpponCombat(Combat combat, int participantId)
        {
            int retour = 0;
            int ippons = 0;

            IList<Rencontre> rencontre = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == combat.id).ToList();

            foreach (Rencontre renc in rencontre)
            {
                if (combat.participant1 == participantId)
                {
                    if (renc.etatJ2 == 1 || renc.etatJ2 == 7)
                    {
                        ippons += renc.ippon1;
                    }
                }

                if (combat.participant2 == participantId)
                {
                    if (renc.etatJ1 == 1 || renc.etatJ1 == 7)
                    {
                        ippons += renc.ippon2;
                    }
                }
            }

            if (ippons >= 6)
                retour++;

            return retour;
        }

        /// <summary>
        /// Sums the participant's points over the combat's rencontres, treating participant1 as
        /// side 1 (judoka1) and participant2 as side 2 (judoka2). If vainqueur matches a judoka,
        /// the winner's side gets CalculeScore and the other side CalculeScorePerdant. Passing
        /// withCombatDecisif false leaves out rencontres flagged estDecisif.
        /// </summary>
        public static int getPointsCombat(Combat combat, int participantId, bool withCombatDecisif = true)
        {
            int retour = 0;

            IList<Rencontre> rencontre = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == combat.id).ToList();

            foreach (Rencontre renc in rencontre)
            {
                if (!withCombatDecisif && renc.estDecisif)
                    continue;

                // Any vainqueur that matches neither judoka, such as an unset one, takes this
                // branch and is scored with CalculScoreWithEgalite for the participant's side.
                if (renc.vainqueur != renc.judoka1 && renc.vainqueur != renc.judoka2)
                {
                    if (combat.participant1 == participantId)
                        retour += renc.CalculScoreWithEgalite(1);
                    if (combat.participant2 == participantId)
                        retour += renc.CalculScoreWithEgalite(2);
                    continue;
                }

                if (combat.participant1 == participantId)
                {
                    retour += renc.vainqueur == renc.judoka1 ? renc.CalculeScore() : renc.CalculeScorePerdant();
                }

                if (combat.participant2 == participantId)
                {
                    retour += renc.vainqueur == renc.judoka2 ? renc.CalculeScore() : renc.CalculeScorePerdant();
                }
            }

            return retour;
        }

        /// <summary>
        /// Works through CS.Combats. Each combat is made current, given an Ippon on side 1 and
        /// saved by SaveCombat with participant1 as its argument. Any exception is ignored so the
        /// loop goes on. The loop exits only when CS.Combats is empty, and nothing in this method
        /// removes from it.
        /// </summary>
        public static void test()
        {
            while (DialogControleur.CS.Combats.Count > 0)
            {
                DialogControleur.DC.GestionCombat.CurrentCombat = DialogControleur.CS.Combats.ElementAt(0);

                try
                {
                    DialogControleur.DC.GestionCombat.GestionScore.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, false);
                    DialogControleur.DC.GestionCombat.SaveCombat(DialogControleur.DC.GestionCombat.CurrentCombat.participant1);
                }
                catch { }
                //sortiecombat
                System.Threading.ManualResetEvent wait = new System.Threading.ManualResetEvent(false);
                System.Threading.Thread wt = new System.Threading.Thread(() => { try { System.Threading.Thread.Sleep(500); wait.Set(); } catch (System.Threading.ThreadInterruptedException) { } });
                wt.Start();

                bool interval = wait.WaitOne(2000);

                if (!interval)
                {
                    wt.Interrupt(); // Thread.Abort n'existe plus : le fil est réveillé et s'arrête sans signaler
                }
            }
        }
    }
}
