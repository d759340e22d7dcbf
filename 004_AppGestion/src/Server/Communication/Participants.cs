/*
 * Serializes teams, judokas and EpreuveJudoka rows from the database, plus a judoka list held in
 * memory, into XML messages. Each message goes to one TcpClient or is broadcast to every connected
 * client. Team messages carry equipes, judokas and epreuvejudokas. Judoka messages carry only the
 * last two, so every message that lists judokas also carries the EpreuveJudoka rows. Database
 * senders open their own JudoEntities context and serialize after it is disposed. The licencies
 * sender instead reads DialogControleur.DC and never opens the database.
 */
using AppGestion.Controles;
using AppGestion.noyau;

using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Linq;
using Tools.Enum;
using System.Linq;
using Tools.Outils;

namespace AppGestion.Server.Communication
{
    /// <summary>
    /// Class des messages entre le serveur et les autres applications
    /// </summary>
    public static class Participants
    {
        /// <summary>
        /// Envoie les équipes au client
        /// </summary>
        public static void EnvoieEquipes(this ServerJudo server, TcpClient client)
        {
            // A distinct command value lets the same three sections go out for a request here, and
            // as UPD_EQUIPE in UpdateEquipes.
            XDocument json = Common.CreateDocument(ServerCommandEnum.EQUIPE);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                // Sections go under valeur in the order equipes, judokas, epreuvejudokas, and the
                // broadcast version keeps that order.
                json.Element("serverjudo").Element("valeur").Add(CreateListeEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeJudokas(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEJS(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie les judokas au client
        /// </summary>
        public static void EnvoieJudokas(this ServerJudo server, TcpClient client)
        {
            // This carries the judokas and their EpreuveJudoka rows without the teams.
            XDocument json = Common.CreateDocument(ServerCommandEnum.JUDOKA);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeJudokas(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEJS(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie le fichier judokas au client
        /// </summary>
        public static void EnvoieLicencies(this ServerJudo server, TcpClient client)
        {
            XDocument json = Common.CreateDocument(ServerCommandEnum.LICENCIES);
            // DialogControleur.DC is a static member of another class, unrelated to the local
            // context variables also named DC. When ListJudoka is null the message is still sent,
            // with an empty valeur.
            if (DialogControleur.DC.ListJudoka != null)
            {
                // Only the first top-level node of the converted document is added. That node is
                // the root element when nothing comes before it.
                json.Element("serverjudo").Element("valeur").Add(DialogControleur.DC.ListJudoka.ToXDocument().FirstNode);
            }
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }
        /// <summary>
        /// Envoie les équipes aux applications raccordés en réseau
        /// </summary>
        public static void UpdateEquipes(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            // No clients means no database query and no message.
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_EQUIPE);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeEquipes(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeJudokas(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEJS(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            // One string is produced and written unchanged to every client id.
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Envoie les judokas aux applications réseau.
        /// </summary>
        public static void UpdateJudokas(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            if (clients.Count == 0)
            {
                return;
            }
            // Broadcasts judokas and their EpreuveJudoka rows only, matching EnvoieJudokas.
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_JUDOKA);
            using (JudoEntities DC = new(server.GetChaineConnexion()))
            {
                json.Element("serverjudo").Element("valeur").Add(CreateListeJudokas(DC));
                json.Element("serverjudo").Element("valeur").Add(CreateListeEJS(DC));
            }
            string strJson = json.ToString(SaveOptions.None);
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
        /// <summary>
        /// Crée les équipes à envoyer
        /// </summary>
        public static XElement CreateListeEquipes(JudoEntities DC)
        {
            XElement equipes = new("equipes");
            // ToList loads every row before the loop. An empty table gives an empty equipes
            // element.
            foreach (Equipe? e in DC.Equipe.ToList())
            {
                equipes.Add(e.ToXml());
            }
            return equipes;
        }
        /// <summary>
        /// Crée les judokas à envoyer
        /// </summary>
        public static XElement CreateListeJudokas(JudoEntities DC)
        {
            XElement judokas = new("judokas");
            // Every judoka row is loaded and written with ToXml under judokas.
            foreach (Judoka? j in DC.Judoka.ToList())
            {
                judokas.Add(j.ToXml());
            }
            return judokas;
        }
        /// <summary>
        /// Crée les relations des EJS
        /// </summary>
        public static XElement CreateListeEJS(JudoEntities DC)
        {
            XElement ejs = new("epreuvejudokas");
            // Each EpreuveJudoka row becomes one child of epreuvejudokas, in the order the query
            // returns them.
            foreach (EpreuveJudoka? e in DC.EpreuveJudoka.ToList())
            {
                ejs.Add(e.ToXml());
            }
            return ejs;
        }
    }
}
