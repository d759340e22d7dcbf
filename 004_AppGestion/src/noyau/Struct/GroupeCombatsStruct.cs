/*
 * Pairs one Groupe_Combats, held in current, with a collection of Groupe_Combats, held in all.
 */
namespace AppGestion.noyau.Struct
{
    using AppGestion.noyau.model;
    using System.Collections.Generic;
    using System.Windows;
    using AppGestion.Controles;

    public class GroupeCombatsStruct
    {
        public Groupe_Combats current { get; set; }
        public ICollection<Groupe_Combats> all { get; set; }
    }
}
