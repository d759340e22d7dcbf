/*
 * Checks the EF6 model and its embedded resources without a running database. A context built on
 * Chaine only loads metadata and prints queries as SQL. The update script is matched against the
 * store metadata. Reference XML resources go through the LectureXML readers into a SansBase, whose
 * rows stay in Local because SaveChanges writes nothing. Table<T> backs a DbSet with an in-memory
 * list, so the import's LINQ queries run as LINQ to Objects. Tests that replace the static
 * DialogControleur.DC belong to the "DialogControleur" collection, which makes xUnit run them one
 * after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using Tools.CustomException;
using Tools.Enum;
using Tools.Outils;
using Xunit;

namespace Tests.AppGestion
{
    /// <summary>
    /// Contexte sans base : les lignes ajoutées restent dans Local, SaveChanges n'écrit rien
    /// </summary>
    internal class SansBase : JudoEntities
    {
        /// <summary>
        /// Every instance uses the shared Chaine, so the model loads the same way in each test and
        /// nothing here executes a query against it.
        /// </summary>
        public SansBase() : base(ModelJudoTests.Chaine) { }
        /// <summary>
        /// Returning 0 without calling the base keeps added entities only in Local, where the tests
        /// read them instead of querying.
        /// </summary>
        public override int SaveChanges() { return 0; }
    }

    /// <summary>
    /// Table de la base de 004 tenue en mémoire : ses requêtes lisent la liste, Add y ajoute
    /// </summary>
    internal class Table<T> : DbSet<T>, IQueryable<T> where T : class
    {
        /// <summary>
        /// The same collection serves as Local, as the enumeration source and as the query source,
        /// so an Add is visible through all three.
        /// </summary>
        private readonly ObservableCollection<T> _lignes;
        public Table(params T[] lignes) { _lignes = new ObservableCollection<T>(lignes); }
        /// <summary>
        /// The entity only goes into the list; no context tracks it.
        /// </summary>
        public override T Add(T entity) { _lignes.Add(entity); return entity; }
        public override ObservableCollection<T> Local => _lignes;
        Type IQueryable.ElementType => typeof(T);
        /// <summary>
        /// Expression and Provider come from AsQueryable over the current list, so LINQ operators
        /// on this set run over the rows in memory rather than being translated to SQL.
        /// </summary>
        Expression IQueryable.Expression => _lignes.AsQueryable().Expression;
        IQueryProvider IQueryable.Provider => _lignes.AsQueryable().Provider;
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _lignes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _lignes.GetEnumerator();
    }

    /// <summary>
    /// Modèle EF6 (ModelJudo.csdl/ssdl/msl) et ressources embarquées de 004. Le modèle se charge sans
    /// base : chaque requête est traduite en SQL sans ouvrir la connexion (LocalDB ne tourne pas ici).
    /// </summary>
    [Collection("DialogControleur")]
    public class ModelJudoTests
    {
        /// <summary>
        /// Points at a .mdf in the temp folder; the tests in this class only build the model and
        /// turn queries into text.
        /// </summary>
        internal static readonly string Chaine = Outils.CreerChaineDeConnexion(Path.Combine(Path.GetTempPath(), "judo_test.mdf"));

        private static XDocument Ressource(string nom)
        {
            // The stream is disposed after XDocument.Load reads it; an unknown resource name gives
            // a null stream and Load throws.
            using (var flux = typeof(JudoEntities).Assembly.GetManifestResourceStream(nom))
                return XDocument.Load(flux);
        }

        /// <summary>
        /// Blocs d'une ressource de référence (celui qui commence à date1, ou tous), passés au lecteur de LectureXML
        /// que OutilsDataBase.Creer* leur passe (Creer* ouvre la base : son choix des blocs par date n'est pas refait ici)
        /// </summary>
        private static JudoEntities Lecture(string ressource, string bloc, string date1, Action<JudoEntities, XElement, OutilsTools.MontreInformation1> lecteur)
        {
            JudoEntities DC = new SansBase();
            // A null date1 keeps every bloc element; otherwise only elements whose date1 attribute
            // equals it as a string are read.
            foreach (XElement c in Ressource(ressource).Descendants(bloc).Where(c => date1 == null || (string)c.Attribute("date1") == date1))
                lecteur(DC, c, null);
            return DC;
        }

        [Fact]
        public void LeModeleSeChargeEtChaqueEnsembleEstTraduitEnSql()
        {
            using (var DC = new JudoEntities(Chaine))
            {
                // Reflection selects each public DbSet<> property; ToString on an unexecuted EF6
                // query returns its SQL, which must read from the dbo table of the same name.
                foreach (var p in typeof(JudoEntities).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                    Assert.Contains("FROM [dbo].[" + p.Name + "]", ((IQueryable<object>)p.GetValue(DC)).ToString());
                // PhaseEquipe and PhaseIndividuelle share the Phase set and are told apart by the
                // isEquipe column: 1 for PhaseEquipe, 0 for PhaseIndividuelle.
                Assert.Contains("[isEquipe] = 1", DC.Phase.OfType<PhaseEquipe>().ToString());
                Assert.Contains("[isEquipe] = 0", DC.Phase.OfType<PhaseIndividuelle>().ToString());
                // The conceptual container must expose exactly these eight function imports;
                // sorting by name makes the check independent of declaration order.
                var conteneur = ((IObjectContextAdapter)DC).ObjectContext.MetadataWorkspace.GetEntityContainer("JudoEntities", DataSpace.CSpace);
                Assert.Equal(new[] { "GetJudokaEpreuve", "ListeCombat", "ListeTapisPhase", "RemoveCombats", "RemoveParticipants", "RemovePhaseEquipe", "RemovePhaseIndividuelle", "RemovePoule" },
                    conteneur.FunctionImports.Select(f => f.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void LeScriptCreeChaqueTableEtVueDuModeleEtSesProcedures()
        {
            string script;
            using (var lecteur = new StreamReader(typeof(JudoEntities).Assembly.GetManifestResourceStream(ConstantResource.Data_Update)))
                script = lecteur.ReadToEnd();
            // Splitting on the "--GO" markers gives the script's batches; pieces that are only
            // whitespace are dropped.
            var lots = script.Split(new string[] { "--GO" }, StringSplitOptions.RemoveEmptyEntries).Where(k => !String.IsNullOrWhiteSpace(k)).ToList();
            using (var DC = new JudoEntities(Chaine))
            {
                // The store-space entity types cover both the tables and the views.
                var stockage = ((IObjectContextAdapter)DC).ObjectContext.MetadataWorkspace.GetItems<EntityType>(DataSpace.SSpace);
                foreach (var table in stockage)
                {
                    // Single fails when no batch or more than one batch creates this table or
                    // view, so each needs exactly one CREATE.
                    string lot = lots.Single(k => k.Contains("CREATE TABLE [dbo].[" + table.Name + "]") || k.Contains("CREATE VIEW [dbo].[" + table.Name + "]"));
                    // Every store column must appear in brackets in that same batch.
                    Assert.All(table.Properties, c => Assert.Contains("[" + c.Name + "]", lot));
                }
                // Only functions in JudoModel.Store are checked; each must be created in exactly
                // one batch, with its single parameter declared as int.
                foreach (var f in ((IObjectContextAdapter)DC).ObjectContext.MetadataWorkspace.GetItems<EdmFunction>(DataSpace.SSpace).Where(f => f.NamespaceName == "JudoModel.Store"))
                    Assert.Single(lots, k => k.Contains("CREATE PROCEDURE [dbo].[" + f.Name + "] @" + f.Parameters.Single().Name + " int"));
            }
        }

        [Fact]
        public void LesReferencesSontLuesParLeursLecteurs()
        {
            // Only the block dated 01092026 is read; the "C" row's birth years, 2010 to 2012, pin
            // that block.
            var ages = Lecture(ConstantResource.CateAge, "categorieAges", "01092026", LectureXML.LectureCategoriesAge).CategorieAge.Local;
            var cadets = ages.Single(o => o.remoteId == "C");
            Assert.Equal(new[] { 2010, 2012 }, new[] { cadets.anneeMin, cadets.anneeMax });
            // Ids must be distinct across all the rows that were read.
            Assert.Equal(ages.Count, ages.Select(o => o.id).Distinct().Count());

            var poids = Lecture(ConstantResource.CatePoids, "categoriesPoids", null, LectureXML.LectureCategoriesPoids).CategoriePoids.Local;
            int seniors = ages.Single(o => o.remoteId == "S").id;
            // Weight categories refer to ages by id, so the "S" id is looked up first. Rows with
            // sexe 0 and equipe false, sorted by ordre, must give these seven names.
            Assert.Equal(new[] { "-60", "-66", "-73", "-81", "-90", "-100", "+100" }, poids.Where(o => o.categorieAge == seniors && o.sexe == 0 && !o.equipe).OrderBy(o => o.ordre).Select(o => o.nom));
            // Every weight category must refer to an age category that was read.
            Assert.All(poids, o => Assert.Contains(ages, a => a.id == o.categorieAge));

            var temps = Lecture(ConstantResource.GestionTemps, "gestionsTemps", null, LectureXML.LectureGestionTemps).GestionTemps.Local;
            // sexe is a bool in GestionTemps, so the "S" rows split into two; the true one is
            // checked.
            var tempsSeniors = temps.Single(o => o.CateAge == seniors && o.sexe);
            Assert.Equal(new[] { 240, 20, 10 }, new[] { tempsSeniors.tempsCombat, tempsSeniors.tempsHippon, tempsSeniors.tempsWazaAri });
            // Two time rows are expected per age category; for example, 10 ages would give 20
            // rows.
            Assert.Equal(ages.Count * 2, temps.Count);

            var grades = Lecture(ConstantResource.Grades, "ceintures", null, LectureXML.LectureGrade).Ceintures.Local;
            // Grade ids must rise from NO to 1D to 7D.
            Assert.True(grades.Single(o => o.remoteId == "NO").id < grades.Single(o => o.remoteId == "1D").id && grades.Single(o => o.remoteId == "1D").id < grades.Single(o => o.remoteId == "7D").id);

            var ligues = Lecture(ConstantResource.Ligues, "ligues", null, LectureXML.LectureLigue).Ligue.Local;
            var comites = Lecture(ConstantResource.Comites, "comites", null, LectureXML.LectureComite).Comite.Local;
            Assert.Equal("IDF", comites.Single(o => o.id == "75").ligue);
            // Every comité must point to a ligue that was read, as the "75" one points to IDF.
            Assert.All(comites, c => Assert.Contains(ligues, l => l.id == c.ligue));
        }

        /// <summary>
        /// Une épreuve d'une catégorie d'âge inconnue est sautée, l'import des équipes continue
        /// </summary>
        [Fact]
        public void UneEpreuveDAgeInconnuEstSautee()
        {
            // GetUninitializedObject builds a ControleurEquipe without running its constructor;
            // only the two lists set next are initialised.
            DialogControleur.DC = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(ControleurEquipe));
            DialogControleur.DC.cateAges = new List<CategorieAge>();
            DialogControleur.DC.catePoids = new List<CategoriePoids>();
            var DC = new SansBase();
            // Judoka is replaced with an in-memory Table, so the import's queries on it never
            // reach a database.
            DC.Judoka = new Table<Judoka>();
            // The age list is empty, so categorieAge 'X' matches nothing and no Epreuve may be
            // added to Local.
            LectureXML_Equipe.CreateEpreuves(XDocument.Parse("<competition type='E'><epreuve categorieAge='X' nom='-60' /></competition>"), new Competition(), DC, null);
            Assert.Empty(DC.Epreuve.Local);
        }

        [Fact]
        public void LesSchemasEtLesMasquesDImportSontReconnus()
        {
            // A well-formed competition document passes without an exception.
            LectureXML.VerifyFormatCompetition(XDocument.Parse("<competition type='I'><information ID='1'><titre>T</titre></information></competition>"));
            // A licencies document is rejected with an XmlFormatException whose message mentions
            // JUDOKA.
            var ex = Assert.Throws<XmlFormatException>(() => LectureXML.VerifyFormatCompetition(XDocument.Parse("<licencies><judokas /><clubs /></licencies>")));
            Assert.Contains("JUDOKA", ex.Message);

            foreach (var ext in new[] { ".csv", ".xlsx" })
            {
                string fichier = Path.Combine(Path.GetTempPath(), "mask_test" + ext);
                // CreerMask writes an import template in the format chosen by the extension, and
                // the matching reader must accept it without throwing.
                OutilsChargement.CreerMask(fichier);
                if (ext == ".csv")
                    LectureCSV.VerifyFormatCompetition(fichier);
                else
                    LectureXLSX.VerifyFormatCompetition(fichier);
                File.Delete(fichier);
            }
        }

        /// <summary>
        /// Un fichier de compétition sans élément information s'importe, avec un identifiant vide
        /// </summary>
        [Fact]
        public void UnFichierSansInformationSImporte()
        {
            // GetTempFileName creates an empty file, which is then overwritten with a document
            // that has no information element and an empty epreuves element.
            string fichier = Path.GetTempFileName();
            File.WriteAllText(fichier, "<competition type='I'><epreuves /></competition>");
            Assert.Empty(LectureXML.LectureEpreuves(fichier, new SansBase(), new Competition(), null));
        }
    }
}
