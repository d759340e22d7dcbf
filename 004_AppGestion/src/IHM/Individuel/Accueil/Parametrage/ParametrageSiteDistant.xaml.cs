/*
 * Drives the remote-site settings panel, where a check box reveals the FTP URL, login, password,
 * follow-up site and timer fields. Checking the box fills these fields from the mini site's FTP
 * setting or from NetworkTools defaults chosen by NetworkTools.FTPS_USED; unchecking hides them,
 * clears the URL and stops the timer. The validate button passes the timer period and the typed
 * credentials to DialogControleur.DC.InitTimer. When the box is checked, validation also shows the
 * QR code panel with a URL built from the competition's remoteId. A menu item exports QRCode2 as a
 * PNG and as a PDF.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.IO;


using AppGestion.Controles;

using AppGestion.noyau.model;

using Tools.Export;
using Tools.Enum;
using AppGestion.IHM.Individuel.Accueil.Parametrage;


namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    public partial class ParametrageSiteDistant : UserControl
    {

        #region constructeur
        public ParametrageSiteDistant()
        {
            InitializeComponent();
            // The panel opens unchecked, with every remote field, the timer status and the QR code
            // panel collapsed, so nothing shows until the box is checked.
            CK_GenerationSite.IsChecked = false;
            TextBlocUrlDistant.Visibility = Visibility.Collapsed;
            TextBoxUrlDistant.Visibility = Visibility.Collapsed;
            TextBlocLoginDistant.Visibility = Visibility.Collapsed;
            TextBoxLoginDistant.Visibility = Visibility.Collapsed;
            TextBlocPassDistant.Visibility = Visibility.Collapsed;
            TextBoxPassDistant.Visibility = Visibility.Collapsed;
            TextBlocSiteDistant.Visibility = Visibility.Collapsed;
            TextBoxSiteDistant.Visibility = Visibility.Collapsed;
            TextBlocConseil.Visibility = Visibility.Collapsed;
            TextBlocTimer.Visibility = Visibility.Collapsed;
            TextBoxTimer.Visibility = Visibility.Collapsed;
            TextBlockEtatTimer.Visibility = Visibility.Collapsed;
            TextBlockEtatTimer2.Visibility = Visibility.Collapsed;
            TextBlocQRCodeDistant.Visibility = Visibility.Collapsed;
            wrapPanelDistant.Visibility = Visibility.Collapsed;
        }
        #endregion 
        private void CK_GenerationSite_Checked(object sender, RoutedEventArgs e)
        {
            TextBoxUrlDistant.Text = DialogControleur.DC.Site.MiniSite.FTP;

            // FTPS_USED picks which pair of constants applies. In both branches the stored FTP
            // address is kept unless it is blank; for example, an empty MiniSite.FTP with FTPS in
            // use yields FTPS_REAL_TIME_DATA_HOST.
            if (NetworkTools.FTPS_USED)
            {
                TextBoxUrlDistant.Text = string.IsNullOrWhiteSpace(TextBoxUrlDistant.Text) ?
                    NetworkTools.FTPS_REAL_TIME_DATA_HOST :
                    TextBoxUrlDistant.Text;
                TextBoxLoginDistant.Text = NetworkTools.FTPS_REAL_TIME_DATA_LOG;
            }
            else
            {
                TextBoxUrlDistant.Text = string.IsNullOrWhiteSpace(TextBoxUrlDistant.Text) ?
                    NetworkTools.FTP_REAL_TIME_DATA_HOST :
                    TextBoxUrlDistant.Text;
                TextBoxLoginDistant.Text = NetworkTools.FTP_REAL_TIME_DATA_LOG;
            }
            TextBoxSiteDistant.Text = NetworkTools.HTTP_SUIVI_URL;
            // The login matches the FTP mode in use, as set in either branch above.
            TextBoxLoginDistant.Text = NetworkTools.FTPS_USED ? NetworkTools.FTPS_REAL_TIME_DATA_LOG : NetworkTools.FTP_REAL_TIME_DATA_LOG;

            TextBlocUrlDistant.Visibility = Visibility.Visible;
            TextBoxUrlDistant.Visibility = Visibility.Visible;
            TextBlocLoginDistant.Visibility = Visibility.Visible;
            TextBoxLoginDistant.Visibility = Visibility.Visible;
            TextBlocPassDistant.Visibility = Visibility.Visible;
            TextBoxPassDistant.Visibility = Visibility.Visible;
            TextBlocSiteDistant.Visibility = Visibility.Visible;
            TextBoxSiteDistant.Visibility = Visibility.Visible;
            TextBlocConseil.Visibility = Visibility.Visible;
            TextBlocTimer.Visibility = Visibility.Visible;
            TextBoxTimer.Visibility = Visibility.Visible;
            TextBlockEtatTimer.Visibility = Visibility.Visible;

            TextBlockEtatTimer2.Visibility = Visibility.Visible;
            // The status reads Off because checking only reveals the fields; the timer is started
            // by ButValider_Click.
            TextBlockEtatTimer2.Text = "Off";
        }

        private void CK_GenerationSite_Unchecked(object sender, RoutedEventArgs e)
        {
            TextBlocUrlDistant.Visibility = Visibility.Collapsed;
            TextBoxUrlDistant.Visibility = Visibility.Collapsed;
            // Clearing the URL means the next check refills it from MiniSite.FTP or the default
            // host instead of keeping a typed value.
            TextBoxUrlDistant.Text = "";
            TextBlocLoginDistant.Visibility = Visibility.Collapsed;
            TextBoxLoginDistant.Visibility = Visibility.Collapsed;
            TextBlocPassDistant.Visibility = Visibility.Collapsed;
            TextBoxPassDistant.Visibility = Visibility.Collapsed;
            TextBlocSiteDistant.Visibility = Visibility.Collapsed;
            TextBoxSiteDistant.Visibility = Visibility.Collapsed;
            TextBlocConseil.Visibility = Visibility.Collapsed;
            TextBlocTimer.Visibility = Visibility.Collapsed;
            TextBoxTimer.Visibility = Visibility.Collapsed;
            TextBlockEtatTimer.Visibility = Visibility.Collapsed;
            TextBlockEtatTimer2.Visibility = Visibility.Collapsed;
            // Hiding the fields also stops any timer started by an earlier validation.
            DialogControleur.DC.StopTimer();
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {

            // The QR code panel is shown only when the box is checked, and its URL is derived from
            // the competition's remoteId.
            if (CK_GenerationSite.IsChecked.Value)
            {
                TextBlocQRCodeDistant.Visibility = Visibility.Visible;
                wrapPanelDistant.Visibility = Visibility.Visible;

                URLDistant.Text = ExportTools.GetURLSiteFTP(DialogControleur.DC.competition.remoteId);
            }

            int valeurTimer;
            // An empty or non-numeric timer text leaves valeurTimer at 0, and that 0 is passed on.
            // InitTimer runs whether or not the box is checked, using the current text of the URL,
            // login and password boxes.
            _ = int.TryParse(TextBoxTimer.Text, out valeurTimer);
            DialogControleur.DC.InitTimer(valeurTimer, TextBoxUrlDistant.Text, TextBoxLoginDistant.Text, TextBoxPassDistant.Text);
            TextBlockEtatTimer2.Text = "En cours";

        }

        private void RadMenuItem_Click_2(object sender, RadRoutedEventArgs e)
        {
            // The PNG goes to qrcode.png, appended directly to the returned directory string;
            // FileMode.Create overwrites the file on each export.
            string path = ExportTools.getDirectory(true);
            using (FileStream fileStream = new FileStream(path + @"qrcode.png", FileMode.Create))
            {
                QRCode2.ExportToImage(fileStream, new PngBitmapEncoder());
            }
            // The PDF is built from QRCode2.Value, not from the PNG, and a null result means no
            // viewer opens.
            byte[] by = global::Tools.Export.ExportTools.ExportQrCode(QRCode2.Value);
            if (by != null)
            {
                global::Tools.Windows.PdfViewer pdfViewer = new global::Tools.Windows.PdfViewer(by);

                pdfViewer.Show();
            }
        }
    }
}
