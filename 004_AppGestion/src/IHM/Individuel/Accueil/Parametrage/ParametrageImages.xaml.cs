/*
 * Manages the logo images kept in three folders: two single-image slots, and an ordered sponsor
 * list whose file names are their position numbers. InitContol rebuilds the whole display from
 * disk. It first empties the temporary folder, then shows a temporary copy of each stored image
 * made by GetTMPFileName. Every button handler changes the folders (load, remove, delete, move)
 * and then calls InitContol so the screen matches the disk again; loading and deleting also call
 * UpdateLogos on the client management object. Sponsor moves rename a file to an "a-b" name that
 * SponsorOrder ranks between two positions, and the whole folder is then renumbered.
 */
using AppGestion.Controles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Tools.Enum;
using Tools.Outils;
using Tools.Struct;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    /// <summary>
    /// Interaction logic for ParametrageImages.xaml
    /// </summary>
    public partial class ParametrageImages : UserControl
    {
        public ParametrageImages()
        {
            InitializeComponent();
            // The display is built from the folders as soon as the control is created.
            InitContol();

        }

        public void InitContol()
        {
            // Copies from the previous display are removed first; GetTMPFileName never reuses an
            // existing name, so without this every refresh would add new files to the temporary
            // folder.
            if (Directory.Exists(ConstantFile.Logo_tmp_dir))
            {
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo_tmp_dir);
                foreach (string filemane in listefichiers)
                {
                    FileAndDirectTools.DeleteFile(filemane);
                }
            }
            // All action buttons start hidden. Each remove button is shown again only when its
            // logo exists, and the move buttons only by a sponsor selection in
            // ListSponsor_SelectionChanged.
            ButtonRemoveLogo1.Visibility = System.Windows.Visibility.Hidden;
            ButtonRemoveLogo2.Visibility = System.Windows.Visibility.Hidden;
            ButtonImageMoveLeft.Visibility = System.Windows.Visibility.Hidden;
            ButtonImageMoveRight.Visibility = System.Windows.Visibility.Hidden;
            if (Directory.Exists(ConstantFile.Logo1_dir))
            {
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo1_dir);
                // Only the first file of a slot is shown, which is enough because
                // EnregistreFichier empties the slot folder before saving.
                if (listefichiers.FirstOrDefault() != null)
                {
                    // The bitmap points at a temporary copy rather than the stored file, so the
                    // stored file can later be deleted or replaced while the image is on screen.
                    string path = GetTMPFileName(listefichiers.FirstOrDefault(), 1);
                    ImageLogo1.Source = new BitmapImage(new Uri(path));
                    ButtonRemoveLogo1.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // An empty slot folder clears the image and refreshes the control so a removed
                    // logo does not stay visible.
                    ImageLogo1.Source = null;
                    AppGestion.noyau.Tools.Outils.Refresh(ImageLogo1);
                }
            }
            if (Directory.Exists(ConstantFile.Logo2_dir))
            {
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo2_dir);
                if (listefichiers.FirstOrDefault() != null)
                {
                    string path = GetTMPFileName(listefichiers.FirstOrDefault(), 2);
                    ImageLogo2.Source = new BitmapImage(new Uri(path));
                    ButtonRemoveLogo2.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {

                    ImageLogo2.Source = null;
                    AppGestion.noyau.Tools.Outils.Refresh(ImageLogo2);
                }
            }
            // Each Sponsor keeps uri as the real path in the sponsor folder, which the delete and
            // move handlers act on, while its image comes from the temporary copy.
            List<Sponsor> lstLogos = new List<Sponsor>();
            if (Directory.Exists(ConstantFile.Logo3_dir))
            {
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo3_dir);
                foreach (string fichier in listefichiers)
                {
                    string path = GetTMPFileName(fichier, 3);
                    // copie l'image pour pouvoir la supprimer
                    lstLogos.Add(new Sponsor() { id = 0, image = new BitmapImage(new Uri(path)), uri =fichier });
                }
            }
            ListSponsor.ItemsSource = lstLogos;
        }

        // seule la taille et la resolution de l'image varie
        private void ButtonLoad_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The slot comes from the button name. A name containing "1" gives 1, and one
                // containing "2" gives 2; that check runs last, so it wins if both appear. Any
                // other name gives 3, the sponsor list.
                int type = 3;
                if (((Button)sender).Name.Contains("1"))
                {
                    type = 1;
                }
                if (((Button)sender).Name.Contains("2"))
                {
                    type = 2;
                }

                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";
                var dresult = dialog.ShowDialog();
                // Only a confirmed choice is saved; a cancelled dialog still reaches the finally
                // block, which reloads the display.
                if (dresult == true)
                {
                    EnregistreFichier(dialog.FileName, type);
                    DialogControleur.DC.GestionClients.UpdateLogos();
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, and the finally block still rebuilds the display from
                // whatever is on disk.
                LogTools.Log(ex);
            }
            finally
            {
                InitContol();
            }
        }

        public void EnregistreFichier(string filename, int type)
        {
            // The image is first passed through OutilsTools.CreerImage. When that returns null,
            // the file is reopened and its raw bytes are copied unchanged into a stream sized to
            // the file length.
            var f = File.OpenRead(filename);
            // Convert the Photo to a MemoryStream.
            MemoryStream MS = OutilsTools.CreerImage(f, 300, 100, "");
            if (MS == null)
            {
                f.Close();
                f = File.OpenRead(filename);
                MS = new MemoryStream();
                MS.SetLength(f.Length);
                f.Read(MS.GetBuffer(), 0, (int)f.Length);
            }
            MS.Flush();
            f.Close();
            FileInfo fileInfo = new FileInfo(filename);
            string extension = fileInfo.Extension;
            string nomfichier = Path.GetFileNameWithoutExtension(fileInfo.Name);
            // Slot logos are always saved as "1" plus the source extension; the folder is emptied
            // first, so a new logo with another extension still leaves one file in the slot.
            int index = 1;
            if (type == 1)
            {
                // suppression des fichier contenu dans le dossier
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo1_dir);
                foreach (string filemane in listefichiers)
                {
                    FileAndDirectTools.DeleteFile(filemane);
                }
                SaveMemoryStream(MS, ConstantFile.Logo1_dir + index.ToString() + extension);
                MS.Close();
            }
            if (type == 2)
            {
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo2_dir);
                foreach (string filemane in listefichiers)
                {
                    this.ImageLogo2.Source = null;

                    FileAndDirectTools.DeleteFile(filemane);
                }
                SaveMemoryStream(MS, ConstantFile.Logo2_dir + index.ToString() + extension);
                MS.Close();
            }
            if (type == 3)
            {
                // on ajoute la file dans la liste des fichiers. on commence à 2 pour ne pas recopier le principal
                string[] listefichiers = Directory.GetFiles(ConstantFile.Logo3_dir);
                // Sponsor files are numbered from 1, and the new one takes the number after the
                // highest one present, plus its extension.
                foreach (string file in listefichiers)
                {
                    int n;
                    // With files 1.png, 2.jpg and 4.png, index goes 1→2→3→5, so the new file is
                    // "5" plus its extension; names that are not plain numbers, such as a leftover
                    // "1-2", are skipped.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file), out n) && n >= index) index = n + 1;

                }
                SaveMemoryStream(MS, ConstantFile.Logo3_dir + index.ToString() + extension);
                MS.Close();
            }
        }

        private void ButtonRemoveLogo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Anything other than slot 2 falls back to slot 1; sponsor images are removed
                // through ButtonDelete_Click_1 instead.
                int type = 1;
                if (((Button)sender).Name.Contains("1"))
                {
                    type = 1;
                }
                if (((Button)sender).Name.Contains("2"))
                {
                    type = 2;
                }

                switch (type)
                {
                    case 1:
                        string[] listefichiers = Directory.GetFiles(ConstantFile.Logo1_dir);
                        if (listefichiers.FirstOrDefault() != null)
                        {
                            // Only the first file is deleted, in line with the one-file-per-slot
                            // rule kept by EnregistreFichier.
                            FileAndDirectTools.DeleteFile(listefichiers.FirstOrDefault());
                        }
                        break;
                    case 2:
                        {
                            if (Directory.Exists(ConstantFile.Logo2_dir))
                            {
                                string[] listefichiers2 = Directory.GetFiles(ConstantFile.Logo2_dir);
                                if (listefichiers2.FirstOrDefault() != null)
                                {
                                    FileAndDirectTools.DeleteFile(listefichiers2.FirstOrDefault());
                                }
                            }
                            break;
                        }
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



        private void ButtonDelete_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The deleted path is the stored file from Sponsor.uri, not the temporary copy the
            // list displays.
            if (ListSponsor.SelectedItem != null)
            {
                // Deletion leaves a gap in the numbering, for example 1, 3, 4 after removing "2";
                // later additions use the number after the highest one.
                FileAndDirectTools.DeleteFile(((Sponsor)ListSponsor.SelectedItem).uri);
                DialogControleur.DC.GestionClients.UpdateLogos();
                InitContol();
            }
        }

        private string GetTMPFileName(string filename, int type)
        {
            FileInfo fileInfo = new FileInfo(filename);
            string extension = fileInfo.Extension;
            string nomfichier = Path.GetFileNameWithoutExtension(fileInfo.Name);
            int index = 1;
            // Copy names follow stem_index_type plus extension, with index rising until the name
            // is unused: "1.png" from the sponsor folder becomes "1_1_3.png", or "1_2_3.png" if
            // that already exists.
            string p = ConstantFile.Logo_tmp_dir + nomfichier + "_" + index.ToString() + "_" + type.ToString() + extension;
            while (File.Exists(p))
            {
                index++;
                p = ConstantFile.Logo_tmp_dir + nomfichier + "_" + index.ToString() + "_" + type.ToString() + extension;
            }
            fileInfo.CopyTo(p, true);
            return p;
        }

        private static double SponsorOrder(string file)
        {
            // Ranks a sponsor file by the number before the first '-', adding 0.5 when a suffix
            // follows: "2.png" gives 2, "1-2.png" gives 1.5 and "3-2.png" gives 3.5. A name whose
            // first part is not a number ranks as 0.
            string[] parts = Path.GetFileNameWithoutExtension(file).Split('-');
            int v;
            int.TryParse(parts[0], out v);
            return parts.Length > 1 ? v + 0.5 : v;
        }




        /// <summary>
        /// Save the MemoryStream object to the specified file.
        /// </summary>
        /// <param name="ms">The memory stream object to save.</param>
        /// <param name="FileName">The filename to save the object to.</param>
        public static void SaveMemoryStream(MemoryStream ms, string FileName)
        {
            // Open file for writing.
            FileStream outStream = System.IO.File.OpenWrite(FileName);

            // Writing data.
            ms.WriteTo(outStream);

            // Flushing and closing.
            outStream.Flush();
            // MemoryStream.WriteTo copies the whole content whatever the stream's Position; the
            // caller closes the memory stream after this returns.
            outStream.Close();
        }

        private void ListSponsor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ButtonImageMoveLeft.Visibility = System.Windows.Visibility.Hidden;
            ButtonImageMoveRight.Visibility = System.Windows.Visibility.Hidden;
            if (ListSponsor.SelectedItem == null) return;
            Sponsor s = (Sponsor)ListSponsor.SelectedItem;
            FileInfo fileInfo = new FileInfo(s.uri);
            string nomfichier = Path.GetFileNameWithoutExtension(fileInfo.Name);
            int index = 1;
            int.TryParse(nomfichier, out index);
            // Positions run from 1 to the file count. With three sponsors, "1" can only move
            // right, "3" only left and "2" both ways. A name that does not parse leaves index at 0
            // and shows only the right button.
            if(index>1)
            {
                ButtonImageMoveLeft.Visibility = System.Windows.Visibility.Visible;
            }
            if (index < Directory.GetFiles(ConstantFile.Logo3_dir).Count())
            {
                ButtonImageMoveRight.Visibility = System.Windows.Visibility.Visible;
            }

        }

        private void ButtonImageMove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Only a button name containing "Right" moves right; every other name moves left.
                string sens = "left";
                if (((Button)sender).Name.Contains("Right"))
                {
                    sens = "right";
                }


                // The move buttons are only made visible for a selected item, so a selection is
                // expected here.
                Sponsor s = (Sponsor)ListSponsor.SelectedItem;
                FileInfo fileInfo = new FileInfo(s.uri);
                string extension = fileInfo.Extension;
                string nomfichier = Path.GetFileNameWithoutExtension(fileInfo.Name);
                int index = 1;
                int.TryParse(nomfichier, out index);
                if (sens == "left")
                {
                    index--;
                    // Moving left renames the file, for example "3.png" to "1-2.png"; a descending
                    // numeric sort then places it just after the old "2" and the loop renumbers from
                    // the count downwards.
                    File.Move(s.uri, ConstantFile.Logo3_dir + (index - 1).ToString() + "-" + index.ToString() + extension);
                    // indexfin starts at the file count, so the descending pass hands the highest
                    // rank the highest number and ends at 1.
                    int indexfin = Directory.GetFiles(ConstantFile.Logo3_dir).Count();
                    // Names are compared by their number, a "a-b" name sitting just above "a".
                    foreach (var file in Directory.GetFiles(ConstantFile.Logo3_dir).OrderByDescending(f => SponsorOrder(f)))
                    {

                        FileInfo fileInfo2 = new FileInfo(file);
                        string extension2 = fileInfo2.Extension;                       
                        File.Move(file, ConstantFile.Logo3_dir  + indexfin.ToString() + extension2);
                        indexfin--;
                    }
                }
                else
                {
                    index++;
                    // Moving right renames, for example, "2.png" to "3-2.png", ranked 3.5. The
                    // ascending pass from 1 then turns files 1, 3, 3-2, 4 into 1, 2, 3, 4, placing
                    // the moved image just after the old "3".
                    File.Move(s.uri, ConstantFile.Logo3_dir  + index.ToString() +"-2" + extension);
                    int indexfin = 1;
                    foreach (var file in Directory.GetFiles(ConstantFile.Logo3_dir).OrderBy(f => SponsorOrder(f)))
                    {

                        FileInfo fileInfo2 = new FileInfo(file);
                        string extension2 = fileInfo2.Extension;
                        File.Move(file, ConstantFile.Logo3_dir + indexfin.ToString() + extension2);
                        indexfin++;
                    }
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex);
            }
            finally
            {
                // Whether the renaming succeeded or failed part way, the list is rebuilt from the
                // files as they now stand.
                InitContol();
            }
        }

    }
}
