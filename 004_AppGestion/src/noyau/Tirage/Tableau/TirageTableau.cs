/*
 * Draws a knockout table: participants are ordered and numbered, then a single placement covering
 * every table position is split again and again until each piece covers one position. Each piece
 * holding exactly one participant maps that participant to its position. A failed split restarts
 * the whole draw with a new ordering, and after 50 such retries the nbCombatMax limit passed to
 * each split is lowered by one.
 */
using AppGestion.noyau.model;
using AppGestion.noyau.Tirage.Poule;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Enum;

namespace AppGestion.noyau.Tirage.Tableau
{
    public class TirageTableau : TirageAuSort, ITirageAuSort
    {
        public TirageTableau(ICollection<Participant> participants, Phase phase, global::Tools.Outils.OutilsTools.MontreInformation2 MI, EchelonEnum? ecartement_choisi, JudoEntities DC) : base(participants, phase, MI, ecartement_choisi, DC)
        {
         
        }

        public IDictionary<int, int> LanceTirage(EchelonEnum? ecartement_choisi, Phase phase)
        {
            if (_mt != null) { _mt(true, "début du tirage"); }
            _participants = this.OrdonnerList();
            int c = 0;
         
            foreach (var p in _participants)
            {
                // ordreTirage numbers the ordered list from 1, so the first participant gets 1.
                p.ordreTirage = ++c;
            }
            EchelonEnum ecartement = EchelonEnum.A;
            if (ecartement_choisi!=null) { ecartement = (EchelonEnum)ecartement_choisi; }
            int nbCombatMax = 8;
            int nbEssai = 0;
            bool reussite = false;
            List<TiragePlacementTableau> combats = new List<TiragePlacementTableau>();
            while (!reussite)
            {
                reussite = true;
                combats.Clear();
                // The root spans position 1 up to CalculeJmax of the participant count and starts
                // with every participant.
                TiragePlacementTableau racine1 = new TiragePlacementTableau(1, noyau.Tools.OutilsTirageCalcul.CalculeJmax(_participants.Count()));
                foreach (TirageParticipant p in _participants)
                {
                    racine1.Participants.Add(p);
                }
                
                combats.Add(racine1);
                // découpage
                while (reussite && (combats.FirstOrDefault().PositionMax != combats.FirstOrDefault().PositionMin))
                {
                    App.DoEvents();
                    List<TiragePlacementTableau> combats2 = new List<TiragePlacementTableau>();
                    var nbSerieSuperieur = this._participants.Count(o => o.serie != 0);
                    // Asks for a second seed split while half the seeded participants (serie not
                    // 0) outnumber the current placements, e.g. 6 seeded over 2 placements gives 3
                    // > 2.
                    bool demande2Serie = (nbSerieSuperieur / 2) > combats.Count();
                    foreach (TiragePlacementTableau combat in combats)
                    {

                      

                        var combatsF = combat.Decoupe(ecartement_choisi, nbCombatMax, demande2Serie);
                        // A null result means this placement could not be split; reussite stays
                        // false, so the outer loop rebuilds from the root.
                        if (combatsF == null)
                        {
                            reussite = false;
                            if (nbEssai < 50)
                            {
                                _participants = this.OrdonnerList();
                                c = 0;
                                foreach (var job in _participants) job.ordreTirage = ++c;
                                nbEssai++;
                            }
                            else
                            {
                                nbEssai = 0;
                                nbCombatMax -= 1 ;
                            }
                            
                            // Leaving the foreach also ends the split loop, because reussite is
                            // now false.
                            break;
                        }
                        else
                        {
                            foreach (var combatr in combatsF)
                            {
                                combats2.Add(combatr);
                            }
                            
                        }
                    }
                    combats.Clear();
                    foreach (var a in combats2)
                    {
                        combats.Add(a);
                    }
                }
            }
            //placement
            IDictionary<int, int> placement = new Dictionary<int, int>();
            foreach (TiragePlacementTableau combat1 in combats)
            {
                // Placements with no participant are skipped and get no entry; Add throws if the
                // same judoka value appears twice.
                if (combat1.Participants.Count == 1)
                {
                    placement.Add(combat1.Participants.FirstOrDefault().judoka, combat1.PositionMin);
                }
            }
            return placement;
        }
    }
}
