/*
 * Maps whether the bound value and the converter parameter are null to a Visibility for showing or
 * hiding an element; it never reads their contents.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Environment = System.Environment;
using Binding = System.Windows.Data.Binding;
using log4net;
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using KernelImpl.Noyau.Organisation;

namespace AppCommissaire.Tools.Converter
{
    public class ClientConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Visible when exactly one of the two is null: a value with no parameter shows, while
            // both set or both null hides.
            if ((value != null && parameter == null) || (value == null && parameter != null)){
                return Visibility.Visible;
            }else{
                return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
