using System.Windows.Controls;
using System.Windows.Input;

namespace AppGestion.IHM.Tools
{
    /// <summary>
    /// Commandes routées des écrans (listes de judokas, inscriptions, arbitres, commissaires)
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// Lance ou arrête la recherche (Entrée en fin de saisie ou de scan)
        /// </summary>
        public static readonly RoutedUICommand StartStopRecherche = new RoutedUICommand("Start Stop recherche", "StartStop", typeof(UserControl));
    }
}
