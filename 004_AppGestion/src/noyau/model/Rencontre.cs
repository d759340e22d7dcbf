/*
 * Models one bout inside a team match: both judokas, packed scores, penalties, per-side states,
 * timings, referees and the parent combat id. Scores are decoded as decimal digits, with hundreds
 * as ippon, tens as wazari and units as yuko. UpdateCombat waits until every bout of the same
 * combat has a winner. It then sums the bout points from CalculScoreWithEgalite, CalculeScore and
 * CalculeScorePerdant, picks a team winner and hands the totals to Combat.Save. LoadXml and ToXml
 * map the bout to a "rencontre" element, and ToXml also reads timing settings through
 * DialogControleur.DC.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Xml.Linq;
using System;
using Tools.Outils;
using AppGestion.Controles;
using Tools.Enum;

namespace AppGestion.noyau.model
{
    public class Rencontre
    {

        public int id
        { get; set; }

        public int? judoka1
        { get; set; }

        public int? judoka2
        { get; set; }

        public int score1
        { get; set; }

        public int score2
        { get; set; }

        public int penalite1
        { get; set; }

        public int penalite2
        { get; set; }

        public int etatJ1
        { get; set; }

        public int etatJ2
        { get; set; }

        public string details
        { get; set; }

        public DateTime programmation
        { get; set; }

        public DateTime debut
        { get; set; }

        public DateTime fin
        { get; set; }

        public double temps
        { get; set; }

        public int etat
        { get; set; }

        public int arbitre1
        { get; set; }

        public int arbitre2
        { get; set; }

        public int arbitre3
        { get; set; }

        public int? vainqueur
        { get; set; }

        public int? combat
        { get; set; }

        public int CatePoids { get; set; }

        public int ippon1 { get; set; }

        public int ippon2 { get; set; }

        public bool estDecisif { get; set; }
        /// <summary>
        /// Returns null while any bout of this bout's combat (this.combat, not the parameter) still
        /// has a null winner. Otherwise it recomputes the parent Combat from all its bouts, saves
        /// it and returns it.
        /// </summary>
        public Combat UpdateCombat(JudoEntities DC, int? vainqueur)
        {
            DialogControleur Diag = DialogControleur.DC;
            // Bouts with id 0 are left out of the aggregation.
            IList<Rencontre> aRencontres = DC.Rencontre.Where(o => o.combat == combat && o.id != 0).ToList();
            if (aRencontres.Count(o => o.vainqueur == null) == 0)
            {
                Combat combat1 = DC.Combat.FirstOrDefault(o => o.id == combat);
                // The combat spans from the earliest bout start to the latest bout end.
                combat1.debut = aRencontres.Min(o => o.debut);
                combat1.fin = aRencontres.Max(o => o.fin);

                Nullable<int> vainqueur0 = null;

                int nScore1 = 0;
                int nScore2 = 0;
                int ippon1 = 0;
                int ippon2 = 0;
                int pena1 = 0;
                int pena2 = 0;
                int vai1 = 0, vai2 = 0, victoireVai1 = 0, victoireVai2 = 0;
                int nScore1DS = 0;
                int nScore2DS = 0;
                Phase phase = DC.Phase.FirstOrDefault(o => o.id == combat1.phase);
                Epreuve_Equipe eq = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == phase.epreuve);

                // Winners and points are only tallied for team competitions. In any other case
                // vainqueur0 stays null and every total stays 0.
                if (DC.Competition.First().IsEquipe())
                {
                    foreach (Rencontre rencontreEte in aRencontres)
                    {
                        ippon1 += rencontreEte.ippon1;
                        ippon2 += rencontreEte.ippon2;
                        pena1 += rencontreEte.penalite1;
                        pena2 += rencontreEte.penalite2;
                        var judoka = DC.Judoka.FirstOrDefault(p => p.id == rencontreEte.vainqueur);
                        // A bout whose winner id matches no judoka counts as a win for neither
                        // team. Each side instead gets its own points from CalculScoreWithEgalite.
                        if (judoka == null)
                        {
                            nScore1 += rencontreEte.CalculScoreWithEgalite(1);
                            nScore2 += rencontreEte.CalculScoreWithEgalite(2);
                        }
						else
						{

							// A bout won by a member of participant1's team adds one to vai1, or
							// sets victoireVai1 to 1 when it is the decisive bout. Each side's
							// points go to nScore1 or nScore2 by judoka slot: the winner's slot
							// gets CalculeScore and the other slot gets CalculeScorePerdant.
							if (judoka.equipe == combat1.participant1)
							{
								if (!rencontreEte.estDecisif)
								{
									vai1++;
									nScore1 += (rencontreEte.vainqueur == rencontreEte.judoka1 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
									nScore2 += (rencontreEte.vainqueur == rencontreEte.judoka2 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
								}
								else
								{
									victoireVai1 = 1;
									// Decisive-bout points are overwritten, not summed, so only
									// the last decisive bout in the list counts.
									nScore1DS = (rencontreEte.vainqueur == rencontreEte.judoka1 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
									nScore2DS = (rencontreEte.vainqueur == rencontreEte.judoka2 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
								}
							}
							if (judoka.equipe == combat1.participant2)
							{

								if (!rencontreEte.estDecisif)
								{
									vai2++;
									nScore1 += (rencontreEte.vainqueur == rencontreEte.judoka1 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
									nScore2 += (rencontreEte.vainqueur == rencontreEte.judoka2 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
								}
								else
								{
									victoireVai2 = 1;
									nScore2DS = (rencontreEte.vainqueur == rencontreEte.judoka2 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
									nScore1DS = (rencontreEte.vainqueur == rencontreEte.judoka1 ? rencontreEte.CalculeScore() : rencontreEte.CalculeScorePerdant());
								}
							}
						}

					}
					// With reglementEquipe 0, a tie on wins is broken by total points, decisive
					// bout included. For example, wins of 2–2 with points 110+0 against 100+0 give
					// participant1. Equal points leave no winner.
					if (DC.Competition.First().reglementEquipe == 0)
					{
						if (vai1 + victoireVai1 > vai2 + victoireVai2)
						{
							vainqueur0 = combat1.participant1;
						}
						else if (vai2 + victoireVai2 > vai1 + victoireVai1)
						{
							vainqueur0 = combat1.participant2;
						}
						else if (vai1 + victoireVai1 == vai2 + victoireVai2)
						{
							if (nScore1 + nScore1DS > nScore2 + nScore2DS)
							{
								vainqueur0 = combat1.participant1;
							}
							else if (nScore2 + nScore2DS > nScore1 + nScore1DS)
							{
								vainqueur0 = combat1.participant2;
							}
						}
					}
					else
					{
						// Under any other reglementEquipe value only wins count, and a tie leaves
						// no winner. For example, vai1 2 plus victoireVai1 1 against vai2 2 gives
						// 3 to 2, so participant1 wins.
						if (vai1 + victoireVai1 > vai2 + victoireVai2)
						{
							vainqueur0 = combat1.participant1;
						}
						else if (vai2 + victoireVai2 > vai1 + victoireVai1)
						{
							vainqueur0 = combat1.participant2;
						}
					}
				}
				if (!vainqueur0.HasValue)
				{
					// int.MinValue is passed to Save when no team winner was chosen.
					vainqueur0 = int.MinValue;
				}

				// The totals passed here leave out the decisive-bout points and count only
				// non-decisive wins. Both combatant states are set to POSITION_DEBOUT.
				combat1.Save(vainqueur0, nScore1, nScore2, 0, 0, 0, 0, vai1, vai2, EtatCombattantEnum.POSITION_DEBOUT, EtatCombattantEnum.POSITION_DEBOUT, DC, true);
                return combat1;
            }
            return null;
        }

        /// <summary>
        /// Returns one side's bout points without needing a winner. equipeNum 1 selects side 1, and
        /// any other value selects side 2. A score of 21 decodes as ippon 0, wazari 2, yuko 1.
        /// </summary>
        public int CalculScoreWithEgalite(int equipeNum = 1)
        {
            int ippon = 0;
            int wazari = 0;
            int yuko = 0;
            if (equipeNum == 1)
            {
                ippon = this.score1 / 100;
                wazari = this.score1 / 10 % 10;
                yuko = this.score1 % 10;
            }
            else
            {
                ippon = this.score2 / 100;
                wazari = this.score2 / 10 % 10;
                yuko = this.score2 % 10;
            }

            // The full scoring rules apply only when both states are 1.
            if (this.etatJ1 == 1 && this.etatJ2 == 1)
            {
                if (equipeNum == 1)
                {
                    // A side facing an empty slot (opponent null) scores 100 if it is the recorded
                    // winner.
                    if (this.judoka2 == null && this.judoka1 == this.vainqueur)
                    {
                        return 100;
                    }
                }
                else
                {
                    if (this.judoka1 == null && this.judoka2 == this.vainqueur)
                    {
                        return 100;
                    }
                }

                // Any ippon, two wazari or at least three opponent penalties give the maximum of
                // 100. Otherwise the result is wazari*10+yuko, so a score of 15 gives 15.
                if (ippon >= 1)
                {
                    return 100;
                }
                else if (wazari >= 2)
                {
                    return 100;
                }
                else
                {
                    if (equipeNum == 1)
                    {
                        if (this.penalite2 >= 3) return 100;
                    }
                    else
                    {
                        if (this.penalite1 >= 3) return 100;
                    }
                    return wazari * 10 + yuko;
                }
            }
            else
            {
                // When the states are not both 1, this side's points depend only on the opponent's
                // state. Opponent states 2 to 6 give 100, and any other value gives 0.
                if (equipeNum == 1)
                {
                    if ((this.etatJ2 >= 2 && this.etatJ2 <= 4) || this.etatJ2 == 6 || this.etatJ2 == 5)
                    {
                        return 100;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if ((this.etatJ1 >= 2 && this.etatJ1 <= 4) || this.etatJ1 == 6 || this.etatJ1 == 5)
                    {
                        return 100;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the winner's bout points. Winner and loser are chosen by comparing vainqueur
        /// with judoka1 and then judoka2. If neither matches, every value stays 0. Because lifted
        /// == treats two nulls as equal, a null vainqueur matches a null judoka1.
        /// </summary>
        public int CalculeScore()
        {
            int nScoreGagnant = 0;
            int nScorePerdant = 0;
            int nPenaliteGagnant = 0;
            int nPenalitePerdant = 0;

            if (vainqueur == judoka1)
            {
                nScoreGagnant = score1;
                nPenaliteGagnant = penalite1;
                nScorePerdant = score2;
                nPenalitePerdant = penalite2;
            }
            else if (vainqueur == judoka2)
            {
                nScoreGagnant = score2;
                nPenaliteGagnant = penalite2;
                nScorePerdant = score1;
                nPenalitePerdant = penalite1;
            }

            int nScoreGagnantIppon = (nScoreGagnant) / 100;
            int nScoreGagnantWazari = (nScoreGagnant / 10) % 10;
            int nScoreGagnantYuko = (nScoreGagnant) % 10;

            int nScorePerdantIppon = (nScorePerdant) / 100;
            int nScorePerdantWazari = (nScorePerdant / 10) % 10;
            int nScorePerdantYuko = (nScorePerdant) % 10;

            // The detailed rules apply when both states are 1 or either state is 7. Every other
            // state combination gives the winner 100.
            if ((etatJ1 == 1 && etatJ2 == 1) || (etatJ1 == 7 || etatJ2 == 7))
            {
                // Winning against an empty slot gives 100.
                if(judoka1 == null && vainqueur == judoka2 || judoka2 == null && vainqueur == judoka1)
                {
                    return 100;
                }
                else if(nScoreGagnant / 100 - nScorePerdant / 100 >= 1)
                {
                    return 100;
                }
                else if(nScoreGagnant >= 20)
                {
                    return 100;
                }
                else if(nPenaliteGagnant >= 3 && nPenalitePerdant >= 3)
                {
                    return nScoreGagnant / 10;
                }
                else if (nPenalitePerdant >= 3)
                {
                    return 100;
                }
                else
                    return (nScoreGagnantWazari * 10 + nScoreGagnantYuko);
            }
            else
            {
                return 100;
            }
        }

        /// <summary>
        /// Returns the loser's bout points, wazari*10+yuko, with the ippon digit dropped. Winner
        /// and loser are chosen exactly as in CalculeScore.
        /// </summary>
        public int CalculeScorePerdant()
        {
            int nScoreGagnant = 0;
            int nScorePerdant = 0;
            int nPenaliteGagnant = 0;
            int nPenalitePerdant = 0;

            if (vainqueur == judoka1)
            {
                nScoreGagnant = score1;
                nPenaliteGagnant = penalite1;
                nScorePerdant = score2;
                nPenalitePerdant = penalite2;
            }
            else if (vainqueur == judoka2)
            {
                nScoreGagnant = score2;
                nPenaliteGagnant = penalite2;
                nScorePerdant = score1;
                nPenalitePerdant = penalite1;
            }

            int nScoreGagnantIppon = (nScoreGagnant) / 100;
            int nScoreGagnantWazari = (nScoreGagnant / 10) % 10;
            int nScoreGagnantYuko = (nScoreGagnant) % 10;

            int nScorePerdantIppon = (nScorePerdant) / 100;
            int nScorePerdantWazari = (nScorePerdant / 10) % 10;
            int nScorePerdantYuko = (nScorePerdant) % 10;

            // A loser with at least three penalties and more wazari than the winner is capped at
            // 10. For example, a loser score of 12 against a winner score of 0 gives 10 instead of
            // 12.
            if(nPenalitePerdant >= 3)
            {
                if(nScorePerdantWazari - nScoreGagnantWazari >= 1)
                {
                    return 10;
                }
            }

            return (nScorePerdantWazari * 10 + nScorePerdantYuko);
        }
        /// <summary>
        /// Reads the attributes written by ToXml. Nullable ids stay null when their attribute is
        /// absent.
        /// </summary>
        public void LoadXml(XElement xrencontre)
        {
            id = XMLTools.LectureInt(xrencontre.Attribute("id"), 0);
            judoka1 = XMLTools.LectureNullableInt(xrencontre.Attribute("judoka1"));
            judoka2 = XMLTools.LectureNullableInt(xrencontre.Attribute("judoka2"));
            score1 = XMLTools.LectureInt(xrencontre.Attribute("score1"), 0);
            score2 = XMLTools.LectureInt(xrencontre.Attribute("score2"), 0);
            penalite1 = XMLTools.LectureInt(xrencontre.Attribute("penalite1"), 0);
            penalite2 = XMLTools.LectureInt(xrencontre.Attribute("penalite2"), 0);
            // A missing details attribute leaves details null.
            details = (string)xrencontre.Attribute("details");
            // Each DateTime is rebuilt from a ddMMyyyy date attribute plus an HHmmss time
            // attribute. A missing date gives DateTime.Now for programmation and DateTime.MinValue
            // for debut and fin.
            programmation = XMLTools.LectureDate(xrencontre.Attribute("date_programmation"), "ddMMyyyy", DateTime.Now) + XMLTools.LectureTime(xrencontre.Attribute("time_programmation"), "HHmmss");
            fin = XMLTools.LectureDate(xrencontre.Attribute("date_fin"), "ddMMyyyy", DateTime.MinValue) + XMLTools.LectureTime(xrencontre.Attribute("time_fin"), "HHmmss");
            debut = XMLTools.LectureDate(xrencontre.Attribute("date_debut"), "ddMMyyyy", DateTime.MinValue) + XMLTools.LectureTime(xrencontre.Attribute("time_debut"), "HHmmss");
            // temps is read as an integer, so any fractional part written by ToXml is not kept.
            temps = XMLTools.LectureInt(xrencontre.Attribute("temps"), 0);
            etat = XMLTools.LectureInt(xrencontre.Attribute("etat"), 0);
            arbitre1 = XMLTools.LectureInt(xrencontre.Attribute("arbitre1"), 0);
            arbitre2 = XMLTools.LectureInt(xrencontre.Attribute("arbitre2"), 0);
            arbitre3 = XMLTools.LectureInt(xrencontre.Attribute("arbitre3"), 0);
            vainqueur = XMLTools.LectureNullableInt(xrencontre.Attribute("vainqueur"));
            combat = XMLTools.LectureNullableInt(xrencontre.Attribute("combat"));
            CatePoids = XMLTools.LectureInt(xrencontre.Attribute("catePoids"), 0);
            etatJ1 = XMLTools.LectureInt(xrencontre.Attribute("etatJ1"), 0);
            etatJ2 = XMLTools.LectureInt(xrencontre.Attribute("etatJ2"), 0);
            ippon1 = XMLTools.LectureInt(xrencontre.Attribute("ippon1"), 0);
            ippon2 = XMLTools.LectureInt(xrencontre.Attribute("ippon2"), 0);
            estDecisif = XMLTools.LectureBool(xrencontre.Attribute("estDecisif"));
        }
        /// <summary>
        /// Builds the "rencontre" element read by LoadXml. SetAttributeValue with a null value adds
        /// no attribute, so null ids and a null details value are left out and read back as null.
        /// </summary>
        public XElement ToXml()
        {
            XElement rencElt = new XElement("rencontre");
            rencElt.SetAttributeValue("id", id);
            rencElt.SetAttributeValue("temps", temps);
            // Each DateTime is split into a ddMMyyyy date and an HHmmss time, so seconds are kept
            // and fractions of a second are lost.
            rencElt.SetAttributeValue("date_debut", debut.ToString("ddMMyyyy"));
            rencElt.SetAttributeValue("time_debut", debut.ToString("HHmmss"));
            rencElt.SetAttributeValue("date_fin", fin.ToString("ddMMyyyy"));
            rencElt.SetAttributeValue("time_fin", fin.ToString("HHmmss"));
            rencElt.SetAttributeValue("date_programmation", programmation.ToString("ddMMyyyy"));
            rencElt.SetAttributeValue("time_programmation", programmation.ToString("HHmmss"));
            rencElt.SetAttributeValue("vainqueur", vainqueur);
            rencElt.SetAttributeValue("etat", etat);
            rencElt.SetAttributeValue("etatJ1", etatJ1);
            rencElt.SetAttributeValue("etatJ2", etatJ2);
            rencElt.SetAttributeValue("arbitre1", arbitre1);
            rencElt.SetAttributeValue("arbitre2", arbitre2);
            rencElt.SetAttributeValue("arbitre3", arbitre3);
            rencElt.SetAttributeValue("details", details);
            rencElt.SetAttributeValue("judoka1", judoka1);
            rencElt.SetAttributeValue("judoka2", judoka2);
            rencElt.SetAttributeValue("score1", score1);
            rencElt.SetAttributeValue("score2", score2);
            rencElt.SetAttributeValue("penalite1", penalite1);
            rencElt.SetAttributeValue("penalite2", penalite2);
            rencElt.SetAttributeValue("combat", combat);
            rencElt.SetAttributeValue("catePoids", CatePoids);
            rencElt.SetAttributeValue("ippon1", ippon1);
            rencElt.SetAttributeValue("ippon2", ippon2);
            rencElt.SetAttributeValue("estDecisif", estDecisif);

            GestionTemps gestionTemps = null;
            // Timing settings are found through the event whose id equals CatePoids. From there
            // the lookup matches its age category and its sexe, with sexe 1 mapping to true.
            // LoadXml never reads these attributes back.
            vue_epreuve epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == CatePoids);
            if (epreuve != null)
            {
                gestionTemps = DialogControleur.DC.GestionTemps.FirstOrDefault(o => o.CateAge == epreuve.categorieAge && o.sexe == (epreuve.sexe == 1));
            }
            if (gestionTemps != null)
            {
                rencElt.SetAttributeValue("tempsCombat", gestionTemps.tempsCombat);
                rencElt.SetAttributeValue("tempsRecuperation", gestionTemps.tempsRecuperation);
                rencElt.SetAttributeValue("tempsHippon", gestionTemps.tempsHippon);
                rencElt.SetAttributeValue("tempsWazaAri", gestionTemps.tempsWazaAri);
                // The tempsYuko value is written under the attribute name tempsCombatYuko.
                rencElt.SetAttributeValue("tempsCombatYuko", gestionTemps.tempsYuko);
            }
            else
            {
                // When no event or no matching setting exists, these fixed values are written.
                rencElt.SetAttributeValue("tempsCombat", 4);
                rencElt.SetAttributeValue("tempsRecuperation", 10);
                rencElt.SetAttributeValue("tempsHippon", 20);
                rencElt.SetAttributeValue("tempsWazaAri", 15);
                rencElt.SetAttributeValue("tempsCombatYuko", 10);

            }

            return rencElt;
        }

    }
}
