/*
 * Wraps a barcode scanner, created on first use, for reading licence numbers. A completed scan
 * stops the scanner and pulls a licence number out with OutilsTools.RegexLicence. It keeps the
 * full scan text only when it has six ';'-separated fields, then fills the licence box of
 * DialogControleur.CS and runs its search. The constructor empties the temporary webcam directory.
 */
using SannerBarcode.Tools;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppPesee.Controles
{
    public class GestionWebCam
    {
        SannerBarcode.Scanner _scanner = null;
        public SannerBarcode.Scanner Scanner
        {
            get
            {
                if (_scanner == null)
                {
                    // The completion handler is attached only once, when the scanner is first
                    // created.
                    _scanner = new SannerBarcode.Scanner();
                    _scanner.ScanCompleted += Scan_ScanCompleted;
                }
                return _scanner;
            }
        }

        string _lastResultScan = null;
        public string LastResultScan
        {
            get
            {
                return _lastResultScan;
            }
            set
            {
                _lastResultScan = value;
            }
        }

        public GestionWebCam()
        {
            try
            {
                // A failed delete is logged as an error and skips the creation; a failed creation
                // on its own is only logged as a warning.
                FileAndDirectTools.DeleteDirectory(ConstantFile.Webcam_tmp_dir);
                try
                {
                    FileAndDirectTools.CreateDirectorie(ConstantFile.Webcam_tmp_dir);
                }
                catch (Exception ex)
                {
                    LogTools.Trace(ex, LogTools.Level.Warning);
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.Error);
            }
        }

        private void Scan_ScanCompleted(Object sender, ScanCompletedRoutedEventArgs e)
        {
            _scanner.Stop();
            string sNumber = "";
            // With no licence number, the scanner stays stopped, an alert is shown and
            // LastResultScan keeps its previous value.
            if (OutilsTools.RegexLicence.IsMatch(e.Result))
            {
                Match m = OutilsTools.RegexLicence.Match(e.Result);
                sNumber = m.Value;
            }
            else
            {
                string caption = "Opération non implémenté !";
                string message = "Aucun numéro de licence n'a été trouvé !";
                LogTools.Alert(caption, message, "OK");
                return;
            }

            // Example: a;b;c;d;e;f splits into 6 parts and is kept. A result with 5 parts sets
            // LastResultScan to null, so text from an earlier scan is not reused.
            if (e.Result.Split(';').Count() == 6)
            {
                _lastResultScan = e.Result;
            }
            else
            {
                _lastResultScan = null;
            }

            DialogControleur.CS.TBNumLicence1.Text = sNumber;
            DialogControleur.CS.Rechercher(DialogControleur.DC, sNumber);

        }
    }
}
