/*
 * Turns a combat id into a phase suffix for display, such as " - Finale", " - 1/4", " - Barrage
 * 3", " - Bronze" or " - Repêchage". It looks the combat up in DialogControleur.DC.ServerData. It
 * returns an empty string when no combat matches or the combat has no feuille.
 */
using AppCommissaire.Controles;
using KernelImpl.Noyau.Deroulement;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Tools.Outils;

namespace AppCommissaire.Tools.Converter
{
    public class CombatPhaseLibelleConverter : IValueConverter
    {
        private string getPhase(Combat combat)
        {
            var phase = string.Empty;

            var feuille = DialogControleur.DC.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.combat == combat.id);
            if (feuille != null)
            {
                // This computes 2^(niveau-1): niveau 1 gives 1 (Finale), 2 gives 2, 3 gives 4, and
                // 5 gives 16 (" - 1/16"). When niveau is 0 or less, the fractional result casts to
                // 0, so the reference-based branches below apply.
                var i = (int)Math.Pow(2, combat.niveau - 1);
                if (i == 1)
                {
                    phase = " - Finale";
                }
                else if (i == 2)
                {
                    phase = " - 1/2";
                }
                else if (i == 4)
                {
                    phase = " - 1/4";
                }
                else if (i > 0)
                {
                    phase = " - 1/" + i;
                }
                else if (combat.reference.StartsWith("3") || combat.reference.StartsWith("5") || combat.reference.StartsWith("7"))
                {
                    phase = " - Barrage " + combat.reference.SubString(0, 1);
                }
                else
                {
                    phase = combat.reference == "2.1.1" || combat.reference == "2.1.2" ? " - Bronze" : " - Repêchage";
                }
            }
            return phase;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must render as an integer; int.Parse throws otherwise. ConvertBack
            // returns an empty string.
            var idcombat = int.Parse(value.ToString());
            var combat = DialogControleur.DC.ServerData.Deroulement.Combats.FirstOrDefault(o => o.id == idcombat);
            if (combat != null)
            {
                return getPhase(combat);
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
