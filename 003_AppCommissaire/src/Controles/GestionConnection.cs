/*
 * Keeps one judo-server client alive and starts its data download. Assigning Client subscribes the
 * GestionEvent handlers and this class's own test and arbitrage handlers. It then resends results
 * whose flag in DialogControleur.DC is still false and asks for the arbitrage and CS connections.
 * A one-second DispatcherTimer runs a probe cycle on _isconnected and _reference: a quiet link
 * gets a connection test, an answer re-arms it, and an unanswered probe stops the client and sets
 * Client to null. That null goes back through the same setter, and its setClient call then returns
 * at once.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using JudoClient;
using JudoClient.Communication;

using Tools.Outils;

namespace AppCommissaire.Controles
{
    public class GestionConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Threshold in seconds, used twice by the tick: the quiet time before a probe, and the
        /// wait for its answer before the client is dropped. The timer fires about once a second,
        /// so each delay ends on the first tick past 15 s.
        /// </summary>
        private const int TEST_CONNECT = 15;    // 15 secondes

        public string IpAdress { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// Adresse et port du mini-site, donnés par la réponse du serveur à la connexion d'arbitrage
        /// </summary>
        public string AdresseSite { get; set; }

        /// <summary>
        /// Port of the mini-site, read from the portsite attribute of the arbitrage answer, with 0
        /// passed to LectureInt as the fallback.
        /// </summary>
        public int PortSite { get; set; }

        /// <summary>
        /// Current connection. While it is null, every timer tick returns at once.
        /// </summary>
        private ClientJudo _client = null;
        /// <summary>
        /// True after a client is assigned or a test answer arrives, and false while a probe waits
        /// for its answer. The tick reads it to choose between probing and dropping.
        /// </summary>
        private bool _isconnected = false;
        private DispatcherTimer _timer = null;
        /// <summary>
        /// Start of the current wait: the last test answer, the last probe sent, or the last tick
        /// seen while a modal window was open.
        /// </summary>
        private DateTime _reference = DateTime.Now;

        public GestionConnection()
        {
            // DispatcherTimer raises Tick on the dispatcher of the thread that builds this object,
            // so the probe and the drop run there. It starts here and keeps ticking while Client
            // is null.
            _timer = new DispatcherTimer();
            _timer.Tick += dispatcherTimer0_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 1, 0);  // 1 seconde
            _timer.Start();
        }

        public ClientJudo Client
        {
            get { return _client; }
            // Any assignment, null included, marks the link as connected and raises
            // PropertyChanged before setClient runs. _reference is left as it was, so a client
            // assigned more than 15 s after the last reset is probed on the very next tick.
            set
            {
                this._client = value;
                _isconnected = true;
                OnPropertyChanged("Client");
                this.setClient();
            }
        }

        /// <summary>
        /// The flag is cleared and the clock restarted before the request goes out. An answer
        /// handled by clientjudo_OnDemandeConnectionTest therefore cannot be overwritten by this
        /// false.
        /// </summary>
        public void TesteConnection()
        {
            _isconnected = false;
            _reference = DateTime.Now;
            JudoClient.Communication.Connexion.DemandConnectionTest(_client);
        }

        /// <summary>
        /// Subscribes to every server message and resends any result still flagged false. It then
        /// asks for the mini-site's address and for the connection that starts the download chain:
        /// structures, categories, logos, organisation, mat choice, competitors, phases, bouts.
        /// </summary>
        private void setClient()
        {
            // Setting Client to null, on a drop or an end of connection, also reaches here. In
            // that case nothing is subscribed or sent.
            if (_client == null)
                return;

            _client.OnEndConnection += GestionEvent.client_OnEndConnection;
            _client.TraitementConnexion.OnAcceptConnectionCS += GestionEvent.clientjudo_OnAcceptConnectionCS;
            _client.TraitementStructure.OnListeStructures += GestionEvent.client_OnListeStructures;
            _client.TraitementStructure.OnUpdateStructures += GestionEvent.client_OnUpdateStructures;
            _client.TraitementCategories.OnListeCategories += GestionEvent.client_OnListeCategories;
            _client.TraitementCategories.OnUpdateCategories += GestionEvent.client_OnUpdateCategories;
            _client.TraitementLogos.OnListeLogos += GestionEvent.client_OnListeLogos;
            _client.TraitementLogos.OnUpdateLogos += GestionEvent.client_OnUpdateLogos;
            _client.TraitementOrganisation.OnListeOrganisation += GestionEvent.client_OnListeOrganisation;
            _client.TraitementOrganisation.OnUpdateOrganisation += GestionEvent.client_OnUpdateOrganisation;
            _client.TraitementParticipants.OnListeEquipes += GestionEvent.client_OnListeEquipes;
            _client.TraitementParticipants.OnUpdateEquipes += GestionEvent.client_OnUpdateEquipes;
            _client.TraitementParticipants.OnListeJudokas += GestionEvent.client_OnListeJudokas;
            _client.TraitementParticipants.OnUpdateJudokas += GestionEvent.client_OnUpdateJudokas;
            _client.TraitementDeroulement.OnListePhases += GestionEvent.client_OnListePhases;
            _client.TraitementDeroulement.OnUpdatePhases += GestionEvent.client_OnUpdatePhases;
            _client.TraitementDeroulement.OnListeCombats += GestionEvent.client_OnListeCombats;
            _client.TraitementDeroulement.OnUpdateCombats += GestionEvent.client_OnUpdateCombats;
            _client.TraitementDeroulement.OnUpdateTapisCombats += GestionEvent.client_OnUpdateTapisCombats;
            _client.TraitementDeroulement.OnCombatReceived += GestionEvent.client_OnCombatReceived;
            _client.TraitementDeroulement.OnRencontreReceived += GestionEvent.client_OnRencontreReceived;
            _client.TraitementConnexion.OnAcceptConnectionTest += clientjudo_OnDemandeConnectionTest;
            _client.TraitementConnexion.OnAcceptConnectionArbitrage += clientjudo_OnAcceptConnectionArbitrage;

            // envoi des résultats des rencontres non encore transmis
            if (DialogControleur.DC.ResultsRencontres.Values.Contains(false))
            {
                // Parallel lists: the XML to send and the keys it came from, so that only these
                // keys are marked after the send.
                var element = new System.Collections.Generic.List<System.Xml.Linq.XElement>();
                var envoyes = new System.Collections.Generic.List<object>();
                // Snapshot taken under the dictionary's SyncRoot. The send happens after this lock
                // is released.
                using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ResultsRencontres).SyncRoot))
                {
                    var rencs = DialogControleur.DC.ResultsRencontres.Keys.ToList();
                    foreach (var r in rencs)
                    {
                        if (!DialogControleur.DC.ResultsRencontres[r])
                        {
                            element.Add(r.ToXml());
                            envoyes.Add(r);
                        }
                    }
                }

                try
                {
                    // If the send throws, the catch below logs it and no flag changes. These
                    // results stay false and are sent again the next time a client is assigned.
                    JudoClient.Communication.Deroulement.SendResultsRencontres(_client, element);

                    using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ResultsRencontres).SyncRoot))
                    {
                        // Marks only keys that were in this batch and are still false. A result
                        // added after the snapshot stays false for the next send. One already
                        // acknowledged through GestionEvent.client_OnRencontreReceived is left as
                        // it is.
                        var rencs = DialogControleur.DC.ResultsRencontres.Where(o => o.Value == false && envoyes.Contains(o.Key)).Select(o => o.Key).ToList();
                        foreach (var r in rencs)
                        {
                            DialogControleur.DC.ResultsRencontres[r] = true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    LogTools.Log(exp, global::Tools.Outils.LogTools.Level.ERROR);
                }
            }

            // envoi des résultats des combats non encore transmis
            if (DialogControleur.DC.ResultsCombats.Values.Contains(false))
            {
                var element = new System.Collections.Generic.List<System.Xml.Linq.XElement>();
                var envoyes = new System.Collections.Generic.List<object>();
                using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ResultsCombats).SyncRoot))
                {
                    // The Feuilles lock is taken inside the ResultsCombats lock while each combat
                    // is serialised with ServerData. Code that takes both locks should nest them
                    // in this same order.
                    using (TimedLock l1 = TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ServerData.Deroulement.Feuilles).SyncRoot))
                    {
                        var combats = DialogControleur.DC.ResultsCombats.Keys.ToList();
                        foreach (var combat in combats)
                        {
                            if (!DialogControleur.DC.ResultsCombats[combat])
                            {
                                element.Add(combat.ToXml(DialogControleur.DC.ServerData));
                                envoyes.Add(combat);
                            }
                        }
                    }
                }

                try
                {
                    JudoClient.Communication.Deroulement.SendResultsCombats(_client, element);

                    using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.ResultsCombats).SyncRoot))
                    {
                        // Same rule as for the rencontres: only sent combats still flagged false
                        // become true. Acknowledgements arrive through
                        // GestionEvent.client_OnCombatReceived.
                        var combats = DialogControleur.DC.ResultsCombats.Where(o => o.Value == false && envoyes.Contains(o.Key)).Select(o => o.Key).ToList();
                        foreach (var combat in combats)
                        {
                            DialogControleur.DC.ResultsCombats[combat] = true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    LogTools.Log(exp, global::Tools.Outils.LogTools.Level.ERROR);
                }
            }

            // The arbitrage answer fills AdresseSite and PortSite. The CS acceptance, handled by
            // GestionEvent.clientjudo_OnAcceptConnectionCS, starts the download chain. The
            // progress message shown between the two requests is switched off with MI_In(false,
            // ...) at the end of that chain, in ReadCombats.
            JudoClient.Communication.Connexion.DemandConnectionArbitrage(_client);
            DialogControleur.DC.MI_In(true, "Initialisation des données (clubs) ...");
            JudoClient.Communication.Connexion.DemandConnectionCS(_client);
        }

        private void clientjudo_OnDemandeConnectionTest(object sender, System.Xml.Linq.XElement doc)
        {
            // Answer to a probe: the link counts as alive, and the 15 s quiet period starts again
            // from now.
            _isconnected = true;
            _reference = DateTime.Now;
        }

        private void clientjudo_OnAcceptConnectionArbitrage(object sender, System.Xml.Linq.XElement doc)
        {
            // Requires a competition child in the answer. If it is missing, Element returns null
            // and the Attribute call throws.
            AdresseSite = XMLTools.LectureString(doc.Element("competition").Attribute("addresssite"));
            PortSite = XMLTools.LectureInt(doc.Element("competition").Attribute("portsite"), 0);
        }

        /// <summary>
        /// Example with TEST_CONNECT = 15: the last answer comes at 0 s and the probe goes out on
        /// the first tick past 15 s. With no answer, the client is stopped on the first tick more
        /// than 15 s after the probe. The comparisons are strictly greater. While a modal window is
        /// open, nothing is probed or dropped.
        /// </summary>
        private void dispatcherTimer0_Tick(object sender, EventArgs e)
        {
            if (_client == null)
                return;
            // Une fenêtre modale (le choix du tapis) retient le fil de lecture dans son traitement :
            // le lien attend l'utilisateur, le délai ne court qu'à sa fermeture
            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                _reference = DateTime.Now;
                return;
            }

            DateTime dt = DateTime.Now;
            if (_isconnected && (dt - _reference).TotalSeconds > TEST_CONNECT)
            {
                // on teste la connection
                this.TesteConnection();
            }
            else if (!_isconnected && (dt - _reference).TotalSeconds > TEST_CONNECT)
            {
                // la connection n'a pas réagi au test, on ferme la connection
                Client.Client.Stop();
                // Goes through the setter, which raises PropertyChanged for Client; setClient then
                // returns early.
                Client = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
