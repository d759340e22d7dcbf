/*
 * Picks a row style for a group schedule entry, returning ErreurStyle when its start time falls
 * inside another entry on the same mat and NormalStyle otherwise.
 */
using AppGestion.noyau.Struct;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Tools
{
    class GroupeRowStyle : StyleSelector
    {
        public Style ErreurStyle { get; set; }
        public Style NormalStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GroupeCombatsStruct)
            {
                GroupeCombatsStruct groupe = item as GroupeCombatsStruct;
                DateTime? horaire = groupe.current.horaire_debut;
                int tapis = groupe.current.tapis;
                if(!horaire.HasValue)
                    {
                    return NormalStyle;
                }
                // An overlap needs another id, the same tapis, a known end and debut <= start <
                // fin. Example: other 09:00–10:00 and start 09:30 collides; start 10:00 does not.
                var collisions = groupe.all.Where(o => o.id != groupe.current.id && o.tapis == tapis && o.horaire_fin != null && o.horaire_debut <= horaire && o.horaire_fin > horaire).ToList();
                if(collisions.Count()>0)
                {
                    return ErreurStyle;
                }
            }
            return NormalStyle;
        }
    }
}
