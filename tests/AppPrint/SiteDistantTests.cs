/*
 * Starts an FTP server on a free loopback port with anonymous login, its files rooted in a
 * temporary directory. GestionSite's MiniSiteDistant then uploads a small competition folder under
 * /suivi/. The test checks on disk that both files, including the one in a subfolder, arrived with
 * their content.
 */
using System.IO;
using System.Threading;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Tools.Outils;
using Xunit;

namespace Tests.AppPrint
{
    /// <summary>
    /// Le site distant envoie les pages d'un dossier de compétition à un serveur FTP lancé sur 127.0.0.1
    /// </summary>
    public class SiteDistantTests
    {
        [Fact]
        public void MiniSiteDistant_EnvoieLesPagesParFtp()
        {
            string racine = Directory.CreateTempSubdirectory().FullName;
            // The site folder and the FTP root are separate temporary directories, so the files
            // found afterwards can only have come over FTP.
            string site = Directory.CreateTempSubdirectory().FullName + "/Open_Test";
            Directory.CreateDirectory(site + "/10_Seniors");
            File.WriteAllText(site + "/index.html", "accueil");
            File.WriteAllText(site + "/10_Seniors/resultat.html", "MARTIN");
            int port = Tests.Tools.ReseauTests.PortLibre();

            ServiceCollection services = new ServiceCollection();
            // Everything the server stores lands under racine.
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = racine);
            services.AddFtpServer(b => b.UseDotNetFileSystem().EnableAnonymousAuthentication());
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; });
            using (ServiceProvider sp = services.BuildServiceProvider())
            {
                IFtpServerHost serveur = sp.GetRequiredService<IFtpServerHost>();
                // The start must finish before the client connects.
                serveur.StartAsync(CancellationToken.None).Wait();
                try
                {
                    MiniSite distant = new GestionSite().MiniSiteDistant;
                    // The target URL ends in /suivi/, so the Open_Test folder is recreated under
                    // that path.
                    distant.StartSite("ftp://127.0.0.1:" + port + "/suivi/", "anonymous", "test@judo.fr");
                    // Waiting on the upload ensures every file is written before the server stops.
                    distant.Envoie(site).Wait();
                }
                finally
                {
                    // The server is stopped in finally, so an upload failure does not leave it
                    // listening.
                    serveur.StopAsync(CancellationToken.None).Wait();
                }
            }
            // The files are read after the provider is disposed, straight from the file system
            // root.
            Assert.Equal("accueil", File.ReadAllText(racine + "/suivi/Open_Test/index.html"));
            Assert.Equal("MARTIN", File.ReadAllText(racine + "/suivi/Open_Test/10_Seniors/resultat.html"));
        }
    }
}
