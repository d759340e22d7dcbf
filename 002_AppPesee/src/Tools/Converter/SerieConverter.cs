/*
 * Returns serie of the EJS registration whose own id equals the bound int, or an empty string when
 * none matches. The lookup uses the registration id, not the judoka field. ConvertBack returns an
 * empty string.
 */
using AppPesee.Controles;
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class SerieConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int judoka = (int)value;
            var ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.id == judoka);
            if (ej != null)
            {
                return ej.serie;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
