/*
 * Telerik aggregate functions over vue_judoka rows: InscritsCount counts registrations, and
 * PresentCount counts those for which PeuxParticiter is true. When the first competition in
 * ServerData has type 1, both count distinct teams instead of judokas. SaveInscription holds a
 * judoka, its event entry, a transmitted flag and a competition remote id.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Media;
using Tools;
using Tools.Outils;

namespace AppPesee.Tools
{
	public class InscritsCount : Telerik.Windows.Data.AggregateFunction<KernelImpl.Noyau.Participants.vue_judoka, double>
	{
		public InscritsCount()
		{
			this.AggregationExpression = items => getInsctit(items);
		}

		private double getInsctit(System.Collections.Generic.IEnumerable<KernelImpl.Noyau.Participants.vue_judoka> source)
		{
			// A null or empty source returns 0 without reading the competitions at all.
			int count = (source != null) ? source.Count() : 0;
			if (count > 0)
			{
				if (Controles.DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault().type == 1)
				{
					// For example, five judokas in teams 2, 2, 3, 3, 3 count as 2.
					return source.Select(o => o.equipe).Distinct().Count();
				}
				else
				{
					return source.Count();
				}
			}
			return 0;
		}
	}
	public class PresentCount : Telerik.Windows.Data.AggregateFunction<KernelImpl.Noyau.Participants.vue_judoka, double>
	{
		public PresentCount()
		{
			this.AggregationExpression = items => getPresent(items);
		}

		private double getPresent(System.Collections.Generic.IEnumerable<KernelImpl.Noyau.Participants.vue_judoka> source)
		{
			int count = (source != null) ? source.Count() : 0;
			if (count > 0)
			{
				if (Controles.DialogControleur.DC.ServerData.Organisation.Competitions.FirstOrDefault().type == 1)
				{
					return source.Where(o => o.PeuxParticiter()).Select(o => o.equipe).Distinct().Count();
				}
				else
				{
					return source.Count(o => o.PeuxParticiter());
				}
			}
			return 0;
		}
	}



	public class SaveInscription
	{
		public KernelImpl.Noyau.Participants.Judoka judoka { get; set; }
		public KernelImpl.Noyau.Participants.EpreuveJudoka ej { get; set; }
		public bool transmis { get; set; }

		public string competitionRemoteId { get; set; }
	}

}
