/*
 * Runs a ServerJudo and a ClientJudo against each other over loopback. xUnit builds a new instance
 * for each test, so every test gets a fresh server on its own free port, and Dispose stops both.
 * Client event handlers push markers into a BlockingCollection; Recoit takes them one at a time
 * with a five-second limit. Attend polls server state, such as the _clients dictionary keyed by
 * remote address or TraitementCS's tapis per address, until a condition holds.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using AppGestion.Server;
using global::JudoClient;
using global::JudoClient.Communication;
using Tools.Enum;
using Tools.Outils;
using Xunit;

namespace Tests.AppGestion
{
    /// <summary>
    /// Un ClientJudo contre le ServerJudo de 004 sur 127.0.0.1 (les demandes traitées sans WPF ni base)
    /// </summary>
    public class ServerJudoTests : IDisposable
    {
        private static readonly TimeSpan Delai = TimeSpan.FromSeconds(5);
        private readonly ServerJudo _server;
        private readonly ClientJudo _client;
        private readonly BlockingCollection<string> _recu = new BlockingCollection<string>();

        public ServerJudoTests()
        {
            // A new free port per instance keeps the server of one test away from the others.
            int port = Tests.Tools.ReseauTests.PortLibre();
            _server = new ServerJudo(IPAddress.Loopback, port);
            _client = new ClientJudo("127.0.0.1", port);
        }

        public void Dispose()
        {
            _client.Client.Stop();
            _server.Stop();
        }

        private void Recoit(string attendu)
        {
            // TryTake returns false once Delai expires, so a missing reply fails the test instead
            // of blocking it.
            Assert.True(_recu.TryTake(out string recu, Delai));
            // Markers are compared in the order the handlers added them.
            Assert.Equal(attendu, recu);
        }

        private static void Attend(Func<bool> condition)
        {
            // The deadline is fixed once; the assert in the loop fails the test when the condition
            // is still false after Delai.
            DateTime fin = DateTime.Now + Delai;
            while (!condition())
            {
                Assert.True(DateTime.Now < fin);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// La pesée qui se connecte reçoit la réponse du serveur et compte parmi les postes à tenir à jour
        /// </summary>
        [Fact]
        public void ConnexionPesee_RepondueEtSuivie()
        {
            _client.TraitementConnexion.OnAcceptConnectionPesee += (s, v) => _recu.Add("pesee");

            Connexion.DemandConnectionPesee(_client);
            Recoit("pesee");
            // With one client connected, GetAllClients must return exactly that client's key.
            Assert.Equal(new[] { _server._clients.Keys.Single() }, _server.GetAllClients());
        }

        /// <summary>
        /// La table de marque connectée est suivie sur le tapis qu'elle choisit
        /// </summary>
        [Fact]
        public void ChoixDuTapis_TableSuivieSurSonTapis()
        {
            _client.TraitementConnexion.OnAcceptConnectionCS += (s, v) => _recu.Add("cs");

            Connexion.DemandConnectionCS(_client);
            Recoit("cs");
            // The tapis choice has no acknowledgement event, so the test polls until the server
            // records tapis 3 for this address.
            Deroulement.SendChoixTapis(_client, 3);
            string adresse = _server._clients.Keys.Single();
            Attend(() => _server.TraitementCS.GetTapis(adresse) == 3);
            Assert.Equal(new[] { adresse }, _server.TraitementCS.GetClients(3));
            // A client assigned to tapis 3 must not appear under another tapis.
            Assert.Empty(_server.TraitementCS.GetClients(2));
        }

        /// <summary>
        /// Le lien coupé : la table en est prévenue (OnEndConnection), le serveur l'oublie avec son tapis
        /// </summary>
        [Fact]
        public void LienCoupe_TablePrevenueEtOubliee()
        {
            ManualResetEventSlim prevenue = new ManualResetEventSlim();
            _client.OnEndConnection += s => prevenue.Set();
            // The tapis choice is sent without a prior connection request; the server still
            // registers the client and its tapis.
            Deroulement.SendChoixTapis(_client, 3);
            Attend(() => _server._clients.Count == 1 && _server.TraitementCS.GetTapis(_server._clients.Keys.Single()) == 3);
            string adresse = _server._clients.Keys.Single();

            // Shutting down the server-side socket cuts the link from the server end, which the
            // client must notice on its own.
            _server._clients[adresse].Client.Shutdown(SocketShutdown.Both);
            Assert.True(prevenue.Wait(Delai));
            // Removal from _clients happens asynchronously, so it is polled.
            Attend(() => _server._clients.Count == 0);
            // Once the client is removed, its tapis entry is gone as well, and GetTapis returns
            // null.
            Assert.Null(_server.TraitementCS.GetTapis(adresse));
            Assert.Empty(_server.GetAllClients());
        }

        [Fact]
        public void TrameEnDeuxEnvois_TraiteeEntiere()
        {
            _client.TraitementConnexion.OnAcceptConnectionPesee += (s, v) => _recu.Add("pesee");
            // The frame is the serialized CONNECTION_PESEE document, sent as text.
            string trame = Common.CreateDocument(ServerCommandEnum.CONNECTION_PESEE).ToString(SaveOptions.None);

            // The first half is sent alone, and the pause lets the server receive it as an
            // incomplete frame before the rest arrives; a reply is expected only for the whole
            // frame.
            _client.Client.Write(trame.Substring(0, trame.Length / 2));
            Thread.Sleep(200);
            _client.Client.Write(trame.Substring(trame.Length / 2));
            Recoit("pesee");
        }

        [Fact]
        public void Demandes_ReponseLeveeChezLeClient()
        {
            _client.TraitementDeroulement.OnCombatReceived += (s, id) => _recu.Add("combat " + id);
            _client.TraitementDeroulement.OnRencontreReceived += (s, id) => _recu.Add("rencontre " + id);
            _client.TraitementParticipants.OnInscriptionReceived += (s, id) => _recu.Add("judoka " + id);
            _client.TraitementLogos.OnListeLogos += (s, v) => _recu.Add(v.Element("logos").Name.LocalName);
            FileAndDirectTools.InitDataDirectories();

            // l'accusé de réception part avant l'enregistrement (qui demande la base)
            Deroulement.SendResultCombat(_client, new XElement("combat", new XAttribute("id", 5)));
            // Each reply carries back the id that was sent: 5 for the combat, 8 for the rencontre.
            Recoit("combat 5");
            Deroulement.SendResultRencontre(_client, new XElement("rencontre", new XAttribute("id", 8)));
            Recoit("rencontre 8");
            // For an inscription, the id comes from the ID attribute of the judoka child, here 12.
            _client.SendResultInscrition(new XElement("valeur", new XElement("judoka", new XAttribute("ID", 12))));
            Recoit("judoka 12");
            Logos.DemandeLogos(_client);
            // The logos reply is checked only by the name of its logos element.
            Recoit("logos");
        }
    }
}
