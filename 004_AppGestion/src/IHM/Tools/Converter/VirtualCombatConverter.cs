/*
 * Returns 0 for a fight id of 0 and 1 for any other value, null or non-int included, since a
 * lifted comparison with null is false.
 */
using System;
using System.Windows.Data;

namespace AppGestion.IHM.Tools.Converter
{
    public class VirtualCombatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int? id = value as int?;
            if (id == 0)
                return 0;
            return 1;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
