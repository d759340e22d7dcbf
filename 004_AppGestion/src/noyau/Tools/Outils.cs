/*
 * Fills the shared DialogControleur.DC with data from the judo database and scores combats.
 * InitDialogControleur1 loads lookup tables, creates the GestionSite, GestionExport,
 * GestionClients, GestionDeroulement and GestionJudoTV objects, and records three grade ids.
 * InitDialogControleur2 must run after it, because it reads DC.Site and DC.GestionClients. It then
 * loads judokas and events, groups judokas per event, starts the server and generates the site.
 * CalculCumulGRCH sums CalculeScoreGRCH over one participant's combats in a phase, and Refresh
 * queues a render pass.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Threading;
using Tools.Enum;
using Tools.Outils;
using System.Windows.Threading;

namespace AppGestion.noyau.Tools
{
	public static class Outils
	{
		/// <summary>
		/// Starts empty and is overwritten by every call to CreerChaineDeConnexion.
		/// </summary>
		public static string chaineDeConnexion = "";

		/// <summary>
		/// No-op that Refresh queues on the dispatcher. Only its priority matters.
		/// </summary>
		private static readonly Action EmptyDelegate = delegate { };

		/// <summary>
		/// Each ToList runs its query immediately and replaces the matching DC list. The manager
		/// objects created here replace any earlier ones.
		/// </summary>
		public static void InitDialogControleur1(JudoEntities DC)
		{
		    DialogControleur.DC.Clubs = DC.Club.ToList();
			DialogControleur.DC.Comites = DC.Comite.ToList();
			DialogControleur.DC.Ligues = DC.Ligue.ToList();
			DialogControleur.DC.Pays = DC.Pays.ToList();
			DialogControleur.DC.Secteurs = DC.Secteur.ToList();
			DialogControleur.DC.Grades = DC.Ceintures.ToList();
			DialogControleur.DC.GestionTemps = DC.GestionTemps.ToList();
			DialogControleur.DC.cateAges = DC.CategorieAge.ToList();
			DialogControleur.DC.catePoids = DC.CategoriePoids.ToList();
			DialogControleur.DC.Site = new GestionSite();
			DialogControleur.DC.GestionExportation = new GestionExport();
			DialogControleur.DC.GestionClients = new GestionClients();
			DialogControleur.DC.GestionDeroulement = new GestionDeroulement();
			DialogControleur.DC.GestionJudoTV = new GestionJudoTV();

			DialogControleur.DC.InitListeJudoka();
			DialogControleur.DC.InitParams();

			// Grades are matched by remoteId. If a grade is not found, the matching OutilsTools id
			// keeps whatever value it had before.
			var tmpGrade = DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == "1D");
			if (tmpGrade != null)
			{
				OutilsTools.Grade1D_ID = tmpGrade.id;
			}
			tmpGrade = DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == "7D");
			if (tmpGrade != null)
			{
				OutilsTools.Grade7D_ID = tmpGrade.id;
			}
			tmpGrade = DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == "NO");
			if (tmpGrade != null)
			{
				OutilsTools.GradeNO_ID = tmpGrade.id;
			}
		}

		public static void InitDialogControleur2(JudoEntities JE)
		{
			var DC = DialogControleur.DC;
		    DC.equipes = new ObservableCollection<Equipe>(JE.Equipe.ToList());
			// Locks the SyncRoot of the list DC.vjudokas holds at this moment. The assignment
			// below replaces that list, so the later locks use the new list's SyncRoot.
			using (var @lock = TimedLock.Lock(((ICollection)DC.vjudokas).SyncRoot))
			{
			    if (JE == null)
			    {
			        throw new Exception("JE est NULL");
			    }
			    if (JE.vue_judoka == null)
			    {
			        throw new Exception("JE.vue_judoka est NULL");
			    }
			    try
			    {
			        // This list is loaded only to log its count and surface load errors. On
			        // failure, every exception in the InnerException chain is logged from the
			        // outermost inward, then the original is rethrown with its stack intact.
			        List<vue_judoka> values = JE.vue_judoka.ToList();  
                    LogTools.Trace("vue_judoka chargées : " + values.Count, LogTools.Level.DEBUG);
			    }
			    catch (Exception ex)
			    {
			        for (Exception ex2 = ex; ex2 != null; ex2 = ex2.InnerException)
			        {
			            LogTools.Trace("EXCEPTION : " + ex2.GetType().FullName + Environment.NewLine + "MESSAGE : " + ex2.Message + Environment.NewLine + "STACK : " + ex2.StackTrace, LogTools.Level.EXCEPTION);
			        }
                    throw;
			    }
                // Queries the view again, this time sorted by nom.
                DC.vjudokas = JE.vue_judoka.OrderBy(o => o.nom).ToList();
			}

			DC.vepreuves_equipe = JE.vue_epreuve_equipe.OrderByDescending(o => o.anneeMin).ToList();
			// Events are ordered by sexe and anneeMin, both descending, then by poidsMin and
			// poidsMax ascending.
			DC.vepreuves = JE.vue_epreuve.OrderByDescending(o => o.sexe).ThenByDescending(o => o.anneeMin).ThenBy(o => o.poidsMin).ThenBy(o => o.poidsMax).ToList();

			// In a team competition each team event maps to the judokas of every individual event
			// whose id_epreuve_equipe points to it. For example, team event 5 with events 11 and
			// 12 gets the judokas of 11 followed by those of 12.
			if (DC.competition.IsEquipe())
			{
				foreach (var equ_ep in DC.vepreuves_equipe)
				{
					var r2d2 = new List<vue_judoka>();
					using (TimedLock.Lock(((ICollection)DC.vjudokas).SyncRoot))
					{
						foreach (var epreuve in DC.vepreuves.Where(o => (o.id_epreuve_equipe == equ_ep.id)))
						{
							// Concat followed by ToList builds a new list on each pass and keeps
							// earlier events' judokas in front.
							r2d2 = r2d2.Concat(DC.vjudokas.Where(o => (o.idepreuve == epreuve.id))).ToList();
						}
					}
					DC.vjudokas_epreuve.Add(equ_ep.id, r2d2);
				}
			}
			else
			{
				using (TimedLock.Lock(((ICollection)DC.vjudokas).SyncRoot))
				{
					foreach (vue_epreuve epreuve in DC.vepreuves)
					{
						// Outside team competitions each event id maps directly to its own
						// judokas.
						var excelsior = DC.vjudokas.Where(o => (o.idepreuve == epreuve.id)).ToList();
						DC.vjudokas_epreuve.Add(epreuve.id, excelsior);
					}
				}
			}

			if (DC.competition.IsShiai())
			{
				using (TimedLock.Lock(((ICollection)DC.vjudokas).SyncRoot))
				{
					foreach (vue_judoka vuejudoka in DC.vjudokas)
					{
						// Only shiai competitions compute combat points, once per judoka while
						// holding the list's lock.
						vuejudoka.CalculeCombatPoint();
					}
				}
			}

			// Démarrage du Serveur
			if (DC.GestionClients.Server == null)
			{
				// Tries ports in ascending order from PortServerMin. The first port whose
				// ServerJudo constructor does not throw is kept. If every port up to PortServerMax
				// fails, Server stays null.
				int portServer = NetworkTools.PortServerMin;
				bool srvStarted = false;
				while (!srvStarted && portServer <= NetworkTools.PortServerMax)
				{
					try
					{
						DC.GestionClients.Server = new Server.ServerJudo(System.Net.IPAddress.Any, portServer);
						srvStarted = true;
					}
					catch (Exception ex)
					{
						LogTools.Trace(ex, LogTools.Level.CATCH);
						srvStarted = false;
						portServer++;
					}
				}
			}

			// Génération des sites
			if (DC.Site.MiniSite.Actif)
			{
				// Site pages are generated only when the mini site is active.
				DC.Site.GenereAll();
			}
		}

		private static bool _isRefreshing = false;

        /// <summary>
        /// Queues EmptyDelegate at Render priority and returns without waiting for it to run. The
        /// flag is cleared in finally right after queuing, so it only blocks re-entry during the
        /// InvokeAsync call itself. Exceptions are swallowed.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            if (_isRefreshing) return;
            try
            {
                _isRefreshing = true;
                uiElement.Dispatcher.InvokeAsync(EmptyDelegate, DispatcherPriority.Render);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                _isRefreshing = false;
            }
        }

		/// <summary>
		/// Builds an Entity Framework connection string. It attaches the given file to the
		/// localDBJudo LocalDB instance with Windows authentication and multiple active result
		/// sets. A ConnectTimeout of 0 makes SqlClient wait indefinitely. The metadata points to
		/// the csdl, ssdl and msl resources of ModelJudo. The result is also stored in
		/// chaineDeConnexion.
		/// </summary>
		public static string CreerChaineDeConnexion(string filename)
		{
			var entityBuilder = new EntityConnectionStringBuilder();
			var sqlBuilder = new SqlConnectionStringBuilder
			                 	{
			                 		DataSource = @"(LocalDB)\localDBJudo",
			                 		AttachDBFilename = filename,
			                 		ApplicationName = "EntityFramework",
			                 		IntegratedSecurity = true,
			                 		MultipleActiveResultSets = true,
			                 		ConnectTimeout = 0
			                 	};
			entityBuilder.Provider = "System.Data.SqlClient";
			entityBuilder.ProviderConnectionString = sqlBuilder.ToString();
			entityBuilder.Metadata = @"res://*/noyau.model.ModelJudo.csdl|res://*/noyau.model.ModelJudo.ssdl|res://*/noyau.model.ModelJudo.msl";

            chaineDeConnexion = entityBuilder.ConnectionString;
			return entityBuilder.ConnectionString;
		}

        public static int CalculCumulGRCH(Phase phase, int participant)
        {
            int result = 0;

            var discipline = CompetitionDisciplineEnum.JUDO;
            Competition vcompetition = null;

            var combats = new List<Combat>();
            using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                var vEpreuve = db.vue_epreuve.FirstOrDefault(o => o.id == phase.epreuve);
                if (vEpreuve != null)
                {
                    vcompetition = db.Competition.FirstOrDefault(o => o.id == vEpreuve.competition);
                    if (vcompetition != null)
                    {
                        discipline = vcompetition.discipline.ByString2();
                    }
                }

                // Selects the phase's combats where the participant is on either side and adds up
                // their CalculeScoreGRCH values. For example, three combats scoring 10, 7 and 0
                // give 17.
                combats = db.Combat.Where(o => o.phase == phase.id && (o.participant1 == participant || o.participant2 == participant)).ToList();
                foreach (var combat in combats)
                {
                    result += CalculeScoreGRCH(combat, participant);
                }
            }

            return result;
        }

	    /// <summary>
	    /// Returns 10, 7 or 0. Team competitions always get 0.
	    /// </summary>
	    public static int CalculeScoreGRCH(Combat combat, int? participant)
	    {
	        if (DialogControleur.DC.competition.IsEquipe())
	        {
	            return 0;
	        }

	        try
	        {
	            // Conditions d'éliminations
	            if (participant == null || participant == 0 || combat.vainqueur == null || combat.vainqueur != participant || (combat.score1 < 10 && combat.score2 < 10))
	            {
	                // Gives 0 when there is no participant or it is 0, when the combat has no
	                // winner or another winner, or when both scores are below 10.
	                return 0;
	            }

                vue_judoka j1 = null;
                vue_judoka j2 = null;
                // Both fighters are read from vue_judoka in a fresh context that is closed before
                // the checks below.
                using (var db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    j1 = db.vue_judoka.FirstOrDefault(o => (o.id == combat.participant1));
                    j2 = db.vue_judoka.FirstOrDefault(o => (o.id == combat.participant2));
                }
                // If either fighter's ceinture id is below the id of the grade with remoteId "MA",
                // the result is 0, and a fighter not found counts as 0. If that grade is missing,
                // all grades are logged as XML and this check is skipped.
                Ceintures cMarron = DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == "MA");
                if(cMarron != null)
                {
                    if ((j1?.ceinture ?? 0) < cMarron.id || (j2?.ceinture ?? 0) < cMarron.id)
                    {
                        return 0;
                    }
                }
                else
                {
                    var errtext = String.Join(Environment.NewLine, DialogControleur.DC.Grades.Select(o => o.ToXml().ToString()));                
	                string message = string.Format("GRADE MARRON NON TROUVE {0}{0}{1}", Environment.NewLine, errtext);
	                LogTools.Trace(message, LogTools.Level.ERROR);
                }

	            if (!DialogControleur.DC.competition.IsShiai())
	            {
	                // Outside shiai, a winner whose ceinture is strictly higher than the
	                // opponent's gets 0. If either fighter was not found, this dereference throws,
	                // and the catch logs it and returns 0.
	                if ((j1.id == participant && j1.ceinture > j2.ceinture) || (j2.id == participant && j2.ceinture > j1.ceinture))
	                {
	                    return 0;
	                }
	            }

	            // Combats whose reference starts with "3.", "5." or "7." score 0.
	            if (combat.reference.StartsWith("3.") || combat.reference.StartsWith("5.") || combat.reference.StartsWith("7."))
	            {
	                return 0;
	            }

	            // Calcul score
	            int vainqueur = 0;
	            int vaincu = 0;
	            // vainqueur takes the participant's own score and vaincu the opponent's, depending
	            // on which side the participant fought.
	            if (participant == combat.participant1)
	            {
	                vainqueur = combat.score1;
	                vaincu = combat.score2;
	            }
	            else if (participant == combat.participant2)
	            {
	                vainqueur = combat.score2;
	                vaincu = combat.score1;
	            }

	            // The tens digit of a score, used as the waza count. For 112, (112/10)%10 = 1, and
	            // for 25 it is 2.
	            int vainqueur_waza = (vainqueur/10)%10;

	            int vaincu_waza = (vaincu/10)%10;

	            // "Vainqueur hors-norme"
	            if (vainqueur >= 100 || (vainqueur % 100) >= 20) // Si ippon ou si au moins 2 waza
	            {
	                // For example, 120 or 25 return 10, while 15 goes on to the next test.
	                return 10;
	            }

	            // "Vainqueur en série de 2"
	            if ((vainqueur_waza - vaincu_waza) >= 1) // Différence d'un waza
	            {
	                // For example, 15 against 3 gives 1 - 0 = 1 and returns 7. 12 against 11 gives
	                // 1 - 1 = 0 and falls through to 0.
	                return 7;
	            }
	        }
	        catch (Exception ex)
	        {
	            // Any exception is logged, and the method then returns 0.
	            LogTools.Trace(ex, LogTools.Level.EXCEPTION);
	        }
	        return 0;
	    }
	}
}
