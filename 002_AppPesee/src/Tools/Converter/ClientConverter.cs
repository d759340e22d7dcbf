/*
 * Visibility converter that compares the bound value with the converter parameter: it returns
 * Visible when exactly one of them is null and Hidden otherwise. ConvertBack returns an empty
 * string.
 */
using System;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class ClientConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, a null value with any parameter gives Visible. Both null or both set
            // give Hidden, which keeps the element's layout space.
            if ((value == null && parameter != null) ||
                    (value != null && parameter == null))
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
