using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Pays ; les judokas le désignent par son code
    /// </summary>
    public partial class Pays
    {
        public int id { get; set; }
        public int code { get; set; }
        public string abr2 { get; set; }
        public string abr3 { get; set; }
        public string AbrF { get; set; }
        public string nom { get; set; }
    }
}
