/*
 * Checks the round trips between enum values and their text codes through the Tools.Enum extension
 * methods. Also checks what an unknown code falls back to, and which name a value shared by
 * several members prints under.
 */
using Tools.Enum;
using Xunit;

namespace Tests.Tools
{
    public class EnumTests
    {
        [Theory]
        [InlineData(StatutPaiementEnum.Payé, "PAYE")]
        public void StatutPaiement_CodeAllerRetour(StatutPaiementEnum statut, string code)
        {
            // Payé must map to "PAYE" and back again, so stored codes read back as the same value.
            Assert.Equal(code, statut.ToValue());
            Assert.Equal(statut, code.ByValue());
        }

        [Theory]
        [InlineData("inconnu")]
        public void StatutPaiement_CodeInconnu_ADeterminer(string code)
        {
            // Any unrecognised code falls back to A_DETERMINER rather than throwing, and that
            // value displays as "A déterminer".
            Assert.Equal(StatutPaiementEnum.A_DETERMINER, code.ByValue());
            Assert.Equal("A déterminer", StatutPaiementEnum_Extension.ToString(code.ByValue()));
        }

        [Theory]
        [InlineData("x", EpreuveSexeEnum.MIXTE)]
        public void EpreuveSexe_ByCode(string code, EpreuveSexeEnum sexe)
        {
            Assert.Equal(sexe, EpreuveSexeEnum_Extension.ByCode(code));
            // ByCode must accept whatever ToCode writes, as well as the literal "x".
            Assert.Equal(sexe, EpreuveSexeEnum_Extension.ByCode(sexe.ToCode()));
        }

        [Theory]
        [InlineData("KATA_SHOZEI", CompetitionDisciplineEnum.DISCIPLINE_KATA)]
        public void Discipline_ByString2(string texte, CompetitionDisciplineEnum discipline)
        {
            Assert.Equal(discipline, texte.ByString2());
            // ByString2 must read both the member name and the text that ToString2 produces.
            Assert.Equal(discipline, discipline.ToString2().ByString2());
        }

        /// <summary>
        /// Une valeur à plusieurs noms s'écrit sous son premier nom (trames JudoTV, textes stockés)
        /// </summary>
        [Fact]
        public void ValeurPartagee_ToStringDonneLeNomPrincipal()
        {
            // In each line the expected text differs from the member written, so the printed name
            // follows the value and not the alias used in code.
            Assert.Equal("Equipe", CompetitionTypeEnum.TEAM.ToString());
            Assert.Equal("DISCIPLINE_KATA", CompetitionDisciplineEnum.KATA_SHOZEI.ToString());
            Assert.Equal("Blanc", ConstantCouleur.BLANC.ToString());
            Assert.Equal("POULE", TypePhaseEnum.Poules.ToString());
        }
    }
}
