/*
 * Holds one denormalised row that joins a fight with its event, its phase and its two fighters. A
 * Combat can push its scheduling and its result into that row through Update.
 */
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
        public int judoka1_id { get; set; }
        public int judoka2_id { get; set; }
        public string combat_reference { get; set; }
        public string combat_discipline { get; set; }
        public string epreuve_nom { get; set; }
        public string phase_name { get; set; }
        public string judoka1_licence { get; set; }
        public string judoka2_licence { get; set; }

        /// <summary>
        /// Reporte sur la ligne de la vue la programmation et le résultat du combat
        /// </summary>
        public void Update(Combat combat)
        {
            // Only the fight columns and the two judoka ids are overwritten. The epreuve, phase
            // and licence columns keep the values the row already held.
            combat_groupe = combat.groupe;
            combat_niveau = combat.niveau;
            combat_numero = combat.numero;
            combat_tapis = combat.tapis;
            combat_programmation = combat.programmation;
            combat_debut = combat.debut;
            combat_temps = combat.temps;
            // A fight with no winner keeps combat_vaiqueur as null, not zero.
            combat_vaiqueur = combat.vainqueur;
            combat_reference = combat.reference;
            // An empty fighter slot becomes 0 because these view columns are not nullable; for
            // example, a fight whose participant2 is null yields judoka2_id 0.
            judoka1_id = combat.participant1 ?? 0;
            judoka2_id = combat.participant2 ?? 0;
        }
    }
}
