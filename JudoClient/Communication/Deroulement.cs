/*
 * Sends the fight-progress commands to the server through Common.Envoie. These cover phase and
 * fight list requests without payload, the choice of mat, and the results of fights or team
 * matches, sent either one at a time or as a sequence.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Tools.Enum;

namespace JudoClient.Communication
{
    public static class Deroulement
    {
        public static void DemandePhases(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_PHASES);
        }

        /// <summary>
        /// Le serveur renvoie les combats du tapis choisi (SendChoixTapis), tous sinon
        /// </summary>
        public static void DemandeCombats(ClientJudo client)
        {
            Common.Envoie(client, ServerCommandEnum.LISTE_COMBATS);
        }

        public static void SendChoixTapis(ClientJudo client, int tapis)
        {
            // The mat number travels as the text of a tapis element, so mat 3 is sent as
            // <tapis>3</tapis>.
            Common.Envoie(client, ServerCommandEnum.TAPIS, new XElement("tapis", tapis));
        }

        public static void SendResultCombat(ClientJudo client, XElement combat)
        {
            Common.Envoie(client, ServerCommandEnum.COMBAT_DECISIF, combat);
        }

        public static void SendResultsCombats(ClientJudo client, IEnumerable<XElement> combats)
        {
            // Uses the same COMBAT_DECISIF command as the single result, but hands the whole
            // sequence of elements to a single Envoie call.
            Common.Envoie(client, ServerCommandEnum.COMBAT_DECISIF, combats);
        }

        public static void SendResultRencontre(ClientJudo client, XElement rencontre)
        {
            Common.Envoie(client, ServerCommandEnum.RENCONTRE_DECISIVE, rencontre);
        }

        public static void SendResultsRencontres(ClientJudo client, IEnumerable<XElement> rencontres)
        {
            Common.Envoie(client, ServerCommandEnum.RENCONTRE_DECISIVE, rencontres);
        }

        public static void SendDeleteRencontreDecisif(ClientJudo client, XElement rencontre)
        {
            // Removing a decided team match uses its own command, RENCONTRE_DECISVE_DELETE, which
            // is separate from the RENCONTRE_DECISIVE command used to record one.
            Common.Envoie(client, ServerCommandEnum.RENCONTRE_DECISVE_DELETE, rencontre);
        }

        /// <summary>
        /// Envoie la catégorie de poids tirée au sort (élément epreuve_equipe, id et epreuveRef)
        /// </summary>
        public static void SendCategoriePoidsTireeAuSort(ClientJudo client, XElement epreuveEquipe)
        {
            Common.Envoie(client, ServerCommandEnum.UPDATE_CATEGORIEPOIDS_SORT, epreuveEquipe);
        }
    }
}
