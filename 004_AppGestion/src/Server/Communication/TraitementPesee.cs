/*
 * Handles weigh-in and registration traffic with client machines on the server side. It keeps a
 * list of connected client addresses and answers each connection with the server's machine and
 * user name. It acknowledges received judoka registrations one by one. It also merges a
 * registration batch into the database. The merge reads judokas, event entries, clubs, committees,
 * leagues and teams from the XML through the kernel readers. It matches or creates each record in
 * the Entity Framework context and in the collections reached through
 * Controles.DialogControleur.DC. After the context is disposed, it raises OnInscription once per
 * judoka it handled.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Sockets;
using AppGestion.noyau.model;

using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;
using AppGestion.Server;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

using KernelManager;

namespace AppGestion.Server.Communication
{
    public class TraitementPesee
    {
        #region PROPRIETES

        /// <summary>
        /// Addresses of connected clients. EnvoieConnection adds an address only if it is not
        /// already listed, and EndConnection removes every copy of it.
        /// </summary>
        private IList<string> _clients = new List<string>();

        /// <summary>
        /// Signature of the handler that receives each judoka handled by a registration merge.
        /// </summary>
        public delegate void OnInscriptionHandler(object sender, Judoka judoka);

        /// <summary>
        /// Raised after the merge's context has been disposed, once for each judoka collected,
        /// including existing judokas that were not modified.
        /// </summary>
        public event OnInscriptionHandler OnInscription;

        ServerJudo _server = null;
        #endregion

        public TraitementPesee(ServerJudo server)
        {
            _server = server;
        }

        /// <summary>
        /// Records the client's address once, then builds an ANSWER_CONNEXION_SERVERJUDO document
        /// and writes it back to the same client. The document carries machine and username
        /// attributes on serverjudo/valeur, so the created document must contain that element path
        /// or the chained Element calls throw.
        /// </summary>
        public void EnvoieConnection(TcpClient client)
        {
            string sIP = OutilsTools.GetAddressClient(client);
            if (!_clients.Contains(sIP))
            {
                _clients.Add(sIP);
            }
            System.Xml.Linq.XDocument doc = Common.CreateDocument(ServerCommandEnum.ANSWER_CONNEXION_SERVERJUDO);
            doc.Element("serverjudo").Element("valeur").Add(new XAttribute("machine", Environment.MachineName));
            doc.Element("serverjudo").Element("valeur").Add(new XAttribute("username", Environment.UserName));

            string message = doc.ToString(SaveOptions.None);
            _server.Server.Write(client, message);
        }

        /// <summary>
        /// Loops until the address is gone, because List.Remove deletes only the first match.
        /// </summary>
        public void EndConnection(TcpClient client)
        {
            string sIP = OutilsTools.GetAddressClient(client);
            while (_clients.Contains(sIP))
            {
                _clients.Remove(sIP);
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public List<string> GetClients()
        {
            return _clients.ToList();
        }

        /// <summary>
        /// Public entry point for a merge. It opens its own context and passes true for
        /// ecrase_value, so every matched judoka, team and entry is overwritten whatever the
        /// incoming present flag says. Events fire only after the using block has disposed the
        /// context, and only when there are subscribers.
        /// </summary>
        public void SaveResultatInscription(System.Xml.Linq.XElement serverJudo)
        {
            IList<Judoka> judokas = new List<Judoka>();
            using (JudoEntities DC = new JudoEntities(_server.GetChaineConnexion()))
            {
                SaveResultatInscription(serverJudo, DC, ref judokas, true);
            }
            if (OnInscription != null)
            {
                foreach (Judoka judoka in judokas)
                {
                    OnInscription(this, judoka);
                }
            }
        }

        /// <summary>
        /// Sends one INSCRIPTION_ANSWER per judoka element under valeur, with the judoka's ID (0
        /// when missing) as element text. It skips a judoka whose non-empty competitionRemoteId
        /// matches no Competition.remoteId. A fresh context is opened for each such check. Nothing
        /// is written to the database here.
        /// </summary>
        public void InscriptionReceived(TcpClient client, System.Xml.Linq.XElement serverJudo)
        {

            System.Xml.Linq.XElement xjudokas = serverJudo.Element("valeur");

            foreach (System.Xml.Linq.XElement xjudoka in xjudokas.Descendants("judoka"))
            {
                int id = XMLTools.LectureInt(xjudoka.Attribute("ID"), 0);
                string competitionRemoteId = XMLTools.LectureString(xjudoka.Attribute("competitionRemoteId"));

                bool ComeptitionExiste = true;
                if (!string.IsNullOrEmpty(competitionRemoteId))
                {
                    using (JudoEntities dc = new JudoEntities(_server.GetChaineConnexion()))
                    {
                        Competition competition = dc.Competition.FirstOrDefault(o => o.remoteId == competitionRemoteId);
                        if (competition == null)
                        {
                            ComeptitionExiste = false;
                        }
                    }
                }

                if (!ComeptitionExiste)
                {
                    continue;
                }

                System.Xml.Linq.XDocument doc = Common.CreateDocument(ServerCommandEnum.INSCRIPTION_ANSWER);
                System.Xml.Linq.XElement judoka = new System.Xml.Linq.XElement("judoka", id);
                doc.Element("serverjudo").Element("valeur").Add(judoka);

                string message = doc.ToString(SaveOptions.None);
                _server.Server.Write(client, message);

            }
        }

        /// <summary>
        /// Merges one batch into DC and appends each handled judoka to judokas. ecrase_value forces
        /// updates of existing records. When it is false, the incoming judoka's own present flag
        /// decides whether to update.
        /// </summary>
        public void SaveResultatInscription(System.Xml.Linq.XElement serverJudo, JudoEntities DC, ref IList<Judoka> judokas, bool ecrase_value)
        {
            System.Xml.Linq.XElement xjudokas = serverJudo.Element("valeur");
            // All six lists are parsed from the same valeur element and are then matched to each
            // other by id.
            IList<KernelImpl.Noyau.Participants.EpreuveJudoka> xepreuvejudokas = KernelManager.Manager.manager.m_JudoData.Participants.LectureEpreuveJudokas(xjudokas, null).ToList();
            IList<KernelImpl.Noyau.Participants.Judoka> xjudokass = KernelManager.Manager.manager.m_JudoData.Participants.LectureJudoka(xjudokas, null).ToList();
            IList<KernelImpl.Noyau.Structures.Club> xclubs = KernelManager.Manager.manager.m_JudoData.Structures.LectureClubs(xjudokas, null).ToList();
            IList<KernelImpl.Noyau.Structures.Comite> xcomites = KernelManager.Manager.manager.m_JudoData.Structures.LectureComites(xjudokas, null).ToList();
            IList<KernelImpl.Noyau.Structures.Ligue> xligues = KernelManager.Manager.manager.m_JudoData.Structures.LectureLigues(xjudokas, null).ToList();
            IList<KernelImpl.Noyau.Participants.Equipe> xequipes = KernelManager.Manager.manager.m_JudoData.Participants.LectureEquipes(xjudokas, null).ToList();

            foreach (KernelImpl.Noyau.Participants.Judoka judo in xjudokass)
            {
                // present starts as ecrase_value. It is replaced by the incoming present flag only
                // for judokas that already exist locally.
                bool present = false;
                present = ecrase_value;
                // Entry record from the XML for this judoka. It may be null, which skips the entry
                // step further down.
                KernelImpl.Noyau.Participants.EpreuveJudoka xepreuvejudoka = xepreuvejudokas.FirstOrDefault(o => o.judoka == judo.id);

                if (judo == null)
                {
                    continue;
                }
                bool ComeptitionExiste = true;

                // Same competition filter as InscriptionReceived, but it uses the shared context.
                // A judoka whose XML element is not found is never filtered.
                XElement xJudoka = xjudokas.Descendants("judoka").FirstOrDefault(o => XMLTools.LectureInt(o.Attribute("ID"), 0) == judo.id);
                if (xJudoka != null)
                {
                    string competitionRemoteId = XMLTools.LectureString(xJudoka.Attribute("competitionRemoteId"));
                    if (!string.IsNullOrEmpty(competitionRemoteId))
                    {
                        Competition competition = DC.Competition.FirstOrDefault(o => o.remoteId == competitionRemoteId);
                        if (competition == null)
                            ComeptitionExiste = false;
                    }
                }

                if (!ComeptitionExiste)
                {
                    continue;
                }
                // Matches the judoka by local id, then by non-empty remoteID, then by non-empty
                // licence. For example, incoming id 12 with no row 12 and an empty remoteID falls
                // through to the licence lookup.
                AppGestion.noyau.model.Judoka judoka = DC.Judoka.FirstOrDefault(o => o.id == judo.id);
                if (judoka == null && judo.remoteID != "")
                {
                    judoka = DC.Judoka.FirstOrDefault(o => o.remoteID == judo.remoteID);
                }
                if (judoka == null && judo.licence != "")
                {
                    judoka = DC.Judoka.FirstOrDefault(o => o.licence == judo.licence);
                }

                // A new judoka gets qualification flags 0, ajoute true and team 0. It is saved
                // immediately, before its id is used for the team and entry lookups below.
                if (judoka == null)
                {
                    judoka = new Judoka();
                    ModifyJudoka(ref judoka, judo);
                    judoka.qualifieE0 = 0;
                    judoka.qualifieE1 = 0;
                    judoka.ajoute = true;
                    judoka.equipe = 0;
                    DC.Judoka.Add(judoka);
                    DC.SaveChanges();
                }
                else
                {
                    // An existing judoka is overwritten only when present is true, and it then
                    // takes the incoming team id.
                    if (!present)
                    {
                        present = judo.present;
                    }
                    if (present)
                    {
                        ModifyJudoka(ref judoka, judo);
                        judoka.equipe = judo.equipe;
                    }
                }


                // Team lookup by id, then by remoteId. A new team is saved at once. An existing
                // team is updated only when present is true. In every case the judoka is linked to
                // the local team id, even a new judoka whose present is false.
                KernelImpl.Noyau.Participants.Equipe xequipe = xequipes.FirstOrDefault(o => o.id == judo.equipe);
                if (xequipe != null)
                {
                    Equipe equipe = DC.Equipe.FirstOrDefault(o => o.id == xequipe.id);
                    if (equipe == null)
                    {
                        equipe = DC.Equipe.FirstOrDefault(o => o.remoteId == xequipe.remoteId);
                    }
                    if (equipe == null)
                    {
                        equipe = new Equipe();
                        ModifyEquipe(ref equipe, xequipe);
                        DC.Equipe.Add(equipe);
                        DC.SaveChanges();
                    }
                    else
                    {
                        if (present)
                        {
                            ModifyEquipe(ref equipe, xequipe);
                        }
                    }
                    judoka.equipe = equipe.id;
                }
                // Looks up the first entry for this judoka, whatever the event. When none exists
                // and the XML has one, all fields are copied. When one exists and present is true,
                // everything except classement is updated. A negative observation is stored as 0
                // (for example -1 becomes 0). Both branches also set the judoka's etat.
                EpreuveJudoka pok = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == judoka.id);
                if (pok == null && xepreuvejudoka != null)
                {
                    pok = new EpreuveJudoka();
                    pok.classement = xepreuvejudoka.classement;
                    pok.epreuve = xepreuvejudoka.epreuve;
                    pok.judoka = judoka.id;
                    pok.etat = xepreuvejudoka.etat;
                    judoka.etat = xepreuvejudoka.etat;
                    pok.serie = xepreuvejudoka.serie;
                    pok.serie2 = xepreuvejudoka.serie2;
                    pok.observation = xepreuvejudoka.observation < 0 ? 0 : xepreuvejudoka.observation;
                    pok.points = xepreuvejudoka.points;
                    DC.EpreuveJudoka.Add(pok);
                }
                else if (xepreuvejudoka != null && present)
                {
                    pok.etat = xepreuvejudoka.etat;
                    pok.epreuve = xepreuvejudoka.epreuve;
                    pok.etat = xepreuvejudoka.etat;
                    judoka.etat = xepreuvejudoka.etat;
                    pok.observation = xepreuvejudoka.observation < 0 ? 0 : xepreuvejudoka.observation;
                    pok.serie = xepreuvejudoka.serie;
                    pok.serie2 = xepreuvejudoka.serie2;
                    pok.points = xepreuvejudoka.points;
                }
                

                // Club resolution goes through the Controles.DialogControleur.DC collections. A
                // club found only in the XML is added to both the context and that collection.
                AppGestion.noyau.model.Club dataClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(c => c.id == judo.club);
                if (dataClub == null)
                {
                    KernelImpl.Noyau.Structures.Club xclub = xclubs.FirstOrDefault(c => c.id == judo.club);
                    if (xclub != null)
                    {
                        dataClub = new AppGestion.noyau.model.Club();
                        dataClub.id = xclub.id;
                        dataClub.nomCourt = xclub.nomCourt;
                        dataClub.nom = xclub.nom;
                        dataClub.comite = xclub.comite;
                        dataClub.ligue = xclub.ligue;

                        DC.Club.Add(dataClub);
                        Controles.DialogControleur.DC.Clubs.Add(dataClub);
                    }
                    else
                    {
                        // Fallback when the club is unknown in both places: it uses the club whose
                        // id equals the country's abr3, or creates one through CreateClubPays. The
                        // judoka is then moved to that club.
                        AppGestion.noyau.model.Pays pays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.code == judo.pays);
                        dataClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(c => c.id == pays.abr3);
                        if (dataClub == null)
                        {
                            dataClub = noyau.LectureFile.LectureXML.CreateClubPays(pays, judo.club, DC);
                        }

                        judo.club = dataClub.id;
                        judoka.club = dataClub.id;
                    }
                }


                // A league is created only when it is missing locally and present in the XML. Its
                // code is set to its id, and it is added to both stores.
                Ligue lig = Controles.DialogControleur.DC.Ligues.FirstOrDefault(c => c.id == dataClub.ligue);
                if (lig == null && xligues.Any(c => c.id == dataClub.ligue))
                {
                    KernelImpl.Noyau.Structures.Ligue xlig = xligues.FirstOrDefault(c => c.id == dataClub.ligue);
                    lig = new Ligue();
                    lig.id = xlig.id;
                    lig.code = xlig.id;
                    lig.nomCourt = xlig.nomCourt;
                    lig.nom = xlig.nom;

                    DC.Ligue.Add(lig);
                    Controles.DialogControleur.DC.Ligues.Add(lig);
                }

                // Committees are matched on the pair of committee id and league. A new committee
                // gets code equal to id and a fixed secteur value.
                Comite com = Controles.DialogControleur.DC.Comites.FirstOrDefault(c => c.id == dataClub.comite && c.ligue == dataClub.ligue);
                if (com == null && xcomites.Any(c => c.id == dataClub.comite && c.ligue == dataClub.ligue))
                {
                    KernelImpl.Noyau.Structures.Comite xcom = xcomites.FirstOrDefault(c => c.id == dataClub.comite && c.ligue == dataClub.ligue);
                    com = new Comite();
                    com.id = xcom.id;
                    com.code = com.id;
                    com.secteur = "FFJ";
                    com.ligue = xcom.ligue;
                    com.nom = xcom.nom;

                    DC.Comite.Add(com);
                    Controles.DialogControleur.DC.Comites.Add(com);
                }
                // Every judoka that passed the competition filter is collected, whether or not it
                // was modified.
                judokas.Add(judoka);


            }
            // A single save persists the updates, entries, clubs, leagues and committees that were
            // not saved earlier.
            DC.SaveChanges();
        }

        /// <summary>
        /// Copies the incoming fields onto the local judoka, leaving id, equipe and the
        /// qualification flags unchanged. The category is derived from the birth year. A
        /// DateTime.MinValue weigh-in date becomes now. The last name is upper-cased and the first
        /// name is formatted. Both poids and poidsMesure take the measured weight.
        /// </summary>
        private void ModifyJudoka(ref Judoka judoka, KernelImpl.Noyau.Participants.Judoka judo)
        {
            judoka.categorie = noyau.LectureFile.LectureXML.GetCategorie(judo.naissance.Year);
            judoka.ceinture = judo.ceinture;
            judoka.club = judo.club;
            judoka.datePesee = (judo.datePesee == DateTime.MinValue) ? DateTime.Now : judo.datePesee;
            judoka.etat = judo.etat;
            judoka.remoteID = judo.remoteID;
            judoka.licence = judo.licence;
            judoka.modeControle = judo.modeControle;
            judoka.modePesee = judo.modePesee;
            judoka.modification = judo.modification;
            judoka.naissance = judo.naissance;
            judoka.nom = judo.nom.ToUpper();
            judoka.prenom = OutilsTools.FormatPrenom(judo.prenom);
            judoka.passeport = judo.passeport;
            judoka.pays = judo.pays;
            judoka.poids = judo.poidsMesure;
            judoka.poidsMesure = judo.poidsMesure;
            judoka.present = judo.present;
            judoka.sexe = judo.sexe;
        }

        /// <summary>
        /// Copies every team field except id, so an existing team keeps its local key.
        /// </summary>
        private void ModifyEquipe(ref Equipe equipe, KernelImpl.Noyau.Participants.Equipe xequipe)
        {
            equipe.libelle = xequipe.libelle;
            equipe.club = xequipe.club;
            equipe.comite = xequipe.comite;
            equipe.ligue = xequipe.ligue;
            equipe.pays = xequipe.pays;
            equipe.remoteId = xequipe.remoteId;
        }
    }
}
