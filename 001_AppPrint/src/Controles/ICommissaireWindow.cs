namespace AppPrint.Controles
{
    using System.Windows;

    using AppPrint.Tools;

    using Telerik.Windows.Controls;

    /// <summary>
    /// Contract for an officials' window, exposing its Window and busy indicator so shared code can
    /// set up controls and the QR code on it.
    /// </summary>
    public interface ICommissaireWindow
    {
        /// <summary>
        /// The Window of the app
        /// </summary>
        Window MainWindow { get; }

        /// <summary>
        /// The BusyIndicator
        /// </summary>
        RadBusyIndicator RadBusyIndicator1 { get; }

        /// <summary>
        /// To initialize the controles
        /// </summary>
        void InitialisationControl();

        /// <summary>
        /// To initialize the QR Code
        /// </summary>
        void InitQRCde();
    }
}
