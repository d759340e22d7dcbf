/*
 * Wraps an observable list of vue_groupe that DecoupageTapis.UpdateTapis fills; the list has no
 * setter, so it only changes in place.
 */
using AppGestion.noyau.model;
using System.Collections.ObjectModel;

namespace AppGestion.IHM.Tools.Deroulement
{
    public class SuperGroupe
    {
        private ObservableCollection<vue_groupe> _groupes = new ObservableCollection<vue_groupe>();
        public ObservableCollection<vue_groupe> groupes
        {
            get { return _groupes; }
        }
       }
}
