/*
 * Edits the IP address, port and two send flags of the JudoTV link stored in
 * DialogControleur.DC.GestionJudoTV. The constructor fills the fields from the stored object. OK
 * replaces that object with a new one built from the entered values, while Test sends from a
 * separate instance and leaves the stored one as it is.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using KernelManager;
using Tools.Outils;
using AppCommissaire.Controles;

namespace AppCommissaire.IHM.Commissaire
{
    /// <summary>
    /// Interaction logic for JudoTvParamsWindow.xaml
    /// </summary>
    public partial class JudoTvParamsWindow : RadWindow
    {
        public JudoTvParamsWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar();
            TextBoxIP.Text = DialogControleur.DC.GestionJudoTV.ClientVideo.IP;
            TextBoxPort.Text = DialogControleur.DC.GestionJudoTV.ClientVideo.Port.ToString();
            // CK1 is paired with EnvoieOther and CK2 with EnvoieScore; OK writes them back in the
            // same pairing.
            CK1.IsChecked = DialogControleur.DC.GestionJudoTV.EnvoieOther;
            CK2.IsChecked = DialogControleur.DC.GestionJudoTV.EnvoieScore;

        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            string ip = TextBoxIP.Text;
            int port = 11000;
            // TryParse sets port to 0 when it fails, for example on empty text or "abc", so the
            // port is reset to the 11000 default.
            if (!int.TryParse(TextBoxPort.Text, out port))
                port = 11000;

            // The settings are applied by swapping in a whole new object, so the flags are copied
            // onto it afterwards.
            DialogControleur.DC.GestionJudoTV = new GestionJudoTV(ip, port);
            DialogControleur.DC.GestionJudoTV.EnvoieOther = CK1.IsChecked.Value;
            DialogControleur.DC.GestionJudoTV.EnvoieScore = CK2.IsChecked.Value;

            this.DialogResult = true;
            this.Close();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ButTest_Click(object sender, RoutedEventArgs e)
        {
            string ip = TextBoxIP.Text;
            int port = 11000;
            // Uses the same 11000 fallback as OK, so Test reaches the address and port that OK
            // would save.
            if (!int.TryParse(TextBoxPort.Text, out port))
                port = 11000;
            GestionJudoTV gestionJudoTV = new GestionJudoTV(ip, port);

            gestionJudoTV.EnvoieTest();
        }
    }
}
