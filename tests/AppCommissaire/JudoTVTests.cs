/*
 * Checks the frames that the JudoTV output sends over UDP for a test scoreboard. Each test drives
 * the score or the controller through a TableDeMarque, then reads the next received frame with
 * Trame() as an array of fields. Frames start with the mat number and a message code (SCO, MED,
 * TEST), so the asserts compare fixed slices by index. All tests share the "DialogControleur"
 * collection, so xUnit runs them one at a time alongside the other tests of that collection.
 */
using AppCommissaire.noyau.Enum;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Xunit;

namespace Tests.AppCommissaire
{
    /// <summary>
    /// Trames JudoTV (GestionJudoTV par ClientUDP) reçues sur une socket UDP de 127.0.0.1
    /// </summary>
    [Collection("DialogControleur")]
    public class JudoTVTests
    {
        [Fact]
        public void ScoreValide_EnvoieSCO_OsaekomiEnCoursNEnvoieRien()
        {
            using (var table = new TableDeMarque(new Competition { id = 3, nom = "Open", type = 2 }))
            {
                // The ippon added with the last flag set stays pending as an osaekomi and sends
                // nothing. ValidOsaekomi(1, false) then drops it, so the first frame read reflects
                // only the later waza-ari, giving "010-0" for fighter 1.
                table.Score.SetScore(1, ScoreElementModifiedEnum.Ippon, ScoreModifiedTypeEnum.Add, true);
                table.Score.ValidOsaekomi(1, false);
                table.Score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);

                string[] trame = table.Trame();
                // The slices are C# ranges with an exclusive end: [..2] is fields 0 and 1, and
                // [3..6] is fields 3 to 5, so field 2 is not checked.
                Assert.Equal(new[] { "05", "SCO" }, trame[..2]);
                Assert.Equal(new[] { "010-0", "000-0", "3" }, trame[3..6]);
                Assert.Equal(new[] { "Individuel", "1%%FINALE", "7##0" }, trame[9..12]);
                Assert.Equal(new[] { "1", "", "DUPONT", "Jean" }, trame[22..26]);
            }
        }

        [Fact]
        public void Score_CompetitionDeLEpreuveDuCombat()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                // phase 4 de l'épreuve 10, qui appartient à la compétition 3
                table.Combat.phase = 4;
                // The competition is reached through the fight's phase 4, its epreuve 10 and then
                // that epreuve's competition 3. The Competition passed to TableDeMarque is not
                // used for this, since it has no id here. Fields 5 to 7 are expected to match the
                // id, remoteId and nom of competition 3.
                table.DC.ServerData.Deroulement.Phases.Add(new Phase { id = 4, epreuve = 10 });
                table.DC.ServerData.Organisation.Epreuves.Add(new Epreuve { id = 10, competition = 3, nom = "-73" });
                table.DC.ServerData.Organisation.Competitions.Add(new Competition { id = 3, remoteId = "", nom = "Open", type = 2 });
                table.Score.SetScore(1, ScoreElementModifiedEnum.WazaAri, ScoreModifiedTypeEnum.Add, false);

                Assert.Equal(new[] { "3", "", "Open" }, table.Trame()[5..8]);
            }
        }

        [Fact]
        public void Medical_EnvoieMEDPuisLeScore()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                // Setting fighter 2 to MEDICAL yields two frames in order. First comes MED with
                // the fighter number in field 3, then a SCO in which fighter 2's score ends in
                // "M".
                table.Score.SetEtat(EtatCombattantEnum.MEDICAL, 2);

                string[] med = table.Trame();
                Assert.Equal(("05", "MED", "2"), (med[0], med[1], med[3]));
                string[] sco = table.Trame();
                Assert.Equal(("SCO", "000-0", "000-M"), (sco[1], sco[3], sco[4]));
            }
        }

        [Fact]
        public void Test_EnvoieLeNumeroDuTapis()
        {
            using (var table = new TableDeMarque(new Competition { type = 2 }))
            {
                table.DC.GestionJudoTV.EnvoieTest();
                // The test frame holds a single field, so joining with commas gives exactly the
                // expected text.
                Assert.Equal("TEST Tapis05", string.Join(",", table.Trame()));
            }
        }
    }
}
