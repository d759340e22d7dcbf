/*
 * Produces the recovery time still owed before a bout, as text such as "2mn. 50s. ". The bound id
 * names a Rencontre in team competitions and a Combat otherwise. The converter finds the two
 * Participants, takes the later of their last bout times, and compares it with the last bout time
 * kept by the timing manager. Each lookup runs while the matching collection's SyncRoot is held
 * through TimedLock.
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
using KernelImpl.Noyau.Deroulement;
using Tools.Outils;

namespace AppCommissaire.Tools.Converter
{
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                // Any failure, including a value that is not a boxed int, is caught at the end and
                // gives an empty string.
                int id = (int)value;
                if (value != null) {
                    Participant p1 = null;
                    Participant p2 = null;
                    Rencontre rencontre = null;
                    Combat combat = null;
                    using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Combats as ICollection).SyncRoot))
                    {
                        combat = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == id);
                    }
                    // In team mode the id is a Rencontre id, so the Combat found above by that id
                    // is replaced by the Rencontre's combat, and the judokas come from the
                    // Rencontre.
                    if (DialogControleur.DC.ServerData.competition.IsEquipe())
                    {
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Rencontres as ICollection).SyncRoot))
                        {
                            rencontre = DialogControleur.DC.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.id == id);
                        }
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Combats as ICollection).SyncRoot))
                        {
                            combat = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == rencontre.combat);
                        }
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Participants as ICollection).SyncRoot))
                        {
                            p1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == rencontre.judoka1);
                            p2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == rencontre.judoka2);
                        }
                    }
                    else {
                        using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Participants as ICollection).SyncRoot))
                        {
                            p1 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant1);
                            p2 = DialogControleur.DC.ServerData.Deroulement.Participants.FirstOrDefault(o => o.judoka == combat.participant2);
                        }
                    }
                    // If either participant is missing, the result is an empty string.
                    if (p1 != null && p2 != null)
                    {
                        // With no Combat the recovery time counts as 0.
                        Int32 tmpsrecup = combat == null ? 0 : combat.tempsRecuperation;
                        DateTime dmcb = p1.dernierCombat < p2.dernierCombat ? p2.dernierCombat : p1.dernierCombat;
                        // Only the time of day of the last bout is used, so dates play no part.
                        TimeSpan span = DialogControleur.DC.GestionCombat.GestionTemps.TimeLastCombat - dmcb.TimeOfDay;
                        // Example: tmpsrecup 300 and a span of 130 s leave 170 s, shown as "2mn.
                        // 50s. "; seconds are truncated, and a last bout time of DateTime.MinValue
                        // gives "0s.".
                        if(span.TotalSeconds < tmpsrecup && dmcb != DateTime.MinValue)return ((tmpsrecup - (int)span.TotalSeconds) / 60).ToString() + "mn. " + ((tmpsrecup - (int)span.TotalSeconds) % 60) + "s. ";
                        else return "0s.";
                    }
                }
                return "";
            }catch{}
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
