/*
 * A WPF label that shows the given text and colours its foreground by whether its Combat has a
 * winner: one fixed opaque colour while vainqueur has no value, another once it has one. The
 * constructor stores the Combat and calls UpdateCombat, which callers can call again later to swap
 * in a newer Combat and recolour the label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using System.Timers;

using Telerik.Windows.Controls;
using Label = System.Windows.Controls.Label;
using AppGestion.noyau.model;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage.Poule
{
    public class CombatLabel : Label
    {
        public Combat Combat { get { return _combat; } }

        

        private Combat _combat = null;

        public CombatLabel(string content, Combat combat)
            : base()
        {
            this.Content = content;
            _combat = combat;
            UpdateCombat(_combat);
            
        }

        /// <summary>
        /// combat must not be null, because its vainqueur is read right after it is stored.
        /// </summary>
        public void UpdateCombat(noyau.model.Combat combat)
        {
            _combat = combat;

              // On applique la couleur suivant le vainqueur
           System.Windows.Media.SolidColorBrush brush = new SolidColorBrush();
           brush.Color = System.Windows.Media.Color.FromArgb(255, 221, 221, 221);

           // Only HasValue counts here; which competitor won does not change the colour.
           if (combat.vainqueur.HasValue)
           {              
                    // Each channel is parsed from a hexadecimal string, and FromRgb then builds a
                    // fully opaque colour from the three bytes.
                    byte r = byte.Parse("33", System.Globalization.NumberStyles.AllowHexSpecifier); 
                    byte g = byte.Parse("FE", System.Globalization.NumberStyles.AllowHexSpecifier); 
                    byte b = byte.Parse("98", System.Globalization.NumberStyles.AllowHexSpecifier); 

                brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromRgb(r, g, b);
           }

           this.Foreground = brush;
        }
    }
}
