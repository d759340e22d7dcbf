/*
 * Queues commands that push data updates to the server's clients and sends each one from a
 * background task. AddWork records a command, an optional mat number and an optional combat list
 * under a mutex, then sets the event. The worker started in the constructor wakes on that event
 * and removes items in arrival order. Before starting Send for each item on OutilsTools.Factory,
 * it calls WaitableIncrement on the BlockingCounter. Send maps the command to a static method of
 * AppGestion.Server.Communication, passing the Server held by DialogControleur.DC.GestionClients,
 * and calls WaitableDecrement when it ends.
 */
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.Controles
{
    public class GestionClients
    {
        /// <summary>
        /// Count given to the BlockingCounter that paces Send tasks: the worker calls
        /// WaitableIncrement before starting each one, and Send calls WaitableDecrement in its
        /// finally block.
        /// </summary>
        private static int NB_TASK = 8;

        public Server.ServerJudo Server
        {
            get { return _server; }
            // Assigning a server also subscribes DialogControleur.DC's handlers to its
            // TraitementPesee.OnInscription and TraitementCS.OnResultUpdate events, so those
            // events reach the controller from then on.
            set
            {
                _server = value;

                _server.TraitementPesee.OnInscription += new Server.Communication.TraitementPesee.OnInscriptionHandler(DialogControleur.DC.server_OnInscription);
                _server.TraitementCS.OnResultUpdate += new Server.Communication.TraitementCS.OnResultUpdateHandler(DialogControleur.DC.server_OnCombatTermine);
            }
        }
        /// <summary>
        /// Null until assigned. While the application's GestionClients has no server, AddWork
        /// discards every command.
        /// </summary>
        protected Server.ServerJudo _server = null;

        /// <summary>
        /// Runs Envoie_Work for as long as this object lives. Cancellation is only checked between
        /// drains of the queue, not while a drain is in progress.
        /// </summary>
        private BackgroundWorker _envoieWorker = new BackgroundWorker();

        /// <summary>
        /// Verrou
        /// </summary>
        readonly System.Threading.Mutex _lock_list_modif = new System.Threading.Mutex();

        /// <summary>
        /// Contrôle du nombre de taches simultanées
        /// </summary>
        readonly BlockingCounter _semaphore = new BlockingCounter(NB_TASK);

        /// <summary>
        /// AddWork sets this when it queues an item. The worker resets it only while the queue is
        /// empty, and blocks on it between drains.
        /// </summary>
        public System.Threading.ManualResetEvent _modif_event = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// One queued command. commande selects the Send branch; tapis is read only by the combat
        /// and mat-combat branches, and combats only by the combat branches.
        /// </summary>
        public class EnvoieStruct
        {
            public ServerCommandEnum commande { get; set; }

            public int? tapis { get; set; } = null;

            public IList<Combat> combats { get; set; } = null;
        }

        /// <summary>
        /// Modifications à faire
        /// </summary>
        private List<EnvoieStruct> _list_modif = new List<EnvoieStruct>();

        /// <summary>
        /// Classe de gestion du travail à faire
        /// </summary>
        public GestionClients()
        {
            _envoieWorker.WorkerReportsProgress = false;
            _envoieWorker.WorkerSupportsCancellation = true;
            _envoieWorker.DoWork += new DoWorkEventHandler(Envoie_Work);
            // The worker starts at construction, but AddWork still drops commands until a server
            // has been set.
            _envoieWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Ajout d'un travail
        /// </summary>
        public void AddWork(ServerCommandEnum commande, int? tapis, IList<Combat> combats)
        {
            // Tests the server on the application-wide DialogControleur.DC instance, not this
            // object's field, and returns silently when it is null; a dropped command is never
            // replayed.
            if (DialogControleur.DC.GestionClients.Server == null) return;

            // Ajout dans la liste
            _lock_list_modif.WaitOne();
            {
                // Ajout dans la liste
                EnvoieStruct envoieStruct = new EnvoieStruct()
                {
                    commande = commande,
                    tapis = tapis,
                    combats = combats,
                };
                // There is no duplicate check here, so three UpdateClubs calls made before the
                // worker drains the queue give three separate sends.
                _list_modif.Add(envoieStruct);

                // The event is set while the mutex is still held, and the worker's reset is also
                // done under the mutex, so that reset cannot clear the signal for this item.
                _modif_event.Set();
            }
            _lock_list_modif.ReleaseMutex();
        }


        /// <summary>
        /// Travail à effectué
        /// </summary>
        private void Envoie_Work(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // Drains the queue front to back. Each pass calls WaitableIncrement before
                // removing an item, so the worker may block here while earlier Send tasks are
                // still running.
                while (_list_modif.Count > 0)
                {
                    // Nb taches
                    _semaphore.WaitableIncrement(-1);

                    // Modification du _liste_message
                    _lock_list_modif.WaitOne();
                    // Index 0 is the oldest entry, so commands are dispatched in the order AddWork
                    // received them, although the started tasks may finish in any order.
                    EnvoieStruct envoie = _list_modif.ElementAt(0);
                    _list_modif.RemoveAt(0);
                    _lock_list_modif.ReleaseMutex();

                    // The item is held in a local copied before the lambda, so each task sends its
                    // own command.
                    OutilsTools.Factory.StartNew(() => Send(envoie));
                }

                // Cancellation ends the method only after the current drain, so items already
                // removed have all had their tasks started.
                if (worker.CancellationPending) return;

                // Reset under the lock only when the queue is still empty, then wait, so an item
                // added after the inner loop's last Count check keeps the event set.
                _lock_list_modif.WaitOne();
                if (_list_modif.Count == 0) _modif_event.Reset();
                _lock_list_modif.ReleaseMutex();
                _modif_event.WaitOne();
                // Pausing after the wake lets further AddWork calls made within 300 ms join the
                // same drain.
                Thread.Sleep(300);
            }
        }


        /// <summary>
        /// Each of these wrappers queues one command with no mat or combat data; Send turns it into
        /// the matching Communication call.
        /// </summary>
        public void UpdateArbitrage()
        {
            AddWork(ServerCommandEnum.UPDATE_ARBITRAGE, null, null);
        }
        public void UpdateCommissaires()
        {
            AddWork(ServerCommandEnum.UPDATE_COMMISSAIRES, null, null);
        }
        public void UpdateArbitres()
        {
            AddWork(ServerCommandEnum.UPDATE_ARBITRES, null, null);
        }
        public void UpdateDelegues()
        {
            AddWork(ServerCommandEnum.UPDATE_DELEGUES, null, null);
        }
        public void UpdateCategories()
        {
            AddWork(ServerCommandEnum.UPDATE_CATEGORIES, null, null);
        }

        public void UpdateCatePoids()
        {
            AddWork(ServerCommandEnum.UPDATE_CATEGORIES_POIDS, null, null);
        }

        public void UpdateGrade()
        {
            AddWork(ServerCommandEnum.UPDATE_GRADES, null, null);
        }

        public void UpdateCateAge()
        {
            AddWork(ServerCommandEnum.UPDATE_CATEGORIES_AGES, null, null);
        }

        public void UpdateStructures()
        {
            AddWork(ServerCommandEnum.UPDATE_STRUCTURES, null, null);
        }
        public void UpdatePays()
        {
            AddWork(ServerCommandEnum.UPDATE_PAYS, null, null);
        }
        public void UpdateLigues()
        {
            AddWork(ServerCommandEnum.UPDATE_LIGUES, null, null);
        }
        public void UpdateComites()
        {
            AddWork(ServerCommandEnum.UPDATE_COMITES, null, null);
        }
        public void UpdateClubs()
        {
            AddWork(ServerCommandEnum.UPDATE_CLUBS, null, null);
        }
        public void UpdateLogos()
        {
            AddWork(ServerCommandEnum.UPDATE_LOGOS, null, null);
        }

        public void UpdateOrganisation()
        {
            AddWork(ServerCommandEnum.UPDATE_ORGANISATION, null, null);
        }
        public void UpdateCompetitions()
        {
            AddWork(ServerCommandEnum.UPDATE_COMPETITION, null, null);
        }
        public void UpdateEpreuves()
        {
            AddWork(ServerCommandEnum.UPDATE_EPREUVE, null, null);
        }

        /// <summary>
        /// Not the same as UpdateTapis(int?) below: this queues UPDATE_TAPIS, which Send routes to
        /// Organisation.UpdateTapis with the server only.
        /// </summary>
        public void UpdateTapis()
        {
            AddWork(ServerCommandEnum.UPDATE_TAPIS, null, null);
        }


        public void UpdateEquipes()
        {
            AddWork(ServerCommandEnum.UPDATE_EQUIPES, null, null);
        }
        public void UpdateJudokas()
        {
            AddWork(ServerCommandEnum.UPDATE_JUDOKAS, null, null);
        }

        public void UpdatePhases()
        {
            AddWork(ServerCommandEnum.UPDATE_PHASES, null, null);
        }

        /// <summary>
        /// Queues UPDATE_TAPIS_COMBATS for one mat. A null tapis is queued as is and handed
        /// unchanged to Deroulement.UpdateTapisCombats.
        /// </summary>
        public void UpdateTapis(int? tapis)
        {
            AddWork(ServerCommandEnum.UPDATE_TAPIS_COMBATS, tapis, null);
        }
        /// <summary>
        /// The combat list is stored by reference in the queue, so Send uses the list's contents as
        /// they are when the task runs, not when this call was made.
        /// </summary>
        public void UpdateCombat(int? tapis, IList<Combat> combats)
        {
            AddWork(ServerCommandEnum.UPDATE_COMBATS, tapis, combats);
        }


        #region Travail à effectuer

        /// <summary>
        /// Runs on a factory task. A command with no case in the switch sends nothing, but the
        /// finally block still calls WaitableDecrement.
        /// </summary>
        private void Send(EnvoieStruct genere)
        {
            try
            {
                switch (genere.commande)
                {
                    // Arbitrage
                    case ServerCommandEnum.UPDATE_ARBITRAGE:
                        AppGestion.Server.Communication.Arbitrage.UpdateArbitrage(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_COMMISSAIRES:
                        AppGestion.Server.Communication.Arbitrage.UpdateCommissaires(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_ARBITRES:
                        AppGestion.Server.Communication.Arbitrage.UpdateArbitres(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_DELEGUES:
                        AppGestion.Server.Communication.Arbitrage.UpdateDelegues(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Categories
                    case ServerCommandEnum.UPDATE_CATEGORIES:
                        AppGestion.Server.Communication.Categories.UpdateCategories(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_CATEGORIES_POIDS:
                        AppGestion.Server.Communication.Categories.UpdateCatePoids(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_GRADES:
                        AppGestion.Server.Communication.Categories.UpdateGrade(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_CATEGORIES_AGES:
                        AppGestion.Server.Communication.Categories.UpdateCateAge(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Structures
                    case ServerCommandEnum.UPDATE_STRUCTURES:
                        AppGestion.Server.Communication.Structure.UpdateStructures(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_PAYS:
                        AppGestion.Server.Communication.Structure.UpdatePays(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_LIGUES:
                        AppGestion.Server.Communication.Structure.UpdateLigues(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_SECTEURS:
                        AppGestion.Server.Communication.Structure.UpdateSecteurs(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_COMITES:
                        AppGestion.Server.Communication.Structure.UpdateComites(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_CLUBS:
                        AppGestion.Server.Communication.Structure.UpdateClubs(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Logos
                    case ServerCommandEnum.UPDATE_LOGOS:
                        AppGestion.Server.Communication.Logos.UpdateLogos(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Organisation
                    case ServerCommandEnum.UPDATE_ORGANISATION:
                        AppGestion.Server.Communication.Organisation.UpdateOrganisation(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_COMPETITION:
                        AppGestion.Server.Communication.Organisation.UpdateCompetitions(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_EPREUVE:
                        AppGestion.Server.Communication.Organisation.UpdateEpreuves(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_TAPIS:
                        AppGestion.Server.Communication.Organisation.UpdateTapis(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Participants
                    case ServerCommandEnum.UPDATE_EQUIPES:
                        AppGestion.Server.Communication.Participants.UpdateEquipes(DialogControleur.DC.GestionClients.Server);
                        break;
                    case ServerCommandEnum.UPDATE_JUDOKAS:
                        AppGestion.Server.Communication.Participants.UpdateJudokas(DialogControleur.DC.GestionClients.Server);
                        break;

                    // Déroulement
                    case ServerCommandEnum.UPDATE_PHASES:
                        AppGestion.Server.Communication.Deroulement.UpdatePhases(DialogControleur.DC.GestionClients.Server);
                        break;

                    // MAJ_RESULTAT_COMBAT_EN_COURS takes the same path as UPDATE_COMBATS, passing
                    // the queued combat list and mat number.
                    case ServerCommandEnum.UPDATE_COMBATS:
                    case ServerCommandEnum.MAJ_RESULTAT_COMBAT_EN_COURS:
                        AppGestion.Server.Communication.Deroulement.UpdateCombats(DialogControleur.DC.GestionClients.Server, genere.combats, genere.tapis);
                        break;
                    case ServerCommandEnum.UPDATE_TAPIS_COMBATS:
                        AppGestion.Server.Communication.Deroulement.UpdateTapisCombats(DialogControleur.DC.GestionClients.Server, genere.tapis);
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failed send neither stops the worker nor
                // gets retried.
                LogTools.Trace(e, LogTools.Level.ERROR);
            }
            finally
            {
                // Préviens la fin du thread
                _semaphore.WaitableDecrement(-1);
            }
        }
        #endregion
    }
}
