/*
 * Asks the server for the structure list by sending LISTE_STRUCTURES without payload.
 */
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Structure
    {
        public static void DemandeStructures(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_STRUCTURES);
        }
    }
}
