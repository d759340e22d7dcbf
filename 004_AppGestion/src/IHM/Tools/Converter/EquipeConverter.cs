/*
 * Maps a team id to the team label taken from the first judoka in the shared judoka list whose
 * equipe equals that id.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class EquipeConverter : IValueConverter
    {
        //affiche le nom de l'equipe
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int equipeId = (int)value;
            vue_judoka vj = null;
            // The lookup runs under a timed lock on the list's SyncRoot; when no judoka belongs to
            // the team, two spaces are returned instead.
            using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
            {
                vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == equipeId);
            }
            return vj==null?"  ": vj.lib_equipe;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
