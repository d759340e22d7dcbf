using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Catégorie d'âge
    /// </summary>
    public partial class CategorieAge
    {
        public int id { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        public int ordre { get; set; }
        public string nom { get; set; }
        public string remoteId { get; set; }
    }
}
