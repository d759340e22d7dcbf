/*
 * Answers a client's request for competition data, or pushes the same data to every connected
 * client, by reading tables through a JudoEntities context and serializing them as XML text. Each
 * Envoie method writes one message to the given TcpClient. Each Update method first asks the
 * server for its client ids, returns when there are none, and otherwise sends one shared string to
 * all of them. The three CreateListe helpers at the bottom turn a whole table into one container
 * element and are reused by both kinds of sender, so changing a helper changes every message that
 * includes it. A new context is opened for each message and disposed before the text is written.
 */
using AppGestion.noyau;
using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using Tools.Enum;

namespace AppGestion.Server.Communication
{
    /// <summary>
    /// Class des messages entre le serveur et les autres applications
    /// </summary>
    public static class Organisation
    {
        /// <summary>
        /// Envoie l'organisation au client.
        /// </summary>
        public static void EnvoieOrganisation(this ServerJudo server, TcpClient client)
        {
            // The command value is what tells this full message, with competitions, team events
            // and individual events, apart from the partial messages below.
            XDocument json = Common.CreateDocument(ServerCommandEnum.ORGANISATION);
            // The context uses the server's connection string and is disposed at the end of the
            // block. Every list is built inside the block, and only the finished element tree is
            // serialized after it.
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                // Sections are appended under valeur in this order: competitions, epreuve_equipes,
                // epreuves. The Update counterpart keeps the same order.
                json.Element("serverjudo").Element("valeur").Add(CreateListeCompetitions(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuveEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuves(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie les compétitions au client.
        /// </summary>
        public static void EnvoieCompetitions(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.COMPETITIONS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeCompetitions(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie les épreuves au client.
        /// </summary>
        public static void EnvoieEpreuves (this ServerJudo server, TcpClient client)
        {
            // Carries both event lists, teams first then individual, but no competitions.
            XDocument json = Common.CreateDocument(ServerCommandEnum.EPREUVES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuveEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuves(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie le nombre de tapis au client.
        /// </summary>
        public static void EnvoieTapis(this ServerJudo server, TcpClient client)
        {
            // Unlike the other senders, this message carries a single value rather than a list.
            XDocument json = Common.CreateDocument(ServerCommandEnum.TAPIS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                // This needs at least one Competition row. On an empty table FirstOrDefault
                // returns null, and reading nbTapis then throws NullReferenceException. With
                // several rows, only the first one the query returns is used.
                int nbTapis = DC.Competition.FirstOrDefault()!.nbTapis;
                // The value becomes the element's text, so nbTapis 4 gives a tapis element
                // containing 4.
                XElement tapis = new ("tapis", nbTapis);
                json.Element("serverjudo").Element("valeur").Add(tapis);
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie l'organisation au client.
        /// </summary>
       
        public static void UpdateOrganisation(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            // Returning on an empty list avoids opening the database when nobody would receive the
            // result.
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_ORGANISATION);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeCompetitions(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuveEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuves(DC));
            }
            // The XML is serialized once, and the same string is written to each client id in the
            // loop.
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                // GetClient turns each stored id back into the connection that Write needs.
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Envoie les compétitions au client.
        /// </summary>
        public static void UpdateCompetitions(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            // Only the competitions list is broadcast, under UPD_COMPETITIONS.
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_COMPETITIONS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeCompetitions(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Envoie les épreuves au client.
        /// </summary>
        public static void UpdateEpreuves(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            // Broadcasts the team and individual event lists in the same order as EnvoieEpreuves.
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_EPREUVES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuveEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEpreuves(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Envoie le nombre de tapis au client.
        /// </summary>
        public static void UpdateTapis(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_TAPIS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                // This has the same precondition as EnvoieTapis: an empty Competition table makes
                // this line throw, after the clients were already found.
                int nbTapis = DC.Competition.FirstOrDefault()!.nbTapis;
                XElement tapis = new("tapis", nbTapis);
                json.Element("serverjudo").Element("valeur").Add(tapis);
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Crée les compétitions à partir de la base de donnée
        /// </summary>
        public static XElement CreateListeCompetitions(JudoEntities DC)
        {
            XElement competitions = new("competitions");
            // ToList runs the query at once and loads every competition. Each row is written with
            // ToXmlInformations, while the other lists in these files use ToXml.
            List<Competition?> _competition = DC.Competition.ToList();
            foreach (Competition? competition in _competition)
            {
                competitions.Add(competition.ToXmlInformations());
            }
            return competitions;
        }

        /// <summary>
        /// Crée les épreuves équipes à partir de la base de donnée
        /// </summary>
        public static XElement CreateListeEpreuveEquipes(JudoEntities DC)
        {
            // The team events container is named epreuve_equipes. An empty table still yields this
            // element, just with no children.
            XElement epreuves = new("epreuve_equipes");
            List<Epreuve_Equipe?> _epreuves = DC.Epreuve_Equipe.ToList();
            foreach (Epreuve_Equipe? epreuve in _epreuves)
            {
                epreuves.Add(epreuve.ToXml());
            }
            return epreuves;
        }

        /// <summary>
        /// Crée les épreuves individuels à partir de la base de donnée
        /// </summary>
        public static XElement CreateListeEpreuves(JudoEntities DC)
        {
            XElement epreuves = new("epreuves");
            // Loads the whole Epreuve table and adds one child per row, in the order the query
            // returns them.
            List<Epreuve?> _epreuves = DC.Epreuve.ToList();
            foreach (Epreuve? epreuve in _epreuves)
            {
                epreuves.Add(epreuve.ToXml());
            }
            return epreuves;
        }
    }
}
