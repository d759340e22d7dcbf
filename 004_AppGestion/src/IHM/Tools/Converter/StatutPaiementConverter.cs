/*
 * Turns a payment status code, a paying flag and an optional fight-authorisation flag into the
 * label shown for that status.
 */
using System;
using System.Windows.Data;
using Tools.Enum;

namespace AppGestion.IHM.Tools.Converter
{
    public class StatutPaiementConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values yield an empty label.
            if (values == null || values.Length < 2)
                return string.Empty;
            string statut = values[0]?.ToString() ?? string.Empty;
            bool estPayant =
                (values[1] is bool b1 && b1) ||   // accepte vrai bool
                (values[1] is int i1 && i1 != 0);    // ou 1/0

            // The authorisation flag is optional; with only two values it counts as false.
            bool autorise = values.Length > 2 && (
                (values[2] is bool b2 && b2) ||   // accepte vrai bool
                (values[2] is int i2 && i2 != 0));    // ou 1/0

            // Waiting or refunded payers show as allowed to fight when the authorisation flag is
            // set.
            if ((statut == "ATTENTE" || statut == "REMBOURSE") && estPayant && autorise)
                return "Autorisé à combattre";
            // Every other combination shows the label that StatutPaiementEnum_Extension maps for
            // the status code, with a null status read as an empty string.
            var statutEnum = global::Tools.Enum.StatutPaiementEnum_Extension.ByValue(statut);
            return global::Tools.Enum.StatutPaiementEnum_Extension.ToString(statutEnum);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
