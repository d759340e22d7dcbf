/*
 * Shows a settings dialog for publishing a results site, either served locally over HTTP, sent to
 * a remote host over FTP, or both, plus an automatic PDF export flag. The constructor loads the
 * stored site state and network defaults into the controls, and the checkbox handlers show or hide
 * the fields each mode needs. On confirmation, both sites are stopped and then only the selected
 * modes are restarted with the entered values, and the static tracking URL is updated.
 */
extern alias Tools;

using static AppPrint.Controles.DialogControleur;
using Telerik.Windows.Controls;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Tools::Tools.Enum;
using Tools::Tools.Outils;

namespace AppPrint.IHM
{
    /// <summary>
    /// Logique d'interaction pour Settings.xaml
    /// </summary>
    public partial class Settings :  RadWindow
    {
        public Settings()
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            // These are set to true before the stored values so that their Checked handlers run
            // and the dependent fields start visible; the later assignments may then fire the
            // Unchecked handlers and hide them.
            CK_Site.IsChecked = true;
            CK_Local.IsChecked = true;
            CK_Send.IsChecked = true;
            // This must come before the next two lines, because unchecking it runs
            // CK_Site_Unchecked, which clears both CK_Local and CK_Send.
            CK_Site.IsChecked = DC.GestionSite.MiniSite.Actif;
            CK_Local.IsChecked = DC.GestionSite.MiniSite.Actif && DC.GestionSite.MiniSite.Local;
            CK_Send.IsChecked = !DC.GestionSite.MiniSite.Local;
            TT_FTP.Text = DC.GestionSite.MiniSite.FTP;
            TT_FTPLog.Text = DC.GestionSite.MiniSite.FTP_Login;
            string hostName = Dns.GetHostName();
            // Only IPv4 addresses of this machine are offered as the local server address.
            var localIPs = Dns.GetHostAddresses(hostName).Where(o => o.AddressFamily == AddressFamily.InterNetwork).ToList();
            CB_URL.ItemsSource = localIPs;


            // Stored host and login values win; the defaults below fill in only fields that are
            // empty or whitespace.
            if (NetworkTools.FTPS_USED)
            {
                TT_FTP.Text = string.IsNullOrWhiteSpace(TT_FTP.Text) ? NetworkTools.FTPS_REAL_TIME_DATA_HOST : TT_FTP.Text;
            }
            else
            {
                TT_FTP.Text = string.IsNullOrWhiteSpace(TT_FTP.Text) ? NetworkTools.FTP_REAL_TIME_DATA_URL : TT_FTP.Text;
            }
            // The public URL field always starts from the current static value, not from the site
            // settings.
            TT_URLFTPPass.Text = NetworkTools.HTTP_SUIVI_URL;
            CK_PDF.IsChecked = DC.GestionExportation.IsAutoGeneration;

            if (NetworkTools.FTPS_USED)
            {
                TT_FTPLog.Text = string.IsNullOrWhiteSpace(TT_FTPLog.Text) ? NetworkTools.FTPS_REAL_TIME_DATA_LOG : TT_FTPLog.Text;
            }
            else
            {
                TT_FTPLog.Text = string.IsNullOrWhiteSpace(TT_FTPLog.Text) ? NetworkTools.FTP_REAL_TIME_DATA_LOG : TT_FTPLog.Text;
            }
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox counts as false.
            DC.GestionExportation.IsAutoGeneration = CK_PDF.IsChecked != null && (bool) CK_PDF.IsChecked;
            // Both sites are stopped first, so a mode left unchecked stays stopped and a checked
            // mode restarts with the new values.
            DC.GestionSite.MiniSite.StopSite();
            DC.GestionSite.MiniSiteDistant.StopSite();

            if (CK_Site.IsChecked == false)
            {
                DialogResult = true;
                Close();
                return;
            }


            if (CK_Local.IsChecked == true)
            {
                DC.GestionSite.MiniSite.StartSite();
                DC.GestionSite.GenereAll();
                // With no address selected, the server keeps its current address and the QR step
                // is skipped.
                if (CB_URL.SelectedItem is IPAddress iPAddress)
                {
                    DC.GestionSite.MiniSite.ServerHTTP.IpAddress = iPAddress;
                    CS.InitQRCde();
                }
            }

            if (CK_Send.IsChecked == true)
            {
                // A host containing this keyword ignores the entered credentials and URL and uses
                // the fixed values from NetworkTools instead.
                if (TT_FTP.Text.ToLower().Contains("ejudo"))
                {
                    DC.GestionSite.MiniSiteDistant.StartSite(NetworkTools.FTP_EJUDO_SUIVI_URL, NetworkTools.FTP_EJUDO_SUIVI_LOG,NetworkTools.FTP_EJUDO_SUIVI_PASS);
                    DC.GestionSite.GenereAll();
                    NetworkTools.HTTP_SUIVI_URL = NetworkTools.HTTP_EJUDO_SUIVI_URL;
                    CS.InitQRCde();
                }
                else
                {
                    // The password comes only from the dialog, since the constructor never fills
                    // that field.
                    DC.GestionSite.MiniSiteDistant.StartSite(TT_FTP.Text, TT_FTPLog.Text, TT_FTPPass.Text);
                    DC.GestionSite.GenereAll();
                    NetworkTools.HTTP_SUIVI_URL = TT_URLFTPPass.Text + (TT_URLFTPPass.Text.EndsWith("/") ? "" : "/");
                    CS.InitQRCde();
                }
            }
           
         
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Checking the site option always resets the sub-options to local on and send off,
        /// whatever they were before.
        /// </summary>
        private void CK_Site_Checked(object sender, RoutedEventArgs e)
        {
            CK_Send.Visibility = Visibility.Visible;
            CK_Local.Visibility = Visibility.Visible;
            CK_Send.IsChecked = false;
            CK_Local.IsChecked = true;


        }

        /// <summary>
        /// Both sub-options are cleared before hiding them, so a hidden option can never stay
        /// checked.
        /// </summary>
        private void CK_Site_Unchecked(object sender, RoutedEventArgs e)
        {
            CK_Send.IsChecked = false;
            CK_Local.IsChecked = false;
            CK_Send.Visibility = Visibility.Hidden;
            CK_Local.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The labels and inputs for the remote FTP host, login, password and public URL are shown
        /// together.
        /// </summary>
        private void CK_Send_Checked(object sender, RoutedEventArgs e)
        {
            LabelFTP.Visibility = Visibility.Visible;
            LabelFTPLog.Visibility = Visibility.Visible;
            LabelFTPPass.Visibility = Visibility.Visible;
            LabelURLFT.Visibility = Visibility.Visible;
            LabelEJUDO.Visibility = Visibility.Visible;
            TT_FTP.Visibility = Visibility.Visible;
            TT_FTPLog.Visibility = Visibility.Visible;
            TT_FTPPass.Visibility = Visibility.Visible;
            TT_URLFTPPass.Visibility = Visibility.Visible;
        }

        private void CK_Send_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the space these controls take in the layout, unlike Collapsed.
            LabelFTP.Visibility = Visibility.Hidden;
            LabelFTPLog.Visibility = Visibility.Hidden;
            LabelFTPPass.Visibility = Visibility.Hidden;
            LabelURLFT.Visibility = Visibility.Hidden;
            LabelEJUDO.Visibility = Visibility.Hidden;
            TT_FTP.Visibility = Visibility.Hidden;
            TT_FTPLog.Visibility = Visibility.Hidden;
            TT_FTPPass.Visibility = Visibility.Hidden;
            TT_URLFTPPass.Visibility = Visibility.Hidden;

        }

        private void CK_Local_Checked(object sender, RoutedEventArgs e)
        {
            // The address list is shown only for local serving, because only the local server uses
            // it.
            LabelLocal.Visibility = Visibility.Visible;
            CB_URL.Visibility = Visibility.Visible;

        }

        private void CK_Local_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hiding the list keeps its selection, but it is read only while local serving is
            // checked.
            LabelLocal.Visibility = Visibility.Hidden;
            CB_URL.Visibility = Visibility.Hidden;

        }
    }
}
