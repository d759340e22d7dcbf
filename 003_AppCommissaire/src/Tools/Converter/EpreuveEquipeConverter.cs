/*
 * Returns the libelle of the team Epreuve whose id matches the bound value, or "Nouveau combat"
 * when none matches, searching EpreuveEquipes in the organisation data; conversion is one-way.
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
    public class EpreuveEquipeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value's text must parse as an integer; a null value or non-numeric text throws
            // and is not caught.
            int idepreuve = int.Parse(value.ToString());
            Epreuve_Equipe epreuve = DialogControleur.DC.ServerData.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == idepreuve);
            if (epreuve != null) {
                return epreuve.libelle;
            } else return "Nouveau combat";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
