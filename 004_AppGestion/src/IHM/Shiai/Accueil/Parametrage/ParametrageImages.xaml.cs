/*
 * Manages the images kept in three directories: a first logo, a second logo and any number of
 * sponsor images. `InitContol` empties the temporary directory, copies each stored image into it
 * under a fresh name and displays the copies. Sponsor entries keep the original path so deletion
 * hits the stored file. A load button picks the target from its own name, opens a file dialog and
 * passes the file to `EnregistreFichier`. That method resizes the image or falls back to its raw
 * bytes, writes it into the target directory, notifies `GestionClients` and reloads the view.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO;
using Tools;
using System.Windows.Media.Imaging;
using AppGestion.noyau.model;
using System.Drawing;
using System.Drawing.Imaging;
using Tools.Outils;
using Tools.Struct;

namespace AppGestion.IHM.Shiai.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageImages.xaml
    /// </summary>
    public partial class ParametrageImages : UserControl
    {
        public void InitContol()
        {
            // The temporary copies from the previous call are deleted first; otherwise
            // `GetTMPFileName` would keep numbering new copies beside the old ones.
            if (Directory.Exists(global::Tools.Enum.ConstantFile.Logo_tmp_dir))
            {
                foreach (var item in Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo_tmp_dir))
                {
                    global::Tools.Outils.FileAndDirectTools.DeleteFile(item);
                }
            }

            if (Directory.Exists(global::Tools.Enum.ConstantFile.Logo1_dir))
            {
                var img1 = Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo1_dir);
                // Only the first file is shown; `EnregistreFichier` empties the directory before
                // saving logos 1 and 2, so it normally holds one file.
                if (img1.FirstOrDefault() != null)
                {
                    string file1=GetTMPFileName(img1.FirstOrDefault(),1);
                    ImageLogo1.Source = new BitmapImage(new Uri(file1));
                }
            }
            if (Directory.Exists(global::Tools.Enum.ConstantFile.Logo2_dir))
            {
                var img2 = Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo2_dir);
                if (img2.FirstOrDefault() != null)
                {
                    string file2=GetTMPFileName(img2.FirstOrDefault(), 2);
                    ImageLogo2.Source = new BitmapImage(new Uri(file2));
                }
            }

            List<Sponsor> sponsors = new List<Sponsor>();
            if (Directory.Exists(global::Tools.Enum.ConstantFile.Logo3_dir))
            {
                foreach ( var fileSponsor in Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo3_dir)) {
                    var filetmp=GetTMPFileName(fileSponsor, 3);
                    // `uri` keeps the stored file's path, not the temporary copy, so
                    // `ButtonDelete_Click_1` removes the real sponsor image; `id` is always 0
                    // here.
                    sponsors.Add(new Sponsor() { id=0, image= new BitmapImage(new Uri(filetmp)),uri=fileSponsor });
                }
            }
            this.ListSponsor.ItemsSource = sponsors;

        }
            
            

            public ParametrageImages()
        {
            InitializeComponent();
            InitContol();
        }

        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button name decides the target: containing "1" gives 1, containing "2" gives
                // 2 (checked second, so a name with both gives 2), anything else gives 3, the
                // sponsors.
                int type = 3;
                if (((Button)sender).Name.Contains("1"))
                {
                    type = 1;
                }
                if (((Button)sender).Name.Contains("2"))
                {
                    type = 2;
                }
                Microsoft.Win32.OpenFileDialog openPictureDialog = new Microsoft.Win32.OpenFileDialog();
                openPictureDialog.Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";
                if (openPictureDialog.ShowDialog() == true)
                {
                    EnregistreFichier(openPictureDialog.FileName, type);
                    DialogControleur.DC.GestionClients.UpdateLogos();
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
            finally
            {
                // Runs after cancel, success or an error, so the view always shows the
                // directories' current content.
                InitContol();
            }
        }

        public void EnregistreFichier(string filename, int type)
        {
            FileStream fs1 = System.IO.File.OpenRead(filename);
            // conversion d'image pour une taille fixe
            System.IO.MemoryStream ms = OutilsTools.CreerImage(fs1, 300, 100, "");
            // When `CreerImage` returns null, the file is reopened from the start and its bytes
            // are copied unchanged, so the image is stored without conversion.
            if (ms == null)
            {
                // recupération du flux de flux de l'image
                fs1.Close();
                fs1 = System.IO.File.OpenRead(filename);
                ms = new System.IO.MemoryStream();
                // `SetLength` sizes the internal buffer to the file length, so `GetBuffer` returns
                // an array that `Read` fills in one call.
                ms.SetLength(fs1.Length);
                fs1.Read(ms.GetBuffer(), 0, (int)fs1.Length);
            }

            //Transfrt du fluc dans un memoryStream
            ms.Flush();
            fs1.Close();
            System.IO.FileInfo f = new System.IO.FileInfo(filename);
            string ext = f.Extension;
            string name = System.IO.Path.GetFileNameWithoutExtension(f.Name);
            // For logos 1 and 2 the target is always the directory path plus "1" and the source
            // extension, e.g. "1.png".
            int i = 1;

            if (type == 1)
            {
                // Enregistrement logo
                foreach (
               string file in System.IO.Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo1_dir))
                {
                    global::Tools.Outils.FileAndDirectTools.DeleteFile(file);
                }
                SaveMemoryStream(ms, global::Tools.Enum.ConstantFile.Logo1_dir + i + ext);
                ms.Close();
            }

            if (type == 2)
            {
                // Enregistrement logo
                foreach (
               string file in System.IO.Directory.GetFiles(global::Tools.Enum.ConstantFile.Logo2_dir))
                {
                    ImageLogo2.Source = null;
                    global::Tools.Outils.FileAndDirectTools.DeleteFile(file);
                }
                SaveMemoryStream(ms, global::Tools.Enum.ConstantFile.Logo2_dir + i + ext);
                ms.Close();
            }
            if (type == 3)
            {
                // Enregistrement sponsors
                while (System.IO.File.Exists(global::Tools.Enum.ConstantFile.Logo3_dir + i + ext))
                {
                    i++;

                }
                SaveMemoryStream(ms, global::Tools.Enum.ConstantFile.Logo3_dir + i + ext);
                ms.Close();
            }


        }

        private string GetMimeType(System.IO.FileInfo fileInfo)
        {
            string mimeType = "application/octet-stream";
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileInfo.Extension.ToLower());
            if (regKey != null)
            {

                object contentType = regKey.GetValue("Content Type");
                if (contentType != null)
                    mimeType = contentType.ToString();
            }
            return mimeType;
        }

        private void ButtonDelete_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.ListSponsor.SelectedItem != null)
            {
                global::Tools.Outils.FileAndDirectTools.DeleteFile(((Sponsor) this.ListSponsor.SelectedItem).uri);
                this.InitContol();
            }
            
        }
        /// <summary>
        /// Copies a stored image to the temporary directory as name_i_type.ext. For example,
        /// "logo.png" of type 2 becomes "logo_1_2.png", or "logo_2_2.png" if that exists. The type
        /// in the name keeps same-named files from different directories apart.
        /// </summary>
        private string GetTMPFileName(string filename, int type)
        {
            System.IO.FileInfo f = new System.IO.FileInfo(filename);
            string ext = f.Extension;
            string name = System.IO.Path.GetFileNameWithoutExtension(f.Name);
            int i = 1;
            string nafile = global::Tools.Enum.ConstantFile.Logo_tmp_dir + name + "_" + i + "_" + type + ext;
            // Enregistrement image
            while (System.IO.File.Exists(nafile))
            {
                i++;
                nafile = global::Tools.Enum.ConstantFile.Logo_tmp_dir + name + "_" + i + "_" + type + ext;


            }
            f.CopyTo(nafile, true);
            return nafile;
        }

        /// <summary>
        /// `File.OpenWrite` overwrites from the start without truncating. The callers write only to
        /// names they have just emptied or found free.
        /// </summary>
        public static void SaveMemoryStream(System.IO.MemoryStream ms, String FileName)
        {
            System.IO.FileStream outStream = System.IO.File.OpenWrite(FileName);
            ms.WriteTo(outStream);
            outStream.Flush();
            outStream.Close();
        }

    }
}
