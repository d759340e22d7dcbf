/*
 * Gives a participant's serie label, "TS" plus the number, only in a phase whose precedent is 0.
 * The participant is the first value and the phase the second. In a team competition the serie is
 * read from the first judoka in the shared vjudokas list whose equipe equals participant.judoka,
 * found under a TimedLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class SerieConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Phase _p = value[1] as Phase;
            Participant participant = value[0] as Participant;
            string _result = "";
            if (participant == null || participant.judoka <= 0)
            {
                return _result;
            }
            vue_judoka _j = participant.Judoka1;
            if (DialogControleur.DC.competition.IsEquipe())
            {
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    _j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == participant.judoka);
                }
            }
            // A missing phase or judoka gives an empty string.
            if (_p == null || _j == null)
            {
                return "";
            }
            if (_p.precedent == 0)
            {
                // A serie of 2 gives "TS2"; a serie of 0 gives nothing.
                _result += _j.serie != 0 ? "TS" + _j.serie.ToString() : "";
            }
            return _result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
