using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des combats avec leur épreuve, leur phase et leurs combattants
    /// </summary>
    public partial class vue_combat
    {
        public int combat_id { get; set; }
        public int combat_groupe { get; set; }
        public int combat_niveau { get; set; }
        public int combat_numero { get; set; }
        public int combat_tapis { get; set; }
        public int epreuve_id { get; set; }
        public int phase_id { get; set; }
        public int phase_etat { get; set; }
        public int phase_type { get; set; }
        public DateTime combat_programmation { get; set; }
        public DateTime combat_debut { get; set; }
        public double combat_temps { get; set; }
        public Nullable<int> combat_vaiqueur { get; set; }
        public Nullable<int> judoka1_id { get; set; }
        public Nullable<int> judoka2_id { get; set; }
        public string combat_reference { get; set; }
        public string combat_discipline { get; set; }
        public string epreuve_nom { get; set; }
        public string phase_name { get; set; }
        public string judoka1_licence { get; set; }
        public string judoka2_licence { get; set; }
    }
}
