/*
 * Builds an XML message listing the logo images found in three folders, then sends it as text to
 * one TcpClient or to every client the server knows. Both senders put the same logos element, made
 * by CreateListeLogos, into a document from Common.CreateDocument. They differ only in the command
 * value and in who receives it. The folders are read from disk on each call, so a file added to or
 * removed from a folder shows up in the next message.
 */
using Tools.Outils;
using AppGestion.noyau.model;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Xml.Linq;

using Tools.Enum;

namespace AppGestion.Server.Communication
{
    /// <summary>
    /// Class des messages entre le serveur et les autres applications
    /// </summary>
    public static class Logos
    {

        /// <summary>
        /// Envoie les logos à l'application
        /// </summary>
        public static void EnvoieLogos(this ServerJudo server, TcpClient client)
        {
            // The chained Element calls need the document to contain serverjudo with a valeur
            // child. Element returns null when either is missing, and Add then throws
            // NullReferenceException.
            XDocument json = Common.CreateDocument(ServerCommandEnum.LOGOS);
            json.Element("serverjudo").Element("valeur").Add(CreateListeLogos());
            // SaveOptions.None keeps indentation, so the text written to the client is indented
            // XML.
            string strJson = json.ToString(SaveOptions.None);
            server.Server.Write(client, strJson);
        }

        /// <summary>
        /// Envoie les logos à l'application
        /// </summary>
        public static void UpdateLogos(this ServerJudo server)
        {
            List<string?> clients = server.GetAllClients();
            // With no clients the method returns before any folder is read, so no image is loaded
            // for nothing.
            if (clients.Count == 0)
            {
                return;
            }
            XDocument json = Common.CreateDocument(ServerCommandEnum.UPD_LOGOS);
            json.Element("serverjudo").Element("valeur").Add(CreateListeLogos());
            string strJson = json.ToString(SaveOptions.None);
            // The text is built once, and the same string is written to each client id, which
            // GetClient turns into its connection.
            foreach (string clientid in clients)
            {
                server.Server.Write(server.GetClient(clientid), strJson);
            }
        }
       /// <summary>
       /// Crées les logos à partir du dossiers images
       /// </summary>
        public static XElement CreateListeLogos()
        {
            XElement logos = new("logos");
            // count is shared by the three loops, so names stay unique across categories. For
            // example, two .png files in Logo1_dir and one .jpg in Logo2_dir give nom values
            // 1.png, 2.png and 3.jpg. The element name, not nom, tells the category.
            int count = 1;
            // Directory.GetFiles throws if the folder does not exist, and an empty folder adds no
            // entry. Numbering follows the order in which GetFiles returns the paths.
            foreach (string image in Directory.GetFiles(ConstantFile.Logo1_dir))
            {
                FileInfo fi = new(image);
                XElement logo = new("logo_fede");
                logo.Add(new XElement("valeur", OutilsTools.ImageToString(image)));
                logo.Add(new XElement("nom", count.ToString() + fi.Extension));
                logos.Add(logo);
                count++;
            }
            foreach (string image in Directory.GetFiles(ConstantFile.Logo2_dir))
            {
                FileInfo fi = new(image);
                XElement logo = new("logo_ligue");
                logo.Add(new XElement("valeur", OutilsTools.ImageToString(image)));
                logo.Add(new XElement("nom", count.ToString() + fi.Extension));
                logos.Add(logo);
                count++;
            }
            foreach (string image in Directory.GetFiles(ConstantFile.Logo3_dir))
            {
                FileInfo fi = new(image);
                XElement logo = new("logo_sponsor");
                logo.Add(new XElement("valeur", OutilsTools.ImageToString(image)));
                logo.Add(new XElement("nom", count.ToString() + fi.Extension));
                logos.Add(logo);
                count++;
            }
            return logos;
        }
    }
}
