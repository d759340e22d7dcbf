/*
 * Flattens a judoka and one of its registrations into a read-only row. Team, club, league, event
 * and competition are all looked up in JudoData once, at construction. PeuxParticiter then decides
 * from these copied values whether the judoka may fight.
 */
using System;
using System.Linq;
using Tools.Enum;

namespace KernelImpl.Noyau.Participants
{
    /// <summary>
    /// Vue d'un judoka dans une de ses épreuves : le judoka, son inscription (EpreuveJudoka),
    /// son équipe, son club et sa ligue. Un judoka sans inscription a une vue d'épreuve 0.
    /// </summary>
    public class vue_judoka
    {
        internal vue_judoka(Judoka j, EpreuveJudoka ej, JudoData DC)
        {
            id = j.id;
            remoteId = j.remoteID;
            licence = j.licence;
            nom = j.nom;
            prenom = j.prenom;
            sexe = j.sexe;
            naissance = j.naissance;
            pays = j.pays;
            club = j.club;
            ceinture = j.ceinture;
            categorie = j.categorie;
            present = j.present;
            datePesee = j.datePesee;
            poids = j.poids;
            poidsMesure = j.poidsMesure;
            poidsKg = j.poidsKg;
            modification = j.modification;
            passeport = j.passeport;
            modePesee = j.modePesee;
            modeControle = j.modeControle;
            equipe = j.equipe;
            statutPaiement = j.statutPaiement;
            autoriseCombattre = j.autoriseCombattre;
            qualifie1 = j.qualifieE1;
            // Registration values override the judoka's own state; without a registration, etat is
            // the judoka's own and the other registration fields are 0.
            etat = ej?.etat ?? j.etat;
            idepreuve = ej?.epreuve ?? 0;
            serie = ej?.serie ?? 0;
            serie2 = ej?.serie2 ?? 0;
            observation = ej?.observation ?? 0;
            points = ej?.points ?? 0;

            // A missing team or club leaves the matching labels null rather than throwing.
            lib_equipe = DC.Participants.Equipes.FirstOrDefault(o => o.id == j.equipe)?.libelle;
            Structures.Club c = DC.Structures.Clubs.FirstOrDefault(o => o.id == j.club);
            clubNomCourt = c?.nomCourt;
            // Le comité se montre par son code, qui est son identifiant
            comiteNomCourt = c?.comite;
            ligueNomCourt = DC.Structures.Ligues.FirstOrDefault(o => o.id == c?.ligue)?.nomCourt;
            // With no registration, idepreuve is 0, so no event is found unless one has id 0, and
            // poidsMin stays 0.
            Organisation.Epreuve epreuve = DC.Organisation.Epreuves.FirstOrDefault(o => o.id == idepreuve);
            poidsMin = epreuve?.poidsMin ?? 0;
            // La compétition de l'épreuve décide si l'inscription est payante
            int competition = epreuve?.competition ?? 0;
            // If the event's competition is not found, DC.competition is used instead; if that is
            // null too, the judoka is treated as not having to pay.
            estPayante = (DC.Organisation.Competitions.FirstOrDefault(o => o.id == competition) ?? DC.competition)?.estPayante ?? false;
        }

        public int id { get; set; }
        public string remoteId { get; }
        public string licence { get; }
        public string nom { get; }
        public string prenom { get; }
        public bool sexe { get; }
        public DateTime naissance { get; }
        public int pays { get; }
        public string club { get; }
        public int ceinture { get; }
        public int categorie { get; }
        public bool present { get; }
        public DateTime datePesee { get; }
        public int poids { get; }
        public int poidsMesure { get; }
        public float poidsKg { get; }
        public bool modification { get; }
        public bool passeport { get; }
        public int modePesee { get; }
        public int modeControle { get; }
        public int equipe { get; }
        public string statutPaiement { get; }
        public bool autoriseCombattre { get; }
        public int qualifie1 { get; }
        public int etat { get; }
        public int idepreuve { get; }
        public int serie { get; }
        public int serie2 { get; }
        public int observation { get; }
        public int points { get; }
        public string lib_equipe { get; }
        public string clubNomCourt { get; }
        public string comiteNomCourt { get; }
        public int poidsMin { get; }
        public string ligueNomCourt { get; }
        public bool estPayante { get; }

        /// <summary>
        /// Peut combattre : présent, pesée bonne (état 4) et, si l'épreuve est payante, inscription
        /// réglée ou combat autorisé malgré le paiement
        /// </summary>
        public bool PeuxParticiter()
        {
            // statutPaiement goes through ByValue, which trims and ignores case, so "attente"
            // blocks. "EN_ATTENTE" is not a stored code, maps to A_DETERMINER and does not block;
            // a null status does not block either.
            bool paiementBloque = estPayante && !autoriseCombattre
                && (statutPaiement.ByValue() == StatutPaiementEnum.ATTENTE || statutPaiement.ByValue() == StatutPaiementEnum.REMBOURSE);
            // Example: a present judoka with etat 4, a paying event, status "REMBOURSE" and
            // autoriseCombattre false gives false; setting autoriseCombattre to true gives true.
            return present && etat == 4 && !paiementBloque;
        }
    }
}
