/*
 * Asks the server for the logo list by sending LISTE_LOGOS without payload.
 */
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Logos
    {
        public static void DemandeLogos(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_LOGOS);
        }
    }
}
