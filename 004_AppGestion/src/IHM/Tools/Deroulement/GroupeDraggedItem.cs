/*
 * Plain data for a group drag: the dragged groups, drop and location flags, and super group, group
 * and mat numbers; it holds no logic.
 */
using Telerik.Windows.DragDrop;
using System.Collections.Generic;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Tools.Deroulement
{
    public class GroupeDraggedItem
    {
        public ICollection<vue_groupe> groupes { get; set; }
        public bool dropInSuperGroupe { get; set; }
        public bool dropCompleted { get; set; }
        public bool IsInTapis { get; set; }
        public int indexSuperGroupe { get; set; }
        public int indexGroupe { get; set; }
        public int tapis { get; set; }
    }
}
