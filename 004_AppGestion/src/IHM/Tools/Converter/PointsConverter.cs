/*
 * Shows a qualifier's cumulative points as text for a binding. Outside the JJB discipline a
 * qualifier whose selectable flag is false shows "0". Under JJB the participant's cumulPoints is
 * shown whatever that flag is. A null value gives an empty string, and converting back is not
 * supported.
 */
using AppGestion.Controles;
using AppGestion.noyau.Struct;
using System;
using System.Globalization;
using System.Windows.Data;
using Tools.Enum;
using static AppGestion.Controles.DialogControleur;

namespace AppGestion.IHM.Tools.Converter
{
    public class PointsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Any non-null value that is not a QualifieStruct makes this cast throw.
                QualifieStruct qualifie = (QualifieStruct)value;
                // The discipline is compared as a string against the enum's ToString2 form, read
                // from the shared DC.competition at each conversion.
                if (DC.competition.discipline != CompetitionDisciplineEnum.JJB.ToString2())
                {
                    // En Jujitsu c'est les victoires qui comptent pour le classement
                    if (qualifie.selectable == false) return "0"; else return qualifie.participant.cumulPoints.ToString();
                }
                else
                {
                    return qualifie.participant.cumulPoints.ToString();
                }
            }
            else return "";
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
