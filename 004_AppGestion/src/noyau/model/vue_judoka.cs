using AppGestion.Controles;
using AppGestion.noyau.Tools;
using System;
using System.Linq;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des judokas inscrits avec leur épreuve, leur club et leur équipe
    /// </summary>
    public partial class vue_judoka
    {
        public int id { get; set; }
        public int categorie { get; set; }
        public int ceinture { get; set; }
        public int classement { get; set; }
        public int equipe { get; set; }
        public int etat { get; set; }
        public int idcompet { get; set; }
        public int idepreuve { get; set; }
        public int idepreuve_equipe { get; set; }
        public int observation { get; set; }
        public int points { get; set; }
        public int serie { get; set; }
        public int serie2 { get; set; }
        public int qualifie1 { get; set; }
        public int nbcombat { get; set; }
        public int nbpoints_marques { get; set; }
        public int nbpoints_restant { get; set; }
        public int pays { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public string licence { get; set; }
        public string club { get; set; }
        public string clubNomCourt { get; set; }
        // Colonnes de la liste des judokas, prises des structures du judoka : les noms, ou les noms
        // courts (le comité se montre par son code)
        public string nomClub { get { return Club?.nom; } }
        public string comite { get { return Comite?.nom; } }
        public string comiteNomCourt { get { return Club?.comite; } }
        public string ligue { get { return Ligue?.nom; } }
        public string ligueNomCourt { get { return Ligue?.nomCourt; } }
        public string codeIJFPays { get { return Pays?.abr3; } }
        public string lib_equipe { get; set; }
        public string lib_sexe { get; set; }
        public string libepreuve { get; set; }
        public string nomCategorieAge { get; set; }
        public string nomCeinture { get; set; }
        public string nom_compet { get; set; }
        public string remoteId { get; set; }
        public string statutPaiement { get; set; }
        public bool sexe { get; set; }
        public bool present { get; set; }
        public bool estPayante { get; set; }
        public bool autoriseCombattre { get; set; }
        public bool modification { get; set; }
        public DateTime naissance { get; set; }
        public decimal poidsMesure { get; set; }
        public int poidsMin { get; set; }

        // Structures du judoka, prises dans les listes du contrôleur
        public Club Club
        {
            get { return DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == this.club); }
        }

        public Comite Comite
        {
            get
            {
                Club c = Club;
                return DialogControleur.DC.Comites.FirstOrDefault(o => o.id == c?.comite && o.ligue == c?.ligue);
            }
        }

        public Ligue Ligue
        {
            get
            {
                string ligue = Club?.ligue;
                return DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == ligue);
            }
        }

        public Secteur Secteur
        {
            get
            {
                string secteur = Comite?.secteur;
                return DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == secteur);
            }
        }

        public Pays Pays
        {
            // pays contient le code du pays
            get { return DialogControleur.DC.Pays.FirstOrDefault(o => o.code == this.pays); }
        }

        /// <summary>
        /// Le judoka prend part à l'épreuve : inscription validée et sans observation
        /// </summary>
        public bool PeuxParticiter()
        {
            return etat == Judoka.ETAT_PARTICIPE && observation == Judoka.OBSERVATION_AUCUN;
        }

        public bool EstPresent()
        {
            return present;
        }

        /// <summary>
        /// Points restant à marquer : les points demandés moins les points déjà marqués en combat
        /// </summary>
        public void CalculeCombatPoint()
        {
            nbpoints_restant = points - nbpoints_marques;
        }

        public Judoka GetJudokaByVueJudoka(JudoEntities DC)
        {
            return OutilsInscription.GetJudokaByVueJudoka(this, DC);
        }

        public vue_judoka Clone()
        {
            return (vue_judoka)MemberwiseClone();
        }

        /// <summary>
        /// Deux lignes sont égales quand toutes leurs colonnes le sont
        /// </summary>
        public override bool Equals(object obj)
        {
            vue_judoka autre = obj as vue_judoka;
            return autre != null && typeof(vue_judoka).GetProperties().Where(p => p.CanWrite).All(p => Equals(p.GetValue(this), p.GetValue(autre)));
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }
}
