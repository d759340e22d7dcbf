/*
 * Carries one flat row for an individual event: its sex, its year, weight and belt bounds, its
 * category and competition names, an optional team event, and the phases attached to it.
 */
using System;
using System.Collections.Generic;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des épreuves individuelles avec leurs catégories et leur compétition
    /// </summary>
    public partial class vue_epreuve : vue_epreuve_interface
    {
        public int id { get; set; }
        public int sexe { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        public int poidsMin { get; set; }
        public int poidsMax { get; set; }
        public int ceintureMin { get; set; }
        public int ceintureMax { get; set; }
        public int categorieAge { get; set; }
        public int categoriePoids { get; set; }
        public int competition { get; set; }
        /// <summary>
        /// Unlike the other integer columns, these three may be null, so readers must check
        /// HasValue before they take Value.
        /// </summary>
        public Nullable<int> id_epreuve_equipe { get; set; }
        public Nullable<int> phase1 { get; set; }
        public Nullable<int> phase2 { get; set; }
        public string nom { get; set; }
        public string lib_sexe { get; set; }
        public string nom_cateage { get; set; }
        public string nom_catepoids { get; set; }
        public string nom_compet { get; set; }
        public string remoteId_catepoids { get; set; }
        public string lib_epreuve_equipe { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }

        // Judokas inscrits et judokas qui peuvent combattre, comptés par la vue ; phases calculées
        // par le contrôleur (hors base)
        public int nbjudoka { get; set; }
        public int nbparticipant { get; set; }
        /// <summary>
        /// Starts as an empty list, so a row that never received any phases can still be enumerated
        /// without a null check.
        /// </summary>
        public IList<vue_epreuve_phase> phases { get; set; } = new List<vue_epreuve_phase>();

        /// <summary>
        /// The row is shown as text by its nom alone, without its category or competition.
        /// </summary>
        public override string ToString()
        {
            return nom;
        }
    }
}
