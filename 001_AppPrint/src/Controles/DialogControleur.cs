using KernelImpl;
using Tools.Outils;

namespace AppPrint.Controles
{
    /// <summary>
    /// Contrôleur de la bibliothèque d'export : les données de la compétition (ServerData), les sites de
    /// suivi, la file des exports automatiques et la fenêtre hôte (CS), partagés par DC
    /// </summary>
    public class DialogControleur
    {
        public static DialogControleur DC { get; set; }

        /// <summary>
        /// Fenêtre de l'application hôte (QR code du site)
        /// </summary>
        public static ICommissaireWindow CS { get; set; }

        public JudoData ServerData { get; set; }
        public GestionSite GestionSite { get; set; } = new GestionSite();
        public GestionExport GestionExportation { get; set; } = new GestionExport();
    }
}
