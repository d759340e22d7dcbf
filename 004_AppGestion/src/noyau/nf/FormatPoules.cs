/*
 * Splits a number of judokas into pools of two sizes: nbpouComplet pools of tailleComplet judokas,
 * plus nbpouIncomplet pools holding one fewer. CalculeTaillePoules sets the four fields from a
 * pool count, and CalculeNbPoules derives the pool count from a target size. The static factories
 * start from either a pool count or a desired pool size. Totals and qualifier counts are computed
 * from the four fields.
 */
using AppGestion.Controles;

namespace AppGestion.noyau.nf
{
    public class FormatPoules
    {
        /// <summary>
        /// Whenever incomplete pools exist, _taillen1 equals _taillen minus 1. Otherwise both
        /// incomplete fields are 0.
        /// </summary>
        private int _nbpoulen = 0;
        private int _nbpoulen1 = 0;
        private int _taillen = 0;
        private int _taillen1 = 0;

        public int nbpoules
        {
            get
            {
                return _nbpoulen + _nbpoulen1;
            }
        }

        public int nbpouComplet
        {
            get
            {
                return _nbpoulen;
            }
        }

        public int nbpouIncomplet
        {
            get
            {
                return _nbpoulen1;
            }
        }

        public int tailleComplet
        {
            get
            {
                return _taillen;
            }
        }

        public int taillenIncomplet
        {
            get
            {
                return _taillen1;
            }
        }

        public int nbjudoka
        {
            get
            {
                return _nbpoulen * _taillen + _taillen1 * _nbpoulen1;
            }
        }

        /// <summary>
        /// For example, 10 judokas with a size of 4 leave a remainder, so 3 pools are used.
        /// CalculeTaillePoules(10, 3) then gives one pool of 4 and two pools of 3. A size of 1 or
        /// less resets every field to 0.
        /// </summary>
        public void CalculeNbPoules(int nbj, int taillepoule)
        {
            if (taillepoule > 1)
            {
                if ((nbj % taillepoule) != 0)
                {
                    int Nbpoules = (nbj / taillepoule) + 1;
                    CalculeTaillePoules(nbj, Nbpoules);
                }
                else
                {
                    _nbpoulen = nbj / taillepoule;
                    _taillen = taillepoule;
                    _nbpoulen1 = 0;
                    _taillen1 = 0;
                }
            }
            else
            {
                _nbpoulen = 0;
                _taillen = 0;
                _nbpoulen1 = 0;
                _taillen1 = 0;
            }
        }

        /// <summary>
        /// A pool count of 0 throws DivideByZeroException.
        /// </summary>
        public void CalculeTaillePoules(int nbj, int nbp)
        {
            int n = nbj % nbp;

            if (n == 0)
            {
                _nbpoulen = nbp;
                _taillen = (int)(nbj / nbp);
                _nbpoulen1 = 0;
                _taillen1 = 0;
            }
            else
            {
                // The remainder becomes the number of larger pools. For 10 judokas in 4 pools this
                // gives 2 pools of 3 and 2 pools of 2.
                _nbpoulen = nbj % nbp;
                _taillen = (int)(nbj / nbp) + 1;
                _nbpoulen1 = nbp - _nbpoulen;
                _taillen1 = _taillen - 1;
            }
            return;
        }

        /// <summary>
        /// Takes max from each complete pool and min from each incomplete pool, capped at the
        /// total. With 4+3+3 judokas and min 1, max 2, the result is 2+1*2 = 4.
        /// </summary>
        public int GetNbQualifie(int min, int max)
        {
            int nbqualifie = min * nbpouIncomplet + nbpouComplet * max;
            if (nbqualifie > nbjudoka)
            {
                nbqualifie = nbjudoka;
            }
            return nbqualifie;
        }

        public static FormatPoules GetFormatByPoule(int nbJudokas, int nbPoules)
        {
            FormatPoules fmp = new FormatPoules();
            try
            {
                fmp.CalculeTaillePoules(nbJudokas, nbPoules);
            }
            catch
            {
                // Any exception, such as a pool count of 0, makes this return null.
                return null;
            }
            return fmp;
        }

        /// <summary>
        /// Tries pool counts from 1 upward while complete pools hold at least 3, or there is a
        /// single pool of 2, and remembers the last count accepted by the two tests below. When
        /// nbJudokaParPoule is 1000, the first accepted count ends the loop. For two or more
        /// judokas this is always one pool, because a single pool has no incomplete pools.
        /// </summary>
        public static FormatPoules GetFormatByJudoka(int nbJudokas, int nbJudokaParPoule)
        {
            FormatPoules fmp = new FormatPoules();

            int nbPoulesMin = -1;
            int nbPoules = 1;

            fmp.CalculeTaillePoules(nbJudokas, nbPoules);

            while ((fmp.tailleComplet >= 3) ||
                   (fmp.tailleComplet == 2 && fmp.nbpouComplet == 1))
            {
                fmp.CalculeTaillePoules(nbJudokas, nbPoules);

                bool okToValid = true;
                // Unless the value is 1000, a count is accepted only if one of its two pool sizes
                // equals nbJudokaParPoule.
                okToValid = (okToValid && nbJudokaParPoule == 1000) || (fmp.tailleComplet == nbJudokaParPoule || fmp.taillenIncomplet == nbJudokaParPoule);
                // A count with no incomplete pools passes. Otherwise, incomplete pools of 1 are
                // always rejected, and incomplete pools of 2 are rejected once an earlier count
                // was accepted.
                okToValid = okToValid && (!((nbPoulesMin >= 0 || fmp.taillenIncomplet < 2) && fmp.taillenIncomplet <= 2) || fmp.nbpouIncomplet == 0);

                if (okToValid)
                {
                    nbPoulesMin = nbPoules;
                    if (nbJudokaParPoule == 1000)
                        break;
                }
                nbPoules++;
            }

            // When no count was accepted, one pool holding everyone is used.
            if (nbPoulesMin <= 0)
                nbPoulesMin = 1;

            fmp.CalculeTaillePoules(nbJudokas, nbPoulesMin);

            // Incomplete pools smaller than 3 are replaced by a split computed from a target size
            // one above the requested size.
            if (fmp.taillenIncomplet < 3 && fmp.nbpouIncomplet > 0)
                fmp.CalculeNbPoules(nbJudokas, nbJudokaParPoule + 1);

            int np = fmp.nbpouComplet + fmp.nbpouIncomplet;
            // Official competitions need an even number of pools, so an odd count above 1 is
            // raised by one and the sizes are recomputed. For example, 3 pools become 4.
            if (DialogControleur.DC.competition.IsOfficielle() && (np % 2) != 0 && np != 1)
            {
                np++;
                fmp.CalculeTaillePoules(nbJudokas, np);
            }

            return fmp;
        }
    }
}
