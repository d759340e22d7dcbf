using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Connexion
    {
        /// <summary>
        /// Teste le lien : demande le nombre de tapis, la réponse TAPIS lève OnAcceptConnectionTest
        /// </summary>
        public static void DemandConnectionTest(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_TAPIS);
        }

        public static void DemandConnectionPesee(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.CONNECTION_PESEE);
        }

        public static void DemandConnectionCS(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.CONNECTION_CHRONOSIMPLE);
        }

        /// <summary>
        /// La réponse du serveur (OnAcceptConnectionArbitrage) donne l'adresse et le port du mini-site
        /// </summary>
        public static void DemandConnectionArbitrage(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.CONNECTION_ARBITRAGE);
        }
    }
}
