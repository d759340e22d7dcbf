using AppGestion.noyau.model;
using System;
using System.Windows;

namespace AppGestion.IHM.Tools.Animation
{
    /// <summary>
    /// Mise en page de l'animation des inscrits : les cases remplissent la fenêtre de l'animation
    /// en une grille presque carrée.
    /// </summary>
    public static class AnimationTools
    {
        /// <summary>
        /// Nombre de lignes de la grille (racine carrée arrondie au-dessus, 1 au moins).
        /// </summary>
        public static int GetNbColumns(int count)
        {
            return Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
        }

        public static double GetHeight(Window win, int count)
        {
            return win.ActualHeight / GetNbColumns(count);
        }

        public static double GetWidth(Window win, int count)
        {
            int lignes = GetNbColumns(count);
            return win.ActualWidth / Math.Max(1, (count + lignes - 1) / lignes);
        }

        /// <summary>
        /// Tête de série du judoka : "TS3" pour la série 3, vide sans série ou sans judoka.
        /// </summary>
        public static string GetTextSerie(vue_judoka judoka)
        {
            return judoka != null && judoka.serie > 0 ? "TS" + judoka.serie.ToString() : "";
        }
    }
}
