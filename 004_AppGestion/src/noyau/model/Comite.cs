using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Comité (département) ; la clé est id et ligue
    /// </summary>
    public partial class Comite
    {
        public string id { get; set; }
        public string code { get; set; }
        public string ligue { get; set; }
        public string secteur { get; set; }
        public string nom { get; set; }
    }
}
