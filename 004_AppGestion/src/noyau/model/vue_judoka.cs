using System;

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
    }
}
