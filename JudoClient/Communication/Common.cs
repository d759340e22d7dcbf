using System;
using System.Xml.Linq;
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Common
    {
        /// <summary>
        /// La trame du serveur : racine serverjudo (machine, utilisateur), la commande en entier,
        /// puis un élément valeur vide à remplir
        /// </summary>
        public static XDocument CreateDocument(ServerCommandEnum command)
        {
            XDocument XDoc = new XDocument();
            XElement serverjudo = new XElement("serverjudo");
            serverjudo.Add(new XAttribute("machine", Environment.MachineName));
            serverjudo.Add(new XAttribute("username", Environment.UserName));
            XDoc.Add(serverjudo);
            serverjudo.Add(new XElement("command", (int)command));
            serverjudo.Add(new XElement("valeur"));
            return XDoc;
        }

        /// <summary>
        /// Envoie la commande au serveur avec le contenu donné (éléments ou listes d'éléments) dans valeur
        /// </summary>
        internal static void Envoie(ClientJudo client, ServerCommandEnum command, params object[] contenu)
        {
            XDocument doc = CreateDocument(command);
            doc.Element("serverjudo").Element("valeur").Add(contenu);
            client.Send(doc);
        }
    }
}
