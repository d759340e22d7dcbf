/*
 * Maps a judoka id to the name of the event the judoka is registered in. It finds the first
 * registration in EJS whose judoka field matches, then the event with that registration's epreuve
 * id. It returns "Non Inscrit" when either lookup finds nothing.
 */
using AppPesee.Controles;
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class GroupingConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType, object parameter, CultureInfo culture)
        {

            int judokaid = (int)value;
            var ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == judokaid);
            if (ej == null)
                return "Non Inscrit";
            var epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == ej.epreuve);
            if (epreuve != null)
                return epreuve.nom;

            return "Non Inscrit";
        }

        public object ConvertBack(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
