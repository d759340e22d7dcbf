/*
 * Publishes the competition's export pages in two ways: a home page listing them is rebuilt under
 * a lock, then the folder is uploaded in the background when the remote site is active. MiniSite
 * holds each site's state (active flag, FTP address, login, private password) and owns a
 * ServerHTTP. Only a local MiniSite starts that server, and only when StartSite() is called. A
 * remote MiniSite must get its address and account through StartSite(url, login, pass) before
 * GenereAll can upload to it. ServerHTTP accepts TCP connections on its own task and answers each
 * one with a file from ConstantFile.ExportSite_dir.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Tools.Enum;
using Tools.Export;

namespace Tools.Outils
{
    /// <summary>
    /// Sites de suivi de la compétition : le mini-site local (serveur HTTP des pages exportées)
    /// et le site distant (pages envoyées par FTP, ou FTPS si NetworkTools.FTPS_USED)
    /// </summary>
    public class GestionSite
    {
        /// <summary>
        /// The local site starts its HTTP server in StartSite(). The distant one never starts it,
        /// and only uploads once Actif is set by a StartSite overload.
        /// </summary>
        public MiniSite MiniSite { get; } = new MiniSite(true);
        public MiniSite MiniSiteDistant { get; } = new MiniSite(false);

        /// <summary>
        /// Refait la page d'accueil de la compétition (liens vers ses pages et PDF) et envoie le site distant s'il est actif
        /// </summary>
        public void GenereAll()
        {
            // appelée du fil de l'interface et des tâches de GestionDeroulement (deux tapis à la fois) : une page d'accueil écrite à la fois
            lock (_verrou)
            {
                GenereAccueil();
            }
        }

        private readonly object _verrou = new object();

        /// <summary>
        /// Links every .html and .pdf file under the export directory, sorted by path. Header and
        /// footer fragments are left out, as is any file whose name ends in index.html, so the page
        /// never links to itself.
        /// </summary>
        private void GenereAccueil()
        {
            string dossier = ExportTools.getDirectory();
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"/></head><body><h1>" + WebUtility.HtmlEncode(ExportTools.default_competition) + "</h1><ul>");
            foreach (string f in Directory.GetFiles(dossier, "*.*", SearchOption.AllDirectories).Where(o => (o.EndsWith(".html") || o.EndsWith(".pdf")) && !o.EndsWith("_header.html") && !o.EndsWith("_footer.html") && !o.EndsWith("index.html")).OrderBy(o => o))
            {
                // Relative paths become URL paths, e.g. "Tapis1\resultat.html" becomes the link
                // "Tapis1/resultat.html".
                string lien = Path.GetRelativePath(dossier, f).Replace("\\", "/");
                html.Append("<li><a href=\"" + Uri.EscapeUriString(lien) + "\">" + WebUtility.HtmlEncode(lien) + "</a></li>");
            }
            File.WriteAllText(dossier + "/index.html", html.Append("</ul></body></html>").ToString());
            if (MiniSiteDistant.Actif)
            {
                // The upload is not awaited, so the lock is released and GenereAll returns before
                // the files are sent; Envoie logs its own errors.
                Task.Run(() => MiniSiteDistant.Envoie(dossier));
            }
        }

        /// <summary>
        /// Both the phase and the mat number are ignored; any change rebuilds the whole home page.
        /// </summary>
        public void GenereResultat(object phase)
        {
            GenereAll();
        }

        public void GenereTapis(int tapis)
        {
            GenereAll();
        }
    }

    /// <summary>
    /// Un site de suivi : local (servi par ServerHTTP) ou distant (adresse FTP et compte donnés à StartSite)
    /// </summary>
    public class MiniSite
    {
        private string _pass = "";

        /// <summary>
        /// A MiniSite built without an argument is a local site.
        /// </summary>
        public MiniSite() : this(true)
        {
        }

        public MiniSite(bool local)
        {
            Local = local;
        }

        public bool Actif { get; private set; }
        public bool Local { get; private set; }
        public string FTP { get; set; } = "";
        public string FTP_Login { get; set; } = "";
        public ServerHTTP ServerHTTP { get; } = new ServerHTTP();

        public void StartSite()
        {
            Actif = true;
            if (Local)
            {
                ServerHTTP.Start();
            }
        }

        public void StartSite(string url, string login, string pass)
        {
            FTP = url;
            FTP_Login = login;
            _pass = pass;
            Actif = true;
        }

        public void StopSite()
        {
            Actif = false;
            // On a remote site the listener was never started, so this only clears it.
            ServerHTTP.Stop();
        }

        /// <summary>
        /// Envoie les fichiers du dossier (sous-dossiers compris) à la même place sous l'adresse du site
        /// </summary>
        public async Task Envoie(string dossier)
        {
            try
            {
                string[] fichiers = Directory.GetFiles(dossier, "*.*", SearchOption.AllDirectories);
                string racine = FTP.TrimEnd('/') + "/" + Path.GetFileName(dossier) + "/";
                if (NetworkTools.FTPS_USED)
                {
                    using (FTPSTools ftps = new FTPSTools(FTP, FTP_Login, _pass))
                    {
                        await ftps.ConnectAsync();
                        foreach (string f in fichiers)
                        {
                            // A single connection serves every file. Only the path part of each
                            // address is passed, because the host comes from the connection;
                            // remote folders are created by the upload.
                            await ftps.UploadFile(f, new Uri(FTPTools.Adresse(racine + Path.GetRelativePath(dossier, f).Replace("\\", "/"))).AbsolutePath);
                        }
                    }
                    return;
                }
                foreach (string f in fichiers)
                {
                    string uri = racine + Path.GetRelativePath(dossier, f).Replace("\\", "/");
                    // The parent folder of each file is created first. Each call opens its own
                    // connection, and a failed CreateDir only returns false.
                    FTPTools.CreateDir(uri.Substring(0, uri.LastIndexOf('/') + 1), FTP_Login, _pass);
                    FTPTools.UploadFile(FTPTools.GetByteFile(f), uri, FTP_Login, _pass);
                }
            }
            catch (Exception e)
            {
                // The first exception stops the remaining uploads; it is logged rather than
                // rethrown because nothing awaits this task.
                LogTools.Trace(e, LogTools.Level.ERROR);
            }
        }
    }

    /// <summary>
    /// Serveur HTTP du mini-site : sert les fichiers de ConstantFile.ExportSite_dir sur IpAddress:Port
    /// (un dossier donne son index.html)
    /// </summary>
    public class ServerHTTP
    {
        private TcpListener _listener = null;
        /// <summary>
        /// The listening address is resolved once, when the server object is built.
        /// </summary>
        private IPAddress _ip = AdresseLocale();

        public int Port { get; set; } = 8080;

        /// <summary>
        /// Adresse d'écoute ; la changer relance un serveur démarré
        /// </summary>
        public IPAddress IpAddress
        {
            get { return _ip; }
            set
            {
                _ip = value;
                if (_listener != null)
                {
                    Stop();
                    Start();
                }
            }
        }

        public void Start()
        {
            if (_listener != null)
            {
                return;
            }
            // The accept loop uses its own copy of the listener. Stop() closes it, which makes
            // AcceptTcpClientAsync throw and ends that loop, while a later Start() runs a new one.
            _listener = new TcpListener(_ip, Port);
            _listener.Start();
            TcpListener l = _listener;
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = await l.AcceptTcpClientAsync();
                        // Each connection is answered on its own task so a slow client does not
                        // hold up accepts.
                        _ = Task.Run(() => Repond(c));
                    }
                }
                catch (Exception)
                {
                    // serveur arrêté
                }
            });
        }

        /// <summary>
        /// Première adresse IPv4 du poste (boucle locale si le nom du poste ne se résout pas)
        /// </summary>
        private static IPAddress AdresseLocale()
        {
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(o => o.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
            }
            catch (SocketException)
            {
                return IPAddress.Loopback;
            }
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        private static void Repond(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    StreamReader r = new StreamReader(ns);
                    // A request line such as "GET /Compet/index.html?x=1 HTTP/1.1" gives the path
                    // in element 1; the header lines are read up to the blank line and discarded.
                    string[] requete = (r.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(r.ReadLine()))
                    {
                    }
                    string racine = Path.GetFullPath(ConstantFile.ExportSite_dir);
                    // The query is dropped, the path unescaped and its leading "/" trimmed so
                    // Combine does not treat it as rooted. "/Compet/a.html?x=1" maps to
                    // racine\Compet\a.html, and a missing path maps to racine itself.
                    string fichier = Path.GetFullPath(Path.Combine(racine, Uri.UnescapeDataString(requete.Length > 1 ? requete[1].Split('?')[0] : "/").TrimStart('/')));
                    if (Directory.Exists(fichier))
                    {
                        fichier = Path.Combine(fichier, "index.html");
                    }
                    bool ok = File.Exists(fichier);
                    byte[] corps = ok ? File.ReadAllBytes(fichier) : Encoding.UTF8.GetBytes("Page introuvable");
                    // The content type is chosen by extension; the 404 text is sent as HTML.
                    string type = !ok || fichier.EndsWith(".html") ? "text/html; charset=utf-8" : fichier.EndsWith(".pdf") ? "application/pdf" : fichier.EndsWith(".css") ? "text/css" : "application/octet-stream";
                    // Content-Length plus "Connection: close" means one response per connection.
                    byte[] entete = Encoding.ASCII.GetBytes("HTTP/1.1 " + (ok ? "200 OK" : "404 Not Found") + "\r\nContent-Type: " + type + "\r\nContent-Length: " + corps.Length + "\r\nConnection: close\r\n\r\n");
                    ns.Write(entete, 0, entete.Length);
                    ns.Write(corps, 0, corps.Length);
                }
            }
            catch (Exception e)
            {
                LogTools.Trace(e, LogTools.Level.DEBUG);
            }
        }
    }
}
