/*
 * Declares the routed commands that the referee window binds to keys or buttons. They cover the
 * combat clock, sonomama/yoshi, osaekomi start/stop, validation and removal, adding and removing
 * ippon, wazari, yuko and shido scores, and the log and font actions. Where a command is suffixed
 * 1 or 2, it acts on judoka 1 or judoka 2. Every command is a static readonly field created once,
 * so handlers compare against these same instances.
 */
using System.Windows;
using System.Windows.Input;

namespace AppCommissaire.Tools
{
    public static class Command
    {
        /// <summary>
        /// Each command is registered with typeof(Window) as its owner type. The second argument is
        /// the command Name, which is the only part that must differ between commands.
        /// </summary>
        public static readonly RoutedUICommand StartStopCombat =
            new RoutedUICommand("Start Stop combat", "StartStop", typeof(Window));

        public static readonly RoutedUICommand SonomamaYoshi =
            new RoutedUICommand("Sonomama or Yoshi", "SonomamaYoshi", typeof(Window));

        /// <summary>
        /// This shares its display text with StartStopOsaekomi2, so only the Name
        /// "StartStopOsaekomi1" and the field itself tell the two judokas apart.
        /// </summary>
        public static readonly RoutedUICommand StartStopOsaekomi1 =
            new RoutedUICommand("Start Stop Osaekomi", "StartStopOsaekomi1", typeof(Window));

        public static readonly RoutedUICommand StartStopOsaekomi2 =
            new RoutedUICommand("Start Stop Osaekomi", "StartStopOsaekomi2", typeof(Window));

        /// <summary>
        /// The Valid and Remove osaekomi pairs also share their text and differ only by Name.
        /// </summary>
        public static readonly RoutedUICommand ValidOsaekomi1 =
            new RoutedUICommand("Valid Osaekomi", "ValidOsaekomi1", typeof(Window));

        public static readonly RoutedUICommand ValidOsaekomi2 =
            new RoutedUICommand("Valid Osaekomi", "ValidOsaekomi2", typeof(Window));

        public static readonly RoutedUICommand RemoveOsaekomi1 =
            new RoutedUICommand("Remove Osaekomi", "RemoveOsaekomi1", typeof(Window));

        public static readonly RoutedUICommand RemoveOsaekomi2 =
            new RoutedUICommand("Remove Osaekomi", "RemoveOsaekomi2", typeof(Window));

        /// <summary>
        /// The add commands for ippon, wazari, yuko and shido follow the same pattern: one command
        /// per judoka, with the score type and side in both the text and the Name.
        /// </summary>
        public static readonly RoutedUICommand Ippon1_Add =
            new RoutedUICommand("Add Ippon judoka 1", "Ippon1_Add", typeof(Window));

        public static readonly RoutedUICommand Ippon2_Add =
            new RoutedUICommand("Add Ippon judoka 2", "Ippon2_Add", typeof(Window));

        public static readonly RoutedUICommand Wazari1_Add =
            new RoutedUICommand("Add Wazari judoka 1", "Wazari1_Add", typeof(Window));

        public static readonly RoutedUICommand Wazari2_Add =
            new RoutedUICommand("Add Wazari judoka 2", "Wazari2_Add", typeof(Window));

        public static readonly RoutedUICommand Yuko1_Add =
            new RoutedUICommand("Add Yuko judoka 1", "Yuko1_Add", typeof(Window));

        public static readonly RoutedUICommand Yuko2_Add =
            new RoutedUICommand("Add Yuko judoka 2", "Yuko2_Add", typeof(Window));

        public static readonly RoutedUICommand Shido1_Add =
            new RoutedUICommand("Add Shido judoka 1", "Shido1_Add", typeof(Window));

        public static readonly RoutedUICommand Shido2_Add =
            new RoutedUICommand("Add Shido judoka 2", "Shido2_Add", typeof(Window));

        /// <summary>
        /// The remove commands mirror the add commands one for one, with the same score types and
        /// sides.
        /// </summary>
        public static readonly RoutedUICommand Ippon1_Remove =
            new RoutedUICommand("Remove Ippon judoka 1", "Ippon1_Remove", typeof(Window));

        public static readonly RoutedUICommand Ippon2_Remove =
            new RoutedUICommand("Remove Ippon judoka 2", "Ippon2_Remove", typeof(Window));

        public static readonly RoutedUICommand Wazari1_Remove =
            new RoutedUICommand("Remove Wazari judoka 1", "Wazari1_Remove", typeof(Window));

        public static readonly RoutedUICommand Wazari2_Remove =
            new RoutedUICommand("Remove Wazari judoka 2", "Wazari2_Remove", typeof(Window));

        public static readonly RoutedUICommand Yuko1_Remove =
            new RoutedUICommand("Remove Yuko judoka 1", "Yuko1_Remove", typeof(Window));

        public static readonly RoutedUICommand Yuko2_Remove =
            new RoutedUICommand("Remove Yuko judoka 2", "Yuko2_Remove", typeof(Window));

        public static readonly RoutedUICommand Shido1_Remove =
            new RoutedUICommand("Remove Shido judoka 1", "Shido1_Remove", typeof(Window));

        public static readonly RoutedUICommand Shido2_Remove =
            new RoutedUICommand("Remove Shido judoka 2", "Shido2_Remove", typeof(Window));

        /// <summary>
        /// Log and Font carry no judoka suffix; each is a single command for the whole window.
        /// </summary>
        public static readonly RoutedUICommand Log =
            new RoutedUICommand("Log", "Log", typeof(Window));


        public static readonly RoutedUICommand Font =
            new RoutedUICommand("Font", "Font", typeof(Window));
    }
}
