using System;
using System.Text;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;
using Tools.TCP_Tools;

namespace JudoClient
{
    /// <summary>
    /// Client du serveur judo : envoie les trames serverjudo, découpe ce qui arrive sur la fin de
    /// trame et lève, pour chaque réponse ou mise à jour du serveur, l'événement qui lui correspond
    /// avec son élément valeur (les gestionnaires tournent sur le thread de lecture)
    /// </summary>
    public class ClientJudo
    {
        private readonly StringBuilder _recu = new StringBuilder();

        public ClientGenerique Client { get; }
        public TraitementConnexion TraitementConnexion { get; } = new TraitementConnexion();
        public TraitementStructure TraitementStructure { get; } = new TraitementStructure();
        public TraitementCategories TraitementCategories { get; } = new TraitementCategories();
        public TraitementOrganisation TraitementOrganisation { get; } = new TraitementOrganisation();
        public TraitementLogos TraitementLogos { get; } = new TraitementLogos();
        public TraitementParticipants TraitementParticipants { get; } = new TraitementParticipants();
        public TraitementDeroulement TraitementDeroulement { get; } = new TraitementDeroulement();

        /// <summary>
        /// Levé (avec ce ClientJudo) quand le serveur coupe le lien
        /// </summary>
        public event Action<object> OnEndConnection;

        /// <summary>
        /// Se connecte au serveur (SocketException si personne n'écoute) et commence la lecture
        /// </summary>
        public ClientJudo(string adresse, int port)
        {
            Client = new ClientGenerique(adresse, port);
            Client.OnDataRecieve += client_OnDataRecieve;
            Client.OnEndConnection += sender => OnEndConnection?.Invoke(this);
            Client.Start();
        }

        public void Send(XDocument document)
        {
            Client.Write(document.ToString(SaveOptions.None));
        }

        public void SendResultInscrition(XElement element)
        {
            Communication.Organisation.SendResultInscrition(this, element);
        }

        private void client_OnDataRecieve(object sender, string donnees)
        {
            string entieres = Trames.Entieres(_recu, donnees);
            if (entieres == null)
            {
                return;
            }
            string[] trames = entieres.Split(Trames.FinTrame);
            for (int i = 0; i < trames.Length - 1; i++)
            {
                Traite(trames[i] + Trames.FinTrame);
            }
        }

        private void Traite(string trame)
        {
            try
            {
                XElement racine = XDocument.Parse(trame).Element("serverjudo");
                ServerCommandEnum commande = (ServerCommandEnum)int.Parse(racine.Element("command").Value);
                XElement valeur = racine.Element("valeur");
                TraitementConnexion.Traite(this, commande, valeur);
                TraitementStructure.Traite(this, commande, valeur);
                TraitementCategories.Traite(this, commande, valeur);
                TraitementOrganisation.Traite(this, commande, valeur);
                TraitementLogos.Traite(this, commande, valeur);
                TraitementParticipants.Traite(this, commande, valeur);
                TraitementDeroulement.Traite(this, commande, valeur);
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }
    }
}
