/*
 * Builds, fills and ranks the combats of an individual phase through the JudoEntities context.
 * Participants come from the event's entries or from the previous phase's qualified list. Combats
 * are generated either per pool from GetOrdreCombatPoule, or as a bracket of Feuille sheets with
 * repechage and play-offs for places 3, 5 and 7, whose reference strings later link sheets to each
 * other. Placement matches participant positions to positions stored on combats, group assignment
 * copies mat and start time from Groupe_Combats, and ranking reads winners back once every combat
 * is decided.
 */
using AppGestion.Controles;
using AppGestion.noyau.Tools;
using Tools.Outils;
using Telerik.Windows.Controls;

using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Classe phase individuelle
    /// </summary>
    public class PhaseIndividuelle : Phase
    {
        /// <summary>
        /// on supprime la liste des tapis de cette épreuve
        /// </summary>
        /// <param name="DC"></param>
        public override void Remove(JudoEntities DC)
        {
            // The mat ids are read before RemovePhaseIndividuelle runs, and ToList materialises
            // them, so the mats used by this phase are still known when they are refreshed after
            // the removal.
            ICollection<int?> lstTapis = DC.ListeTapisPhase(this.id).ToList();
            DC.RemovePhaseIndividuelle(this.id);
            // Null and 0 entries are filtered out, which is what lets the foreach cast each int?
            // to int without meeting a null.
            foreach (int idTapis in lstTapis.Where(o => o != null && o != 0))
            {
                DialogControleur.DC.GestionClients.UpdateTapis(idTapis);
            }
        }

        /// <summary>
        /// on affecte les judokas dans les combats
        /// </summary>
        /// <param name="DC">base de données</param>
        /// <param name="validate">on fait la mise à jour de la liste des combats à partir de la liste des participants</param>
        protected override void AffecterCombatPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt, bool validate)
        {
            // Participants and combats of the phase are loaded once into memory. The per-pool
            // filters below run on these lists, and edits to the tracked Combat objects are
            // written by the single SaveChanges after the loop.
            IList<Participant> lstPhase = DC.Participant.Where(c => c.phase == this.id).ToList();
            IList<Combat> lstCombat = DC.Combat.Where(c => c.phase == this.id).ToList();

            //on mélange les judokas dans leur poule
            foreach (Poule poule in DC.Poule.Where(p => p.phase == this.id))
            {
                // Pool combats carry their pool number as reference text, written by
                // CreerCombatsPoules as (i + 1).ToString(), so the number is turned into a string
                // to select them.
                string numero = poule.numero.ToString();
                // Ordering by position makes the list index follow draw order, which is how the
                // zero-based positionJ1 and positionJ2 stored on each combat pick a participant
                // below.
                IList<Participant> lst = lstPhase.Where(o => o.poule == poule.numero).OrderBy(o => o.position).ToList();
                // nbJudo is taken before the possible null entry is added, so GetOrdreCombatPoule
                // receives the real number of judokas in the pool. When the pool is short of
                // nbJudokaPoule, a single null is appended as the bye slot, and a combat pointing
                // at that index gets no participant.
                int nbJudo = lst.Count;
                //s'il n'y a pas le nombre requis de judokas dans la liste on ajoute le bye
                if (lst.Count != nbJudokaPoule)
                    lst.Add(null);

                // The order table uses 1-based positions. Here it is only read in validate mode,
                // to renumber the combats that survive.
                List<CombatOrdre> lstCmbOrdre = GetOrdreCombatPoule(DC, nbJudo);

                //on affecte les judokas aux combats
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                    foreach (Combat c in lstCombat.Where(c => c.phase == this.id && c.reference == numero))
                    {
                        // mt is optional; when given it is called with true and a message for each
                        // combat, as a progress signal.
                        if (mt != null)
                            mt(true, "Affectation des combats");

                        // A position beyond the list, or one landing on the bye slot, leaves
                        // participant1 null. Example: 3 judokas in a pool of 4 give lst = [A, B,
                        // C, null], so a combat with positionJ1 3 gets null.
                        if (lst.Count > c.positionJ1 && lst.ElementAt(c.positionJ1) != null)
                            c.participant1 = lst.ElementAt(c.positionJ1).judoka;
                        else
                            c.participant1 = null;
                        // In validate mode, a combat whose first judoka is missing, or is absent
                        // from the shared vjudokas list, is marked for deletion and skipped, so
                        // its second participant and numero are never set.
                        if (validate && (c.participant1 == null || DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == c.participant1.Value) == null))
                        {
                            DC.Combat.Remove(c);
                            continue;
                        }


                        // The second judoka is looked up with the same index and bye rules.
                        if (lst.Count > c.positionJ2 && lst.ElementAt(c.positionJ2) != null)
                            c.participant2 = lst.ElementAt(c.positionJ2).judoka;
                        else
                            c.participant2 = null;
                        // The validate check for participant2 comes after its assignment. Without
                        // validate, both sides are still written, nulls included, and no combat is
                        // removed.
                        if (validate)
                        {
                            if (c.participant2 == null || DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == c.participant2.Value) == null)
                            {
                                DC.Combat.Remove(c);
                                continue;
                            }

                            //numéro d'ordre du combat dans la poule
                            CombatOrdre o2 = lstCmbOrdre.FirstOrDefault(o => o.positionJ1 == c.positionJ1 + 1 && o.positionJ2 == c.positionJ2 + 1);
                            // The order table is 1-based while combats store 0-based positions,
                            // hence the +1 on both sides of the lookup above. With no matching
                            // entry, the combat keeps the numero it was given at creation.
                            if (o2 != null)
                                c.numero = o2.ordre;
                        }
                    }
            }
            // One save writes the participant assignments together with the deletions queued by
            // DC.Combat.Remove.
            DC.SaveChanges();

            // ReoderCombat renumbers the phase only after the removals have been saved, and only
            // in validate mode.
            if (validate)
                ReoderCombat(DC);
        }

        /// <summary>
        /// On affecte les judokas dans le tableau
        /// </summary>
        /// <param name="DC"></param>
        protected override void AffecterCombatTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // CreerCombatsTableauPrincipal writes positions 1 to 2n on the n leaf combats. A
            // participant at position 5 therefore lands as participant1 of the third leaf combat,
            // which holds positions 5 and 6.
            IList<Participant> lstPhase = DC.Participant.Where(c => c.phase == this.id).ToList();
            IList<Combat> lstCombat = DC.Combat.Where(c => c.phase == this.id).ToList();

            //on affecte les participants dans l'arbre
            foreach (Participant participant in lstPhase)
            {
                if (mt != null)
                    mt(true, "Affectation des combats");

                // positionJ1 is tried first, and a participant matched there is not also checked
                // against positionJ2. A participant whose position matches no combat is left out
                // without error.
                Combat combat = lstCombat.FirstOrDefault(o => o.positionJ1 == participant.position);
                if (combat == null)
                {
                    combat = lstCombat.FirstOrDefault(o => o.positionJ2 == participant.position);
                    if (combat != null)
                    {
                        combat.participant2 = participant.judoka;
                        // Writing a judoka into a combat clears virtuel and any recorded
                        // vainqueur, so a combat that had a winner loses it.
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
            // The placements are saved before the bye pass, because that pass reloads the combats
            // from the database.
            DC.SaveChanges();

            //On affecte les bye dans les places vides
            lstCombat = DC.Combat.Where(c => c.phase == this.id).ToList();
            // Only the highest level, the leaf combats, is scanned for empty slots. Max throws on
            // an empty sequence, so the phase must already have combats.
            int niveauMax = lstCombat.Max(c => c.niveau);
            // The shared vjudokas list is read under TimedLock on its SyncRoot for the whole loop.
            // An empty leaf slot gets 0, the bye value. When linkTab is false, an id that is not
            // in vjudokas also becomes 0. When linkTab is true, such ids stay, including the -1
            // entries that CreerParticipant can write.
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                foreach (Combat combat in lstCombat.Where(c => c.niveau == niveauMax))
                {
                    //on tire les affiches bye-bye si on ne relie pas les feuilles du tableau
                    //sinon il y a des blancs dans les places vides
                    if (combat.participant1 == null || (!linkTab && DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == combat.participant1.Value) == null))
                        combat.participant1 = 0;
                    if (combat.participant2 == null || (!linkTab && DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == combat.participant2.Value) == null))
                        combat.participant2 = 0;
                }
            // The bye values are written by this second save.
            DC.SaveChanges();
        }

        /// <summary>
        /// Créer l'ensemble des combats des poules sur la base des participants
        /// </summary>
        /// <param name="DC"></param>
        protected override void CreerCombatsPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // Combats are created per pool from the ordering table for that pool's size. Pools are
            // numbered 1 to nbPoules, and a participant belongs to pool i + 1 through its poule
            // field.
            List<Participant> participants = DC.Participant.Where(o => o.phase == this.id).ToList();

            for (int i = 0; i < nbPoules; i++)
            {
                //participants de la poule
                int nbJudoka = participants.Count(o => o.poule == i + 1);
                // Each table entry carries 1-based positions and a level, and the entries are
                // copied into new combats in table order.
                List<CombatOrdre> lstCmbOrdre = GetOrdreCombatPoule(DC, nbJudoka);

                // numero restarts at 1 in every pool; AffecterCombatPoules may later overwrite it
                // with the ordre from the same table.
                int numero = 0;
                foreach (CombatOrdre c in lstCmbOrdre)
                {
                    if (mt != null)
                        mt(true, "génération des combats");

                    numero++;
                    Combat combat = CreateCombat();
                    // Positions are stored 0-based so that AffecterCombatPoules can use them
                    // directly as list indexes. Example: entry (1, 3) becomes positionJ1 0 and
                    // positionJ2 2.
                    combat.positionJ1 = c.positionJ1 - 1;
                    combat.positionJ2 = c.positionJ2 - 1;
                    combat.numero = numero;
                    // The pool number as text is the only link between a pool combat and its pool.
                    // Placement, group assignment and ClassementPoule all filter on it.
                    combat.reference = (i + 1).ToString();
                    combat.niveau = c.niveau;
                    DC.Combat.Add(combat);
                }
            }
            // A single save commits the combats of every pool.
            DC.SaveChanges();
        }

        /// <summary>
        /// création du tableau des feuilles + combats initiaux
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="mt"></param>
        protected override void CreerCombatsTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            //ordre des combats
            int ordre_dept = CreerCombatsTableauPrincipal(DC, mt);
            //ordre des combats
            ordre_dept = CreerCombatsRepechage(DC, mt, ordre_dept);
            //combat des barrages
            ordre_dept = CreerCombatsBarrages(DC, mt, ordre_dept, 3);
            // The play-offs for 5th and 7th follow the one for 3rd. Each looks up sheets saved by
            // the main and repechage builders, and each returns the incoming order unchanged when
            // its flag is off or its sources are missing, so ordre_dept stays contiguous.
            ordre_dept = CreerCombatsBarrages(DC, mt, ordre_dept, 5);
            ordre_dept = CreerCombatsBarrages(DC, mt, ordre_dept, 7);
        }



        /// <summary>
        /// creation de l'arbre principal
        /// </summary>
        /// <param name="DC"></param>
        /// <returns></returns>
        private int CreerCombatsTableauPrincipal(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            //on génère la liste des combats pour les participants dans l'arbre principal
            int nbJudo = this.nbJudoka;
            // The bracket is built from level niveau_max, the leaves, down to level 1, the final,
            // with 2^(niveau-1) sheets per level. Example: niveau_max 3 gives 4, 2 and 1 sheets,
            // with ordre 1 to 7.
            int niveau_max = OutilsTirageCalcul.CalculeNiveau(nbJudo);
            // Each combat is kept with its sheet because combat ids exist only after SaveChanges;
            // the sheets are linked to them in a second pass.
            Dictionary<Combat, Feuille> dico = new Dictionary<Combat, Feuille>();
            int niveau = niveau_max;
            //ordre des combats
            int ordre_dept = 0;
            while (niveau > 0)
            {
                int nb = (int)Math.Pow(2, niveau - 1);
                for (int i = 0; i < nb; i++)
                {
                    if (mt != null)
                        mt(true, "génération des combats");

                    // ordre_dept counts across all levels and becomes both the sheet ordre and the
                    // combat numero. Its final value is returned so that repechage numbering
                    // continues from it.
                    ordre_dept++;
                    string reference = OutilsTirageCalcul.CalculeRef(niveau, i, false);
                    string ref1 = "0";
                    string ref2 = "0";
                    // Leaf sheets keep "0" for both sources. Every higher sheet names its two
                    // sources as its own reference plus ".1" and ".2".
                    if (niveau_max != niveau)
                    {
                        ref1 = reference + ".1";
                        ref2 = reference + ".2";
                    }

                    //on génére la feuille
                    Feuille feuille = CreateFeuille();
                    feuille.niveau = niveau;
                    feuille.numero = i + 1;
                    feuille.ordre = ordre_dept;
                    feuille.ref1 = ref1;
                    feuille.ref2 = ref2;
                    feuille.reference = reference;
                    feuille.repechage = false;
                    // typeSource is true only at the leaf level.
                    feuille.typeSource = niveau_max == niveau;
                    DC.Feuille.Add(feuille);

                    //on génère le combat initial
                    Combat combat = CreateCombat();
                    combat.niveau = niveau;
                    combat.numero = ordre_dept;
                    combat.reference = reference;
                    // Only leaf combats get positions. Leaves are generated first, so their ordre
                    // equals i + 1, and leaf k holds positions 2k-1 and 2k; for example, leaf 3
                    // holds 5 and 6.
                    if (niveau_max == niveau)
                    {
                        combat.positionJ1 = feuille.ordre * 2 - 1;
                        combat.positionJ2 = feuille.ordre * 2;
                    }
                    DC.Combat.Add(combat);
                    dico.Add(combat, feuille);
                }
                niveau--;
            }
            // The first save assigns ids, the loop copies them into feuille.combat, and the second
            // save stores those links.
            DC.SaveChanges();

            //on met à jour le numérode combat dans les feuilles
            foreach (KeyValuePair<Combat, Feuille> kvp in dico)
            {
                kvp.Value.combat = kvp.Key.id;
            }
            DC.SaveChanges();
            return ordre_dept;
        }


        /// <summary>
        /// création de l'arbre des parties de repechage
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="mt"></param>
        /// <param name="ordre_dept"></param>
        /// <returns></returns>
        private int CreerCombatsRepechage(JudoEntities DC, OutilsTools.MontreInformation2 mt, int ordre_dept)
        {
            //on génère la liste des combats pour les participants dans l'arbre de repechage
            Dictionary<Combat, Feuille> dico = new Dictionary<Combat, Feuille>();
            // Repechage sheets follow the main levels from the top down, but with their own level
            // counter niveau2. It starts at 1 and drops by 2 per main level, so every repechage
            // sheet gets a negative level, apart from main levels 1 and up and from play-off level
            // 0.
            int nbJudo = this.nbJudoka;
            int niveau_max = OutilsTirageCalcul.CalculeNiveau(nbJudo);
            // When niveauRepechage2 equals 1000, niveau_max - 1 is used, and any value is capped
            // at niveau_max - 1. niveau_repeches2 is handled the same way against niveau_max.
            // Example: niveau_max 4 with both fields at 1000 gives 3 and 4.
            int niveau_repechage2 = Math.Min(this.niveauRepechage2 == 1000 ? (niveau_max - 1) : this.niveauRepechage2, niveau_max - 1);
            int niveau_repeches2 = Math.Min(this.niveauRepeches2 == 1000 ? (niveau_max) : this.niveauRepeches2, niveau_max);
            int niveau = niveau_max;
            // i_repech counts the levels that produce ".b" pairs. bLoserRound makes it rise at
            // most once per level and is reset at the end of each level.
            int i_repech = 0;
            bool bLoserRound = false;
            int niveau2 = 1;
            // ref1 and ref2 are shared across iterations, but every branch that creates a sheet
            // sets both of them first.
            string ref1 = "0";
            string ref2 = "0";
            //ordre des combats (pour griser les combats)
            while (niveau > 0)
            {
                int nb = (int)Math.Pow(2, niveau - 1);
                for (int i = 0; i < nb; i++)
                {
                    // Levels at or above niveau_repeches2, and levels 1 and below, produce no
                    // sheet. With the values 3 and 4 above and niveau_max 4, levels 4 and 1 are
                    // skipped and only levels 3 and 2 build sheets.
                    if (niveau_repeches2 <= niveau || niveau <= 1)
                    {
                    }
                    else
                    {
                        if (mt != null)
                            mt(true, "génération des combats");

                        //on génère la référence de la partie dans l'arbre des perdants
                        string reference = OutilsTirageCalcul.CalculeRef(niveau, i, false);

                        //on ajoute la partie qui départage 3eme ex aequo avant les parties de repechage
                        //a la génération des 2 premiers perdants
                        if (niveau_repechage2 >= niveau)
                        {
                            // For levels down to niveau_repechage2, each position yields a pair: a
                            // ".b" sheet at level niveau2 and a follow-on sheet "2.<reference>"
                            // one level lower. At the first active level, niveau_repeches2 - 1,
                            // the ".b" sheet takes its sources from reference + ".1" and ".2";
                            // deeper levels take them under the "2." prefix instead.
                            if (niveau == niveau_repeches2 - 1)
                            {
                                ref1 = reference + ".1";
                                ref2 = reference + ".2";
                            }
                            else
                            {
                                // Substring(0) returns the whole string, so source is "2."
                                // followed by the reference.
                                string source = "2." + reference.Substring(0);
                                ref1 = source + ".1";
                                ref2 = source + ".2";
                            }

                            // Each sheet takes the next ordre_dept, and the same value becomes the
                            // combat numero, continuing from the main tree.
                            ordre_dept++;
                            Feuille feuille = CreateFeuille();
                            feuille.niveau = niveau2;
                            feuille.numero = i + 1;
                            feuille.ordre = ordre_dept;
                            feuille.ref1 = ref1;
                            feuille.ref2 = ref2;
                            feuille.reference = "2." + reference + ".b";
                            feuille.repechage = true;
                            feuille.typeSource = false;
                            DC.Feuille.Add(feuille);

                            Combat combat = CreateCombat();
                            combat.niveau = niveau2;
                            combat.numero = ordre_dept;
                            combat.reference = "2." + reference + ".b";
                            DC.Combat.Add(combat);
                            dico.Add(combat, feuille);

                            //on génère le combat initial qui différente les 2 premiers perdants
                            if (!bLoserRound)
                            {
                                bLoserRound = true;
                                i_repech++;
                            }
                            // The follow-on sheet takes its ".b" sheet as first source. Its second
                            // source depends on i_repech parity: on odd counts it is
                            // InverseRef(reference), on even counts the reference itself. With two
                            // active levels, the first level uses InverseRef and the second the
                            // plain reference.
                            ref1 = "2." + reference + ".b";
                            ref2 = (i_repech % 2 == 1) ? OutilsTirageCalcul.InverseRef(reference) : reference;

                            ordre_dept++;
                            Feuille feuille2 = CreateFeuille();
                            feuille2.niveau = niveau2 - 1;
                            feuille2.numero = i + 1;
                            feuille2.ordre = ordre_dept;
                            feuille2.ref1 = ref1;
                            feuille2.ref2 = ref2;
                            feuille2.reference = "2." + reference;
                            feuille2.repechage = true;
                            feuille2.typeSource = false;
                            DC.Feuille.Add(feuille2);

                            Combat combat2 = CreateCombat();
                            combat2.niveau = niveau2 - 1;
                            combat2.numero = ordre_dept;
                            combat2.reference = "2." + reference;
                            DC.Combat.Add(combat2);
                            dico.Add(combat2, feuille2);
                        }
                        else
                        //on genere les partie de repechage
                        {
                            // Below niveau_repechage2, only references accepted by
                            // estValideRepechage get a sheet, each a single "2.<reference>" sheet
                            // at level niveau2 - 1.
                            if (OutilsTirageCalcul.estValideRepechage(reference, niveau_repechage2))
                            {
                                //on calcule la référence du père dans l'arbre principal pour lequel on veut les perdants
                                string ref0 = OutilsTirageCalcul.CalculeRefPere(reference, niveau_repechage2);
                                //on genere le vecteur source 1 soit le gagnant soit le perdant

                                if (niveau == niveau_repeches2 - 1)
                                {
                                    // A source starting with "perdant." names a main-tree sheet
                                    // followed by a level. EtablirClassementTableau later splits
                                    // it on '.' and parses the last part as that level.
                                    ref1 = "perdant." + ref0 + "." + (niveau + 1).ToString();
                                    ref2 = "perdant." + ref0 + "." + niveau.ToString();
                                }
                                else
                                    if (niveau == niveau_repechage2 + 1)
                                    {
                                        // One level below niveau_repechage2, the second source is
                                        // the parent reference ref0 itself. At other levels it is
                                        // the loser of ref0 at the current level.
                                        string source = "2." + reference.Substring(0);
                                        string val = OutilsTirageCalcul.CalculeValNiveau(reference, niveau_repechage2);
                                        ref1 = source + "." + val;
                                        ref2 = ref0;
                                    }
                                    else
                                    {
                                        string source = "2." + reference.Substring(0);
                                        string val = OutilsTirageCalcul.CalculeValNiveau(reference, niveau_repechage2);
                                        ref1 = source + "." + val;
                                        ref2 = "perdant." + ref0 + "." + niveau.ToString();
                                    }

                                ordre_dept++;
                                Feuille feuille = CreateFeuille();
                                feuille.niveau = niveau2 - 1;
                                feuille.numero = i + 1;
                                feuille.ordre = ordre_dept;
                                feuille.ref1 = ref1;
                                feuille.ref2 = ref2;
                                feuille.reference = "2." + reference;
                                feuille.repechage = true;
                                feuille.typeSource = false;
                                DC.Feuille.Add(feuille);

                                Combat combat = CreateCombat();
                                combat.niveau = niveau2 - 1;
                                combat.numero = ordre_dept;
                                combat.reference = "2." + reference;
                                DC.Combat.Add(combat);
                                dico.Add(combat, feuille);
                            }
                        }
                    }
                }
                // niveau2 falls by 2 per main level, skipped levels included. A level's ".b"
                // sheets (niveau2) and follow-on sheets (niveau2 - 1) therefore never share a
                // level with the next level's sheets.
                niveau2 -= 2;
                //on passe à l'étage suivant
                niveau--;
                bLoserRound = false;
            }
            // The same two-save pattern as the main tree fills feuille.combat, and the last ordre
            // is returned for the play-offs.
            DC.SaveChanges();

            //on met à jour le numéro de combat dans la feuille
            foreach (KeyValuePair<Combat, Feuille> kvp in dico)
            {
                kvp.Value.combat = kvp.Key.id;
            }
            DC.SaveChanges();
            return ordre_dept;
        }


        /// <summary>
        /// création des combats pour une partie de classement
        /// </summary>
        /// <param name="DC">db</param>
        /// <param name="mt">montre</param>
        /// <param name="ordre_dept">ordre du combat</param>
        /// <param name="barrage">partie de barrage</param>
        /// <returns></returns>
        private int CreerCombatsBarrages(JudoEntities DC, OutilsTools.MontreInformation2 mt, int ordre_dept, int barrage)
        {
            // At most one play-off sheet and combat is built per call, referenced "3.1", "5.1" or
            // "7.1" at level 0. Both sources start at "0", and nothing is created unless both are
            // found.
            int ordreRetour = ordre_dept;
            Feuille f1 = null;
            Feuille f2 = null;

            string ref1 = "0";
            string ref2 = "0";
            // A barrage value other than 3, 5 or 7 matches no case, so the sources stay "0" and
            // the order comes back unchanged.
            switch (barrage)
            {
                case 3:
                    if (!barrage3)
                        return ordreRetour;

                    // With niveauRepechage and niveauRepeches both 0, the play-off for 3rd takes
                    // the losers of main sheets "1.1" and "1.2", written
                    // "perdant.<reference>.<niveau>"; for example, "perdant.1.1.2" for a sheet at
                    // level 2.
                    if (niveauRepechage == 0 && niveauRepeches == 0)
                    { 
                        f1 = DC.Feuille.FirstOrDefault(o => o.reference == "1.1" && o.phase == this.id);
                        ref1 = f1 != null ? "perdant." + f1.reference + "." + f1.niveau : "0";
                        f2 = DC.Feuille.FirstOrDefault(o => o.reference == "1.2" && o.phase == this.id);
                        ref2 = f2 != null ? "perdant." + f2.reference + "." + f2.niveau : "0";
                    }
                    else
                    { 
                        // Otherwise, repechage sheets "2.1.1" and "2.1.2" are used by plain
                        // reference. Each side falls back on its own to the loser of "1.1" or
                        // "1.2" when its repechage sheet does not exist.
                        f1 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.1" && o.phase == this.id);
                        if (f1 == null)
                        {
                            f1 = DC.Feuille.FirstOrDefault(o => o.reference == "1.1" && o.phase == this.id);
                            ref1 = f1 != null ? "perdant." + f1.reference + "." + f1.niveau : "0";
                        }
                        else
                        {
                            ref1 = f1 != null ? f1.reference : "0";
                        }

                        f2 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.2" && o.phase == this.id);
                        if (f2 == null)
                        {
                            f2 = DC.Feuille.FirstOrDefault(o => o.reference == "1.2" && o.phase == this.id);
                            ref2 = f2 != null ? "perdant." + f2.reference + "." + f2.niveau : "0";
                        }
                        else
                        {
                            ref2 = f2 != null ? f2.reference : "0";
                        }
                    }
                    break;

                case 5:
                    if (!barrage5)
                        return ordreRetour;

                    // The play-off for 5th takes the losers of "2.1.1" and "2.1.2", with level
                    // suffix ".0".
                    f1 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.1" && o.phase == this.id);
                    ref1 = f1 != null ? "perdant." + f1.reference + ".0" : "0";
                    f2 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.2" && o.phase == this.id);
                    ref2 = f2 != null ? "perdant." + f2.reference + ".0" : "0";
                    break;

                case 7:
                    if (!barrage7)
                        return ordreRetour;

                    // The play-off for 7th takes the losers of the ".b" sheets "2.1.1.b" and
                    // "2.1.2.b", also with suffix ".0".
                    f1 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.1.b" && o.phase == this.id);
                    ref1 = f1 != null ? "perdant." + f1.reference + ".0" : "0";
                    f2 = DC.Feuille.FirstOrDefault(o => o.reference == "2.1.2.b" && o.phase == this.id);
                    ref2 = f2 != null ? "perdant." + f2.reference + ".0" : "0";
                    break;
            }

            if (ref1 != "0" && ref2 != "0")
            {
                ordreRetour++;
                Feuille feuille = CreateFeuille();
                feuille.niveau = 0;
                feuille.numero = 0;
                feuille.ordre = ordreRetour;
                feuille.ref1 = ref1;
                feuille.ref2 = ref2;
                // EtablirClassementTableau recognises the reference barrage + ".1" by its exact
                // value, and AffectationGroupeTabeau by its leading digit.
                feuille.reference = barrage + ".1";
                feuille.repechage = true;
                feuille.typeSource = false;
                DC.Feuille.Add(feuille);

                Combat combat = CreateCombat();
                combat.niveau = 0;
                combat.numero = ordreRetour;
                combat.reference = barrage + ".1";
                DC.Combat.Add(combat);

                // The combat is saved first to get its id; the sheet is then linked to it and
                // saved again.
                DC.SaveChanges();
                feuille.combat = combat.id;
                DC.SaveChanges();
            }
            return ordreRetour;
        }

        /// <summary>
        /// on affecte les tapis et le début des combats à chaque groupe de combats
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="decoupage"></param>
        /// <param name="mt"></param>
        public override void AffectationGroupePoule(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt)
        {
            // Pools are spread over the groups of the decoupage in turn: pool i goes to group (i -
            // 1) % count + 1, so 5 pools over 2 groups give groups 1, 2, 1, 2, 1. At least one
            // group is needed, since a modulo by zero throws DivideByZeroException.
            ICollection<Groupe_Combats> lstGroupe = DC.Groupe_Combats.Where(o => o.decoupage == decoupage.id).ToList();
            ICollection<Combat> lstCombat = DC.Combat.Where(o => o.phase == this.id).ToList();
            for (int i = 1; i <= nbPoules; i++)
            {
                int groupe_numero = (i - 1) % lstGroupe.Count + 1;
                Groupe_Combats groupe = lstGroupe.FirstOrDefault(o => o.numero == groupe_numero);
                string numero = i.ToString();
                //on attribue à chaque combat le tapis et l'heure de départ
                foreach (Combat combat in lstCombat.Where(o => o.reference == numero))
                {
                    if (mt != null)
                        mt(true, "génération des combats");

                    // Each combat of the pool gets the group id and mat. The changes stay in the
                    // context, because this method does not call SaveChanges.
                    combat.groupe = groupe.id;
                    combat.tapis = groupe.tapis;
                    // Without a group start time, the combat is scheduled at today's date with no
                    // time of day.
                    combat.programmation = (groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today);

                }
            }
        }

        /// <summary>
        /// On affecte les tapis et l'horaire de début à chacun des combats en fonction du groupe
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="decoupage"></param>
        public override void AffectationGroupeTabeau(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt)
        {
            int groupe_numero = 0;
            // Groups are assigned level by level, and the finals block below can then override
            // some sheets. When the phase has no sheets, the method returns without saving.
            ICollection<Groupe_Combats> lstGroupe = DC.Groupe_Combats.Where(o => o.decoupage == decoupage.id).ToList();
            ICollection<Combat> lstCombat = DC.Combat.Where(o => o.phase == this.id).ToList();
            ICollection<Feuille> lstFeuille = DC.Feuille.Where(o => o.phase == this.id).ToList();

            //on est dans le premier tour --> on ne fait rien
            if (lstFeuille.Count == 0)
                return;

            groupe_numero = 0;
            // Distinct levels come in the order first seen in lstFeuille, and they include the
            // negative repechage levels and level 0.
            IList<int> lst_niveau2 = lstFeuille.Select(o => o.niveau).Distinct().ToList();
            foreach (int niveau in lst_niveau2)
            {
                //on récupère la liste des combats pour une tranche
                IList<Feuille> lstCombatTemp = lstFeuille.Where(o => o.niveau == niveau).OrderBy(o => o.reference).ToList();

                //on en déduit le nombre de combats en fonction du découpage souhaité
                int nb = 1;
                // nb is the group step. When a level has fewer sheets than 2^decoupage_tableau,
                // its sheets spread out over the groups. Example: decoupage_tableau 2 with 2
                // sheets gives nb = 4 / 2 = 2.
                if (lstCombatTemp.Count < Math.Pow(2, decoupage.decoupage_tableau))
                    nb = (int)Math.Pow(2, decoupage.decoupage_tableau) / lstCombatTemp.Count;

                int i = 0;
                // Each level starts again at group 1, so the first sheets of every level share
                // group 1.
                groupe_numero = 1;
                Groupe_Combats groupe = lstGroupe.FirstOrDefault(o => o.numero == groupe_numero);
                foreach (Feuille feuille in lstCombatTemp)
                {
                    Combat combat = lstCombat.FirstOrDefault(o => o.id == feuille.combat);
                    //on attribue à chaque combat le tapis et l'heure de départ
                    combat.tapis = groupe.tapis;
                    combat.groupe = groupe.id;
                    combat.programmation = (groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today);

                    //on passe au groupe suivant
                    i++;
                    // The threshold is a double, Count / 2^decoupage_tableau sheets per group.
                    // With 8 sheets and decoupage_tableau 2 it is 2, giving groups 1, 1, 2, 2, 3,
                    // 3, 4, 4. With 2 sheets it is 0.5, so every sheet moves on by nb, and the
                    // sheets land in groups 1 and 3.
                    if (i >= lstCombatTemp.Count / Math.Pow(2, decoupage.decoupage_tableau))
                    {
                        i = 0;
                        groupe_numero += nb;
                        groupe = lstGroupe.FirstOrDefault(o => o.numero == groupe_numero);
                    }
                }
            }

            // With decoupage_finales above 0, the chosen sheets move to the group after the tree
            // groups, number 2^decoupage_tableau + 1 (5 when decoupage_tableau is 2), overwriting
            // the assignment made above.
            if (decoupage.decoupage_finales > 0)
            {
                //on affecte les seconds tours au groupe suivant
                groupe_numero = (int)Math.Pow(2, decoupage.decoupage_tableau) + 1;
                Groupe_Combats groupe = lstGroupe.FirstOrDefault(o => o.numero == groupe_numero);

                //on récupère les niveaux des repêchages
                IList<int> lst_rep = lstFeuille.Where(o => o.repechage).Select(o => o.niveau).Distinct().OrderBy(o => o).ToList();
                // Levels are sorted in ascending order, so lst_rep[0] is the lowest repechage
                // level and lst_fin[0] the lowest main level.
                IList<int> lst_fin = lstFeuille.Where(o => !o.repechage).Select(o => o.niveau).Distinct().OrderBy(o => o).ToList();

                //on lit un par un les combats pour affecter les feuilles
                foreach (Feuille feuille in lstFeuille)
                {
                    bool bTrait = false;
                    // The repechage sheets taken are those on the lowest repechage level and every
                    // play-off sheet whose reference starts with 3, 5 or 7. lst_rep is only
                    // indexed for a repechage sheet, so it is never empty when read.
                    if (feuille.repechage)
                    {
                        if (feuille.niveau == lst_rep[0])
                            bTrait = true;
                        if (feuille.reference.StartsWith("3") || feuille.reference.StartsWith("5") || feuille.reference.StartsWith("7"))
                            bTrait = true;
                    }
                    // The main sheets taken are those on the lowest level, plus the next level
                    // when decoupage_finales is above 1, which needs a second distinct main level
                    // in lst_fin.
                    if (!feuille.repechage)
                    {
                        if (feuille.niveau == lst_fin[0])
                            bTrait = true;
                        if (decoupage.decoupage_finales > 1 && feuille.niveau == lst_fin[1])
                            bTrait = true;
                    }
                    if (!bTrait)
                        continue;

                    if (mt != null)
                        mt(true, "génération des combats");

                    Combat combat = lstCombat.FirstOrDefault(o => o.id == feuille.combat);
                    combat.tapis = groupe.tapis;
                    combat.groupe = groupe.id;
                    combat.programmation = (groupe.horaire_debut.HasValue ? groupe.horaire_debut.Value : DateTime.Today);
                }
            }
            // One save covers both passes.
            DC.SaveChanges();
        }


        /// <summary>
        /// génération des participants en fonction de leur phase
        /// </summary>
        /// <param name="DC"></param>
        public override void CreerParticipant(JudoEntities DC, List<int> qualifies = null)
        {
            // Participants of a later phase are rebuilt only while its state is at most creee. A
            // first phase (precedent 0) is rebuilt in any state.
            if (precedent != 0 && etat > (int)Phase.ETAT.creee)
                return;
            // Existing participants of the phase are removed before new ones are added, so a
            // repeated call replaces them rather than adding duplicates.
            DC.RemoveParticipants(this.id);
            // A first phase draws from event entries whose state is ETAT_PARTICIPE and whose
            // observation is OBSERVATION_AUCUN. The join keeps only entries whose judoka row
            // exists.
            if (precedent == 0)
            {
                //on part de la liste des participants saisus --> c'est la phase de qualification

                ICollection<EpreuveJudoka> lst = (from j in DC.Judoka
                                                  join ej in DC.EpreuveJudoka on j.id equals ej.judoka
                                                  where ej.etat == (int)Judoka.ETAT_PARTICIPE && ej.observation == (int)Judoka.OBSERVATION_AUCUN && ej.epreuve == epreuve
                                                  select ej).ToList();
                // The entry's serie becomes both the ranking and the starting rank.
                foreach (EpreuveJudoka e in lst)
                {
                    Participant participant = CreateParticipant();
                    participant.judoka = e.judoka;
                    participant.ranking = e.serie;
                    participant.classementAvant = e.serie;
                    DC.Participant.Add(participant);
                }
                // The count is written both to this object and to the tracked Phase row, so the
                // bracket builders, which read nbJudoka, agree with the stored phase.
                nbJudoka = lst.Count;
                DC.Phase.FirstOrDefault(o => o.id == id).nbJudoka = lst.Count;
                DC.SaveChanges();
            }
            else
            {
                //on part de la liste des qualifiés en fonction du résultat de la phase précédente
                if (etat > (int)Phase.ETAT.creee)
                    return;
                // A later phase copies the participants marked qualifie in phase precedent.
                ICollection<Participant> lst = DC.Participant.Where(o => o.phase == this.precedent && o.qualifie).ToList();
                // When none are qualified and linkTab is set, nbJudoka entries with judoka -1 and
                // ranks 0 are created instead, and nbJudoka keeps its current value.
                if (lst.Count == 0 && linkTab)
                {
                    Phase phase = DC.Phase.FirstOrDefault(o => o.id == precedent);

                    for (int i = 0; i < nbJudoka; i++)
                    {
                        Participant participant = CreateParticipant();
                        participant.judoka = -1;
                        participant.ranking = 0;
                        participant.classementAvant = 0;
                        participant.classementFinal = 0;
                        DC.Participant.Add(participant);
                    }
                }
                else
                {
                    // Each qualified participant keeps its ranking and GRCH points, and its final
                    // rank in the previous phase becomes classementAvant here. With no qualified
                    // participant and linkTab off, nothing is added and nbJudoka becomes 0.
                    foreach (Participant p in lst)
                    {
                        Participant participant = CreateParticipant();
                        participant.judoka = p.judoka;
                        participant.ranking = p.ranking;
                        participant.classementAvant = p.classementFinal;
                        participant.cumulPointsGRCH = p.cumulPointsGRCH;
                        DC.Participant.Add(participant);
                    }
                    nbJudoka = lst.Count;
                    DC.Phase.FirstOrDefault(o => o.id == id).nbJudoka = lst.Count;
                }
                DC.SaveChanges();
            }
        }

        /// <summary>
        /// Classement pour un arbre
        /// </summary>
        /// <param name="DC"></param>
        /// <returns></returns>
        public override bool EtablirClassementTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            // Ranking needs the whole tree: any combat without a vainqueur makes the method return
            // false with nothing changed.
            ICollection<Combat> lstCombat = DC.Combat.Where(o => o.phase == this.id).ToList();

            //l'arbre n'est pas terminé
            if (lstCombat.Count(o => o.vainqueur == null) > 0)
            {
                return false;
            }
            else
            {
                if (mt != null)
                    mt(true, "Calcul du classement");

                IList<Participant> lstPhase = DC.Participant.Where(o => o.phase == this.id).ToList();

                // Every rank given to a participant is mirrored into the event's EpreuveJudoka row
                // for that judoka, when one exists.
                IList<EpreuveJudoka> lstEj = DC.EpreuveJudoka.Where(o => o.epreuve == epreuve).ToList();

                //on détermine le premier au classement final
                int i1 = 1;

                // i1 is the rank given to the current group and classement_act the next free rank.
                // Members of a group share i1, while classement_act advances once per ranked
                // judoka, which produces shared ranks such as 3, 3, 5.
                int classement_act = 1;

                Participant judo = null;
                // The level 1 combat is the final: its winner gets rank 1 and the other finalist
                // rank 2.
                Combat c_finale = lstCombat.FirstOrDefault(o => o.niveau == 1);
                judo = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == c_finale.vainqueur.Value);
                if (judo != null)
                {
                    judo.classementFinal = i1;
                    if (lstEj.FirstOrDefault(o => o.judoka == judo.judoka) != null)
                        lstEj.FirstOrDefault(o => o.judoka == judo.judoka).classement = judo.classementFinal;
                }
                i1++;
                classement_act++;

                //on détermine le second  au classement final
                judo = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == (c_finale.participant1 == c_finale.vainqueur ? c_finale.participant2 : c_finale.participant1));
                if (judo != null)
                {
                    judo.classementFinal = i1;
                    if (lstEj.FirstOrDefault(o => o.judoka == judo.judoka) != null)
                        lstEj.FirstOrDefault(o => o.judoka == judo.judoka).classement = judo.classementFinal;
                }
                i1++;
                classement_act++;



                //on détermine les perdants de premier tour
                if (DC.Feuille.Count(o => o.phase == this.id && o.repechage && 
                    o.reference != "3.1" && o.reference != "5.1" && o.reference != "7.1") == 0)
                {
                    // Without repechage sheets, play-off sheets aside, losers are ranked by the
                    // level where they lost, from level 2 out to the leaves. Example: after the
                    // final, classement_act is 3; the two level 2 losers both get 3 and
                    // classement_act reaches 5; level 3 losers then all get 5.
                    int niveau = 2;
                    // niveau_max is recomputed with CalculeNiveau from the participant count, the
                    // same call that sized the tree from nbJudoka.
                    int niveau_max = OutilsTirageCalcul.CalculeNiveau(lstPhase.Count);

                    while (niveau <= niveau_max)
                    {
                        if (mt != null)
                            mt(true, "Calcul du classement");
                        i1 = classement_act;

                        foreach (Combat combat in lstCombat.Where(o => o.niveau == niveau))
                        {
                            //classement final
                            int? perdant = (combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1);
                            // A null loser is skipped. A loser with no matching participant row,
                            // such as the bye value 0, gets no rank and does not advance
                            // classement_act.
                            if (perdant != null)
                            {
                                Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == (combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1));
                                if (judo1 != null)
                                {
                                    judo1.classementFinal = i1;
                                    if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                        lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                                    classement_act++;
                                }
                            }
                        }
                        niveau++;
                    }
                }
                else
                {

                    //bracket principal
                    int niveau_min = DC.Feuille.Where(p => p.phase == this.id).Min(p => p.niveau);
                    foreach (Feuille feuille in DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveau_min))
                    {
                        if (mt != null)
                            mt(true, "Calcul du classement");

                        // niveau_min is the lowest sheet level, the deepest repechage round. The
                        // winner of each sheet there gets i1, which is 3 at this point.
                        Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == feuille.getCombat1(DC).vainqueur.Value);
                        if (judo1 != null)
                        {
                            judo1.classementFinal = i1;
                            if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                            classement_act++;
                        }
                    }


                    //on détermine le niveau suivant (perdant du niveau 3)
                    while (niveau_min < 0)
                    {
                        // Each repechage level is then walked from niveau_min up to -1. Losers of
                        // its sheets share one rank, and the "perdant." sources of those sheets
                        // name main-tree levels whose losers are ranked right after.
                        if (mt != null)
                            mt(true, "Calcul du classement");

                        i1 = classement_act;

                        ICollection<Feuille> lstFeuille = DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveau_min).ToList();
                        IList<int> lst_niveauTab = new List<int>();

                        foreach (Feuille feuille in lstFeuille)
                        {
                            Combat combat = feuille.getCombat1(DC);

                            //este ce le classement du niveau suivant du tableau qui peut etre attribué
                            //on prend le vainqueur
                            int? perdant = (combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1);

                            //perdant existe
                            if (perdant != null && perdant != 0)
                            {
                                // Both null and the bye value 0 are ignored as losers here.
                                Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                                if (judo1 != null)
                                {
                                    judo1.classementFinal = i1;
                                    if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                        lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                                    classement_act++;

                                }
                            }

                            //on recupère le niveau suivant si il existe
                            if (feuille != null && feuille.ref1.Contains("perdant."))
                            {
                                // The main-tree level is the last dot-separated part of a
                                // "perdant." source, as written by CreerCombatsRepechage;
                                // "perdant.1.1.3" yields level 3.
                                lst_niveauTab.Add(int.Parse(feuille.ref1.Split('.').Last()));
                            }
                            if (feuille != null && feuille.ref2.Contains("perdant."))
                            {
                                lst_niveauTab.Add(int.Parse(feuille.ref2.Split('.').Last()));
                            }
                        }


                        // The referenced main levels are handled in ascending order, each as its
                        // own rank group after the losers of the current repechage level.
                        foreach (int niveauTab in lst_niveauTab.Distinct().OrderBy(o => o))
                        {
                            i1 = classement_act;

                            ICollection<Feuille> lstCombatTemp = DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveauTab).ToList();

                            foreach (Feuille cT in lstCombatTemp)
                            {
                                Combat combat = cT.getCombat1(DC);

                                //este ce le classement du niveau suivant du tableau qui peut etre attribué
                                //on prend le vainqueur
                                int? perdant = (combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1);

                                //on vérifie que les barrages finaux sont bien terminé avant d'affecter un classement au perdant
                                //sinon on raterait los vainqueurs de ces barrages
                                IList<Feuille> lstCmb = DC.Feuille.Where(o => o.phase == this.id).ToList();
                                // The scan keeps only the repechage sheets whose combat includes
                                // this loser. A main-tree loser is ranked here only when that list
                                // ends up empty, so a judoka who also fought in a repechage or
                                // play-off combat gets no rank from this pass.
                                int i = 0;
                                while (i < lstCmb.Count)
                                {
                                    Feuille c2 = lstCmb.ElementAt(i);
                                    if (!(c2.repechage && (c2.getCombat1(DC).participant1 == perdant || c2.getCombat1(DC).participant2 == perdant)))
                                        lstCmb.RemoveAt(i);
                                    else
                                        i++;
                                }
                                if (perdant != null && lstCmb.Count == 0)
                                {
                                    Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                                    if (judo1 != null)
                                    {
                                        judo1.classementFinal = i1;
                                        if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                            lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                                        classement_act++;
                                    }
                                }
                            }
                        }

                        //on passe au niveau suivant
                        niveau_min++;
                    }

                    //on récupère le premier tour du repechage
                    int niveau_max = OutilsTirageCalcul.CalculeNiveau(lstPhase.Count);
                    // Last, main-tree losers from level niveauRepeches + 1 up to niveau_max are
                    // ranked, one rank group per level.
                    niveau_min = this.niveauRepeches + 1;

                    while (niveau_min <= niveau_max)
                    {
                        if (mt != null)
                            mt(true, "Calcul du classement");

                        i1 = classement_act;

                        foreach (Feuille f in DC.Feuille.Where(o => o.phase == this.id && o.niveau == niveau_min))
                        {
                            Combat combat = f.getCombat1(DC);

                            //classement final
                            int? perdant = (combat.participant1 == combat.vainqueur ? combat.participant2 : combat.participant1);
                            if (perdant != null)
                            {
                                Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                                if (judo1 != null)
                                {
                                    judo1.classementFinal = i1;
                                    if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                        lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                                    classement_act++;
                                }
                            }
                        }

                        niveau_min++;
                    }
                }

                //on mets à jour les résultats des judokas qui ne proviennent pas de l'épreuve
                if (this.precedent != 0)
                {
                    // Participants of the previous phase who are not in this phase are ranked
                    // after everyone here, in their previous order. A new group starts whenever
                    // the previous classementFinal changes, so ties stay tied. Example: previous
                    // ranks 3, 3, 5 with classement_act at 9 give 9, 9, 11.
                    IList<Participant> lstPart = DC.Participant.Where(o => o.phase == this.precedent).ToList();

                    int i2 = 0;
                    foreach (Participant p in lstPart.OrderBy(o => o.classementFinal))
                    {
                        if (mt != null)
                            mt(true, "Calcul du classement");

                        if (lstPhase.Count(o => o.judoka == p.judoka) > 0)
                            continue;

                        if (i2 != p.classementFinal)
                        {
                            i1 = classement_act;
                            i2 = p.classementFinal;
                        }

                        // The previous final rank is kept in classementAvant before it is
                        // replaced.
                        p.classementAvant = p.classementFinal;
                        p.classementFinal = i1;
                        if (lstEj.FirstOrDefault(o => o.judoka == p.judoka) != null)
                            lstEj.FirstOrDefault(o => o.judoka == p.judoka).classement = p.classementFinal;

                        //on met à jour le classement 
                        classement_act++;
                    }
                }

                //on a fini on remet à jour les judokas qui sont a égalité
                //a l'arrivée
                if (lstPhase.Count(o => o.classementFinal == 3) == 2)
                {
                    // When exactly two participants share rank 3 and a "3.1" play-off combat
                    // exists, its loser drops to 4.
                    Combat cCombat = lstCombat.FirstOrDefault(o => o.reference == "3.1");
                    if (cCombat != null)
                    {
                        int? perdant = (cCombat.participant1 == cCombat.vainqueur ? cCombat.participant2 : cCombat.participant1);

                        if (perdant != null)
                        {
                            Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (judo1 != null)
                            {
                                judo1.classementFinal = 4;
                                if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                    lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                            }
                        }
                    }

                }
                // The same rule applies to a pair sharing rank 5, using the "5.1" combat, whose
                // loser gets 6.
                if (lstPhase.Count(o => o.classementFinal == 5) == 2)
                {
                    Combat cCombat = lstCombat.FirstOrDefault(o => o.reference == "5.1");
                    if (cCombat != null)
                    {
                        int? perdant = (cCombat.participant1 == cCombat.vainqueur ? cCombat.participant2 : cCombat.participant1);

                        if (perdant != null)
                        {
                            Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (judo1 != null)
                            {
                                judo1.classementFinal = 6;
                                if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                    lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                            }
                        }
                    }
                }
                // The same rule applies to a pair sharing rank 7, using the "7.1" combat, whose
                // loser gets 8.
                if (lstPhase.Count(o => o.classementFinal == 7) == 2)
                {
                    Combat cCombat = lstCombat.FirstOrDefault(o => o.reference == "7.1");
                    if (cCombat != null)
                    {
                        int? perdant = (cCombat.participant1 == cCombat.vainqueur ? cCombat.participant2 : cCombat.participant1);

                        if (perdant != null)
                        {
                            Participant judo1 = lstPhase.FirstOrDefault(o => o.phase == this.id && o.judoka == perdant);
                            if (judo1 != null)
                            {
                                judo1.classementFinal = 8;
                                if (lstEj.FirstOrDefault(o => o.judoka == judo1.judoka) != null)
                                    lstEj.FirstOrDefault(o => o.judoka == judo1.judoka).classement = judo1.classementFinal;
                            }
                        }
                    }
                }


                // The phase state becomes enCours on both the tracked row and this object, and one
                // save then writes every rank.
                DC.Phase.FirstOrDefault(o => o.id == id).etat = (int)Phase.ETAT.enCours;
                etat = (int)Phase.ETAT.enCours;
                DC.SaveChanges();
                // The callback receives false with a closing message once ranking is done.
                if (mt != null)
                    mt(false, "Fin calcul du classement");

                return true;
            }
        }

        /// <summary>
        /// Calcul le classement des poules
        /// </summary>
        /// <param name="DC"></param>
        /// <returns></returns>
        public override bool EtablirClassementPoules(JudoEntities DC, bool bypoule, OutilsTools.MontreInformation2 mt)
        {
            //les pophase ne sont pas terminées
            if (DC.Combat.Count(o => o.phase == this.id && o.vainqueur == null) > 0)
            {
                return false;
            }
            else
            {
                //on effectue le calcul pour chaque poule
                if (mt != null)
                    mt(true, "Calcul du classement");

                // Pools are ranked only when no combat of the phase lacks a winner, and then one
                // after another through ClassementPoule.
                List<Poule> lst = DC.Poule.Where(o => o.phase == this.id).ToList();
                foreach (Poule poule in lst)
                {
                    if (mt != null)
                        mt(true, "Calcul du classement");

                    // A failing pool stops the loop and returns false before the phase state
                    // changes. Pools ranked before it have already been saved by ClassementPoule.
                    if (!ClassementPoule(DC, poule.numero))
                        return false;
                }

                // As for the tree, the state moves to enCours on both the stored row and this
                // object before saving.
                DC.Phase.FirstOrDefault(o => o.id == id).etat = (int)Phase.ETAT.enCours;
                etat = (int)Phase.ETAT.enCours;
                DC.SaveChanges();
                if (mt != null)
                    mt(false, "Fin calcul du classement");
            }
            return true;
        }

        /// <summary>
        /// calcul du classement de la poule
        /// </summary>
        /// <param name="DC"></param>
        /// <param name="poule"></param>
        /// <returns></returns>
        public override bool ClassementPoule(JudoEntities DC, int poule)
        {
            // Pool combats are found by a reference equal to the pool number as text, as written
            // by CreerCombatsPoules. Any undecided combat returns false with no change.
            string numero = poule.ToString();
            //on vérifie que tous les combats de la poule sont terminés
            if (DC.Combat.Where(o => o.phase == this.id && o.reference == numero && o.vainqueur == null).Count() > 0)
            {
                return false;
            }
            else
            {
                // Sorting by victories and then cumulated points, both descending, puts
                // participants with equal counts next to each other.
                IList<Participant> lstPhase = DC.Participant.Where(o => o.phase == this.id && o.poule == poule).OrderByDescending(o => o.nbVictoires).ThenByDescending(o => o.cumulPoints).ToList();
                IList<EpreuveJudoka> lstEj = DC.EpreuveJudoka.Where(o => o.epreuve == this.epreuve).ToList();

                //on calcule le classement dans la poule
                int ref_points = -1;
                // ref_points and ref_victoires start at -1; the first participant is compared
                // against them to open the first rank group.
                int ref_victoires = -1;
                int classement = 0;
                int classementTemp = 0;
                ICollection<int> lstEgalites = new List<int>();

                //on calcule le classement des judokas de la poules
                foreach (Participant p in lstPhase)
                {
                    classement++;
                    // A participant equal on both counts to the previous one shares its rank, and
                    // the next different one takes its own position. Example: counts (3, 20), (2,
                    // 15), (2, 15), (0, 0) give ranks 1, 2, 2, 4, with rank 2 recorded in
                    // lstEgalites.
                    if (ref_points != p.cumulPoints || ref_victoires != p.nbVictoires)
                    {
                        ref_points = p.cumulPoints;
                        ref_victoires = p.nbVictoires;
                        classementTemp = classement;
                    }
                    else
                    {
                        // A tied rank is added once per extra member, so a three-way tie adds it
                        // twice.
                        lstEgalites.Add(classementTemp);
                    }
                    p.classementFinal = classementTemp;
                    p.classementAvant = classementTemp;
                    // The pool rank is mirrored into the event's EpreuveJudoka row for the same
                    // judoka.
                    lstEj.FirstOrDefault(o => o.judoka == p.judoka).classement = p.classementFinal;
                }

                //on réordonne ceux qui sont à égalités entre eux
                foreach (int eg in lstEgalites)
                {
                    // Only two-way ties are broken, by their head-to-head combat: the loser moves
                    // down one rank, for example from 2 to 3, and the winner keeps the shared
                    // rank. Larger ties keep their shared rank.
                    ICollection<Participant> lstEgalite = lstPhase.Where(o => o.classementFinal == eg).ToList();
                    if (lstEgalite.Count == 2)
                    {
                        Participant p1 = lstEgalite.FirstOrDefault();
                        Participant p2 = lstEgalite.Last();
                        // The head-to-head combat is searched across the whole phase, with the two
                        // judokas in either order.
                        Combat combat = DC.Combat.FirstOrDefault(o => o.phase == this.id && (o.participant1 == p1.judoka || o.participant1 == p2.judoka) && (o.participant2 == p1.judoka || o.participant2 == p2.judoka));
                        // When the combat's winner is neither of the two judokas, both keep the
                        // shared rank.
                        if (combat.vainqueur == p1.judoka)
                        {
                            p2.classementFinal = eg + 1;
                            p2.classementAvant = eg + 1;
                            lstEj.FirstOrDefault(o => o.judoka == p2.judoka).classement = p2.classementFinal;
                        }
                        else
                            if (combat.vainqueur == p2.judoka)
                            {
                                p1.classementFinal = eg + 1;
                                p1.classementAvant = eg + 1;
                                lstEj.FirstOrDefault(o => o.judoka == p1.judoka).classement = p1.classementFinal;
                            }
                    }
                }

                // One save writes the ranks, and the method returns true even when ties remain.
                DC.SaveChanges();

                return true;
            }
        }
    }
}
