/*
 * Helpers that tie the shared DialogControleur state to the weighing window and to data read from
 * XML. InitDialogControleur swaps the active ICommissaireWindow, binds its combo boxes to the
 * server's competitions, age categories and events, and wires the keyboard commands before showing
 * it. getEpreuve resolves a judoka's event through the judoka-to-event link table.
 * lecture_transmis_non_transmis fills DC.results from the "nontransmis" and "transmis" sections of
 * an XML element, marking each entry with whether it was transmitted.
 */
using AppPesee.Controles;
using AppPesee.IHM;
using AppPesee.Tools;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Tools.Outils;

namespace AppPesee.noyau
{
    public static class Outils
    {
        /// <summary>
        /// The previously active window, if any, is only hidden, not closed, before main_win
        /// replaces it in DialogControleur.CS. The combos get the live server collections, so
        /// DialogControleur.DC.ServerData must be loaded before this call.
        /// </summary>
        public static void InitDialogControleur(ICommissaireWindow main_win)
        {
            if (DialogControleur.CS != null)
                (DialogControleur.CS as System.Windows.Window).Hide();
            DialogControleur.CS = main_win;
            DialogControleur.CS.ComboCompétition.ItemsSource = DialogControleur.DC.ServerData.Organisation.Competitions;
            DialogControleur.CS.ComboCateAge.ItemsSource = DialogControleur.DC.ServerData.Categories.CAges;
            DialogControleur.CS.ComboEpreuve.ItemsSource = DialogControleur.DC.ServerData.Organisation.Epreuves;
            // InitCommand reads DialogControleur.CS, so it must run after the assignment above.
            InitCommand();
            (DialogControleur.CS as System.Windows.Window).Show();
            return;
        }

        /// <summary>
        /// Each call adds a new pair of bindings to the window's MainWindow: Return runs
        /// StartStopRecherche and Ctrl+Shift+L runs Log, both handled by the active window.
        /// </summary>
        private static void InitCommand()
        {
            var cb = new CommandBinding() { Command = Command.StartStopRecherche };
            cb.Executed += DialogControleur.CS.CommandBinding_StartStopRecherche;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);
            var key_b = new KeyBinding() { Command = Command.StartStopRecherche, Key = Key.Return };
            DialogControleur.CS.MainWindow.InputBindings.Add(key_b);

            cb = new CommandBinding() { Command = Command.Log };
            cb.Executed += DialogControleur.CS.CommandBinding_Log;
            DialogControleur.CS.MainWindow.CommandBindings.Add(cb);
            key_b = new KeyBinding() { Command = Command.Log, Key = Key.L, Modifiers = ModifierKeys.Control | ModifierKeys.Shift };
            DialogControleur.CS.MainWindow.InputBindings.Add(key_b);
        }

        /// <summary>
        /// Returns null when the judoka has no entry in the link table, and also when the linked
        /// event id matches no event.
        /// </summary>
        public static Epreuve getEpreuve(Judoka judoka)
        {
            var ep = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == judoka.id);
            if (ep == null)
                return null;
            return DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == ep.epreuve);
        }


        /// <summary>
        /// Non-transmitted entries take their judoka and link from the lists just read from XML.
        /// Transmitted entries are looked up by id in the server data, so such an entry gets null
        /// judoka or ej when the server has no match. Entries are appended to DC.results; nothing
        /// there is cleared first.
        /// </summary>
        public static void lecture_transmis_non_transmis(XElement element)
        {
            XElement xNonTransmis = element.Descendants("nontransmis").FirstOrDefault();

            var ls = DialogControleur.Manager.m_JudoData.Participants.LectureJudoka(xNonTransmis, null);
            var ls_epJudo = DialogControleur.Manager.m_JudoData.Participants.LectureEpreuveJudokas(xNonTransmis, null);
            foreach(var judoka in ls)
                DialogControleur.DC.results.Add(new SaveInscription()
                {
                    judoka = ls.FirstOrDefault(o => o.id == judoka.id),
                    ej = ls_epJudo.FirstOrDefault(o => o.judoka == judoka.id),
                    transmis = false
                }); 

            // If an element has no "transmis" descendant, xTransmis is null and is still passed on
            // to the readers.
            XElement xTransmis = element.Descendants("transmis").FirstOrDefault();
            ls =DialogControleur.Manager.m_JudoData.Participants.LectureJudoka(xTransmis, null);
            ls_epJudo = DialogControleur.Manager.m_JudoData.Participants.LectureEpreuveJudokas(xTransmis, null);
            foreach (var judoka in ls)
                DialogControleur.DC.results.Add(new SaveInscription()
                {
                    judoka = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == judoka.id),
                    ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == judoka.id),
                    transmis = true
                });
        }
    }
}
