/*
 * Base for draws: the constructor wraps each Participant in a TirageParticipant tied to the phase
 * and the chosen spread level, and subclasses work on _participants and the MontreInformation2
 * handle _mt. OrdonnerList gives each participant a random rank and sorts the list in place.
 * GetParticipantEcartement selects participants who share a level value with a given one. The
 * static ProLeague helpers return the name of the individual Epreuve that opens a team combat.
 * They do this by rotating an order that alternates the two sexe values, starting after the event
 * of the preceding combat.
 */
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.Tools;
using Tools.Enum;
using Tools.Outils;
using AppGestion.noyau.model;

namespace AppGestion.noyau.Tirage
{
    public abstract class TirageAuSort
    {
        protected IList<TirageParticipant> _participants = null;

        public IList<TirageParticipant> Participants
        {
            get { return _participants; }
        }

        protected OutilsTools.MontreInformation2 _mt = null;

        public TirageAuSort(ICollection<Participant> participants, Phase phase, OutilsTools.MontreInformation2 MI
			, EchelonEnum? ecartement_choisi
			, JudoEntities DC)
		{
			_participants = GetParticipantTirage(participants, phase, ecartement_choisi, DC);
            _mt = MI;
        }

        /// <summary>
        /// on ajoute des informations de lien avec les autres phases de la meme epreuve
        /// </summary>
        protected List<TirageParticipant> GetParticipantTirage(ICollection<Participant> participants
			, Phase phase
			, EchelonEnum? ecartement_choisi
			, JudoEntities DC)
        {
            var list = new List<TirageParticipant>();
            foreach (var item in participants)
            {
                //on recupere les informations de lien au pool
                var participant = new TirageParticipant(item, phase, DC, ecartement_choisi);
                list.Add(participant);
            }

            return list;
        }

        /// <summary>
        /// Returns a new list of the entries that match participant at the chosen level, with null
        /// or any other level comparing clubs; participant itself is included when present.
        /// </summary>
        public static IList<TirageParticipant> GetParticipantEcartement(IList<TirageParticipant> list
			, EchelonEnum? ecartement_choisi
			, TirageParticipant participant)
        {
            switch (ecartement_choisi)
            {
                case EchelonEnum.PAYS:
                    return (from o in list
                            where o.pays == participant.pays
                            select o).ToList();
                case EchelonEnum.LIGUE:
                    return (from o in list
                            where o.ligue == participant.ligue
                            select o).ToList();
                case EchelonEnum.COMITE:
                    return (from o in list
                            where o.comite == participant.comite
                            select o).ToList();
                case EchelonEnum.SECTEUR:
                    return (from o in list
                            where o.secteur == participant.secteur
                            select o).ToList();
                default:
                    return (from o in list
                            where o.club == participant.club
                            select o).ToList();
            }
        }

        #region Méthodes

        /// <summary>
        /// Draws pots indices until pots is empty, so 4 participants receive ranks 0 to 3 in random
        /// order. Each rank is written to the first participant with the same judoka. Sort then
        /// uses the TirageParticipant comparison and reorders _participants in place, which is also
        /// the returned list.
        /// </summary>
        protected IList<TirageParticipant> OrdonnerList()
        {
            var pots = new List<TirageParticipant>();
            foreach (var item in _participants)
            {
                pots.Add(item);
            }
            int index = 0;

            while (pots.Count > 0)
            {
                var rnd = OutilsTirageCalcul.GetRandom(pots.Count, 0);
                _participants.ElementAt(_participants.IndexOf(_participants.FirstOrDefault(o => o.judoka == pots[rnd].judoka)))
                    .random = index;
                index++;
                pots.RemoveAt(rnd);
            }

            ((List<TirageParticipant>)_participants).Sort();
            return _participants;
        }

        /// <summary>
        /// Returns an empty string when the phase has no combats, when the phase or team event is
        /// missing, or when epreuveRef is -1; otherwise it returns the name of the first Epreuve in
        /// this combat's order.
        /// </summary>
        public static string getCategoriePoidsPremièreRencontreCombatProLeague(JudoEntities DC, Combat combat)
        {
            var ret = string.Empty;
            // The second OrderBy is the primary key, so combats sort by numero, with ties broken
            // by debut.
            var lstCombatsPhase = DC.Combat.Where(o => o.phase == combat.phase).OrderBy(o => o.debut).OrderBy(o => o.numero).ToList();
            if (lstCombatsPhase.Count == 0) return ret;
            var phase = DC.Phase.FirstOrDefault(o => o.id == combat.phase);

            if (phase == null)
                return ret;

            var epreuve_equipe = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == phase.epreuve);

            if (epreuve_equipe == null)
                return ret;

            var epreuves = DC.Epreuve.Where(o => o.epreuve_equipe == epreuve_equipe.id).OrderBy(o => o.id).ToList();
            Epreuve epr = null; ;
            if (epreuve_equipe.epreuveRef != -1)
            {

                // The preceding combat is the one numbered one lower in the phase; without one,
                // the order starts at epreuveRef.
                var previousCombat = lstCombatsPhase.FirstOrDefault(o => o.numero == combat.numero - 1);

                var ordre = getOrdreCombatsProLeague2(epreuves, epreuve_equipe.epreuveRef, previousCombat);
                epr = ordre.FirstOrDefault();
                if (epr != null)
                {
                    ret = epr.nom;
                }
            }
            return ret;
        }

        public static List<Epreuve> getOrdreCombatsProLeague2(List<Epreuve> epreuves, int indexDebut, Combat previousCombat = null)
        {
            var ordre = new List<Epreuve>();
            // Within each sexe, names containing '-' come first, because false sorts before true,
            // and each group stays alphabetical since OrderBy is stable.
            var epreuves0 = epreuves.Where(o => o.sexe == 0).OrderBy(o => o.nom).OrderBy(o => o.nom.IndexOf("-") == -1).ToList();
            var epreuves1 = epreuves.Where(o => o.sexe == 1).OrderBy(o => o.nom).OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            var premieres = new List<Epreuve>();
            if (epreuves0.Count > 0) premieres.Add(epreuves0.First());
            if (epreuves1.Count > 0) premieres.Add(epreuves1.First());
            premieres = premieres.OrderBy(o => o.nom).OrderBy(o => o.nom.IndexOf("-") == -1).ToList();

            //on alterne les epreuves des deux sexes en commencant par la premiere
            var alternees = new List<Epreuve>();
            // Interleaves the two sexes by position, starting with the sexe of premieres' first
            // entry; e.g. 3 and 2 events give a0 b0 a1 b1 a2.
            int max = epreuves0.Count > epreuves1.Count ? epreuves0.Count : epreuves1.Count;
            for (int i = 0; i < max; i++)
            {
                if (premieres.First().sexe == 1)
                {
                    if (i < epreuves1.Count) alternees.Add(epreuves1[i]);
                    if (i < epreuves0.Count) alternees.Add(epreuves0[i]);
                }
                else
                {
                    if (i < epreuves0.Count) alternees.Add(epreuves0[i]);
                    if (i < epreuves1.Count) alternees.Add(epreuves1[i]);
                }
            }

            int debut = alternees.IndexOf(epreuves[indexDebut]);
            // The order restarts just past the event the previous combat opened with, wrapping at
            // the end: with 4 events and the previous at index 3, debut becomes 4 and then 0.
            if (previousCombat != null)
            {
                var precedente = alternees.FirstOrDefault(o => o.id == previousCombat.first_rencontre);
                if (precedente != null)
                {
                    debut = alternees.IndexOf(precedente);
                    debut++;
                }
                if (debut >= alternees.Count)
                {
                    debut = debut - alternees.Count;
                }
            }

            // Rotates alternees to start at debut, e.g. debut 2 over A B C D gives C D A B.
            for (int i = debut; i <= alternees.Count - 1; i++)
            {
                ordre.Add(alternees[i]);
            }
            for (int i = 0; i < debut; i++)
            {
                ordre.Add(alternees[i]);
            }
            return ordre;
        }


        #endregion
    }
}
