namespace AppGestion.noyau.model
{
    /// <summary>
    /// Phase d'une épreuve telle que la liste des épreuves l'affiche, avec ses compteurs de combats
    /// (ce n'est pas une entité de la base)
    /// </summary>
    public class vue_epreuve_phase
    {
        public int id { get; set; }
        public int type_phase { get; set; }
        public int nbcombat { get; set; }
        public int nbcombatRep { get; set; }
        public int nbcombattotal { get; set; }
        public int valid { get; set; }

        public vue_epreuve_phase(Phase phase)
        {
            id = phase.id;
            type_phase = phase.typePhase;
            valid = phase.etat;
        }
    }
}
