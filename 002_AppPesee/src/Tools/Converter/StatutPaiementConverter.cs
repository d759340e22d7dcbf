/*
 * Builds a row's payment label from up to three bound values: the status as text, whether the
 * event is paying, and whether the judoka is cleared to fight. With fewer than two values it
 * returns an empty string, and a missing or non-bool flag counts as false. Other statuses are
 * mapped through the enum's ByValue and ToString helpers. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tools.Enum;
using Tools.Outils;


namespace AppPesee.Tools.Converter
{
    public class StatutPaiementConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2) return string.Empty;
            var statutString = values[0]?.ToString() ?? string.Empty;
            bool estPayante = values[1] is bool ep && ep;
            bool autoriseCombattre = values.Length > 2 && values[2] is bool ac && ac;


            // On a paying event these statuses read as allowed to combat when the third input
            // allows it.
            if (estPayante && autoriseCombattre && (statutString == "ATTENTE" || statutString == "REMBOURSE"))
            {
                return "Autorisé à combattre";
            }


            StatutPaiementEnum statut = StatutPaiementEnum_Extension.ByValue(statutString);
            return StatutPaiementEnum_Extension.ToString(statut);
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
