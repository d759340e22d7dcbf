using System.Linq;
using System.Xml.Linq;
using AppCommissaire.Controles;
using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Score d'un combat de judo (sans WPF : GestionScore, GestionTemps et les fenêtres en dépendent)
    /// </summary>
    [Collection("DialogControleur")]
    public class ScoreTests
    {
        [Theory]
        [InlineData(2, 1)]  // officielle : un ippon au plus
        [InlineData(3, 2)]  // pro league : deux
        public void Ippon_PlafonneSelonLaCompetition(int type2, int ippons)
        {
            using (var table = new TableDeMarque(new Competition { type = 2, type2 = type2 }))
            {
                for (int i = 0; i < 3; i++)
                {
                    table.Score.SetScore(NumJudoka.Judoka_1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, false);
                }
                Assert.Equal(ippons, table.Score.Ippon1);
            }
        }

        [Fact]
        public void Osaekomi_ValideDevientScore_AnnuleDisparait()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                Score score = table.Score;
                score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                score.SetScore(2, ScoreElementModifiedEnum.Yuko, ScoreModifiedTypeEnum.Add, true);
                Assert.Equal("020-0", score.GetScoreRencontre(1));

                // Le second waza-ari validé fait les deux waza-ari du combat ; l'osaekomi annulé ne laisse rien
                score.ValidOsaekomi(1, true);
                score.ValidOsaekomi(2, false);
                Assert.Equal((2, 0, 0, false), (score.Waza1, score.Waza1_tmp, score.Ippon1, score.DisplayAver1));
                Assert.Equal((0, 0), (score.Yuko2, score.Yuko2_tmp));
            }
        }

        [Theory]
        [InlineData(EtatCombattantEnum.ABANDON, 0, "100-0", "000-A")]
        [InlineData(EtatCombattantEnum.EXPULSION, 0, "100-0", "000-X")]
        [InlineData(EtatCombattantEnum.PARTICIPANT, 3, "100-0", "000-3")]   // troisième shido
        [InlineData(EtatCombattantEnum.PARTICIPANT, 2, "000-0", "000-2")]
        public void EtatOuTroisiemeShido_DonnentLIpponALAdversaire(EtatCombattantEnum etat2, int shidos2, string public1, string score2)
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                table.Score.SetEtat(etat2, 2);
                for (int i = 0; i < shidos2; i++)
                {
                    table.Score.SetScore(2, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                }
                Assert.Equal((public1, score2), (table.Score.GetScorePublicRencontre(1), table.Score.GetScoreRencontre(2)));
            }
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(4, false)]  // le quatrième shido termine le golden score
        public void GoldenScore_AEgaliteJusquAuQuatriemeShido(int shidos1, bool golden)
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                for (int i = 0; i < shidos1; i++)
                {
                    table.Score.SetScore(1, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                }
                Assert.Equal(golden, table.Score.HasGoldenScore());
            }
        }

        /// <summary>
        /// Ce que GestionCombat.SaveCombat enregistre (elle finit par la fenêtre des spectateurs) et
        /// envoie au serveur, relu comme TraitementCS.SaveResultatCombats le relit
        /// </summary>
        [Fact]
        public void CombatEnregistre_XmlLuParLeServeur()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                Score score = table.Score;
                score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);
                score.SetScore(1, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                score.SetEtat(EtatCombattantEnum.HANSOKU, 2);
                table.Combat.Save(null, score.Ippon1 * 100 + score.Waza1 * 10 + score.Yuko1, score.Ippon2 * 100 + score.Waza2 * 10 + score.Yuko2,
                    score.Kinza1, score.Kinza2, score.Shido1, score.Shido2, 0, 0, score.EtatCombattant1, score.EtatCombattant2, table.DC.ServerData);

                XElement combat = new XElement("valeur", table.Combat.ToXml(table.DC.ServerData)).Element("combat");
                XElement[] cotes = combat.Elements("score").ToArray();
                Assert.Equal(("7", "1"), (combat.Attribute("id").Value, combat.Attribute("vainqueur").Value));
                Assert.Equal(("1", "10", "1"), (cotes[0].Attribute("judoka").Value, cotes[0].Attribute("score").Value, cotes[0].Attribute("penalite").Value));
                Assert.Equal(EtatCombattantEnum.Hors_Combat, (EtatCombattantEnum)int.Parse(cotes[1].Attribute("etat").Value));
                Assert.NotNull(combat.Attribute("date_fin"));
            }
        }
    }
}
