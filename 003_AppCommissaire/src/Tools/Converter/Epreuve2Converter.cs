/*
 * Looks up an Epreuve by the id bound in the view and returns its name with a trailing space, or
 * "Nouveau combat" when no Epreuve has that id.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Environment = System.Environment;
using Binding = System.Windows.Data.Binding;
using log4net;
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using KernelImpl.Noyau.Organisation;

namespace AppCommissaire.Tools.Converter
{
    public class Epreuve2Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value's text must parse as an integer; a null value or non-numeric text throws
            // from here.
            int idepreuve = int.Parse(value.ToString());
            Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == idepreuve);
            if (epreuve != null) {
                string retour = "";
                // For a name "A" the result is "A ".
                retour += epreuve.nom + " ";
                return retour;
            } else return "Nouveau combat";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
