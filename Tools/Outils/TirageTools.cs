using System;

namespace Tools.Outils
{
    /// <summary>
    /// Tirages au sort
    /// </summary>
    public static class TirageTools
    {
        /// <summary>
        /// Valeur aléatoire entre min et min + max - 1
        /// </summary>
        public static int GetRandom(int max, int min = 0)
        {
            return Random.Shared.Next(max) + min;
        }
    }
}
