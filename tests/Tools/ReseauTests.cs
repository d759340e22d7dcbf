using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Tools.TCP_Tools.Server;
using Tools.UDP_Tools;
using Xunit;

namespace Tests.Tools
{
    public class ReseauTests
    {
        internal static int PortLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ServerGenerique_RecoitRepondEtSignaleLaFin()
        {
            int port = PortLibre();
            ServerGenerique serveur = new ServerGenerique(IPAddress.Loopback, port);
            BlockingCollection<string> evenements = new BlockingCollection<string>();
            serveur.OnConnection += (s, c) => evenements.Add("connexion");
            serveur.OnDataRecieve += (s, c, donnees) =>
            {
                evenements.Add(donnees);
                serveur.Write(c, "<réponse/>");
            };
            serveur.OnDataSent += (s, c) => evenements.Add("envoyé");
            serveur.OnEndConnection += (s, c) => evenements.Add("fin");
            serveur.Start();
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    Assert.True(evenements.TryTake(out string e1, 5000));
                    Assert.Equal("connexion", e1);

                    // une trame entière et le début d'une autre, coupée dans "é" : seule la première part
                    byte[] trames = Encoding.UTF8.GetBytes("<serverjudo>a</serverjudo><serverjudo>élève</serverjudo>");
                    client.GetStream().Write(trames, 0, 39);
                    Assert.True(evenements.TryTake(out string e2, 5000));
                    Assert.Equal("<serverjudo>a</serverjudo>", e2);

                    byte[] reponse = new byte[64];
                    client.GetStream().ReadTimeout = 5000;
                    int lus = client.GetStream().Read(reponse, 0, reponse.Length);
                    Assert.Equal("<réponse/>", Encoding.UTF8.GetString(reponse, 0, lus));
                    Assert.True(evenements.TryTake(out string e3, 5000));
                    Assert.Equal("envoyé", e3);

                    client.GetStream().Write(trames, 39, trames.Length - 39);
                    Assert.True(evenements.TryTake(out string e5, 5000));
                    Assert.Equal("<serverjudo>élève</serverjudo>", e5);
                    Assert.True(evenements.TryTake(out _, 5000));
                }
                Assert.True(evenements.TryTake(out string e4, 5000));
                Assert.Equal("fin", e4);
            }
            finally
            {
                serveur.Stop();
            }
        }

        [Fact]
        public async Task ClientUDP_EnvoieLaTrameEnUnDatagramme()
        {
            using (UdpClient recepteur = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)recepteur.Client.LocalEndPoint).Port;
                new ClientUDP("127.0.0.1", port).Send("01??LIST_REN??é");
                UdpReceiveResult reception = await recepteur.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal("01??LIST_REN??é", Encoding.UTF8.GetString(reception.Buffer));
            }
        }
    }
}
