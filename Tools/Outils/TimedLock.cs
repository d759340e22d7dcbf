using System;
using System.Threading;

namespace Tools.Outils
{
    /// <summary>
    /// Verrou (Monitor) pris avec un délai maximal, relâché à la sortie du using :
    /// using (TimedLock.Lock(liste.SyncRoot)) { ... }
    /// </summary>
    public readonly struct TimedLock : IDisposable
    {
        /// <summary>
        /// Délai par défaut avant d'abandonner la prise du verrou
        /// </summary>
        public static readonly TimeSpan DelaiDefaut = TimeSpan.FromSeconds(10);

        private readonly object _cible;

        private TimedLock(object cible)
        {
            _cible = cible;
        }

        public static TimedLock Lock(object cible)
        {
            return Lock(cible, DelaiDefaut);
        }

        /// <summary>
        /// Prend le verrou ; TimeoutException si un autre thread le garde au-delà du délai
        /// </summary>
        public static TimedLock Lock(object cible, TimeSpan delai)
        {
            if (!Monitor.TryEnter(cible, delai))
            {
                throw new TimeoutException("Verrou non obtenu dans le délai de " + delai.TotalSeconds + " s");
            }
            return new TimedLock(cible);
        }

        public void Dispose()
        {
            Monitor.Exit(_cible);
        }
    }
}
