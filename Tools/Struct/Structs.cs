using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Tools.Struct
{
    /// <summary>
    /// Un découpage possible en poules (choix proposé dans l'édition d'une phase)
    /// </summary>
    public class ListPouleStruct
    {
        public int nbPouleComplet { get; set; }
        public int nbPouleIncomplet { get; set; }
        public int nbJudokaMax { get; set; }
        public int nbJudokaMin { get; set; }
        public string nbJudokaGroup { get; set; }
        public string nbPouleText { get; set; }
        public string Description { get; set; }
    }

    public class TapisStruct
    {
        public int numero { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Un type d'export proposé dans une liste (Value : valeur de ExportEnum)
    /// </summary>
    public class ExportItemStruct
    {
        public int Value { get; set; }
        public string Nom { get; set; }

        public override string ToString()
        {
            return Nom;
        }
    }

    /// <summary>
    /// Contenu d'un fichier CSV : index des colonnes par nom et lignes (nom de colonne, valeur)
    /// </summary>
    public class DataCSVStruct
    {
        public IDictionary<string, int> columns { get; set; }
        public ICollection<Dictionary<string, string>> lines { get; set; }
    }

    /// <summary>
    /// Contenu d'un fichier XLSX : index des colonnes par nom et lignes (nom de colonne, valeur)
    /// </summary>
    public class DataXLSXStruct
    {
        public IDictionary<string, int> columns { get; set; }
        public ICollection<Dictionary<string, string>> lines { get; set; }
    }

    /// <summary>
    /// Logo d'un partenaire : fichier (uri) et image affichée
    /// </summary>
    public class Sponsor
    {
        public int id { get; set; }
        public BitmapImage image { get; set; }
        public string uri { get; set; }
    }

    /// <summary>
    /// Paramètres du logiciel lus dans le fichier des paramètres
    /// </summary>
    public class ParamStruct
    {
        public bool judotv_actif { get; set; }
        public string judotv_directory { get; set; }
        public bool minisite_actif { get; set; }
        public bool combat_actif { get; set; }
    }
}
