using System;
using System.IO;
using System.Threading.Tasks;
using FluentFTP;

namespace Tools.Outils
{
    /// <summary>
    /// Envoi FTP des pages du site distant ; les adresses sont de la forme ftp://hôte[:port]/chemin
    /// (sans "ftp://", l'adresse est prise pour un hôte FTP)
    /// </summary>
    public static class FTPTools
    {
        /// <summary>
        /// Contenu d'un fichier local, null tant qu'il ne peut être lu (en cours d'écriture)
        /// </summary>
        public static byte[] GetByteFile(string fichier)
        {
            try
            {
                return File.ReadAllBytes(fichier);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Crée le dossier de l'adresse (et ses parents) ; faux si le serveur n'a pu être joint
        /// </summary>
        public static bool CreateDir(string url, string login, string pass)
        {
            try
            {
                Uri uri = new Uri(Adresse(url));
                using (FtpClient client = new FtpClient(uri.Host, login, pass, uri.IsDefaultPort ? 21 : uri.Port))
                {
                    client.Connect();
                    client.CreateDirectory(Uri.UnescapeDataString(uri.AbsolutePath));
                }
                return true;
            }
            catch (Exception e)
            {
                LogTools.Trace(e, LogTools.Level.WARN);
                return false;
            }
        }

        public static void UploadFile(byte[] fichier, string url, string login, string pass)
        {
            Uri uri = new Uri(Adresse(url));
            using (FtpClient client = new FtpClient(uri.Host, login, pass, uri.IsDefaultPort ? 21 : uri.Port))
            {
                client.Connect();
                client.UploadBytes(fichier, Uri.UnescapeDataString(uri.AbsolutePath), FtpRemoteExists.Overwrite, true);
            }
        }

        public static string Adresse(string url)
        {
            return url.Contains("://") ? url : "ftp://" + url;
        }
    }

    /// <summary>
    /// Connexion FTPS (TLS explicite) gardée pour plusieurs envois
    /// </summary>
    public class FTPSTools : IDisposable
    {
        private readonly AsyncFtpClient _client;

        public FTPSTools(string url, string login, string pass)
        {
            Uri uri = new Uri(FTPTools.Adresse(url));
            _client = new AsyncFtpClient(uri.Host, login, pass, uri.IsDefaultPort ? 21 : uri.Port);
            _client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
        }

        public async Task ConnectAsync()
        {
            await _client.Connect();
        }

        /// <summary>
        /// Envoie le fichier local au chemin distant (dossiers créés, fichier remplacé)
        /// </summary>
        public async Task UploadFile(string source, string destination)
        {
            await _client.UploadFile(source, destination, FtpRemoteExists.Overwrite, true);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
