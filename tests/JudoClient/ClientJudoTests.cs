using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using global::JudoClient;
using global::JudoClient.Communication;
using Tools.Enum;
using Tools.TCP_Tools.Server;
using Xunit;

namespace Tests.JudoClient
{
    /// <summary>
    /// Un ClientJudo contre un ServerGenerique sur 127.0.0.1
    /// </summary>
    public class ClientJudoTests : IDisposable
    {
        private static readonly TimeSpan Delai = TimeSpan.FromSeconds(5);
        private readonly ServerGenerique _server;
        private readonly ClientJudo _client;
        private readonly ManualResetEventSlim _connecte = new ManualResetEventSlim();
        private TcpClient _distant;

        public ClientJudoTests()
        {
            int port = Tests.Tools.ReseauTests.PortLibre();

            _server = new ServerGenerique(IPAddress.Loopback, port);
            _server.OnConnection += (s, c) => { _distant = c; _connecte.Set(); };
            _server.Start();
            _client = new ClientJudo("127.0.0.1", port);
            Assert.True(_connecte.Wait(Delai));
        }

        public void Dispose()
        {
            _client.Client.Stop();
            _server.Stop();
        }

        private static string Trame(ServerCommandEnum commande, params object[] contenu)
        {
            XDocument doc = Common.CreateDocument(commande);
            doc.Element("serverjudo").Element("valeur").Add(contenu);
            return doc.ToString();
        }

        [Fact]
        public void PlusieursTrames_UneLecture_LeventChacune()
        {
            ManualResetEventSlim fini = new ManualResetEventSlim();
            XElement structures = null;
            int judoka = 0;
            _client.TraitementStructure.OnListeStructures += (s, v) => structures = v;
            _client.TraitementParticipants.OnInscriptionReceived += (s, id) => { judoka = id; fini.Set(); };

            // une trame illisible ne bloque pas les suivantes
            _server.Write(_distant, "<serverjudo><command>x</command></serverjudo>"
                + Trame(ServerCommandEnum.STRUCTURE, new XElement("clubs", new XElement("club")))
                + Trame(ServerCommandEnum.INSCRIPTION_ANSWER, new XElement("judoka", 12)));

            Assert.True(fini.Wait(Delai));
            Assert.Equal("valeur", structures.Name.LocalName);
            Assert.Single(structures.Element("clubs").Elements("club"));
            Assert.Equal(12, judoka);
        }

        [Fact]
        public void UneTrame_DeuxLectures_LeveApresLaFin()
        {
            ManualResetEventSlim fini = new ManualResetEventSlim();
            XElement combats = null;
            _client.TraitementDeroulement.OnUpdateCombats += (s, v) => { combats = v; fini.Set(); };
            string trame = Trame(ServerCommandEnum.update_combats, new XElement("combats", new XElement("combat", "é")));
            int coupe = trame.Length - 5;

            _server.Write(_distant, trame.Substring(0, coupe));
            Assert.False(fini.Wait(100));
            _server.Write(_distant, trame.Substring(coupe));

            Assert.True(fini.Wait(Delai));
            Assert.Equal("é", combats.Element("combats").Element("combat").Value);
        }

        [Fact]
        public void LienCoupe_LeveOnEndConnection()
        {
            ManualResetEventSlim fini = new ManualResetEventSlim();
            object emetteur = null;
            _client.OnEndConnection += s => { emetteur = s; fini.Set(); };

            _distant.Close();

            Assert.True(fini.Wait(Delai));
            Assert.Same(_client, emetteur);
        }
    }
}
