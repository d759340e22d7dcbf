/*
 * Single-value form of the fight-progress colouring: red, orange or green-yellow by the share of a
 * vue_epreuve_phase's fights not counted in nbcombat plus nbcombatRep.
 */
using System;
using System.Windows.Data;
using AppGestion.Controles;
using System.Windows.Media;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Tools.Converter
{
    public class IsTableauConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a vue_epreuve_phase, since its fields are read directly.
            vue_epreuve_phase v = value as vue_epreuve_phase;
            float percent = 0;

            if (v.nbcombattotal == 0 && v.nbcombat == 0)
            {
                return new SolidColorBrush(Colors.Red);
            }

            // For example, total 20, nbcombat 2 and nbcombatRep 0 give 90, which is at or above
            // 80, so green-yellow.
            percent = ((v.nbcombattotal - ((float)v.nbcombat + (float)v.nbcombatRep)) / v.nbcombattotal) * 100;

            if (percent < 20)
                return new SolidColorBrush(Colors.Red);
            if (percent < 80)
                return new SolidColorBrush(Colors.Orange);

            return new SolidColorBrush(Colors.GreenYellow);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
