using System.Collections.Generic;
using AppGestion.noyau.model;
using Tools.Enum;
using Tools.Struct;

namespace AppGestion.noyau.Struct
{
    /// <summary>
    /// Export demandé par une page Export : rempli sur le fil de l'interface, passé en argument à
    /// ExportWorker.ExportWork, qui y range le fichier produit (ResultPDF)
    /// </summary>
    public class ExportStruct
    {
        public ExportEnum Selected { get; set; }
        public bool WithLogo { get; set; }
        public bool Landscape { get; set; }
        public ExportDisplayModeEnum DisplayMode { get; set; }
        public List<vue_epreuve_interface> Epreuves { get; set; } = new List<vue_epreuve_interface>();
        public List<Phase> Phases { get; set; } = new List<Phase>();
        public Competition Competition { get; set; }
        public int? Tapis { get; set; }
        public List<TapisStruct> ListTapis { get; set; } = new List<TapisStruct>();
        public int Type_pesee { get; set; }
        public string Login { get; set; }
        public string Mdp { get; set; }
        public string Structure { get; set; }
        public string Fond { get; set; }
        public string ExportPeseeClub { get; set; } = "";

        /// <summary>
        /// Diplôme de participation (true) ou de classement (false)
        /// </summary>
        public bool Diplomepart { get; set; }

        /// <summary>
        /// Fichier XML de la compétition plutôt que l'envoi à l'extranet
        /// </summary>
        public bool CompetitionXML { get; set; }

        /// <summary>
        /// Impression du fichier produit plutôt que son ouverture
        /// </summary>
        public bool Print { get; set; }

        public string ResultPDF { get; set; }
    }
}
