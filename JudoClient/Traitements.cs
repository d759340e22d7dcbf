/*
 * Dispatches server commands to events. Each Traitement class owns one group of commands and, in
 * its Traite method, raises the matching event with the client as sender and the received element
 * as argument. A command outside a class's group falls through that class's switch with no effect,
 * so one command can be offered to every class and only the class that owns it reacts. Events with
 * no subscribers do nothing, thanks to the null-conditional Invoke. Three answers carry an id,
 * which Traite parses out of the element before it raises an integer event.
 */
using System;
using System.Xml.Linq;
using Tools.Enum;

namespace JudoClient
{
    /// <summary>
    /// Réponses aux demandes de connexion. Le test de connexion demande le nombre de tapis :
    /// la réponse TAPIS lève OnAcceptConnectionTest
    /// </summary>
    public class TraitementConnexion
    {
        public event EventHandler<XElement> OnAcceptConnectionTest;
        public event EventHandler<XElement> OnAcceptConnectionPesee;
        public event EventHandler<XElement> OnAcceptConnectionCS;
        public event EventHandler<XElement> OnAcceptConnectionArbitrage;

        /// <summary>
        /// Each of the four kinds of connection has its own answer command, so the event that is
        /// raised tells the subscriber which connection was accepted.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.TAPIS:
                    OnAcceptConnectionTest?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.ANSWER_CONNEXION_SERVERJUDO:
                    OnAcceptConnectionPesee?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.HELLO_DE_COMBATTANT:
                    OnAcceptConnectionCS?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.CONNECTION_ARBITRAGE_RECEIVED:
                    OnAcceptConnectionArbitrage?.Invoke(client, valeur);
                    break;
            }
        }
    }

    public class TraitementStructure
    {
        public event EventHandler<XElement> OnListeStructures;
        public event EventHandler<XElement> OnUpdateStructures;

        /// <summary>
        /// STRUCTURE raises the list event and UPD_STRUCTURE raises the update event. Both pass the
        /// element on unparsed, leaving its reading to the subscriber.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.STRUCTURE:
                    OnListeStructures?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UPD_STRUCTURE:
                    OnUpdateStructures?.Invoke(client, valeur);
                    break;
            }
        }
    }

    public class TraitementCategories
    {
        public event EventHandler<XElement> OnListeCategories;
        public event EventHandler<XElement> OnUpdateCategories;

        /// <summary>
        /// Categories and UpdateCate are the only commands handled here, and the element is passed
        /// on exactly as it was received.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.Categories:
                    OnListeCategories?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UpdateCate:
                    OnUpdateCategories?.Invoke(client, valeur);
                    break;
            }
        }
    }

    public class TraitementOrganisation
    {
        public event EventHandler<XElement> OnListeOrganisation;
        public event EventHandler<XElement> OnUpdateOrganisation;

        /// <summary>
        /// ORGANISATION and UPD_ORGANISATION map to the list event and the update event, with the
        /// element passed on unread.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.ORGANISATION:
                    OnListeOrganisation?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UPD_ORGANISATION:
                    OnUpdateOrganisation?.Invoke(client, valeur);
                    break;
            }
        }
    }

    public class TraitementLogos
    {
        public event EventHandler<XElement> OnListeLogos;
        public event EventHandler<XElement> OnUpdateLogos;

        /// <summary>
        /// The logo list and a logo update arrive as separate commands and reach separate events,
        /// so subscribers can handle them differently.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.LOGOS:
                    OnListeLogos?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UPD_LOGOS:
                    OnUpdateLogos?.Invoke(client, valeur);
                    break;
            }
        }
    }

    public class TraitementParticipants
    {
        public event EventHandler<XElement> OnListeEquipes;
        public event EventHandler<XElement> OnUpdateEquipes;
        public event EventHandler<XElement> OnListeJudokas;
        public event EventHandler<XElement> OnUpdateJudokas;
        public event EventHandler<XElement> OnListeLicencies;

        /// <summary>
        /// Le serveur a enregistré l'inscription du judoka (son id)
        /// </summary>
        public event EventHandler<int> OnInscriptionReceived;

        /// <summary>
        /// Five of these commands forward the element as it is; INSCRIPTION_ANSWER is the only one
        /// whose content is read here.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.EQUIPE:
                    OnListeEquipes?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UPD_EQUIPE:
                    OnUpdateEquipes?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.JUDOKA:
                    OnListeJudokas?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.UPD_JUDOKA:
                    OnUpdateJudokas?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.LICENCIES:
                    OnListeLicencies?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.INSCRIPTION_ANSWER:
                    // The answer must hold a judoka child whose text is an integer. A reply
                    // containing <judoka>42</judoka> raises OnInscriptionReceived with 42, and
                    // int.Parse throws if the text is not a number.
                    OnInscriptionReceived?.Invoke(client, int.Parse(valeur.Element("judoka").Value));
                    break;
            }
        }
    }

    /// <summary>
    /// Besides forwarding lists and updates, this class turns two acknowledgements into integer
    /// events that carry the id of the fight or team match the server has taken in.
    /// </summary>
    public class TraitementDeroulement
    {
        public event EventHandler<XElement> OnListePhases;
        public event EventHandler<XElement> OnUpdatePhases;
        public event EventHandler<XElement> OnListeCombats;
        public event EventHandler<XElement> OnUpdateCombats;
        public event EventHandler<XElement> OnUpdateTapisCombats;

        /// <summary>
        /// Le serveur a reçu le résultat du combat (son id)
        /// </summary>
        public event EventHandler<int> OnCombatReceived;

        /// <summary>
        /// Le serveur a reçu le résultat de la rencontre (son id)
        /// </summary>
        public event EventHandler<int> OnRencontreReceived;

        /// <summary>
        /// Phase and fight lists and their updates use the lowercase command names and are
        /// forwarded whole. The fight update for a mat has its own event, OnUpdateTapisCombats.
        /// </summary>
        internal void Traite(ClientJudo client, ServerCommandEnum commande, XElement valeur)
        {
            switch (commande)
            {
                case ServerCommandEnum.get_phases:
                    OnListePhases?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.update_phases:
                    OnUpdatePhases?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.get_combats:
                    OnListeCombats?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.update_combats:
                    OnUpdateCombats?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.update_tapis_combats:
                    OnUpdateTapisCombats?.Invoke(client, valeur);
                    break;
                case ServerCommandEnum.BASCULE_COMBAT:
                    // The text of the combat child is parsed as an integer, so <combat>17</combat>
                    // raises OnCombatReceived with 17.
                    OnCombatReceived?.Invoke(client, int.Parse(valeur.Element("combat").Value));
                    break;
                case ServerCommandEnum.NO_FUKUSHIN_READY:
                    // Follows the same pattern with a rencontre child, whose text becomes the team
                    // match id passed to OnRencontreReceived.
                    OnRencontreReceived?.Invoke(client, int.Parse(valeur.Element("rencontre").Value));
                    break;
            }
        }
    }
}
