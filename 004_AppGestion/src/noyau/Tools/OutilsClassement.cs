/*
 * Ranks the participants of a phase and picks who qualifies. GetParticipantOrdered loads the
 * phase's combats and participants once. For each participant it works out a selectable flag, an
 * ippon bonus, a penalty count and a score, then returns the list sorted. GetQualifiePoule and
 * GetQualifieTableau take that sorted list and keep the selectable participants whose
 * classementFinal is at or above a cut-off, either per pool or across the whole list. The bonus,
 * penalty and score helpers return 0 unless the first Competition row is a ProLeague one, and they
 * throw if the Competition table is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.Struct;
using AppGestion.noyau.model;

namespace AppGestion.noyau.Tools {
    public static class OutilsClassement {
        /// <summary>
        /// Each combat of the participant adds 1 to the bonus when the ippon summed over its
        /// rencontres reaches 6. Only rencontres whose opponent-side state is VictoireIppon or
        /// DefaiteIppon count. For example, two such rencontres giving 3 and 4 ippon in one combat
        /// make 7, so the bonus is 1.
        /// </summary>
        public static int GetBonusIppon(JudoEntities DC, IList<Combat> combats, Participant participant) { 
        int total = 0;
            if (DC.Competition.First().IsProLeague()) {
            // Keeps the combats where the participant's judoka is on either side; the side is
            // checked again below to pick the matching fields.
            var listCombat = (from o in combats where (o.participant1 == participant.judoka || o.participant2 == participant.judoka) select o).ToList();
                 foreach (var combat in listCombat) {
                    int nbIppon = 0;
                // Runs one Rencontre query per combat of the participant.
                var rencontres = DC.Rencontre.Where(o => o.combat == combat.id).ToList() ;
                foreach (var r in rencontres) {
                    if (combat.participant1==participant.judoka) {
                        if (r.etatJ2 == (int)global::Tools.Enum.EtatCombat.VictoireIppon || r.etatJ2 == (int)global::Tools.Enum.EtatCombat.DefaiteIppon) {
                            nbIppon += r.ippon1;
                        }
                    }
                        if (combat.participant2 == participant.judoka) {
                            if (r.etatJ1 == (int)global::Tools.Enum.EtatCombat.VictoireIppon || r.etatJ1 == (int)global::Tools.Enum.EtatCombat.DefaiteIppon) {
                                nbIppon += r.ippon2;
                            }
                        }
                    }
                    // The threshold is applied per combat, so ippon never carry over from one
                    // combat to the next.
                    if (nbIppon >= 6) {
                        total++;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Adds penalite1 or penalite2 of every rencontre, depending on which side the judoka
        /// fought, over all of the participant's combats.
        /// </summary>
        public static int GetNbPenalites(JudoEntities DC, IList<Combat> combats, Participant participant) {
            int total = 0;
            if (DC.Competition.First().IsProLeague()) {
                var listCombat = (from o in combats where (o.participant1 == participant.judoka || o.participant2 == participant.judoka) select o).ToList();
                foreach (var combat in listCombat) {
                    var rencontres = DC.Rencontre.Where(o => o.combat == combat.id).ToList();
                    foreach (var r in rencontres) {
                        if (combat.participant1 == participant.judoka) {
                            total += r.penalite1;
                        }
                        if (combat.participant2 == participant.judoka) {
                            total += r.penalite2;
                        }
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Sums score1 or score2 by side over the participant's combats; unlike the other helpers,
        /// this one does not depend on the ProLeague check.
        /// </summary>
        public static int GetScoreEquipeClassement(JudoEntities DC, IList<Combat> combats, Participant participant) {
            int total = 0;
            var listCombat = (from o in combats where (o.participant1 == participant.judoka || o.participant2 == participant.judoka) select o).ToList();
            
            foreach (var combat in listCombat) {
                if (combat.participant1 == participant.judoka) {
                    total += combat.score1;
                }
                if (combat.participant2 == participant.judoka) {
                    total += combat.score2;
                }
            }
            
            return total;
        }

        public static int GetScoreClassement(JudoEntities DC, IList<Combat> combats, Participant participant) {
            int total = 0;

            if (DC.Competition.First().IsProLeague()) {
                // Three points per stored victory plus the ippon bonus, so 4 victories and 1 bonus
                // give 13.
                total = participant.nbVictoires * 3 + GetBonusIppon(DC, combats, participant);
            }
            return total;
        }

        public static IList<QualifieStruct> GetParticipantOrdered(JudoEntities DC, Phase phase) {
            // The combats are fetched once and shared by every per-participant computation below.
            IList<Combat> combats = DC.Combat.Where(o => o.phase == phase.id).ToList();
            IList<QualifieStruct> listQualifies = new List<QualifieStruct>();
            int nbCombatsNEffectues;
            foreach (var p in DC.Participant.Where(o => o.phase == phase.id).OrderBy(o => o.classementFinal).ToList()) {
                // Counts the combats where the judoka is marked Absent on their own side; a single
                // absence makes the participant not selectable.
                nbCombatsNEffectues = (from o in combats where o.participant1 == p.judoka && o.etatJ1 == (int)global::Tools.Enum.EtatCombat.Absent select o).Count();
                nbCombatsNEffectues += (from o in combats where o.participant2 == p.judoka && o.etatJ2 == (int)global::Tools.Enum.EtatCombat.Absent select o).Count();

                listQualifies.Add(new QualifieStruct() {
                    participant = p,
                    selectable = nbCombatsNEffectues == 0,
                    bonusIppon = GetBonusIppon(DC, combats,p),
                    penalites = GetNbPenalites(DC, combats, p),
                    score = GetScoreClassement(DC,combats, p)
                }
                );
            }
            // Ordering a bool puts false before true, so non-selectable participants come first,
            // then classementFinal ascending within each group. This keeps the selectable ones in
            // ranking order, which the positional cut-offs below rely on.
            IList<QualifieStruct> resultat = listQualifies.OrderBy(o => o.selectable).ThenBy(o => o.participant.classementFinal).ToList();
            return resultat;
        }
        
        /// <summary>
        /// Pools are numbered 1 to nbPoules. When lapoule is given, only that pool is processed,
        /// and results are appended pool by pool.
        /// </summary>
        public static IList<QualifieStruct> GetQualifiePoule(IList<QualifieStruct> participants, Phase phase,int? lapoule=null) {
            IList<QualifieStruct> resultat = new List<QualifieStruct>();
            for (int poule = 1; poule <= phase.nbPoules; poule++) {
                if (lapoule != null && lapoule != poule) {
                    continue;
                }
                //on recupere le nb de judokas par poule
                var listJudokaPreQualifies = participants.Where(p => p.participant.poule == poule).ToList();
                // A full pool, whose size equals nbJudokaPoule, gets nbQualifieMax places; any
                // other pool gets nbQualifieMin. With nbJudokaPoule 4, max 2 and min 1, a pool of
                // 3 gets 1 place.
                int nbQualifieParPoule = phase.nbJudokaPoule == listJudokaPreQualifies.Count() ? phase.nbQualifieMax : phase.nbQualifieMin;
                if (nbQualifieParPoule == 0) { continue; };
                //dans chaque poule on recupere le borne max du classement
                var listJudokaPreQualifiesSelectableDansPoule = participants.Where(p => p.selectable && p.participant.poule == poule).ToList();
                if (listJudokaPreQualifiesSelectableDansPoule.Count == 0) { continue; }
                // The ranking of the last qualifying place becomes the cut-off, so everyone tied
                // at that rank also qualifies. A pool with no selectable participant is skipped.
                var classementMax = listJudokaPreQualifiesSelectableDansPoule.Where(o => o.selectable).ElementAt(Math.Min(listJudokaPreQualifiesSelectableDansPoule.Count(), nbQualifieParPoule)-1).participant
                    .classementFinal;
                //on recupere les gents de la poule qui sont selectionnable et dont leur classment est <= à classementMax
                foreach (var jud in listJudokaPreQualifiesSelectableDansPoule.Where(o => o.participant.classementFinal <= classementMax)) {
                    // Because ties at the cut-off rank are kept, a pool can yield more than its
                    // place count: with 2 places and ranks 1, 2, 2, three participants qualify.
                    resultat.Add(jud);
                }

            }
            return resultat;
        }

        /// <summary>
        /// classement très simple on prend X judo selon leur ordre de classement dans la poule
        /// equipe il faudra mettre une règle autre pour le derniers classés à la place s’ils sont 2 figurants
        /// que eux passent dans le tableau
        /// </summary>
        /// <param name="participants">liste des participants ordnnées par leur classement</param>
        /// <param name="phase">phase</param>
        /// <returns></returns>
        public static IList<QualifieStruct> GetQualifieTableau(IList<QualifieStruct> participants, Phase phase) {
            IList<QualifieStruct> resultat = new List<QualifieStruct>();
            // Applies a single cut-off over the whole list using nbQualifieMax, with no regard to
            // pools.
            int nbQualifieParPoule = phase.nbQualifieMax;
            var listJudokaPreQualifiesSelectable = participants.Where(p => p.selectable).ToList();
            // With no selectable participant, or nbQualifieMax of 0, the index becomes -1 and
            // ElementAt throws ArgumentOutOfRangeException.
            var classementMax = listJudokaPreQualifiesSelectable.Where(o => o.selectable).ElementAt(Math.Min(listJudokaPreQualifiesSelectable.Count(), nbQualifieParPoule)-1).participant
                .classementFinal;
            // Selectable participants tied at the cut-off rank all qualify, as in
            // GetQualifiePoule.
            foreach (var jud in listJudokaPreQualifiesSelectable.Where(o => o.participant.classementFinal <= classementMax)) {
                resultat.Add(jud);
            }
            return resultat;
        }
    }
}
