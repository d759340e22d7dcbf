/*
 * Drives the software settings panel, which shows the local mini site's address as a QR code,
 * counts and imports judoka XML files, and toggles the JudoTV video export and the mini site. The
 * constructor reads saved parameters through OutilsParams.ReadParams and applies them to
 * DialogControleur.DC and to the check boxes, starting or stopping the mini site to match. Later
 * changes to the export folder or the check boxes are written back with OutilsParams.SaveParam.
 * XML import runs on a BackgroundWorker whose work is OutilsRechercheXml.ImportWork and whose
 * completion refreshes the judoka count.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using Telerik.Windows.Controls;
using Telerik.Windows;

using AppGestion.Controles;

using AppGestion.IHM.Individuel.Accueil.Parametrage;
using AppGestion.noyau.Tools;
using AppGestion.noyau.model;

using Tools.Export;

using Tools.Windows;
using Microsoft.Win32;
using System.Linq;
using Tools.Enum;
using Tools.Struct;
using Tools.Outils;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageLogiciel.xaml
    /// </summary>
    public partial class ParametrageLogiciel : UserControl
    {
        /// <summary>
        /// The worker is created once in the constructor, with no cancellation or progress
        /// reporting, so the UI only hears of an import in ImportCompleted.
        /// </summary>
        private BackgroundWorker WorkerImport = null;
        #region constructeur
        public ParametrageLogiciel()
        {
            InitializeComponent();

            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += OutilsRechercheXml.ImportWork;
            WorkerImport.RunWorkerCompleted += ImportCompleted;

            Competition c = null;

            using (JudoEntities bdd = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                c = bdd.Competition.FirstOrDefault();
            }
            // The QR code encodes the local site URL built from the HTTP server's IP address, its
            // port and the competition's remoteId; the same string is shown in urltext.
            QRCode1.Value = ExportTools.GetURLSiteLocal(
                DialogControleur.DC.Site.MiniSite.ServerHTTP.IpAddress.ToString(),
                DialogControleur.DC.Site.MiniSite.ServerHTTP.Port,
                DialogControleur.DC.competition.remoteId);
            var setting = (QRCode)QRCode1.Symbology;
            // Byte mode lets the symbol hold any character of the URL, and error correction level
            // Q lets it be read with roughly a quarter of its codewords damaged.
            setting.CodeMode = Telerik.Windows.Controls.CodeMode.Byte;
            setting.ErrorCorrectionLevel = ErrorCorrectionLevel.Q;
            TextBox1.Text = DialogControleur.DC.vjudokas.Count.ToString() + " judoka";
            TextBoxVideo.Text = ConstantFile.ExportJudoTV;
            iptext.Text = DialogControleur.DC.Site.MiniSite.ServerHTTP.IpAddress.ToString();
            urltext.Text = QRCode1.Value;
            // Saved parameters override the defaults. The JudoTV folder replaces
            // ConstantFile.ExportJudoTV only when it is not blank, and minisite_actif either
            // starts the site and regenerates all pages or stops it.
            ParamStruct param = OutilsParams.ReadParams();

            CK_Video.IsChecked = param.judotv_actif;
            DialogControleur.DC.GestionJudoTV.ExportActif = param.judotv_actif;
            if (!string.IsNullOrWhiteSpace(param.judotv_directory))
            {
                TextBoxVideo.Text = param.judotv_directory;
                ConstantFile.ExportJudoTV = param.judotv_directory;
            }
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
        #endregion
        #region clic menu
        private void RadMenuItem_Click_1(object sender, RadRoutedEventArgs e)
        {
            string path = ExportTools.getDirectory(true);
            using (FileStream fileStream = new FileStream(path + @"qrcode.png", FileMode.Create))
            {
                QRCode1.ExportToImage(fileStream, new PngBitmapEncoder());
            }
            byte[] by = global::Tools.Export.ExportTools.ExportQrCode(QRCode1.Value);
            if (by != null)
            {
                PdfViewer pdfViewer = new PdfViewer(by);

                pdfViewer.Show();
            }
        }
        #endregion 
        #region Import XML
        /// <summary>
        /// fin d'import des fichiers
        /// </summary>
        /// <param name="s"></param>
        /// <param name="args"></param>
        private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // This runs after ImportWork finishes and lowers the loading indicator. The count is
            // then recomputed from DC.ListJudoka, so it reflects the list after the import.
            DialogControleur.DC.MI_In(false, "Chargement ...");
            TextBox1.Text = global::Tools.Outils.RechercheXmlTools.CountJudokaXml(DialogControleur.DC.ListJudoka).ToString() + " judoka";
        }

        /// <summary>
        /// import des fichiers xml
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Importecommissaire_Click(object sender, RoutedEventArgs e)
        {
            // The loading indicator is raised before the dialog opens, and it is lowered on both
            // paths: by ImportCompleted after a file is chosen, or right away with an alert on
            // cancel.
            DialogControleur.DC.MI_In(true, "Chargement ...");

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.DefaultExt = ".xml";
            ofd.Filter = "Fichier de judoka (.xml)|*.xml";

            // Show open file dialog box
            bool? result = ofd.ShowDialog();
            if (result == true)
            {
                // The file name is passed to the worker wrapped in an object array. RunWorkerAsync
                // throws InvalidOperationException if an earlier import is still busy.
                WorkerImport.RunWorkerAsync(new object[] { ofd.FileName });
            }
            else
            {
                DialogControleur.DC.MI_In(false, "Chargement ...");
                string mes = "Aucun fichier n'a été importé";
                string par = "";
                LogTools.Alert(mes, par);
            }
        }
        /// <summary>
        /// remise à zero de la liste de judoka
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
            // After clearing, the count is read from DC.ListJudoka the same way as after an
            // import.
            OutilsRechercheXml.RemoveListJudoka();
            TextBox1.Text = global::Tools.Outils.RechercheXmlTools.CountJudokaXml(DialogControleur.DC.ListJudoka).ToString() + " judoka";
        }
        #endregion 
        #region export video
        private void Bt_video_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            // When no folder is chosen on a fresh dialog, SelectedPath is empty, so nothing is
            // changed or saved.
            if (!string.IsNullOrWhiteSpace(dlg.SelectedPath))
            {
                string chaine = dlg.SelectedPath;

                // A separator is added only when the path lacks one, so C:\Videos becomes
                // C:\Videos\ while D:\ stays as it is.
                string backslash = (dlg.SelectedPath.Last().ToString() != @"\" && dlg.SelectedPath.Last().ToString() != "/") ? @"\" : "";
                string sout = chaine + backslash;
                TextBoxVideo.Text = sout;
                ConstantFile.ExportJudoTV = sout;
                OutilsParams.SaveParam();
            }
        }

        private void CK_Checked(object sender, RoutedEventArgs e)
        {
            // Both check boxes are read whichever one raised the event. Each call reapplies the
            // JudoTV flag and, when CK_Site is checked, restarts the mini site and regenerates all
            // pages before the parameters are saved.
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
        #endregion 

    }
}
