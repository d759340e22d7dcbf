/*
 * One-way WPF converter that turns a grade id into its name by searching
 * DialogControleur.DC.ServerData.Categories.Grades. An id with no match gives an empty string, and
 * ConvertBack always returns an empty string.
 */
using System;
using System.Linq;
using AppPesee.Controles;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class CeintureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int; null or another type makes this cast throw.
            int ceintureid = (int)value;
            var ceintureprob = DialogControleur.DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == ceintureid);
            if (ceintureprob != null)
            {
                return ceintureprob.nom;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
