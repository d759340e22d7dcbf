using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des groupes de combats avec leur phase et le nombre de combats restants
    /// </summary>
    public partial class vue_groupe
    {
        public int groupe_id { get; set; }
        public int groupe_tapis { get; set; }
        public int phase_id { get; set; }
        public int phase_type { get; set; }
        public int phase_etat { get; set; }
        public int nb_combats_restant { get; set; }
        // Le même compteur, sous le nom que le déroulement met à jour
        public int nb_combats_restant1 { get { return nb_combats_restant; } set { nb_combats_restant = value; } }
        public Nullable<DateTime> groupe_debut { get; set; }
        public Nullable<DateTime> groupe_fin { get; set; }
        public Nullable<int> epreuve_id { get; set; }
        public string groupe_libelle { get; set; }
        public bool groupe_verrouille { get; set; }
    }
}
