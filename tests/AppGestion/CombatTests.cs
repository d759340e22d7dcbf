/*
 * Checks Combat.Save, which records a result and decides the winner, and Combat.Update, which
 * moves winners and losers along the bracket sheets (Feuille). Update receives the whole combat
 * list by ref and collects every combat it changes in modifies. The tests pass a new SansBase
 * wherever a base is expected.
 */
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
using Tools.Enum;
using Xunit;

namespace Tests.AppGestion
{
    public class CombatTests
    {
        /// <summary>
        /// With no given winner, the scores decide: 10 to 0 gives 11, and a 10 to 10 tie gives
        /// null. In team matches the victories count before the score: 100 to 10 with 1 to 2
        /// victories gives 12. int.MinValue is kept as given. A virtual combat keeps its preset
        /// winner 11 even when 12 is given.
        /// </summary>
        [Theory]
        [InlineData(null, 10, 0, 0, 0, false, 11)]
        [InlineData(null, 10, 10, 0, 0, false, null)]          // égalité : pas de vainqueur
        [InlineData(null, 100, 10, 1, 2, false, 12)]           // rencontre d'équipes : les victoires d'abord
        [InlineData(int.MinValue, 0, 0, 0, 0, false, int.MinValue)]
        [InlineData(12, 0, 0, 0, 0, true, 11)]                 // combat virtuel : résultat automatique gardé
        public void Save_Vainqueur(int? vainqueur, int score1, int score2, int victoires1, int victoires2, bool virtuel, int? attendu)
        {
            // Only virtual combats start with a winner (11), which the last row expects to survive
            // Save.
            Combat c = new Combat { participant1 = 11, participant2 = 12, virtuel = virtuel, vainqueur = virtuel ? 11 : (int?)null };
            c.Save(vainqueur, score1, score2, 0, 0, 0, 0, victoires1, victoires2, EtatCombattantEnum.Normal, EtatCombattantEnum.Normal, new SansBase(), false);
            Assert.Equal(attendu, c.vainqueur);
        }

        /// <summary>
        /// Demi-finales 1.1.1 et 1.1.2 vers la finale 1.1 ; leurs perdants vers le repêchage 2.1 ;
        /// le combat 5 (poule) n'a pas de feuille
        /// </summary>
        private static (IList<Combat>, IList<Feuille>) Tableau()
        {
            IList<Combat> combats = new List<Combat> {
                new Combat { id = 1, participant1 = 11, participant2 = 12 }, new Combat { id = 2, participant1 = 13, participant2 = 14 },
                new Combat { id = 3 }, new Combat { id = 4 }, new Combat { id = 5, participant1 = 15, participant2 = 16 } };
            // "0" in ref1 or ref2 means a sheet with no source combat. Sheet 4 is a repechage
            // that, per the asserts, receives both semi-final losers.
            IList<Feuille> feuilles = new List<Feuille> {
                new Feuille { id = 1, combat = 1, phase = 20, reference = "1.1.1", niveau = 2, ref1 = "0", ref2 = "0" },
                new Feuille { id = 2, combat = 2, phase = 20, reference = "1.1.2", niveau = 2, ref1 = "0", ref2 = "0" },
                new Feuille { id = 3, combat = 3, phase = 20, reference = "1.1", niveau = 1, ref1 = "1.1.1", ref2 = "1.1.2" },
                new Feuille { id = 4, combat = 4, phase = 20, reference = "2.1", repechage = true, ref1 = "1.1.1", ref2 = "perdant.1.1.2.2" } };
            return (combats, feuilles);
        }

        [Fact]
        public void Update_VainqueurEtPerdantAvancent()
        {
            (IList<Combat> combats, IList<Feuille> feuilles) = Tableau();
            IList<Combat> modifies = new List<Combat>();
            // Combat 1 is saved with 11 as winner. Combat 2 gets no winner and 0 to 10, so Save
            // picks 14 from the scores.
            combats[0].Save(11, 100, 0, 0, 0, 0, 0, 0, 0, EtatCombattantEnum.Normal, EtatCombattantEnum.Normal, new SansBase(), true);
            combats[0].Update(new SansBase(), feuilles, ref combats, ref modifies);
            combats[1].Save(null, 0, 10, 0, 0, 0, 0, 0, 0, EtatCombattantEnum.Normal, EtatCombattantEnum.Normal, new SansBase(), true);
            combats[1].Update(new SansBase(), feuilles, ref combats, ref modifies);

            // Both Updates touch combats 3 and 4, yet each appears once, so modifies takes no
            // duplicates.
            Assert.Equal(new[] { 3, 4 }, modifies.Select(o => o.id));
            // The winner of 1.1.1 fills participant1 of the final and the winner of 1.1.2 fills
            // participant2.
            Assert.Equal((11, 14), (combats[2].participant1, combats[2].participant2));
            Assert.Equal((12, 13), (combats[3].participant1, combats[3].participant2));
        }

        [Fact]
        public void Update_SansVainqueur_PersonneNAvance()
        {
            (IList<Combat> combats, IList<Feuille> feuilles) = Tableau();
            IList<Combat> modifies = new List<Combat>();
            // The 99 is placed beforehand to show that Update clears a slot whose source has no
            // winner.
            combats[2].participant2 = 99;
            // Double forfeit with int.MinValue as winner: nobody advances, and the slots fed by
            // combat 2 become null.
            combats[1].Save(int.MinValue, 0, 0, 0, 0, 0, 0, 0, 0, EtatCombattantEnum.Forfait, EtatCombattantEnum.Forfait, new SansBase(), true);
            combats[1].Update(new SansBase(), feuilles, ref combats, ref modifies);
            // Combat 5 has no sheet, so its Update adds nothing and the count stays at 2.
            combats[4].Update(new SansBase(), feuilles, ref combats, ref modifies);

            Assert.Equal(2, modifies.Count);
            Assert.Null(combats[2].participant2);
            Assert.Null(combats[3].participant2);
        }
    }
}
