/*
 * Turns an integer rank into binding text: 1 to 8 shows as digits, any other value as "NC".
 */
using System;
using System.Windows.Data;

namespace AppGestion.IHM.Tools.Converter
{
    public class ClassementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            // Example: 3 gives "3"; 0, negatives and 9 give "NC".
            return val > 0 && val <= 8 ? val.ToString() : "NC";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
