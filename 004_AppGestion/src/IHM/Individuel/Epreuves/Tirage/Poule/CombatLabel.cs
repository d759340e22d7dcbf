/*
 * Shows a fight's text in a WPF label and colours it by whether that fight has a winner; the
 * constructor sets the text and then applies the same colour rule that UpdateCombat reapplies
 * whenever a new fight is swapped in.
 */
using System.Windows.Controls;
using System.Windows.Media;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage.Poule
{
   public class CombatLabel : Label
   {
      public Combat Combat => _combat;
      private Combat _combat = null;

      public CombatLabel(string content,Combat combat)
      {
         Content = content;
         _combat = combat;
         UpdateCombat(_combat);
      }

      /// <summary>
      /// Throws if combat is null, since vainqueur is read unchecked.
      /// </summary>
      public void UpdateCombat(Combat combat)
      {
         _combat = combat;
         // Light grey unless a winner is recorded.
         SolidColorBrush color = new SolidColorBrush() { Color = Color.FromArgb(255, 221, 221, 221) };
         if(combat.vainqueur != null)
         {
            // Hex strings become byte channels; FromRgb gives full opacity.
            byte r = byte.Parse("33", System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse("98", System.Globalization.NumberStyles.HexNumber);
            color = new SolidColorBrush() { Color = Color.FromRgb(r, g, b) };
         }
         Foreground = color;
      }
   }
}
