/*
 * Checks judo scoring on Score through TableDeMarque without WPF, plus two helpers next to it:
 * FileTools.SaveFile and the Pro League fight order of Outils. SetScore's last flag marks a point
 * as pending during an osaekomi until ValidOsaekomi keeps or drops it. Results are read as kept
 * totals, pending totals (_tmp) or rencontre strings such as "020-0". The save test writes real
 * files under the save directory and deletes them in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using AppCommissaire.Controles;
using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Tools.Outils;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Score d'un combat de judo (sans WPF : GestionScore, GestionTemps et les fenêtres en dépendent)
    /// </summary>
    [Collection("DialogControleur")]
    public class ScoreTests
    {
        /// <summary>
        /// Official competitions (type2 2) cap Ippon1 at one and Pro League (type2 3) caps it at
        /// two. Three additions show where the cap stops counting.
        /// </summary>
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
                // GetScoreRencontre already counts the pending waza-ari: one kept plus one pending
                // gives "020-0".
                Assert.Equal("020-0", score.GetScoreRencontre(1));

                // Le second waza-ari validé fait les deux waza-ari du combat ; l'osaekomi annulé ne laisse rien
                score.ValidOsaekomi(1, true);
                // Validating fighter 1 moves its pending waza-ari into Waza1. Cancelling fighter 2
                // clears Yuko2_tmp and leaves Yuko2 at 0.
                score.ValidOsaekomi(2, false);
                // Two kept waza-ari stay as Waza1 = 2: Ippon1 stays 0 and DisplayAver1 stays
                // false.
                Assert.Equal((2, 0, 0, false), (score.Waza1, score.Waza1_tmp, score.Ippon1, score.DisplayAver1));
                Assert.Equal((0, 0), (score.Yuko2, score.Yuko2_tmp));
            }
        }

        [Fact]
        public void Osaekomi_DeuxWazaAriEnAttente_TousDeuxValides()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                Score score = table.Score;
                score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, true);
                // One validation moves both pending waza-ari, not only the last one added.
                score.ValidOsaekomi(1, true);
                Assert.Equal((2, 0), (score.Waza1, score.Waza1_tmp));
            }
        }

        [Fact]
        public void SauvegardeComplete_NeReecritPasUnePartieEnAttente()
        {
            // The data directories must exist before paths under SaveCSDirectory are built and
            // written.
            FileAndDirectTools.InitDataDirectories();
            string judokas = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileJudokas + ConstantFile.ExtensionXML;
            string tout = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCSAll + ConstantFile.ExtensionXML;
            try
            {
                // judokas.xml ouvert ailleurs : sa sauvegarde reste en attente jusqu'à la suivante
                using (new System.IO.FileStream(judokas, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
                {
                    // The FileShare.None stream holds judokas.xml open, so this save cannot write
                    // it and is left waiting.
                    global::AppCommissaire.Tools.FileTools.SaveFile(new System.Xml.Linq.XElement("valeur"), ConstantFile.FileJudokas);
                }
                // La sauvegarde complète efface les parties : relues après elle, elles la remplaceraient
                global::AppCommissaire.Tools.FileTools.SaveFile(new System.Xml.Linq.XElement("valeur"), ConstantFile.FileCSAll);
                // FileMode.Create left an empty judokas.xml behind. Its absence after the full
                // save shows that the full save deleted the part file and that the waiting save
                // did not write it afterwards.
                Assert.Equal((true, false), (System.IO.File.Exists(tout), System.IO.File.Exists(judokas)));
            }
            finally
            {
                // This runs even when an assert fails, so both files are removed whatever the
                // outcome.
                System.IO.File.Delete(judokas);
                System.IO.File.Delete(tout);
            }
        }

        /// <summary>
        /// If fighter 2 abandons, is expelled or gets a third shido, fighter 1's public score
        /// becomes "100-0". Two shidos, or VAINQUEUR on fighter 2, leave it at "000-0". Fighter 2's
        /// own string ends in A, X or the shido count.
        /// </summary>
        [Theory]
        [InlineData(EtatCombattantEnum.ABANDON, 0, "100-0", "000-A")]
        [InlineData(EtatCombattantEnum.EXPULSION, 0, "100-0", "000-X")]
        [InlineData(EtatCombattantEnum.PARTICIPANT, 3, "100-0", "000-3")]   // troisième shido
        [InlineData(EtatCombattantEnum.PARTICIPANT, 2, "000-0", "000-2")]
        [InlineData(EtatCombattantEnum.VAINQUEUR, 0, "000-0", "000-0")]   // case vainqueur cochée
        public void EtatOuTroisiemeShido_DonnentLIpponALAdversaire(EtatCombattantEnum etat2, int shidos2, string public1, string score2)
        {
            // Le score enregistré en Pro League (getScoresProLeague, que GestionCombat.SaveRencontre appelle) suit la même règle
            Assert.Equal(public1 == "100-0", OutilsTools.getScoresProLeague(0, 0, 0, 0, EtatCombattantEnum.Normal, 0, 0, 0, shidos2, etat2)[0] == 100);
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                table.Score.SetEtat(etat2, 2);
                for (int i = 0; i < shidos2; i++)
                {
                    table.Score.SetScore(2, ScoreElementModifiedEnum.Shido, ScoreModifiedTypeEnum.Add, false);
                }
                // The state is set before the shidos are added, as the rows expect both to
                // combine.
                Assert.Equal((public1, score2), (table.Score.GetScorePublicRencontre(1), table.Score.GetScoreRencontre(2)));
            }
        }

        /// <summary>
        /// Three shidos for one fighter still leave a golden score; the fourth ends it.
        /// </summary>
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

        [Fact]
        public void OrdreProLeague_GardeLesCategoriesEnPlus()
        {
            // Trois catégories d'un sexe pour deux de l'autre ; le tirage tombe sur la troisième
            List<Epreuve> epreuves = new List<Epreuve>
            {
                new Epreuve { id = 1, nom = "-52", sexe = 0 }, new Epreuve { id = 2, nom = "-57", sexe = 0 },
                new Epreuve { id = 3, nom = "-60", sexe = 1 }, new Epreuve { id = 4, nom = "-66", sexe = 1 }, new Epreuve { id = 5, nom = "-73", sexe = 1 },
            };
            // With 4 as second argument, the expected order puts epreuve 5, the third sexe-1
            // category with no counterpart, first. The rest then alternates between the sexes in
            // list order: 1, 3, 2, 4.
            Assert.Equal(new[] { 5, 1, 3, 2, 4 }, global::AppCommissaire.noyau.Outils.getOrdreCombatsProLeague2(epreuves, 4).Select(o => o.id));
        }
    }
}
