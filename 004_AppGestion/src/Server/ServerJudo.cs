/*
 * Runs the TCP server through which the judo management application talks with its client
 * programs. The constructor wraps a ServerGenerique and creates the TraitementCS, TraitementPesee
 * and TraitementCOM handlers, each given this instance. It then hooks the connection and data
 * events and starts listening. Each received chunk is cut into serverjudo XML messages, and their
 * command element selects a reply through either the Traitement objects or extension methods such
 * as EnvoieArbitrage. The _clients map is filled on connection and on every data event and emptied
 * on disconnect, so broadcast code can turn an address string back into its TcpClient.
 * GetAllClients gathers those addresses from the three handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Tools.TCP_Tools.Server;
using System.Net.Sockets;
using Tools.TCP_Tools;
using AppGestion.Controles;
using Tools.Outils;
using AppGestion.Server.Communication;
using System.Xml.Linq;
using Tools.Enum;

namespace AppGestion.Server
{
    public class ServerJudo
    {
        /// <summary>
        /// Set once in the constructor and never replaced, though Stop still checks it for null.
        /// </summary>
        private ServerGenerique _server = null;

        /// <summary>
        /// The Communication extension methods write every reply through this property's Write.
        /// </summary>
        public ServerGenerique Server
        {
            get { return _server; }
        }

        #region Gestion du serveur
        /// <summary>
        /// Keyed by the string from OutilsTools.GetAddressClient, so a new connection from the same
        /// address overwrites the previous TcpClient. It is public, so other code can read it
        /// directly as well as through GetClient.
        /// </summary>
        public IDictionary<string, TcpClient> _clients = new Dictionary<string, TcpClient>();
        public TraitementCS TraitementCS
        {
            get { return _traitement_cs; }
        }
        public TraitementPesee TraitementPesee
        {
            get { return _traitement_pesee; }
        }

        public TraitementCOM TraitementCOM
        {
            get { return _traitement_com; }
        }

        private TraitementCS _traitement_cs = null;
        private TraitementPesee _traitement_pesee = null;
        private TraitementCOM _traitement_com = null;
        #endregion

        /// <summary>
        /// Every database context opened by the Communication extension methods takes its
        /// connection string from here, read from DialogControleur.DC on each call.
        /// </summary>
        public string GetChaineConnexion()
        {
            return DialogControleur.DC.ChaineConnexion;
        }

        /// <summary>
        /// Concatenates the addresses reported by TraitementCOM, TraitementCS and TraitementPesee,
        /// then Distinct keeps the first occurrence of each. For example, if COM returns A and B,
        /// CS returns B and pesee returns C, the result is A, B, C, so B gets a broadcast only
        /// once. The Update methods return early when this list is empty.
        /// </summary>
        public List<string> GetAllClients()
        {
            var adresses = new List<string>();

            foreach (var addr in _traitement_com.GetClients())
            {
                adresses.Add(addr);
            }

            // TraitementCS.GetClients is called with null, while the other two handlers use a
            // parameterless GetClients.
            foreach (var addr in _traitement_cs.GetClients(null))
            {
                adresses.Add(addr);
            }

            foreach (var addr in _traitement_pesee.GetClients())
            {
                adresses.Add(addr);
            }

            return adresses.Distinct().ToList();
        }    

        /// <summary>
        /// The three handlers are created before the events are attached and before Start, so every
        /// handler field is already set by the time any event code can run.
        /// </summary>
        public ServerJudo(IPAddress ip, int port)
        {
            _server = new ServerGenerique(ip, port);
            _traitement_cs = new TraitementCS(this);
            _traitement_pesee = new TraitementPesee(this);
            _traitement_com = new TraitementCOM(this);

            // These four events are the only way the shown code lets the network reach this class.
            _server.OnConnection += new ServerGenerique.OnConnectionHandler(server_OnConnection);
            _server.OnDataRecieve += new ServerGenerique.OnDataRecieveHandler(server_OnDataRecieve);
            _server.OnDataSent += new ServerGenerique.OnDataSentHandler(server_OnDataSent);
            _server.OnEndConnection += new ServerGenerique.OnEndConnectionHandler(server_OnEndConnection);
            _server.Start();
        }

        /// <summary>
        /// Returns null rather than throwing when the address has never been seen or was already
        /// removed on disconnect.
        /// </summary>
        public TcpClient GetClient(string address)
        {
            if (_clients.ContainsKey(address))
            {
                return _clients[address];
            }

            return null;
        }

        /// <summary>
        /// Any exception from stopping the underlying server is only traced as a warning, so
        /// callers of Stop never see it.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_server != null)
                    _server.Stop();
            }
            catch (Exception ex)
            {
                LogTools.Trace(ex,LogTools.Level.WARNING);
            }
        }

        #region Event Listener

        /// <summary>
        /// Handles every received chunk. The sender is first registered in _clients, replacing any
        /// earlier TcpClient for the same address, just as in server_OnConnection.
        /// </summary>
        private void server_OnDataRecieve(object sender, TcpClient client, string donnees)
        {
            #region client list
            if (!_clients.ContainsKey(OutilsTools.GetAddressClient(client)))
            {
                _clients.Add(OutilsTools.GetAddressClient(client), client);
            }
            else
            {
                _clients[OutilsTools.GetAddressClient(client)] = client;
            }
            #endregion
            // One try block covers the whole loop. A malformed fragment, a missing command element
            // or a non-numeric command throws and is logged as ERROR, and the remaining fragments
            // of this chunk are not processed.
            try
            {
                // A chunk may hold several messages, and splitting on the closing tag removes that
                // tag, so it is appended back before parsing. Example:
                // <serverjudo>A</serverjudo><serverjudo>B</serverjudo> gives <serverjudo>A and
                // <serverjudo>B, each parsed as a full document. RemoveEmptyEntries drops the
                // empty string after the final closing tag.
                string[] donneesxml = donnees.Split(new string[] { "</serverjudo>" }, System.StringSplitOptions.RemoveEmptyEntries);

                // last holds the previous fragment with its closing tag restored. It starts empty,
                // so the first fragment is never skipped.
                string last = "";
                foreach (string donnee in donneesxml)
                {
                    // A fragment identical to the one just before it is skipped, so a message
                    // repeated back to back in one chunk is handled once. The same message
                    // separated by a different one is handled again.
                    if (last == donnee + "</serverjudo>")
                        continue;
                    last = donnee + "</serverjudo>";

                    // XDocument.Parse needs one well-formed document. A message split across two
                    // chunks leaves an unclosed start here, which throws into the catch below.
                    XDocument xdocument = XDocument.Parse(last);

                    // A document whose root is not serverjudo is ignored without any log.
                    if (xdocument.Element("serverjudo") != null)
                    {
                        // The handler calls below receive the whole serverjudo element, not just
                        // valeur.
                        var root = xdocument.Element("serverjudo");
                        var command = root.Element("command");
                        // The command text is an integer cast straight to ServerCommandEnum. A
                        // number with no matching case falls through the switch with no action.
                        ServerCommandEnum cmd = (ServerCommandEnum)int.Parse(command.Value);

                        switch (cmd)
                        {
                            #region connection
                            // Each CONNECTION_* request is answered by the handler that owns that
                            // kind of client, while arbitrage connections are answered by this
                            // class's EnvoieConnection.
                            case ServerCommandEnum.CONNECTION_PESEE:
                                {
                                    _traitement_pesee.EnvoieConnection(client);
                                }
                                break;
                            // Like the other empty cases, the reply commands ending in _RECEIVED
                            // or _UPDATE are accepted here with no action.
                            case ServerCommandEnum.CONNECTION_PESEE_RECEIVED:
                                {
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_CHRONOSIMPLE:
                                {
                                    _traitement_cs.EnvoieConnection(client);
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_CHRONOSIMPLE_RECEIVED:
                                {
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_COMMENTATEUR:
                                {
                                    _traitement_com.EnvoieConnection(client);
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_COMMENTATEUR_RECEIVED:
                                {
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_ARBITRAGE:
                                {
                                    // This resolves to the instance method at the bottom of this
                                    // class, since instance methods take precedence over extension
                                    // methods of the same signature.
                                    this.EnvoieConnection(client);
                                }
                                break;
                            case ServerCommandEnum.CONNECTION_ARBITRAGE_RECEIVED:
                                {
                                }
                                break;
                            #endregion

                            #region arbitrage
                            // List requests are answered only to the client that asked, through
                            // Envoie extension methods on this server. The arbitrage ones are
                            // defined in Communication.Arbitrage.
                            case ServerCommandEnum.LISTE_ARBITRAGE:
                                {
                                    // One request returns the arbitres, commissaires and delegue
                                    // lists together.
                                    this.EnvoieArbitrage(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_ARBITRAGE_RECEIVED:
                            case ServerCommandEnum.LISTE_ARBITRAGE_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_COMMISSAIRES:
                                {
                                    this.EnvoieCommissaires(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_COMMISSAIRES_RECEIVED:
                            case ServerCommandEnum.LISTE_COMMISSAIRES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_ARBITRES:
                                {
                                    this.EnvoieArbitres(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_ARBITRES_RECEIVED:
                            case ServerCommandEnum.LISTE_ARBITRES_UPDATE:
                                {
                                }
                                break;

                            // LISTE_COMMETATEUR is answered with the Delegue list.
                            case ServerCommandEnum.LISTE_COMMETATEUR:
                                {
                                    this.EnvoieDelegues(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_COMMETATEUR_RECEIVED:
                            case ServerCommandEnum.LISTE_COMMETATEUR_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region categorie
                            // The category, structure, logo, organisation, participant and phase
                            // lists follow the same pattern of one request and one reply, with the
                            // client as the only argument.
                            case ServerCommandEnum.LISTE_CATEGORIES:
                                {
                                    this.EnvoieCategories(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_CATEGORIES_RECEIVED:
                            case ServerCommandEnum.LISTE_CATEGORIES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_CATEPOIDS:
                                {
                                    this.EnvoieCatePoids(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_CATEPOIDS_RECEIVED:
                            case ServerCommandEnum.LISTE_CATEPOIDS_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_CEINTURES:
                                {
                                    this.EnvoieCeintures(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_CEINTURES_RECEIVED:
                            case ServerCommandEnum.LISTE_CEINTURES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_CATEAGE:
                                {
                                    this.EnvoieCateAge(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_CATEAGE_RECEIVED:
                            case ServerCommandEnum.LISTE_CATEAGE_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region structure
                            case ServerCommandEnum.LISTE_STRUCTURES:
                                {
                                    this.EnvoieStructures(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_STRUCTURES_RECEIVED:
                            case ServerCommandEnum.LISTE_STRUCTURES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_PAYS:
                                {
                                    this.EnvoiePays(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_PAYS_RECEIVED:
                            case ServerCommandEnum.LISTE_PAYS_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_LIGUES:
                                {
                                    this.EnvoieLigues(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_LIGUES_RECEIVED:
                            case ServerCommandEnum.LISTE_LIGUES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_SECTEURS:
                                {
                                    this.EnvoieSecteurs(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_SECTEURS_RECEIVED:
                            case ServerCommandEnum.LISTE_SECTEURS_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_COMITES:
                                {
                                    this.EnvoieComites(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_COMITES_RECEIVED:
                            // The update value here is spelled LISTE_COMMITES_UPDATE, unlike
                            // LISTE_COMITES and LISTE_COMITES_RECEIVED.
                            case ServerCommandEnum.LISTE_COMMITES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_CLUBS:
                                {
                                    this.EnvoieClubs(client);
                                }
                                break;

                            case ServerCommandEnum.LISTE_CLUBS_RECEIVED:
                            case ServerCommandEnum.LISTE_CLUBS_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region logos
                            case ServerCommandEnum.LISTE_LOGOS:
                                {
                                    this.EnvoieLogos(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_LOGOS_RECEIVED:
                            case ServerCommandEnum.LISTE_LOGOS_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region organisation
                            case ServerCommandEnum.LISTE_ORGANISATION:
                                {
                                    this.EnvoieOrganisation(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_ORGANISATION_RECEIVED:
                            case ServerCommandEnum.LISTE_ORGANISATION_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_COMPETITIONS:
                                {
                                    this.EnvoieCompetitions(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_COMPETITIONS_RECEIVED:
                            case ServerCommandEnum.LISTE_COMPETITIONS_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_EPREUVES:
                                {
                                    this.EnvoieEpreuves(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_EPREUVES_RECEIVED:
                            case ServerCommandEnum.LISTE_EPREUVES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_TAPIS:
                                {
                                    this.EnvoieTapis(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_TAPIS_RECEIVED:
                            case ServerCommandEnum.LISTE_TAPIS_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region participants
                            case ServerCommandEnum.LISTE_EQUIPES:
                                {
                                    this.EnvoieEquipes(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_EQUIPES_RECEIVED:
                            case ServerCommandEnum.LISTE_EQUIPES_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_JUDOKAS:
                                {
                                    this.EnvoieJudokas(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_JUDOKAS_RECEIVED:
                            case ServerCommandEnum.LISTE_JUDOKAS_UPDATE:
                                {
                                }
                                break;

                            case ServerCommandEnum.LISTE_LICENCIES:
                                {
                                    this.EnvoieLicencies(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_LICENCIES_RECEIVED:
                            case ServerCommandEnum.LISTE_LICENCIES_UPDATE:
                                {
                                }
                                break;
                            #endregion

                            #region deroulement
                            case ServerCommandEnum.LISTE_PHASES:
                                {
                                    this.EnvoiePhases(client);
                                }
                                break;
                            case ServerCommandEnum.LISTE_PHASES_RECEIVED:
                            case ServerCommandEnum.LISTE_PHASES_UPDATE:
                                {
                                }
                                break;

                            // Besides the client, EnvoieCombats receives what
                            // TraitementCS.GetTapis returns for this client's address, the same
                            // address key used in _clients.
                            case ServerCommandEnum.LISTE_COMBATS:
                                {
                                    this.EnvoieCombats(client, _traitement_cs.GetTapis(OutilsTools.GetAddressClient(client)));
                                }
                                break;
                            // LISTE_COMBATS_DETAILS shares this empty case with the combats reply
                            // commands.
                            case ServerCommandEnum.LISTE_COMBATS_RECEIVED:
                            case ServerCommandEnum.LISTE_COMBATS_UPDATE:
                            case ServerCommandEnum.LISTE_COMBATS_DETAILS:
                                {
                                }
                                break;
                            #endregion

                            #region other
                            // Inscription, combat and rencontre messages each go to two handler
                            // calls in a fixed order. The Received call comes first and is given
                            // the client and the root element. The Save call follows and is given
                            // the root only.
                            case ServerCommandEnum.INSCRIPTION:
                                {
                                    _traitement_pesee.InscriptionReceived(client, root);
                                    _traitement_pesee.SaveResultatInscription(root);
                                }
                                break;
                            case ServerCommandEnum.INSCRIPTION_RECEIVED:
                                {
                                }
                                break;
                            case ServerCommandEnum.COMBAT_DECISIF:
                                {
                                    _traitement_cs.CombatReceived(client, root);
                                    _traitement_cs.SaveResultatCombats(root);
                                }
                                break;
                            case ServerCommandEnum.COMBAT_DECISIF_RECEIVED:
                                {
                                }
                                break;
                            case ServerCommandEnum.RENCONTRE_DECISIVE:
                                {
                                    _traitement_cs.RencontreReceived(client, root);
                                    _traitement_cs.SaveResultatRencontres(root);
                                }
                                break;
                            // A delete goes through a single call with the client and root, with
                            // no separate save step.
                            case ServerCommandEnum.RENCONTRE_DECISVE_DELETE:
                                {
                                    _traitement_cs.deleteRencontreDecisif(client, root);
                                }
                                break;
                            case ServerCommandEnum.RENCONTRE_DECISIVE_RECEIVED:
                                {
                                }
                                break;

                            // TAPIS is passed to TraitementCS.SaveTapis with both the client and
                            // the root, and this class sends no reply of its own.
                            case ServerCommandEnum.TAPIS:
                                {
                                    _traitement_cs.SaveTapis(client, root);
                                }
                                break;
                            case ServerCommandEnum.TAPIS_RECEIVED:
                                {
                                }
                                break;

                            case ServerCommandEnum.UPDATE_RENCONTREDECISIVE_COLOR:
                                {
                                }
                                break;

                            // UPDATE_CATEGORIEPOIDS_SORT goes to
                            // TraitementCS.saveCategoriePoidsTireeAuSort with the client and root
                            // element, without a paired Received call.
                            case ServerCommandEnum.UPDATE_CATEGORIEPOIDS_SORT:
                                {
                                    _traitement_cs.saveCategoriePoidsTireeAuSort(client, root);
                                }
                                break;
                                #endregion
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged at ERROR and swallowed, so no exception leaves this handler.
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// Registers the client under its address as soon as it connects, so GetClient can resolve
        /// that address before the client sends anything.
        /// </summary>
        private void server_OnConnection(object sender, TcpClient client)
        {
            #region client list
            if (!_clients.ContainsKey(OutilsTools.GetAddressClient(client)))
            {
                _clients.Add(OutilsTools.GetAddressClient(client), client);
            }
            else
            {
                _clients[OutilsTools.GetAddressClient(client)] = client;
            }
            #endregion
        }

        /// <summary>
        /// Each handler is told of the disconnect before the address leaves _clients. If one of
        /// them throws, the later calls and the removal are skipped and the error is only logged.
        /// </summary>
        private void server_OnEndConnection(object sender, TcpClient client)
        {
            try
            {
                this._traitement_cs.EndConnection(client);
                this._traitement_pesee.EndConnection(client);
                this._traitement_com.EndConnection(client);
                if (_clients.ContainsKey((OutilsTools.GetAddressClient(client))))
                {
                    _clients.Remove(OutilsTools.GetAddressClient(client));
                }
            }
            catch (Exception ex)
            {
                LogTools.Log(ex, LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// Sent-data notifications are subscribed but take no action.
        /// </summary>
        private void server_OnDataSent(object sender, TcpClient client)
        {
        }
        #endregion

        #region read information
        /// <summary>
        /// Reply to CONNECTION_ARBITRAGE. The valeur element carries this machine's name and user
        /// name as attributes. It also holds a competition element with the title and the IpAddress
        /// and Port of DialogControleur.DC.Site.MiniSite.ServerHTTP, all read at call time.
        /// </summary>
        public void EnvoieConnection(TcpClient client)
        {
            XDocument doc = Communication.Common.CreateDocument(ServerCommandEnum.CONNECTION_ARBITRAGE_RECEIVED);
            var valeur = doc.Element("serverjudo").Element("valeur");

            // Environment.MachineName and UserName describe the computer and account running this
            // server, not the client.
            valeur.Add(new XAttribute("machine", Environment.MachineName));
            valeur.Add(new XAttribute("username", Environment.UserName));

            // The competition element is attached to valeur before it is filled. Since XElement
            // holds it by reference, the later additions still appear in the output.
            var xcompetition = new XElement("competition");
            valeur.Add(xcompetition);
            xcompetition.Add(new XElement("titre", DialogControleur.DC.competition.nom));

            // SetAttributeValue adds or replaces the attribute and removes it when the value is
            // null, so a null IpAddress leaves no addresssite attribute.
            xcompetition.SetAttributeValue("addresssite", DialogControleur.DC.Site.MiniSite.ServerHTTP.IpAddress);
            xcompetition.SetAttributeValue("portsite", DialogControleur.DC.Site.MiniSite.ServerHTTP.Port);

            string response = doc.ToString(SaveOptions.None);



            // Written only to the client that asked, and other clients are not told of this
            // connection.
            this.Server.Write(client, response);
        }
        #endregion
    }
}
