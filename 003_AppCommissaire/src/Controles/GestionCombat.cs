/*
 * Holds the combat or team bout (rencontre) currently selected at the table. It resolves each
 * side's judoka, team, club, committee, league and country from DialogControleur.DC.ServerData,
 * and saves results back. Assigning CurrentCombat or CurrentRencontre looks up the participants,
 * resets the timer and score helpers, and refreshes the SPECT and CS displays. SaveCombat,
 * SaveRencontre and UpdateRencontre compute totals, save them, notify GestionJudoTV and propagate
 * to dependent tables. They also record the result, send its XML to the server, write to file and
 * rebuild lists on the UI thread. Shared ServerData collections are read under TimedLock on their
 * SyncRoot.
 */
using AppCommissaire.Controles.Jujitsu;
using AppCommissaire.noyau.Struct;
using JudoClient.Communication;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;
using System;
using System.Collections;
using System.Linq;
using System.Windows.Threading;
using Tools.CustomException;
using Tools.Enum;
using Tools.Outils;

namespace AppCommissaire.Controles
{
    public class GestionCombat
    {
        /// <summary>
        /// The side-1 and side-2 entities shown for the current selection are set by
        /// GetParticipantsCombat or GetParticipantsRencontre. All twelve are nulled together when
        /// nothing is selected and the caller did not ask for an update. The Equipe pair is only
        /// ever filled by the team path.
        /// </summary>
        Equipe _equipe1 = null;
        Equipe _equipe2 = null;
        Judoka _judoka1 = null;
        Judoka _judoka2 = null;
        Club _club1 = null;
        Club _club2 = null;
        Comite _comite1 = null;
        Comite _comite2 = null;
        Ligue _ligue1 = null;
        Ligue _ligue2 = null;
        Pays _pays1 = null;
        Pays _pays2 = null;
        /// <summary>
        /// _gestionTemps and _gestionScore are created in the constructor, while
        /// _gestionScoreJujitsu is created at field initialisation, so all three are non-null once
        /// an instance exists.
        /// </summary>
        GestionTemps _gestionTemps = null;
        GestionScore _gestionScore = null;
        GestionScoreJujitsu _gestionScoreJujitsu = new GestionScoreJujitsu();

        /// <summary>
        /// These fields must be changed through the CurrentCombat and CurrentRencontre properties,
        /// whose setters run the participant lookups and display resets; writing the fields
        /// directly skips them.
        /// </summary>
        Combat _currentCombat = null;
        Rencontre _currentRencontre = null;

        /// <summary>
        /// Counts failed result transmissions and stays at 0 until the first failure. The catch
        /// blocks only raise ConnexionException while it is 0, and nothing in this class resets it.
        /// So only the first failed send over the instance's life is reported, and later failures
        /// pass silently.
        /// </summary>
        int non_transmi = 0;



        /// <summary>
        /// The read-only accessors return null until a lookup has resolved the matching entity.
        /// </summary>
        public Equipe Equipe1 { get { return _equipe1; } }
        public Equipe Equipe2 { get { return _equipe2; } }

        public Judoka Judoka1 { get { return _judoka1; } }
        public Judoka Judoka2 { get { return _judoka2; } }

        public Club Club1 { get { return _club1; } }
        public Club Club2 { get { return _club2; } }

        public Comite Comite1 { get { return _comite1; } }
        public Comite Comite2 { get { return _comite2; } }

        public Ligue Ligue1 { get { return _ligue1; } }
        public Ligue Ligue2 { get { return _ligue2; } }

        public Pays Pays1 { get { return _pays1; } }
        public Pays Pays2 { get { return _pays2; } }

        public GestionTemps GestionTemps { get { return _gestionTemps; } }
        public GestionScore GestionScore { get { return _gestionScore; } }
        public GestionScoreJujitsu GestionScoreJujitsu { get { return _gestionScoreJujitsu; } }

        /// <summary>
        /// Discipline de la compétition chargée (judo si le serveur n'en donne pas)
        /// </summary>
        public CompetitionDisciplineEnum Discipline { get { return DialogControleur.DC.ServerData.competition.discipline.ByString2(); } }

        /// <summary>
        /// Creates fresh timer and score managers; no combat or rencontre is selected yet.
        /// </summary>
        public GestionCombat()
        {
            _gestionTemps = new GestionTemps();

            _gestionScore = new GestionScore();

        }
        /// <summary>
        /// Refreshes the participant data for the current selection without resetting timer or
        /// score. It passes update=true, so a failed lookup keeps the previously shown entities. It
        /// passes gereRecuperation=false, so rest-time checks are not re-run. The displays are
        /// refreshed only when the lookup reports success.
        /// </summary>
        public void UpdateJudokas()
        {

            if (DialogControleur.DC.IsCompetitionEquipe())
            {
                bool result = GetParticipantsRencontre(true, false);
                if (result)
                {
                    DialogControleur.SPECT.UpdateAffichageJudokas();
                    DialogControleur.CS.UpdateAffichageJudokas();
                }

            }
            else
            {
                // The individual path needs a selected combat. The team path instead returns true
                // whenever a rencontre is selected.
                if (_currentCombat == null) return;
                
                bool result = GetParticipantsCombat(true, false);  // update donnees judokas
                if (result)
                {
                    DialogControleur.SPECT.UpdateAffichageJudokas();
                    DialogControleur.CS.UpdateAffichageJudokas();
                }

            }
        }

        /// <summary>
        /// Finds the two Deroulement participants whose judoka id and phase match the current
        /// combat. If both are found, it optionally enforces rest time and resolves each side's
        /// judoka and structures, then returns true. In a team competition it returns true without
        /// resolving anything. If either participant is missing, it returns false and clears every
        /// entity unless update is true.
        /// </summary>
        bool GetParticipantsCombat(bool update = false, bool gereRecuperation = true)
        {
            // A null combat or participant id becomes 0, and a null combat gives phase 0, so the
            // lookups below simply search for judoka 0.
            int id1 = (_currentCombat?.participant1).GetValueOrDefault();
            int id2 = (_currentCombat?.participant2).GetValueOrDefault();
            int idp = _currentCombat?.phase ?? 0 ;

            Participant participant1 = null;
            Participant participant2 = null;

            // Both participant lookups are done under one lock so they see the same state of the
            // Participants collection.
            using (TimedLock lock_participants = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Participants).SyncRoot))
            {
                participant1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == id1 && o.phase == idp);
                participant2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == id2 && o.phase == idp);

            }

            // nouvelle structure 2 tables participants dans deroulement
            if (participant1 != null && participant2 != null )
            {
                // Judoka resolution runs while the Judokas collection is locked; the structure
                // lookups inside it are not separately locked.
                using (TimedLock lock_judokas = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Participants.Judokas).SyncRoot))
                {
                    // Team competitions take their entities from GetParticipantsRencontre, so this
                    // branch is skipped but the method still returns true.
                    if (!DialogControleur.DC.IsCompetitionEquipe())
                    {
                        if (gereRecuperation)
                        {
                            // The rest-time check for side 1 runs before its judoka is resolved;
                            // side 2 follows the same order.
                            GestionTemps.RespecteRecuperation(participant1);
                        }

                        _judoka1 = participant1.Judoka1(DialogControleur.DC.ServerData);
                        // The chain runs club from the judoka's club, then committee matching both
                        // the club's committee id and its league, then league from the club, then
                        // country by code. A missing judoka country maps to code 0.
                        _club1 = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == _judoka1?.club);
                        _comite1 = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == _club1?.comite && o.ligue == _club1?.ligue);
                        _ligue1 = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == _club1?.ligue);
                        _pays1 = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == (_judoka1?.pays ?? 0));

                        if (gereRecuperation)
                        {
                            GestionTemps.RespecteRecuperation(participant2);
                        }

                        _judoka2 = participant2.Judoka1(DialogControleur.DC.ServerData);
                        _club2 = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == _judoka2?.club);
                        _comite2 = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == _club2?.comite && o.ligue == _club2?.ligue);
                        _ligue2 = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == _club2?.ligue);
                        _pays2 = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == (_judoka2?.pays ?? 0));

                    }
                }
                return true;
            }
            else
            {
                // With update=true (as UpdateJudokas passes), a failed lookup leaves the last
                // resolved entities on screen. Otherwise both sides are wiped.
                if (!update)
                {
                    _judoka1 = null; _equipe1 = null; _club1 = null; _comite1 = null; _ligue1 = null; _pays1 = null;
                    _judoka2 = null; _equipe2 = null; _club2 = null; _comite2 = null; _ligue2 = null; _pays2 = null;
                }
            }
            return false;
        }

        /// <summary>
        /// The setter runs setCurrentCombat on every assignment, including null or the same combat
        /// again.
        /// </summary>
        public Combat CurrentCombat
        {
            get
            {
                return _currentCombat;
            }
            set
            {
                _currentCombat = value;

                setCurrentCombat();
            }
        }

        /// <summary>
        /// Sets CanDEB on GestionJudoTV and counts rencontres attached to the new combat. It then
        /// resolves participants with update=false and rest checks on, so missing participants
        /// clear every entity. With no rencontres (an individual combat) it resets timer and score
        /// and refreshes both displays. A team combat only gets its participants resolved here; its
        /// reset happens when a rencontre is selected.
        /// </summary>
        void setCurrentCombat()
        {
            DialogControleur.DC.GestionJudoTV.CanDEB = true;

            // The count is taken before GetParticipantsCombat and decides whether the individual
            // reset below runs.
            int count = DialogControleur.DC.ServerData.Deroulement.Rencontres.Count(o => o.combat == _currentCombat?.id);

            GetParticipantsCombat();    // get donnees judokas

            if (count == 0)
            {
                // individuel, pas de composition à gérer
                _gestionTemps.SetCombat(_currentCombat);

                // A new Score replaces the old one before SetScore, so both displays show zeroed
                // values for the new combat.
                _gestionScore.Score = new Score();

                DialogControleur.SPECT.SetScore();
                DialogControleur.CS.SetScore();

                DialogControleur.SPECT.SetEtat();
                DialogControleur.CS.SetEtat();

                DialogControleur.SPECT.InitSpectateurWindow();
                DialogControleur.CS.InitMainWindow();
            }
        }

        // equipe
        bool GetParticipantsRencontre(bool update = false, bool gereRecuperation = true)
        {

            // equipe
            if (_currentRencontre != null)
            {
                // Recupéér le combat si vide 
                using (TimedLock lock_combats = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Combats).SyncRoot))
                {
                    if (_currentCombat == null)
                    {
                        // This goes through the CurrentCombat property, so setCurrentCombat and
                        // its own GetParticipantsCombat run while the Combats lock is held.
                        CurrentCombat = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == _currentRencontre.combat);
                    }
                }

                // recuperer les participants
                Participant participant1 = null;
                Participant participant2 = null;

                // This block only performs rest-time checks; the participants it finds are not
                // used afterwards.
                if (gereRecuperation)
                {
                        using (TimedLock lock_participants = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Participants).SyncRoot))
                        {
                            if (_currentCombat != null) 
                            {
                                participant1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == _currentCombat.participant1 && o.phase == _currentCombat.phase);

                                if (participant1 != null) GestionTemps.RespecteRecuperation(participant1);

                                participant2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == _currentCombat.participant2 && o.phase == _currentCombat.phase);

                                if (participant2 != null) GestionTemps.RespecteRecuperation(participant2);
                            }
                        }
                    }
                using (TimedLock lock_judoka = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Participants.Judokas).SyncRoot))
                {
                    // The two judokas are taken from the rencontre's judoka1 and judoka2 ids, not
                    // from the combat's participants.
                    _judoka1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentRencontre.judoka1);
                    _judoka2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == _currentRencontre.judoka2);
                }

                using (TimedLock lock_equipe = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Participants.Equipes).SyncRoot))
                {
                    _equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _judoka1?.equipe);
                    _equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == _judoka2?.equipe);
                }

                // The structure lookups here and in GetParticipantsCombat run without a lock.
                _club1 = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == _equipe1?.club);
                _comite1 = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == _equipe1?.comite && o.ligue == _equipe1?.ligue);
                _ligue1 = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == _equipe1?.ligue);
                _pays1 = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == (_equipe1?.pays ?? 0));

                _club2 = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == _equipe2?.club);
                _comite2 = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == _equipe2?.comite && o.ligue == _equipe2?.ligue);
                _ligue2 = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == _equipe2?.ligue);
                _pays2 = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == (_equipe2?.pays ?? 0));

                return true;

            }
            else
            {
                // Same clearing rule as GetParticipantsCombat: only skipped when update is true.
                if (!update)
                {
                    _judoka1 = null; _equipe1 = null; _club1 = null; _comite1 = null; _ligue1 = null; _pays1 = null;
                    _judoka2 = null; _equipe2 = null; _club2 = null; _comite2 = null; _ligue2 = null; _pays2 = null;
                }
            }
            return false;

        }

        /// <summary>
        /// Like CurrentCombat, every assignment runs setCurrentRencontre.
        /// </summary>
        public Rencontre CurrentRencontre
        {
            get
            {
                return _currentRencontre;
            }
            set
            {
                _currentRencontre = value;

                setCurrentRencontre();
            }
        }

        /// <summary>
        /// Resolves participants with update=false and rest checks, so a null rencontre clears all
        /// entities before the displays are redrawn. It then resets the timer for the rencontre,
        /// starts a new Score and refreshes both displays in the same order as the individual path.
        /// </summary>
        void setCurrentRencontre()
        {
            DialogControleur.DC.GestionJudoTV.CanDEB = true ;

            GetParticipantsRencontre(false, true);
            _gestionTemps.SetRencontre(_currentRencontre);
            _gestionScore.Score = new Score();

            DialogControleur.SPECT.SetScore();
            DialogControleur.CS.SetScore();

            DialogControleur.SPECT.SetEtat();
            DialogControleur.CS.SetEtat();

            DialogControleur.SPECT.InitSpectateurWindow();
            DialogControleur.CS.InitMainWindow();
        }

        /// <summary>
        /// Saves the current individual combat. A current combat is required, since its
        /// participants and fields are read directly. Combats with a negative id are only removed
        /// from the lists. Others are propagated to dependent tables, recorded, sent to the server
        /// and written to file.
        /// </summary>
        public void SaveCombat(int? vainqueur)
        {
            Combat select_combat = DialogControleur.DC.GestionCombat.CurrentCombat;


            Score score = DialogControleur.DC.GestionCombat.GestionScore.Score;

            // Points are weighted by position: for example 1 ippon, 0 waza and 2 yuko give 1*100 +
            // 0*10 + 2 = 102, while 0 ippon, 1 waza and 3 yuko give 13.
            int totalScore1 = score.Ippon1 * 100 + score.Waza1 * 10 + score.Yuko1;
            int totalScore2 = score.Ippon2 * 100 + score.Waza2 * 10 + score.Yuko2;

            Participant p1 = null;
            Participant p2 = null;

            using (TimedLock lock_participants = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Participants).SyncRoot))
            {
                p1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == select_combat.participant1 && o.phase == select_combat.phase);
                p2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == select_combat.participant2 && o.phase == select_combat.phase);
            }

            // One timestamp is shared, so both participants get the same dernierCombat value.
            DateTime date = DateTime.Now;

            if (p1 != null) p1.dernierCombat = date;
            if (p2 != null) p2.dernierCombat = date;

            // Kinza and shido are passed through, the two victory counts are fixed at 0, and the
            // fighters' states come from the score.
            select_combat.Save(vainqueur, totalScore1, totalScore2, score.Kinza1, score.Kinza2, score.Shido1, score.Shido2, 0, 0, score.EtatCombattant1, score.EtatCombattant2, DialogControleur.DC.ServerData);
            //envoyer dans le NWINP
            DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreIndividuel();
            // The end-of-combat notice is sent with a null winner here, whereas SaveRencontre
            // passes the rencontre's winner.
            DialogControleur.DC.GestionJudoTV.EnvoieFinCombat(null);



            Combat combat = null;

            using (TimedLock lock_combats = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Participants.Judokas).SyncRoot))
            {
                combat = select_combat;
            }

            // The winner is read from the combat after Save. The animation receives side 1 when
            // that winner equals participant1 and side 2 otherwise.
            if (DialogControleur.DC.ServerData.competition.afficheAnimationVainqueur)
            {
                vue_judoka vjVainqueur = DialogControleur.DC.ServerData.Participants.vjudokas.FirstOrDefault(o => o.id == select_combat.vainqueur);

                if (vjVainqueur != null)
                {
                    int vainqueur_equipe_id = (combat.vainqueur == combat.participant1? 1 : 2);
                    DialogControleur.SPECT.Lance_Winner("VAINQUEUR", vjVainqueur.prenom + " " + vjVainqueur.nom, "", vjVainqueur.clubNomCourt, vjVainqueur.sexe, vainqueur_equipe_id);
                }
            }

            // A negative id takes the removal branch only. It is not propagated, recorded, sent,
            // or saved to file by this method.
            if (select_combat.id < 0)
            {


                DialogControleur.CS.Combats.Remove(select_combat);

                using (TimedLock lock_combats = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Combats).SyncRoot))
                {
                    DialogControleur.DC.ServerData.Deroulement.Combats.Remove(select_combat);
                }



            }
            else
            {
                // updater les tables qui dépendetn du combat (rencontre, tableau, poule) et remonter la plupart des rencontre a l'envers
                var ls = select_combat.Update(DialogControleur.DC.ServerData);

                using (TimedLock lock_results_feuilles = TimedLock.Lock(((ICollection)DialogControleur.DC.ResultsFeuilles).SyncRoot))
                {
                    foreach (Feuille donnee in ls) DialogControleur.DC.ResultsFeuilles.Add(donnee);
                }
                using (TimedLock lock_results_combats = TimedLock.Lock(((ICollection)DialogControleur.DC.ResultsCombats).SyncRoot))
                {
                    // update JudokaTV
                    DialogControleur.DC.ResultsCombats.Add(select_combat, false);
                }


                // The XML is built while the Feuilles collection is locked and is sent once the
                // lock is released.
                try
                {
                    System.Xml.Linq.XElement n = null;

                    using (TimedLock lock_feuilles = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Feuilles).SyncRoot))
                    {
                        // maj du xml
                        n = select_combat.ToXml(DialogControleur.DC.ServerData);
                    }

                    // send combat result to server
                    Deroulement.SendResultCombat(DialogControleur.DC.Connection.Client, n);
                }
                catch (Exception ex)
                {
                    // Only the first failure throws. The finally block still saves to file and
                    // queues the list refresh before the exception leaves the method.
                    if (non_transmi == 0)
                    {
                        non_transmi++;
                        throw new ConnexionException("Connection perdue", ex);
                    }
                }
                finally
                {
                    // save on file
                    Tools.FileTools.SaveInFile();

                    // maj affichage
                    OutilsTools.ExecOnUiThread(System.Windows.Application.Current, new Action(() =>
                    {
                        // The combat list is emptied and rebuilt by UpdateListCombat on the UI
                        // thread at normal priority.
                        DialogControleur.CS.Combats.Clear();
                        DialogControleur.DC.UpdateListCombat();
                    }), DispatcherPriority.Normal);

                }
            }

        }

        public void UpdateRencontresFromEdit()
        {


           
        }

        /// <summary>
        /// Settles rencontres in CS.Rencontres that lack one or both judokas, skipping complete
        /// ones. With both missing the winner is 0 and the score 0–0. With one missing, the present
        /// side gets 100: for example judoka1 null and judoka2 set gives 0–100 with a null winner.
        /// Connection errors are kept and thrown after the loop, so every rencontre is still
        /// processed.
        /// </summary>
        public void UpdateRencontre()
        {

            // A copy is iterated because each pass queues a UI callback that clears and refills
            // CS.Rencontres.
            var rencontres = DialogControleur.CS.Rencontres.ToList();
            ConnexionException erreur_connexion = null;
            bool update_combat = false ;

            foreach (Rencontre rencontre in rencontres)
            {
                if (rencontre.judoka1 != null && rencontre.judoka2 != null)
                {
                    continue;
                }


                int? vainqueur = null;
                int totalScore1 = 0;
                int totalScore2 = 0;
                if (rencontre.judoka1 == null && rencontre.judoka2 == null)
                {
                    vainqueur = 0;
                }
                else
                {
                    if (rencontre.judoka1 == null)
                    {
                        totalScore2 = 100;
                    }
                    else if (rencontre.judoka2 == null)
                    {
                        totalScore1 = 100;
                    }
                }
                // The four counts are zero and both fighters are marked E1Normal, since no bout
                // took place.
                rencontre.Save(vainqueur, totalScore1, totalScore2, 0, 0, 0, 0, EtatCombattantEnum.E1Normal, EtatCombattantEnum.E1Normal);

                // A non-null result is a combat that this rencontre's result settled; null means
                // the combat is still open.
                Combat combat = rencontre.UpdateCombat(null, DialogControleur.DC.ServerData);

                if (combat != null)
                {
                    update_combat = true;
                    // The combat is re-saved with its own current field values.
                    combat.Save(combat.vainqueur, combat.score1, combat.score2, combat.kinza1, combat.kinza2, combat.penalite1, combat.penalite2, combat.nbVictoire1, combat.nbVictoire2, (EtatCombattantEnum)combat.etatJ1, (EtatCombattantEnum)combat.etatJ2, DialogControleur.DC.ServerData);

                    if (DialogControleur.DC.ServerData.competition.afficheAnimationVainqueur)
                    {
                        Equipe equipe_vainqueur = null;
                        using (TimedLock lock_equipes = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Participants.Equipes).SyncRoot))
                        {
                            // The combat's winner id is looked up among teams, and the animation
                            // gets side 1 or 2 by comparing it with participant1.
                            equipe_vainqueur = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == combat.vainqueur);
                        }
                        if (equipe_vainqueur != null)
                        {
                            int vainqueur_equipe_id = (combat.vainqueur == combat.participant1 ? 1 : 2);
                            DialogControleur.SPECT.Lance_Winner("VAINQUEUR", equipe_vainqueur.libelle, "", "", true, vainqueur_equipe_id);
                        }

                    }

                     // The sheets returned by Update are not collected here, unlike in SaveCombat.
                     combat.Update(DialogControleur.DC.ServerData); // update les tables de deroulement
                }

                using (TimedLock lock_results_rencontres = TimedLock.Lock(((ICollection)DialogControleur.DC.ResultsRencontres).SyncRoot))
                {
                    DialogControleur.DC.ResultsRencontres.Add(rencontre, false);
                }


                try
                {
                    // maj du xml
                    System.Xml.Linq.XElement n = rencontre.ToXml();

                    // send combat result to server
                    Deroulement.SendResultRencontre(DialogControleur.DC.Connection.Client, n);
                }
                catch (Exception ex)
                {
                    // The error is stored rather than thrown so the loop carries on. It is raised
                    // after the last rencontre.
                    if (non_transmi == 0)
                    {
                        non_transmi++;
                        erreur_connexion = new ConnexionException("Connection perdue", ex);
                    }
                }
                finally
                {
                    // save on file
                    Tools.FileTools.SaveInFile();

                    // maj affichage
                    OutilsTools.ExecOnUiThread(System.Windows.Application.Current, new Action(() =>
                    {
                        // This rebuild reads CurrentCombat.id, so a current combat must be
                        // selected when the callback runs. It keeps rencontres with no winner and
                        // both judokas, ordered by programmation.
                        using (TimedLock lock_rencontres = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Rencontres).SyncRoot))
                        {
                            DialogControleur.CS.Rencontres.Clear();

                            foreach (Rencontre r in DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.vainqueur == null && o.judoka1 != null && o.judoka2 != null && o.combat == DialogControleur.DC.GestionCombat.CurrentCombat.id).OrderBy(o => o.programmation))
                            {
                                DialogControleur.CS.Rencontres.Add(r);
                            }
                        }

                        // update_combat is never reset inside the loop, so once any rencontre
                        // closes a combat every later callback also rebuilds the combat list.
                        if (update_combat)
                        {
                            using (TimedLock lock_combat = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Combats).SyncRoot))
                            {
                                DialogControleur.CS.Combats.Clear();

                                // Pending combats are those without a winner and with both
                                // participants known, ordered by programmation.
                                foreach (Combat combat2 in DialogControleur.DC.ServerData.Deroulement.Combats.Where(o => o.vainqueur == null && o.participant1 != null && o.participant2 != null).OrderBy(o => o.programmation))
                                {
                                    DialogControleur.CS.Combats.Add(combat2);
                                }
                            }

                        }

                        // An empty combat list hides the grid and shows the waiting message
                        // through MI_In(true, ...); otherwise the grid is shown and the message
                        // cleared.
                        if (DialogControleur.CS.Combats.Count == 0)
                        {
                            DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Hidden;
                            DialogControleur.DC.MI_In(true, "Attente de nouveaux combats ...");
                        }
                        else
                        {
                            DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Visible;
                            DialogControleur.DC.MI_In(false, "Attente de nouveaux combats ...");
                        }
                    }), DispatcherPriority.Normal);

                }
            }

            if (erreur_connexion != null) throw erreur_connexion;
        }

        /// <summary>
        /// Saves the current team bout. It reads the stored rencontre by the selected one's id and
        /// computes totals. After saving, it notifies GestionJudoTV and, if the bout settles its
        /// combat, stamps rest times and saves and propagates that combat. It then records the
        /// result, sends it, writes to file and refreshes the lists.
        /// </summary>
        public void SaveRencontre(int? vainqueur)
        {
            bool update_combat = false ;

            Rencontre select_rencontre = DialogControleur.DC.GestionCombat.CurrentRencontre;
            Combat select_combat = DialogControleur.DC.GestionCombat.CurrentCombat;

            Score score = DialogControleur.DC.GestionCombat.GestionScore.Score;

            // A missing selection searches for id 0.
            Rencontre r = DialogControleur.DC.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.id == (select_rencontre?.id ?? 0));

            // rentrer les juktas pour ne pas les perdre quand on met une victoire par fb
            r.judoka1 = select_rencontre?.judoka1 ?? 0;
            // A null selection writes 0 into both judoka fields.
            r.judoka2 = select_rencontre?.judoka2 ?? 0;

            // 063 TOTAL SCORE POUL ATTRIB DES POINTS EN CHAMP ...

            int totalScore1 = score.Ippon1 * 100 + score.Waza1 * 10 + score.Yuko1;
            // Same weighting as SaveCombat: ippon ×100, waza ×10, yuko ×1.
            int totalScore2 = score.Ippon2 * 100 + score.Waza2 * 10 + score.Yuko2;

            // In a Pro League competition, the helper's first value becomes side 1's total and its
            // last value side 2's, replacing the weighted totals.
            if (DialogControleur.DC.ServerData.competition.IsProLeague())
            {
                var ps = OutilsTools.getScoresProLeague(score.Waza1, score.Ippon1, score.Yuko1, score.Shido1, score.EtatCombattant1, score.Waza2, score.Ippon2, score.Yuko2, score.Shido2, score.EtatCombattant2);

                totalScore1 = ps.First();
                totalScore2 = ps.Last();
            } else
            {
                // Otherwise, if side 2 is in any state other than E1Normal or E7Disqualifiee, side
                // 1 is set to 100, and likewise in reverse. The shido checks run last and override
                // both. For example, side 1 with 2 waza (20) against side 2 with 3 shido ends with
                // side 1 at 100. If both sides reach 3 shido, both totals become 100.
                if (score.EtatCombattant2 != EtatCombattantEnum.E1Normal && score.EtatCombattant2 != EtatCombattantEnum.E7Disqualifiee)
                {// si a -80g ou abstenu
                    totalScore1 = 100; // par défaut
                }
                if (score.EtatCombattant1 != EtatCombattantEnum.E1Normal && score.EtatCombattant1 != EtatCombattantEnum.E7Disqualifiee)
                {// si a -80g ou abstenu
                    totalScore2 = 100; // par défaut
                }
                if (score.Shido1 >= 3) totalScore2 = 100;
                if (score.Shido2 >= 3) totalScore1 = 100;

            }

            // Shido then ippon counts fill the four count positions, followed by both fighters'
            // states.
            r.Save(vainqueur, totalScore1, totalScore2, score.Shido1, score.Shido2, score.Ippon1, score.Ippon2, score.EtatCombattant1, score.EtatCombattant2);
            //envoyer dans le NWINP
            DialogControleur.DC.GestionJudoTV.EnvoieChangementScoreEquipe();
            // The winner sent here is read back from r after Save.
            DialogControleur.DC.GestionJudoTV.EnvoieFinCombat(r.vainqueur);

            // SET VAINQUEUR sur spect
            if (select_combat == null)
            {
                if (DialogControleur.DC.ServerData.competition.afficheAnimationVainqueur)
                {
                    int vainqueur_equipe_id = (r.vainqueur == r.judoka1 ? 1 : 2);
                    Judoka judVainqueur = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == r.vainqueur);

                    if (judVainqueur != null)
                    {
                        DialogControleur.SPECT.Lance_Winner("VAINQUEUR", judVainqueur.prenom + " " + judVainqueur.nom, "", "", judVainqueur.sexe, vainqueur_equipe_id);
                    }
                }
            }

            // Si la fin d'une rencontre clot une rencontre de tableau alors à met a jour le tableau 
            Combat combat = r.UpdateCombat(null,DialogControleur.DC.ServerData);

            // When the bout settles the combat, the combat's winner id is stored on
            // SPECT.vainqueur_equipe_id, and the winner button is shown if it exists. Both
            // participants are stamped with the same time, and the combat is re-saved with its own
            // values and propagated.
            if (combat != null)
            {
                DialogControleur.SPECT.vainqueur_equipe_id = combat.vainqueur ;
                if (DialogControleur.CS.BtnAfficherVainqueur != null) DialogControleur.CS.BtnAfficherVainqueur.Visibility = System.Windows.Visibility.Visible;

                update_combat = true;
                Participant p1 = null;
                Participant p2 = null;

                using (TimedLock lock_participants = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Participants).SyncRoot))
                {
                    p1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant1 && o.phase == combat.phase);
                    p2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant2 && o.phase == combat.phase);
                }

                DateTime date = DateTime.Now;

                if (p1 != null) p1.dernierCombat = date;
                if (p2 != null) p2.dernierCombat = date;

                combat.Save(combat.vainqueur, combat.score1, combat.score2, combat.kinza1, combat.kinza2, combat.penalite1, combat.penalite2, combat.nbVictoire1, combat.nbVictoire2, (EtatCombattantEnum)combat.etatJ1, (EtatCombattantEnum)combat.etatJ2, DialogControleur.DC.ServerData);


                combat.Update(DialogControleur.DC.ServerData); // update les tables de deroulement
            }

            // Recorded in ResultsRencontres before transmission, so the result is kept even if the
            // send fails.
            using (TimedLock lock_rencontres = TimedLock.Lock(((ICollection)DialogControleur.DC.ResultsRencontres).SyncRoot))
            {
                DialogControleur.DC.ResultsRencontres.Add(r, false);
            }

            try
            {
                // maj du xml
                System.Xml.Linq.XElement n = r.ToXml();

                // send combat result to server
                Deroulement.SendResultRencontre(DialogControleur.DC.Connection.Client, n);
            }
            catch (Exception ex)
            {
                // Only the first failure throws. The finally block still runs before the exception
                // propagates.
                if (non_transmi == 0)
                {
                    non_transmi++;
                    throw new ConnexionException("Connection perdue", ex);
                }
            }
            finally
            {
                // save on file
                Tools.FileTools.SaveInFile();

                // maj affichage
                OutilsTools.ExecOnUiThread(System.Windows.Application.Current, new Action(() =>
                {
                    // Removes the saved rencontre from the list. It then looks up the team
                    // composition of the current combat, using -999 when none is selected, and
                    // alerts if that composition is not validated.
                    DialogControleur.CS.Rencontres.Remove(select_rencontre);

                    var cs = DialogControleur.DC.CompositionCombat.FirstOrDefault(o => o.Combat == (select_combat?.id ?? -999));

                    if (cs != null && !cs.Valid)
                    {
                        LogTools.Alert("La Composition d'équipe n'est pas validée. Veuillez la valider !", "Composition d'équipe", "OK");
                    }

                    // The combat list is rebuilt only when this save settled a combat; the
                    // visibility check below runs either way.
                    if (update_combat)
                    {
                        using (TimedLock lock_combat = TimedLock.Lock(((ICollection)DialogControleur.DC.ServerData.Deroulement.Combats).SyncRoot))
                        {
                            DialogControleur.CS.Combats.Clear();

                            foreach (Combat combat2 in DialogControleur.DC.ServerData.Deroulement.Combats.Where(o => o.vainqueur == null && o.participant1 != null && o.participant2 != null).OrderBy(o => o.programmation))
                            {
                                DialogControleur.CS.Combats.Add(combat2);
                            }
                        }
                    }
                    if (DialogControleur.CS.Combats.Count == 0)
                    {
                        DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Hidden;
                        DialogControleur.DC.MI_In(true, "Attente de nouveaux combats ...");
                    }
                    else
                    {
                        DialogControleur.CS.GridCombat.Visibility = System.Windows.Visibility.Visible;
                        DialogControleur.DC.MI_In(false, "Attente de nouveaux combats ...");
                    }
            }), DispatcherPriority.Normal);

            }
        }

        /// <summary>
        /// Returns the current combat only when GestionTemps reports IsStartCombat; otherwise it
        /// returns null.
        /// </summary>
        public Combat CanDeleteCombat()
        {
            if (!DialogControleur.DC.GestionCombat.GestionTemps.IsStartCombat) return null;

            return DialogControleur.DC.GestionCombat.CurrentCombat;
        }
    }
}
