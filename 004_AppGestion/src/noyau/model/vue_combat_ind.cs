using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des combats des compétitions individuelles
    /// </summary>
    public partial class vue_combat_ind
    {
        public int combat_id { get; set; }
    }
}
