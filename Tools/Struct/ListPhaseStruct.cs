/*
 * Holds the settings of one phase of a formula as plain properties. Copy duplicates them and Egale
 * compares two instances field by field.
 */
namespace Tools.Struct
{
    /// <summary>
    /// Description d'une phase dans l'édition d'une formule
    /// </summary>
    public class ListPhaseStruct
    {
        public string id { get; set; }
        public string nom { get; set; }
        public int ordre { get; set; }
        public int typePhase { get; set; }
        public int nbjudoka { get; set; }
        public int nbPoules { get; set; }
        public int nbJudokaPoule { get; set; }
        public int nbQualifiesMin { get; set; }
        public int nbQualifiesMax { get; set; }
        public int nbSortants { get; set; }
        public int niveauRepechage { get; set; }
        public int niveauRepeches { get; set; }
        public bool barrage3 { get; set; }
        public bool barrage5 { get; set; }
        public bool barrage7 { get; set; }
        public bool poule_classement { get; set; }
        public bool link_tab { get; set; }

        public ListPhaseStruct Copy()
        {
            // MemberwiseClone copies every property. All of them are value types or strings, which
            // cannot be changed in place, so editing the copy never alters the source.
            return (ListPhaseStruct)MemberwiseClone();
        }

        /// <summary>
        /// Vrai si toutes les valeurs des deux phases sont égales
        /// </summary>
        public bool Egale(ListPhaseStruct p)
        {
            // A null argument gives false. Strings are compared by value, so two separate
            // instances with equal id and nom match. Any property added to the class must be added
            // here too, or differences in it go undetected.
            return p != null && id == p.id && nom == p.nom && ordre == p.ordre && typePhase == p.typePhase
                && nbjudoka == p.nbjudoka && nbPoules == p.nbPoules && nbJudokaPoule == p.nbJudokaPoule
                && nbQualifiesMin == p.nbQualifiesMin && nbQualifiesMax == p.nbQualifiesMax && nbSortants == p.nbSortants
                && niveauRepechage == p.niveauRepechage && niveauRepeches == p.niveauRepeches
                && barrage3 == p.barrage3 && barrage5 == p.barrage5 && barrage7 == p.barrage7
                && poule_classement == p.poule_classement && link_tab == p.link_tab;
        }
    }
}
