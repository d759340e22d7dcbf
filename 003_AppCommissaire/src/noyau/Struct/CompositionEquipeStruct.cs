/*
 * Pairs an epreuve number with an observable list of judoka selection entries.
 */
using System.Collections.ObjectModel;

namespace AppCommissaire.noyau.Struct
{
    public class CompositionEquipeStruct
    {
        public int epreuve { get; set; }
        public ObservableCollection<SelectJudokaStruct> composition { get; set; }
    }
}
