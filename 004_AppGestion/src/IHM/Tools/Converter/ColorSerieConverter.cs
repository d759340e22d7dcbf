/*
 * Colours a participant's cell in a multi-binding, with the participant first and the phase
 * second. The default WhiteSmoke brush changes to a custom colour only in a phase whose precedent
 * is 0, and only when the judoka's serie is nonzero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class ColorSerieConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Phase p = value[1] as Phase;
            Participant participant = value[0] as Participant;
            Brush b = new SolidColorBrush(Colors.WhiteSmoke);

            // A missing participant or phase, or any phase with a nonzero precedent, keeps the
            // default brush.
            if ((participant == null) || (p == null) || (p.precedent != 0))
            {
                return b;
            }
            vue_judoka j = participant.Judoka1;
            // In a team competition the judoka is instead the first entry of the shared vjudokas
            // list whose equipe equals participant.judoka, read under a TimedLock on the list's
            // SyncRoot.
            if (DialogControleur.DC.competition.IsEquipe())
            {
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == participant.judoka);
                }
            }
            if (j != null && j.serie != 0)
            {
                b = new SolidColorBrush(Color.FromArgb((byte)(255), (byte)(255), (byte)(235), (byte)(74)));
            }
            return b;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
