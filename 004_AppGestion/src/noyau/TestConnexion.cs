/*
 * Checks that the database answers within a number of seconds by running a one-row query on a
 * background thread and waiting on an event that only a successful query sets. If the event is not
 * set in time, Tester throws TimeoutException.
 */
using System;
using System.Linq;
using System.Threading;
using AppGestion.noyau.model;

namespace AppGestion.noyau
{
	public class TestConnexion
	{

		private string _chaine = "";

		private int _second = 0;

		public TestConnexion(string chaine, int timeout)
		{
			_chaine = chaine;
			_second = timeout;
		}


		public void Tester()
		{
			ManualResetEvent wait = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				using (JudoEntities DC = new JudoEntities(_chaine))
				{
					try
					{
						var obj = DC.CategoriePoids.FirstOrDefault();
						wait.Set();
					}
					catch (Exception ex)
					{
						global::Tools.Outils.LogTools.Trace(ex);
					}
				}
			});
			thread.IsBackground = true;
			thread.Start();
			// A query that throws is only logged, so the caller still waits the full timeout, e.g.
			// 5 seconds gives 5000 ms.
			bool ok = wait.WaitOne(_second*1000);
			if (!ok)
			{
				// The blocked query cannot be cancelled: the background thread is left to end with the process.
				throw new TimeoutException("La connexion à la base de données a échoué. Veuillez vérifier l'installation des composants (SQL server 2022 LocalDB).");
			}
		}

	}
}
