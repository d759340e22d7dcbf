/*
 * Returns 0 or 1 from the competition's two colour names, ignoring the bound value.
 */
using System;
using System.Windows.Data;
using AppGestion.noyau.model;
using AppGestion.Controles;

namespace AppGestion.IHM.Tools.Converter
{
    public class ForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Competition _competition = DialogControleur.DC.competition;
            // The result is 0 exactly when couleur1 is Rouge or Bleu and couleur2 is one of the
            // other two listed colours. With couleur1 Blanc, or any unlisted pair such as
            // Rouge/Rouge, the result is 1.
            if (_competition.couleur1 == "Rouge" && _competition.couleur2 == "Blanc")
                return 0;
            if (_competition.couleur1 == "Bleu" && _competition.couleur2 == "Blanc")
                return 0;
            if (_competition.couleur1 == "Blanc" && _competition.couleur2 == "Bleu")
                return 1;
            if (_competition.couleur1 == "Blanc" && _competition.couleur2 == "Rouge")
                return 1;
            if (_competition.couleur1 == "Bleu" && _competition.couleur2 == "Rouge")
                return 0;
            if (_competition.couleur1 == "Rouge" && _competition.couleur2 == "Bleu")
                return 0;
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns an empty string whatever it receives.
            return "";
        }
    }
}
