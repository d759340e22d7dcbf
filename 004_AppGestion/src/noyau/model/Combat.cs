using AppGestion.Controles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tools.Enum;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Combat d'une phase (ou rencontre d'équipes) : les deux participants, le résultat et sa place
    /// dans le tableau. Un participant 0 est une place vide (combat virtuel) ; les scores sont codés
    /// ippon*100 + waza-ari*10 + yuko ; vainqueur vaut int.MinValue pour un combat fini sans vainqueur.
    /// </summary>
    public partial class Combat
    {
        public int id { get; set; }
        public int numero { get; set; }
        public int phase { get; set; }
        public int niveau { get; set; }
        public int etat { get; set; }
        public int tapis { get; set; }
        public int groupe { get; set; }
        public int positionJ1 { get; set; }
        public int positionJ2 { get; set; }
        public int arbitre1 { get; set; }
        public int arbitre2 { get; set; }
        public int arbitre3 { get; set; }
        public int score1 { get; set; }
        public int score2 { get; set; }
        public int kinza1 { get; set; }
        public int kinza2 { get; set; }
        public int penalite1 { get; set; }
        public int penalite2 { get; set; }
        public int etatJ1 { get; set; }
        public int etatJ2 { get; set; }
        public int nbVictoire1 { get; set; }
        public int nbVictoire2 { get; set; }
        public Nullable<int> participant1 { get; set; }
        public Nullable<int> participant2 { get; set; }
        public Nullable<int> vainqueur { get; set; }
        public Nullable<int> first_rencontre { get; set; }
        public string reference { get; set; }
        public string details { get; set; }
        public DateTime programmation { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }
        public double temps { get; set; }
        public bool virtuel { get; set; }

        /// <summary>
        /// Enregistre le résultat et le sauve. Sans vainqueur désigné, le plus de victoires (rencontre
        /// par équipes) puis le meilleur score l'emporte ; à égalité il n'y a pas de vainqueur.
        /// Un combat virtuel (place vide du premier niveau) garde son résultat automatique sauf si
        /// forceFirstLevel est vrai.
        /// </summary>
        public void Save(int? vainqueur, int score1, int score2, int kinza1, int kinza2, int penalite1, int penalite2,
            int nbVictoire1, int nbVictoire2, EtatCombattantEnum etatJ1, EtatCombattantEnum etatJ2, JudoEntities DC, bool forceFirstLevel)
        {
            if (virtuel && !forceFirstLevel)
            {
                return;
            }
            this.score1 = score1;
            this.score2 = score2;
            this.kinza1 = kinza1;
            this.kinza2 = kinza2;
            this.penalite1 = penalite1;
            this.penalite2 = penalite2;
            this.nbVictoire1 = nbVictoire1;
            this.nbVictoire2 = nbVictoire2;
            this.etatJ1 = (int)etatJ1;
            this.etatJ2 = (int)etatJ2;
            this.etat = 1;
            if (vainqueur == null)
            {
                int ecart = nbVictoire1 != nbVictoire2 ? nbVictoire1 - nbVictoire2 : score1 - score2;
                vainqueur = ecart > 0 ? participant1 : ecart < 0 ? participant2 : null;
            }
            this.vainqueur = vainqueur;
            DC.SaveChanges();
        }

        /// <summary>
        /// Fait avancer le résultat dans le tableau : le vainqueur (et le perdant, vers le repêchage
        /// ou les barrages) prend sa place dans les combats des feuilles qui désignent la feuille de
        /// ce combat. Les combats changés sont ajoutés à modifies ; rien pour un combat sans feuille.
        /// </summary>
        public void Update(JudoEntities DC, IList<Feuille> feuilles, ref IList<Combat> combats, ref IList<Combat> modifies)
        {
            Feuille feuille = feuilles.FirstOrDefault(o => o.combat == id);
            if (feuille == null)
            {
                return;
            }
            int? gagnant = vainqueur != null && (vainqueur == participant1 || vainqueur == participant2) ? vainqueur : null;
            int? perdant = gagnant == null ? null : gagnant == participant1 ? participant2 : participant1;

            bool change = false;
            foreach (Feuille suivante in feuilles.Where(o => o.phase == feuille.phase && o.id != feuille.id))
            {
                Combat combat = combats.FirstOrDefault(o => o.id == suivante.combat);
                if (combat == null)
                {
                    continue;
                }
                bool? source1 = KernelImpl.Noyau.Deroulement.Combat.Source(feuille.reference, feuille.repechage, suivante.repechage, suivante.ref1);
                bool? source2 = KernelImpl.Noyau.Deroulement.Combat.Source(feuille.reference, feuille.repechage, suivante.repechage, suivante.ref2);
                if (source1 != null)
                {
                    combat.participant1 = source1.Value ? gagnant : perdant;
                }
                if (source2 != null)
                {
                    combat.participant2 = source2.Value ? gagnant : perdant;
                }
                if ((source1 != null || source2 != null) && !modifies.Contains(combat))
                {
                    modifies.Add(combat);
                }
                change |= source1 != null || source2 != null;
            }
            if (change)
            {
                DC.SaveChanges();
            }
        }

        /// <summary>
        /// Score du vainqueur (ippon, waza-ari, yuko sur trois chiffres) ; en compétition par
        /// équipes, son nombre de victoires
        /// </summary>
        public string GetScoreVainqueur()
        {
            return vainqueur == participant2 ? Score(score2, nbVictoire2) : Score(score1, nbVictoire1);
        }

        public string GetScorePerdant()
        {
            return vainqueur == participant2 ? Score(score1, nbVictoire1) : Score(score2, nbVictoire2);
        }

        /// <summary>
        /// Score du côté 1 ou 2, pour une rencontre d'équipes décidée sans vainqueur parmi les deux
        /// </summary>
        public string GetScoreEquipe(int equipe)
        {
            return equipe == 1 ? Score(score1, nbVictoire1) : Score(score2, nbVictoire2);
        }

        public string GetKinzaVainqueur()
        {
            return (vainqueur == participant2 ? kinza2 : kinza1).ToString();
        }

        public string GetKinzaPerdant()
        {
            return (vainqueur == participant2 ? kinza1 : kinza2).ToString();
        }

        public string GetPenaliteVainqueur()
        {
            return "-" + (vainqueur == participant2 ? penalite2 : penalite1);
        }

        public string GetPenalitePerdant()
        {
            return "-" + (vainqueur == participant2 ? penalite1 : penalite2);
        }

        private static string Score(int score, int nbVictoire)
        {
            return DialogControleur.DC.competition.IsEquipe() ? nbVictoire.ToString() : score.ToString("000");
        }

        public Feuille getFeuille(JudoEntities DC)
        {
            return DC.Feuille.FirstOrDefault(o => o.combat == this.id);
        }

        public Judoka getJudokaEntite2(JudoEntities DC)
        {
            return DC.Judoka.FirstOrDefault(o => o.id == this.participant2);
        }

        /// <summary>
        /// Elément "combat" que lisent les clients (KernelImpl) : un élément "score" par côté et la
        /// feuille du combat s'il est dans un tableau ; phase et feuille peuvent être null.
        /// </summary>
        public XElement ToXml(Phase phase, Feuille feuille)
        {
            XElement x = new XElement("combat");
            x.SetAttributeValue("id", id);
            x.SetAttributeValue("numero", numero);
            x.SetAttributeValue("reference", reference ?? "");
            x.SetAttributeValue("niveau", niveau);
            x.SetAttributeValue("phase", this.phase);
            x.SetAttributeValue("epreuve", phase?.epreuve);
            x.SetAttributeValue("tapis", tapis);
            x.SetAttributeValue("groupe", groupe);
            x.SetAttributeValue("virtuel", virtuel);
            x.SetAttributeValue("etat", etat);
            x.SetAttributeValue("date_programmation", programmation.ToString("ddMMyyyy"));
            x.SetAttributeValue("time_programmation", programmation.ToString("HHmmss"));
            x.SetAttributeValue("date_debut", debut.ToString("ddMMyyyy"));
            x.SetAttributeValue("time_debut", debut.ToString("HHmmss"));
            x.SetAttributeValue("date_fin", fin.ToString("ddMMyyyy"));
            x.SetAttributeValue("time_fin", fin.ToString("HHmmss"));
            x.SetAttributeValue("temps", temps);
            x.SetAttributeValue("arbitre1", arbitre1);
            x.SetAttributeValue("arbitre2", arbitre2);
            x.SetAttributeValue("arbitre3", arbitre3);
            x.SetAttributeValue("vainqueur", vainqueur?.ToString() ?? "");
            x.SetAttributeValue("first_rencontre", first_rencontre);
            x.SetAttributeValue("details", details);

            // Temps de combat de la catégorie d'âge et du sexe de l'épreuve, comme pour Rencontre
            vue_epreuve epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase?.epreuve);
            GestionTemps gestionTemps = epreuve == null ? null : DialogControleur.DC.GestionTemps.FirstOrDefault(o => o.CateAge == epreuve.categorieAge && o.sexe == (epreuve.sexe == 1));
            if (gestionTemps != null)
            {
                x.SetAttributeValue("tempsCombat", gestionTemps.tempsCombat);
                x.SetAttributeValue("tempsRecuperation", gestionTemps.tempsRecuperation);
                x.SetAttributeValue("tempsHippon", gestionTemps.tempsHippon);
                x.SetAttributeValue("tempsWazaAri", gestionTemps.tempsWazaAri);
                x.SetAttributeValue("tempsYuko", gestionTemps.tempsYuko);
            }
            x.Add(Cote(participant1, score1, penalite1, kinza1, etatJ1, nbVictoire1));
            x.Add(Cote(participant2, score2, penalite2, kinza2, etatJ2, nbVictoire2));
            x.Add(feuille?.ToXml());
            return x;
        }

        private static XElement Cote(int? judoka, int score, int penalite, int kinza, int etat, int nbVictoire)
        {
            XElement x = new XElement("score");
            x.SetAttributeValue("judoka", judoka?.ToString() ?? "");
            x.SetAttributeValue("score", score);
            x.SetAttributeValue("penalite", penalite);
            x.SetAttributeValue("kinza", kinza);
            x.SetAttributeValue("etat", etat);
            x.SetAttributeValue("nbvictoire", nbVictoire);
            return x;
        }
    }
}
