/*
 * Maps a club id to the short name of its ligue, through the shared Clubs and Ligues lists.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Linq;
using System.Windows.Data;

namespace AppGestion.IHM.Tools.Converter
{
    public class LigueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string idclub = (value as string);
            // A non-string value skips the lookup.
            if (!string.IsNullOrEmpty(idclub))
            {
                Club _c = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == idclub);
                if (_c != null)
                {
                    Ligue _l = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == _c.ligue);
                    if (_l != null)
                    {
                        return _l.nomCourt;
                    }
                }
            }
            // When the club or ligue is not found, the input itself is shown as text, or an empty
            // string for null.
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
