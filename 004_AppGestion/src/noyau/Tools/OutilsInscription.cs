using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Struct;
using log4net;
using System.Data.Common;
using System.Linq.Expressions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using Telerik.Windows.Controls;
using Tools;
using Tools.Enum;
using Tools.Windows;
using Tools.Outils;

namespace AppGestion.noyau.Tools
{
    /// <summary>
    /// Méthodes utiles pour l'inscription
    /// </summary>
    public static class OutilsInscription
    {
        /// <summary>
        /// Desired registration values handed to SetInscription and SetInscription2, which may
        /// overwrite present and poids while normalising them. The constructor copies the current
        /// values from a vue_judoka but never fills epreuve or naissance: callers set epreuve to
        /// move the judoka, and naissance must be set and equal to the row's birth date for the
        /// no-change shortcut to apply.
        /// </summary>
        public class SetInscriptionStruct
        {
            /// <summary>
            /// A null row leaves every property at its default: absent, no weight and zero
            /// everywhere else.
            /// </summary>
            public SetInscriptionStruct(vue_judoka vj)
            {
                if (vj != null)
                {
                    present = vj.present;
                    poids = vj.poidsMesure;
                    serie = vj.serie;
                    serie2 = vj.serie2;
                    observation = vj.observation;
                    grade = vj.ceinture;
                    points = vj.points;
                    equipe = vj.equipe;
                }
            }
            public bool present { get; set; }
            /// <summary>
            /// Null means no weight was entered, which lets the scale reading or the previous
            /// weight fill it in during the update.
            /// </summary>
            public decimal? poids { get; set; }
            public int serie { get; set; }
            public int serie2 { get; set; }
            public int observation { get; set; }
            public int grade { get; set; }
            public int points { get; set; }
            public int equipe { get; set; }
            /// <summary>
            /// Target event; null keeps the judoka in the event of its current link.
            /// </summary>
            public vue_epreuve epreuve { get; set; }
            /// <summary>
            /// Only read by the no-change test: when null, that test fails and the full update
            /// always runs.
            /// </summary>
            public DateTime? naissance { get; set; }
        }

        /// <summary>
        /// Variant of SetInscription with the same steps, except that it does not compare
        /// nbpoints_restant, skips the payment check and never rebuilds a bracket. Here etatE and
        /// etatP serve only to refuse the change when a bracket is too advanced. It returns the
        /// tracked Judoka entity from DC.
        /// </summary>
        public static Judoka SetInscription2(vue_judoka vj, SetInscriptionStruct inscription, UserControl c, JudoEntities DC, bool avertissement)
        {
            // Factor between the decimal weight of the request and the integer Judoka.poidsMesure:
            // 66.45 is stored as 66450, and any further decimals are dropped by the int cast.
            int multi = 1000;

            vue_epreuve epreuve_act = null;
            vue_epreuve epreuve_new = inscription.epreuve;

            vue_epreuve_interface epreuve_act_int = null;
            vue_epreuve_interface epreuve_new_int = inscription.epreuve;

            if (epreuve_new != null)
            {
                // Re-reads the target from the shared event cache by id, so later code works on
                // the cached instance rather than the caller's copy.
                epreuve_new = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == epreuve_new.id);
                // In a team competition the bracket belongs to the team event referenced by
                // id_epreuve_equipe, so the interface variable, used for the no-change test and
                // the bracket checks, points to it; otherwise it is the individual event itself.
                if (DialogControleur.DC.competition.IsEquipe())
                {
                    epreuve_new_int = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve_new.id_epreuve_equipe);
                }
                else
                {
                    epreuve_new_int = epreuve_new;
                }
            }

            int idjudoka = vj != null ? vj.id : 0;

            // The current event comes from the first EpreuveJudoka link of this judoka; a judoka
            // without a link has no current event.
            EpreuveJudoka EDJ = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == idjudoka);
            if (EDJ != null)
            {
                epreuve_act = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == EDJ.epreuve);
                if (DialogControleur.DC.competition.IsEquipe())
                {
                    epreuve_act_int = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve_act.id_epreuve_equipe);
                }
                else
                {
                    epreuve_act_int = epreuve_act;
                }
            }

            // May create the Judoka from the XML list when the row has no database id yet, and
            // writes the new id back into vj.
            Judoka judoka = GetJudokaByVueJudoka(vj, DC);

            #region Verification Aucune Modification
            // Set before the early return so the tracked entity carries the team even when nothing
            // else changed; it is persisted only when a SaveChanges on DC runs afterwards.
            judoka.equipe = inscription.equipe;

            // Shortcut: every field must match, including the same event and a supplied, equal
            // birth date. The method also returns when the judoka has neither a current nor a
            // target event, since there is nothing to register.
            bool aucunechanement = true;
            aucunechanement &= epreuve_act_int != null && epreuve_new_int != null && epreuve_act_int.id == epreuve_new_int.id;
            aucunechanement &= vj.present == inscription.present;
            aucunechanement &= vj.poidsMesure == inscription.poids;
            aucunechanement &= vj.points == inscription.points;
            aucunechanement &= vj.ceinture == inscription.grade;
            aucunechanement &= inscription.observation == vj.observation;
            aucunechanement &= inscription.naissance.HasValue && inscription.naissance.Value == vj.naissance;
            if (aucunechanement || ((epreuve_act_int == null) && (epreuve_new_int == null)))
            {
                return judoka;
            }
            #endregion

            #region Verification Pesée
            // A positive weight implies presence, except when a present judoka is being marked
            // absent. With vj.present true, inscription.present false and poids 60, the judoka
            // stays absent; with vj.present false and poids 60, the judoka becomes present.
            if (inscription.poids > 0 && (!vj.present || inscription.present))
            {
                inscription.present = true;
            }

            // Present but no weight typed: the current scale reading is taken, unless it is zero
            // or equals the stored weight once multiplied by 1000.
            if (inscription.present && !inscription.poids.HasValue)
            {
                double pesee = DialogControleur.DC.Pesee.Poids;
                if (pesee != 0 && vj.poidsMesure != (decimal)pesee * 1000)
                {
                    inscription.poids = (decimal)pesee;
                }
            }
            // Still no weight: the previous one is kept, so the stored weight below is computed
            // from a value.
            if (inscription.poids == null)
            {
                inscription.poids = vj.poidsMesure;
            }
            #endregion

            #region Verification grade
            // Only belts below Grade1D_ID can be changed here, and they are flagged as a
            // modification. A higher belt raises an alert and keeps the stored belt, but the rest
            // of the update continues.
            if (inscription.grade != vj.ceinture)
            {
                if (inscription.grade < OutilsTools.Grade1D_ID)
                {
                    judoka.modification = true;
                    judoka.ceinture = inscription.grade;
                }
                else
                {
                    LogTools.Alert("Ce grade doit être modifié par la SYNENOR !", "Opération Impossible", "OK");
                }
            }
            #endregion

            #region Verification Inscription Possible
            // -1 means not checked; otherwise the value comes from VerifyPossibleInscription: 0 no
            // started bracket, 1 bracket can be rebuilt, 2 too advanced.
            int etatE = -1;
            int etatP = -1;
            // Both events known: the current bracket matters only if the judoka is in it now
            // (present), and the target only if the judoka will fight in it (present and
            // observation 0).
            if (epreuve_act_int != null && epreuve_new_int != null)
            {
                // Si le judoka ne changera pas d'inscription on encore si il est toujours présent
                if (vj.present)
                {
                    etatE = VerifyPossibleInscription(epreuve_act_int, DC);
                }
                // Si le judoka est présent et pas en observation
                if (inscription.present && inscription.observation == 0)
                {
                    etatP = VerifyPossibleInscription(epreuve_new_int, DC);
                }
            }
            else if (epreuve_act_int != null)
            {
                if (vj.present != inscription.present || inscription.observation != vj.observation || inscription.grade != vj.ceinture)
                {
                    etatE = VerifyPossibleInscription(epreuve_act_int, DC);
                }
            }
            else if (epreuve_new_int != null)
            {
                // Si le judoka est présent et pas en observation
                if (inscription.present && inscription.observation == 0)
                {
                    etatP = VerifyPossibleInscription(epreuve_new_int, DC);
                }
            }
            #endregion

            #region SetEpreuveJudoka

            // Either bracket too advanced: nothing is saved here, and presence and state are reset
            // from the view row so the returned entity reflects the refusal.
            if ((etatE == 2 || etatP == 2))
            {
                LogTools.Alert("Il n'est plus possible d'inscrire ou déinscrire de judoka à cette épreuve. \n Le tableau est trop avancé !", "Opération Impossible", "OK");
                judoka.present = vj.present;
                judoka.etat = vj.etat;
                return judoka;
            }

            // Presence and weight are saved before SetEpreuveJudoka, which reads judoka.present
            // and judoka.poidsMesure. The entity and the view row are then queried again, so from
            // here on vj is the freshly read view row, not the caller's object.
            judoka.present = inscription.present;
            judoka.poidsMesure = (int)(inscription.poids * multi);
            DC.SaveChanges();
            judoka = GetJudokaByVueJudoka(vj, DC);
            vj = DC.vue_judoka.FirstOrDefault(o => o.id == judoka.id);

            // Falls back to the current event when no target was given.
            judoka = SetEpreuveJudoka(judoka, DC, inscription.serie, inscription.serie2, inscription.observation, inscription.points, avertissement, epreuve_new != null ? epreuve_new : epreuve_act);
            #endregion

            #region verification d'échéance tableau + mise à jour deroulement

            // A weighing outside the event limits, with warnings on, opens the category change
            // dialog; every path returns the same entity.
            if (judoka.etat == (int)EtatJudoka.PESE_INADEQUAT && avertissement)
            {
                ChangementEpreuve(vj, c);
                return judoka;
            }
            else if (judoka.etat == (int)EtatJudoka.PESE_INADEQUAT)
            {
                return judoka;
            }
            #endregion

            return judoka;

        }

        /// <summary>
        /// Main registration update. afficherAlertePaiement only silences the payment refusal
        /// alert, while avertissement enables the sex, age and belt alerts in SetEpreuveJudoka and
        /// the category change offer. Returns the tracked Judoka, queried again from DC when the
        /// update reaches the save.
        /// </summary>
        public static Judoka SetInscription(vue_judoka vj, SetInscriptionStruct inscription, UserControl c, JudoEntities DC, bool avertissement, bool afficherAlertePaiement = true)
        {
            int multi = 1000;

            vue_epreuve epreuve_act = null;
            vue_epreuve epreuve_new = inscription.epreuve;

            vue_epreuve_interface epreuve_act_int = null;
            vue_epreuve_interface epreuve_new_int = inscription.epreuve;

            if (epreuve_new != null)
            {
                epreuve_new = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == epreuve_new.id);
                if (DialogControleur.DC.competition.IsEquipe())
                {
                    epreuve_new_int = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve_new.id_epreuve_equipe);
                }
                else
                {
                    epreuve_new_int = epreuve_new;
                }
            }

            int idjudoka = vj != null ? vj.id : 0;

            EpreuveJudoka EDJ = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == idjudoka);
            if (EDJ != null)
            {
                epreuve_act = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == EDJ.epreuve);
                if (DialogControleur.DC.competition.IsEquipe())
                {
                    epreuve_act_int = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve_act.id_epreuve_equipe);
                }
                else
                {
                    epreuve_act_int = epreuve_act;
                }
            }

            Judoka judoka = GetJudokaByVueJudoka(vj, DC);

            #region Verification Aucune Modification
            judoka.equipe = inscription.equipe;

            bool aucunechanement = true;
            aucunechanement &= epreuve_act_int != null && epreuve_new_int != null && epreuve_act_int.id == epreuve_new_int.id;
            aucunechanement &= vj.present == inscription.present;
            aucunechanement &= vj.poidsMesure == inscription.poids;
            aucunechanement &= vj.points == inscription.points;
            // Unlike SetInscription2, the remaining point count must also equal the requested
            // points, so a judoka whose remaining points differ is always updated.
            aucunechanement &= vj.nbpoints_restant == inscription.points;
            aucunechanement &= vj.ceinture == inscription.grade;
            aucunechanement &= inscription.observation == vj.observation;
            aucunechanement &= inscription.naissance.HasValue && inscription.naissance.Value == vj.naissance;
            if (aucunechanement || ((epreuve_act_int == null) && (epreuve_new_int == null)))
            {
                return judoka;
            }
            #endregion

            #region Verification Pesée
            if (inscription.poids > 0 && (!vj.present || inscription.present))
            {
                inscription.present = true;
            }

            if (inscription.present && !inscription.poids.HasValue)
            {
                double pesee = DialogControleur.DC.Pesee.Poids;
                if (pesee != 0 && vj.poidsMesure != (decimal)pesee * 1000)
                {
                    inscription.poids = (decimal)pesee;
                }
            }
            if (inscription.poids == null)
            {
                inscription.poids = vj.poidsMesure;
            }
            #endregion

            #region Verification grade
            if (inscription.grade != vj.ceinture)
            {
                if (inscription.grade < OutilsTools.Grade1D_ID)
                {
                    judoka.modification = true;
                    judoka.ceinture = inscription.grade;
                }
                else
                {
                    LogTools.Alert("Ce grade doit être modifié par la SYNENOR !", "Opération Impossible", "OK");
                }
            }
            #endregion

            #region Verification Inscription Possible
            int etatE = -1;
            int etatP = -1;
            if (epreuve_act_int != null && epreuve_new_int != null)
            {
                // Si le judoka ne changera pas d'inscription on encore si il est toujours présent
                if (vj.present)
                {
                    etatE = VerifyPossibleInscription(epreuve_act_int, DC);
                }
                // Si le judoka est présent et pas en observation
                if (inscription.present && inscription.observation == 0)
                {
                    etatP = VerifyPossibleInscription(epreuve_new_int, DC);
                }
            }
            else if (epreuve_act_int != null)
            {
                if (vj.present != inscription.present || inscription.observation != vj.observation || inscription.grade != vj.ceinture)
                {
                    etatE = VerifyPossibleInscription(epreuve_act_int, DC);
                }
            }
            else if (epreuve_new_int != null)
            {
                // Si le judoka est présent et pas en observation
                if (inscription.present && inscription.observation == 0)
                {
                    etatP = VerifyPossibleInscription(epreuve_new_int, DC);
                }
            }
            #endregion

            #region SetEpreuveJudoka
            if ((etatE == 2 || etatP == 2))
            {
                LogTools.Alert("Il n'est plus possible d'inscrire ou déinscrire de judoka à cette épreuve. \n Le tableau est trop avancé !", "Opération Impossible", "OK");
                judoka.present = vj.present;
                judoka.etat = vj.etat;
                return judoka;
            }

            #region Verification Paiement

            // Payment gate, only for paying registrations whose status is Litige or EnRetard; it
            // runs after the bracket checks and before anything is saved. When neither the view
            // row nor the entity allows fighting, the change is refused, with an optional alert,
            // and presence and state are reset from the view row.
            if (vj.estPayante && (vj.statutPaiement == StatutPaiementEnum.Litige.ToValue() || vj.statutPaiement == StatutPaiementEnum.EnRetard.ToValue()))
            {
                // Première vérification
                if (!vj.autoriseCombattre && !judoka.autoriseCombattre)
                {
                    if (afficherAlertePaiement)
                    {
                        StatutPaiementEnum statutpaiement = judoka.statutPaiement.ByValue();
                        LogTools.Alert("Le judoka n'est pas autorisé à combattre !\nPaiement: " + StatutPaiementEnum_Extension.ToString(statutpaiement), "Opération Impossible", "OK");
                    }

                    judoka.present = vj.present;
                    judoka.etat = vj.etat;
                    return judoka;
                }

                // Deuxième vérification
                if (!judoka.autoriseCombattre && vj.autoriseCombattre)
                {
                    // Fighting is allowed on the view row but not on the entity: the update goes
                    // on, but the judoka is registered as absent.
                    inscription.present = false;
                }
            }
            #endregion

            judoka.present = inscription.present;
            judoka.poidsMesure = (int)(inscription.poids * multi);
            DC.SaveChanges();
            judoka = GetJudokaByVueJudoka(vj, DC);
            vj = DC.vue_judoka.FirstOrDefault(o => o.id == judoka.id);

            judoka = SetEpreuveJudoka(judoka, DC, inscription.serie, inscription.serie2, inscription.observation, inscription.points, avertissement, epreuve_new != null ? epreuve_new : epreuve_act);
            #endregion


            #region verification d'échéance tableau + mise à jour deroulement
            // These flags compare the view row, read just after the first save, with the requested
            // values and with the state computed by SetEpreuveJudoka; they decide whether a
            // bracket needs rebuilding.
            bool aucunepreuve = epreuve_act_int != null && epreuve_new_int != null && epreuve_act_int.id == epreuve_new_int.id;
            bool presencememe = vj.present == inscription.present;
            bool etatjudoka = vj.etat == judoka.etat;
            bool observationpareille = vj.observation == inscription.observation;

            if (judoka.etat == (int)EtatJudoka.PESE_INADEQUAT && avertissement)
            {
                ChangementEpreuve(vj, c);
                return judoka;
            }
            else if (judoka.etat == (int)EtatJudoka.PESE_INADEQUAT)
            {
                return judoka;
            }
            else
            {
                // Mise à jour du tableau
                if (etatE == 1 && (!aucunepreuve || presencememe == false || etatjudoka == false || !observationpareille))
                {
                    Phase phase_e = SetPhaseInscription(epreuve_act_int, DC);
                    if (phase_e != null)
                    {
                        DialogControleur.DC.Update_Epreuve(epreuve_act, phase_e);
                    }
                    DialogControleur.DC.Update_Deroulement();
                    OutilsDeroulement.EnvoieDeroulement();

                }
                // Same treatment for the target bracket, using the individual target event for the
                // cache update.
                if (etatP == 1 && (!aucunepreuve || presencememe == false || etatjudoka == false || !observationpareille))
                {
                    Phase phase_p = SetPhaseInscription(epreuve_new_int, DC);
                    if (phase_p != null)
                    {
                        DialogControleur.DC.Update_Epreuve(epreuve_new, phase_p);
                    }
                    DialogControleur.DC.Update_Deroulement();
                    OutilsDeroulement.EnvoieDeroulement();

                }
            }
            #endregion

            return judoka;
        }

        /// <summary>
        /// Returns the tracked Judoka for a view row. A row with id 0 and a remoteId is known only
        /// from the XML list ListJudoka: when a judoka element whose ID attribute equals remoteId
        /// exists, it is turned into a database judoka and the row is added to the shared vjudokas
        /// cache. The new id is then written back into the row. Other rows are looked up by id, and
        /// no match gives null.
        /// </summary>
        public static Judoka GetJudokaByVueJudoka(vue_judoka vj, JudoEntities DC)
        {
            Judoka judoka = null;
            if (vj.id == 0 && !string.IsNullOrEmpty(vj.remoteId))
            {
                XmlNode node = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode(string.Format("descendant::judoka[@ID='{0}']", vj.remoteId));
                if (node != null)
                {
                    OutilsRechercheXml.CreateJudokaByXml(node, DC);
                    using (TimedLock.Lock(((DialogControleur.DC.vjudokas) as ICollection).SyncRoot))
                    {
                        DialogControleur.DC.vjudokas.Add(vj);
                    }
                }
                // Fetched by remoteID whether or not a node was found, so a judoka already stored
                // with that remote id is also picked up.
                judoka = DC.Judoka.FirstOrDefault(o => o.remoteID == vj.remoteId);
                vj.id = judoka.id;
            }
            else
            {
                judoka = DC.Judoka.FirstOrDefault(o => o.id == vj.id);
            }
            return judoka;
        }

        /// <summary>
        /// Verifie si l'epreuve possède des rondes vides
        /// </summary>
        /// <param name="epreuve"></param>
        /// <param name="DC"></param>
        /// <returns>0 si aucun tableau à vérifier, 1 si l'inscription est possible, 2 si tableau trop avancé</returns>
        private static int VerifyPossibleInscription(vue_epreuve_interface epreuve, JudoEntities DC)
        {
            Phase phase = DC.Phase.FirstOrDefault(o => o.epreuve == epreuve.id && o.precedent == 0);
            if (phase == null || phase.etat < (int)EtatPhase.EN_COURS)
            {
                return 0;
            }
            else if (phase.etat == (int)EtatPhase.EN_COURS)
            {
                return 1;
            }
            else if (phase.etat > (int)EtatPhase.COMMENCE)
            {
                return 2;
            }
            else
            {
                if (phase.typePhase == (int)TypePhase.POULE)
                {
                    return 1;
                }
                else
                {
                    // Combats are materialised once, so the reference and numero searches below
                    // run in memory.
                    ICollection<Combat> combats = DC.Combat.Where(o => o.phase == phase.id).ToList();

                    // Picks the last combat by numero in the branch whose references start with
                    // "1" and that has an empty slot. If that combat is "1" itself, only the root
                    // combat is open, which counts as too advanced.
                    Combat last_racine_combat = combats.Where(o => (o.participant1 == 0 || o.participant2 == 0) && o.reference.StartsWith("1")).OrderBy(o => o.numero).LastOrDefault();
                    if (last_racine_combat != null)
                    {
                        if (last_racine_combat.reference == "1")
                        {
                            return 2;
                        }
                        else
                        {
                            // Calcule le fils
                            string fils_last_ref = last_racine_combat.reference.Substring(0, last_racine_combat.reference.LastIndexOf("."));
                            // The reference is built by dropping the last dotted segment, e.g.
                            // "1.2.1" gives "1.2"; without a combat of that reference, the bracket
                            // is too advanced.
                            Combat first_child = combats.FirstOrDefault(o => o.reference == fils_last_ref);
                            if (first_child == null)
                            {
                                return 2;
                            }
                            else
                            {
                                // Le combat précédent, celui du dessus
                                Combat prev_combat = combats.FirstOrDefault(o => o.numero == first_child.numero - 1);

                                // The combat numbered just before the found one decides. If it is
                                // not the open combat itself, the result is 1 while it has no
                                // winner; otherwise the found combat's own winner decides. E.g.
                                // open "1.2.1" numbered 7 with "1.2" numbered 12: combat 11 is
                                // checked.
                                if (prev_combat.id != last_racine_combat.id)
                                {
                                    return prev_combat.vainqueur == null ? 1 : 2;
                                }
                                else
                                {
                                    return first_child.vainqueur == null ? 1 : 2;
                                }
                            }
                        }
                    }
                    // si la phase est vide ou si le dernier combat du tableau est libre
                    else if (combats.Count > 0)
                    {
                        // No open slot in that branch: the last combat by numero of the highest
                        // level decides, giving 1 while it has no winner. An elimination phase
                        // with no combats is reported as too advanced.
                        int niveauMax = combats.Max(o => o.niveau);
                        Combat lastcombat = combats.Where(o => o.niveau == niveauMax).OrderBy(o => o.numero).Last();
                        if (lastcombat.vainqueur == null)
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
        }

        /// <summary>
        /// Affecte le judoka à son épreuve et met à jour son état
        /// </summary>
        /// <param name="judoka"></param>
        /// <param name="DC"></param>
        /// <param name="serie"></param>
        /// <param name="observation"></param>
        /// <param name="avertissement"></param>
        /// <returns></returns>
        private static Judoka SetEpreuveJudoka(Judoka judoka, JudoEntities DC, int serie, int serie2, int observation, int points, bool avertissement, vue_epreuve vue_epreuve = null)
        {
            // Starting state, overwritten on every path below.
            judoka.etat = (int)EtatJudoka.MODIFIE;
            vue_epreuve ve = vue_epreuve;
            EpreuveJudoka EJ = DC.EpreuveJudoka.FirstOrDefault(o => o.judoka == judoka.id);



            // No event at all: the judoka is stored as absent and no link is created.
            if (ve == null && EJ == null)
            {
                judoka.etat = (int)EtatJudoka.ABSENT;
                DC.SaveChanges();
                return judoka;
            }
            else
            {
                // Without a target, the event of the existing link is used. A missing link is
                // created as INSCRIT with zero series and observation; otherwise the existing link
                // is moved to the target.
                if (ve == null && EJ != null)
                {
                    ve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == EJ.epreuve);
                }
                else if (EJ == null)
                {
                    EJ = new EpreuveJudoka() { judoka = judoka.id, epreuve = ve.id, etat = (int)EtatEpreuveJudoka.INSCRIT, serie = 0, serie2 = 0, classement = 0, observation = 0 };
                    DC.EpreuveJudoka.Add(EJ);
                }
                else
                {
                    EJ.epreuve = ve.id;
                }

                #region Changement de série
                // A series change is also copied to classementAvant and ranking of the judoka's
                // participants in phases of this event, so existing participants carry the new
                // value. All phases are loaded once to filter them in memory.
                if (serie != EJ.serie)
                {
                    EJ.serie = serie;
                    List<Phase> phases = DC.Phase.ToList();
                    foreach (Participant p in DC.Participant.Where(o => o.judoka == judoka.id).ToList())
                    {
                        if (phases.Count(o => o.epreuve == ve.id && o.id == p.phase) != 0)
                        {
                            if (p != null)
                            {
                                p.classementAvant = serie;
                                p.ranking = serie;
                            }
                        }
                    }
                }
                if (serie2 != EJ.serie2)
                {
                    EJ.serie2 = serie2;
                }
                if (observation != EJ.observation)
                {
                    EJ.observation = observation;
                }
                #endregion
                #region Points d'equipe
                if (points != EJ.points)
                {
                    EJ.points = points;
                }
                #endregion

                // An event sexe of 1 requires judoka.sexe true, and 0 requires false; other values
                // are not checked. A mismatch only sets the state and optionally alerts, and the
                // link is kept.
                if (ve.sexe == 1 && !judoka.sexe || (ve.sexe == 0 && judoka.sexe)) // Judoka femme dans épreuve homme ou vis versa
                {
                    if (avertissement)
                    {
                        LogTools.Alert("Le sexe de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !", "Opération Impossible", "OK");
                    }
                    judoka.etat = (int)EtatJudoka.CATEGORIE_INADEQUATE;
                }
                // The birth year must lie within anneeMin..anneeMax; unlike belts, a zero bound is
                // not treated as no limit here.
                if (ve.anneeMax < judoka.naissance.Year || ve.anneeMin > judoka.naissance.Year)
                {
                    if (avertissement)
                    {
                        LogTools.Alert("La catégorie d'âge de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !", "Opération Impossible", "OK");
                    }
                    judoka.etat = (int)EtatJudoka.CATEGORIE_INADEQUATE;
                }
                #region Vérification des grades
                // The upper belt bound passes when ceintureMax is 0, when the belt is at most the
                // max, or when the judoka has GradeNO_ID and the max reaches Grade1D_ID. The lower
                // bound passes when ceintureMin is 0 or the belt reaches it.
                bool eGrade = false;
                eGrade |= ve.ceintureMax == 0;
                eGrade |= ve.ceintureMax >= OutilsTools.Grade1D_ID && judoka.ceinture == OutilsTools.GradeNO_ID;
                eGrade |= ve.ceintureMax >= judoka.ceinture;

                bool iGrade = false;
                iGrade |= ve.ceintureMin == 0;
                iGrade |= ve.ceintureMin <= judoka.ceinture;
                if (!(iGrade) || !(eGrade))
                {
                    if (avertissement)
                    {
                        LogTools.Alert("Le grade de " + judoka.nom + " " + judoka.prenom + " ne correspond pas à cette épreuve !", "Opération Impossible", "OK");
                    }
                    judoka.etat = (int)EtatJudoka.CATEGORIE_INADEQUATE;
                }
                #endregion
                // The weighing date is reset to now for any present judoka. Limits are in kg and
                // the stored weight is kg times 1000. Judokas under 18 on today's date get 100
                // extra on each non-zero limit: with poidsMin 60 and poidsMax 66, an adult fits
                // 60000 < w ≤ 66000 and an under-18 fits 60100 < w ≤ 66100. A weight of 0 or less
                // counts as not weighed and is accepted, and poidsMax 0 means no upper limit.
                if (judoka.present)
                {
                    judoka.datePesee = DateTime.Now;
                    int poidsMin = ve.poidsMin * 1000;
                    int poidsMax = ve.poidsMax * 1000;
                    if (DateTime.Today < judoka.naissance.AddYears(18))
                    {
                        poidsMin = ve.poidsMin != 0 ? (ve.poidsMin * 1000) + 100 : 0;
                        poidsMax = ve.poidsMax != 0 ? (ve.poidsMax * 1000) + 100 : 0;
                    }
                    if (judoka.poidsMesure <= 0)
                    {
                        EJ.etat = (int)EtatEpreuveJudoka.OK;
                    }
                    else if (poidsMax == 0 && poidsMin < judoka.poidsMesure)
                    {
                        EJ.etat = (int)EtatEpreuveJudoka.OK;
                    }
                    else if (poidsMin < judoka.poidsMesure && judoka.poidsMesure <= poidsMax)
                    {
                        EJ.etat = (int)EtatEpreuveJudoka.OK;
                    }
                    else
                    {
                        EJ.etat = (int)EtatEpreuveJudoka.PESE_INADEQUAT;
                    }
                }
                else
                {
                    EJ.etat = (int)EtatEpreuveJudoka.ABSENT;
                }
                // The link state copies the judoka state, so CATEGORIE_INADEQUATE is stored on
                // both; the two enums are matched by integer value.
                judoka.etat = (judoka.etat != (int)EtatJudoka.CATEGORIE_INADEQUATE ? EJ.etat : judoka.etat);
                EJ.etat = judoka.etat;
                DC.SaveChanges();
                return judoka;
            }
        }

        /// <summary>
        /// Rebuilds the event's first phase after a registration change while keeping what already
        /// happened. Old participants and combats are copied and detached, participants are
        /// regenerated, and the participant left at position 0 gets a computed position. Combats
        /// are then recreated and assigned, and the old schedule and results are copied back.
        /// Returns null when the phase is finished or in a state past ARRETE.
        /// </summary>
        private static Phase SetPhaseInscription(vue_epreuve_interface epreuve, JudoEntities DC)
        {
            Phase phase = DC.Phase.FirstOrDefault(o => o.epreuve == epreuve.id && o.precedent == 0);

            int oldNbJudoka = phase.nbJudoka;

            if (phase == null || phase.etat == (int)EtatPhase.FINI || phase.etat > (int)EtatPhase.ARRETE)
            {
                return null;
            }

            // Mise à jour de la phase
            IList<ParticipantStruct> old_participants = new List<ParticipantStruct>();
            // The copies keep the old values; detaching stops DC tracking the old rows before
            // CreerParticipant rebuilds this phase's participants.
            foreach (Participant p in DC.Participant.Where(o => o.phase == phase.id).ToList())
            {
                ParticipantStruct participanrStruct = new ParticipantStruct(p);
                DC.Entry<Participant>(p).State = System.Data.Entity.EntityState.Detached;
                old_participants.Add(participanrStruct);
            }
            IList<CombatStruct> old_combats = new List<CombatStruct>();
            foreach (Combat c in DC.Combat.Where(o => o.phase == phase.id).ToList())
            {
                CombatStruct combatStruct = new CombatStruct(c);
                DC.Entry<Combat>(c).State = System.Data.Entity.EntityState.Detached;
                old_combats.Add(combatStruct);
            }

            phase.CreerParticipant(DC);

            // The regenerated participants; their count drives the sizes below.
            IList<Participant> elim = DC.Participant.Where(o => o.phase == phase.id).ToList();
            int nbElim = elim.Count;

            // A pool phase always takes the new count, while an elimination phase only grows its
            // nbJudoka: 8 old and 7 new keeps 8.
            if (phase.typePhase == (int)TypePhase.POULE || (phase.typePhase == (int)TypePhase.ELIMINATION && oldNbJudoka < nbElim))
            {
                phase.nbJudoka = nbElim;
            }
            else
            {
                phase.nbJudoka = oldNbJudoka;
            }


            #region recalcule de positionnement des combattants
            // reset is the position given to the participant left at position 0, and nbPoule is
            // its pool. When racineImpaire is set, every restored position p becomes 2p-1.
            int reset = 0;
            int nbPoule = 0;
            bool racineImpaire = false; // racineImpaire = true ne fonctionne que si nbTapis = 1 et nbPoule / 2 est un entier impair
            // Attribut un nouveau numéro de position aux participants
            #region Poule
            if (phase.typePhase == (int)TypePhase.POULE && old_participants.Count < nbElim)
            {
                // Reached only when the pool phase gained participants.
                FormatPoules cpp = new FormatPoules();

                #region Calcule le nb poule
                // At least one pool once anyone is registered.
                if (phase.nbPoules == 0 && nbElim > 0)
                {
                    phase.nbPoules = 1;
                }
                #endregion

                cpp.CalculeTaillePoules(nbElim, phase.nbPoules);

                #region Choisi le plus gros nombre de participant dans une poule
                // The pool size becomes the largest old pool plus one when that pool exceeds the
                // computed full size, else the full size. Old pools of 4 and 5 with tailleComplet
                // 4 give 6; with tailleComplet 5 they give 5.
                int nb = 0;
                for (int poule = 1; poule <= phase.nbPoules; poule++)
                {
                    nb = Math.Max(nb, old_participants.Count(o => o.poule == poule));
                }
                if (nb > cpp.tailleComplet)
                {
                    nb += 1;
                }
                else
                {
                    nb = cpp.tailleComplet;
                }
                phase.nbJudokaPoule = nb;
                #endregion

                #region Ecartement Poids Recherche
                if (phase.ecartement == UneWithWinEntiereEnum.PoidsDefinition.ToValue())
                {
                    // The newcomer is the first regenerated participant without a copy. Pools are
                    // walked in order using the heaviest measured weight of each: the newcomer
                    // goes to the first pool whose heaviest is at least its weight, provided the
                    // previous pool's heaviest is not above it. Pools with maxima 60, 66 and 73
                    // place 64 in pool 2.
                    Participant p = elim.FirstOrDefault(o => old_participants.Count(s => s.judoka == o.judoka) == 0);
                    decimal max_poids_ref = 0;
                    for (int poule = 1; poule <= phase.nbPoules; poule++)
                    {
                        decimal max_poids = 0;
                        foreach (ParticipantStruct u in old_participants.Where(o => o.poule == poule))
                        {
                            vue_judoka vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == u.judoka);
                            max_poids = Math.Max(max_poids, vj.poidsMesure);
                        }
                        if (p.Judoka1.poidsMesure >= max_poids_ref && p.Judoka1.poidsMesure <= max_poids)
                        {
                            reset = OutilsTirageCalcul.CalculePosition(poule, nb, phase.nbPoules);
                            nbPoule = poule;
                            max_poids_ref = max_poids;
                            break;
                        }
                        else
                        {
                            max_poids_ref = max_poids;
                        }
                    }
                    // A weight at least equal to the last recorded maximum goes to the last pool,
                    // e.g. 80 with the maxima above.
                    if (p.Judoka1.poidsMesure >= max_poids_ref)
                    {
                        reset = OutilsTirageCalcul.CalculePosition(phase.nbPoules, nb, phase.nbPoules);
                        nbPoule = phase.nbPoules;
                    }
                }
                #endregion
                // Sinon
                else
                {
                    // Without weight spreading, the newcomer goes to the last pool whose old size
                    // differs from the full size, since later matches overwrite earlier ones.
                    for (int poule = 1; poule <= phase.nbPoules; poule++)
                    {
                        if (old_participants.Count(o => o.poule == poule) != cpp.tailleComplet)
                        {
                            reset = OutilsTirageCalcul.CalculePosition(poule, cpp.tailleComplet, phase.nbPoules);
                            nbPoule = poule;
                        }
                    }
                }
            }
            #endregion
            #region Elimination
            else if (phase.typePhase == (int)TypePhase.ELIMINATION && old_participants.Count < nbElim)
            {
                // Elimination: combats of the highest level with an empty or null slot, ordered by
                // numero.
                int niveaumax = old_combats.Max(o => o.niveau);
                List<CombatStruct> combats = old_combats.Where(o => o.niveau == niveaumax && (o.participant1 == 0 || !o.participant1.HasValue || o.participant2 == 0 || !o.participant2.HasValue)).OrderBy(o => o.numero).ToList();
                // No empty slot: highest-level combats with a participant whose state is not OK
                // are looked for. If there are none either, racineImpaire is set: positions 1, 2,
                // 3, 4 become 1, 3, 5, 7, and if the last undecided combat has positionJ2 4, the
                // newcomer gets 8.
                if (combats.Count == 0)
                {
                    combats = old_combats.Where(o => o.niveau == niveaumax && (old_participants.FirstOrDefault(u => o.participant1 == u.judoka).etat != (int)EtatEpreuveJudoka.OK || old_participants.FirstOrDefault(u => o.participant2 == u.judoka).etat != (int)EtatEpreuveJudoka.OK)).OrderBy(o => o.numero).ToList();
                    // Cas impair
                    if (combats.Count == 0)
                    {
                        racineImpaire = true;
                        CombatStruct last_combat = old_combats.LastOrDefault(o => o.niveau == niveaumax && !o.vainqueur.HasValue);
                        reset = last_combat.positionJ2 * 2;
                    }
                    else
                    {
                        // The newcomer takes the slot of the not-OK participant in the first such
                        // combat, with J1 checked first.
                        ParticipantStruct part = old_participants.FirstOrDefault(o => combats.FirstOrDefault().participant1 == o.judoka);
                        if (part.etat != (int)EtatEpreuveJudoka.OK)
                        {
                            reset = combats.FirstOrDefault().positionJ1;
                        }
                        else if (old_participants.FirstOrDefault(o => combats.FirstOrDefault().participant2 == o.judoka).etat != (int)EtatEpreuveJudoka.OK)
                        {
                            reset = combats.FirstOrDefault().positionJ2;
                        }
                    }
                }
                else
                {
                    // With empty slots, each candidate is kept when some undecided combat outside
                    // repechage names it in its sheet references, or when the candidate is the
                    // root "1". The last kept candidate sets the position, taking J1 if empty,
                    // else J2.
                    foreach (CombatStruct combat2 in combats)
                    {
                        CombatStruct newCombat2 = null;
                        foreach (CombatStruct combat in old_combats.OrderBy(o => o.numero))
                        {
                            // Si le jeu n'est pas du côté du repêchage
                            Feuille feuille = DC.Feuille.FirstOrDefault(o => o.combat == combat.id);
                            if (feuille.repechage == false)
                            {
                                if (combat.vainqueur == null && (feuille.ref1 == combat2.reference || feuille.ref2 == combat2.reference))
                                {
                                    newCombat2 = combat2;
                                    break;
                                }
                                else if (combat.vainqueur == null && combat2.reference == "1")
                                {
                                    newCombat2 = combat2;
                                    break;
                                }
                            }
                        }
                        if (newCombat2 != null)
                        {
                            reset = ((newCombat2.participant1 == 0 || !newCombat2.participant1.HasValue) ? newCombat2.positionJ1 : newCombat2.positionJ2);
                        }
                    }
                }
            }

            #endregion
            // Old values are copied back onto regenerated participants by judoka, and participants
            // without a copy keep what CreerParticipant gave them.
            foreach (ParticipantStruct participant in old_participants)
            {
                Participant p = elim.FirstOrDefault(o => o.judoka == participant.judoka);
                if (p == null)
                {
                    continue;
                }
                p.ranking = participant.ranking;
                p.classementAvant = participant.classementAvant;
                p.classementFinal = participant.classementFinal;
                p.qualifie = participant.qualifie;
                p.position = (racineImpaire == false ? participant.position : participant.position * 2 - 1);
                p.ordreTirage = participant.ordreTirage;
                p.poule = participant.poule;
                p.positionOriginal = participant.positionOriginal;
                p.nbVictoires = participant.nbVictoires;
                p.nbVictoiresInd = participant.nbVictoiresInd;
                p.cumulPoints = participant.cumulPoints;
                p.cumulPointsGRCH = participant.cumulPointsGRCH;
            }
            // The first participant still at position 0 takes the computed position and pool; with
            // no such participant, nothing moves.
            Participant par = elim.FirstOrDefault(o => o.position == 0);
            if (par != null)
            {
                par.position = reset;
                par.poule = nbPoule;
            }

            DC.SaveChanges();

            // Combats are recreated from the saved participants, then assigned, passing whether
            // the phase has started.
            phase.CreerCombats(DC, null);
            phase.AffecterCombat(DC, null, phase.etat == (int)EtatPhase.COMMENCE);
            #endregion

            #region Mise à jour de la phase
            // For a started elimination, a highest-level combat whose side is missing or absent
            // from the vjudokas cache gets that side set to 0 and becomes virtual. A combat with
            // exactly one real side gets that side as winner. Each combat is then updated with the
            // phase's sheets.
            if (phase.typePhase == (int)TypePhase.ELIMINATION && phase.etat == (int)EtatPhase.COMMENCE)
            {
                // verification des résultats si inscription de combativité
                // On regarde à la fin on cherche le plus grand niveau
                int niveauMax = DC.Combat.Where(c => c.phase == phase.id).ToList().Max(o => o.niveau);
                IList<Combat> combats = DC.Combat.Where(c => c.phase == phase.id).ToList();
                foreach (Combat combat in combats.Where(c => c.niveau == niveauMax))
                {
                    using (TimedLock.Lock(((DialogControleur.DC.vjudokas) as ICollection).SyncRoot))
                    {
                        if (!combat.participant1.HasValue || DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == combat.participant1) == null)
                        {
                            combat.participant1 = 0;
                            combat.virtuel = true;
                            combat.vainqueur = combat.participant2;
                        }
                        if (!combat.participant2.HasValue || DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == combat.participant2) == null)
                        {
                            combat.participant2 = 0;
                            combat.virtuel = true;
                        }
                    }
                    if (combat.participant1.HasValue && combat.participant1 != 0 && combat.participant2.HasValue && combat.participant2 == 0)
                    {
                        combat.vainqueur = combat.participant1;
                        combat.virtuel = true;
                    }
                    if (combat.participant1.HasValue && combat.participant1 == 0 && combat.participant2.HasValue && combat.participant2 != 0)
                    {
                        combat.vainqueur = combat.participant2;
                        combat.virtuel = true;
                    }
                }
                DC.SaveChanges();
                combats = DC.Combat.Where(c => c.phase == phase.id).ToList();
                IList<Feuille> feuilles = DC.Feuille.Where(c => c.phase == phase.id).ToList();
                IList<Combat> listecombat = new List<Combat>();
                foreach (Combat combat in combats)
                {
                    combat.Update(DC, feuilles, ref combats, ref listecombat);
                }
            }

            // Schedule restore: a new combat matching an old one on reference and both
            // participants takes its mat, group, programmation and start. The same criterion is
            // used for pools and elimination.
            IList<Combat> cs = DC.Combat.Where(c => c.phase == phase.id).ToList();
            IList<Feuille> fs = DC.Feuille.Where(c => c.phase == phase.id).ToList();
            IList<Combat> ls = new List<Combat>();

            // Mise à jour des combats avec position gagnant
            int control = 1;
            foreach (Combat combat in cs)
            {
                CombatStruct combatStruc = null;
                if (phase.typePhase == (int)TypePhase.POULE)
                {
                    combatStruc = old_combats.FirstOrDefault(o => o.phase == combat.phase && o.reference == combat.reference && o.participant1 == combat.participant1 && o.participant2 == combat.participant2);
                }
                else if (phase.typePhase == (int)TypePhase.ELIMINATION)
                {
                    combatStruc = old_combats.FirstOrDefault(o => o.phase == combat.phase && o.reference == combat.reference && o.participant1 == combat.participant1 && o.participant2 == combat.participant2);
                }
                if (combatStruc != null)
                {
                    combat.tapis = combatStruc.tapis;
                    combat.groupe = combatStruc.groupe;
                    combat.programmation = combatStruc.programmation;
                    combat.debut = combatStruc.debut;
                }
                else
                {
                    // Cas des nouveau element d'un tableau
                    if (combatStruc == null)
                    {
                        // A combat without a match copies the latest-scheduled old combat with the
                        // same reference (pools) or level (elimination), else the latest in the
                        // phase. Its times are shifted by a growing number of seconds: the first
                        // such combat gets +2 s and the next +3 s, keeping their times distinct.
                        if (phase.typePhase == (int)TypePhase.POULE)
                        {
                            combatStruc = old_combats.Where(o => o.phase == combat.phase && o.reference == combat.reference).OrderBy(o => o.programmation).LastOrDefault();
                        }
                        else if (phase.typePhase == (int)TypePhase.ELIMINATION)
                        {
                            combatStruc = old_combats.Where(o => o.phase == combat.phase && o.niveau == combat.niveau).OrderBy(o => o.programmation).LastOrDefault();
                        }
                    }
                    if (combatStruc == null)
                    {
                        combatStruc = old_combats.Where(o => o.phase == combat.phase).OrderBy(o => o.programmation).LastOrDefault();
                    }
                    if (combatStruc != null)
                    {
                        combat.tapis = combatStruc.tapis;
                        combat.groupe = combatStruc.groupe;
                        combat.programmation = combatStruc.programmation.AddSeconds(++control);
                        combat.debut = combatStruc.debut.AddSeconds(control);
                    }
                }
            }
            DC.SaveChanges();

            // Results restore: when an old combat with a winner has the same participant pair, its
            // winner, scores, kinza and penalties are saved on the new combat, which is then
            // updated with the phase's sheets.
            foreach (Combat combat in cs)
            {
                CombatStruct combatStruc = old_combats.Where(o => o.vainqueur.HasValue && o.participant1 == combat.participant1 && o.participant2 == combat.participant2).FirstOrDefault();
                if (combatStruc != null)
                {
                    combat.Save(combatStruc.vainqueur, combatStruc.score1, combatStruc.score2, combatStruc.kinza1, combatStruc.kinza2, combatStruc.penalite1, combatStruc.penalite2, 0, 0, EtatCombattantEnum.LIBRE, EtatCombattantEnum.LIBRE, DC, false);
                    combat.Update(DC, fs, ref cs, ref ls);
                }
            }
            #endregion

            // The rebuilt phase is handed to the export manager.
            DialogControleur.DC.GestionExportation.GenerePhase(epreuve, phase);

            return phase;
        }

        /// <summary>
        /// Asked after a weighing outside the limits. On confirmation it picks the first cached
        /// event matching the judoka's birth year, sex, belt and weight, and checks that event's
        /// bracket. It then re-registers the judoka there through SetInscription with warnings on,
        /// rebuilding the bracket when it accepts changes. Every path ends by refreshing the judoka
        /// in the UI with a fresh context.
        /// </summary>
        private static void ChangementEpreuve(vue_judoka vj, UserControl currentUI)
        {
            DialogParameters param = new DialogParameters();
            param.OkButtonContent = "Oui";
            param.CancelButtonContent = "Non";
            param.Content = "Ce judoka n'est pas au poids.\nVoulez-vous le changer de catégorie ? \n";
            param.Header = "Pesée Judoka";
            ConfirmWindow window = new ConfirmWindow(param);
            window.ShowDialog();
            if (window.DialogResult.HasValue && window.DialogResult.Value == true)
            {
                List<vue_epreuve> epreuves = DialogControleur.DC.vepreuves.ToList();
                // Fitre dans les catégories qui corresponde à l'age du judoka
                epreuves = epreuves.Where(o => o.anneeMin <= vj.naissance.Year && !(o.anneeMax < vj.naissance.Year)).ToList();
                // Filtre dans les catégories par rapport au sex du judoka
                epreuves = epreuves.Where(o => o.sexe == (vj.sexe ? 1 : 0)).ToList();

                // Filtre par rapport au grade
                epreuves = epreuves.Where(o => (o.ceintureMax == 0 || o.ceintureMax >= vj.ceinture) && (o.ceintureMin == 0 || !(o.ceintureMin > vj.ceinture))).ToList();

                // Under 18, a non-zero weight is lowered by 0.1 before matching, so 66.05 fits an
                // event with poidsMax 66. poidsMin stays a strict lower bound, and poidsMax 0
                // means open.
                double poids = (double)vj.poidsMesure;
                if (DateTime.Today < vj.naissance.AddYears(18))
                {
                    poids = poids != 0 ? poids - 0.1 : poids;
                }

                // Filtre par rapport au poids
                vue_epreuve ep = epreuves.FirstOrDefault(o => o.poidsMin < poids && (poids <= o.poidsMax || o.poidsMax == 0));
                // A dedicated context is used for the whole re-registration and disposed at the
                // end.
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    if (ep == null)
                    {
                        LogTools.Alert("Il n'existe pas d'épreuve correspondante !", "Opération Impossible", "OK");
                        DialogControleur.DC.Update_Judoka(new List<Judoka>() { GetJudokaByVueJudoka(vj, DC) }, currentUI);
                        return;
                    }
                    #region Vérification Tableau
                    // Only a bracket that is too advanced refuses; 0 and 1 continue.
                    int etatP = VerifyPossibleInscription(ep, DC);
                    if (etatP == 2)
                    {
                        LogTools.Alert("Il n'est plus possible de l'inscrire à cette épreuve. \n Le tableau est trop avancé !", "Opération Impossible", "OK");
                        DialogControleur.DC.Update_Judoka(new List<Judoka>() { GetJudokaByVueJudoka(vj, DC) }, currentUI);
                        return;
                    }
                    #endregion

                    Judoka judoka = GetJudokaByVueJudoka(vj, DC);
                    // The new request is built from the row's current values with only the event
                    // changed. naissance stays null, so the no-change shortcut cannot stop it. If
                    // the weight still misses the new limits, SetInscription offers this dialog
                    // again.
                    SetInscriptionStruct Sj = new SetInscriptionStruct(vj);
                    Sj.epreuve = ep;
                    judoka = SetInscription(vj, Sj, null, DC, true, true);

                    // The bracket is rebuilt here when it accepts changes.
                    if (etatP == 1)
                    {
                        Phase phase = SetPhaseInscription(ep, DC);
                        if (phase != null)
                        {
                            DialogControleur.DC.Update_Epreuve(ep, phase);
                        }
                        DialogControleur.DC.Update_Deroulement();
                        OutilsDeroulement.EnvoieDeroulement();
                    }
                }
            }

            // Runs after a refused dialog or a completed change; the early returns above do their
            // own refresh.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                DialogControleur.DC.Update_Judoka(new List<Judoka>() { GetJudokaByVueJudoka(vj, DC) }, currentUI);
            }
        }

        /// <summary>
        /// filtrage + regroupement des vue_judoka en vue des inscriptions
        /// </summary>
        /// <param name="source">list</param>
        /// <returns></returns>
        public static ObservableCollection<vue_judoka> customSort(List<vue_judoka> source)
        {
            ObservableCollection<vue_judoka> s = new ObservableCollection<vue_judoka>();
            List<vue_judoka> temp = new List<vue_judoka>();
            List<vue_judoka> masculin = new List<vue_judoka>();

            // Rows are split by sex, with sexe false in the masculine list, and ordered by label.
            // Labels without "-" are then moved after those with one; OrderBy is stable, so the
            // label order is kept within each part, e.g. "-60", "-66", "+100".
            masculin = (source.Where(o => !(o.sexe)).OrderBy(o => o.libepreuve).Cast<vue_judoka>().OrderBy(o => o.libepreuve.IndexOf("-") == -1)).ToList(); // Masculin
            temp = (source.Where(o => o.sexe).OrderBy(o => o.libepreuve).Cast<vue_judoka>().OrderBy(o => o.libepreuve.IndexOf("-") == -1)).ToList(); // Féminin

            // Category order, alternating sexes.
            List<categorieModele> epreuves = getEpreuvesModele(temp, masculin);

            #region regroupements des groupagesCatPoids

            // Each category contributes its rows. Union drops rows already added, using the
            // default equality of vue_judoka, and the collection is rebuilt at every step.
            foreach (categorieModele cat in epreuves)
            {
                ObservableCollection<vue_judoka> t = getSameCategories(source, cat.libelle, cat.sexe);
                s = new ObservableCollection<vue_judoka>(s.Union(t).ToList());
            }

            #endregion
            return s;
        }

        /// <summary>
        /// retourne les éléments ayant le même libelle pour les épeuves et le même sexe.
        /// </summary>
        /// <param name="libCategoriePoids"></param>
        /// <param name="sexe"></param>
        /// <returns></returns>
        private static ObservableCollection<vue_judoka> getSameCategories(List<vue_judoka> list, string libCategoriePoids, bool sexe)
        {
            // The second OrderBy is stable, so rows end up sorted by nom, with prenom breaking
            // ties.
            ObservableCollection<vue_judoka> result = new ObservableCollection<vue_judoka>(list.Where(o => o.libepreuve == libCategoriePoids && o.sexe == sexe).OrderBy(o => o.prenom).OrderBy(o => o.nom).ToList());
            return result;
        }

        /// <summary>
        /// Key of one display group: an event label together with a sex.
        /// </summary>
        private class categorieModele
        {
            public string libelle;
            public bool sexe;

            public categorieModele(string lib, bool s)
            {
                libelle = lib;
                sexe = s;
            }



        }

        /// <summary>
        /// retourne l'ordre d'énumération des filtres pour les épreuves d'un groupage
        /// </summary>
        /// <param name="source_feminin"></param>
        /// <param name="source_masculin"></param>
        /// <returns></returns>
        private static List<categorieModele> getEpreuvesModele(List<vue_judoka> source_feminin, List<vue_judoka> source_masculin)
        {

            List<categorieModele> output = new List<categorieModele>();

            // GroupBy keeps the order of first appearance, so groups follow the label order
            // prepared by customSort.
            List<IGrouping<string, vue_judoka>> l = source_masculin.GroupBy(o => o.libepreuve).ToList();
            List<IGrouping<string, vue_judoka>> r = source_feminin.GroupBy(o => o.libepreuve).ToList();

            // The side with more groups leads, feminine on a tie, and the loop runs over the
            // longer list, since ElementAtOrDefault returns null past the end of the shorter one.
            // Feminine A, B and masculine X, Y, Z give X, A, Y, B, Z.
            bool boolFemininFirst = !(l.Count > r.Count);

            if (boolFemininFirst)
            {
                for (int i = 0; i < r.Count; i++)
                {
                    IGrouping<string, vue_judoka> indexr = r.ElementAtOrDefault(i);
                    if (indexr != null)
                    {
                        // Each group holds at least one row, so its label always becomes a
                        // category.
                        vue_judoka v = indexr.FirstOrDefault();
                        if (v != null)
                            output.Add(new categorieModele(v.libepreuve, true));
                    }

                    IGrouping<string, vue_judoka> indexl = l.ElementAtOrDefault(i);
                    if (indexl != null)
                    {
                        vue_judoka v = indexl.FirstOrDefault();
                        if (v != null)
                            output.Add(new categorieModele(v.libepreuve, false));
                    }
                }
            }
            else
            {
                for (int i = 0; i < l.Count; i++)
                {
                    IGrouping<string, vue_judoka> indexl = l.ElementAtOrDefault(i);
                    if (indexl != null)
                    {
                        vue_judoka v = indexl.FirstOrDefault();
                        if (v != null)
                            output.Add(new categorieModele(v.libepreuve, false));
                    }

                    IGrouping<string, vue_judoka> indexr = r.ElementAtOrDefault(i);
                    if (indexr != null)
                    {
                        vue_judoka v = indexr.FirstOrDefault();
                        if (v != null)
                            output.Add(new categorieModele(v.libepreuve, true));
                    }
                }
            }
            return output;
        }
    }
}
