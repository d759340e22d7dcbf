using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Catégorie de poids
    /// </summary>
    public partial class CategoriePoids
    {
        public int id { get; set; }
        public int categorieAge { get; set; }
        public int sexe { get; set; }
        public int poidsMin { get; set; }
        public int poidsMax { get; set; }
        public int ordre { get; set; }
        public string nom { get; set; }
        public string remoteId { get; set; }
        public string discipline { get; set; }
        public bool equipe { get; set; }
        public bool shiai { get; set; }
        public bool EstPara { get; set; }
        public bool EstUtilise { get; set; }
    }
}
