/*
 * Turns an Epreuve id bound in the view into that Epreuve's name for display, looking it up in the
 * organisation data held by DialogControleur.DC; ConvertBack just returns an empty string.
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
    public class CatePoidsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value must be non-null and its text must be an integer, or the parse throws;
            // nothing here catches it.
            int idcatePoids = int.Parse(value.ToString());
            Epreuve catePoids = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == idcatePoids);
            if (catePoids != null) {
                return catePoids.nom;
            } else return "Nouveau combat";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
