using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace JudoClient
{
    /// <summary>
    /// Lien TCP avec le serveur : écrit le texte envoyé et lit sur un thread de fond ce qui
    /// arrive, tel quel (une lecture peut contenir une partie de trame ou plusieurs trames)
    /// </summary>
    public class ClientGenerique
    {
        private readonly TcpClient _tcp = null;
        private readonly NetworkStream _flux = null;
        private bool _arrete = false;

        public event Action<object, string> OnDataRecieve;

        /// <summary>
        /// Levé quand le lien tombe, pas après Stop()
        /// </summary>
        public event Action<object> OnEndConnection;

        public ClientGenerique(string adresse, int port)
        {
            _tcp = new TcpClient(adresse, port);
            _flux = _tcp.GetStream();
        }

        public void Start()
        {
            Thread thread = new Thread(Lecture);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Write(string message)
        {
            byte[] octets = Encoding.UTF8.GetBytes(message);
            lock (_flux)
            {
                _flux.Write(octets, 0, octets.Length);
            }
        }

        public void Stop()
        {
            _arrete = true;
            _tcp.Close();
        }

        private void Lecture()
        {
            // Le décodeur garde un caractère coupé entre deux lectures
            Decoder decodeur = Encoding.UTF8.GetDecoder();
            byte[] octets = new byte[65536];
            char[] caracteres = new char[Encoding.UTF8.GetMaxCharCount(octets.Length)];
            try
            {
                int lus;
                while ((lus = _flux.Read(octets, 0, octets.Length)) > 0)
                {
                    int nb = decodeur.GetChars(octets, 0, lus, caracteres, 0);
                    OnDataRecieve?.Invoke(this, new string(caracteres, 0, nb));
                }
            }
            catch (Exception)
            {
                // lien fermé ou coupé
            }
            if (!_arrete)
            {
                OnEndConnection?.Invoke(this);
            }
        }
    }
}
