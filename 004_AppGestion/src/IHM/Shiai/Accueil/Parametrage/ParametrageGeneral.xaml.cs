/*
 * Edits the general settings of the competition, using the first Competition row in the database.
 * The constructor copies that row into the form, shows the local mini-site URL as text and as a QR
 * code, and counts the imported judokas. It then applies the saved parameters, which set the
 * JudoTV export and start or stop the mini-site. ButValider writes the form back, refreshes shared
 * state and returns to the events list. When the mat count or the paid flag changed, it also
 * recomputes the schedule and updates the judokas of each event. The XML import runs on a
 * BackgroundWorker, and the busy indicator stays up until ImportCompleted or a cancelled dialog
 * clears it.
 */
using static AppGestion.Controles.DialogControleur;
using AppGestion.IHM.Shiai.Accueil.Parametrage;
using AppGestion.noyau.Tools;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using Tools.Struct;
using Tools.Windows;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage
{
    public partial class ParametrageGeneral : UserControl
    {
        /// <summary>
        /// The worker runs OutilsRechercheXml.ImportWork off the UI thread with the chosen file
        /// path as its argument, and it offers no progress or cancellation. Its completion handler
        /// refreshes the judoka count.
        /// </summary>
        private BackgroundWorker WorkerImport = null;
        public ParametrageGeneral()
        {
            InitializeComponent();

            WorkerImport = new BackgroundWorker();
            WorkerImport.WorkerReportsProgress = false;
            WorkerImport.WorkerSupportsCancellation = false;
            WorkerImport.DoWork += OutilsRechercheXml.ImportWork;
            WorkerImport.RunWorkerCompleted += ImportCompleted;

            // Only the first Competition row is read, and the context is disposed before its
            // values are copied into the form.
            AppGestion.noyau.model.Competition comp = null;
            using (noyau.model.JudoEntities context = new noyau.model.JudoEntities(DC.ChaineConnexion))
            {
                comp = context.Competition.FirstOrDefault();
            }

            this.TextBoxNom.Text = comp.nom;
            this.TextBoxLieu.Text = comp.lieu;
            this.DatePiker1.SelectedDate = comp.date;
            this.TBTapis.Value = comp.nbTapis;
            // The URL is built from the mini-site's IP address and port and the competition's
            // remote id. The same string is shown in urltext below.
            QRCode1.Value = ExportTools.GetURLSiteLocal(DC.Site.MiniSite.ServerHTTP.IpAddress.ToString(), DC.Site.MiniSite.ServerHTTP.Port, DC.competition.remoteId);
            // The QR code is set to byte mode with error correction level Q.
            QRCode code = (Telerik.Windows.Controls.QRCode)QRCode1.Symbology;
            code.CodeMode = Telerik.Windows.Controls.CodeMode.Byte;
            code.ErrorCorrectionLevel = ErrorCorrectionLevel.Q;
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DC.ListJudoka).ToString() + " judoka";

            // The built-in JudoTV export folder is shown first, and a directory stored in the
            // saved parameters replaces it further down.
            this.TextBoxVideo.Text = ConstantFile.ExportJudoTV;

            iptext.Text = DC.Site.MiniSite.ServerHTTP.IpAddress.ToString();
            urltext.Text = QRCode1.Value;


            // Remplir les ComboBox avec les couleurs
            CbxCouleur1.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));
            CbxCouleur2.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));
            // Sélectionner les couleurs existantes
            ConstantCouleur color =  ConstantCouleur.BLANC;
            // TryParse always assigns its out value. If the stored name is missing or doesn't
            // match a ConstantCouleur member, the value becomes default(ConstantCouleur), not the
            // initializer above. The same holds for color2.
            Enum.TryParse<ConstantCouleur>(comp.couleur1, out color);
            CbxCouleur1.SelectedItem = color;
           

            ConstantCouleur color2 = ConstantCouleur.BLEU;
            Enum.TryParse<ConstantCouleur>(comp.couleur2, out color2);
            CbxCouleur2.SelectedItem = color2;
            // A type2 of 1 shows animation and 3 shows Pro League. Every other value, including 0
            // and 2, is shown as official.
            switch (comp.type2)
            {
                case 1:
                    Tx_TypeCompet.Text="Compétition en Animation";
                    break;
                case 3:
                    Tx_TypeCompet.Text="Compétition Pro League";
                    break;
                default:
                        Tx_TypeCompet.Text = "Compétition Officielle";
                    break;
            
            }
            // Saved parameters take precedence over the defaults. They set the JudoTV flag and
            // folder, and they start the mini-site and regenerate all its pages, or stop it.
            ParamStruct ps = OutilsParams.ReadParams();
           
            CK_Video.IsChecked = ps.judotv_actif;
            DC.GestionJudoTV.ExportActif = ps.judotv_actif;
            if (!String.IsNullOrWhiteSpace(ps.judotv_directory))
            {
                TextBoxVideo.Text = ps.judotv_directory;
                ConstantFile.ExportJudoTV = ps.judotv_directory;
            }

            if (ps.minisite_actif)
                {
                    DC.Site.MiniSite.StartSite();
                    DC.Site.GenereAll();
                }
                else
                {
                    DC.Site.MiniSite.StopSite();
                }
            CK_Site.IsChecked = ps.minisite_actif;
            // The two boxes act as a yes/no pair that the click handlers below keep opposite.
            CK_PayanteOui.IsChecked = comp.estPayante;
            CK_PayanteNon.IsChecked = !comp.estPayante;
        }

        /// <summary>
        /// The mat list is rebuilt as items numbered from 1. For example, a value of 3 gives 1, 2,
        /// 3, and a value of 2.7 is truncated to 2 items. A value of 0 or less gives an empty list.
        /// </summary>
        private void TBTapis_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            List<object> o = new List<object>();  
            for(int i = 0; i < (int)e.NewValue;i++)
            {
                o.Add(new a<int>(i + 1));
            }
            myApplicationsBox.ItemsSource = o;

        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // majeve is computed from the stored row before the fields are overwritten. It is true
            // when the mat count or the paid flag differs from the form.
            bool majeve = false;
            using (noyau.model.JudoEntities context = new noyau.model.JudoEntities(DC.ChaineConnexion))
            {
                var comp = context.Competition.FirstOrDefault();
                majeve = comp.nbTapis != (int)TBTapis.Value;
                if(!majeve) {majeve = comp.estPayante !=CK_PayanteOui.IsChecked.Value;
                }

                comp.nom = TextBoxNom.Text;
                comp.lieu = TextBoxLieu.Text;
                // An empty date picker keeps the stored date.
                comp.date = DatePiker1.SelectedDate ?? comp.date;
                // The level is always saved as 3, whatever the form shows.
                comp.niveau = 3;
                comp.nbTapis = (int)TBTapis.Value;
                // Sauvegarder les couleurs sélectionnées
                if (CbxCouleur1.SelectedItem != null)
                {
                    comp.couleur1 = ((ConstantCouleur)CbxCouleur1.SelectedItem).ToString();
                }

                if (CbxCouleur2.SelectedItem != null)
                {
                    comp.couleur2 = ((ConstantCouleur)CbxCouleur2.SelectedItem).ToString();

                }
                if (CK_PayanteOui.IsChecked.Value)
                {
                    comp.estPayante = true;
                }
                else
                    comp.estPayante = false;

                // The refresh calls run after SaveChanges, once the new values have been stored.
                context.SaveChanges();
                DC.updateCompetition();
                DC.GestionClients.UpdateOrganisation();
                OutilsParams.LogParams();
                
            }
            // This assumes the shiai window currently shows a PageAccueil. Click_Menu(0) matches
            // no menu code, so every menu entry goes back to its "1" button.
            PageAccueil p = windows_shiai.TransitionPanel.Content as PageAccueil;
            p.TransitionPanel.Content = OutilsNavigation.GetListeEpreuvesByAccueil(windows_shiai);
            p.Click_Menu(0);



            // The schedule is recomputed first. Then, for each event in DC.vepreuves, the Judoka
            // entities whose ids appear in DC.vjudokas for that event are loaded and passed to
            // DC.Update_Judoka. Events with no match are skipped.
            if (majeve)
            {
                DC.Update_Deroulement();
                using (noyau.model.JudoEntities context = new noyau.model.JudoEntities(DC.ChaineConnexion))
                {
                    // Pour chaque épreuve dans DC.vepreuves
                    foreach (var vep in DC.vepreuves)
                    {
                        // Obtenir tous les judokas de cette épreuve
                        var judokasEpreuve = DC.vjudokas.Where(o => o.idepreuve == vep.id).ToList();
                        // The ids are gathered in a set so the database query can filter on
                        // membership.
                        HashSet<int> judokaIds = new HashSet<int>(judokasEpreuve.Select(v => v.id));

                        // Récupérer les entités Judoka correspondantes
                        List<noyau.model.Judoka> judos = context.Judoka.Where(j => judokaIds.Contains(j.id)).ToList();

                        if (judos.Count > 0)
                        {
                            // Mettre à jour les judokas de cette épreuve spécifique
                            DC.Update_Judoka(judos, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "qrcode.png" is appended to the directory string exactly as returned and overwrites any
        /// earlier file. A PDF is then built from the same URL and opened in a viewer only when
        /// content is not null.
        /// </summary>
        private void RadMenuItem_Click_1(object sender, RadRoutedEventArgs e)
        {
            string dir = ExportTools.getDirectory(true);
            using (FileStream stream = new FileStream(dir + "qrcode.png", FileMode.Create))
            {
                QRCode1.ExportToImage(stream, new PngBitmapEncoder());
            }
            byte[] content = null;

            content = ExportTools.ExportQrCode(QRCode1.Value);
            if (null != content)
            {
                PdfViewer wind2 = new PdfViewer(content);
                wind2.Show();
            }
        }

        /// <summary>
        /// This runs when the import worker finishes. It hides the busy indicator that the import
        /// click showed and recounts the judokas in DC.ListJudoka.
        /// </summary>
        private void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DC.MI_In(false, "Chargement ...");
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DC.ListJudoka).ToString() + " judoka";

        }

        private void Importecommissaire_Click(object sender, RoutedEventArgs e)
        {
            // The busy indicator is shown before the dialog opens. A cancelled dialog hides it
            // again and raises an alert, while a chosen file leaves it up until ImportCompleted.
            DC.MI_In(true, "Chargement ...");
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "Fichier de judoka (.xml)|*.xml";
            if (dialog.ShowDialog().GetValueOrDefault())
            {

                WorkerImport.RunWorkerAsync(new object[] { dialog.FileName });

            }
            else
            {
                DC.MI_In(false, "Chargement ...");
                LogTools.Alert("Aucun fichier n'a été importé");
            }

        }

        /// <summary>
        /// The imported judoka list is cleared and the displayed count is refreshed.
        /// </summary>
        private void RAZ_Judoka_Click(object sender, RoutedEventArgs e)
        {
            OutilsRechercheXml.RemoveListJudoka();
            TextBox1.Text = RechercheXmlTools.CountJudokaXml(DC.ListJudoka).ToString() + " judoka";
        }

        private void Bt_video_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            // The dialog result is ignored and only SelectedPath decides, so a dialog that returns
            // no path changes nothing.
            if(!String.IsNullOrWhiteSpace(dlg.SelectedPath))
            {
                // A trailing separator is added only when one is missing. For example, "C:\Videos"
                // becomes "C:\Videos\", while "C:\Videos\" and "D:/v/" stay as they are.
                var path = dlg.SelectedPath + ((dlg.SelectedPath.Last().ToString() != "\\" && dlg.SelectedPath.Last().ToString() != "/") ? "\\" : "");
                TextBoxVideo.Text = path;
                ConstantFile.ExportJudoTV = path;

                noyau.Tools.OutilsParams.SaveParam();
            }
        }

        /// <summary>
        /// Both checkboxes share this handler. Each change reapplies the JudoTV flag and the
        /// mini-site state from the current boxes, then saves the parameters.
        /// </summary>
        private void CK_Checked(object sender, RoutedEventArgs e)
        {
            DC.GestionJudoTV.ExportActif=CK_Video.IsChecked.Value;
            if (CK_Site.IsChecked.Value)
            {
                DC.Site.MiniSite.StartSite();
                DC.Site.GenereAll();
            }
            else
            {
                DC.Site.MiniSite.StopSite();
            }
            noyau.Tools.OutilsParams.SaveParam();
        }

        /// <summary>
        /// This handler and the next keep the yes and no boxes opposite to each other.
        /// </summary>
        private void CK_PayanteOui_Click(object sender, RoutedEventArgs e)
        {
            CK_PayanteNon.IsChecked= !CK_PayanteOui.IsChecked.Value;
        }

        private void CK_PayanteNon_Click(object sender, RoutedEventArgs e)
        {
            CK_PayanteOui.IsChecked = !CK_PayanteNon.IsChecked.Value;
        }
    }

    /// <summary>
    /// Un élément de la liste des tapis : la ListBox affiche sa valeur (le numéro du tapis)
    /// </summary>
    public class a<T>
    {
        public T valeur { get; set; }
        public a(T valeur)
        {
            this.valeur = valeur;
        }
        /// <summary>
        /// The ListBox item shows this text, which is the mat number.
        /// </summary>
        public override string ToString()
        {
            return valeur.ToString();
        }
    }
}
