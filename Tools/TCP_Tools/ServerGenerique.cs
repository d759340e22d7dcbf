using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tools.Outils;

namespace Tools.TCP_Tools.Server
{
    /// <summary>
    /// Serveur TCP : accepte les clients et échange avec eux du texte UTF-8.
    /// Le texte reçu d'un client est signalé par OnDataRecieve en trames entières : jusqu'à la dernière
    /// fin de trame reçue, la suite attend les lectures suivantes.
    /// </summary>
    public class ServerGenerique
    {
        public delegate void OnConnectionHandler(object sender, TcpClient client);
        public delegate void OnDataRecieveHandler(object sender, TcpClient client, string donnees);
        public delegate void OnDataSentHandler(object sender, TcpClient client);
        public delegate void OnEndConnectionHandler(object sender, TcpClient client);

        public event OnConnectionHandler OnConnection;
        public event OnDataRecieveHandler OnDataRecieve;
        public event OnDataSentHandler OnDataSent;
        public event OnEndConnectionHandler OnEndConnection;

        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public ServerGenerique(IPAddress ip, int port)
        {
            _listener = new TcpListener(ip, port);
        }

        /// <summary>
        /// Ouvre le port et accepte les clients sur un thread de fond
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Ecoute) { IsBackground = true, Name = "ServerGenerique" }.Start();
        }

        /// <summary>
        /// Ferme le port et les connexions en cours
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients.ToList())
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Envoie le texte au client (rien si le client est null ; une erreur d'envoi est tracée)
        /// </summary>
        public void Write(TcpClient client, string donnees)
        {
            if (client == null)
            {
                return;
            }
            byte[] octets = Encoding.UTF8.GetBytes(donnees);
            try
            {
                lock (client)
                {
                    client.GetStream().Write(octets, 0, octets.Length);
                }
                OnDataSent?.Invoke(this, client);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
            {
                LogTools.Trace(ex, LogTools.Level.WARN);
            }
        }

        private void Ecoute()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // Arrêt du serveur
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                OnConnection?.Invoke(this, client);
                new Thread(() => Lecture(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Lit le client jusqu'à sa déconnexion, puis signale la fin de la connexion et ferme le client
        /// </summary>
        private void Lecture(TcpClient client)
        {
            byte[] tampon = new byte[8192];
            Decoder decodeur = Encoding.UTF8.GetDecoder();
            char[] caracteres = new char[Encoding.UTF8.GetMaxCharCount(tampon.Length)];
            StringBuilder donnees = new StringBuilder();
            try
            {
                NetworkStream flux = client.GetStream();
                int lus;
                while ((lus = flux.Read(tampon, 0, tampon.Length)) > 0)
                {
                    string entieres = Trames.Entieres(donnees, new string(caracteres, 0, decodeur.GetChars(tampon, 0, lus, caracteres, 0)));
                    if (entieres != null)
                    {
                        OnDataRecieve?.Invoke(this, client, entieres);
                    }
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                LogTools.Trace(ex, LogTools.Level.DEBUG);
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                OnEndConnection?.Invoke(this, client);
                client.Close();
            }
        }
    }
}
