using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Tools;
using Xunit;

namespace Tests.AppGestion
{
    public class TirageTests
    {
        [Fact]
        public void TableauDirect_UnCombatDeMoinsQueDeJudokas()
        {
            Assert.Equal((3, 8, 4), (OutilsTirageCalcul.CalculeNiveau(5), OutilsTirageCalcul.CalculeJmax(5), OutilsTirageCalcul.CalculeNbCombatsTableauDirect(5)));
        }

        [Fact]
        public void Poules_SerpentinEtNombreDeCombats()
        {
            Assert.Equal(new[] { 1, 2, 3, 4, 4, 3, 2, 1, 1, 2, 3, 4 }, Enumerable.Range(1, 12).Select(p => OutilsTirageCalcul.CalculeNumeroPoule(p, 4)));
            Assert.All(Enumerable.Range(1, 12), p => Assert.Equal(p, OutilsTirageCalcul.CalculePosition(OutilsTirageCalcul.CalculeNumeroPoule(p, 4), (p - 1) / 4, 4)));
            // 10 judokas en 3 poules : 4, 3 et 3, soit 6 + 3 + 3 combats
            Assert.Equal(12, OutilsTirageCalcul.CalculeNbCombatsPoules(10, 3));
        }

        /// <summary>
        /// Référence d'une case du tableau d'après son niveau et sa position (PhaseIndividuelle, PhaseEquipe)
        /// </summary>
        [Fact]
        public void Reference_DUneCaseDuTableau()
        {
            Assert.Equal("1.2.1", OutilsTirageCalcul.CalculeRef(3, 2, false));
        }

        /// <summary>
        /// Cases du repêchage : une sur deux prend la référence inversée ; seules les cases valides au niveau
        /// de repêchage ont un combat, rattaché à leur case père du tableau principal
        /// </summary>
        [Fact]
        public void Repechage_CasesSourcesEtPere()
        {
            Assert.Equal("1.1.2", OutilsTirageCalcul.InverseRef("1.2.1"));
            Assert.True(OutilsTirageCalcul.estValideRepechage("1.2.2.2", 1));
            Assert.False(OutilsTirageCalcul.estValideRepechage("1.2.1.2", 1));
            Assert.Equal("1.2", OutilsTirageCalcul.CalculeRefPere("1.2.1", 1));
        }

        [Fact]
        public void FormatPoules_RepartitionEtQualifies()
        {
            FormatPoules f = new FormatPoules();
            f.CalculeNbPoules(10, 4);
            Assert.Equal((1, 4, 2, 3), (f.nbpouComplet, f.tailleComplet, f.nbpouIncomplet, f.taillenIncomplet));
            Assert.Equal(4, f.GetNbQualifie(1, 2));
            Assert.Equal(10, f.GetNbQualifie(5, 5));
            f.CalculeNbPoules(10, 1);
            Assert.Equal(0, f.nbpoules);
            Assert.Null(FormatPoules.GetFormatByPoule(10, 0));
        }

        private static QualifieStruct Q(int poule, int classement, bool selectable)
        {
            return new QualifieStruct { participant = new Participant { poule = poule, classementFinal = classement, judoka = poule * 10 + classement }, selectable = selectable };
        }

        [Fact]
        public void Qualifies_PoulesCompletesOuNonEtExAequo()
        {
            Phase phase = new PhaseIndividuelle { nbPoules = 2, nbJudokaPoule = 3, nbQualifieMax = 2, nbQualifieMin = 1 };
            // poule 1 complète (2 places, ex aequo à la 2e) ; poule 2 incomplète (1 place), son premier ne peut pas être choisi
            IList<QualifieStruct> participants = new List<QualifieStruct> { Q(1, 1, true), Q(1, 2, true), Q(1, 2, true), Q(2, 1, false), Q(2, 2, true) };
            Assert.Equal(new[] { 1, 2, 2, 2 }, OutilsClassement.GetQualifiePoule(participants, phase).Select(o => o.participant.classementFinal));
            Assert.Equal(22, OutilsClassement.GetQualifiePoule(participants, phase, 2).Single().participant.judoka);
            // tableau : les 2 meilleurs choisissables toutes poules confondues, plus les ex aequo
            Assert.Equal(4, OutilsClassement.GetQualifieTableau(participants, phase).Count);
        }

        /// <summary>
        /// Une poule dont tous les participants sont absents ne qualifie personne, les autres qualifient
        /// </summary>
        [Fact]
        public void Qualifies_PouleToutAbsente_LesAutresQualifient()
        {
            Phase phase = new PhaseIndividuelle { nbPoules = 2, nbJudokaPoule = 2, nbQualifieMax = 1, nbQualifieMin = 1 };
            IList<QualifieStruct> participants = new List<QualifieStruct> { Q(1, 1, false), Q(1, 2, false), Q(2, 1, true), Q(2, 2, true) };
            Assert.Equal(21, OutilsClassement.GetQualifiePoule(participants, phase).Single().participant.judoka);
        }
    }
}
