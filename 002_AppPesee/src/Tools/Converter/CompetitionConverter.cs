/*
 * One-way converter from a competition id to the competition name in
 * ServerData.Organisation.Competitions. An unmatched id gives an empty string, and ConvertBack
 * returns an empty string.
 */
using System;
using System.Linq;
using AppPesee.Controles;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class CompetitionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int; a null value throws here rather than giving an
            // empty string.
            int val = (int)value;
            var Comp = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == val);
            if (Comp != null)
            {
                return Comp.nom;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
