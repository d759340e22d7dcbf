/*
 * Tells whether a grid group contains at least one present judoka. Each item is looked up again by
 * id in the shared vjudokas list under a TimedLock, so the present flag comes from that list, not
 * from the grouped item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Telerik.Windows.Data;
using Tools;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class PresentEquipeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool b = false;
            Telerik.Windows.Data.IGroup g = value as IGroup;

            if (g != null)
            {
                // Items are cast to vue_judoka, so every group member must be one.
                foreach (vue_judoka vj0 in g.Items)
                {
                    vue_judoka j = null;
                    using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                    {
                        j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == vj0.id);
                    }
                    // The first present member ends the scan with true. A group with none, or a
                    // value that is not a group, gives false.
                    if (j != null && j.present)
                    {
                        return true;
                    }
                }
            }
            return b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
