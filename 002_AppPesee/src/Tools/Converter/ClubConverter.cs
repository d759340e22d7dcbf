/*
 * One-way converter that turns a club id string into the club name from
 * DialogControleur.DC.ServerData.Structures.Clubs. An unknown id gives an empty string, and
 * ConvertBack returns an empty string.
 */
using System;
using System.Linq;
using AppPesee.Controles;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class ClubConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value casts to a null string; it matches a club only if that club's id is
            // also null.
            string clubid = (string)value;
            var clubprob = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == clubid);
            if (clubprob != null)
            {
                return clubprob.nom;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
