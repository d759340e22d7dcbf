using System.Xml.Linq;
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Organisation
    {
        public static void DemandeOrganisation(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_ORGANISATION);
        }

        /// <summary>
        /// Envoie une inscription de la pesée : le contenu de l'élément valeur donné (judoka,
        /// épreuve, club, comité, ligue, équipe) devient la valeur de la trame INSCRIPTION
        /// </summary>
        public static void SendResultInscrition(ClientJudo client, XElement valeur)
        {
            Common.Envoie(client, ServerCommandEnum.INSCRIPTION, valeur.Elements());
        }
    }
}
