using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Combat d'une phase (ou rencontre d'équipes) : les deux participants, le résultat et sa place dans le tableau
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
    }
}
