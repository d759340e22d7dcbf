/*
 * Checks ScoreJujitsu, which reads its state from the JSON stored in the fight's scoresJujitsu and
 * picks its rules from the competition's discipline. "JUJITSU" scores by parts, ippons, waza-ari,
 * shidos and chui, while "JJB" scores as ne-waza with advantages and penalties. Each test builds a
 * TableDeMarque, writes the JSON through the helper, then works on the returned ScoreJujitsu.
 * Winner, tie, end of fight and per-fighter totals are read back from it.
 */
using AppCommissaire.Controles;
using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Score de ju-jitsu : la discipline de la compétition choisit entre ju-jitsu (parties) et ne-waza
    /// </summary>
    [Collection("DialogControleur")]
    public class ScoreJujitsuTests
    {
        /// <summary>
        /// Score relu du JSON du combat (Combat.scoresJujitsu)
        /// </summary>
        private static ScoreJujitsu Jujitsu(TableDeMarque table, string json)
        {
            // The JSON has to be stored before construction, because the parameterless
            // ScoreJujitsu built next is expected to reflect it.
            table.Combat.scoresJujitsu = json;
            return new ScoreJujitsu();
        }

        [Fact]
        public void Jujitsu_LitLeJsonEtCompteLesPoints()
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JUJITSU" }))
            {
                // parties 1 (3 points) et 2 (2 points), un waza-ari, deux shidos de l'adversaire
                ScoreJujitsu score = Jujitsu(table, "{\"ippon1_1_2\":1,\"ippon1_2_1\":1,\"waza1\":1,\"shido2\":2}");
                Assert.Equal((8, 0), (score.GetScore(1), score.GetScore(2)));
                Assert.Equal(1, score.getVainqueurJujitsu());
            }
        }

        /// <summary>
        /// Ippons in all three parts end the fight. Two chui, which the row's comment counts as 6
        /// penalty points, also end it. Five shidos do not. In every row fighter 1's score is 0.
        /// </summary>
        [Theory]
        [InlineData("{\"ippon2_1_1\":1,\"ippon2_2_2\":1,\"ippon2_3_1\":1}", true, 0)]  // les trois parties : ippon
        [InlineData("{\"chui1\":2}", true, 0)]                                         // 6 points de pénalité
        [InlineData("{\"shido1\":5}", false, 0)]
        public void Jujitsu_FinDuCombat(string json, bool fin, int score1)
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JUJITSU" }))
            {
                ScoreJujitsu score = Jujitsu(table, json);
                Assert.Equal((fin, score1), (score.MustStopTimer(), score.GetScore(1)));
            }
        }

        /// <summary>
        /// In the first row both fighters have 4 points, and fighter 1 wins because he took two
        /// parts to one. The second row has no winner.
        /// </summary>
        [Theory]
        [InlineData("{\"ippon1_1_1\":1,\"ippon1_2_1\":1,\"ippon2_1_2\":1,\"waza2\":1}", 1)]  // 4 points chacun : deux parties contre une
        [InlineData("{\"ippon1_1_1\":1,\"ippon2_2_1\":1}", null)]
        public void Jujitsu_Vainqueur_AEgaliteLesPartiesDecident(string json, int? vainqueur)
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JUJITSU" }))
            {
                ScoreJujitsu score = Jujitsu(table, json);
                // The tuple ties the two checks together: isEgalite must be true exactly when
                // getVainqueurJujitsu returns null.
                Assert.Equal((vainqueur, vainqueur == null), (score.getVainqueurJujitsu(), score.isEgalite()));
            }
        }

        [Fact]
        public void NeWaza_AvantageProvisoire_GardeLesAvantagesValides()
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JJB" }))
            {
                ScoreJujitsu score = Jujitsu(table, "{\"avantages1\":2}");
                // An advantage added with the pending flag is kept apart. Avantages1 stays at the
                // 2 read from the JSON, and only Avantages1_tmp becomes 1.
                score.SetScore(1, ScoreElementModifiedEnum.Jujitsu_avantages, ScoreModifiedTypeEnum.Add, true);
                Assert.Equal((2, 1), (score.Avantages1, score.Avantages1_tmp));
            }
        }

        [Fact]
        public void NeWaza_AbsentPerdMalgreLesPenalitesDeLAdversaire()
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JJB" }))
            {
                ScoreJujitsu score = Jujitsu(table, "{\"penalites2\":4}");
                // Marking fighter 1 ABSENT makes fighter 2 the winner, even though fighter 2
                // carries 4 penalties.
                score.SetEtat(EtatCombattantEnum.ABSENT, 1);
                Assert.Equal(2, score.getVainqueurJujitsu());
            }
        }

        /// <summary>
        /// With no age category, 8 additions stop at 4 penalties, end the fight and give the
        /// opponent 100. With "B", 4 penalties leave the fight running and give the opponent 2.
        /// With "M", 8 additions stop at 6 penalties and end the fight.
        /// </summary>
        [Theory]
        [InlineData(null, 8, 4, true, 100)]   // quatrième pénalité : perdu, les suivantes ne comptent plus
        [InlineData("B", 4, 4, false, 2)]     // benjamins et minimes : six ; la quatrième donne 2 points à l'adversaire
        [InlineData("M", 8, 6, true, 100)]
        public void NeWaza_LimiteDePenalitesSelonLAge(string categorieAge, int ajouts, int penalites, bool fin, int score2)
        {
            using (var table = new TableDeMarque(new Competition { type = 2, discipline = "JJB" }))
            {
                // CateAge is set on the table's GestionScoreJujitsu before the score is built. A
                // null CateAge selects the limit of four, and remoteId "B" or "M" raises it to
                // six.
                table.Gestion.GestionScoreJujitsu.CateAge = categorieAge == null ? null : new CategorieAge { remoteId = categorieAge };
                // An empty JSON starts both fighters from a zero score.
                ScoreJujitsu score = Jujitsu(table, "");
                for (int i = 0; i < ajouts; i++)
                {
                    score.SetScore(1, ScoreElementModifiedEnum.Jujitsu_penalites, ScoreModifiedTypeEnum.Add, false);
                }
                Assert.Equal((penalites, fin, score2), (score.Penalites1, score.MustStopTimer(), score.GetScore(2)));
            }
        }
    }
}
