/*
 * Builds XML snapshots of the competition state from a fresh JudoEntities context and writes them
 * to TCP clients of ServerJudo. The Envoie methods answer a single client. UpdatePhases and the
 * les_combats helper broadcast to client names, and return before touching the database when there
 * is no recipient. Each message is a Common.CreateDocument skeleton whose serverjudo/valeur
 * element receives list elements from the Create* builders. The context is disposed before
 * serialisation, so the builders materialise everything they read, and the resulting string is
 * written unchanged to every recipient.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tools.Enum;
using System.Net.Sockets;

using AppGestion.noyau.model;

namespace AppGestion.Server.Communication
{
	public static class Deroulement
	{
		/// <summary>
		/// Answers one client with get_phases, whose valeur holds phases, découpages, groups,
		/// poules and participants in that order.
		/// </summary>
		public static void EnvoiePhases(this ServerJudo server, TcpClient client)
		{
			XDocument doc = Common.CreateDocument(ServerCommandEnum.get_phases);
			string str = null;
			using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
			{
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListePhases(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeDecoupage(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeGroupes(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListePoules(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeParticipants(DC));
			}
			str = doc.ToString(SaveOptions.None);
			server.Server.Write(client, str);
		}

		/// <summary>
		/// A null combat list makes the builder read every combat, and a null tapis keeps all of
		/// them.
		/// </summary>
		public static void EnvoieCombats(this ServerJudo server, TcpClient client, int? tapis)
		{
			XDocument doc = Common.CreateDocument(ServerCommandEnum.get_combats);
			string str = null;
			using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
			{
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeCombats(tapis, null, DC));
			}
			str = doc.ToString(SaveOptions.None);
			server.Server.Write(client, str);
		}

		/// <summary>
		/// Same five lists as EnvoiePhases, tagged update_phases and pushed to every connected
		/// client; GetClient turns each stored name back into its TcpClient.
		/// </summary>
		public static void UpdatePhases(this ServerJudo server)
		{
			var lst_clients = server.GetAllClients();
			if (lst_clients.Count == 0) return;

			XDocument doc = Common.CreateDocument(ServerCommandEnum.update_phases);
			string str = null;
			using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
			{
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListePhases(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeDecoupage(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeGroupes(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListePoules(DC));
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeParticipants(DC));
			}
			str = doc.ToString(SaveOptions.None);
			foreach (var client in lst_clients)
			{
				server.Server.Write(server.GetClient(client), str);
			}
		}

		/// <summary>
		/// Recipients are the TraitementCS clients of the given mat, added only when tapis is set,
		/// plus every TraitementCOM client.
		/// </summary>
		private static void les_combats(ServerJudo server, ServerCommandEnum command, IList<Combat> combats, int? tapis)
		{
			var lst_clients = new List<string>();
			if (tapis != null)
				foreach (var client in server.TraitementCS.GetClients(tapis))
				{
					lst_clients.Add(client);
				}
			foreach (var client in server.TraitementCOM.GetClients())
			{
				lst_clients.Add(client);
			}
			// With no recipient the method stops before any database work.
			if (lst_clients.Count == 0) return;

			XDocument doc = Common.CreateDocument(command);
			string str = null;
			using (JudoEntities DC = new JudoEntities(server.GetChaineConnexion()))
			{
				doc.Element("serverjudo").Element("valeur").Add(Deroulement.CreateListeCombats(tapis, combats, DC));
			}
			str = doc.ToString(SaveOptions.None);
			foreach (var client in lst_clients)
			{
				server.Server.Write(server.GetClient(client), str);
			}
		}

		public static void UpdateCombats(this ServerJudo server, IList<Combat> combats, int? tapis)
		{
			les_combats(server, ServerCommandEnum.update_combats, combats, tapis);
		}

		/// <summary>
		/// Sends every combat of the mat; with tapis null that is every combat, and only
		/// TraitementCOM clients receive it.
		/// </summary>
		public static void UpdateTapisCombats(this ServerJudo server, int? tapis)
		{
			les_combats(server, ServerCommandEnum.update_tapis_combats, null, tapis);
		}


		/// <summary>
		/// Each list builder reads a whole table with ToList and wraps each row's ToXml in one
		/// named container.
		/// </summary>
		public static XElement CreateListePhases(JudoEntities DC)
		{
			XElement xlist = new XElement("phases");
			var list = DC.Phase.ToList();
			foreach (var item in list)
			{
				xlist.Add(item.ToXml());
			}
			return xlist;
		}


		public static XElement CreateListeGroupes(JudoEntities DC)
		{
			XElement xlist = new XElement("groupes");
			var list = DC.Groupe_Combats.ToList();
			foreach (var item in list)
			{
				xlist.Add(item.ToXml());
			}
			return xlist;
		}

		public static XElement CreateListeDecoupage(JudoEntities DC)
		{
			XElement xlist = new XElement("phasedecoupages");
			var list = DC.Phase_Decoupage.ToList();
			foreach (var item in list)
			{
				xlist.Add(item.ToXml());
			}
			return xlist;
		}

		public static XElement CreateListePoules(JudoEntities DC)
		{
			XElement xlist = new XElement("poules");
			var list = DC.Poule.ToList();
			foreach (var item in list)
			{
				xlist.Add(item.ToXml());
			}
			return xlist;
		}

		/// <summary>
		/// Phases, feuilles and rencontres are loaded once, so the per-combat lookups stay in
		/// memory. The output is flat: combat 5 with two rencontres gives combat, rencontre,
		/// rencontre as siblings. phase or feuille is null when no row matches.
		/// </summary>
		public static XElement CreateListeCombats(int? tapis, IList<Combat> combats1, JudoEntities DC)
		{
			var lphase = DC.Phase.ToList();
			var lcombat = DC.Combat.ToList();
			var lfeuille = DC.Feuille.ToList();
			var lrencontre = DC.Rencontre.ToList();
			XElement xlist = new XElement("combats");
			IList<Combat> combats = combats1 != null ? combats1 : DC.Combat.ToList();
			foreach (var combat in combats.Where(o => tapis != null ? o.tapis == tapis : true))
			{
				var phase = lphase.FirstOrDefault(o => o.id == combat.phase);
				var feuille = lfeuille.FirstOrDefault(o => o.combat == combat.id);
				xlist.Add(combat.ToXml(phase, feuille));
				foreach (var rencontre in lrencontre.Where(o => o.combat == combat.id))
				{
					xlist.Add(rencontre.ToXml());
				}
			}
			return xlist;
		}

		public static XElement CreateListeParticipants(JudoEntities DC)
		{
			XElement xlist = new XElement("participants");
			var list = DC.Participant.ToList();
			foreach (var participant in list)
			{
				xlist.Add(participant.ToXml());
			}
			return xlist;
		}

	}
}
