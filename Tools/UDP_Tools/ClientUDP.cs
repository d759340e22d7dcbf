using System.Net.Sockets;
using System.Text;
using Tools.Outils;

namespace Tools.UDP_Tools
{
    /// <summary>
    /// Envoi de trames texte (UTF-8) en UDP vers une adresse et un port
    /// </summary>
    public class ClientUDP
    {
        public string IP { get; }
        public int Port { get; }

        public ClientUDP(string ip, int port)
        {
            IP = ip;
            Port = port;
        }

        /// <summary>
        /// Envoie la trame en un datagramme (rien sans adresse ; une erreur d'envoi est tracée)
        /// </summary>
        public void Send(string trame)
        {
            if (string.IsNullOrWhiteSpace(IP))
            {
                return;
            }
            byte[] octets = Encoding.UTF8.GetBytes(trame);
            try
            {
                using (UdpClient client = new UdpClient())
                {
                    client.Send(octets, octets.Length, IP, Port);
                }
            }
            catch (SocketException ex)
            {
                LogTools.Trace(ex, LogTools.Level.WARN);
            }
        }
    }
}
