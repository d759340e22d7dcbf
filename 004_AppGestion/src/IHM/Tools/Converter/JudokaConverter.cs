/*
 * Turns a judoka id into a display name, read from the shared vjudokas list under a TimedLock on
 * its SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AppGestion.noyau.model;
using AppGestion.Controles;
using Tools;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class JudokaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int for the cast.
            int judoka = (int)value;
            vue_judoka j = null;
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
            {
                j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == judoka);
            }
            // Two spaces are returned when no judoka has the id.
            string _s = "  ";
            if (j != null)
            {
                _s = j.nom + " ";
                // The parameter "Full" gives nom and the full prenom. Any other parameter gives
                // nom, the first letter of prenom and a dot.
                _s += (parameter != null && parameter.ToString() == "Full") ? j.prenom : ((j.prenom).FirstOrDefault()).ToString() + ".";
            }
            return _s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
