/*
 * One-way converter from an event id to a label made of the event name and the name of its
 * competition, both looked up in ServerData.Organisation. An unknown event gives an empty string.
 */
using System;
using System.Linq;
using AppPesee.Controles;
using System.Windows.Data;

namespace AppPesee.Tools.Converter
{
    public class EpreuvesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            var Ep = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == val);
            if (Ep != null)
            {
                var Comp = DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault(o => o.id == Ep.competition);
                // The label is the event name, a space, then the competition name: an event named
                // "Seniors" in a competition named "Open" gives "Seniors Open".
                return Ep.nom + " " + Comp.nom;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
