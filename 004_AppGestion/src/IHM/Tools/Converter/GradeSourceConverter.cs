/*
 * Gives the list of grades a selector may offer for the current ceinture value, taken from the
 * shared Grades list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class GradeSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int, or the cast throws.
            int ceinture = (int)value;
            // From Grade1D_ID upward the list holds only that grade, and that entry is null when
            // no grade has the id. Below it, every grade under Grade1D_ID is offered, sorted by
            // ordre.
            if (ceinture >= OutilsTools.Grade1D_ID)
            {
                IList<Ceintures> ceintures = new List<Ceintures> { DialogControleur.DC.Grades.FirstOrDefault(o => o.id == ceinture) };
                return ceintures;
            }
            return DialogControleur.DC.Grades.Where(o => o.id < OutilsTools.Grade1D_ID).OrderBy(o => o.ordre).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
