/*
 * Creates and deletes the phases of an event (epreuve) in the JudoEntities context, and splits
 * judokas into weight-based groups. DeletePhase removes every Phase of one event. The two Create
 * methods each add one new Phase, a PhaseIndividuelle or a PhaseEquipe depending on
 * DialogControleur.DC.competition.IsEquipe(), then fill its fields and save before returning it.
 * Pool phases take their sizes from FormatPoules and their combat counts from OutilsTirageCalcul,
 * while bracket phases start from the level given by OutilsTirageCalcul.CalculeNiveau.
 * CreerGroupeMorpho touches no context and only builds new lists from its input.
 */
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Epreuves.Classement;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppGestion.noyau.Tools
{
    public static class OutilsFormule
    {
     
        /// <summary>
        /// Each phase removes itself through its own Remove(DC), and one SaveChanges after the loop
        /// persists all removals; an event with no phases just saves with nothing pending.
        /// </summary>
        public static void DeletePhase(JudoEntities DC, int epreuve_id)
        {
            var data = DC.Phase.Where(o => o.epreuve == epreuve_id).ToList();

            foreach (var l in data)
                l.Remove(DC);
            DC.SaveChanges();
        }

        /// <summary>
        /// nbQ1 is stored as nbQualifieMax and nbQ2 as nbQualifieMin; nbjudoka and nbPoule go to
        /// FormatPoules, which supplies the full pool size and the complete and incomplete pool
        /// counts used below.
        /// </summary>
        public  static Phase CreatePhasePoule(JudoEntities DC, int epreuve_id, int nbjudoka,int nbPoule, int nbQ1, int nbQ2)
        {
            AppGestion.noyau.nf.FormatPoules poules = new AppGestion.noyau.nf.FormatPoules();
            poules.CalculeTaillePoules(nbjudoka, nbPoule);
            int nbjudokaFinaliste = nbjudoka;
            // In a full round-robin pool each judoka meets every other one, so a full pool of 5
            // gives 4 combats.
            int nbCombatF = poules.tailleComplet - 1;
            int nbCombatTotal = OutilsTirageCalcul.CalculeNbCombatsPoules(nbjudokaFinaliste, poules.nbpouIncomplet + poules.nbpouComplet);

            Phase phase = null;
            if (!DialogControleur.DC.competition.IsEquipe())
            {
                phase = new PhaseIndividuelle();
            }
            else
            {
                phase = new PhaseEquipe();
            }
            // The entity is added before its fields are set; the context tracks the same object,
            // so the assignments below are still written by SaveChanges.
            DC.Phase.Add(phase);

            phase.bresilien = false;
            phase.epreuve = epreuve_id;
            phase.libelle = "Poule";
            phase.nbPoules = poules.nbpouIncomplet + poules.nbpouComplet;
            phase.nbJudoka = nbjudoka;
            phase.nbQualifieMax = nbQ1;
            phase.nbQualifieMin = nbQ2;
            phase.nbJudokaPoule = poules.tailleComplet;
            phase.niveauRepechage = 0;
            phase.niveauRepeches = 0;
            phase.precedent = 0;
            phase.suivant = 0;
            // Pool phases use typePhase 1 and etat 1 here; CreatePhaseTableau uses typePhase 2.
            phase.typePhase = 1;
            phase.etat = 1;
            phase.barrage3 = false;
            phase.barrage5 = false;
            phase.barrage7 = false;
            phase.ecartement = 1;
            phase.nbCombatsFinalistes = nbCombatF;
            phase.nbCombatsTotal = nbCombatTotal;
            phase.linkTab = false;

            DC.SaveChanges();

            return phase;
        }

        public static Phase CreatePhaseTableau(JudoEntities DC, int epreuve_id, int nbjudoka, int niveauRechage, int niveauRepeches, bool bresilien, int nbQualifies)
        {
            int nivMax = OutilsTirageCalcul.CalculeNiveau(nbjudoka);

            Phase phase = null;
            if (!DialogControleur.DC.competition.IsEquipe())
            {
                phase = new PhaseIndividuelle();
            }
            else
            {
                phase = new PhaseEquipe();
            }

            DC.Phase.Add(phase);

            phase.bresilien = bresilien;
            phase.epreuve = epreuve_id;
            phase.libelle = "Tableau";
            phase.nbPoules = 0;
            phase.nbJudoka = nbjudoka;
            phase.nbQualifieMax = nbQualifies;
            phase.nbQualifieMin = nbQualifies;
            phase.nbJudokaPoule = 0;
            // A requested value of 1000 is replaced by the top allowed level, and any other value
            // is capped. With nivMax 5, a request of 1000 or of 7 gives 4, and a request of 2
            // stays 2; repeches are capped at nivMax instead of nivMax - 1.
            phase.niveauRepechage =  Math.Min(niveauRechage==1000 ? nivMax -1 : niveauRechage, nivMax - 1);
            phase.niveauRepeches = Math.Min(niveauRepeches == 1000 ? nivMax : niveauRepeches, nivMax);
            // The *2 fields keep the requested values unclamped, 1000 included.
            phase.niveauRepechage2 = niveauRechage;
            phase.niveauRepeches2 = niveauRepeches;
            phase.precedent = 0;
            phase.suivant = 0;
            phase.typePhase = 2;
            phase.etat =  1;
            phase.ecartement = 1;
            phase.barrage3 = false;
            phase.barrage5 = false;
            phase.barrage7 = false;

            phase.linkTab = false;

            int nbCombatTotalDirect = OutilsTirageCalcul.CalculeNbCombatsTableauDirect(nbjudoka);
            int nbCombatTotalRepechage = 0;
            // Repechage combats are counted only when both levels are non-zero, and a negative
            // count from the calculator is floored to 0.
            if (phase.niveauRepechage != 0 && phase.niveauRepeches != 0)
            {
                nbCombatTotalRepechage = OutilsTirageCalcul.CalculeNbCombatMaxRepechage(phase.niveauRepeches, phase.niveauRepechage);
                if (nbCombatTotalRepechage < 0) nbCombatTotalRepechage = 0;
            }

            // For a bracket, nbCombatsFinalistes holds the bracket level rather than a pool-based
            // count.
            phase.nbCombatsFinalistes = nivMax;
            phase.nbCombatsTotal = nbCombatTotalRepechage + nbCombatTotalDirect;

            DC.SaveChanges();

            return phase;
        }

        /// <summary>
        /// Only judokas passing PeuxParticiter are used, taken by ascending poidsMesure. A new
        /// group starts when the current one holds nbingroupe judokas, or when the next weight goes
        /// over the group's first weight by more than ecart percent. With ecart 10 and a first
        /// judoka at 60, 66 stays in the group and 66.5 opens a new one. The last group is always
        /// appended, so empty input returns one empty group.
        /// </summary>
        public static List<List<vue_judoka>> CreerGroupeMorpho(List<vue_judoka> judokas, int nbingroupe, int ecart)
        {
            List<List<vue_judoka>> _groups = new List<List<vue_judoka>>();
            List<vue_judoka> aGroup = new List<vue_judoka>();

            foreach (var judoka in judokas.Where(o => o.PeuxParticiter()).OrderBy(o => o.poidsMesure))
            {
                var firstOrDefault = aGroup.FirstOrDefault();
                // The first member is the lightest in the group because the input is sorted by
                // weight, so the percentage limit is measured from the group's lower bound.
                if (aGroup.Count == nbingroupe || (firstOrDefault != null && (double)firstOrDefault.poidsMesure * (1.0 + Convert.ToDouble(ecart) / 100.0) < (double)judoka.poidsMesure))
                {
                    _groups.Add(aGroup);
                    aGroup = new List<vue_judoka>();
                }
                aGroup.Add(judoka);
            }
            _groups.Add(aGroup);
            return _groups;
        }
    }
}
