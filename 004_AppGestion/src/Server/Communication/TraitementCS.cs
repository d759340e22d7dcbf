/*
 * Handles the mat-side clients of the judo server. It answers handshakes, remembers which mat
 * (tapis) each client address announced, and acknowledges the combats and rencontres a client has
 * loaded. It also writes the results sent back as XML into the database, opening a fresh
 * JudoEntities context per request. Every incoming message is a serverjudo root whose valeur child
 * carries the payload. Saving results goes through the SaveResultat* overloads, which share two
 * ref lists that collect every touched combat and mat. The public wrappers then queue
 * MAJ_RESULTAT_COMBAT_EN_COURS work for each distinct mat and raise OnResultUpdate with the same
 * combat list.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Net.Sockets;
using System.Xml.Linq;
using Tools.Enum;
using System.Windows;
using System.Windows.Threading;

namespace AppGestion.Server.Communication
{
    public class TraitementCS
    {
        /// <summary>
        /// Maps a client address to the mat number it sent through SaveTapis; a mat of 0 is never
        /// stored, and the entry is removed on EndConnection.
        /// </summary>
        private IDictionary<string,int> _mapping_tapis = new Dictionary<string,int>();
        private ServerJudo _server = null;

        /// <summary>
        /// Raised by both public SaveResultat* wrappers after the database work, carrying the
        /// combats collected during that save.
        /// </summary>
        public event OnResultUpdateHandler OnResultUpdate;
        public delegate void OnResultUpdateHandler(object sender, IList<Combat> combats);


        public TraitementCS(ServerJudo server)
        {
            this._server = server;
        }

        /// <summary>
        /// Returns null when the address never announced a mat or has disconnected, so callers can
        /// tell "no mat" apart from a mat number.
        /// </summary>
        public int? GetTapis(string address)
        {
            if (_mapping_tapis.ContainsKey(address))
            {
                return _mapping_tapis[address];
            }
            return null;
        }

        /// <summary>
        /// With a mat number, returns the addresses registered on that mat; with null, returns
        /// every registered address. Example: mapping {A→1, B→2, C→1} with tapis 1 gives [A, C].
        /// </summary>
        public List<string> GetClients(int? tapis)
        {
            if (tapis != null)
                return (from o in _mapping_tapis 
                        where o.Value == tapis select o.Key)
                        .ToList();
            return (from o in _mapping_tapis select o.Key).ToList();
        }


        public void EnvoieConnection(TcpClient client)
        {
            // No address is recorded here; a client only enters _mapping_tapis once it sends its
            // mat through SaveTapis.
            XDocument xml = Common.CreateDocument(ServerCommandEnum.HELLO_DE_COMBATTANT);
            xml.Element("serverjudo").Element("valeur").Add(new XAttribute("machine", Environment.MachineName));
            xml.Element("serverjudo").Element("valeur").Add(new XAttribute("username", Environment.UserName));
            string message = xml.ToString();
            _server.Server.Write(client, message);
        }


        public void EndConnection(TcpClient client)
        {
            string address = Tools.Outils.OutilsTools.GetAddressClient(client);
            // An address that never sent a mat is simply not found, and nothing changes.
            if (_mapping_tapis.ContainsKey(address))
            {
                _mapping_tapis.Remove(address);
            }
        }

        public void SaveTapis(TcpClient client, XElement serverJudo)
        {
            XElement element_tapis = serverJudo.Element("valeur").Element("tapis");
            // A missing tapis element counts as 0 and is ignored by the next line, leaving any
            // earlier mapping unchanged; a present but non-numeric value makes int.Parse throw.
            int tapis = element_tapis != null ? int.Parse(element_tapis.Value):0;
            if (tapis == 0) return;
            
            string address = Tools.Outils.OutilsTools.GetAddressClient(client);
            // A later SaveTapis from the same address overwrites the previous mat, so each address
            // sits on at most one mat.
            if (!_mapping_tapis.ContainsKey(address))
            {
                _mapping_tapis.Add(address, tapis);
            }
            else
            {
                _mapping_tapis[address] = tapis;
            }
        }

        public void CombatReceived(TcpClient client, XElement serverJudo)
        {
            //le ficher chargé est ouvert et prêt à basculer sur le combat
            XElement element_reponse = serverJudo.Element("valeur");
            foreach (XElement entitee in element_reponse.Elements("combat"))
            {
                int id_combat = 0;
                // A non-numeric id becomes 0 and is still acknowledged; a missing id attribute
                // throws and stops the loop, so later combats get no reply.
                int.TryParse(entitee.Attribute("id").Value, out id_combat);
                //envoi confirmation
                XDocument doc = Common.CreateDocument(ServerCommandEnum.BASCULE_COMBAT);
                var element_combat = new XElement("combat", id_combat);
                doc.Element("serverjudo").Element("valeur").Add(element_combat);
                string message = doc.ToString();
                _server.Server.Write(client, message);
            }
        }


        public void SaveResultatCombats(XElement serverJudo)
        {            
            IList<int> updated_tapis = new List<int>();
            IList<Combat> updated_combats = new List<Combat>();
            // Both overloads share one context and the same two lists, so combats and rencontres
            // from one message are reported together.
            using (var DC = new JudoEntities(_server.GetChaineConnexion()))
            {
                SaveResultatCombats(serverJudo, DC, ref updated_combats, ref updated_tapis);
                SaveResultatRencontres(serverJudo, DC, ref updated_combats, ref updated_tapis);
            }
            // Distinct queues each mat once; every queued job receives the full combat list, not
            // only that mat's combats.
            foreach (int tapis in updated_tapis.Distinct())
            {
                DialogControleur.DC.GestionClients.AddWork(ServerCommandEnum.MAJ_RESULTAT_COMBAT_EN_COURS, tapis, updated_combats);
            }

            // Raised after the context above is disposed, with the same list that was passed to
            // AddWork.
            if (OnResultUpdate != null)
            {
                OnResultUpdate(this, updated_combats);
            }
        }

        public void RencontreReceived(TcpClient client, XElement serverJudo)
        {
            //le ficher chargé est ouvert et prêt à basculer sur le combat
            XElement element_reponse = serverJudo.Element("valeur");
            foreach (XElement entitee in element_reponse.Elements("rencontre"))
            {
                int id_rencontre = 0;
                int.TryParse(entitee.Attribute("id").Value, out id_rencontre);
                //envoi confirmation
                XDocument doc = Common.CreateDocument(ServerCommandEnum.NO_FUKUSHIN_READY);
                var element_combat = new XElement("rencontre", id_rencontre);
                doc.Element("serverjudo").Element("valeur").Add(element_combat);
                string message = doc.ToString();
                _server.Server.Write(client, message);
            }
        }

        public void saveCategoriePoidsTireeAuSort(TcpClient client, XElement serverJudo)
        {
            XElement response = serverJudo.Element("valeur");
            var combats = new List<Combat>();
            // Each epreuve_equipe element gets its own context and SaveChanges, so earlier
            // elements stay saved if a later one throws.
            foreach (XElement entitee in response.Elements("epreuve_equipe"))
            {
                int id = 0;
                int.TryParse(entitee.Attribute("id").Value, out id);

                int epreuveRef = 0;
                int.TryParse(entitee.Attribute("epreuveRef").Value, out epreuveRef);
                using (var DC = new JudoEntities(_server.GetChaineConnexion()))
                {
                    var epreuveEquipe = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == id);
                    // combats is reassigned on every pass, so the UI step below sees only the
                    // combats of the phase found for the last element.
                    var phase = DC.Phase.FirstOrDefault(o => o.epreuve == epreuveEquipe.id);
                    combats = DC.Combat.Where(o => o.phase == phase.id).ToList();

                    epreuveEquipe.epreuveRef = epreuveRef;
                    DC.SaveChanges();
                }
            };

            //controler existence des combats
            Tools.Outils.OutilsTools.ExecOnUiThread(Application.Current,
            () =>
            {
                // This runs through ExecOnUiThread on the application dispatcher at Background
                // priority, and opens its own context because those opened in the loop are already
                // disposed.
                using (var DC = new JudoEntities(_server.GetChaineConnexion()))
                {
                    // An empty combat list skips the Update_Combat call entirely.
                    if (combats.Count > 0)
                    {
                        DialogControleur.DC.Update_Combat(combats, DC, true);    
                    }
                }
            },
            DispatcherPriority.Background
            );
        }

        public void deleteRencontreDecisif(TcpClient client, XElement serverJudo)
        {
            XElement element_reponse = serverJudo.Element("valeur");
            foreach (XElement entitee in element_reponse.Elements("rencontre"))
            {
                int id_rencontre = 0;
                int.TryParse(entitee.Attribute("id").Value, out id_rencontre);
                using (var DC = new JudoEntities(_server.GetChaineConnexion()))
                {
                    // Each rencontre is looked up and deleted in its own context; an id that
                    // matches nothing is skipped.
                    var rencontre = DC.Rencontre.FirstOrDefault(o => o.id == id_rencontre);
                    if (rencontre != null)
                    {
                        DC.Rencontre.Remove(rencontre);
                        DC.SaveChanges();
                    }
                }
            }
        }

        public void SaveResultatRencontres(XElement serverJudo)
        {
            // Same flow as SaveResultatCombats(XElement), but only the rencontre elements of the
            // message are processed.
            IList<int> updated_tapis = new List<int>();
            IList<Combat> updated_combats = new List<Combat>();
            using (var DC = new JudoEntities(_server.GetChaineConnexion()))
            {
                SaveResultatRencontres(serverJudo, DC, ref updated_combats, ref updated_tapis);
            }
            foreach (int tapis in updated_tapis.Distinct())
            {
                DialogControleur.DC.GestionClients.AddWork(ServerCommandEnum.MAJ_RESULTAT_COMBAT_EN_COURS, tapis, updated_combats);
            }

            if (OnResultUpdate != null)
            {
                OnResultUpdate(this, updated_combats);
            }
        }

        public void SaveResultatCombats(XElement serverJudo, JudoEntities DC, ref IList<Combat> updated_combats, ref IList<int> updated_tapis)
        {
            XElement element_reponse = serverJudo.Element("valeur");
            foreach (XElement element_combat in element_reponse.Elements("combat"))
            {
                int id = 0;
                int.TryParse(element_combat.Attribute("id").Value, out id);
                int vainqueur = 0;
                int.TryParse(element_combat.Attribute("vainqueur").Value, out vainqueur);
                int phase = 0;
                int.TryParse(element_combat.Attribute("phase").Value, out phase);
                string reference = element_combat.Attribute("reference").Value;

                // Scores are read by position: the first score element gives participant1's values
                // and the second gives participant2's; fewer than two score elements make
                // ElementAt throw.
                int participant1 = 0;
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("judoka").Value, out participant1);
                int participant2 = 0;
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("judoka").Value, out participant2);

                // int.TryParse always assigns its out argument, so these starting values are
                // overwritten; an unparsable attribute ends up 0, e.g. score="x" gives ippon_1 =
                // 0, not 1.
                int ippon_1 = 1, ippon_2 = 1, kinza_1 = 0, kinza_2 = 0, shido_1 = 0, shido_2 = 0, nbVictoire_1 = 0, nbVictoire_2 = 0;
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("score").Value, out ippon_1);
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("score").Value, out ippon_2);
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("penalite").Value, out shido_1);
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("penalite").Value, out shido_2);
                int etat1 = 0, etat2 = 0;
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("etat").Value, out etat1);
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("etat").Value, out etat2);
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("nbvictoire").Value, out nbVictoire_1);
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("nbvictoire").Value, out nbVictoire_2);
                int.TryParse(element_combat.Elements("score").ElementAt(0).Attribute("kinza").Value, out kinza_1);
                int.TryParse(element_combat.Elements("score").ElementAt(1).Attribute("kinza").Value, out kinza_2);

                // The time read from time_fin (HHmmss) is added to the day read from date_fin
                // (ddMMyyyy, today when unreadable); debut is built the same way.
                DateTime fin = Tools.Outils.XMLTools.LectureDate(element_combat.Attribute("date_fin"), 
                    "ddMMyyyy", 
                    DateTime.Now) +
                    Tools.Outils.XMLTools.LectureTime(element_combat.Attribute("time_fin"), "HHmmss");

                DateTime debut = Tools.Outils.XMLTools.LectureDate(element_combat.Attribute("date_debut"), 
                    "ddMMyyyy", 
                    DateTime.Now) +
                    Tools.Outils.XMLTools.LectureTime(element_combat.Attribute("time_debut"), "HHmmss");
                double temps = Tools.Outils.XMLTools.LectureDouble(element_combat.Attribute("temps"), 0);
                int mode = Tools.Outils.XMLTools.LectureInt(element_combat.Attribute("etat"), 0);
                // Lookup is first by id; when that finds nothing (for example id 0 after a failed
                // parse), the combat is matched on phase, reference and both participants instead.
                var combat = DC.Combat.FirstOrDefault(o => o.id == id);

                if (combat == null)
                {
                    combat = DC.Combat.FirstOrDefault(o => o.phase == phase
                        && o.reference == reference
                        && o.participant1 == participant1
                        && o.participant2 == participant2
                     );
                }

                // An element that matches no combat is skipped without error and adds nothing to
                // the lists.
                if (combat != null)
                {
                    combat.debut = debut;
                    combat.fin = fin;
                    combat.temps = temps;

                    // Both participants get dernierCombat set to the combat's end; timing and
                    // these fields are saved before SaveAndUpdateCombat records the result.
                    var participant_1 = DC.Participant.FirstOrDefault(o=>o.judoka == combat.participant1);
                    if (participant_1 != null)
                    {
                        participant_1.dernierCombat = fin;
                    }

                    var participant_2 = DC.Participant.FirstOrDefault(o => o.judoka == combat.participant2);
                    if (participant_2 != null)
                    {
                        participant_2.dernierCombat = fin;
                    }
                    DC.SaveChanges();

                    // The etat numbers are cast straight to EtatCombattantEnum, so a value outside
                    // the enum is passed on unchanged.
                    SaveAndUpdateCombat(combat, DC, vainqueur, ippon_1, ippon_2, kinza_1, kinza_2, shido_1, shido_2, nbVictoire_1, nbVictoire_2, (EtatCombattantEnum)etat1, (EtatCombattantEnum)etat2, ref updated_combats, ref updated_tapis);
                }
            }
        }

        public void SaveResultatRencontres(XElement serverJudo, JudoEntities DC, ref IList<Combat> updated_combats, ref IList<int> updated_tapis)
        {
            DialogControleur control = DialogControleur.DC;
            XElement element_reponse = serverJudo.Element("valeur");
            foreach (XElement element_rencontre in element_reponse.Elements("rencontre"))
            {
                int id = 0;
                int.TryParse(element_rencontre.Attribute("id").Value, out id);
                bool isDecisif = false;
                // A missing estDecisif attribute yields null, which bool.TryParse rejects, so
                // isDecisif stays false; only text such as "true" or "True" turns it on.
                string tmpDeciv = element_rencontre.Attribute("estDecisif") != null ? element_rencontre.Attribute("estDecisif").Value : null;
                if (!bool.TryParse(tmpDeciv, out isDecisif))
                {
                    isDecisif = false;
                }

                bool update = false;
                // A decisive rencontre sent with id 0 is new. It is built from the XML and saved
                // first so the database assigns its id, and update records that LoadXml has
                // already run.
                if (isDecisif && id == 0)
                {
                    var tmpRenc = new Rencontre();
                    tmpRenc.LoadXml(element_rencontre);
                    DC.Rencontre.Add(tmpRenc);
                    DC.SaveChanges();
                    id = tmpRenc.id;
                    update = true;
                }

                var rencontre = DC.Rencontre.FirstOrDefault(o => o.id == id);

                if (rencontre != null)
                {
                    if (!update)
                    {
                        rencontre.LoadXml(element_rencontre);
                        DC.SaveChanges();
                    }
                    // UpdateCombat gives the parent combat or null; the branches below depend on
                    // whether that combat already has a winner.
                    var combat = rencontre.UpdateCombat(DC, null);

                    if (combat != null && combat.vainqueur != null)
                    {
                        // With a winner, the combat's timing is rebuilt from all its rencontres:
                        // earliest debut, latest fin, longest temps. Example: rencontres ending at
                        // 10:05 and 10:12 give fin 10:12.
                        var list = DC.Rencontre.Where(o => o.combat == combat.id).ToList();
                        combat.debut = list.Min(o => o.debut);
                        combat.fin = list.Max(o => o.fin);
                        combat.temps = list.Max(o => o.temps);
                        
                        var participant_1 = DC.Participant.FirstOrDefault(o => o.judoka == combat.participant1);
                        if (participant_1 != null)
                        {
                            participant_1.dernierCombat = combat.fin;
                        }

                        var participant_2 = DC.Participant.FirstOrDefault(o => o.judoka == combat.participant2);
                        if (participant_2 != null)
                        {
                            participant_2.dernierCombat = combat.fin;
                        }
                        DC.SaveChanges();

                        // The combat's own stored scores, penalties and states are passed in, so
                        // SaveAndUpdateCombat re-saves them and runs the phase update.
                        SaveAndUpdateCombat(combat, DC, combat.vainqueur, combat.score1, combat.score2, combat.kinza1, combat.kinza2, combat.penalite1, combat.penalite2, combat.nbVictoire1, combat.nbVictoire2, (Tools.Enum.EtatCombattantEnum)combat.etatJ1, (Tools.Enum.EtatCombattantEnum)combat.etatJ2, ref updated_combats, ref updated_tapis);    
                    }
                    else
                    {
                        // A combat still without a winner is only added to both lists, without
                        // saving, so its mat is still queued for a refresh.
                        if (combat != null && combat.vainqueur == null)
                        {
                            updated_combats.Add(combat);
                            updated_tapis.Add(combat.tapis);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the result on the combat, then hands Combat.Update all combats and Feuille rows of
        /// the same phase, loaded beforehand. It also adds the combat and the mats of every listed
        /// combat to the shared lists.
        /// </summary>
        private void SaveAndUpdateCombat(Combat combat, JudoEntities DC, int? vainqueur, int score1, int score2, int kinza1, int kinza2, int pen1, int pen2, 
            int nb1, int nb2,  EtatCombattantEnum etat1, EtatCombattantEnum etat2, ref IList<Combat> updated_combats, ref IList<int> updated_tapis)
        {
            IList<Combat> combats_phase = DC.Combat.Where(c => c.phase == combat.phase).ToList();
            IList<Feuille> datas_phase = DC.Feuille.Where(c => c.phase == combat.phase).ToList();

            int? setVianiqueur = vainqueur;
            // A negative winner other than int.MinValue is saved as no winner: -1 gives null,
            // while int.MinValue and any value of 0 or more pass through unchanged.
            if (vainqueur != null && vainqueur.Value < 0 && vainqueur.Value != int.MinValue)
            {
                setVianiqueur = null;
            }
            combat.Save(setVianiqueur, score1, score2, kinza1, kinza2, pen1, pen2, nb1,nb2, etat1, etat2, DC, forceFirstLevel: true);

            // The combat is added before Update, so the list already holds it when Update receives
            // that list by ref.
            updated_combats.Add(combat);
            combat.Update(DC, datas_phase, ref combats_phase, ref updated_combats);
            DC.SaveChanges();

            updated_tapis.Add(combat.tapis);

            // Every combat in the list, including ones added by earlier calls, contributes its
            // mat. Because updated_tapis is a ref parameter, the deduplicated list also replaces
            // the caller's list.
            foreach (var updated_combat in updated_combats)
            {
                updated_tapis.Add(updated_combat.tapis);
                updated_tapis = updated_tapis.Distinct().ToList();
            }
        }
    }
}
