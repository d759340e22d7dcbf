using System.Net;
using System.Net.Sockets;

namespace Tests.Tools
{
    public class ReseauTests
    {
        /// <summary>
        /// Un port libre de 127.0.0.1, pour les serveurs que lancent les tests
        /// </summary>
        internal static int PortLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
