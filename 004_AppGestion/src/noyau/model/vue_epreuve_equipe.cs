using System;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Vue des épreuves par équipes avec leur catégorie d'âge et leur compétition
    /// </summary>
    public partial class vue_epreuve_equipe : vue_epreuve_interface
    {
        public int id { get; set; }
        public int type { get; set; }
        public int categorieAge { get; set; }
        public int competition { get; set; }
        public int anneeMin { get; set; }
        public string nom { get; set; }
        public string lib_sexe { get; set; }
        public string nom_cateage { get; set; }
        public string nom_compet { get; set; }
        public string remoteID { get; set; }

        public override string ToString()
        {
            return nom;
        }
    }
}
