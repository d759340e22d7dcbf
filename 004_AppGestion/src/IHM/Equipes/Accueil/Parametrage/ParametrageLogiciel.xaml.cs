/*
 * Drives the general settings screen: the QR code pointing at the local mini-site, import of a
 * judoka XML file, the video export folder, and the on/off switches for video export and the
 * mini-site. The constructor wires a BackgroundWorker for the import and applies the parameters
 * read by OutilsParams.ReadParams, starting or stopping the site to match. Handlers that change a
 * setting update the shared DialogControleur.DC state or ConstantFile, then call
 * OutilsParams.SaveParam.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using Tools.Windows;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageLogiciel.xaml
    /// </summary>
    public partial class ParametrageLogiciel : UserControl
    {
        private BackgroundWorker WorkerImport = null;

        public ParametrageLogiciel()
        {
            InitializeComponent();
            // No progress or cancellation; the work itself is OutilsRechercheXml.ImportWork, and
            // ImportCompleted runs when it ends.
            WorkerImport = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            WorkerImport.DoWork += new DoWorkEventHandler(OutilsRechercheXml.ImportWork);
            WorkerImport.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.ImportCompleted);
            Competition competition;
            using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                competition = context.Competition.FirstOrDefault();
            }

            // The QR code encodes the local site URL built from the HTTP server's IP address, its
            // port and the competition's remoteId; urltext shows the same value.
            QRCode1.Value = ExportTools.GetURLSiteLocal(DialogControleur.DC.Site.MiniSite.ServerHTTP.IpAddress.ToString(),
                DialogControleur.DC.Site.MiniSite.ServerHTTP.Port, DialogControleur.DC.competition.remoteId);
            var symbology = (QRCode) QRCode1.Symbology;
            // Byte mode with medium error correction.
            symbology.CodeMode = CodeMode.Byte;
            symbology.ErrorCorrectionLevel = ErrorCorrectionLevel.M;
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DialogControleur.DC.ListJudoka) + " judoka";
            TextBoxVideo.Text = ConstantFile.ExportJudoTV;
            iptext.Text = DialogControleur.DC.Site.MiniSite.ServerHTTP.IpAddress.ToString();
            urltext.Text = QRCode1.Value;

            var param = OutilsParams.ReadParams();
            CK_Video.IsChecked = param.judotv_actif;
            DialogControleur.DC.GestionJudoTV.ExportActif = param.judotv_actif;
            // A saved non-blank directory overrides the default export folder, both in the text
            // box and in ConstantFile.ExportJudoTV.
            if (!string.IsNullOrWhiteSpace(param.judotv_directory))
            {
                TextBoxVideo.Text = param.judotv_directory;
                ConstantFile.ExportJudoTV = param.judotv_directory;
            }
            // The site is started and fully regenerated, or stopped, to match the saved flag
            // before the checkbox shows that state.
            if (param.minisite_actif)
            {
                DialogControleur.DC.Site.MiniSite.StartSite();
                DialogControleur.DC.Site.GenereAll();
            }
            else
            {
                DialogControleur.DC.Site.MiniSite.StopSite();
            }
            CK_Site.IsChecked = param.minisite_actif;
        }

        private void RadMenuItem_Click_1(object sender, RadRoutedEventArgs e)
        {
            string directory = ExportTools.getDirectory();
            // FileMode.Create overwrites any previous qrcode.png in the export folder.
            using (var fileStream = new FileStream(directory + "qrcode.png", FileMode.Create))
            {
                QRCode1.ExportToImage(fileStream, new System.Windows.Media.Imaging.PngBitmapEncoder());
            }

            byte[] qrCode = ExportTools.ExportQrCode(QRCode1.Value);
            // No viewer is opened when the PDF could not be built.
            if (qrCode == null)
                return;
            new PdfViewer(qrCode).Show();
        }

        private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // Hides the loading indicator shown by Importecommissaire_Click; BackgroundWorker
            // raises this event on the thread that started the work, so the text box can be
            // updated here.
            DialogControleur.DC.MI_In(false, "Chargement ...");
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DialogControleur.DC.ListJudoka) + " judoka";
        }

        private void Importecommissaire_Click(object sender, RoutedEventArgs e)
        {
            // The indicator is shown before the dialog opens; when a file is chosen it stays until
            // ImportCompleted, otherwise it is hidden in the else branch.
            DialogControleur.DC.MI_In(true, "Chargement ...");
            var openFileDialog = new OpenFileDialog {DefaultExt = ".xml", Filter = "Fichier de judoka (.xml)|*.xml"};
            if (openFileDialog.ShowDialog() == true)
                WorkerImport.RunWorkerAsync(new object[]
                    { openFileDialog.FileName });
            else
            {
                DialogControleur.DC.MI_In(false, "Chargement ...");
                string caption = "Aucun fichier n'a été importé";
                string message = "";
                LogTools.Alert(caption, message);
            }
        }

        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
            OutilsRechercheXml.RemoveListJudoka();
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DialogControleur.DC.ListJudoka) + " judoka";
        }

        private void Bt_video_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();
            if (!string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
            {
                // Ensures a trailing separator: "C:\Videos" becomes "C:\Videos\", while "D:\" is
                // kept as is.
                var chemin = folderBrowserDialog.SelectedPath + (folderBrowserDialog.SelectedPath.Last().ToString() != "\\" && folderBrowserDialog.SelectedPath.Last().ToString() != "/" ? "\\" : "");
                TextBoxVideo.Text = chemin;
                ConstantFile.ExportJudoTV = chemin;
                OutilsParams.SaveParam();
            }
        }

        private void CK_Checked(object sender, RoutedEventArgs e)
        {
            // Both checkboxes share this handler, so each change reapplies both states and saves
            // them together.
            DialogControleur.DC.GestionJudoTV.ExportActif = CK_Video.IsChecked.Value;
            if (CK_Site.IsChecked.Value)
            {
                DialogControleur.DC.Site.MiniSite.StartSite();
                DialogControleur.DC.Site.GenereAll();
            }
            else
            {
                DialogControleur.DC.Site.MiniSite.StopSite();
            }

            OutilsParams.SaveParam();
        }
    }
}
