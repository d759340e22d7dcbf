using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Poule d'une phase
    /// </summary>
    public partial class Poule
    {
        public int id { get; set; }
        public int numero { get; set; }
        public int phase { get; set; }
        public int etat { get; set; }
        public int nbparticipant { get; set; }
    }
}
