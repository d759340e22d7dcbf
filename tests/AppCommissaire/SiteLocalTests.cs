/*
 * Runs a real ServerJudo and ClientJudo on loopback and checks that an accepted arbitration
 * connection gives the client the mini-site address and port. The management controller is created
 * uninitialized as a ControleurIndividuel, its private _competition is set by reflection, and it
 * is stored in the static DialogControleur.DC. On the client side, the private handler of an
 * uninitialized GestionConnection is bound to the accept event, and a second handler releases the
 * wait. DC is reset in the finally block so the static does not leak into other tests.
 */
using System;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using AppCommissaire.Controles;
using AppGestion.Server;
using global::JudoClient;
using global::JudoClient.Communication;
using Tools.Export;
using Tools.Outils;
using Xunit;
using Gestion = global::AppGestion.Controles;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Le bouton du site ouvre le mini-site dont 004 donne l'adresse et le port en réponse à la
    /// connexion d'arbitrage (ServerJudo.EnvoieConnection), et non le port du serveur judo.
    /// Les contrôleurs des deux côtés sont pris sans constructeur (WPF) ; celui de 004 est statique.
    /// </summary>
    [Collection("DialogControleur")]
    public class SiteLocalTests
    {
        [Fact]
        public void ReponseArbitrage_DonneLAdresseDuMiniSite()
        {
            Gestion.DialogControleur gestion = (Gestion.DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(Gestion.ControleurIndividuel));
            // _competition is private, so it can only be filled by reflection on DialogControleur.
            typeof(Gestion.DialogControleur).GetField("_competition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gestion, new global::AppGestion.noyau.model.Competition { nom = "Open" });
            gestion.Site = new GestionSite();
            gestion.Site.MiniSite.ServerHTTP.IpAddress = IPAddress.Loopback;
            gestion.Site.MiniSite.ServerHTTP.Port = 8080;
            Gestion.DialogControleur.DC = gestion;
            // A free port keeps the server from clashing with one already in use.
            int port = Tests.Tools.ReseauTests.PortLibre();
            ServerJudo serveur = new ServerJudo(IPAddress.Loopback, port);
            ClientJudo client = new ClientJudo("127.0.0.1", port);
            GestionConnection connexion = (GestionConnection)RuntimeHelpers.GetUninitializedObject(typeof(GestionConnection));
            ManualResetEventSlim recu = new ManualResetEventSlim();
            // CreateDelegate binds the private handler to this connexion instance, so AdresseSite
            // and PortSite are filled on it as in the application.
            client.TraitementConnexion.OnAcceptConnectionArbitrage += (EventHandler<XElement>)Delegate.CreateDelegate(typeof(EventHandler<XElement>), connexion,
                typeof(GestionConnection).GetMethod("clientjudo_OnAcceptConnectionArbitrage", BindingFlags.NonPublic | BindingFlags.Instance));
            // Handlers of an event run in the order they were added, so once recu is set the
            // GestionConnection handler has already run.
            client.TraitementConnexion.OnAcceptConnectionArbitrage += (s, v) => recu.Set();
            try
            {
                Connexion.DemandConnectionArbitrage(client);
                // Wait returns false after five seconds without a reply, which fails the test.
                Assert.True(recu.Wait(5000));
                // The expected URL carries the mini-site port 8080, not the judo server port.
                Assert.Equal("http://127.0.0.1:8080/R1/", ExportTools.GetURLSiteLocal(connexion.AdresseSite, connexion.PortSite, "R1"));
            }
            finally
            {
                client.Client.Stop();
                serveur.Stop();
                Gestion.DialogControleur.DC = null;
            }
        }
    }
}
