/*
 * Builds XML messages listing the Arbitre, Commissaire and Delegue rows and sends them to clients
 * of ServerJudo, as extension methods on it. Each Envoie method answers one TcpClient with a
 * *_RECEIVED command, and each Update method pushes the same content with an *_UPDATE command to
 * every known client. Every method follows the same order. It creates the document through
 * Common.CreateDocument and opens a JudoEntities context with the server's connection string. It
 * then appends one or more lists from the CreateListe methods under serverjudo/valeur, disposes
 * the context, serializes, and writes.
 */
using AppGestion.noyau.model;
using Tools.Outils;
using System.Linq;
using System.Xml.Linq;
using Tools.Enum;
using System.Net.Sockets;

namespace AppGestion.Server.Communication
{
    public static class Arbitrage
    {
        /// <summary>
        /// Answers LISTE_ARBITRAGE from ServerJudo by putting all three lists in one message, in
        /// the order arbitres, commissaires, delegue under the valeur element.
        /// </summary>
        public static void EnvoieArbitrage(this ServerJudo server, TcpClient client)
        {
            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_ARBITRAGE_RECEIVED);

            // The context lives only while the lists are built. The CreateListe methods copy every
            // row eagerly, so nothing reads the database after it is disposed.
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeArbitres(DC));
                doc.Element("serverjudo").Element("valeur").Add(CreateListeCommissaires(DC));
                doc.Element("serverjudo").Element("valeur").Add(CreateListeDelegues(DC));
            }

            // SaveOptions.None keeps indentation in the sent text.
            string response = doc.ToString(SaveOptions.None);

            server.Server.Write(client, response);
        }

        public static void UpdateArbitrage(this ServerJudo server)
        {
            // The client list is read first, so with no one connected the method returns before
            // any database query.
            var clients = server.GetAllClients();

            if (clients.Count == 0)
                return;

            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_ARBITRAGE_UPDATE);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeArbitres(DC));
                doc.Element("serverjudo").Element("valeur").Add(CreateListeCommissaires(DC));
                doc.Element("serverjudo").Element("valeur").Add(CreateListeDelegues(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            // One serialized string is reused for every recipient. Each address is turned back
            // into a TcpClient through GetClient.
            foreach (var addr in clients)
            {
                server.Server.Write(server.GetClient(addr), response);
            }
        }

        public static void EnvoieArbitres(this ServerJudo server, TcpClient client)
        {
            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_ARBITRES_RECEIVED);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeArbitres(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            server.Server.Write(client, response);

        }

        public static void UpdateArbitres(this ServerJudo server)
        {
            var clients = server.GetAllClients();

            if (clients.Count == 0)
                return;

            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_ARBITRES_UPDATE);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeArbitres(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            foreach (var addr in clients)
            {
                server.Server.Write(server.GetClient(addr), response);
            }
        }

        public static void EnvoieCommissaires(this ServerJudo server, TcpClient client)
        {
            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_COMMISSAIRES_RECEIVED);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeCommissaires(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            server.Server.Write(client, response);

        }

        public static void UpdateCommissaires(this ServerJudo server)
        {
            // Unlike the other Update methods, recipients come only from
            // TraitementCOM.GetClients(), and there is no early return when that list is empty.
            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_COMMISSAIRES_UPDATE);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeCommissaires(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            foreach (var addr in server.TraitementCOM.GetClients())
            {
                server.Server.Write(server.GetClient(addr), response);
            }
        }

        public static void EnvoieDelegues(this ServerJudo server, TcpClient client)
        {
            // Delegue rows travel under the LISTE_COMMETATEUR_RECEIVED command, the reply to the
            // LISTE_COMMETATEUR request dispatched in ServerJudo.
            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_COMMETATEUR_RECEIVED);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeDelegues(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            server.Server.Write(client, response);
        }

        public static void UpdateDelegues(this ServerJudo server)
        {
            var clients = server.GetAllClients();

            if (clients.Count == 0)
                return;

            XDocument doc = Common.CreateDocument(ServerCommandEnum.LISTE_COMMETATEUR_UPDATE);

            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                doc.Element("serverjudo").Element("valeur").Add(CreateListeDelegues(DC));
            }

            string response = doc.ToString(SaveOptions.None);

            foreach (var addr in clients)
            {
                server.Server.Write(server.GetClient(addr), response);
            }
        }

        /// <summary>
        /// ToList runs the query once and copies all rows while the context is open, and each row
        /// contributes its own ToXml element. An empty table still yields an empty arbitres
        /// element, so the wrapper is always present.
        /// </summary>
        public static XElement CreateListeArbitres(JudoEntities DC)
        {
            XElement element = new XElement("arbitres");

            foreach (var item in DC.Arbitre.ToList())
            {
                element.Add(item.ToXml());
            }

            return element;
        }

        public static XElement CreateListeCommissaires(JudoEntities DC)
        {
            XElement element = new XElement("commissaires");

            foreach (var item in DC.Commissaire.ToList())
            {
                element.Add(item.ToXml());
            }

            return element;
        }

        public static XElement CreateListeDelegues(JudoEntities DC)
        {
            // The wrapper element is named delegue, singular, while the other lists use plural
            // names.
            XElement element = new XElement("delegue");

            foreach (var item in DC.Delegue.ToList())
            {
                element.Add(item.ToXml());
            }

            return element;
        }
    }
}
