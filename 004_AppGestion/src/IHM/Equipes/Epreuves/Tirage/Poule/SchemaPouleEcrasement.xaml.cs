/*
 * Displays the given text for a Combat and colours that text by whether the combat has a winner:
 * light grey while vainqueur has no value, the colour built from the parsed hex bytes once it has
 * one. The constructor applies the colour at once, and UpdateCombat can be called later to swap
 * the combat and refresh it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tools;
using System.Windows.Media.Converters;
using AppGestion.IHM.Equipes.Epreuves.Tirage.Poule;
using AppGestion.noyau.model;


namespace AppGestion.IHM.Equipes.Epreuves.Tirage.Poule
{
    public class CombatLabel : Label
    {
        public Combat Combat
        {
            get { return _combat; }
        }

        private Combat _combat = null;
        public CombatLabel(string content, Combat combat)
        {
            Content = content;
            _combat = combat;
            // Sets the initial colour so the label is right before any later update.
            UpdateCombat(_combat);
        }

        public void UpdateCombat(Combat combat)
        {
            _combat = combat;
            SolidColorBrush couleurPerdant = new SolidColorBrush() { Color = Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD) };
            // combat must not be null, since vainqueur is read directly; an empty vainqueur keeps
            // the grey brush.
            if (combat.vainqueur.HasValue == true)
            {
                // Each two-character string is parsed as hexadecimal, so "FE" gives 254.
                Byte r = Byte.Parse("33", System.Globalization.NumberStyles.HexNumber);
                Byte g = Byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
                Byte b = Byte.Parse("98", System.Globalization.NumberStyles.HexNumber);
                couleurPerdant = new SolidColorBrush() { Color = Color.FromRgb(r, g, b) };
            }
            Foreground = couleurPerdant;
        }

    }

}
