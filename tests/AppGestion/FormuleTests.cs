/*
 * Tests formula phase building, pool ranking and pool fight order without a database, using
 * in-memory Table<T> lists on a SansBase context. Seed<T> reads one table's seed rows from the
 * update script embedded in the JudoEntities assembly and fills objects by reflection. The phase
 * test feeds those rows to OutilsFormule, so it checks the script itself. CompetitionIndividuelle
 * must run before any code that reads the static DialogControleur.DC. The "DialogControleur"
 * collection keeps these tests from running in parallel with other tests that set that static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.nf;
using AppGestion.noyau.Tools;
using Tools.Enum;
using Xunit;

namespace Tests.AppGestion
{
    /// <summary>
    /// Formules de update.sql et phases d'une épreuve, sans base : les tables sont des listes en mémoire
    /// </summary>
    [Collection("DialogControleur")]
    public class FormuleTests
    {
        /// <summary>
        /// Contrôleur de la compétition (individuelle, non officielle) que lisent OutilsFormule et FormatPoules
        /// </summary>
        private static void CompetitionIndividuelle()
        {
            // GetUninitializedObject skips every constructor, so every field stays at its default;
            // only _competition is then filled by reflection.
            DialogControleur.DC = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(ControleurIndividuel));
            typeof(DialogControleur).GetField("_competition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(DialogControleur.DC, new Competition());
        }

        /// <summary>
        /// Lignes du seed d'une table dans update.sql (INSERT INTO ... FROM (VALUES ...) AS v (colonnes))
        /// </summary>
        private static List<T> Seed<T>() where T : new()
        {
            string script;
            using (var lecteur = new StreamReader(typeof(JudoEntities).Assembly.GetManifestResourceStream(ConstantResource.Data_Update)))
                script = lecteur.ReadToEnd();
            // The block starts at the INSERT whose table name equals T's class name; if no such
            // INSERT exists, IndexOf gives -1 and Substring throws.
            string bloc = script.Substring(script.IndexOf("INSERT INTO [dbo].[" + typeof(T).Name + "]"));
            // Cutting at WHERE NOT EXISTS keeps row matching inside this table's VALUES list and
            // away from later tables.
            bloc = bloc.Substring(0, bloc.IndexOf("WHERE NOT EXISTS"));
            // Column names come from the "AS v (...)" alias list, and their order sets which value
            // goes to which property in every row.
            string[] colonnes = Regex.Match(bloc, @"\) AS v \(([^)]*)\)").Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
            var lignes = new List<T>();
            // In multiline mode, each line that is a whole parenthesised tuple, with or without a
            // trailing comma, counts as one row.
            foreach (Match ligne in Regex.Matches(bloc, @"^\s*\((.*)\),?\s*$", RegexOptions.Multiline))
            {
                // Tokens are either N'...' strings, with doubled quotes turned into one (N'a''b'
                // gives "a'b"), or signed integers parsed as int.
                var valeurs = Regex.Matches(ligne.Groups[1].Value, @"N'((?:[^']|'')*)'|-?\d+").Select(m => m.Groups[1].Success ? (object)m.Groups[1].Value.Replace("''", "'") : int.Parse(m.Value)).ToList();
                T o = new T();
                for (int i = 0; i < colonnes.Length; i++)
                {
                    PropertyInfo p = typeof(T).GetProperty(colonnes[i]);
                    // Each column must be a public property of T; Convert.ChangeType turns the
                    // parsed int or string into that property's type.
                    p.SetValue(o, Convert.ChangeType(valeurs[i], p.PropertyType));
                }
                lignes.Add(o);
            }
            return lignes;
        }

        /// <summary>
        /// Les phases de la formule, construites comme ChoixFormuleControl.BtValid_Click les construit
        /// (écran WPF) : type:judokas:poules:niveauRepechage:niveauRepeches
        /// </summary>
        [Theory]
        [InlineData(5, 1, "1:1:1:0:0")]                     // un judoka seul : une poule
        [InlineData(4, 16, "2:16:0:3:4")]                   // repêchage sur tout le tableau
        [InlineData(3, 7, "1:7:2:0:0 2:4:0:0:0")]          // deux qualifiés par poule de 4 et de 3
        public void LesFormulesDuScriptConstruisentLeursPhases(int formule, int nbJudoka, string attendu)
        {
            CompetitionIndividuelle();
            var DC = new SansBase();
            // The phase table starts empty, so the final string holds only the phases built in
            // this loop.
            DC.Phase = new Table<Phase>();
            MetaFormule mf = Seed<MetaFormule>().Single(o => o.id == formule);
            // A maxJudoka of 0 means the formula has no upper bound.
            Assert.InRange(nbJudoka, mf.minJudoka, mf.maxJudoka == 0 ? int.MaxValue : mf.maxJudoka);

            // nbj carries the number of judokas into each phase and is replaced by the number that
            // qualify from it.
            int nbj = nbJudoka;
            foreach (MetaPhase mp in Seed<MetaPhase>().Where(o => o.metaFormule == formule).OrderBy(o => o.ordre))
            {
                if (mp.typePhase == (int)TypePhaseEnum.Poules)
                {
                    FormatPoules f = FormatPoules.GetFormatByJudoka(nbj, mp.nbJudokaParPoule);
                    OutilsFormule.CreatePhasePoule(DC, 1, nbj, f.nbpoules, mp.nbQualifies, mp.nbQualifies);
                    // Min and max qualifiers are both nbQualifies. For formula 3 with 7 judokas,
                    // the expected string shows 2 pools, then a table of 4, so 4 qualify.
                    nbj = f.GetNbQualifie(mp.nbQualifies, mp.nbQualifies);
                }
                else
                {
                    // The bresilien column is stored as an int, and only 1 means true.
                    OutilsFormule.CreatePhaseTableau(DC, 1, nbj, mp.niveauRechage, mp.niveauRepeches, mp.bresilien == 1, mp.nbQualifies);
                    nbj = mp.nbQualifies;
                }
            }
            // Each phase becomes typePhase:nbJudoka:nbPoules:niveauRepechage:niveauRepeches, and
            // the phases are joined by spaces in creation order.
            Assert.Equal(attendu, string.Join(" ", DC.Phase.AsEnumerable().Select(p => p.typePhase + ":" + p.nbJudoka + ":" + p.nbPoules + ":" + p.niveauRepechage + ":" + p.niveauRepeches)));
        }

        /// <summary>
        /// Le classement d'une phase terminée lui donne l'état auquel la page de l'épreuve
        /// (EpreuveControl) montre son bouton de classement
        /// </summary>
        [Fact]
        public void LeClassementDesPoulesDonneLEtatQueLitLaPageDeLEpreuve()
        {
            // The phase starts at etat 3 with one pool, and the ranking must move it to Termine.
            var phase = new PhaseIndividuelle { id = 7, epreuve = 3, typePhase = 1, nbPoules = 1, etat = 3 };
            var DC = new SansBase();
            DC.Phase = new Table<Phase>(phase);
            DC.Poule = new Table<Poule>(new Poule { phase = 7, numero = 1 });
            // There is a single fight, won by judoka 12, which matches that participant's one
            // victory.
            DC.Combat = new Table<Combat>(new Combat { phase = 7, reference = "1", participant1 = 11, participant2 = 12, vainqueur = 12 });
            DC.Participant = new Table<Participant>(new Participant { phase = 7, poule = 1, judoka = 11 }, new Participant { phase = 7, poule = 1, judoka = 12, nbVictoires = 1 });
            DC.EpreuveJudoka = new Table<EpreuveJudoka>(new EpreuveJudoka { epreuve = 3, judoka = 11 }, new EpreuveJudoka { epreuve = 3, judoka = 12 });

            Assert.True(phase.EtablirClassementPoules(DC, false, null));
            Assert.Equal((int)eEtat.Termine, phase.etat);
        }

        /// <summary>
        /// Poule de 4 sans ordre des combats enregistré : l'ordre est calculé, chaque paire une fois
        /// </summary>
        [Fact]
        public void LOrdreDesCombatsDUnePouleDeQuatreEstCalcule()
        {
            CompetitionIndividuelle();
            var DC = new SansBase();
            DC.CombatOrdre = new Table<CombatOrdre>();
            // GetOrdreCombatPoule is non-public, so it is reached by reflection.
            MethodInfo ordre = typeof(Phase).GetMethod("GetOrdreCombatPoule", BindingFlags.NonPublic | BindingFlags.Instance);
            // Running on a task with a 10-second wait makes a computation that never ends fail the
            // test instead of hanging it.
            var calcul = System.Threading.Tasks.Task.Run(() => (List<CombatOrdre>)ordre.Invoke(new PhaseIndividuelle(), new object[] { DC, 4 }));
            Assert.True(calcul.Wait(TimeSpan.FromSeconds(10)));
            // Four positions give six pairs, and each one appears exactly once in this order.
            Assert.Equal(new[] { "1-2", "3-4", "2-3", "1-3", "2-4", "1-4" }, calcul.Result.Select(o => o.positionJ1 + "-" + o.positionJ2));
        }
    }
}
