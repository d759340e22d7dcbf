using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des combats des compétitions par équipes
    /// </summary>
    public partial class vue_combat_equ
    {
        public int combat_id { get; set; }
    }
}
