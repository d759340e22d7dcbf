using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace Tools.Outils
{
    /// <summary>
    /// Balance reliée à un port série : chaque trame (une ligne, ex : "ST,GS,+  72.50kg") donne le poids en kg
    /// </summary>
    public class PeseeTools : INotifyPropertyChanged
    {
        public delegate void DataReceivedHandler(object sender);

        /// <summary>
        /// Un poids vient d'être lu sur le port
        /// </summary>
        public event DataReceivedHandler OnDataReceived;

        public event PropertyChangedEventHandler PropertyChanged;

        private static readonly Regex RegexPoids = new Regex(@"[-+]?\d+(?:[.,]\d+)?");

        private readonly SerialPort _port;
        private double _poids;

        /// <summary>
        /// Dernier poids lu (kg)
        /// </summary>
        public double Poids
        {
            get { return _poids; }
            private set
            {
                _poids = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Poids)));
            }
        }

        /// <param name="port">port de la balance (null : pas de balance)</param>
        public PeseeTools(SerialPort port)
        {
            _port = port;
            if (_port != null)
            {
                _port.DataReceived += Port_DataReceived;
            }
        }

        /// <summary>
        /// Port série réglé pour une balance (9600 bauds, 8N1, lecture limitée à 2 s)
        /// </summary>
        public static SerialPort GetSerialPort(string nom)
        {
            return new SerialPort(nom, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 2000 };
        }

        /// <summary>
        /// Lit une trame ; faux si elle ne contient pas de poids (TimeoutException si la balance ne répond pas)
        /// </summary>
        public bool ReadPesee()
        {
            return LectureTrame(_port.ReadLine());
        }

        public bool IsOpen()
        {
            return _port != null && _port.IsOpen;
        }

        /// <summary>
        /// Rouvre le port fermé par Close
        /// </summary>
        public void Open()
        {
            if (_port != null && !_port.IsOpen)
            {
                _port.Open();
            }
        }

        public void Close()
        {
            if (IsOpen())
            {
                _port.Close();
            }
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (LectureTrame(_port.ReadLine()))
                {
                    OnDataReceived?.Invoke(this);
                }
            }
            catch (Exception ex) when (ex is TimeoutException || ex is InvalidOperationException)
            {
                LogTools.Trace(ex, LogTools.Level.DEBUG);
            }
        }

        private bool LectureTrame(string trame)
        {
            Match m = RegexPoids.Match(trame ?? "");
            if (m.Success)
            {
                Poids = double.Parse(m.Value.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            return m.Success;
        }
    }

    /// <summary>
    /// Test d'une balance
    /// </summary>
    public static class TestPesee
    {
        /// <summary>
        /// Vrai si la balance est ouverte et envoie une trame de poids dans le délai de lecture
        /// </summary>
        public static bool Tester(PeseeTools pesee)
        {
            try
            {
                return pesee.IsOpen() && pesee.ReadPesee();
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
    }
}
