using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using AppCommissaire.Controles;
using global::JudoClient;
using global::JudoClient.Communication;
using Tools.Enum;
using Tools.Export;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Le bouton du site ouvre le mini-site dont 004 donne l'adresse et le port en réponse à la
    /// connexion d'arbitrage (ServerJudo.EnvoieConnection), et non le port du serveur judo.
    /// GestionConnection est prise sans constructeur (minuteur WPF).
    /// </summary>
    public class SiteLocalTests
    {
        [Fact]
        public void ReponseArbitrage_DonneLAdresseDuMiniSite()
        {
            TcpListener serveur = new TcpListener(IPAddress.Loopback, 0);
            serveur.Start();
            ClientJudo client = new ClientJudo("127.0.0.1", ((IPEndPoint)serveur.LocalEndpoint).Port);
            GestionConnection connexion = (GestionConnection)RuntimeHelpers.GetUninitializedObject(typeof(GestionConnection));
            ManualResetEventSlim recu = new ManualResetEventSlim();
            client.TraitementConnexion.OnAcceptConnectionArbitrage += (EventHandler<XElement>)Delegate.CreateDelegate(typeof(EventHandler<XElement>), connexion,
                typeof(GestionConnection).GetMethod("clientjudo_OnAcceptConnectionArbitrage", BindingFlags.NonPublic | BindingFlags.Instance));
            client.TraitementConnexion.OnAcceptConnectionArbitrage += (s, v) => recu.Set();
            try
            {
                using (TcpClient distant = serveur.AcceptTcpClient())
                {
                    Connexion.DemandConnectionArbitrage(client);
                    distant.ReceiveTimeout = 5000;
                    StreamReader lecteur = new StreamReader(distant.GetStream());
                    StringBuilder demande = new StringBuilder();
                    int c;
                    while (!demande.ToString().EndsWith("</serverjudo>") && (c = lecteur.Read()) >= 0)
                    {
                        demande.Append((char)c);
                    }
                    Assert.Equal((int)ServerCommandEnum.CONNECTION_ARBITRAGE, int.Parse(XElement.Parse(demande.ToString()).Element("command").Value));

                    // la réponse telle que ServerJudo.EnvoieConnection l'écrit
                    XDocument doc = Common.CreateDocument(ServerCommandEnum.CONNECTION_ARBITRAGE_RECEIVED);
                    XElement xcompetition = new XElement("competition", new XElement("titre", "Open"));
                    doc.Element("serverjudo").Element("valeur").Add(xcompetition);
                    xcompetition.SetAttributeValue("addresssite", IPAddress.Loopback);
                    xcompetition.SetAttributeValue("portsite", 8080);
                    distant.GetStream().Write(Encoding.UTF8.GetBytes(doc.ToString()));
                    Assert.True(recu.Wait(5000));
                }
                Assert.Equal("http://127.0.0.1:8080/R1/", ExportTools.GetURLSiteLocal(connexion.AdresseSite, connexion.PortSite, "R1"));
            }
            finally
            {
                client.Client.Stop();
                serveur.Stop();
            }
        }
    }
}
