using System.Threading;

namespace Tools.Outils
{
    /// <summary>
    /// Compteur borné par un maximum : l'incrément attend que le compteur soit sous le maximum,
    /// le décrément attend qu'il soit au-dessus de 0 (limite le nombre de tâches simultanées)
    /// </summary>
    public class BlockingCounter
    {
        private readonly int _max;
        private int _compteur;
        private readonly object _verrou = new object();

        public BlockingCounter(int max)
        {
            _max = max;
        }

        /// <summary>
        /// Incrémente ; délai en ms (-1 : sans fin). Faux si le délai a expiré
        /// </summary>
        public bool WaitableIncrement(int delai)
        {
            return Change(1, delai);
        }

        /// <summary>
        /// Décrémente ; délai en ms (-1 : sans fin). Faux si le délai a expiré
        /// </summary>
        public bool WaitableDecrement(int delai)
        {
            return Change(-1, delai);
        }

        private bool Change(int pas, int delai)
        {
            lock (_verrou)
            {
                while (pas > 0 ? _compteur >= _max : _compteur <= 0)
                {
                    if (!Monitor.Wait(_verrou, delai))
                    {
                        return false;
                    }
                }
                _compteur += pas;
                Monitor.PulseAll(_verrou);
                return true;
            }
        }
    }
}
