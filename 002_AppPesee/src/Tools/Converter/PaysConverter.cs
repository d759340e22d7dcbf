/*
 * Shows a country code as "nom (abr3)". It finds the country in the loaded structures whose code
 * equals the bound int. When none matches, the number itself is shown as text. ConvertBack returns
 * an empty string.
 */
using AppPesee.Controles;
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class PaysConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int idPays = (int)value;
            KernelImpl.Noyau.Structures.Pays pays = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == idPays);
            if (pays != null)
            {
                return pays.nom + " (" + pays.abr3 + ")";
            }
            else
                return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
