/*
 * Checks how bout results become points and winners. Rencontre scores its winner and loser from
 * scores, penalties and each fighter's state, and Save derives the winner from the scores.
 * UpdateCombat totals the bouts of one Combat into that team fight, using the competition's team
 * rule. The Equipes helper builds a shared fixture of one team fight with two decided bouts, which
 * the UpdateCombat tests query or extend.
 */
using System.Linq;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using Tools.Enum;
using Xunit;

namespace Tests.KernelImpl
{
    public class ResultatsTests
    {
        /// <summary>
        /// In the third row the loser's 21 counts for nothing because of three penalties: the
        /// winner gets 100 and the loser is held at 10. In the fourth row the loser forfeits (state
        /// 3), so 112 minus the 100 ippon leaves the loser 12.
        /// </summary>
        [Theory]
        [InlineData(100, 10, 0, 0, 1, 100, 10)]   // ippon
        [InlineData(10, 1, 0, 0, 1, 10, 1)]       // waza-ari
        [InlineData(0, 21, 0, 3, 1, 100, 10)]     // trois pénalités du perdant, qui avait plus de waza-ari : ramené à 10
        [InlineData(0, 112, 0, 0, 3, 100, 12)]    // forfait du perdant ; son ippon ne compte pas
        public void Rencontre_ScoresDuVainqueurEtDuPerdant(int score1, int score2, int penalite1, int penalite2, int etat2, int gagnant, int perdant)
        {
            Rencontre r = new Rencontre { judoka1 = 1, judoka2 = 2, vainqueur = 1, score1 = score1, score2 = score2,
                penalite1 = penalite1, penalite2 = penalite2, etatJ1 = 1, etatJ2 = etat2 };
            Assert.Equal(gagnant, r.CalculeScore());
            Assert.Equal(perdant, r.CalculeScorePerdant());
        }

        [Theory]
        [InlineData(1, 13, 13)]     // égalité : chacun ses points
        [InlineData(3, 100, 0)]     // forfait du côté 2 : 100 au côté 1
        public void Rencontre_Egalite(int etat2, int points1, int points2)
        {
            Rencontre r = new Rencontre { judoka1 = 1, judoka2 = 2 };
            // int.MinValue as the winner argument is the no-winner value that Save itself produces
            // for equal scores, as the next test shows.
            r.Save(int.MinValue, 13, 13, 0, 0, 0, 0, EtatCombattantEnum.Normal, (EtatCombattantEnum)etat2);
            // In a draw each side keeps its own 13. When side 2 forfeits, side 1 takes 100 and
            // side 2 gets 0.
            Assert.Equal((points1, points2), (r.CalculScoreWithEgalite(1), r.CalculScoreWithEgalite(2)));
        }

        [Fact]
        public void Rencontre_Save_DeduitLeVainqueur()
        {
            Rencontre r = new Rencontre { judoka1 = null, judoka2 = 2 };
            // Only judoka2 is set and scores 100 to 0, so Save names 2 the winner and sets etat to
            // 1.
            r.Save(null, 0, 100);
            Assert.Equal((2, 1), (r.vainqueur, r.etat));
            // Named arguments leave the other parameters at their defaults. Equal scores of 10
            // mean no winner, stored as int.MinValue.
            r.Save(score1: 10, score2: 10);
            Assert.Equal(int.MinValue, r.vainqueur);
        }

        /// <summary>
        /// Rencontre d'équipes 100 contre 200 : une victoire chacune, 100 points contre 10
        /// </summary>
        private static JudoData Equipes(int reglement)
        {
            // Odd judokas 1 and 3 belong to team 100 and even ones to team 200. Bout 11 goes to 1
            // with 100 points and bout 12 to 4 with 10, so each team has one win and the points
            // are 100 to 10.
            JudoData DC = new JudoData();
            DC.competition = new Competition { type = 1, reglementEquipe = reglement };
            DC.Deroulement.Combats.Add(new Combat { id = 1, participant1 = 100, participant2 = 200 });
            DC.Participants.Judokas.AddRange(new[] { 1, 2, 3, 4 }.Select(i => new Judoka { id = i, equipe = i % 2 == 1 ? 100 : 200 }));
            DC.Deroulement.Rencontres.Add(new Rencontre { id = 11, combat = 1, judoka1 = 1, judoka2 = 2, vainqueur = 1, score1 = 100, etatJ1 = 1, etatJ2 = 1 });
            DC.Deroulement.Rencontres.Add(new Rencontre { id = 12, combat = 1, judoka1 = 3, judoka2 = 4, vainqueur = 4, score2 = 10, etatJ1 = 1, etatJ2 = 1 });
            return DC;
        }

        /// <summary>
        /// With rule 0 the tied wins are broken on points, giving team 100. With rule 1 there is
        /// still no winner (int.MinValue) despite the points gap.
        /// </summary>
        [Theory]
        [InlineData(0, 100)]
        [InlineData(1, int.MinValue)]
        public void Rencontre_UpdateCombat_VictoiresPuisPoints(int reglement, int vainqueur)
        {
            JudoData DC = Equipes(reglement);
            // Calling it from either bout updates the parent Combat in place and returns that same
            // instance.
            Combat combat = DC.Deroulement.Rencontres.First().UpdateCombat(null, DC);
            Assert.Same(DC.Deroulement.Combats.Single(), combat);
            Assert.Equal((vainqueur, 1, 1, 100, 10), (combat.vainqueur.Value, combat.nbVictoire1, combat.nbVictoire2, combat.score1, combat.score2));
        }

        [Fact]
        public void Rencontre_UpdateCombat_RencontreAJouer()
        {
            JudoData DC = Equipes(0);
            // An undecided third bout makes UpdateCombat return null and leaves the combat's
            // winner unset.
            DC.Deroulement.Rencontres.Add(new Rencontre { id = 13, combat = 1, judoka1 = 1, judoka2 = 4 });
            Assert.Null(DC.Deroulement.Rencontres.First().UpdateCombat(null, DC));
            Assert.Null(DC.Deroulement.Combats.Single().vainqueur);
        }

        /// <summary>
        /// For type 2 the scores decide: 10 to 0 gives participant 11, and 0 to 0 gives no winner.
        /// For type 1 (teams) 2 wins to 1 gives 12, even though the points are 100 to 10.
        /// </summary>
        [Theory]
        [InlineData(2, 10, 0, 1, 2, 11)]
        [InlineData(2, 0, 0, 1, 1, null)]
        [InlineData(1, 100, 10, 1, 2, 12)]   // équipes : les victoires d'abord
        public void Combat_Save_DeduitLeVainqueur(int type, int score1, int score2, int victoires1, int victoires2, int? vainqueur)
        {
            JudoData DC = new JudoData { competition = new Competition { type = type } };
            Combat c = new Combat { participant1 = 11, participant2 = 12 };
            c.Save(null, score1, score2, 0, 0, 0, 0, victoires1, victoires2, EtatCombattantEnum.Normal, EtatCombattantEnum.Normal, DC);
            Assert.Equal(vainqueur, c.vainqueur);
        }
    }
}
