using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Tools.Enum;

namespace Tools.Outils
{
    /// <summary>
    /// Fichiers et dossiers : dossiers de données, suppression, accès exclusif entre threads, encodage
    /// </summary>
    public static class FileAndDirectTools
    {
        /// <summary>
        /// Fichiers réservés par un thread du programme (chemins complets)
        /// </summary>
        private static readonly HashSet<string> _fichiersReserves = new HashSet<string>();

        /// <summary>
        /// Crée les dossiers de données du programme (ConstantFile)
        /// </summary>
        public static void InitDataDirectories()
        {
            foreach (string dossier in new[] { ConstantFile.SavePeseeDirectory, ConstantFile.SaveCSDirectory, ConstantFile.Params_dir,
                ConstantFile.ExportSite_dir, ConstantFile.BD_dir, ConstantFile.Export_dir, ConstantFile.ExportStyleDiplome_dir,
                ConstantFile.Logo_tmp_dir, ConstantFile.Logo1_dir, ConstantFile.Logo2_dir, ConstantFile.Logo3_dir, ConstantFile.Webcam_tmp_dir,
                ConstantFile.MediaFlags_dir, ConstantFile.MediaSon_dir, ConstantFile.MediaVideo_dir, ConstantFile.ExportJudoTV })
            {
                Directory.CreateDirectory(dossier);
            }
            // Médias livrés avec le programme (dossier media, ex. les gongs) copiés dans les dossiers de données s'ils n'y sont pas
            string livres = Path.Combine(AppContext.BaseDirectory, "media");
            if (Directory.Exists(livres))
            {
                foreach (string fichier in Directory.GetFiles(livres, "*", SearchOption.AllDirectories))
                {
                    string cible = Path.Combine(ConstantFile.Data_dir, "media", Path.GetRelativePath(livres, fichier));
                    if (!File.Exists(cible))
                    {
                        File.Copy(fichier, cible);
                    }
                }
            }
        }

        public static void CreateDirectorie(string dossier)
        {
            Directory.CreateDirectory(dossier);
        }

        /// <summary>
        /// Supprime le dossier et son contenu s'il existe
        /// </summary>
        public static void DeleteDirectory(string dossier)
        {
            if (Directory.Exists(dossier))
            {
                Directory.Delete(dossier, true);
            }
        }

        /// <summary>
        /// Supprime le fichier s'il existe
        /// </summary>
        public static void DeleteFile(string fichier)
        {
            if (File.Exists(fichier))
            {
                File.Delete(fichier);
            }
        }

        /// <summary>
        /// Réserve le fichier pour le thread appelant, en attendant qu'un autre thread le libère (ReleaseFile)
        /// </summary>
        public static void NeedAccessFile(string fichier)
        {
            string chemin = Path.GetFullPath(fichier);
            lock (_fichiersReserves)
            {
                while (!_fichiersReserves.Add(chemin))
                {
                    Monitor.Wait(_fichiersReserves);
                }
            }
        }

        /// <summary>
        /// Libère le fichier réservé par NeedAccessFile
        /// </summary>
        public static void ReleaseFile(string fichier)
        {
            lock (_fichiersReserves)
            {
                _fichiersReserves.Remove(Path.GetFullPath(fichier));
                Monitor.PulseAll(_fichiersReserves);
            }
        }

        /// <summary>
        /// Vrai si le fichier ne peut pas être ouvert en exclusivité (ouvert ailleurs)
        /// </summary>
        public static bool IsFileLocked(string fichier)
        {
            try
            {
                using (new FileStream(fichier, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Encodage du fichier texte : celui de sa marque (BOM), sinon UTF-8 si le contenu est de l'UTF-8 valide, sinon Latin-1
        /// </summary>
        public static Encoding GetFileEncoding(string fichier)
        {
            byte[] octets = File.ReadAllBytes(fichier);
            foreach (Encoding e in new Encoding[] { Encoding.UTF8, Encoding.UTF32, Encoding.Unicode, Encoding.BigEndianUnicode })
            {
                byte[] bom = e.GetPreamble();
                if (octets.Length >= bom.Length && octets.AsSpan(0, bom.Length).SequenceEqual(bom))
                {
                    return e;
                }
            }
            try
            {
                new UTF8Encoding(false, true).GetString(octets);
                return new UTF8Encoding(false);
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Latin1;
            }
        }
    }
}
