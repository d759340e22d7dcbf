/*
 * Picks a row style index for a judoka row, first match wins: 4 for a paying entry whose payment
 * is pending or refunded and not cleared to fight, 1 for etat 5, 2 for any non-zero observation, 0
 * for etat 4, 3 for etat 6, otherwise -1. Because the payment rule comes first, a blocked row
 * never shows its weigh-in state.
 */
using System;
using System.Globalization;
using System.Windows.Data;



namespace AppPesee.Tools.Converter
{
    public class RowColorConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            KernelImpl.Noyau.Participants.vue_judoka row = value as KernelImpl.Noyau.Participants.vue_judoka;
            if (row == null)
                return -1;

            if (row.estPayante)
            {
                if (row.statutPaiement == global::Tools.Enum.StatutPaiementEnum_Extension.ToValue(global::Tools.Enum.StatutPaiementEnum.ATTENTE) || row.statutPaiement == global::Tools.Enum.StatutPaiementEnum_Extension.ToValue(global::Tools.Enum.StatutPaiementEnum.REMBOURSE))
                {
                    if (!row.autoriseCombattre)
                        return 4;
                }
            }

            if (row.etat == 5)
                return 1;

            if (row.observation != 0)
                return 2;

            if (row.etat == 4)
                return 0;

            if (row.etat == 6)
                return 3;

            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
