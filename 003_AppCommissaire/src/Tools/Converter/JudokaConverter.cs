/*
 * Returns the surname then the first name of the Judoka whose id equals the bound value, or "En
 * Attente" when none matches, searching the participants data.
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
    public class JudokaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A value that is not an int becomes null through the as-cast rather than throwing.
            int? idjudoka = value as int?;
            Judoka judoka = null;
            // The lock on the collection's SyncRoot, taken through TimedLock, covers only the
            // search.
            using (TimedLock.Lock((DialogControleur.DC.ServerData.Participants.Judokas as ICollection).SyncRoot))
            {
                judoka = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == idjudoka);
            }
            if (judoka != null) {
                // With nom "X" and prenom "Y" the text is "X Y", joined by one space.
                return judoka.nom + " " + judoka.prenom;
            } else return "En Attente";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
