using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;

namespace KernelImpl.Noyau.Deroulement
{
    /// <summary>
    /// Combat (ou rencontre d'équipes) : élément "combat" avec deux éléments "score", un par côté
    /// (judoka, score, penalite, kinza, etat, nbvictoire), et la feuille du combat s'il est dans un
    /// tableau. Les scores sont codés ippon*100 + waza-ari*10 + yuko ; vainqueur vaut int.MinValue
    /// pour un combat fini sans vainqueur.
    /// </summary>
    public class Combat : IElementXml
    {
        public int id { get; set; }
        public int numero { get; set; }
        public string reference { get; set; }
        public int niveau { get; set; }
        public int phase { get; set; }
        public int epreuve { get; set; }
        public int tapis { get; set; }
        public int groupe { get; set; }
        public bool virtuel { get; set; }
        public int etat { get; set; }
        public DateTime programmation { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }
        public double temps { get; set; }
        public int arbitre1 { get; set; }
        public int arbitre2 { get; set; }
        public int arbitre3 { get; set; }
        public int? participant1 { get; set; }
        public int? participant2 { get; set; }
        public int? vainqueur { get; set; }
        public int? first_rencontre { get; set; }
        public int score1 { get; set; }
        public int score2 { get; set; }
        public int penalite1 { get; set; }
        public int penalite2 { get; set; }
        public int kinza1 { get; set; }
        public int kinza2 { get; set; }
        public int nbVictoire1 { get; set; }
        public int nbVictoire2 { get; set; }
        public int etatJ1 { get; set; }
        public int etatJ2 { get; set; }
        public string details { get; set; }
        public string scoresJujitsu { get; set; }
        public int tempsCombat { get; set; }
        public int tempsRecuperation { get; set; }
        public int tempsHippon { get; set; }
        public int tempsWazaAri { get; set; }
        public int tempsYuko { get; set; }
        public bool goldenScore { get; set; }
        /// <summary>
        /// Combat ajouté à la table (il ne vient pas du serveur)
        /// </summary>
        public bool isNewCombat { get; set; }

        /// <summary>
        /// Les deux combattants sont connus et le combat n'a pas de résultat
        /// </summary>
        public bool IsPlayable
        {
            get { return participant1 != null && participant2 != null && vainqueur == null; }
        }

        /// <summary>
        /// Enregistre le résultat. Sans vainqueur désigné, le meilleur score l'emporte (en
        /// compétition par équipes, le plus de victoires d'abord) ; à égalité il n'y a pas de vainqueur.
        /// </summary>
        public void Save(int? vainqueur, int score1, int score2, int kinza1, int kinza2, int penalite1, int penalite2,
            int nbVictoire1, int nbVictoire2, EtatCombattantEnum etatJ1, EtatCombattantEnum etatJ2, JudoData DC)
        {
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
                bool equipe = DC.competition != null && DC.competition.IsEquipe() && nbVictoire1 != nbVictoire2;
                int ecart = equipe ? nbVictoire1 - nbVictoire2 : score1 - score2;
                vainqueur = ecart > 0 ? participant1 : ecart < 0 ? participant2 : null;
            }
            this.vainqueur = vainqueur;
        }

        /// <summary>
        /// Fait avancer le résultat dans le tableau : le vainqueur (et le perdant, vers le repêchage
        /// ou les barrages) prend sa place dans les combats des cases qui désignent la case de ce
        /// combat. Renvoie les feuilles dont le combat a changé ; rien pour un combat de poule.
        /// </summary>
        public IList<Feuille> Update(JudoData DC)
        {
            List<Feuille> modifiees = new List<Feuille>();
            Feuille feuille = DC.Deroulement.Feuilles.FirstOrDefault(o => o.combat == id);
            if (feuille == null)
            {
                return modifiees;
            }
            int? gagnant = vainqueur != null && (vainqueur == participant1 || vainqueur == participant2) ? vainqueur : null;
            int? perdant = gagnant == null ? null : gagnant == participant1 ? participant2 : participant1;

            foreach (Feuille suivante in DC.Deroulement.Feuilles.Where(o => o.phase == feuille.phase && o.id != feuille.id).ToList())
            {
                Combat combat = DC.Deroulement.Combats.FirstOrDefault(o => o.id == suivante.combat);
                if (combat == null)
                {
                    continue;
                }
                bool change = false;
                if (Source(feuille.reference, feuille.repechage, suivante.repechage, suivante.ref1) is bool vaGagnant1)
                {
                    combat.participant1 = vaGagnant1 ? gagnant : perdant;
                    change = true;
                }
                if (Source(feuille.reference, feuille.repechage, suivante.repechage, suivante.ref2) is bool vaGagnant2)
                {
                    combat.participant2 = vaGagnant2 ? gagnant : perdant;
                    change = true;
                }
                if (change)
                {
                    modifiees.Add(suivante);
                }
            }
            return modifiees;
        }

        /// <summary>
        /// La source "source" d'une case suivante désigne-t-elle la case de référence "reference" ? null
        /// si non, vrai pour son vainqueur, faux pour son perdant ("perdant.&lt;référence&gt;.&lt;niveau&gt;").
        /// Une case du repêchage qui désigne une case du tableau principal en prend le perdant.
        /// Règle commune au serveur (004) et aux clients.
        /// </summary>
        public static bool? Source(string reference, bool repechage, bool suivanteRepechage, string source)
        {
            if (source == reference)
            {
                return !(suivanteRepechage && !repechage);
            }
            if (source != null && source.StartsWith("perdant.") && source.LastIndexOf('.') > 8
                && source.Substring(8, source.LastIndexOf('.') - 8) == reference)
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Score du vainqueur (ippon, waza-ari, yuko sur trois chiffres) ; en compétition par
        /// équipes, son nombre de victoires
        /// </summary>
        public string GetScoreVainqueur(JudoData DC)
        {
            return vainqueur == participant2 ? Score(DC, score2, nbVictoire2) : Score(DC, score1, nbVictoire1);
        }

        public string GetScorePerdant(JudoData DC)
        {
            return vainqueur == participant2 ? Score(DC, score1, nbVictoire1) : Score(DC, score2, nbVictoire2);
        }

        public string GetPenaliteVainqueur()
        {
            return "-" + (vainqueur == participant2 ? penalite2 : penalite1);
        }

        public string GetPenalitePerdant()
        {
            return "-" + (vainqueur == participant2 ? penalite1 : penalite2);
        }

        private static string Score(JudoData DC, int score, int nbVictoire)
        {
            return DC.competition != null && DC.competition.IsEquipe() ? nbVictoire.ToString() : score.ToString("000");
        }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            numero = XMLTools.LectureInt(x.Attribute("numero"), 0);
            reference = XMLTools.LectureString(x.Attribute("reference"));
            niveau = XMLTools.LectureInt(x.Attribute("niveau"), 0);
            phase = XMLTools.LectureInt(x.Attribute("phase"), 0);
            epreuve = XMLTools.LectureInt(x.Attribute("epreuve"), 0);
            tapis = XMLTools.LectureInt(x.Attribute("tapis"), 0);
            groupe = XMLTools.LectureInt(x.Attribute("groupe"), 0);
            virtuel = XMLTools.LectureBool(x.Attribute("virtuel"));
            etat = XMLTools.LectureInt(x.Attribute("etat"), 0);
            programmation = LectureXml.DateHeure(x, "programmation", DateTime.Now);
            debut = LectureXml.DateHeure(x, "debut", DateTime.MinValue);
            fin = LectureXml.DateHeure(x, "fin", DateTime.MinValue);
            temps = XMLTools.LectureDouble(x.Attribute("temps"), 0);
            arbitre1 = XMLTools.LectureInt(x.Attribute("arbitre1"), 0);
            arbitre2 = XMLTools.LectureInt(x.Attribute("arbitre2"), 0);
            arbitre3 = XMLTools.LectureInt(x.Attribute("arbitre3"), 0);
            vainqueur = XMLTools.LectureNullableInt(x.Attribute("vainqueur"));
            first_rencontre = XMLTools.LectureNullableInt(x.Attribute("first_rencontre"));
            details = XMLTools.LectureString(x.Attribute("details"));
            scoresJujitsu = XMLTools.LectureString(x.Attribute("scoresJujitsu"));
            tempsCombat = XMLTools.LectureInt(x.Attribute("tempsCombat"), 0);
            tempsRecuperation = XMLTools.LectureInt(x.Attribute("tempsRecuperation"), 0);
            tempsHippon = XMLTools.LectureInt(x.Attribute("tempsHippon"), 0);
            tempsWazaAri = XMLTools.LectureInt(x.Attribute("tempsWazaAri"), 0);
            tempsYuko = XMLTools.LectureInt(x.Attribute("tempsYuko"), 0);
            goldenScore = XMLTools.LectureBool(x.Attribute("goldenScore"));

            XElement[] scores = x.Elements("score").ToArray();
            participant1 = XMLTools.LectureNullableInt(scores.ElementAtOrDefault(0)?.Attribute("judoka"));
            participant2 = XMLTools.LectureNullableInt(scores.ElementAtOrDefault(1)?.Attribute("judoka"));
            score1 = XMLTools.LectureInt(scores.ElementAtOrDefault(0)?.Attribute("score"), 0);
            score2 = XMLTools.LectureInt(scores.ElementAtOrDefault(1)?.Attribute("score"), 0);
            penalite1 = XMLTools.LectureInt(scores.ElementAtOrDefault(0)?.Attribute("penalite"), 0);
            penalite2 = XMLTools.LectureInt(scores.ElementAtOrDefault(1)?.Attribute("penalite"), 0);
            kinza1 = XMLTools.LectureInt(scores.ElementAtOrDefault(0)?.Attribute("kinza"), 0);
            kinza2 = XMLTools.LectureInt(scores.ElementAtOrDefault(1)?.Attribute("kinza"), 0);
            etatJ1 = XMLTools.LectureInt(scores.ElementAtOrDefault(0)?.Attribute("etat"), 0);
            etatJ2 = XMLTools.LectureInt(scores.ElementAtOrDefault(1)?.Attribute("etat"), 0);
            nbVictoire1 = XMLTools.LectureInt(scores.ElementAtOrDefault(0)?.Attribute("nbvictoire"), 0);
            nbVictoire2 = XMLTools.LectureInt(scores.ElementAtOrDefault(1)?.Attribute("nbvictoire"), 0);
        }

        /// <summary>
        /// Forme que TraitementCS relit : tous les attributs du résultat sont présents, un
        /// participant ou un vainqueur absent s'écrit vide
        /// </summary>
        public XElement ToXml(JudoData DC)
        {
            XElement x = new XElement("combat");
            x.SetAttributeValue("id", id);
            x.SetAttributeValue("numero", numero);
            x.SetAttributeValue("reference", reference ?? "");
            x.SetAttributeValue("niveau", niveau);
            x.SetAttributeValue("phase", phase);
            x.SetAttributeValue("epreuve", epreuve);
            x.SetAttributeValue("tapis", tapis);
            x.SetAttributeValue("groupe", groupe);
            x.SetAttributeValue("virtuel", virtuel);
            x.SetAttributeValue("etat", etat);
            LectureXml.EcritDateHeure(x, "programmation", programmation);
            LectureXml.EcritDateHeure(x, "debut", debut);
            LectureXml.EcritDateHeure(x, "fin", fin);
            x.SetAttributeValue("temps", temps);
            x.SetAttributeValue("arbitre1", arbitre1);
            x.SetAttributeValue("arbitre2", arbitre2);
            x.SetAttributeValue("arbitre3", arbitre3);
            x.SetAttributeValue("vainqueur", vainqueur?.ToString() ?? "");
            x.SetAttributeValue("first_rencontre", first_rencontre);
            x.SetAttributeValue("details", details);
            x.SetAttributeValue("scoresJujitsu", scoresJujitsu);
            x.SetAttributeValue("tempsCombat", tempsCombat);
            x.SetAttributeValue("tempsRecuperation", tempsRecuperation);
            x.SetAttributeValue("tempsHippon", tempsHippon);
            x.SetAttributeValue("tempsWazaAri", tempsWazaAri);
            x.SetAttributeValue("tempsYuko", tempsYuko);
            x.SetAttributeValue("goldenScore", goldenScore);
            x.Add(Cote(participant1, score1, penalite1, kinza1, etatJ1, nbVictoire1));
            x.Add(Cote(participant2, score2, penalite2, kinza2, etatJ2, nbVictoire2));
            x.Add(DC.Deroulement.Feuilles.FirstOrDefault(o => o.combat == id)?.ToXml());
            return x;
        }

        /// <summary>
        /// Ligne des listes de combats de la table : référence et les deux participants (équipes en
        /// compétition par équipes)
        /// </summary>
        public override string ToString()
        {
            bool equipe = KernelManager.Manager.manager.m_JudoData.competition.IsEquipe();
            return reference + " : " + Nom(participant1, equipe) + " - " + Nom(participant2, equipe);
        }

        /// <summary>
        /// Judoka ("nom prenom") ou équipe des données du client, "En Attente" s'il est inconnu
        /// </summary>
        internal static string Nom(int? id, bool equipe)
        {
            DonneesParticipants P = KernelManager.Manager.manager.m_JudoData.Participants;
            using (TimedLock.Lock(equipe ? P.Equipes.SyncRoot : P.Judokas.SyncRoot))
            {
                return (equipe ? P.Equipes.FirstOrDefault(o => o.id == id)?.ToString() : P.Judokas.FirstOrDefault(o => o.id == id)?.ToString()) ?? "En Attente";
            }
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
