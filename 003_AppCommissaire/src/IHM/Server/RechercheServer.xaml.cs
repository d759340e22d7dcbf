using System.Net.Sockets;
using System.Windows;
using AppCommissaire.Controles;
using JudoClient;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppCommissaire.IHM.Server
{
    /// <summary>
    /// Connexion au serveur : le premier port du serveur qui répond à l'adresse saisie (la dernière
    /// utilisée par défaut) donne le client de DC.Connection
    /// </summary>
    public partial class RechercheServer : RadWindow
    {
        public RechercheServer()
        {
            InitializeComponent();
            TBAdresse.Text = DialogControleur.DC.Connection.IpAdress;
        }

        private void ButConnecter_Click(object sender, RoutedEventArgs e)
        {
            for (int port = NetworkTools.PortServerMin; port <= NetworkTools.PortServerMax; port++)
            {
                try
                {
                    ClientJudo client = new ClientJudo(TBAdresse.Text, port);
                    DialogControleur.DC.Connection.IpAdress = TBAdresse.Text;
                    DialogControleur.DC.Connection.Port = port.ToString();
                    DialogControleur.DC.Connection.Client = client;
                    Close();
                    return;
                }
                catch (SocketException ex)
                {
                    LogTools.Trace(ex);
                }
            }
            LogTools.Alert("Aucun serveur ne répond à l'adresse " + TBAdresse.Text + " !", "Rechercher le serveur", "OK");
        }
    }
}
