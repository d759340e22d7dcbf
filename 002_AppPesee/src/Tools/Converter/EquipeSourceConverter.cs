/*
 * Multi-binding converter between a team id and that team's position in a bound team collection.
 * Convert expects the id first and the collection second, and returns -1 when either is missing or
 * of another type. ConvertBack yields the selected team's id followed by the team itself.
 */
using KernelImpl.Noyau.Participants;
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class EquipeSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            Int32? idequipe = value[0] as int?;
            if (idequipe == null) { return -1; }
            var equipes = value[1] as System.Collections.ObjectModel.ObservableCollection<Equipe>;
            if (equipes == null) { return -1; }
            // When no team has this id, équipe is null and IndexOf normally gives -1.
            var équipe = equipes.FirstOrDefault(o => o.id == idequipe);

            return equipes.IndexOf(équipe);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {

            object[] values =
            {
                (value as KernelImpl.Noyau.Participants.Equipe).id,
                value
            };
            return values;
        }

    }
}
