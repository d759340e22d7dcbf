/*
 * Requests the judoka, team and licensee lists from the server, each through its own command sent
 * by Common.Envoie with no payload.
 */
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Participants
    {
        public static void DemandeJudokas(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_JUDOKAS);
        }

        public static void DemandeEquipes(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_EQUIPES);
        }

        public static void DemandeLicencies(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_LICENCIES);
        }
    }
}
