/*
 * Grid aggregate that counts registrations in a group of vue_judoka rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
using Telerik.Windows.Data;

namespace AppGestion.IHM.Tools
{
    public class InscritsCount : AggregateFunction<vue_judoka, double>
    {
        public InscritsCount()
        {
            AggregationExpression = items => getInsctit(items);
        }

        private double getInsctit(IEnumerable<vue_judoka> source)
        {
            int count = source.Count();
            // An empty group counts as 0.
            if (count > 0)
            {
                // In a team competition each distinct equipe value counts once, so five judokas
                // spread over two teams give 2; otherwise each row counts.
                if (Controles.DialogControleur.DC.competition.IsEquipe())
                {
                    return source.Select(o => o.equipe).Distinct().Count();
                }
                else
                {
                    return source.Count();
                }
            }
            else return 0;
        }
    }
}
