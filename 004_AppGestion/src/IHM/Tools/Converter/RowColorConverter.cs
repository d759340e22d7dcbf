/*
 * Maps a judoka to a row style code from its payment and state fields, with -1 meaning no special
 * style and also used for a non-judoka value.
 */
using AppGestion.noyau.model;
using System;
using System.Windows.Data;
using Tools.Enum;

namespace AppGestion.IHM.Tools.Converter
{
    public class RowColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            vue_judoka v = value as vue_judoka;

            if (v == null)
            {
                return -1;
            }
            else
            {
                // Code 4 is checked first. It marks a paying judoka whose payment is waiting or
                // refunded and who is not allowed to fight, and it wins over every state below.
                if (v.estPayante)
                {
                    if ((v.statutPaiement == StatutPaiementEnum_Extension.ToValue(StatutPaiementEnum.ATTENTE) ||
                        v.statutPaiement == StatutPaiementEnum_Extension.ToValue(StatutPaiementEnum.REMBOURSE)) &&
                        !v.autoriseCombattre)
                    {
                        return 4;
                    }
                }

                if (v.etat == (int)EtatJudokaEnum.ABANDON)
                    return 1;

                // The tests run in a fixed order, so a non-PRESENT observation gives 2 even for a
                // judoka whose etat is HORSCOMPETITION or FORFAIT.
                if (v.observation != (int)RaisonNonPresentEnum.PRESENT)
                    return 2;

                if (v.etat == (int)EtatJudokaEnum.HORSCOMPETITION)
                    return 0;

                if (v.etat == (int)EtatJudokaEnum.FORFAIT)
                    return 3;

                return -1;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
