/*
 * Ranks a fight's phase from the start of its phase_name. Numbered rounds give 7 down to 1, a name
 * starting with R gives 0, P.1 to P.8 give -1 to -8, and anything else gives "-9".
 */
using System;
using System.Windows.Data;
using AppGestion.noyau.model;
using AppGestion.Controles;

namespace AppGestion.IHM.Tools.Converter
{
    public class PhaseNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            vue_combat vc = (value as vue_combat);

            string s = vc.phase_name;
            // All three substrings are taken before any test, each cut to the length of the
            // name so a short name is still matched on its first characters.
            string s1 = s.Substring(0, Math.Min(1, s.Length));
            string s2 = s.Substring(0, Math.Min(2, s.Length));
            string s3 = s.Substring(0, Math.Min(3, s.Length));
            // The two-character tests come first so that "16" is not caught by the one-character
            // "1" test. A name starting with "1" but not "16" gives 1.
            if (s2 == "64") return 7;
            if (s2 == "32") return 6;
            if (s2 == "16") return 5;
            if (s1 == "8") return 4;
            if (s1 == "4") return 3;
            if (s1 == "2") return 2;
            if (s1 == "1") return 1;
            if (s1 == "R") return 0;
            if (s3 == "P.1") return -1;
            if (s3 == "P.2") return -2;
            if (s3 == "P.3") return -3;
            if (s3 == "P.4") return -4;
            if (s3 == "P.5") return -5;
            if (s3 == "P.6") return -6;
            if (s3 == "P.7") return -7;
            if (s3 == "P.8") return -8;
            // The fallback is returned as the string "-9", while every other result is an int.
            return "-9";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
