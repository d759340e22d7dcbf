/*
 * Shows a country as "nom (abr3)", finding it in the shared Pays list by the id property of
 * whatever object is bound.
 */
using System;
using System.Linq;
using System.Windows.Data;
using AppGestion.noyau.model;
using AppGestion.Controles;
using Tools;

namespace AppGestion.IHM.Tools.Converter
{
    public class PaysConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int idPays = 0;
            if (value == null) return string.Empty;
            // The id is read by reflection and parsed from its text, so any object with a public
            // id property works; a value that does not parse leaves idPays at 0.
            int.TryParse(value.GetType().GetProperty("id").GetValue(value, null).ToString(), out idPays);
            Pays _p = DialogControleur.DC.Pays.FirstOrDefault(o => o.id == idPays);
            if (_p != null)
            {
                return _p.nom + " (" + _p.abr3 + ")";
            }
            // Unknown ids fall back to the object's own ToString.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
