/*
 * Keeps one server client connection alive and checks the link for the weighing application.
 * Assigning a client starts a 10-second timer and resends registrations that were not yet
 * acknowledged. It also wires the client's events to the GestionEvent handlers and asks the server
 * for a weighing connection, which starts the data download chain. On each tick, a live link older
 * than 15 seconds gets a new test request. A link still unanswered 15 seconds after a test is
 * stopped and the client is cleared. A test reply resets both the flag and the reference time.
 */
using System;
using System.Linq;
using JudoClient;
using System.Xml.Linq;
using Tools.Outils;
using System.Windows.Threading;
using Tools.Enum;
using JudoClient.Communication;
using KernelImpl.Noyau.Structures;
using KernelImpl.Noyau.Participants;
using AppPesee.Tools;
using System.Windows.Controls;
using AppPesee.IHM;
using AppPesee.IHM.Commissaire;
using System.ComponentModel;
using System.Windows;

namespace AppPesee.Controles
{
    public class GestionConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Seconds allowed since the last test or reply before acting, checked on a 10-second tick.
        /// Trace: a test is sent at T and no reply comes; the tick at T+10 sees 10 s and waits, and
        /// the tick at T+20 sees 20 s, which is over 15, so the link is dropped.
        /// </summary>
        private const int TEST_CONNECT = 15;
        private ClientJudo _client = null;
        /// <summary>
        /// True once a client is set or a test reply arrives, and cleared when a test is sent. A
        /// false value at a tick therefore means the last test has had no reply.
        /// </summary>
        private bool _isconnected = false;
        private DispatcherTimer _timer = null;
        /// <summary>
        /// Time of the last test sent or reply received. The Client setter does not reset it, so
        /// the first tick after a client is set may send a test at once if more than 15 seconds
        /// have already passed.
        /// </summary>
        private DateTime _reference = DateTime.Now;

        public GestionConnection()
        {
            // A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
            // ticks and the Client changes they make run on that thread.
            _timer = new DispatcherTimer();
            _timer.Tick += dispatcherTimer0_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 10, 0);
        }

        public ClientJudo Client
        {
            get
            {
                return _client;
            }
            set
            {
                _client = value;
                // A null value leaves the timer running and the flag unchanged, and ticks simply
                // return while no client is set. A new client is taken as connected without a
                // first test.
                if (_client != null)
                {
                    _isconnected = true;
                    // Le test du lien tourne dès qu'il y a un client
                    _timer.Start();
                    setClient();
                }
                OnPropertyChanged("Client");
            }
        }

        public void TesteConnection()
        {
            // The flag is cleared before the request. Unless clientjudo_OnDemandeConnectionTest
            // answers within the limit, a later tick drops the link.
            _isconnected = false;
            _reference = DateTime.Now;
            Connexion.DemandConnectionTest(_client);
        }

        /// <summary>
        /// Relies on _client being non-null; it is only called from the setter right after a
        /// non-null assignment.
        /// </summary>
        private void setClient()
        {
            // Si il y a des inscriptions en attente d'envoi
            if (DialogControleur.DC.results.Count > 0)
            {
                // Each result not yet flagged transmis is sent as its own document.
                // GestionEvent.client_OnInscriptionReceived sets the flag when the server
                // acknowledges the judoka id, so unacknowledged results are sent again for every
                // new client.
                for (int i = 0; i < DialogControleur.DC.results.Count; i++)
                {
                    SaveInscription result = DialogControleur.DC.results.ElementAt(i);
                    if (!result.transmis)
                    {
                        // The club (with its comité and ligue) and team go with the competitor
                        // when found. Either may be missing.
                        Club clb = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == result.judoka.club);
                        Equipe eq = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == result.judoka.equipe);

                        XElement docs = new System.Xml.Linq.XElement("valeur");
                        XElement judoka = result.judoka.ToXml(DialogControleur.DC.ServerData);
                        // The competition remote id is stamped on the judoka and on ej only when a
                        // competition is loaded.
                        if(DialogControleur.DC.ServerData.competition != null) judoka.SetAttributeValue("competitionRemoteId", DialogControleur.DC.ServerData.competition.remoteId);
                        docs.Add(judoka);
                        XElement ej = result.ej.ToXml();
                        if (DialogControleur.DC.ServerData.competition != null) ej.SetAttributeValue("competitionRemoteId", DialogControleur.DC.ServerData.competition.remoteId);
                        docs.Add(ej);
                        if (clb != null)
                        {
                            docs.Add(clb.ToXml());
                            // The comité is matched on the club's comité id and its ligue
                            // together.
                            Comite comite = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == clb.comite && o.ligue == clb.ligue);
                            if (comite != null)
                                docs.Add(comite.ToXml());
                            Ligue ligue = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == clb.ligue);
                            if (ligue != null)
                                docs.Add(ligue.ToXml());
                        }
                        // Only a team with a negative id goes with the competitor; teams with
                        // other ids are left out.
                        if (eq != null && eq.id < 0)
                        {
                            docs.Add(eq.ToXml());
                        }
                        JudoClient.Communication.Organisation.SendResultInscrition(_client, docs);
                    }
                }
            }

            // Each update event shares the handler of the matching list event, so an update
            // repeats the same parsing and follow-up requests.
            _client.OnEndConnection += GestionEvent.client_OnEndConnection;
            _client.TraitementConnexion.OnAcceptConnectionPesee += GestionEvent.clientjudo_OnAcceptConnectionPesee;
            _client.TraitementStructure.OnListeStructures += GestionEvent.client_OnListeStructures;
            _client.TraitementStructure.OnUpdateStructures += GestionEvent.client_OnListeStructures;
            _client.TraitementCategories.OnListeCategories += GestionEvent.client_OnListeCategories;
            _client.TraitementCategories.OnUpdateCategories += GestionEvent.client_OnListeCategories;
            _client.TraitementOrganisation.OnListeOrganisation += GestionEvent.client_OnListeOrganisation;
            _client.TraitementOrganisation.OnUpdateOrganisation += GestionEvent.client_OnListeOrganisation;
            _client.TraitementParticipants.OnListeEquipes += GestionEvent.client_OnListeEquipes;
            _client.TraitementParticipants.OnUpdateEquipes += GestionEvent.client_OnListeEquipes;
            _client.TraitementParticipants.OnListeJudokas += GestionEvent.client_OnListeJudokas;
            _client.TraitementParticipants.OnUpdateJudokas += GestionEvent.client_OnListeJudokas;
            _client.TraitementParticipants.OnListeLicencies += GestionEvent.client_OnListeLicencies;
            _client.TraitementParticipants.OnInscriptionReceived += GestionEvent.client_OnInscriptionReceived;
            // Test replies go to this instance rather than to GestionEvent because they set this
            // object's link state.
            _client.TraitementConnexion.OnAcceptConnectionTest += clientjudo_OnDemandeConnectionTest;
            // On demande la synchronisation des structures
            DialogControleur.CS.RadBusyIndicator1.IsIndeterminate = true;
            DialogControleur.CS.RadBusyIndicator1.IsBusy = true;
            DialogControleur.CS.RadBusyIndicator1.BusyContent = "Initialisation des données (clubs) ...";
            // Acceptance reaches GestionEvent.clientjudo_OnAcceptConnectionPesee, which starts the
            // chain: structures, categories, licenciés, organisation, then participants. Each step
            // is requested by the handler of the step before it.
            Connexion.DemandConnectionPesee(_client);
        }

        private void clientjudo_OnDemandeConnectionTest(object sender, XElement doc)
        {
            _isconnected = true;
            _reference = DateTime.Now;
        }

        private void dispatcherTimer0_Tick(Object sender, EventArgs e)
        {
            if (_client == null)
                return;
            DateTime now = DateTime.Now;
            // Connected and more than 15 seconds since the last test or reply: send a new test.
            if (_isconnected && (now - _reference).TotalSeconds > TEST_CONNECT)
            {
                TesteConnection();
            }
            else if (!_isconnected && (now - _reference).TotalSeconds > TEST_CONNECT)
            {
                // Still no reply more than 15 seconds after the test: stop the transport and clear
                // Client, which raises PropertyChanged for Client.
                Client.Client.Stop();
                Client = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
