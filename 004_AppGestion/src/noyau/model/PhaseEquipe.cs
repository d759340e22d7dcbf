/*
 * Builds and ranks a team-event phase, where each Participant.judoka and each Combat side holds a
 * team id. CreerCombatsPoules makes the pool bouts and AffecterCombatPoules fills them.
 * CreerCombatsTableau makes the bracket's main, repechage and barrage Feuille/Combat pairs, linked
 * by dotted reference strings, and AffecterCombatTableau places teams in its first round. Both
 * Creer paths end by drawing the epreuve each bout opens with (first_rencontre), and the
 * Affectation methods spread bouts over Groupe_Combats with their mat and start time. The ranking
 * methods work only once every bout has a vainqueur, then copy each team's rank onto its members'
 * EpreuveJudoka rows; data moves through the passed JudoEntities context and the shared
 * DialogControleur.DC cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppGestion.noyau.Tools;
using Tools.Outils;
using AppGestion.Controles;

namespace AppGestion.noyau.model
{

    /// <summary>
    /// Bracket bouts use the sign of niveau as a category, as set by the Creer methods:
    /// main-bracket bouts run from the starting level down to 1 (the final), barrages sit at 0, and
    /// repechage bouts are negative. The epreuve draw and the ranking code both split levels on
    /// these ranges.
    /// </summary>
    public class PhaseEquipe : Phase
    {
        /// <summary>
        /// Index into the epreuve list of the last epreuve drawn for a bracket level. It is static,
        /// so every PhaseEquipe shares it. TirerRencontreTableau adds it to the indexes to avoid
        /// for the next level, so consecutive levels differ when the draw is random. Both draw
        /// methods reset it to -1 when they finish, and -1 matches no list index.
        /// </summary>
        private static int _last = -1;

        /// <summary>
        /// Removes the phase through the context, then refreshes the clients for every mat the
        /// phase's bouts used.
        /// </summary>
        public override void Remove(JudoEntities DC)
        {
            // The mat list is read before the phase is removed, so the mats it used are still
            // known when they are refreshed below.
            List<int?> Tapis = DC.ListeTapisPhase(this.id).ToList();
            DC.RemovePhaseEquipe(this.id);
            // Null and zero entries are skipped, and only real mat ids are passed to UpdateTapis.
            foreach (int id in Tapis.Where(o => o != null && o != 0))
            {
                DialogControleur.DC.GestionClients.UpdateTapis(id);
            }
        }

        /// <summary>
        /// Affectation des combats pour les poules equipe
        /// </summary>
        protected override void AffecterCombatPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt, bool validate)
        {
            // Participants, bouts and pools of the phase are each loaded once and then filtered in
            // memory for each pool.
            var listParticipant = DC.Participant.Where(c => c.phase == this.id).ToList();
            var listeCombats = DC.Combat.Where(c => c.phase == this.id).ToList();
            var listPoules = DC.Poule.Where(p => p.phase == this.id).ToList();
            foreach (var poule in listPoules)
            {
                // Sorting by position makes a list index equal the 0-based pool position stored in
                // combat.positionJ1/positionJ2 by CreerCombatsPoules.
                var particip = listParticipant.Where(p => p.poule == poule.numero).OrderBy(o => o.position).ToList();
                var nbReel = particip.Count;
                // A pool that is short of nbJudokaPoule gets one null entry, so lookups at that
                // position yield no team. Positions past the end of the list are caught by the
                // Count check below, which gives the same result.
                if (particip.Count != this.nbJudokaPoule)
                {
                    particip.Add(null);
                }
                // The bout order is computed for the real team count, not the planned pool size,
                // so the renumbering below follows the order for the teams actually present.
                var listeOrdresCombats = GetOrdreCombatPoule(DC, nbReel);
                var num = poule.numero.ToString();
                // The shared team list is locked through its SyncRoot for the whole pass, because
                // the validation below searches it.
                using (TimedLock.Lock(((System.Collections.ICollection)DialogControleur.DC.equipes).SyncRoot))
                {
                    foreach (var combat in listeCombats.Where(c => c.phase == this.id && c.reference == num))
                    {
                        if (mt != null)
                        {
                            mt(true, "Affectation des combats");
                        }
                        // Example: a pool planned for 4 with teams A, B, C becomes [A, B, C,
                        // null]. A bout with positionJ1 2 gets C, and one with positionJ1 3 gets
                        // null.
                        if (particip.Count > combat.positionJ1 && particip.ElementAt(combat.positionJ1) != null)
                        {
                            combat.participant1 = particip.ElementAt(combat.positionJ1).judoka;
                        }
                        else
                        {
                            combat.participant1 = null;
                        }
                        // When validating, a bout with an empty side, or with a team id no longer
                        // found in DialogControleur.DC.equipes, is removed from the context
                        // instead of being kept. The continue stops any further filling of that
                        // bout.
                        if (validate)
                        {
                            if (combat.participant1 == null || DialogControleur.DC.equipes.FirstOrDefault(o => o.id == combat.participant1) == null)
                            {
                                DC.Combat.Remove(combat);
                                continue;
                            }
                        }
            
                        // Same position lookup as for participant1, applied to the second side.
                        if (particip.Count > combat.positionJ2 && particip.ElementAt(combat.positionJ2) != null)
                        {
                            combat.participant2 = particip.ElementAt(combat.positionJ2).judoka;
                        }
                        else
                        {
                            combat.participant2 = null;
                        }
                        // The renumbering below sits inside this validate block, so bout numbers
                        // are changed only on a validating pass.
                        if (validate)
                        {
                            if (combat.participant2 == null || DialogControleur.DC.equipes.FirstOrDefault(o => o.id == combat.participant2) == null)
                            {
                                DC.Combat.Remove(combat);
                                continue;
                            }                        

                        // The order list uses 1-based positions while bouts store 0-based ones,
                        // hence the +1. Example: a bout with positions 0 and 2 matches the entry
                        // for positions 1 and 3 and takes its ordre as numero. When nothing
                        // matches, the bout keeps its number.
                        var ordre = listeOrdresCombats.FirstOrDefault(o => o.positionJ1 == combat.positionJ1 + 1 && o.positionJ2 == combat.positionJ2 + 1);
                        if (ordre != null)
                        {
                            combat.numero = ordre.ordre;
                        }
                        }
                    }
                }

            }

            // Removals and assignments are saved before ReoderCombat runs, so it works on the
            // saved set of bouts.
            DC.SaveChanges();
            if (validate)
            {
                this.ReoderCombat(DC);
            }
        }

        /// <summary>
        /// Affectation des combats pour les tableau equipe
        /// </summary>
        protected override void AffecterCombatTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // Participants are placed in the order the query returns them. Every pick below is
            // limited to bouts at the highest niveau, which is the first round of the main
            // bracket.
            var participants = DC.Participant.Where(c => c.phase == this.id).ToList();
            var combats = DC.Combat.Where(c => c.phase == this.id).ToList();
            foreach (var participant in participants)
            {
                if (mt != null)
                {
                    mt(true, "Affectation des combats");
                }
                // The teams first fill the participant1 slot of every first-round bout, and only then the
                // participant2 slots. For example, 6 teams and 4 bouts give 4 first slots and 2
                // second slots, so two bouts keep an empty second side.
                var combat = combats.FirstOrDefault(o => o.participant1 == null && o.phase == this.id && o.niveau == combats.Max(c => c.niveau));
                if(combat == null)
                {
                    combat = combats.FirstOrDefault(o => o.participant2 == null && o.niveau == combats.Max(c => c.niveau));
                    if(combat != null)
                    {
                        combat.participant2 = participant.judoka;
                        // Filling a side marks the bout as not virtual and clears any earlier
                        // winner, so a re-run of the placement starts clean.
                        combat.virtuel = false;
                        combat.vainqueur = null;
                    }
                }
                else
                {
                    combat.participant1 = participant.judoka;
                    combat.virtuel = false;
                    combat.vainqueur = null;
                }
            }
            // After this save the first-round bouts are reloaded and every side still empty is set
            // to 0.
            DC.SaveChanges();

            combats = DC.Combat.Where(c => c.phase == this.id).ToList();
            int niveauMax = combats.Max(c => c.niveau);
            foreach (var combat in combats.Where(c => c.niveau == niveauMax))
            {
                // A side is zeroed when it is null or, unless linkTab is set, when its id names no
                // Equipe row. With linkTab, the -1 placeholder teams made by CreerParticipant are
                // kept as they are.
                if (combat.participant1 == null || (!this.linkTab && DC.Equipe.FirstOrDefault(o => o.id == combat.participant1) == null))
                {
                    combat.participant1 = 0;
                }
                if (combat.participant2 == null || (!this.linkTab && DC.Equipe.FirstOrDefault(o => o.id == combat.participant2) == null))
                {
                    combat.participant2 = 0;
                }
            }
            DC.SaveChanges();
        }

        /// <summary>
        /// Creation des combats pour les poules equipe
        /// </summary>
        protected override void CreerCombatsPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // Every pool gets the same bout pattern, built from the planned nbJudokaPoule, and
            // AffecterCombatPoules later adapts it to the real team counts.
            for (int n_poule = 0; n_poule < this.nbPoules; n_poule++)
            {

                var nb_judoka = this.nbJudokaPoule;
                var listeOrdresCombats = GetOrdreCombatPoule(DC, nb_judoka);

                int ordre = 0;
                foreach (var ordreCombat in listeOrdresCombats)
                {
                    if (mt != null)
                    {
                        mt(true, "génération des combats");
                    }
                    ordre++;
                    // The order list numbers positions from 1, and bouts store them from 0. The
                    // reference is the pool number as text, which AffecterCombatPoules,
                    // AffectationGroupePoule and ClassementPoule all use to find a pool's bouts.
                    var combat = this.CreateCombat();
                    combat.positionJ1 = ordreCombat.positionJ1 - 1;
                    combat.positionJ2 = ordreCombat.positionJ2 - 1;
                    combat.numero = ordre;
                    combat.reference = (n_poule + 1).ToString();
                    combat.niveau = ordreCombat.niveau;
                    DC.Combat.Add(combat);
                }

            }
            // The bouts are saved first, so TirerRencontrePoule can load them from the context.
            DC.SaveChanges();
            TirerRencontrePoule(DC, mt);
        }

        /// <summary>
        /// Tirage des epreuves pour les poules equipe
        /// </summary>
        private void TirerRencontrePoule(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            if (mt != null)
            {
                mt(true, "génération des combats");
            }
            var combats = DC.Combat.Where(o => o.phase == this.id).ToList();
            // The epreuves taken are those linked to this team event. The ElementAt calls below
            // need at least one of them.
            var epreuves = DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == epreuve).ToList();
            vue_epreuve_equipe ee = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve);
            bool isTousEpreuves = false;
            if(ee != null)
            {
                isTousEpreuves = ee.type == 1;
            }
            // Both branches choose one index, 0 or drawn by GetRandom over the epreuve count when
            // the competition uses random bouts. Every bout of the phase, virtual or not, then
            // opens with that same epreuve.
            if(isTousEpreuves)
            {
                int n = 0;
                if (DialogControleur.DC.competition.isRandomCombat)
                {
                    n = OutilsTirageCalcul.GetRandom(epreuves.Count);
                }
                foreach (var combat in combats)
                {
                    combat.first_rencontre = epreuves.ElementAt(n).id;
                }
            }
            else
            {
                int noEpreuveHommes = 0;
                if (DialogControleur.DC.competition.isRandomCombat)
                {
                    noEpreuveHommes = OutilsTirageCalcul.GetRandom(epreuves.Count);
                }
                foreach (var combat in combats) //On traite aussi les virtuels pour les usages futures
                {
                    combat.first_rencontre = epreuves.ElementAt(noEpreuveHommes).id;
                }
            }

            DC.SaveChanges();

            // Resets the shared last-drawn index so the next draw starts with nothing to avoid.
            _last = -1;
        }

        /// <summary>
        /// Creation des combats pour les tableau equipe
        /// </summary>
        protected override void CreerCombatsTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // The steps run in this order because each continues the running bout number (ordre)
            // of the previous one. The barrages look up repechage sheets by reference, so they
            // come after CreerCombatsRepechage, and the epreuve draw needs every sheet in place,
            // so it comes last.
            int ordre_dept = this.CreerCombatsTableauPrincipal(DC, mt);
            ordre_dept = this.CreerCombatsRepechage(DC, mt, ordre_dept);
            ordre_dept = this.CreerCombatsBarrages(DC, mt, ordre_dept, 3);
            ordre_dept = this.CreerCombatsBarrages(DC, mt, ordre_dept, 5);
            ordre_dept = this.CreerCombatsBarrages(DC, mt, ordre_dept, 7);
            this.TirerRencontreTableau(DC, mt);
        }

        /// <summary>
        /// Creation des combats pour les tableau principal
        /// </summary>
        private int CreerCombatsTableauPrincipal(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // CalculeNiveau turns the team count into the number of bracket levels. Level n holds
            // 2^(n-1) bouts, so with 3 levels there are 4 first-round bouts, 2 semifinals and 1
            // final.
            int nb_judoka = this.nbJudoka;

            int niveau_depart = OutilsTirageCalcul.CalculeNiveau(nb_judoka);
            int niveau = niveau_depart;
            int ordre = 0;

            var combatFeuilles = new Dictionary<Combat, Feuille>();
            while (niveau > 0)
            {
                int nb_combats = (int)Math.Pow(2, niveau - 1);
                for (int numero = 0; numero < nb_combats; numero++)
                {
                    if (mt != null)
                    {
                        mt(true, "génération des combats");
                    }
                    // Only first-round sheets keep ref1/ref2 as "0". Every later sheet points at
                    // its two feeding sheets through its own reference plus ".1" and ".2".
                    var reference = OutilsTirageCalcul.CalculeRef(niveau, numero, false);
                    var r1 = "0";
                    var r2 = "0";
                    if (niveau_depart != niveau)
                    {
                        r1 = reference + ".1";
                        r2 = reference + ".2";
                    }

                    // ordre runs across all levels. With 3 levels the first round gets 1 to 4, the
                    // semifinals 5 and 6 and the final 7, and the bout number equals the sheet
                    // ordre.
                    ordre++;
                    var feuille = this.CreateFeuille();
                    feuille.niveau = niveau;
                    feuille.numero = numero + 1;
                    feuille.ordre = ordre;
                    feuille.ref1 = r1;
                    feuille.ref2 = r2;
                    feuille.reference = reference;
                    feuille.repechage = false;
                    // typeSource marks first-round sheets, whose sides come straight from team
                    // positions rather than from earlier bouts.
                    feuille.typeSource = (niveau_depart == niveau);
                    DC.Feuille.Add(feuille);

                    var combat = this.CreateCombat();
                    combat.niveau = niveau;
                    combat.numero = ordre;
                    combat.reference = reference;
                    // First-round bouts take consecutive position pairs from the sheet order:
                    // ordre 1 gives 1 and 2, and ordre 2 gives 3 and 4.
                    if (niveau_depart == niveau)
                    {
                        combat.positionJ1 = (feuille.ordre * 2) - 1;
                        combat.positionJ2 = feuille.ordre * 2;
                    }
                    DC.Combat.Add(combat);
                    combatFeuilles.Add(combat, feuille);

                }
                niveau--;
            }
            // The sheets are linked to their bouts only after the first save, so that the bout ids
            // are available.
            DC.SaveChanges();

            foreach (var couple in combatFeuilles)
            {
                couple.Value.combat = couple.Key.id;
            }

            DC.SaveChanges();

            // The last ordre used is returned so the repechage numbering continues from it.
            return ordre;
        }


        /// <summary>
        /// Creation des combats de repechage
        /// </summary>
        private int CreerCombatsRepechage(JudoEntities DC, OutilsTools.MontreInformation2 mt, int ordre_dept)
        {
            var combatFeuilles = new Dictionary<Combat, Feuille>();

            int nb_judoka = this.nbJudoka;
            int niveau_depart = OutilsTirageCalcul.CalculeNiveau(nb_judoka);
            // A stored level of 1000 stands for the default, one level below the start for the
            // repechage level and the starting level for the repêchés. Either value is also capped
            // at that default.
            int niveau_repechage = Math.Min(this.niveauRepechage2 == 1000 ? niveau_depart - 1 : this.niveauRepechage2, niveau_depart - 1);
            int niveau_repeches = Math.Min(this.niveauRepeches2 == 1000 ? niveau_depart : this.niveauRepeches2, niveau_depart);

            // niveauFeuille starts at 1 and drops by 2 for each main level, even when a level
            // makes no sheet. Example with 4 levels: the skipped start level moves it to -1, level
            // 3 makes sheets at -1 and -2, and level 2 makes sheets at -3 and -4. This keeps every
            // repechage level negative.
            int niveau = niveau_depart;
            // cpt_pass counts the main levels that produced a repechage pair. Its parity decides
            // below whether the second sheet uses the reference as is or its InverseRef form.
            int cpt_pass = 0;
            bool passage_repechage = false;
            int ordre = ordre_dept;
            int niveauFeuille = 1;

            string r1 = "0";
            string r2 = "0";
            while (niveau > 0)
            {
                int nb_combats = (int)Math.Pow(2, niveau - 1);
                for (int numero = 0; numero < nb_combats; numero++)
                {
                    // Main levels at or above the repêchés level, as well as the final, produce no
                    // repechage bouts.
                    if (niveau_repeches <= niveau || niveau <= 1)
                    {
                        continue;
                    }
                    if (mt != null)
                    {
                        mt(true, "génération des combats");
                    }
                    var reference = OutilsTirageCalcul.CalculeRef(niveau, numero, false);
                    // At or below the repechage level, each main bout gives two sheets. The ".b"
                    // sheet sits at niveauFeuille, and the "2." sheet one level lower takes the
                    // ".b" winner against the reference chosen by cpt_pass.
                    if (niveau_repechage >= niveau)
                    {
                        // On the level just below the repêchés level, the ".b" sheet is fed by the
                        // main-bracket sheets' own children. On deeper levels it is fed by the
                        // repechage sheets "2.<reference>.1" and "2.<reference>.2".
                        if (niveau == niveau_repeches - 1)
                        {
                            r1 = reference + ".1";
                            r2 = reference + ".2";
                        }
                        else
                        {
                            var reference2 = "2." + reference.Substring(0);
                            r1 = reference2 + ".1";
                            r2 = reference2 + ".2";
                        }

                        ordre++;
                        var feuille = this.CreateFeuille();
                        feuille.niveau = niveauFeuille;
                        feuille.numero = numero + 1;
                        feuille.ordre = ordre;
                        feuille.ref1 = r1;
                        feuille.ref2 = r2;
                        feuille.reference = "2." + reference + ".b";
                        feuille.repechage = true;
                        feuille.typeSource = false;
                        DC.Feuille.Add(feuille);

                        var combat = this.CreateCombat();
                        combat.niveau = niveauFeuille;
                        combat.numero = ordre;
                        combat.reference = "2." + reference + ".b";
                        DC.Combat.Add(combat);
                        combatFeuilles.Add(combat, feuille);

                        // passage_repechage makes cpt_pass rise only once per main level, however
                        // many bouts that level holds. It is cleared at the end of each level.
                        if (!passage_repechage)
                        {
                            passage_repechage = true;
                            cpt_pass++;
                        }
                        r1 = "2." + reference + ".b";
                        // Odd-numbered passes use InverseRef(reference) and even ones the
                        // reference itself, so the side fed from the main bracket alternates from
                        // level to level.
                        r2 = cpt_pass % 2 == 1 ? OutilsTirageCalcul.InverseRef(reference) : reference;

                        ordre++;
                        var feuille2 = this.CreateFeuille();
                        feuille2.niveau = niveauFeuille - 1;
                        feuille2.numero = numero + 1;
                        feuille2.ordre = ordre;
                        feuille2.ref1 = r1;
                        feuille2.ref2 = r2;
                        feuille2.reference = "2." + reference;
                        feuille2.repechage = true;
                        feuille2.typeSource = false;
                        DC.Feuille.Add(feuille2);

                        var combat2 = this.CreateCombat();
                        combat2.niveau = niveauFeuille - 1;
                        combat2.numero = ordre;
                        combat2.reference = "2." + reference;
                        DC.Combat.Add(combat2);
                        combatFeuilles.Add(combat2, feuille2);
                    }
                    else
                    {
                        // Above the repechage level, only bouts that estValideRepechage accepts
                        // get a single "2." sheet. Its sources are built as "perdant.<parent
                        // reference>.<level>".
                        if (OutilsTirageCalcul.estValideRepechage(reference, niveau_repechage))
                        {
                            var reference_pere = OutilsTirageCalcul.CalculeRefPere(reference, niveau_repechage);
                            if (niveau == niveau_repeches - 1)
                            {
                                // The last dotted part of a "perdant." reference is a level
                                // number. TirerRencontreTableau and EtablirClassementTableau parse
                                // it with int.Parse to find the losers' bouts, so it must stay
                                // numeric.
                                r1 = "perdant." + reference_pere + "." + (niveau + 1).ToString();
                                r2 = "perdant." + reference_pere + "." + niveau.ToString();
                            }
                            else if(niveau == niveau_repechage + 1)
                                {
                                string reference2 = "2." + reference.Substring(0);
                                string niveau_temp = OutilsTirageCalcul.CalculeValNiveau(reference, niveau_repechage);
                                r1 = reference2 + "." + niveau_temp ;
                                r2 = reference_pere;
                            }
                            else
                            {
                                string reference2 = "2." + reference.Substring(0);
                                string niveau_temp = OutilsTirageCalcul.CalculeValNiveau(reference, niveau_repechage);
                                r1 = reference2 + "." + niveau_temp;
                                r2 = "perdant." + reference_pere + "." + niveau.ToString();
                            }
                            ordre++;
                            var feuille = this.CreateFeuille();
                            feuille.niveau = niveauFeuille - 1;
                            feuille.numero = numero + 1;
                            feuille.ordre = ordre;
                            feuille.ref1 = r1;
                            feuille.ref2 = r2;
                            feuille.reference = "2." + reference;
                            feuille.repechage = true;
                            feuille.typeSource = false;
                            DC.Feuille.Add(feuille);

                            var combat = this.CreateCombat();
                            combat.niveau = niveauFeuille - 1;
                            combat.numero = ordre;
                            combat.reference = "2." + reference;
                            DC.Combat.Add(combat);
                            combatFeuilles.Add(combat, feuille);

                        }
                    }
                }
                niveauFeuille--;
                niveauFeuille--;
                niveau--;
                passage_repechage = false;
            }
            // As in the main bracket, sheets are linked to their bouts only after the ids exist,
            // and the next ordre value is returned.
            DC.SaveChanges();

            foreach (var couple in combatFeuilles)
            {
                couple.Value.combat = couple.Key.id;
            }

            DC.SaveChanges();
            return ordre;
        }

        /// <summary>
        /// Creation des combats de barrage
        /// </summary>
        private int CreerCombatsBarrages(JudoEntities DC, OutilsTools.MontreInformation2 mt, int ordre_dept, int barrage)
        {
            int ordre = ordre_dept;

            Feuille feuille1 = null;
            Feuille feuille2 = null;

            string r1 = "0";
            string r2 = "0";

            // barrage 3, 5 or 7 picks two source sheets by fixed reference and builds "3.1", "5.1"
            // or "7.1". Any other value leaves both refs at "0", so nothing is created. A cleared
            // barrage flag returns at once with ordre unchanged.
            switch (barrage)
            {
                case 3:
                    if (!barrage3)
                    {
                        return ordre;
                    }

                    // With both niveauRepechage and niveauRepeches at 0, the bronze barrage
                    // opposes the losers of the main sheets "1.1" and "1.2", with their level
                    // appended. Otherwise it opposes the winners of the repechage sheets "2.1.1"
                    // and "2.1.2".
                    if (niveauRepechage == 0 && niveauRepeches == 0)
                    {
                        feuille1 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "1.1");
                        r1 = feuille1 != null ? "perdant." + feuille1.reference + "." + feuille1.niveau.ToString() : "0";
                        feuille2 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "1.2");
                        r2 = feuille2 != null ? "perdant." + feuille2.reference + "." + feuille2.niveau.ToString() : "0";
                    }
                    else
                    {
                        feuille1 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.1");
                        r1 = feuille1 != null ? feuille1.reference : "0";
                        feuille2 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.2");
                        r2 = feuille2 != null ? feuille2.reference : "0";
                    }
                    break;
                case 5:
                    if (!barrage5)
                    {
                        return ordre;
                    }
                    // Barrage 5 takes the losers of "2.1.1" and "2.1.2", and barrage 7 the losers
                    // of their ".b" sheets. The ".0" suffix is read as level 0 wherever "perdant."
                    // references are parsed.
                    feuille1 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.1");
                    r1 = feuille1 != null ? "perdant." + feuille1.reference + ".0" : "0";
                    feuille2 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.2");
                    r2 = feuille2 != null ? "perdant." + feuille2.reference + ".0" : "0";
                    break;
                case 7:
                    if (!barrage7)
                    {
                        return ordre;
                    }
                    feuille1 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.1.b");
                    r1 = feuille1 != null ? "perdant." + feuille1.reference + ".0" : "0";
                    feuille2 = DC.Feuille.FirstOrDefault(o => o.phase == this.id && o.reference == "2.1.2.b");
                    r2 = feuille2 != null ? "perdant." + feuille2.reference + ".0" : "0";
                    break;

            }

            // The barrage is built only when both sources exist. It sits at level 0 with number 0,
            // and EtablirClassementTableau looks its bout up by the reference built here.
            if (r1 != "0" && r2 != "0")
            {
                ordre++;
                var feuille = this.CreateFeuille();
                feuille.niveau = 0;
                feuille.numero = 0;
                feuille.ordre = ordre;
                feuille.ref1 = r1;
                feuille.ref2 = r2;
                feuille.reference = barrage.ToString() + ".1";
                feuille.repechage = true;
                feuille.typeSource = false;
                DC.Feuille.Add(feuille);

                var combat = this.CreateCombat();
                combat.niveau = 0;
                combat.numero = ordre;
                combat.reference = barrage.ToString() + ".1";
                DC.Combat.Add(combat);
                // Saved twice, once to obtain the bout id and once to store it on the sheet.
                DC.SaveChanges();

                feuille.combat = combat.id;
                DC.SaveChanges();
            }

            return ordre;

        }

        /// <summary>
        /// Tirage des epreuves pour les tableau equipe
        /// </summary>
        private void TirerRencontreTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            if (mt != null)
            {
                mt(true, "génération des combats");
            }
            // Levels are collected from the sheets, so only bouts that have a sheet get an epreuve
            // in this draw.
            var niveaux = DC.Feuille.Where(o => o.phase == this.id).Select(o => o.niveau).Distinct().OrderByDescending(o => o).ToList();
            var combats = DC.Combat.Where(o => o.phase == this.id).ToList();
            var feuilles = DC.Feuille.Where(o => o.phase == this.id).ToList();
            int noEpreuve = 0;

            if (DialogControleur.DC.competition.isRandomCombat)
            {
                var epreuves = DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == epreuve).ToList();
                // Random draw: epreuves with sexe 1 and 0 are each sorted by name, then re-sorted
                // so names containing "-" come first. The two lists are interleaved as 1,0,1,0 and
                // so on, and epreuves with any other sexe value are left out.
                var epHmm = epreuves.Where(o => o.sexe == 1).OrderBy(o => o.nom).Cast<vue_epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
                var epFmm = epreuves.Where(o => o.sexe == 0).OrderBy(o => o.nom).Cast<vue_epreuve>().OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
                int maxEp = Math.Max(epHmm.Count, epFmm.Count);
                List<vue_epreuve> TousEpreuves = new List<vue_epreuve>();
                for (int i = 0; i < maxEp; i++)
                {
                    if (i < epHmm.Count) TousEpreuves.Add(epHmm[i]);
                    if (i < epFmm.Count) TousEpreuves.Add(epFmm[i]);
                }
                // One random start index serves all three groups of levels: main levels from the
                // final outward, repechage levels from the most negative, then the barrage level.
                // Each group begins again at the start index.
                noEpreuve = OutilsTirageCalcul.GetRandom(TousEpreuves.Count);
                int startNoEpreuveM = noEpreuve;
                var niveauxI = niveaux.Where(o => o > 0).OrderBy(o => o).ToList();
                var niveauxP = niveaux.Where(o => o < 0).OrderBy(o => o).ToList();
                var niveauxPairs = niveaux.Where(o => o == 0).OrderBy(o => o).ToList();
                foreach (var niv in niveauxI)
                {
                    TirerRencontreTableauMixte(niv, combats, feuilles, noEpreuve, TousEpreuves);
                    // Each next level takes the previous epreuve in the list, wrapping to the end.
                    // Example with 5 epreuves and start 1: level 1 gets 1, level 2 gets 0, and
                    // level 3 gets 4.
                    noEpreuve--;
                    if (noEpreuve < 0) noEpreuve = TousEpreuves.Count - 1;
                }
                noEpreuve = startNoEpreuveM;
                foreach (var niv in niveauxP)
                {
                    TirerRencontreTableauMixte(niv, combats, feuilles, noEpreuve, TousEpreuves);
                    noEpreuve--;
                    if (noEpreuve < 0) noEpreuve = TousEpreuves.Count - 1;
                }
                noEpreuve = startNoEpreuveM;
                foreach (var niv in niveauxPairs)
                {
                    TirerRencontreTableauMixte(niv, combats, feuilles, noEpreuve, TousEpreuves);
                    noEpreuve--;
                    if (noEpreuve < 0) noEpreuve = TousEpreuves.Count - 1;
                }
            }
            else
            {
                // Without a random draw, levels run from the highest down, so each call can see
                // the epreuves already set on the levels it refers to.
                foreach (var niveau in niveaux.OrderByDescending(o => o))
                {
                    TirerRencontreTableau(niveau, combats, feuilles);
                }
            }
            DC.SaveChanges();
            _last = -1;
        }

        /// <summary>
        /// Gives every bout that has a sheet at the given level the epreuve at index debut.
        /// </summary>
        private void TirerRencontreTableauMixte(int niveau, List<Combat> combats, List<Feuille> feuilles, int debut, List<vue_epreuve> epreuves)
        {
            var qq = feuilles.Where(o => o.niveau == niveau);
            foreach(var feuille in qq)
            {
                var combat = combats.FirstOrDefault(o => o.id == feuille.combat);
                if (combat != null)
                {
                    combat.first_rencontre = epreuves.ElementAt(debut).id;
                }
            }
        }

        private void TirerRencontreTableau(int niveau, List<Combat> combats, List<Feuille> feuilles)
        {
            // usedId gathers the epreuve indexes to avoid at this level. It starts with the index
            // drawn for the previous level, or -1 after a reset.
            List<int> usedId = new List<int>();
            usedId.Add(_last);
            var epreuves = DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == epreuve).ToList();

            foreach (var feuille in feuilles.Where(o => o.niveau == niveau))
            {
                // For a "perdant." source, the level in its last dotted part leads to the first
                // bout at that level, and that bout's epreuve index is avoided. first_rencontre
                // must already be set there, or .Value throws.
                if(feuille.ref1.Contains("perdant."))
                {
                    int niveau_prec = int.Parse(feuille.ref1.Split('.').Last());
                    usedId.Add(epreuves.IndexOf(epreuves.FirstOrDefault(p => p.id == combats.FirstOrDefault(o => o.niveau == niveau_prec).first_rencontre.Value)));
                }
                if (feuille.ref2.Contains("perdant."))
                {
                    int niveau_prec = int.Parse(feuille.ref2.Split('.').Last());
                    usedId.Add(epreuves.IndexOf(epreuves.FirstOrDefault(p => p.id == combats.FirstOrDefault(o => o.niveau == niveau_prec).first_rencontre.Value)));
                }
                // A repechage sheet ("2..." reference) fed straight from a main-bracket sheet
                // ("1...") also avoids the epreuve of that main bout.
                if (feuille.reference.StartsWith("2") && feuille.ref1.StartsWith("1"))
                {
                    usedId.Add(epreuves.IndexOf(epreuves.FirstOrDefault(p => p.id == combats.FirstOrDefault(o => o.reference == feuille.ref1).first_rencontre.Value)));
                }
                if (feuille.reference.StartsWith("2") && feuille.ref2.StartsWith("1"))
                {
                    usedId.Add(epreuves.IndexOf(epreuves.FirstOrDefault(p => p.id == combats.FirstOrDefault(o => o.reference == feuille.ref2).first_rencontre.Value)));
                }
            }
            int nb = 0;

            // In a Pro League competition, every level gets the event's reference epreuve, read
            // through a separate context, or index 0 when that epreuve is not in the list. The
            // avoided indexes play no part here.
            if (DialogControleur.DC.competition.IsProLeague())
            {
                using (var LocalDC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    var epreuve_equipe = LocalDC.Epreuve_Equipe.FirstOrDefault(o => o.id == epreuve);
                    if (epreuve_equipe != null)
                    {
                        nb = epreuve_equipe.epreuveRef;
                        var nb1 = epreuves.IndexOf(epreuves.FirstOrDefault(o => o.id == epreuve_equipe.epreuveRef));
                        if(nb1 == -1 )nb1 = 0;
                        nb = nb1;        
                        _last = nb;                                     
                    }
                }
            }
            else
            {
                // A random draw repeats until it hits an index not yet avoided. It gives up that
                // rule only when every index is taken, so the loop always ends. When the draw is
                // not random, nb stays 0 and every level gets the first epreuve.
                if (DialogControleur.DC.competition.isRandomCombat)
                {
                    nb = OutilsTirageCalcul.GetRandom(epreuves.Count);
                    bool libre = Enumerable.Range(0, epreuves.Count).Any(x => !usedId.Contains(x));
                    while (libre && usedId.Contains(nb))
                    {
                        nb = OutilsTirageCalcul.GetRandom(epreuves.Count);
                    }
                    _last = nb;
                }
            }
            // All bouts of the level share the chosen epreuve.
            foreach (var feuille in feuilles.Where(o => o.niveau == niveau))
            {
                var combat = combats.FirstOrDefault(o => o.id == feuille.combat);
                if (combat != null)
                {
                    combat.first_rencontre = epreuves.ElementAt(nb).id;
                }
            }


        }

        /// <summary>
        /// Assigns each pool's bouts to a group of the given cut, giving them the group id, mat and
        /// start time. The method changes tracked entities only and does not call SaveChanges
        /// itself.
        /// </summary>
        public override void AffectationGroupePoule(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt)
        {
            var listeGroupes = DC.Groupe_Combats.Where(o => o.decoupage == decoupage.id).ToList();
            var listeCombats = DC.Combat.Where(o => o.phase == this.id).ToList();
            for (int i = 1; i <= this.nbPoules; i++)
            {
                // Pools go round-robin over the groups. Example: 5 pools and 2 groups give groups
                // 1, 2, 1, 2, 1. An empty group list makes the modulo divide by zero.
                int groupe_numero = ((i - 1) % listeGroupes.Count) + 1;
                var groupe = listeGroupes.FirstOrDefault(o => o.numero == groupe_numero);
                string ref1 = i.ToString();
                foreach (Combat combat in listeCombats.Where(o => o.reference == ref1))
                {
                    if (mt != null)
                    {
                        mt(true, "génération des combats");
                    }
                    combat.groupe = groupe.id;
                    combat.tapis = groupe.tapis;
                    // Without a start time on the group, the bout is scheduled at today's date.
                    combat.programmation = groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today;
                }
            }
        }

        /// <summary>
        /// Spreads bracket bouts over 2^decoupage_tableau groups, level by level. It then moves the
        /// final stages to the group that follows those, when decoupage_finales asks for it.
        /// </summary>
        public override void AffectationGroupeTabeau(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt)
        {
            var listeGroupes = DC.Groupe_Combats.Where(o => o.decoupage == decoupage.id).ToList();
            var listeCombats = DC.Combat.Where(o => o.phase == this.id).ToList();
            var listeFeuilles = DC.Feuille.Where(o => o.phase == this.id).ToList();
            if (listeFeuilles.Count == 0)
            {
                return;
            }
            int groupe_numero = 0;
            var l_n = listeFeuilles.Select(o => o.niveau).Distinct().ToList();
            foreach (int niveau in l_n)
            {
                var listeFeuillesP = listeFeuilles.Where(o => o.niveau == niveau).OrderBy(o => o.reference).ToList();
                int maxgp = 1;
                // Each level's sheets, sorted by reference, move to the next group every
                // Count/2^decoupage_tableau sheets. When a level has fewer sheets than groups,
                // maxgp makes the jump skip groups. Example with 4 groups: 8 sheets fill groups
                // 1,1,2,2,3,3,4,4, 2 sheets go to groups 1 and 3, and 1 sheet goes to group 1.
                if (listeFeuillesP.Count < Math.Pow(2, decoupage.decoupage_tableau))
                {
                    maxgp = (int)Math.Pow(2, decoupage.decoupage_tableau) / listeFeuillesP.Count;
                }
                int cpt = 0;
                groupe_numero = 1;
                var groupe = listeGroupes.FirstOrDefault(o => o.numero == groupe_numero);
                foreach (var feuille in listeFeuillesP)
                {
                    Combat combat = listeCombats.FirstOrDefault(o => o.id == feuille.combat);
                    // The bout and the group are both expected to exist: a sheet with no bout, or
                    // a group number with no row, throws here.
                    combat.tapis = groupe.tapis;
                    combat.groupe = groupe.id;
                    combat.programmation = groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today;
                    cpt++;
                    if (cpt >= listeFeuillesP.Count / Math.Pow(2, decoupage.decoupage_tableau))
                    {
                        cpt = 0;
                        groupe_numero += maxgp;
                        groupe = listeGroupes.FirstOrDefault(o => o.numero == groupe_numero);
                    }
                }
            }
            // The finals group is number 2^decoupage_tableau + 1. It overrides the first pass for
            // the lowest repechage level and the final, plus the semifinal level when
            // decoupage_finales is above 1.
            if (decoupage.decoupage_finales > 0)
            {
                groupe_numero = ((int)Math.Pow(2, decoupage.decoupage_tableau) + 1);
                var groupe = listeGroupes.FirstOrDefault(o => o.numero == groupe_numero);
                // Barrage sheets are flagged as repechage, so level 0 falls in l_r. Sorting
                // ascending makes l_r[0] the most negative repechage level and l_p[0] the final.
                var l_r = listeFeuilles.Where(o => o.repechage).Select(o => o.niveau).Distinct().OrderBy(o => o).ToList();
                var l_p = listeFeuilles.Where(o => !o.repechage).Select(o => o.niveau).Distinct().OrderBy(o => o).ToList();
                foreach (var feuille in listeFeuilles)
                {
                    if (feuille.repechage)
                    {
                        if (feuille.niveau != l_r[0])
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (feuille.niveau != l_p[0])
                        {
                            if (decoupage.decoupage_finales <= 1 || feuille.niveau != l_p[1])
                            {
                                continue;
                            }
                        }
                    }
                    if (mt != null)
                    {
                        mt(true, "génération des combats");
                    }
                    Combat combat = listeCombats.FirstOrDefault(o => o.id == feuille.combat);
                    combat.tapis = groupe.tapis;
                    combat.groupe = groupe.id;
                    combat.programmation = groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today;
                }
            }
            DC.SaveChanges();
        }

        /// <summary>
        /// Creation des participants pour les phases equipe
        /// </summary>
        public override void CreerParticipant(JudoEntities DC, List<int> qualifies = null)
        {
            // The existing participants are cleared first, except for a later phase that is
            // already past state 1, which is kept as it is.
            if (this.precedent != 0 && this.etat > 1)
            {
                return;
            }
            // Existing participants of the phase are removed before new ones are built, so running
            // this again does not add duplicates.
            DC.RemoveParticipants(this.id);
            if (this.precedent == 0)
            {
                // First phase: a team takes part when at least one of its judokas has, for an
                // epreuve of this team event, an EpreuveJudoka row with etat 4 and observation 0.
                // Distinct keeps one entry per team. Both tables are loaded whole before the join.
                var epreuves = DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == epreuve).ToList();
                var ep_ids = epreuves.Select(o => o.id).ToList();
                var equipes_id = DC.Judoka.ToList().Join(DC.EpreuveJudoka.ToList(),
                    j => j.id,
                    ej => ej.judoka,
                    (j, ej) => new {j, ej}
                    )
                    .Where(c => c.ej.etat == 4 && c.ej.observation == 0 && ep_ids.Contains(c.ej.epreuve))
                    .Select(c => c.j.equipe)
                    .Distinct().ToList();

                var participants = DC.Equipe.ToList().Where(j => equipes_id.Contains(j.id)).ToList();

                foreach (var judoka in participants)
                {
                    var participant = this.CreateParticipant();
                    participant.judoka = judoka.id;
                    participant.ranking = 0;
                    participant.classementAvant = 0;
                    DC.Participant.Add(participant);
                }
                DC.SaveChanges();
            }
            else
            {
                if(this.etat > 1)
                {
                    return;
                }
                // Later phase: only the previous phase's qualified participants carry over.
                var particip = DC.Participant.Where(o => o.phase == this.precedent && o.qualifie).ToList();
                // With no qualified team yet and linkTab set, nbJudoka placeholder participants
                // with team id -1 are created, so the bracket can be built before the earlier
                // phase ends.
                if(particip.Count == 0 && this.linkTab)
                {
                    for (int i = 0; i < this.nbJudoka; i++)
                    {
                        var participant = this.CreateParticipant();
                        participant.judoka = -1;
                        participant.ranking = 0;
                        participant.classementAvant = 0;
                        participant.classementFinal = 0;
                        DC.Participant.Add(participant);
                    }
                }
                else
                {
                    foreach (var participant in particip)
                    {
                        var nouveauparticipant = this.CreateParticipant();
                        nouveauparticipant.judoka = participant.judoka;
                        nouveauparticipant.ranking = participant.ranking;
                        // A carried-over team keeps its ranking and takes its final rank in the
                        // previous phase as classementAvant.
                        nouveauparticipant.classementAvant = participant.classementFinal;
                        DC.Participant.Add(nouveauparticipant);
                    }
                    // The phase size follows the real number of qualified teams, both on this
                    // object and on the tracked Phase row, so the bracket is sized from it.
                    nbJudoka = particip.Count;
                    DC.Phase.FirstOrDefault(o => o.id == this.id).nbJudoka = particip.Count;
                }
                DC.SaveChanges();
            }
        }

        /// <summary>
        /// Returns false, changing nothing, while any bout of the phase lacks a vainqueur.
        /// Otherwise ranks go out from the final downward. num_class is the rank shared by the
        /// current group, and count_classement is the next free rank, so tied teams share a rank
        /// and the following rank skips ahead.
        /// </summary>
        public override bool EtablirClassementTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {

            var combats = DC.Combat.Where(o => o.phase == this.id).ToList();
            if (combats.Count(o => o.vainqueur == null) > 0)
            {
                return false;
            }

            if (mt != null)
            {
                mt(true, "Calcul du classement");
            }
            var participants = DC.Participant.Where(o => o.phase == this.id).ToList();
            int num_class = 1;
            int count_classement = 1;
            Participant participant = null;

            // The final is the level-1 bout: its winner is ranked 1 and the other side 2.
            var finale = combats.FirstOrDefault(o => o.niveau == 1);
            participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == finale.vainqueur);
            if(participant != null)
            {
                participant.classementFinal = num_class;
            }
            num_class++;
            count_classement++;

            participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == (((finale.participant1 == finale.vainqueur) ? finale.participant2 : finale.participant1)));
            if(participant != null)
            {
                participant.classementFinal = num_class;
            }
            num_class++;
            count_classement++;



            // Without repechage sheets, the losers of each level from 2 upward share the next free
            // rank. Example with 8 teams: the two semifinal losers are both 3, and the four
            // quarterfinal losers are all 5.
            if (DC.Feuille.Count(o => o.phase == this.id && o.repechage) == 0)
            {
                int niveau = 2;
                var niveauMax = OutilsTirageCalcul.CalculeNiveau(participants.Count());
                while (niveau <= niveauMax)
                {
                    if (mt != null)
                    {
                        mt(true, "Calcul du classement");
                    }
                    num_class = count_classement;
                    foreach (var combat in combats.Where(o => o.niveau == niveau))
                    {
                        int? perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                        if (perdant != null)
                        {
                            participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (participant != null)
                            {
                                participant.classementFinal = num_class;
                                count_classement++;
                            }
                        }
                    }
                    niveau++;
                }

            }
            else
            {
                // El classement du dernier niveau doit forcement être le premier
                var feuilles = DC.Feuille.Where(o => o.phase == this.id).ToList();
                // With repechage, the winners of the sheets at the most negative level take rank
                // 3, the value num_class holds after the final.
                var niveau = feuilles.Min(p => p.niveau);
                foreach (var feuille in feuilles.Where(o => o.phase == this.id && o.niveau == niveau))
                {
                    if (mt != null)
                    {
                        mt(true, "Calcul du classement");
                    }
                    var combat = feuille.getCombat1(DC);
                    participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == combat.vainqueur);
                    if (participant != null)
                    {
                        participant.classementFinal = num_class;
                        count_classement++;
                    }
                }
                // Then each repechage level up to -1 ranks its losers together, skipping empty
                // sides set to 0. The main-bracket levels named in its "perdant." sources follow,
                // and there a loser is ranked only when it appears in no repechage bout.
                while (niveau < 0)
                {
                    if (mt != null)
                    {
                        mt(true, "Calcul du classement");
                    }
                    num_class = count_classement;
                    var feuilles2 = DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveau).ToList();
                    var tabNivTab = new List<int>();
                    foreach (var feuille in feuilles2)
                    {
                        Combat combat = feuille.getCombat1(DC);
                        int? perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                        if (perdant != null && perdant != 0)
                        {
                            participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (participant != null)
                            {
                                participant.classementFinal = num_class;
                                count_classement++;
                            }
                        }
                        if (feuille != null && feuille.ref1.Contains("perdant."))
                        {
                            tabNivTab.Add(int.Parse(feuille.ref1.Split('.').Last()));
                        }
                        if (feuille != null && feuille.ref2.Contains("perdant."))
                        {
                            tabNivTab.Add(int.Parse(feuille.ref2.Split('.').Last()));
                        }
                    }

                    foreach (var niveauTab in tabNivTab.Distinct().OrderBy(o => o)) //classement sur les niveaux du tab
                    {
                        num_class = count_classement;
                        var feuillestab = DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveauTab).ToList();
                        foreach (var feuilletab in feuillestab)
                        {
                            Combat combat = feuilletab.getCombat1(DC);
                            int? perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                            var qCombat = DC.Feuille.Where(o => o.phase == this.id).ToList();
                            int i = 0;
                            while (i < qCombat.Count)
                            {
                                Feuille PossibleCombatvalide = qCombat.ElementAt(i);
                                // qCombat keeps only the repechage sheets whose bout holds the
                                // loser on either side, so an empty list means the team was not
                                // repêché.
                                if ((PossibleCombatvalide.repechage && PossibleCombatvalide.getCombat1(DC).participant1 == perdant) || (PossibleCombatvalide.repechage && PossibleCombatvalide.getCombat1(DC).participant2 == perdant))
                                {
                                    i++;
                                }
                                else
                                {
                                    qCombat.RemoveAt(i);
                                }
                            }

                            if (perdant != null && qCombat.Count == 0)
                            {
                                participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                                if (participant != null)
                                {
                                    participant.classementFinal = num_class;
                                    count_classement++;
                                }
                            }
                        }
                    }
                    niveau++;
                }

                // Main levels beyond niveauRepeches produced no repêchés, so their losers share
                // one rank per level, from the lowest such level up to the first round.
                var niveauMax = OutilsTirageCalcul.CalculeNiveau(participants.Count());
                niveau = this.niveauRepeches + 1;
                while (niveau <= niveauMax)
                {
                    if (mt != null)
                    {
                        mt(true, "Calcul du classement");
                    }
                    num_class = count_classement;

                    foreach (var feuille in DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveau))
                    {
                        var combat = feuille.getCombat1(DC);
                        int? perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                        if (perdant != null)
                        {
                            participant = participants.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (participant != null)
                            {
                                participant.classementFinal = num_class;
                                count_classement++;
                            }
                        }
                    }
                    niveau++;
                }
            }
            //classement des eliminés
            if (this.precedent != 0)
            {
                var lparticip = DC.Participant.Where(o => o.phase == this.precedent).OrderBy(o => o.classementFinal).ToList();
                int num_class_courant = 0;
                foreach (var p in lparticip)
                {
                    if (mt != null)
                    {
                        mt(true, "Calcul du classement");
                    }
                    if (participants.Count(o => o.judoka == p.judoka) > 0)
                    {
                        continue;
                    }
                    if (num_class_courant != p.classementFinal)
                    {
                        num_class = count_classement;
                        num_class_courant = p.classementFinal;
                    }
                    p.classementFinal = num_class;
                    count_classement++;
                }
            }

            // When two teams share rank 3 and barrage "3.1" exists, its loser drops to 4. The same
            // rule turns 5 into 6 with "5.1" and 7 into 8 with "7.1".
            if (participants.Count(o => o.classementFinal == 3) == 2)
            {
                var combat = combats.FirstOrDefault(o => o.reference == "3.1");
                if (combat != null)
                {
                    var perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                    if(perdant != null)
                    {
                        var participant3 = participants.FirstOrDefault(o => o.classementFinal == 3 && o.judoka == perdant);
                        if(participant3 != null)
                        {
                            participant3.classementFinal = 4;
                        }
                    }
                }
            }

            if (participants.Count(o => o.classementFinal == 5) == 2)
            {
                var combat = combats.FirstOrDefault(o => o.reference == "5.1");
                if (combat != null)
                {
                    var perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                    if (perdant != null)
                    {
                        var participant5 = participants.FirstOrDefault(o => o.classementFinal == 5 && o.judoka == perdant);
                        if(participant5 != null)
                        {
                            participant5.classementFinal = 6;
                        }
                    }
                }

            }

            if (participants.Count(o => o.classementFinal == 7) == 2)
            {
                var combat = combats.FirstOrDefault(o => o.reference == "7.1");
                if (combat != null)
                {
                    var perdant = combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1;
                    if (perdant != null)
                    {
                        var participant7 = participants.FirstOrDefault(o => o.classementFinal == 7 && o.judoka == perdant);
                        if(participant7 != null)
                        {
                            participant7.classementFinal = 8;
                        }
                    }
                }
            }


            // Each team's final rank is copied to the EpreuveJudoka row of each of its judokas in
            // each epreuve of this team event. A judoka without such a row makes ej null and the
            // assignment throws.
            var notations = DC.EpreuveJudoka.ToList();
            foreach (var part in participants)
            {
                foreach (var epreuve in DialogControleur.DC.vepreuves.Where(c => c.id_epreuve_equipe == this.epreuve))
                {
                    foreach (var judoka in DialogControleur.DC.vjudokas.Where(c => c.equipe == part.judoka && c.idepreuve == epreuve.id))
                    {
                        EpreuveJudoka ej = notations.FirstOrDefault(o => o.judoka == judoka.id && o.epreuve == judoka.idepreuve);
                        ej.classement = part.classementFinal;
                    }
                }
            }
            // State 5 is set both on the tracked Phase row and on this object, so the saved row
            // and the in-memory phase agree.
            var phase = DC.Phase.FirstOrDefault(o => o.id == this.id);
            phase.etat = 5;
            this.etat = 5;
            DC.SaveChanges();
            if (mt != null)
            {
                mt(false, "Fin calcul du classement");
            }
            return true;
        }

        public override bool EtablirClassementPoules(JudoEntities DC, bool bypoule, OutilsTools.MontreInformation2 mt)
        {
            // Returns false while any bout of the phase lacks a winner.
            var nbCombatVide = DC.Combat.Count(o => o.phase == this.id && o.vainqueur == null);
            if (nbCombatVide > 0)
            {
                return false;
            }


            if (mt != null)
            {
                mt(true, "Calcul du classement");
            }
            List<Poule> listepoules;
            listepoules = DC.Poule.Where(o => o.phase == this.id).ToList();
            foreach (var poule in listepoules)
            {
                if (mt != null)
                {
                    mt(true, "Calcul du classement");
                }
                // Pools are ranked one by one and the method stops at the first that fails. Pools
                // already ranked stay saved, because ClassementPoule saves each one.
                if (!this.ClassementPoule(DC, poule.numero))
                {
                    return false;
                }
            }
            // Same copy of team ranks onto their members' EpreuveJudoka rows as in the bracket
            // ranking.
            var participants = DC.Participant.Where(o => o.phase == this.id).ToList();
            var notations = DC.EpreuveJudoka.ToList();
            foreach (var part in participants)
            {
                foreach (var epreuve in DialogControleur.DC.vepreuves.Where(c => c.id_epreuve_equipe == this.epreuve))
                {
                    foreach (var judoka in DialogControleur.DC.vjudokas.Where(c => c.equipe == part.judoka && c.idepreuve == epreuve.id))
                    {
                        EpreuveJudoka ej = notations.FirstOrDefault(o => o.judoka == judoka.id && o.epreuve == judoka.idepreuve);
                        ej.classement = part.classementFinal;
                    }
                }
            }
            var phase = DC.Phase.FirstOrDefault(o => o.id == this.id);
            phase.etat = 5;
            this.etat = 5;
            DC.SaveChanges();
            if (mt != null)
            {
                mt(false, "Fin calcul du classement");
            }
            return true;
        }

        /// <summary>
        /// Ranks one pool, found through the bouts whose reference is the pool number. It returns
        /// false if any of them lacks a winner, sets classementFinal and classementAvant to the
        /// same rank, and saves.
        /// </summary>
        public override bool ClassementPoule(JudoEntities DC, int poule)
        {

            var numero = poule.ToString();
            var nbCombatVide = DC.Combat.Count(o => o.phase == this.id && o.reference == numero && o.vainqueur == null);
            if (nbCombatVide > 0)
            {
                return false;
            }
            var participants = DC.Participant.Where(o => o.phase == this.id && o.poule == poule).ToList();

            // Pro League: points are 3 per team victory plus 1 per bout in which the team's summed
            // ippon reaches 6 in the rencontres where the opponent's etat is 1 or 7.
            if (AppGestion.Controles.DialogControleur.DC.competition.IsProLeague())
            {
                participants = participants.OrderByDescending(o => o.nbVictoires).ThenByDescending(o => o.cumulPoints).ToList();
                List<ParticipantClassement> listecl = new List<ParticipantClassement>();
                foreach (var p in participants)
                {
                    var resParticipant = new ParticipantClassement();
                    resParticipant.participant = p;
                    var chalenges = DC.Combat.Where(o => o.phase == this.id && (o.participant1 == p.judoka || o.participant2 == p.judoka)).ToList();
                    int nb_note = 0;
                    foreach (var combat in chalenges)
                    {
                        int cumulIppons = 0;
                        var rencontres = DC.Rencontre.Where(o => o.combat == combat.id).ToList();

                        foreach (var ren in rencontres)
                        {
                            // The team's own ippon column is chosen by the side it holds in the
                            // bout, and the opponent's etat by the other side.
                            if (combat.participant1 == p.judoka)
                            {
                                if (ren.etatJ2 == 1 || ren.etatJ2 == 7)
                                {
                                    cumulIppons = cumulIppons + ren.ippon1;
                                }
                            }
                            else
                            {
                                if (ren.etatJ1 == 1 || ren.etatJ1 == 7)
                                {
                                    cumulIppons = cumulIppons + ren.ippon2;
                                }
                            }
                        }
                        if (cumulIppons >= 6) nb_note++;
                    }
                    // Example: 3 victories and 2 bouts reaching 6 ippon give 3*3 + 2 = 11 points.
                    resParticipant.points = (p.nbVictoires * 3) + nb_note;
                    listecl.Add(resParticipant);
                }
                listecl = listecl.OrderByDescending(o => o.points).ToList();
                int clpoint = -1;
                int cpt = 0;
                int pointmaxi = 0;
                var clmax = new List<int>();
                // Equal points share the rank of the first team with that score: 9, 6, 6, 3 give
                // ranks 1, 2, 2, 4. Each repeat adds the shared rank to clmax, so a three-way tie
                // adds it twice.
                foreach (var p in listecl)
                {
                    cpt++;
                    if (clpoint != p.points)
                    {
                        clpoint = p.points;
                        pointmaxi = cpt;
                    }
                    else
                    {
                        clmax.Add(pointmaxi);
                    }
                    p.participant.classementFinal = pointmaxi;
                    p.participant.classementAvant = pointmaxi;
                }
                foreach (int eg in clmax)
                {
                    var participants2 = listecl.Where(o => o.participant.classementFinal == eg).ToList();
                    // Only two-way ties are broken, since a group of three or more has another
                    // count. The team with more total ippon over all its bouts in the phase keeps
                    // the rank and the other gets rank + 1. With equal ippon, p1 drops when it has
                    // more penalties, otherwise p2 drops.
                    if (participants2.Count == 2)
                    {
                        var p1 = participants2.FirstOrDefault();
                        var p2 = participants2.Last();
                        var combats = DC.Combat.Where(o => o.phase == this.id && (o.participant1 == p1.participant.judoka || o.participant2 == p1.participant.judoka)).ToList();
                        var combats2 = DC.Combat.Where(o => o.phase == this.id && (o.participant1 == p2.participant.judoka || o.participant2 == p2.participant.judoka)).ToList();
                        int cmb1 = 0;
                        int cmb2 = 0;
                        int cmb11 = 0;
                        int cmb22 = 0;
                        foreach (var combat in combats)
                        {
                            var listecbat = DC.Rencontre.Where(o => o.combat == combat.id).ToList();
                            foreach (var cmb in listecbat)
                            {
                                if (combat.participant1 == p1.participant.judoka)
                                {
                                    cmb1 = cmb1 + cmb.ippon1;
                                    cmb11 = cmb11 + cmb.penalite1;
                                }
                                else
                                {
                                    cmb1 = cmb1 + cmb.ippon2;
                                    cmb11 = cmb11 + cmb.penalite2;
                                }
                            }
                        }
                        foreach (var combat in combats2)
                        {
                            var listecbat = DC.Rencontre.Where(o => o.combat == combat.id).ToList();
                            foreach (var cmb in listecbat)
                            {
                                if (combat.participant1 == p2.participant.judoka)
                                {
                                    cmb2 = cmb2 + cmb.ippon1;
                                    cmb22 = cmb22 + cmb.penalite1;
                                }
                                else
                                {
                                    cmb2 = cmb2 + cmb.ippon2;
                                    cmb22 = cmb22 + cmb.penalite2;
                                }
                            }
                        }
                        if (cmb1 > cmb2)
                        {
                            p2.participant.classementFinal = eg + 1;
                            p2.participant.classementAvant = eg + 1;
                        }
                        else if (cmb2 > cmb1)
                        {
                            p1.participant.classementFinal = eg + 1;
                            p1.participant.classementAvant = eg + 1;
                        }
                        else
                        {

                            if (cmb11 > cmb22)
                            {
                                p1.participant.classementFinal = eg + 1;
                                p1.participant.classementAvant = eg + 1;
                            }
                            else
                            {
                                p2.participant.classementFinal = eg + 1;
                                p2.participant.classementAvant = eg + 1;
                            }
                        }
                    }
                }

            }
            else
            {
                // Other competitions sort by team victories, then individual victories, then
                // cumulated points. Teams tie only when all three are equal, and they share the
                // rank of the first of them, as in the Pro League branch.
                participants = participants.OrderByDescending(o => o.nbVictoires).ThenByDescending(o => o.nbVictoiresInd).ThenByDescending(o => o.cumulPoints).ToList();

                int efp = -1;
                int nuv = -1;
                int eg1 = -1;
                int pointmaxi = 0;
                int cpt = 0;
                var clmax = new List<int>();
                foreach (Participant p in participants)
                {
                    cpt++;
                    if (efp != p.cumulPoints || nuv != p.nbVictoires || eg1 != p.nbVictoiresInd)
                    {
                        efp = p.cumulPoints; nuv = p.nbVictoires; eg1 = p.nbVictoiresInd;
                        pointmaxi = cpt;
                    }
                    else
                    {
                        clmax.Add(pointmaxi);
                    }
                    p.classementFinal = pointmaxi;
                    p.classementAvant = pointmaxi;
                }
                foreach (int eg in clmax)
                {
                    var participants2 = participants.Where(o => o.classementFinal == eg).ToList();
                    // A two-way tie is broken by the bout between the two teams, whose loser gets
                    // rank + 1. The bout must exist, or combat.vainqueur throws, and a winner who
                    // is neither team leaves the tie as it is.
                    if (participants2.Count() == 2)
                    {
                        var p1 = participants2.FirstOrDefault();
                        var p2 = participants2.Last();
                        var combat = DC.Combat.FirstOrDefault(o => o.phase == this.id && (o.participant1 == p1.judoka || o.participant1 == p2.judoka) && (o.participant2 == p1.judoka || o.participant2 == p2.judoka));
                        if (combat.vainqueur == p1.judoka)
                        {
                            p2.classementFinal = eg + 1;
                            p2.classementAvant = eg + 1;
                        }
                        else if (combat.vainqueur == p2.judoka)
                        {
                            p1.classementFinal = eg + 1;
                            p1.classementAvant = eg + 1;
                        }
                    }
                }
            }
            DC.SaveChanges();
            return true;
        }

        /// <summary>
        /// Pairs a participant with the Pro League points computed in ClassementPoule, so the list
        /// can be sorted by points while ranks are written back onto the participant.
        /// </summary>
        private class ParticipantClassement
        {
            public Participant participant;
            public int points;
        }
    }
}
