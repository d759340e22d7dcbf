/*
 * Holds one competition phase (a pool round or an elimination table) and drives its bouts, pools
 * and timed groups through the JudoEntities context DC. The public entry points AffecterCombat,
 * CreerCombats, AffectationGroupeCombat and CreerDecoupage branch on typePhase (1 pools, 2 table)
 * to abstract hooks that subclasses implement; any other value skips the type-specific step. The
 * Create* helpers give new rows neutral defaults tied to this phase's id. ReoderCombat numbers
 * pool bouts from the fight order that GetOrdreCombatPoule returns, then closes gaps left by empty
 * pools. Several methods read the global DialogControleur.DC for the competition type and event
 * views instead of the DC parameter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Tools.Outils;
using AppGestion.Controles;
using System.Xml.Linq;
using Tools;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Subclasses supply the pool and table algorithms through the abstract members; the shared
    /// code here only dispatches, persists and builds default rows.
    /// </summary>
    public abstract class Phase
    {
        // Etats d'une phase : 1 créée, 2 tirage fait, 3 combats commencés, 5 terminée (classement établi)
        public enum ETAT { creee = 1, enCours = 5 }
        public enum Etat { Initialise = 1 }
        /// <summary>
        /// These values use the same integer codes as the etat property and the comment above.
        /// </summary>
        public enum enumPhaseEtat { EnAttente = 3, Termine = 5 }
        // Types d'une phase (typePhase)
        public enum TypePhase { Poule = 1, Tableau = 2 }
        public enum enumTypePhase { poule = 1 }

        public int id { get; set; }
        public String libelle { get; set; }
        /// <summary>
        /// Selects the branch in every dispatching method: 1 pools, 2 table; the property is a
        /// plain int, so other values pass through silently.
        /// </summary>
        public int typePhase { get; set; }
        /// <summary>
        /// ReoderCombat iterates pools 1..nbPoules and rewrites this count once empty pools are
        /// removed.
        /// </summary>
        public int nbPoules { get; set; }
        public int niveauRepechage { get; set; }
        public bool bresilien { get; set; }
        public int precedent { get; set; }
        public int suivant { get; set; }
        public int niveauRepeches { get; set; }
        public int etat { get; set; }
        public int nbJudoka { get; set; }
        /// <summary>
        /// Written to XML as nbQualifiesIncomplet, while nbQualifieMax becomes nbQualifiesComplet.
        /// </summary>
        public int nbQualifieMin { get; set; }
        public int nbQualifieMax { get; set; }
        public int nbJudokaPoule { get; set; }
        public bool barrage3 { get; set; }
        public bool barrage5 { get; set; }
        public bool barrage7 { get; set; }
        /// <summary>
        /// Nullable; when null, ToXml leaves out the epreuve attribute, because SetAttributeValue
        /// removes an attribute whose value is null.
        /// </summary>
        public int? epreuve { get; set; }

        public int nbCombatsFinalistes { get; set; }
        public int nbCombatsTotal { get; set; }

        public int ecartement { get; set; }
        /// <summary>
        /// Serialized by ToXml as separate date_tirage and time_tirage attributes.
        /// </summary>
        public DateTime? date { get; set; }
        public int niveauRepechage2 { get; set; }
        public int niveauRepeches2 { get; set; }
        public bool linkTab { get; set; }

        /// <summary>
        /// Builds a single "phase" element that carries only attributes and has no child elements;
        /// booleans are written as "true" or "false" by the XAttribute conversion.
        /// </summary>
        public XElement ToXml()
        {
            XElement root = new XElement("phase");
            root.SetAttributeValue("id", id);
            root.SetAttributeValue("epreuve", epreuve);
            root.SetAttributeValue("libelle", libelle);
            root.SetAttributeValue("etat", etat);
            root.SetAttributeValue("typePhase", typePhase);
            root.SetAttributeValue("niveauRepechage", niveauRepechage);
            root.SetAttributeValue("bresilien", bresilien);
            root.SetAttributeValue("niveauRepeches", niveauRepeches);
            root.SetAttributeValue("nbPoules", nbPoules);
            root.SetAttributeValue("nbCombatsTotal", nbCombatsTotal);
            root.SetAttributeValue("nbCombatsFinalistes", nbCombatsFinalistes);
            // The attribute names differ from the property names: the maximum is stored as the
            // complete-pool count and the minimum as the incomplete one.
            root.SetAttributeValue("nbQualifiesComplet", nbQualifieMax);
            root.SetAttributeValue("nbQualifiesIncomplet", nbQualifieMin);
            root.SetAttributeValue("nbJudokaPoule", nbJudokaPoule);
            root.SetAttributeValue("nbJudoka", nbJudoka);
            
            root.SetAttributeValue("suivant", suivant);
            root.SetAttributeValue("precedent", precedent);
            // True for any subclass other than PhaseIndividuelle; the int round-trip just yields
            // that boolean.
            root.SetAttributeValue("isequipe", (this is PhaseIndividuelle ? 0 : 1) != 0);
            root.SetAttributeValue("barrage3", barrage3);
            root.SetAttributeValue("barrage5", barrage5);
            root.SetAttributeValue("barrage7", barrage7);
            root.SetAttributeValue("ecartement", ecartement);
            // Day, month and four-digit year with no separators, and below hours, minutes and
            // seconds on a 24-hour clock; a null date writes two empty strings.
            root.SetAttributeValue("date_tirage", date.HasValue?date.Value.ToString("ddMMyyyy"):"");
            root.SetAttributeValue("time_tirage", date.HasValue ? date.Value.ToString("HHmmss") : "");
            
            return root;
        }


        public abstract void Remove(JudoEntities DC);

        

        #region Gestion Combat

        protected abstract void AffecterCombatPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt, bool validate);
        protected abstract void AffecterCombatTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt);
        protected abstract void CreerCombatsPoules(JudoEntities DC, OutilsTools.MontreInformation2 mt);
        protected abstract void CreerCombatsTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt);

        /// <summary>
        /// Wraps the type-specific assignment between two progress callbacks, true before and false
        /// after, with the same message; mt may be null. Only the pool hook receives validate.
        /// </summary>
        public void AffecterCombat(JudoEntities DC, OutilsTools.MontreInformation2 mt, bool validate)
        {
            if (mt != null)
                mt(true, "Affectation des combats");


            if (typePhase == 1) // poules
            {
                AffecterCombatPoules(DC, mt, validate);
            }
            else if (typePhase == 2) // tableau
            {
                AffecterCombatTableau(DC, mt);
            }
            if (mt != null)
                mt(false, "Affectation des combats");
        }
        /// <summary>
        /// Runs in two passes. The first numbers each pool's bouts from the fight order for that
        /// pool size and saves. The second renumbers non-empty pools consecutively, moving
        /// participants, bout references and Poule rows to match, then saves again.
        /// </summary>
        public void ReoderCombat(JudoEntities DC)
        {
            int num_poule = 0;
            // Both lists are loaded once and their tracked entities are edited in place, so the
            // SaveChanges calls persist every change made below.
            List<Participant> participants = DC.Participant.Where(o => o.phase == this.id).ToList();
            List<Combat> cs = DC.Combat.Where(o => o.phase == this.id).ToList();


            for (int i = 0; i < nbPoules; i++)
            {
                var poule = (i + 1) + "";
                // A participant's 1-based index in this position-sorted list is the position that
                // CombatOrdre entries refer to.
                List<Participant> lParticipants = participants.Where(o => o.poule == i + 1).OrderBy(o => o.position).ToList();

                int tailleP = lParticipants.Count();

                List<CombatOrdre> oc = GetOrdreCombatPoule(DC, tailleP);

                // Pool bouts are recognised by reference equal to the pool number as text, for
                // example "2" for the second pool.
                foreach (Combat combat in cs.Where(o => o.reference == poule))
                {
                    // Adding 1 turns the zero-based IndexOf into the 1-based position used by
                    // positionJ1 and positionJ2.
                    int index1 = lParticipants.IndexOf(lParticipants.FirstOrDefault(o => o.judoka == combat.participant1)) + 1;
                    int index2 = lParticipants.IndexOf(lParticipants.FirstOrDefault(o => o.judoka == combat.participant2)) + 1;
                    CombatOrdre combatOrdre = oc.FirstOrDefault(o => o.positionJ1 == index1 && o.positionJ2 == index2);
                    if (combatOrdre == null)
                    {
                        // If the pair exists only in reverse, the participants are swapped so
                        // participant1 always sits at positionJ1 of the order entry; for example a
                        // bout stored as 3 against 1 becomes 1 against 3.
                        combatOrdre = oc.FirstOrDefault(o => o.positionJ1 == index2 && o.positionJ2 == index1);
                        if (combatOrdre != null)
                        {
                            int? p = combat.participant1;
                            combat.participant1 = combat.participant2;
                            combat.participant2 = p;
                        }

                    }

                    combat.numero = combatOrdre.ordre;


                }
               
            }
            // Saves the numbering before pools are relabelled, because the second pass changes the
            // references that the first pass matched on.
            DC.SaveChanges();
            List<Poule> poulesBdd = DC.Poule.Where(o => o.phase == this.id).ToList(); 
            num_poule = 0;
            // Pools are processed in ascending order and num_poule never exceeds poule + 1, so a
            // relabelled value is never equal to a pool number still waiting to be processed. For
            // example, with four pools where pool 2 is empty, pools 3 and 4 become 2 and 3.
            for (int poule = 0; poule < nbPoules; poule++)
            {
                var numpoule = (poule + 1).ToString();
                if (participants.Where(o => o.poule == (poule + 1)).Count() == 0)
                {
                    continue;
                }
                num_poule++;

                // Existing Poule rows are matched by their new number; a missing one is created
                // with etat 1 for this phase.
                Poule p = poulesBdd.FirstOrDefault(o => o.numero == num_poule);
                if (p == null)
                {
                    p = new Poule();
                    p.etat = 1;
                    p.numero = num_poule;
                    p.phase = this.id;
                    DC.Poule.Add(p);
                }

                p.nbparticipant = participants.Where(o => o.poule == (poule + 1)).Count();
                foreach (Participant part in participants.Where(o => o.poule == (poule + 1)))
                {
                    part.poule = num_poule;
                }
                // Bout references use the same pool number as text, so they must be renamed along
                // with the participants.
                foreach (Combat com in cs.Where(o => o.reference == numpoule))
                {
                    com.reference = num_poule + "";
                    
                }
                
            }
            
            // Rows numbered above the final count belong to pools that no longer exist after
            // compaction, so they are removed.
            foreach (Poule poul in poulesBdd)
            {
                if (poul.numero > num_poule)
                {
                    DC.Poule.Remove(poul);
                }
            }
            nbPoules = num_poule;

            // Updates both this object and the Phase row in the context with the same id, so the
            // new count is stored by the SaveChanges below.
            DC.Phase.FirstOrDefault(o => o.id == this.id).nbPoules = num_poule;
            DC.SaveChanges();
        }

        /// <summary>
        /// Rebuilds bouts from scratch: the phase's existing bouts are removed first, then the type
        /// hook creates new ones, and team phases also get their individual matches.
        /// </summary>
        public void CreerCombats(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            DC.RemoveCombats(this.id);
            if (mt != null)
                mt(true, "génération des combats");

            if (typePhase == 1) // poules
            {
                CreerCombatsPoules(DC, mt);
            }
            else if (typePhase == 2) // tableau
            {
                CreerCombatsTableau(DC, mt);
            }
            if (this is PhaseEquipe)
            {
                // Each team bout gets one Rencontre per row of the event view whose
                // id_epreuve_equipe equals this phase's epreuve, with CatePoids set to that row's
                // id. The query runs against the store, so it reads the bouts the hook has already
                // saved.
                foreach (Combat combat in DC.Combat.Where(o => o.phase == id))
                {
                    foreach (vue_epreuve ve in DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == this.epreuve))
                    {
                        Rencontre ren = CreateRencontre();
                        ren.CatePoids = ve.id;
                        ren.combat = combat.id;
                        DC.Rencontre.Add(ren);
                    }
                }
                DC.SaveChanges();
            }
        }
        #endregion

        #region Decoupage

        public abstract void AffectationGroupePoule(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt);
        public abstract void AffectationGroupeTabeau(JudoEntities DC, Phase_Decoupage decoupage, OutilsTools.MontreInformation2 mt);

        /// <summary>
        /// Does nothing, and saves nothing, when the phase has no Phase_Decoupage row yet;
        /// CreerDecoupage is what creates that row.
        /// </summary>
        public void AffectationGroupeCombat(JudoEntities DC, OutilsTools.MontreInformation2 mt)
        {
            Phase_Decoupage decoupage = DC.Phase_Decoupage.FirstOrDefault(o => o.phase == this.id);
            if (decoupage == null)
                return;
            if (typePhase == 1) // poules
            {
                AffectationGroupePoule(DC, decoupage, mt);
            }
            else if (typePhase == 2) // tableau
            {
                AffectationGroupeTabeau(DC, decoupage, mt);
            }
            DC.SaveChanges();
        }


        /// <summary>
        /// Recreates the timed combat groups of this phase. The start time is the date of the first
        /// Competition row plus time, or plus 10 hours when time is null.
        /// </summary>
        public void CreerDecoupage(JudoEntities DC, int poule_nbTapis, int tableau_decoupage, int finales_decoupage, TimeSpan? time)
        {
            DateTime? date = null;
            if (time != null)
            {
                date = DC.Competition.FirstOrDefault().date.Add(time.Value);
            } 
            else
            {
                date = DC.Competition.FirstOrDefault().date.Add(TimeSpan.FromHours(10));
            }
             
            // A new decoupage is saved at once so that its id holds the stored key before the
            // groups refer to it.
            Phase_Decoupage decoupage = DC.Phase_Decoupage.FirstOrDefault(o => o.phase == this.id);
            if (decoupage == null)
            {
                decoupage = new Phase_Decoupage();
                decoupage.phase = this.id;
                decoupage.decoupage_tableau = 0;
                decoupage.decoupage_finales = 0;
                decoupage.decoupage_poule = 0;
                DC.Phase_Decoupage.Add(decoupage);
                DC.SaveChanges();
            }
            ICollection<Groupe_Combats> groupes = DC.Groupe_Combats.Where(o => o.decoupage == decoupage.id).ToList();
            // All earlier groups of this decoupage are removed first; with a typePhase other than
            // 1 or 2 none are recreated.
            foreach (Groupe_Combats groupe in groupes)
            {
                DC.Groupe_Combats.Remove(groupe);
            }
            if (typePhase == 1)
            {
                CreerDecoupagePoule(DC, poule_nbTapis, decoupage, date);
            }
            else if (typePhase == 2)
            {
                CreerDecoupageTableau(DC, tableau_decoupage, finales_decoupage, decoupage, date);
            }
            DC.SaveChanges();
        }

        /// <summary>
        /// Creates one group per requested mat-level split, with at least one. Labels are
        /// zero-padded to two digits: group 3 is "GR.03" and group 12 is "GR.12". Every group
        /// starts at date with no end time and no mat.
        /// </summary>
        public void CreerDecoupagePoule(JudoEntities DC, int poule_nbTapis, Phase_Decoupage decoupage, DateTime? date)
        {
            int nbPoulesTapis = poule_nbTapis;
            if (poule_nbTapis < 1)
            {
                nbPoulesTapis = 1;
            }
            decoupage.decoupage_finales = 0;
            decoupage.decoupage_poule = nbPoulesTapis;
            decoupage.decoupage_tableau = 0;
            for (int a = 1; a <= nbPoulesTapis; a++)
            {
                Groupe_Combats gc = new Groupe_Combats();
                gc.decoupage = decoupage.id;
                gc.tapis = 0;
                gc.numero = a;
                
                gc.libelle = "GR." + (a < 10 ? "0" : "") + a;
                gc.horaire_debut = date;
                gc.horaire_fin = null;
                DC.Groupe_Combats.Add(gc);
            }

        }

        /// <summary>
        /// Splits the table into 2^tableau_decoupage groups: 0 gives a single "TAB", 1 gives "Demi
        /// 1" and "Demi 2", and 2 gives "Quart 1" to "Quart 4"; higher values create groups without
        /// a label.
        /// </summary>
        public void CreerDecoupageTableau(JudoEntities DC, int tableau_decoupage, int finales_decoupage, Phase_Decoupage decoupage, DateTime? date)
        {
            decoupage.decoupage_finales = finales_decoupage;
            decoupage.decoupage_tableau = tableau_decoupage;
            decoupage.decoupage_poule = 0;
            int cpt_libelle = 0;
            for (int a = 0; a < Math.Pow(2, decoupage.decoupage_tableau); a++)
            {
                Groupe_Combats gc = new Groupe_Combats();
                gc.decoupage = decoupage.id;
                gc.tapis = 0;

                gc.numero = ++cpt_libelle;
                if (decoupage.decoupage_tableau == 0) // TAB
                {
                    gc.libelle = "TAB";
                }
                else if (decoupage.decoupage_tableau == 1) // DEMIES
                {
                    gc.libelle = "Demi " + cpt_libelle;
                }
                else if (decoupage.decoupage_tableau == 2) // QUART
                {
                    gc.libelle = "Quart " + cpt_libelle;
                }
                gc.horaire_debut = date;
                gc.horaire_fin = null;
                DC.Groupe_Combats.Add(gc);
            }

            // A non-zero finales_decoupage adds one more group numbered after the others; for
            // example, tableau 1 with finales set gives Demi 1, Demi 2 and then group 3 "
            // (finales)".
            if (decoupage.decoupage_finales != 0)
            {
                Groupe_Combats gc = new Groupe_Combats();
                gc.decoupage = decoupage.id;
                gc.tapis = 0;
                
                gc.numero = ++cpt_libelle;
                gc.libelle = " (finales)";
                gc.horaire_debut = date;
                gc.horaire_fin = null;
                DC.Groupe_Combats.Add(gc);
            }
        }



        
        #endregion

        #region create

        public abstract void CreerParticipant(JudoEntities DC, List<int> qualifies = null);
        public abstract bool EtablirClassementTableau(JudoEntities DC, OutilsTools.MontreInformation2 mt);
        public abstract bool EtablirClassementPoules(JudoEntities DC, bool bypoule, OutilsTools.MontreInformation2 mt);
        public abstract bool ClassementPoule(JudoEntities DC, int poule);
        /// <summary>
        /// Returns an unsaved bout with zeroed scores, no participants and a time limit of 60 * 6 =
        /// 360. Callers must set reference, since ReoderCombat finds pool bouts by the pool number
        /// stored there.
        /// </summary>
        protected Combat CreateCombat()
        {
            Combat target = new Combat();

            target.phase = this.id;
            target.arbitre1 = 0;
            target.arbitre2 = 0;
            target.arbitre3 = 0;
            target.debut = DateTime.Now;
            target.fin = DateTime.Now;
            target.programmation = DateTime.Now;
            target.details = "";
            target.etat = 0;
            target.niveau = 0;
            target.numero = 0;
            target.penalite1 = 0;
            target.penalite2 = 0;
            target.score1 = 0;
            target.score2 = 0;
            target.reference = "";
            target.tapis = 0;
            target.groupe = 0;
            // Timestamps use the current time, while CreateRencontre uses today's date at
            // midnight.
            target.temps = 60 * 6;

            target.participant1 = null;
            target.participant2 = null;
            target.vainqueur = null;
            target.virtuel = false;
            target.positionJ1 = 0;
            target.positionJ2 = 0;
            target.first_rencontre = 0;

            return target;

        }

        /// <summary>
        /// The combat link starts at 0 and must be set by the caller, as CreerCombats does before
        /// adding the row.
        /// </summary>
        protected Rencontre CreateRencontre()
        {
            Rencontre target = new Rencontre();
            target.judoka1 = null;
            target.judoka2 = null;
            target.score1 = 0;
            target.score2 = 0;
            target.penalite1 = 0;
            target.penalite2 = 0;
            target.details = "";
            target.programmation = DateTime.Today;
            target.debut = DateTime.Today;
            target.fin = DateTime.Today;
            target.temps = 0;
            target.etat = 0;
            target.arbitre1 = 0;
            target.arbitre2 = 0;
            target.arbitre3 = 0;
            target.vainqueur = null;
            target.combat = 0;
            target.ippon1 = 0;
            target.ippon2 = 0;
            target.estDecisif = false;

            return target;

        }

        /// <summary>
        /// Returns an unsaved table sheet with no linked bout, zero sources and empty references,
        /// with typeSource set to true.
        /// </summary>
        protected Feuille CreateFeuille()
        {
            Feuille target = new Feuille();
            target.phase = this.id;
            target.classement1 = 0;
            target.classement2 = 0;
            target.source1 = 0;
            target.source2 = 0;
            target.pere = 0;
            target.niveau = 0;
            target.numero = 0;
            target.ordre = 0;
            target.ref1 = "";
            target.ref2 = "";
            target.reference = "";
            target.repechage = false;
            target.typeSource = true;
            target.combat = null;
            return target;
        }

        /// <summary>
        /// Poule 0 lies outside the 1..nbPoules range that ReoderCombat scans, so a participant
        /// that is never placed in a pool is ignored there. The judoka id must still be set by the
        /// caller.
        /// </summary>
        protected Participant CreateParticipant()
        {
            Participant target = new Participant();
            target.judoka = 0;
            target.phase = this.id;
            target.ranking = 0;
            target.classementAvant = 0;
            target.classementFinal = 0;
            target.qualifie = false;
            target.position = 0;
            target.ordreTirage = 0;
            target.poule = 0;
            target.positionOriginal = 0;
            target.nbVictoires = 0;
            target.cumulPoints = 0;
            target.dernierCombat = null;
            return target;
        }

        #endregion
        #region combats

        /// <summary>
        /// Returns the fight order for a pool of the given size. Stored rows for the current
        /// competition type come first, then generic rows with typeCompetition 0, and failing both,
        /// a round-robin order is generated. Generated entries are only returned, never added to
        /// DC. Sizes 0 and 1 give an empty list.
        /// </summary>
        protected List<CombatOrdre> GetOrdreCombatPoule(JudoEntities DC, int taille)
        {
            
            // The competition type comes from the global controller, not from the DC parameter.
            List<CombatOrdre> list_ordre = DC.CombatOrdre.Where(o => o.nbjudoka == taille && o.typeCompetition == DialogControleur.DC.competition.type).OrderBy(o => o.ordre).ToList();
            if (list_ordre.Count > 0)
            {
                return list_ordre;
            }
            
            list_ordre = DC.CombatOrdre.Where(o => o.nbjudoka == taille && o.typeCompetition == 0).OrderBy(o => o.ordre).ToList();
            if (list_ordre.Count > 0)
            {
                return list_ordre;
            }
            List<CombatOrdre> combatOrdres = new List<CombatOrdre>();
            // Lists every pair i < j once, so a pool of n judoka gets n(n-1)/2 bouts; four judoka
            // give six.
            for (int ecart = 1; ecart <= taille - 1; ecart++)
            {
                for (int p2 = ecart + 1; p2 <= taille; p2++)
                {
                    combatOrdres.Add(new CombatOrdre() { nbjudoka = taille, positionJ1 = ecart, positionJ2 = p2, niveau = 1 });
                }
            }
            List<CombatOrdre> list = new List<CombatOrdre>();
            List<CombatOrdre> renvoi = new List<CombatOrdre>();
            int ecart2 = 1;
            // Takes the pairs by increasing gap between positions, so neighbours fight first. A
            // pair that shares a judoka with the previous bout is put back at the end of its gap
            // group, unless no pair left there avoids that bout. For example, taille 3 gives 1-2, 2-3,
            // 1-3.
            while (combatOrdres.Count > 0)
            {
                list = combatOrdres.Where(o => o.positionJ2 - o.positionJ1 == ecart2).OrderBy(o => o.positionJ1).ThenBy(o => o.positionJ2).ToList();
                while (list.Count > 0)
                {
                    CombatOrdre combat = list.FirstOrDefault();
                    list.RemoveAt(0);
                    if (renvoi.Count == 0)
                    {
                        renvoi.Add(combat);
                        combatOrdres.Remove(combat);
                    }

                    else
                    {
                        CombatOrdre c = renvoi.Last();
                        if (c.positionJ1 != combat.positionJ1 && c.positionJ1 != combat.positionJ2 && c.positionJ2 != combat.positionJ1 && c.positionJ2 != combat.positionJ2)
                        {
                            renvoi.Add(combat);
                            combatOrdres.Remove(combat);
                        }
                        else
                        {
                           
                            // A conflicting pair is deferred only while another pair in the same
                            // gap group avoids the previous bout; otherwise it is taken anyway.
                            // With taille 4 the result is 1-2, 3-4, 2-3, 1-3, 2-4, 1-4.
                            if (list.Any(o => c.positionJ1 != o.positionJ1 && c.positionJ1 != o.positionJ2 && c.positionJ2 != o.positionJ1 && c.positionJ2 != o.positionJ2))
                                list.Add(combat);
                            else
                            {
                                renvoi.Add(combat);
                                combatOrdres.Remove(combat);
                            }
                        }
                    }
                }
                ecart2++;
            }
            var i2 = 1;
            // The ordre values are assigned 1, 2, 3 and so on in the final sequence; ReoderCombat
            // copies them into combat.numero.
            foreach (CombatOrdre c in renvoi)
            {
                c.ordre = i2++;
            }
            return renvoi;
        }

        #endregion


    }
}
