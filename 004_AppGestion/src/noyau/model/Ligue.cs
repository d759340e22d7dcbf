using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Ligue (région)
    /// </summary>
    public partial class Ligue
    {
        public string id { get; set; }
        public string code { get; set; }
        public string nom { get; set; }
        public string nomCourt { get; set; }
    }
}
