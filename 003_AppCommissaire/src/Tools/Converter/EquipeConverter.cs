/*
 * Returns the libelle of the team whose id equals the bound value, or "En Attente" when no team is
 * found, reading the participants data on DialogControleur.DC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
using KernelImpl.Noyau.Participants;
using Tools.Outils;

namespace AppCommissaire.Tools.Converter
{
    public class EquipeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The as-cast gives null instead of throwing when the value is not an int.
            int? idequipe = value as int?;
            Equipe equipe = null;
            // The SyncRoot lock taken through TimedLock is held only for the search and is
            // released before the result is read.
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Equipes as ICollection).SyncRoot))
            {
                equipe = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == idequipe);
            }
            if (equipe != null) {
                return equipe.libelle;
            } else return "En Attente";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
