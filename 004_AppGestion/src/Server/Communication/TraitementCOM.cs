/*
 * Keeps the set of addresses of connected clients of this kind. Each new connection gets a
 * HELLO_DE_COM XML reply naming this machine and user, written through the shared server's socket
 * layer. EndConnection drops the address, and GetClients hands out a copy of the current list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using Tools.Enum;

namespace AppGestion.Server.Communication
{
    public class TraitementCOM
    {
        private IList<string> _clients = new List<string>();
        private ServerJudo _server = null;

        public TraitementCOM(ServerJudo server)
        {
            this._server = server;
        }

        public void EnvoieConnection(TcpClient client)
        {
            var address = Tools.Outils.OutilsTools.GetAddressClient(client);
            // The Contains check keeps each address at most once, so a client that connects again
            // is not listed twice.
            if (!_clients.Contains(address))
            {
                _clients.Add(address);
            }

            XDocument xml = Common.CreateDocument(ServerCommandEnum.HELLO_DE_COM);
            XElement element_request = xml.Element("serverjudo").Element("valeur");
            element_request.Add(new XAttribute("machine", System.Environment.MachineName));
            element_request.Add(new XAttribute("username", System.Environment.UserName));
            string message = xml.ToString();
            _server.Server.Write(client, message);
        }

        public void EndConnection(TcpClient client)
        {
            var address = Tools.Outils.OutilsTools.GetAddressClient(client);
            // Removing in a loop clears every copy of the address, so the list ends with none of
            // it even if it were present more than once.
            while(_clients.Contains(address))
            {
                _clients.Remove(address);
            }
        }

        public List<string> GetClients()
        {
            // ToList returns a new list, so changes the caller makes to the result never touch
            // _clients.
            return _clients.ToList();
        }
    }
}
