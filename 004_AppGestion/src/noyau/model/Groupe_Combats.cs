using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Groupe de combats d'un découpage de phase, affecté à un tapis
    /// </summary>
    public partial class Groupe_Combats
    {
        public int id { get; set; }
        public int numero { get; set; }
        public int decoupage { get; set; }
        public int tapis { get; set; }
        public string libelle { get; set; }
        public Nullable<DateTime> horaire_debut { get; set; }
        public Nullable<DateTime> horaire_fin { get; set; }
    }
}
