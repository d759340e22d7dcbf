using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Participants;
using Tools.Enum;
using Tools.Outils;

namespace KernelImpl.Noyau.Deroulement
{
    /// <summary>
    /// Combat individuel d'une rencontre par équipes : élément "rencontre". Scores codés
    /// ippon*100 + waza-ari*10 + yuko ; un vainqueur qui n'est aucun des deux judokas (0,
    /// int.MinValue) marque une égalité.
    /// </summary>
    public class Rencontre : IElementXml
    {
        public int id { get; set; }
        public int? combat { get; set; }
        public int CatePoids { get; set; }
        public int? judoka1 { get; set; }
        public int? judoka2 { get; set; }
        public int? vainqueur { get; set; }
        public int score1 { get; set; }
        public int score2 { get; set; }
        public int penalite1 { get; set; }
        public int penalite2 { get; set; }
        public int ippon1 { get; set; }
        public int ippon2 { get; set; }
        public int etat { get; set; }
        public int etatJ1 { get; set; }
        public int etatJ2 { get; set; }
        public bool estDecisif { get; set; }
        public string details { get; set; }
        public int arbitre1 { get; set; }
        public int arbitre2 { get; set; }
        public int arbitre3 { get; set; }
        public DateTime programmation { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }
        public double temps { get; set; }
        public int tempsCombat { get; set; }
        public int tempsRecuperation { get; set; }
        public int tempsHippon { get; set; }
        public int tempsWazaAri { get; set; }
        public int tempsYuko { get; set; }
        public bool goldenScore { get; set; }
        /// <summary>
        /// Rencontre ajoutée à la table (il ne vient pas du serveur)
        /// </summary>
        public bool isNewRencontre { get; set; }

        /// <summary>
        /// Enregistre le résultat et marque la rencontre jouée. Sans vainqueur désigné, le meilleur
        /// score l'emporte ; à égalité de score, int.MinValue marque l'égalité.
        /// </summary>
        public void Save(int? vainqueur = null, int score1 = 0, int score2 = 0, int penalite1 = 0, int penalite2 = 0,
            int ippon1 = 0, int ippon2 = 0, EtatCombattantEnum etatJ1 = default, EtatCombattantEnum etatJ2 = default)
        {
            this.score1 = score1;
            this.score2 = score2;
            this.penalite1 = penalite1;
            this.penalite2 = penalite2;
            this.ippon1 = ippon1;
            this.ippon2 = ippon2;
            this.etatJ1 = (int)etatJ1;
            this.etatJ2 = (int)etatJ2;
            this.etat = 1;
            this.vainqueur = vainqueur ?? (score1 > score2 ? judoka1 : score2 > score1 ? judoka2 : int.MinValue);
        }

        /// <summary>
        /// Clôt la rencontre d'équipes (le combat) quand toutes ses rencontres ont un vainqueur, et
        /// la renvoie ; null tant qu'une rencontre reste à jouer. Le paramètre vainqueur n'est pas lu :
        /// le vainqueur vient des rencontres.
        /// </summary>
        public Combat UpdateCombat(int? vainqueur, JudoData DC)
        {
            Combat combat1 = DC.Deroulement.Combats.FirstOrDefault(o => o.id == combat);
            List<Rencontre> rencontres = DC.Deroulement.Rencontres.Where(o => o.combat == combat).ToList();
            if (combat1 == null || rencontres.Any(o => o.vainqueur == null))
            {
                return null;
            }
            combat1.debut = rencontres.Min(o => o.debut);
            combat1.fin = rencontres.Max(o => o.fin);

            int? vainqueur0 = null;
            int nScore1 = 0, nScore2 = 0, vai1 = 0, vai2 = 0, victoireVai1 = 0, victoireVai2 = 0, nScore1DS = 0, nScore2DS = 0;
            if (DC.competition.IsEquipe())
            {
                foreach (Rencontre r in rencontres)
                {
                    int point1 = r.vainqueur == r.judoka1 ? r.CalculeScore() : r.CalculeScorePerdant();
                    int point2 = r.vainqueur == r.judoka2 ? r.CalculeScore() : r.CalculeScorePerdant();
                    Judoka judoka = DC.Participants.Judokas.FirstOrDefault(p => p.id == r.vainqueur);
                    // Egalité : chaque côté marque ses propres points, sans victoire
                    if (judoka == null)
                    {
                        nScore1 += r.CalculScoreWithEgalite(1);
                        nScore2 += r.CalculScoreWithEgalite(2);
                    }
                    else if (judoka.equipe == combat1.participant1 || judoka.equipe == combat1.participant2)
                    {
                        // La rencontre décisive compte pour une victoire, ses points à part
                        if (!r.estDecisif)
                        {
                            vai1 += judoka.equipe == combat1.participant1 ? 1 : 0;
                            vai2 += judoka.equipe == combat1.participant2 ? 1 : 0;
                            nScore1 += point1;
                            nScore2 += point2;
                        }
                        else
                        {
                            victoireVai1 = judoka.equipe == combat1.participant1 ? 1 : victoireVai1;
                            victoireVai2 = judoka.equipe == combat1.participant2 ? 1 : victoireVai2;
                            nScore1DS = point1;
                            nScore2DS = point2;
                        }
                    }
                }
                int victoires1 = vai1 + victoireVai1;
                int victoires2 = vai2 + victoireVai2;
                int points1 = nScore1 + nScore1DS;
                int points2 = nScore2 + nScore2DS;
                // Règlement 0 : à égalité de victoires les points départagent ; sinon pas de vainqueur
                if (victoires1 != victoires2)
                {
                    vainqueur0 = victoires1 > victoires2 ? combat1.participant1 : combat1.participant2;
                }
                else if (DC.competition.reglementEquipe == 0 && points1 != points2)
                {
                    vainqueur0 = points1 > points2 ? combat1.participant1 : combat1.participant2;
                }
            }
            // Les scores et les victoires transmis ne comptent pas la rencontre décisive
            combat1.Save(vainqueur0 ?? int.MinValue, nScore1, nScore2, 0, 0, 0, 0, vai1, vai2,
                EtatCombattantEnum.POSITION_DEBOUT, EtatCombattantEnum.POSITION_DEBOUT, DC);
            return combat1;
        }

        /// <summary>
        /// Points d'un côté (1 ou 2) à partir de son propre score, pour une rencontre nulle
        /// </summary>
        public int CalculScoreWithEgalite(int equipeNum = 1)
        {
            int score = equipeNum == 1 ? score1 : score2;
            int wazari = score / 10 % 10;
            int etatAdverse = equipeNum == 1 ? etatJ2 : etatJ1;
            // Un état autre que normal (1) des deux côtés : seul l'état de l'adversaire compte
            if (etatJ1 != 1 || etatJ2 != 1)
            {
                return etatAdverse >= 2 && etatAdverse <= 6 ? 100 : 0;
            }
            int? moi = equipeNum == 1 ? judoka1 : judoka2;
            int? adversaire = equipeNum == 1 ? judoka2 : judoka1;
            int penaliteAdverse = equipeNum == 1 ? penalite2 : penalite1;
            // Adversaire absent et victoire, ippon, deux waza-ari ou trois pénalités adverses : 100
            if ((adversaire == null && moi == vainqueur) || score / 100 >= 1 || wazari >= 2 || penaliteAdverse >= 3)
            {
                return 100;
            }
            return wazari * 10 + score % 10;
        }

        /// <summary>
        /// Points du vainqueur ; 0 si le vainqueur n'est aucun des deux judokas
        /// </summary>
        public int CalculeScore()
        {
            bool gagne1 = vainqueur == judoka1;
            bool gagne2 = !gagne1 && vainqueur == judoka2;
            int scoreGagnant = gagne1 ? score1 : gagne2 ? score2 : 0;
            int scorePerdant = gagne1 ? score2 : gagne2 ? score1 : 0;
            int penaliteGagnant = gagne1 ? penalite1 : gagne2 ? penalite2 : 0;
            int penalitePerdant = gagne1 ? penalite2 : gagne2 ? penalite1 : 0;

            // Tout couple d'états autre que 1/1, sans 7 d'un côté, donne 100 au vainqueur
            if (!((etatJ1 == 1 && etatJ2 == 1) || etatJ1 == 7 || etatJ2 == 7))
            {
                return 100;
            }
            if ((judoka1 == null && vainqueur == judoka2) || (judoka2 == null && vainqueur == judoka1)
                || scoreGagnant / 100 - scorePerdant / 100 >= 1 || scoreGagnant >= 20)
            {
                return 100;
            }
            if (penaliteGagnant >= 3 && penalitePerdant >= 3)
            {
                return scoreGagnant / 10;
            }
            if (penalitePerdant >= 3)
            {
                return 100;
            }
            return scoreGagnant / 10 % 10 * 10 + scoreGagnant % 10;
        }

        /// <summary>
        /// Points du perdant, sans ses ippons (112 donne 12) ; pénalisé (3) avec plus de waza-ari
        /// que le vainqueur, il est ramené à 10
        /// </summary>
        public int CalculeScorePerdant()
        {
            bool gagne1 = vainqueur == judoka1;
            bool gagne2 = !gagne1 && vainqueur == judoka2;
            int scoreGagnant = gagne1 ? score1 : gagne2 ? score2 : 0;
            int scorePerdant = gagne1 ? score2 : gagne2 ? score1 : 0;
            int penalitePerdant = gagne1 ? penalite2 : gagne2 ? penalite1 : 0;
            int wazariPerdant = scorePerdant / 10 % 10;

            if (penalitePerdant >= 3 && wazariPerdant - scoreGagnant / 10 % 10 >= 1)
            {
                return 10;
            }
            return wazariPerdant * 10 + scorePerdant % 10;
        }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            judoka1 = XMLTools.LectureNullableInt(x.Attribute("judoka1"));
            judoka2 = XMLTools.LectureNullableInt(x.Attribute("judoka2"));
            score1 = XMLTools.LectureInt(x.Attribute("score1"), 0);
            score2 = XMLTools.LectureInt(x.Attribute("score2"), 0);
            penalite1 = XMLTools.LectureInt(x.Attribute("penalite1"), 0);
            penalite2 = XMLTools.LectureInt(x.Attribute("penalite2"), 0);
            details = XMLTools.LectureString(x.Attribute("details"));
            programmation = LectureXml.DateHeure(x, "programmation", DateTime.Now);
            fin = LectureXml.DateHeure(x, "fin", DateTime.MinValue);
            debut = LectureXml.DateHeure(x, "debut", DateTime.MinValue);
            temps = XMLTools.LectureDouble(x.Attribute("temps"), 0);
            etat = XMLTools.LectureInt(x.Attribute("etat"), 0);
            arbitre1 = XMLTools.LectureInt(x.Attribute("arbitre1"), 0);
            arbitre2 = XMLTools.LectureInt(x.Attribute("arbitre2"), 0);
            arbitre3 = XMLTools.LectureInt(x.Attribute("arbitre3"), 0);
            vainqueur = XMLTools.LectureNullableInt(x.Attribute("vainqueur"));
            combat = XMLTools.LectureNullableInt(x.Attribute("combat"));
            CatePoids = XMLTools.LectureInt(x.Attribute("catePoids"), 0);
            etatJ1 = XMLTools.LectureInt(x.Attribute("etatJ1"), 0);
            etatJ2 = XMLTools.LectureInt(x.Attribute("etatJ2"), 0);
            ippon1 = XMLTools.LectureInt(x.Attribute("ippon1"), 0);
            ippon2 = XMLTools.LectureInt(x.Attribute("ippon2"), 0);
            estDecisif = XMLTools.LectureBool(x.Attribute("estDecisif"));
            tempsCombat = XMLTools.LectureInt(x.Attribute("tempsCombat"), 0);
            tempsRecuperation = XMLTools.LectureInt(x.Attribute("tempsRecuperation"), 0);
            tempsHippon = XMLTools.LectureInt(x.Attribute("tempsHippon"), 0);
            tempsWazaAri = XMLTools.LectureInt(x.Attribute("tempsWazaAri"), 0);
            // Le serveur écrit le temps du yuko sous ce nom
            tempsYuko = XMLTools.LectureInt(x.Attribute("tempsCombatYuko"), 0);
        }

        /// <summary>
        /// Ligne des listes de rencontres de la table : catégorie de poids et les deux judokas
        /// </summary>
        public override string ToString()
        {
            return KernelManager.Manager.manager.m_JudoData.Categories.CPoids.FirstOrDefault(o => o.id == CatePoids)?.nom + " : "
                + Combat.Nom(judoka1, false) + " - " + Combat.Nom(judoka2, false);
        }

        /// <summary>
        /// Même forme que la rencontre du serveur, que TraitementCS relit ; temps en secondes
        /// entières, que le serveur lit comme un entier
        /// </summary>
        public XElement ToXml()
        {
            XElement x = new XElement("rencontre");
            x.SetAttributeValue("id", id);
            x.SetAttributeValue("temps", (int)temps);
            LectureXml.EcritDateHeure(x, "debut", debut);
            LectureXml.EcritDateHeure(x, "fin", fin);
            LectureXml.EcritDateHeure(x, "programmation", programmation);
            x.SetAttributeValue("vainqueur", vainqueur);
            x.SetAttributeValue("etat", etat);
            x.SetAttributeValue("etatJ1", etatJ1);
            x.SetAttributeValue("etatJ2", etatJ2);
            x.SetAttributeValue("arbitre1", arbitre1);
            x.SetAttributeValue("arbitre2", arbitre2);
            x.SetAttributeValue("arbitre3", arbitre3);
            x.SetAttributeValue("details", details ?? "");
            x.SetAttributeValue("judoka1", judoka1);
            x.SetAttributeValue("judoka2", judoka2);
            x.SetAttributeValue("score1", score1);
            x.SetAttributeValue("score2", score2);
            x.SetAttributeValue("penalite1", penalite1);
            x.SetAttributeValue("penalite2", penalite2);
            x.SetAttributeValue("combat", combat);
            x.SetAttributeValue("catePoids", CatePoids);
            x.SetAttributeValue("ippon1", ippon1);
            x.SetAttributeValue("ippon2", ippon2);
            x.SetAttributeValue("estDecisif", estDecisif);
            x.SetAttributeValue("tempsCombat", tempsCombat);
            x.SetAttributeValue("tempsRecuperation", tempsRecuperation);
            x.SetAttributeValue("tempsHippon", tempsHippon);
            x.SetAttributeValue("tempsWazaAri", tempsWazaAri);
            x.SetAttributeValue("tempsCombatYuko", tempsYuko);
            return x;
        }
    }
}
