/*
 * Holds a Judoka with a remaining TimeSpan and an integer, with no logic, validation or defaults.
 */
using System;
using KernelImpl.Noyau.Participants;

namespace AppCommissaire.noyau
{
    public class TempsRecuperation
    {
        #region Propriétés
        public Judoka Judoka { get; set; }
        public TimeSpan TempsRestant { get; set; }
        public int TpsRecuperation { get; set; }
        #endregion
    }
}
