using System.Net.Sockets;
using System.Windows;
using AppPesee.Controles;
using JudoClient;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppPesee.IHM.Server
{
    /// <summary>
    /// Connexion au serveur : le premier port du serveur qui répond à l'adresse saisie donne le
    /// client de DC.Connection
    /// </summary>
    public partial class RechercheServer : RadWindow
    {
        public RechercheServer()
        {
            InitializeComponent();
        }

        private void ButConnecter_Click(object sender, RoutedEventArgs e)
        {
            for (int port = NetworkTools.PortServerMin; port <= NetworkTools.PortServerMax; port++)
            {
                try
                {
                    DialogControleur.DC.Connection.Client = new ClientJudo(TBAdresse.Text, port);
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
