/*
 * Asks the server for the category list by sending LISTE_CATEGORIES with no payload.
 */
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Categories
    {
        public static void DemandeCategories(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_CATEGORIES);
        }
    }
}
