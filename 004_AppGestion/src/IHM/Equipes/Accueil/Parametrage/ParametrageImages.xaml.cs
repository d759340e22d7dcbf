/*
 * Manages the logo images shown in the settings screen: two single-logo slots and a list of
 * sponsor images, each kept as files in its own folder. InitContol rebuilds the whole view from
 * those folders and displays every image from a copy made in the temp folder. Every button handler
 * first changes the folders and then calls InitContol again. Loading goes through
 * EnregistreFichier, which re-encodes or copies the chosen file into memory and writes it under a
 * numbered name. Removal deletes the file on disk, found either from the folder or from the
 * sponsor's stored path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using Microsoft.Win32;
using Tools.Enum;
using Tools.Outils;
using Tools.Struct;

namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageImages.xaml
    /// </summary>
    public partial class ParametrageImages : UserControl
    {
        public ParametrageImages()
        {
            InitializeComponent();
            InitContol();
        }

        public void InitContol()
        {
            // Old temp copies are cleared first, since every refresh makes new ones through
            // GetTMPFileName.
            if (Directory.Exists(ConstantFile.Logo_tmp_dir))
                foreach (string filename in Directory.GetFiles(ConstantFile.Logo_tmp_dir))
                    FileAndDirectTools.DeleteFile(filename);
            // Remove buttons start hidden and are shown only when a file is found in the matching
            // folder.
            ButtonRemoveLogo1.Visibility = Visibility.Collapsed;
            ButtonRemoveLogo2.Visibility = Visibility.Collapsed;
            if (Directory.Exists(ConstantFile.Logo1_dir))
            {
                string[] files = Directory.GetFiles(ConstantFile.Logo1_dir);
                // Only the first file of the folder is shown; EnregistreFichier empties the slot
                // folder before writing, so normally it holds one.
                if (files.FirstOrDefault() != null)
                {
                    string tmpFileName = GetTMPFileName(files.FirstOrDefault(), 1);
                    ImageLogo1.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(tmpFileName));
                    ButtonRemoveLogo1.Visibility = Visibility.Visible;
                }
                else
                {
                    // With an empty folder the slot is cleared and the control refreshed so the
                    // previous picture goes away.
                    ImageLogo1.Source = null;
                    noyau.Tools.Outils.Refresh(ImageLogo1);
                }
            }
            if (Directory.Exists(ConstantFile.Logo2_dir))
            {
                string[] files = Directory.GetFiles(ConstantFile.Logo2_dir);
                if (files.FirstOrDefault() != null)
                {
                    string tmpFileName = GetTMPFileName(files.FirstOrDefault(), 2);
                    ImageLogo2.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(tmpFileName));
                    ButtonRemoveLogo2.Visibility = Visibility.Visible;
                }
                else
                {
                    ImageLogo2.Source = null;
                    noyau.Tools.Outils.Refresh(ImageLogo2);
                }
            }

            var listuri = new List<Sponsor>();
            if (Directory.Exists(ConstantFile.Logo3_dir))
                foreach (string filename in Directory.GetFiles(ConstantFile.Logo3_dir))
                {
                    string tmpFileName = GetTMPFileName(filename, 3);
                    // id is always 0; uri keeps the original path in the sponsor folder, which
                    // ButtonDelete_Click_1 deletes, while the displayed image comes from the temp
                    // copy.
                    listuri.Add(new Sponsor
                        { id = 0, image = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(tmpFileName)), uri = filename, });
                }

            ListSponsor.ItemsSource = listuri;
        }

        private void ButtonLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The slot is picked from the button name: a name containing "1" gives 1 and one
                // containing "2" gives 2 (checked last, so it wins if both appear); anything else
                // adds a sponsor (3).
                int type = 3;
                if (((Button) sender).Name.Contains("1"))
                    type = 1;
                if (((Button) sender).Name.Contains("2"))
                    type = 2;
                var dlg = new OpenFileDialog {Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png"};
                if (dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    EnregistreFichier(filename, type);
                    DialogControleur.DC.GestionClients.UpdateLogos();
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
            finally
            {
                // Runs on success, cancel or failure, so the view is rebuilt from the folders in
                // every case.
                InitContol();
            }
        }

        public void EnregistreFichier(string filename, int type)
        {
            FileStream fs = File.OpenRead(filename);
            // When CreerImage returns null, the raw file bytes are used unchanged instead.
            MemoryStream ImageStream = OutilsTools.CreerImage(fs, 300, 100, "");
            if (ImageStream == null)
            {
                fs.Close();
                fs = File.OpenRead(filename);
                ImageStream = new MemoryStream();
                // SetLength sizes the internal buffer so the whole file can be read straight into
                // GetBuffer.
                ImageStream.SetLength(fs.Length);
                fs.Read(ImageStream.GetBuffer(), 0, (int) fs.Length);
            }

            ImageStream.Flush();
            fs.Close();
            var file = new FileInfo(filename);
            string extension = file.Extension;
            string name = Path.GetFileNameWithoutExtension(file.Name);
            int num = 1;
            // Slots 1 and 2 are emptied and then written as 1 plus the original extension, e.g.
            // Logo1_dir + "1.png". Type 3 keeps existing files and picks the first free number:
            // with 1.png and 2.png present, num ends at 3.
            switch (type)
            {
                case 1:
                {
                    foreach (string f in Directory.GetFiles(ConstantFile.Logo1_dir))
                        FileAndDirectTools.DeleteFile(f);
                    SaveMemoryStream(ImageStream, ConstantFile.Logo1_dir + num + extension);
                    ImageStream.Close();
                    break;
                }
                case 2:
                {
                    foreach (string f in Directory.GetFiles(ConstantFile.Logo2_dir))
                    {
                        ImageLogo2.Source = null;
                        FileAndDirectTools.DeleteFile(f);
                    }

                    SaveMemoryStream(ImageStream, ConstantFile.Logo2_dir + num + extension);
                    ImageStream.Close();
                    break;
                }
                case 3:
                {
                    while (File.Exists(ConstantFile.Logo3_dir + num + extension))
                        ++num;
                    SaveMemoryStream(ImageStream, ConstantFile.Logo3_dir + num + extension);
                    ImageStream.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the Content Type value registered under HKEY_CLASSES_ROOT for the lower-cased
        /// extension, or application/octet-stream when the key or the value is absent.
        /// </summary>
        private string GetMimeType(FileInfo fileInfo)
        {
            string contenttype = "application/octet-stream";
            RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileInfo.Extension.ToLower());
            if (registryKey != null)
            {
                object obj = registryKey.GetValue("Content Type");
                if (obj != null)
                    contenttype = obj.ToString();
            }

            return contenttype;
        }

        private void ButtonRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same name rule as ButtonLoad_Click but defaults to slot 1; only the
                // first file in the slot folder is deleted.
                int idx = 1;
                if (((Button) sender).Name.Contains("1"))
                    idx = 1;
                if (((Button) sender).Name.Contains("2"))
                    idx = 2;
                switch (idx)
                {
                    case 1:
                        string[] files1 = Directory.GetFiles(ConstantFile.Logo1_dir);
                        if (files1.FirstOrDefault() != null)
                            FileAndDirectTools.DeleteFile(files1.FirstOrDefault());
                        break;
                    case 2:
                        if (Directory.Exists(ConstantFile.Logo2_dir))
                        {
                            string[] files2 = Directory.GetFiles(ConstantFile.Logo2_dir);
                            if (files2.FirstOrDefault() != null)
                                FileAndDirectTools.DeleteFile(files2.FirstOrDefault());
                        }

                        break;
                }

                InitContol();
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
            finally
            {
                InitContol();
            }
        }

        private void ButtonDelete_Click_1(object sender, RoutedEventArgs e)
        {
            if (ListSponsor.SelectedItem != null)
            {
                // Deletes the original sponsor file, not its temp copy, then rebuilds the list.
                FileAndDirectTools.DeleteFile(((Sponsor) ListSponsor.SelectedItem).uri);
                InitContol();
            }
        }

        /// <summary>
        /// Copies the file into the temp folder as name_num_type.ext, where num is the first free
        /// number: "logo.png" for slot 1 gives "logo_1_1.png", or "logo_2_1.png" if that exists.
        /// Returns the path of the copy.
        /// </summary>
        private string GetTMPFileName(string filename, int type)
        {
            var file = new FileInfo(filename);
            string extension = file.Extension;
            string name = Path.GetFileNameWithoutExtension(file.Name);
            int num = 1;
            string str = ConstantFile.Logo_tmp_dir + name + "_" + num + "_" + type + extension;
            while (File.Exists(str))
            {
                ++num;
                str = ConstantFile.Logo_tmp_dir + name + "_" + num + "_" + type + extension;
            }

            file.CopyTo(str, true);
            return str;
        }

        /// <summary>
        /// Writes the stream's whole content, from the start up to its Length regardless of
        /// Position, to the file and then closes it.
        /// </summary>
        public static void SaveMemoryStream(MemoryStream ms, string FileName)
        {
            FileStream fileStream = File.OpenWrite(FileName);
            ms.WriteTo(fileStream);
            fileStream.Flush();
            fileStream.Close();
        }
    }
}
