/*
 * Turns a belt id into the grades a grade selector may offer. An id at or above Grade1D_ID yields
 * a one-item list holding only that grade. Any lower id yields every grade below Grade1D_ID,
 * sorted by their ordre field. ConvertBack returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using AppPesee.Controles;

namespace AppPesee.Tools.Converter
{
    public class GradeSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int ceinture = (int)value;
            if (ceinture >= global::Tools.Outils.OutilsTools.Grade1D_ID)
            {
                // If no grade has this id, the list holds a single null entry.
                IList<KernelImpl.Noyau.Categories.Ceintures> returnlist = new List<KernelImpl.Noyau.Categories.Ceintures>()
                {
                    DialogControleur.DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == ceinture)
                };
                return returnlist;
            }
            else
                return DialogControleur.DC.ServerData.Categories.Grades.Where(o => o.id < global::Tools.Outils.OutilsTools.Grade1D_ID).OrderBy(o => o.ordre).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
