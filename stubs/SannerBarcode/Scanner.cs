// Stand-in for the SannerBarcode barcode scanner library (a device; not served by any registry): no device is driven here, a scan comes only through ScanRecu.
namespace SannerBarcode
{
    /// <summary>
    /// Lecteur de code-barres : entre Start et Stop, chaque lecture remise par ScanRecu lève ScanCompleted
    /// </summary>
    public class Scanner
    {
        public delegate void ScanCompletedEventHandler(object sender, Tools.ScanCompletedRoutedEventArgs e);

        public event ScanCompletedEventHandler ScanCompleted;

        private bool _actif = false;

        public void Start()
        {
            _actif = true;
        }

        public void Stop()
        {
            _actif = false;
        }

        /// <summary>
        /// Arrêt à la fermeture de la fenêtre (sans appareil à libérer)
        /// </summary>
        public void FinalStop()
        {
            Stop();
        }

        /// <summary>
        /// Remet le texte lu par le lecteur (par exemple saisi par un lecteur en mode clavier)
        /// </summary>
        public void ScanRecu(string resultat)
        {
            if (_actif)
            {
                ScanCompleted?.Invoke(this, new Tools.ScanCompletedRoutedEventArgs(resultat));
            }
        }
    }
}
