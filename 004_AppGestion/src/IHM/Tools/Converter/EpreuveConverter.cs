using System;
using System.Linq;
using System.Windows.Data;
using AppGestion.noyau.model;
using AppGestion.Controles;

namespace AppGestion.IHM.Tools.Converter
{
    /// <summary>
    /// Regroupe les combats d'un tapis par épreuve : l'id d'épreuve du groupe devient le nom de l'épreuve
    /// (l'id lui-même quand l'épreuve n'est pas dans la liste).
    /// </summary>
    public class EpreuveConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            vue_epreuve epreuve = value == null ? null : DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == (int)value);
            return epreuve != null ? epreuve.nom : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
