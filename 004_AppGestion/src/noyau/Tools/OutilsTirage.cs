/*
 * Runs the draw for a competition phase and keeps its stored results in step with later changes,
 * all through the JudoEntities context DC. The pool, bracket and morphological draws each build
 * the phase's participants and call a draw object or group builder. They then write each
 * participant's draw order, position and pool, and record the phase's state on both the tracked
 * row and the caller's phase object. UpdateTiragePoule and UpdateTirageTableau rebuild a phase
 * after its participants or combats change. Update_Poule carries finished pool rankings into a
 * linked bracket phase and then calls UpdateTirageTableau on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tirage;
using AppGestion.noyau.model;
using AppGestion.Controles;
using Tools.Enum;
using AppGestion.noyau.Tirage.Poule;
using Tools.Outils;
using Participant = AppGestion.noyau.model.Participant;
using AppGestion.noyau.Tirage.Tableau;


namespace AppGestion.noyau.Tools
{
	public static class OutilsTirage
	{


		public static void LanceTiragePoule(JudoEntities DC, Phase phase, EchelonEnum? ecartement)
		{

			

			phase.date = DateTime.Now;

			phase.CreerParticipant(DC);


			// Saved before the participant query below, so that the draw reads the participants
			// CreerParticipant just created.
			DC.SaveChanges();


			DialogControleur.DC.MI_In(true, "Tirage au sort");

			ICollection<model.Participant> judoka_lst = (from o in DC.Participant
			                                             where o.phase == phase.id
			                                             select o).ToList<model.Participant>();

			// Faire le tirage
			ITirageAuSort tirage = new TiragePoule(judoka_lst, phase, DialogControleur.DC.MI_In, ecartement, DC);

			IDictionary<int, int> resultat = tirage.LanceTirage(ecartement, phase);

			foreach (Participant p in from o in DC.Participant
			                          where o.phase == phase.id
			                          select o)
			{
				// Participants without a real judoka (judoka <= 0) are keyed by their negated id,
				// which must match the keys the draw uses; for example id 15 with judoka 0 is
				// looked up as -15. Each key must exist in both Participants and resultat, or the
				// lookup fails.
				Int32 judoka = p.judoka > 0 ? p.judoka : -(p.id);
				p.ordreTirage = (tirage as TirageAuSort).Participants.FirstOrDefault(o => o.judoka == judoka).ordreTirage;
				p.position = resultat[judoka];
				// The pool number is derived by OutilsTirageCalcul from the drawn position and the
				// phase's pool count.
				p.poule = OutilsTirageCalcul.CalculeNumeroPoule(resultat[judoka], phase.nbPoules);
				p.classementFinal = 0;
				p.qualifie = false;
			}
			// The same values go to the row loaded from DC and to the caller's phase object, so
			// both agree after saving. ecartement must have a value here, since .Value is read.
			Phase p_db = DC.Phase.FirstOrDefault(o => o.id == phase.id);
			p_db.etat = 2;
			p_db.ecartement = (int)ecartement.Value;
			p_db.date = System.DateTime.Now;
			phase.etat = 2;
			phase.ecartement = (int)ecartement.Value;
			phase.date = System.DateTime.Now;

			DC.SaveChanges();

			
		}

		public static void LanceTirageTableau(JudoEntities DC, Phase phase, EchelonEnum? ecartement)
		{
			// The bracket structure (cutting, combats, combat groups) is built before the draw, so
			// the draw can place participants into existing positions.
			phase.CreerParticipant(DC);
			phase.CreerDecoupage(DC, 0, 0, 0, null);
			phase.CreerCombats(DC, DialogControleur.DC.MI_In);
			phase.AffectationGroupeCombat(DC, DialogControleur.DC.MI_In);
			DialogControleur.DC.MI_In(true, "Tirage au sort");

			ICollection<model.Participant> judoka_lst = (from o in DC.Participant
			                                             where o.phase == phase.id
			                                             select o).ToList<model.Participant>();

			ITirageAuSort tirage = new TirageTableau(judoka_lst, phase, DialogControleur.DC.MI_In, ecartement, DC);

			IDictionary<int, int> resultat = tirage.LanceTirage(ecartement, phase);

			foreach (Participant j in from o in DC.Participant
			                          where o.phase == phase.id
			                          select o)
			{
				Int32 judoka = j.judoka > 0 ? j.judoka : -(j.id);
				j.ordreTirage = (tirage as TirageAuSort).Participants.FirstOrDefault(o => o.judoka == judoka).ordreTirage;
				j.position = resultat[judoka];
				j.classementFinal = 0;
				j.qualifie = false;
			}
			Phase p_db = DC.Phase.FirstOrDefault(o => o.id == phase.id);
			p_db.etat = 2;
			p_db.ecartement = (int)ecartement.Value;
			p_db.date = System.DateTime.Now;
			phase.etat = 2;
			phase.ecartement = (int)ecartement.Value;
			phase.date = System.DateTime.Now;
			DC.SaveChanges();

			// Runs only after positions are saved, so participants are placed into combats by
			// their new positions.
			phase.AffecterCombat(DC, DialogControleur.DC.MI_In, false);
			DialogControleur.DC.MI_In(true, "Affichage du tableau");
		}

	    public static void LanceTiragePouleMorphologique(JudoEntities DC, Phase phase, int nb_in_poule, int ecart)
		{
			#region Chargement de la phase
			phase.date = System.DateTime.Now;

			phase.CreerParticipant(DC);


			#endregion
			List<vue_judoka> list = new List<vue_judoka>();
			foreach (Participant p in from o in DC.Participant
			                          where o.phase == phase.id
			                          select o)
			{
				// The grouping works on the judoka view linked to each participant, not on the
				// participant rows.
				list.Add(p.Judoka1);
			}

			List<List<vue_judoka>> groupes = OutilsFormule.CreerGroupeMorpho(list, nb_in_poule, ecart);

			DC.SaveChanges();

			#region Creer lien tirage participant juoka

			DialogControleur.DC.MI_In(true, "Tirage au sort");
			int ordre = 0;
			foreach (Participant p in from o in DC.Participant
			                          where o.phase == phase.id
			                          select o)
			{
				// The pool number is the 1-based index of the group holding the judoka, and pos is
				// its index within that group. For example, the third group at index 2 gives gid 3
				// and pos 2. A judoka found in no group ends with gid equal to the group count
				// plus one and pos 0.
				int gid = 1 ;
				int pos = 0;
				foreach (List<vue_judoka> groupe in groupes)
				{
					int index = groupe.IndexOf(p.Judoka1);
					if (index != -1)
					{
						pos = index;
						break;
					}
					gid += 1;
				}
				// Draw order is simply the order in which the query returns participants.
				p.ordreTirage = ++ordre;
				p.position = OutilsTirageCalcul.CalculePosition(gid, pos, groupes.Count());
				p.poule = gid;
				p.classementFinal = 0;
				p.qualifie = false;
			}

			// Saved before the pool rows are built, because their participant counts are read back
			// from DC.Participant with the new pool numbers.
			DC.SaveChanges();

			// This loop reads the pool count from the groups; phase.nbPoules is only
			// assigned further down.
			for (int i = 1; i <= groupes.Count(); i++)
			{
				Poule new_poule = new Poule();
				new_poule.etat = 1;
				new_poule.numero = i;
				new_poule.phase = phase.id;
				new_poule.nbparticipant = DC.Participant.Count(o => o.phase == phase.id && o.poule == i);
				DC.Poule.Add(new_poule);
				
			}

			#endregion

			#region Maj de la nobel phase

			Phase p_db = DC.Phase.FirstOrDefault(o => o.id == phase.id);

			p_db.etat = 2;
			p_db.ecartement = 7;
			p_db.date = System.DateTime.Now;

			p_db.nbPoules = groupes.Count();
			// The per-pool size stored is the size of the largest group.
			p_db.nbJudokaPoule = groupes.Max(o => o.Count);

			phase.etat = 2;
			phase.ecartement = 7;
			phase.date = System.DateTime.Now;

			phase.nbPoules = groupes.Count();
			phase.nbJudokaPoule = groupes.Max(o => o.Count);

			DC.SaveChanges();


			#endregion
		}

		public static void UpdateTiragePoule(JudoEntities DC, Phase phase)
		{

			Phase phase_db = DC.Phase.FirstOrDefault(o => o.id == phase.id);
			List<Participant> listep = (from p in DC.Participant
			                            where p.phase == phase.id
			                            select p).ToList();

			// The pool count is the number of distinct pool values, and the pool size is the
			// largest pool. For example, pools 1,1,2,3,3,3 give nbPoules 3 and nbJudokaPoule 3.
			// The pool rows rebuilt below are numbered 1 to nbPoules, so pool values are expected
			// to run contiguously from 1.
			List<Int32> listpoule = (from o in listep
			                         select o.poule).Distinct().OrderBy(o => o).ToList<Int32>();

			Int32 valeur = 0;

			foreach (Int32 poule in listpoule)
			{
				Int32 count = listep.Count(o => o.poule == poule);
				if (count > valeur)
					valeur = count;
			}
			phase.nbPoules = listpoule.Count;
			phase.nbJudokaPoule = valeur;
			phase_db.nbPoules = listpoule.Count;
			phase_db.nbJudokaPoule = valeur;

			DC.SaveChanges();

			// The cutting and combats are rebuilt from the new pool count before the old pool rows
			// are removed and recreated.
			phase.CreerDecoupage(DC, phase.nbPoules, 0, 0, null);
			phase.CreerCombats(DC, DialogControleur.DC.MI_In);
			phase.AffectationGroupeCombat(DC, DialogControleur.DC.MI_In);
			DC.RemovePoule(phase.id);

			for (int i = 1; i <= phase.nbPoules; i++)
			{
				Poule new_poule = new Poule();
				new_poule.etat = 1;
				new_poule.numero = i;
				new_poule.phase = phase.id;
				new_poule.nbparticipant = DC.Participant.Count(o => o.phase == phase.id && o.poule == i);
				DC.Poule.Add(new_poule);

			}
			DC.SaveChanges();

			phase.AffecterCombat(DC, DialogControleur.DC.MI_In, true);
		}

		public static void UpdateTirageTableau(JudoEntities DC, Phase phase)
		{
			#region On remplie les virtuel


			IList<Combat> combats = (from c in DC.Combat
			                         where c.phase == phase.id
			                         select c).ToList();

			// First-round combats are those with the highest niveau.
			Int32 niveaumax = combats.Max(o => o.niveau);

			Int32 competition = AppGestion.Controles.DialogControleur.DC.competition.type;

			// on parcourt les combats du premier tour
			foreach (Combat c in combats.Where(c => c.niveau == niveaumax))
			{


				// An empty first-round slot is set to 0 and the combat marked virtual, with the
				// other side as winner. For example, participant1 null and participant2 42 gives
				// participant1 0, virtuel true and vainqueur 42.
				if (c.participant1 == null || c.participant1 == 0)
				{
					c.participant1 = 0;
					c.virtuel = true;
					c.vainqueur = c.participant2;
				}
				if (c.participant2 == null || c.participant2 == 0)
				{
					c.participant2 = 0;
					c.virtuel = true;
				}
				if (c.participant1 != null && c.participant1 != 0 && c.participant2 != null && c.participant2 == 0)
				{
					c.vainqueur = c.participant1;
					c.virtuel = true;
				}
				if (c.participant1 != null && c.participant1 == 0 && c.participant2 != null && c.participant2 != 0)
				{
					c.vainqueur = c.participant2;
					c.virtuel = true;
				}
			}
			DC.SaveChanges();

			#endregion
			// variables local
			IList<Feuille> f_list = (from c in DC.Feuille
			                         where c.phase == phase.id
			                         select c).ToList();
			IList<Combat> c_list = new List<Combat>();




			foreach (Combat c in combats.Where(o => o.phase == phase.id))
			{

				// Each combat's Update call can add to c_list the combats it changes, and the
				// steps below persist and process only those.
				c.Update(DC, f_list, ref combats, ref c_list);
			}
			#region On met a jour dans la base de données et on fait toujours le suivant
			DialogControleur.DC.Update_Combat(c_list, DC, false);


			DialogControleur.DC.UpdatePhase(phase, DC);

			// Deroulement is updated one changed combat at a time, after the combats and the phase
			// itself are saved.
			foreach (Combat co in c_list)
			{
				DialogControleur.DC.Update_Deroulement(co, DC);
			}



			#endregion

		}

		public static IList<Combat> Update_Poule(IList<Combat> combats, JudoEntities DC)
		{

			IList<Combat> c_list = new List<Combat>();


			// Only pool phases whose next phase exists and has linkTab set are handled; any other
			// phase is skipped.
			foreach (Int32 idPhase in combats.Select(o => o.phase).Distinct().ToList())
			{
				
				Phase ph = DC.Phase.FirstOrDefault(o => o.id == idPhase);

				if (ph == null)
					continue;

				// si la phase est de type poule
				if (ph.typePhase != (int)CompetitionTypeEnum.Poule)
					continue;

				Phase phase_suivante = DC.Phase.FirstOrDefault(o => o.id == ph.suivant);

				if(phase_suivante == null || !phase_suivante.linkTab)
					continue;

				// On recupere les poules du phase
				foreach(string  reference in combats.Where(o => o.phase == ph.id).Select(o => o.reference).Distinct())
				{
					// A pool combat's reference holds its pool number and must parse as an
					// integer.
					Int32 poule = Int32.Parse(reference);

					// mise a jour du classement
					if(! ph.ClassementPoule(DC, poule))
						continue;


					IList<QualifieStruct> parts = OutilsClassement.GetParticipantOrdered(DC, ph);

					IList<QualifieStruct> qualifies = OutilsClassement.GetQualifiePoule(parts, ph ,poule);
				
					foreach (QualifieStruct q in qualifies)
					{
						// Flags are cleared first and set again only for the qualifiers actually
						// placed below.
						q.participant.qualifie = false;
					}

					IList<Participant> judokalist = (from o in DC.Participant
					                                 where o.phase == phase_suivante.id
					                                 select o).ToList();

					Int32 actuel = judokalist.Count(o => o.poule == poule);

					// A full pool (participant count equal to nbJudokaPoule) allows nbQualifieMax
					// qualifiers, and a shorter pool allows nbQualifieMin. For example, size 4
					// with 3 participants uses nbQualifieMin.
					Int32 max = ph.nbJudokaPoule == parts.Count(o => o.participant.poule == poule) ? ph.nbQualifieMax : ph.nbQualifieMin;


					if (qualifies.Count() > max)
					{
						String message = "Egalité dans la poule " + poule.ToString() + ".Impossible d'intégrer cette poule dans le tableau.";	
						string title = "Tableau";
						LogTools.Alert( message, title, "OK");
						continue;
					}


					// When the pool already has slots in the next phase, each slot with rank i+1
					// is given the new qualifier of that rank, in its combats and in the slot
					// itself. Each such slot must exist.
					if (actuel > 0)
					{
						for (Int32 i = 0; i < qualifies.Count; i++)
						{

							Participant p1 = judokalist.FirstOrDefault(o => o.poule == poule && o.classementFinal == i + 1);
							foreach(Combat cd in DC.Combat.Where(o => o.phase == phase_suivante.id && (o.participant1 == p1.judoka || o.participant2 == p1.judoka)))
							{
								
								if (cd.participant1 == p1.judoka)
									cd.participant1 = qualifies.ElementAt(i).participant.judoka;
								if (cd.participant2 == p1.judoka)
									cd.participant2 = qualifies.ElementAt(i).participant.judoka;
	
								c_list.Add(cd);
							}

							p1.judoka = qualifies.ElementAt(i).participant.judoka;
							qualifies.ElementAt(i).participant.qualifie = true;

							
							
						}
					}	
					else
					{
						Int32 taille = OutilsTirageCalcul.CalculeJmax(ph.nbQualifieMax);
						Int32 Jmax = OutilsTirageCalcul.CalculeJmax(judokalist.Count);
						// The bracket is cut into taille equal sections of taille2 positions. For
						// example, taille 2 and Jmax 16 give sections covering positions 1–8 and
						// 9–16.
						Int32 taille2 = Jmax / taille;


						List<List<Participant>> tab = new List<List<Participant>>();

						for (Int32 i = 0; i < taille; i++)
						{
							tab.Add(judokalist.Where(o => o.position > taille2 * i && o.position <= taille2 * (i + 1)).ToList());
						}

						List<Int32> added = new List<Int32>();
						// For rank i, the section not yet used by this pool that holds the fewest
						// rank-i participants is chosen; on a tie the earlier section wins, since
						// the test is strict. This puts every qualifier of one pool in a different
						// section.
						for (Int32 i = 1; i <= qualifies.Count; i++)
						{
							Int32 max2 = 1000;
							List<Participant> poulemin = null;
							for (Int32 z = 0; z < tab.Count; z++)
							{
								if (added.Contains(z))
									continue;
								if (tab.ElementAt(z).Count(p => p.classementFinal == i) < max2)
								{
									max2 = tab.ElementAt(z).Count(p => p.classementFinal == i);

									poulemin = tab.ElementAt(z);
								}
							}
							added.Add(tab.IndexOf(poulemin));
							

							// The qualifier takes the lowest-position empty slot (judoka < 0) in
							// the chosen section.
							Int32 position = poulemin.Where(o => o.judoka < 0).Min(o => o.position);


							Participant p = poulemin.FirstOrDefault(o => o.position == position);


							p.classementFinal = i;
							p.judoka = qualifies.ElementAt(i - 1).participant.judoka;
							p.poule = poule;

							qualifies.ElementAt(i - 1).participant.qualifie = true;

							// Combats are matched on the slot's position rather than its judoka,
							// because the slot was empty until now.
							foreach (Combat c3 in DC.Combat.Where(o => o.phase == phase_suivante.id && (o.positionJ1 == position || o.positionJ2 == position)))
							{

								if (c3.positionJ1 == position)
								{
									c3.participant1 = p.judoka;	
								}
									

								if (c3.positionJ2 == position)
								{
									c3.participant2 = p.judoka;
								}
								
									

								c_list.Add(c3);
							}
						}
						
					}
				}

				DC.SaveChanges();
				// When any combats changed, the next phase's bracket is refreshed, which fills
				// virtual combats and moves winners forward.
				if (c_list.Count > 0)
					UpdateTirageTableau(DC, phase_suivante);

			}
			DC.SaveChanges();
			return c_list;
		}
	}
}
