/*
 * Groups, for one combat number, both teams' compositions as lists of CompositionEquipeStruct,
 * plus a Valid flag.
 */
using System.Collections.ObjectModel;

namespace AppCommissaire.noyau.Struct
{
    public class CompositionCombatStruct
    {
        public int Combat { get; set; }
        public ObservableCollection<CompositionEquipeStruct> equipe1 { get; set; }
        public ObservableCollection<CompositionEquipeStruct> equipe2 { get; set; }
        public bool Valid { get; set; }
    }
}
