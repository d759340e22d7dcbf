// Stand-in for the SannerBarcode barcode scanner library (a device; not served by any registry): the result of one scan.
using System;

namespace SannerBarcode.Tools
{
    public class ScanCompletedRoutedEventArgs : EventArgs
    {
        public ScanCompletedRoutedEventArgs(string result)
        {
            Result = result;
        }

        /// <summary>
        /// Texte lu sur le code-barres
        /// </summary>
        public string Result { get; }
    }
}
