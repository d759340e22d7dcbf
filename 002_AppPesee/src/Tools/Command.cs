/*
 * Declares two routed UI commands: StartStopRecherche, owned by UserControl, and Log, owned by
 * Window. Controls elsewhere bind handlers to these shared static instances.
 */
namespace AppPesee.Tools{
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows;
    /// <summary>
    /// Commandes routées de l'application
    /// </summary>
    public static class Command
    {
        public static readonly RoutedUICommand StartStopRecherche = new RoutedUICommand("Start Stop recherche", "StartStop", typeof(UserControl));
        public static readonly RoutedUICommand Log = new RoutedUICommand("Log", "Log", typeof(Window));
    }
}
