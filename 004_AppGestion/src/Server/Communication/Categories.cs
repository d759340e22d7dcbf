/*
 * Turns the age categories, weight categories and ceintures stored in the judo database into XML
 * frames and writes them over TCP. Each public sender opens a JudoEntities context from the
 * server's connection string and gets an envelope tagged with a command code from
 * Common.CreateDocument. It then appends one or more lists built by the CreateListe helpers into
 * the envelope's valeur element and writes the indented text. The Envoie methods answer one
 * client, while the Update methods push one shared frame to every connected client. Common's
 * export methods reuse the same list builders.
 */
namespace AppGestion.Server.Communication
{
    using Tools.Enum;

    using System.Linq;
    using System.Xml.Linq;
    using System.Net.Sockets;
    using noyau.model;

    public static class Categories
    {
        /// <summary>
        /// Lists go in the order ages, weights, ceintures. The context is disposed before the
        /// write, which works because the XML is fully built inside the using block.
        /// </summary>
        public static void EnvoieCategories(this ServerJudo server, TcpClient client)
        {
            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.Categories);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCateAges(DC));
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCatePoids(DC));
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeGrades(DC));
            }
            // SaveOptions.None keeps the indented layout, so the frame is sent as multi-line text.
            string sTrame = XDoc.ToString(SaveOptions.None);
            server.Server.Write(client, sTrame);
        }

        public static void EnvoieCateAge(this ServerJudo server, TcpClient client)
        {
            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.CateAge);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCateAges(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            server.Server.Write(client, sTrame);
        }

        public static void EnvoieCatePoids(this ServerJudo server, TcpClient client)
        {
            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.CatePoids);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCatePoids(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            server.Server.Write(client, sTrame);
        }

        public static void EnvoieCeintures(this ServerJudo server, TcpClient client)
        {
            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.Ceintures);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeGrades(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            server.Server.Write(client, sTrame);
        }

        /// <summary>
        /// Broadcast counterpart of EnvoieCategories under the UpdateCate command. The frame is
        /// serialised once and the same string is written to each client.
        /// </summary>
        public static void UpdateCategories(this ServerJudo server)
        {
            var Clients = server.GetAllClients();
            // With no clients connected it returns before opening a database context, so no query
            // runs.
            if (Clients.Count == 0)
                return;

            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.UpdateCate);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCateAges(DC));
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCatePoids(DC));
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeGrades(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            foreach (string ID in Clients)
            {
                // Each ID from GetAllClients is turned back into its TcpClient through GetClient
                // before writing.
                server.Server.Write(server.GetClient(ID), sTrame);
            }
        }

        public static void UpdateCateAge(this ServerJudo server)
        {
            var Clients = server.GetAllClients();
            if (Clients.Count == 0)
                return;

            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.UpdateCateAge);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCateAges(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            foreach (string ID in Clients)
            {
                server.Server.Write(server.GetClient(ID), sTrame);
            }
        }

        public static void UpdateCatePoids(this ServerJudo server)
        {
            var Clients = server.GetAllClients();
            if (Clients.Count == 0)
                return;

            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.UpdateCatePoids);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeCatePoids(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            foreach (string ID in Clients)
            {
                server.Server.Write(server.GetClient(ID), sTrame);
            }
        }

        /// <summary>
        /// The command sent is UpdateCeintures, and the payload is the list from CreateListeGrades.
        /// </summary>
        public static void UpdateGrade(this ServerJudo server)
        {
            var Clients = server.GetAllClients();
            if (Clients.Count == 0)
                return;

            XDocument XDoc = Common.CreateDocument(ServerCommandEnum.UpdateCeintures);
            using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
            {
                XDoc.Element("serverjudo").Element("valeur").Add(CreateListeGrades(DC));
            }
            string sTrame = XDoc.ToString(SaveOptions.None);
            foreach (string ID in Clients)
            {
                server.Server.Write(server.GetClient(ID), sTrame);
            }
        }

        /// <summary>
        /// Shared by the senders above and by Common's exports, so changing the element shape
        /// changes every frame that carries it.
        /// </summary>
        public static XElement CreateListeCateAges(JudoEntities DC)
        {
            XElement element = new XElement("categorieAges");
            // ToList runs the query and loads every row before iterating. An empty table still
            // yields an empty categorieAges element, so the section is always present.
            foreach (var CA in DC.CategorieAge.ToList())
            {
                element.Add(CA.ToXml());
            }
            return element;
        }

        public static XElement CreateListeCatePoids(JudoEntities DC)
        {
            // The wrapper tag is categoriesPoids, and each CategoriePoids row adds whatever its
            // ToXml returns.
            XElement element = new XElement("categoriesPoids");
            foreach (var CP in DC.CategoriePoids.ToList())
            {
                element.Add(CP.ToXml());
            }
            return element;
        }

        public static XElement CreateListeGrades(JudoEntities DC)
        {
            // Rows come from the Ceintures set, wrapped in a ceintures element.
            XElement element = new XElement("ceintures");
            foreach (var Grade in DC.Ceintures.ToList())
            {
                element.Add(Grade.ToXml());
            }
            return element;
        }
    }
}
