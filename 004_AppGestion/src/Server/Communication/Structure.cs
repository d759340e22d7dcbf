/*
 * Sends reference lists for countries, leagues, sectors, committees and clubs as XML messages,
 * either to one TcpClient or to every connected client. EnvoieStructures and UpdateStructures put
 * all five lists in one message. Each other method carries a single list under its own command
 * value. Every sender opens a JudoEntities context with the server's connection string, builds the
 * lists through the CreateListe helpers at the bottom, and serializes once. Update methods first
 * ask the server for its client ids and stop when there are none; otherwise the same string is
 * written to each client.
 */
using AppGestion.Controles;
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
    public static class Structure
    {

        /// <summary>
        /// Sends all five lists in one message to the given client, appended under valeur in the
        /// fixed order pays1, ligues, secteurs, comites, clubs.
        /// </summary>
        public static void EnvoieStructures(this ServerJudo server, TcpClient client)
        {
            // The document must contain serverjudo with a valeur child, because the chained
            // Element calls below use both without a null check.
            XDocument json = Common.CreateDocument(ServerCommandEnum.STRUCTURE);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListePays(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeLigues(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeSecteurs(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeComites(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeClubs(DC));
            }
            // Serialization uses only the element tree already built, so no query runs after the
            // context is disposed.
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Sends only the countries list, whose container element is named pays1.
        /// </summary>
        public static void EnvoiePays(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.PAYS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListePays(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Sends only the leagues, under the LIGUES command.
        /// </summary>
        public static void EnvoieLigues (this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.LIGUES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeLigues(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Sends only the sectors, under the SECTEURS command.
        /// </summary>
        public static void EnvoieSecteurs(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.SECTEURS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeSecteurs(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Sends only the committees, under the COMITES command.
        /// </summary>
        public static void EnvoieComites(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.COMITES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeComites(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Sends only the clubs, under the CLUBS command.
        /// </summary>
        public static void EnvoieClubs(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.CLUBS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeClubs(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Broadcast form of EnvoieStructures: all five lists in one UPD_STRUCTURE message, in the
        /// same order.
        /// </summary>
        public static void UpdateStructures(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            // Returns before the database is opened when the server has no clients.
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_STRUCTURE);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListePays(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeLigues(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeSecteurs(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeComites(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeClubs(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            // The text is identical for every recipient. Each id is turned into its TcpClient by
            // GetClient before the write.
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Broadcasts only the countries, with UPD_PAYS.
        /// </summary>
        public static void UpdatePays(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_PAYS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListePays(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Broadcasts only the leagues, with UPD_LIGUES.
        /// </summary>
        public static void UpdateLigues(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_LIGUES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeLigues(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Broadcasts only the sectors, with UPD_SECTEURS.
        /// </summary>
        public static void UpdateSecteurs(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_SECTEURS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeSecteurs(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Broadcasts only the committees, with UPD_COMITES.
        /// </summary>
        public static void UpdateComites(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_COMITES);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeComites(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Broadcasts only the clubs, with UPD_CLUBS.
        /// </summary>
        public static void UpdateClubs(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_CLUBS);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeClubs(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }

        /// <summary>
        /// Crée les clubs à partir de la base de donnée.
        /// </summary>
        public static XElement CreateListeClubs(JudoEntities DC)
        {
            XElement clubs = new("clubs");
            // ToList loads the whole Club table. Rows are added in the order returned, and an
            // empty table gives an empty clubs element.
            List<Club?> _clubs = DC.Club.ToList();
            foreach (Club? club in _clubs)
            {
                clubs.Add(club.ToXml());
            }
            return clubs;
        }

        /// <summary>
        /// Crée les comités à partir de la base de donnée.
        /// </summary>
        public static XElement CreateListeComites(JudoEntities DC)
        {
            XElement comites = new("comites");
            // Every committee row becomes one ToXml child of comites.
            List<Comite?> _comites = DC.Comite.ToList();
            foreach (Comite? comite in _comites)
            {
                comites.Add(comite.ToXml());
            }
            return comites;
        }

        /// <summary>
        /// Crée les secteurs à partir de la base de donnée.
        /// </summary>
        public static XElement CreateListeSecteurs(JudoEntities DC)
        {
            XElement secteurs = new("secteurs");
            // Every sector row becomes one ToXml child of secteurs.
            List<Secteur?> _secteurs = DC.Secteur.ToList();
            foreach (Secteur? secteur in _secteurs)
            {
                secteurs.Add(secteur.ToXml());
            }
            return secteurs;
        }

        /// <summary>
        /// Crée les ligues à partir de la base de donnée.
        /// </summary>
        public static XElement CreateListeLigues(JudoEntities DC)
        {
            XElement ligues = new("ligues");
            // Every league row becomes one ToXml child of ligues.
            List<Ligue?> _ligues = DC.Ligue.ToList();
            foreach (Ligue? ligue in _ligues)
            {
                ligues.Add(ligue.ToXml());
            }
            return ligues;
        }

        /// <summary>
        /// Crée les pays à partir de la base de donnée.
        /// </summary>
        public static XElement CreateListePays(JudoEntities DC)
        {
            // The container element is named pays1, not pays. Every message that includes
            // countries uses this name.
            XElement pays = new("pays1");
            List<Pays?> _pays = DC.Pays.ToList();
            foreach (Pays? p in _pays)
            {
                pays.Add(p.ToXml());
            }
            return pays;
        }
    }
}
