/*
 * Turns a team id (first value) and a team collection (second value) into that team's position in
 * the collection, for a selector. ConvertBack returns the selected team's id together with the
 * team itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Tools.Converter
{
    public class EquipeSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int? idequipe = value[0] as int?;
            if (!idequipe.HasValue)
            {
                return -1;
            }
            ObservableCollection<Equipe> equipes = value[1] as ObservableCollection<Equipe>;
            if (equipes == null)
            {
                return -1;
            }
            // When no id matches, this becomes IndexOf(null), which gives -1 unless the collection
            // holds a null entry.
            return equipes.IndexOf(equipes.FirstOrDefault(o => o.id == idequipe));

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[] { (value as Equipe).id, value };
        }
    }
}
