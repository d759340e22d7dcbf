/*
 * Picks a red, orange or green-yellow brush for a multi-binding from a vue_epreuve_phase in the
 * first value, by the share of its fights not counted in nbcombat plus nbcombatRep.
 */
using System;
using System.Windows.Data;
using AppGestion.Controles;
using System.Windows.Media;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Tools.Converter
{
    public class ColorCombatConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            vue_epreuve_phase v = value[0] as vue_epreuve_phase;
            // Any other first value leaves the target unchanged through Binding.DoNothing.
            if (v == null)
                return Binding.DoNothing;
            float percent = 0;

            if (v.nbcombattotal == 0 && v.nbcombat == 0)
            {
                return new SolidColorBrush(Colors.Red);
            }

            // The float casts stop this from being integer division; for example total 10,
            // nbcombat 3 and nbcombatRep 2 give (10 - 5) / 10 * 100 = 50, which is orange.
            percent = ((v.nbcombattotal - ((float)v.nbcombat + (float)v.nbcombatRep)) / v.nbcombattotal) * 100;

            if (percent < 20)
                return new SolidColorBrush(Colors.Red);
            if (percent < 80)
                return new SolidColorBrush(Colors.Orange);

            return new SolidColorBrush(Colors.GreenYellow);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
