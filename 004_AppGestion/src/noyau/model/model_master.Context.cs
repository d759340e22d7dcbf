/*
 * Declares the Entity Framework context for the judo database, with one set per table or view and
 * wrappers that call database functions through the underlying ObjectContext. The parameterless
 * constructor takes its connection from configuration, while the partial half in JudoEntities.cs
 * accepts a connection string directly. OnModelCreating throws, so the model has to come from the
 * mapping metadata referenced by the connection string and not from code conventions. Each wrapper
 * turns a missing nullable argument into a typed parameter without a value, so the function is
 * still called and receives a database NULL.
 */
namespace AppGestion.noyau.model
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Linq.Expressions;
    
    public partial class JudoEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes Entity Framework look up the connection string entry called
        /// JudoEntities in the application configuration. Construction fails when no such entry
        /// exists.
        /// </summary>
        public JudoEntities()
            : base("name=JudoEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when it tries to build the model from code, which
            // means the connection string lacks the metadata for the mapped model.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext assigns every DbSet property when the context is constructed. The vue_ sets
        /// are views mapped the same way as the tables.
        /// </summary>
        public DbSet<Arbitre> Arbitre { get; set; }
        public DbSet<Ceintures> Ceintures { get; set; }
        public DbSet<Club> Club { get; set; }
        public DbSet<Comite> Comite { get; set; }
        public DbSet<Commissaire> Commissaire { get; set; }
        public DbSet<Competition> Competition { get; set; }
        public DbSet<Delegue> Delegue { get; set; }
        public DbSet<Epreuve> Epreuve { get; set; }
        public DbSet<Epreuve_Equipe> Epreuve_Equipe { get; set; }
        public DbSet<EpreuveJudoka> EpreuveJudoka { get; set; }
        public DbSet<Feuille> Feuille { get; set; }
        public DbSet<GestionTemps> GestionTemps { get; set; }
        public DbSet<Groupe_Combats> Groupe_Combats { get; set; }
        public DbSet<Judoka> Judoka { get; set; }
        public DbSet<Ligue> Ligue { get; set; }
        public DbSet<MetaFormule> MetaFormule { get; set; }
        public DbSet<MetaPhase> MetaPhase { get; set; }
        public DbSet<Pays> Pays { get; set; }
        public DbSet<Phase> Phase { get; set; }
        public DbSet<Phase_Decoupage> Phase_Decoupage { get; set; }
        public DbSet<Rencontre> Rencontre { get; set; }
        public DbSet<vue_judoka> vue_judoka { get; set; }
        public DbSet<vue_epreuve> vue_epreuve { get; set; }
        public DbSet<Combat> Combat { get; set; }
        public DbSet<vue_combat_equ> vue_combat_equ { get; set; }
        public DbSet<vue_combat_ind> vue_combat_ind { get; set; }
        public DbSet<vue_combat> vue_combat { get; set; }
        public DbSet<Poule> Poule { get; set; }
        public DbSet<CategorieAge> CategorieAge { get; set; }
        public DbSet<vue_groupe> vue_groupe { get; set; }
        public DbSet<vue_epreuve_equipe> vue_epreuve_equipe { get; set; }
        public DbSet<Participant> Participant { get; set; }
        public DbSet<Secteur> Secteur { get; set; }
        public DbSet<CategoriePoids> CategoriePoids { get; set; }
        public DbSet<Equipe> Equipe { get; set; }
        public DbSet<CombatOrdre> CombatOrdre { get; set; }
    
        /// <summary>
        /// With epreuve 7 the function receives 7. With null it receives a NULL typed as int,
        /// because an ObjectParameter with no value still needs a type. An ObjectResult can be
        /// enumerated only once, and rows come back as tracked Participant entities.
        /// </summary>
        public virtual ObjectResult<Participant> ListeParticipant1(Nullable<int> epreuve)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Participant>("ListeParticipant1", epreuveParameter);
        }
    
        /// <summary>
        /// The merge option decides how returned rows combine with Participant entities this
        /// context already tracks. For example, OverwriteChanges replaces their values and
        /// NoTracking leaves the results unattached.
        /// </summary>
        public virtual ObjectResult<Participant> ListeParticipant1(Nullable<int> epreuve, MergeOption mergeOption)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Participant>("ListeParticipant1", mergeOption, epreuveParameter);
        }
    
        /// <summary>
        /// Same parameter handling and result type as ListeParticipant1, but it calls the database
        /// function ListeParticipant2.
        /// </summary>
        public virtual ObjectResult<Participant> ListeParticipant2(Nullable<int> epreuve)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Participant>("ListeParticipant2", epreuveParameter);
        }
    
        public virtual ObjectResult<Participant> ListeParticipant2(Nullable<int> epreuve, MergeOption mergeOption)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Participant>("ListeParticipant2", mergeOption, epreuveParameter);
        }
    
        /// <summary>
        /// The non-generic ExecuteFunction returns the affected-row count it gets back. The call
        /// runs at once, outside SaveChanges, and entities already loaded in this context are not
        /// refreshed.
        /// </summary>
        public virtual int RemovePhaseEquipe(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemovePhaseEquipe", idParameter);
        }
    
        /// <summary>
        /// Runs immediately like RemovePhaseEquipe. A null id is sent as NULL, not skipped.
        /// </summary>
        public virtual int RemovePhaseIndividuelle(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemovePhaseIndividuelle", idParameter);
        }
    
        /// <summary>
        /// Runs immediately and returns the reported affected-row count. Participant entities
        /// already tracked by this context stay in memory unchanged.
        /// </summary>
        public virtual int RemoveParticipants(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemoveParticipants", idParameter);
        }
    
        /// <summary>
        /// Returns nullable int scalars, so any element of the result can be null. These are plain
        /// values, not tracked entities.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> ListeTapisPhase(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("ListeTapisPhase", idParameter);
        }
    
        /// <summary>
        /// Runs immediately and returns the reported affected-row count. Loaded combat entities are
        /// not refreshed.
        /// </summary>
        public virtual int RemoveCombats(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemoveCombats", idParameter);
        }
    
        /// <summary>
        /// Each argument is converted independently. With id 4 and tapis null, the function
        /// receives 4 and a NULL typed as int.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> GetNbCombatsRestantGroupe(Nullable<int> id, Nullable<int> tapis)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            var tapisParameter = tapis.HasValue ?
                new ObjectParameter("tapis", tapis) :
                new ObjectParameter("tapis", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("GetNbCombatsRestantGroupe", idParameter, tapisParameter);
        }
    
        /// <summary>
        /// Materialises the rows as tracked Judoka entities, using the default merge option.
        /// </summary>
        public virtual ObjectResult<Judoka> GetJudokaEpreuve(Nullable<int> epreuve)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Judoka>("GetJudokaEpreuve", epreuveParameter);
        }
    
        /// <summary>
        /// Same call as the overload above, with the caller choosing how results merge with Judoka
        /// entities already tracked.
        /// </summary>
        public virtual ObjectResult<Judoka> GetJudokaEpreuve(Nullable<int> epreuve, MergeOption mergeOption)
        {
            var epreuveParameter = epreuve.HasValue ?
                new ObjectParameter("epreuve", epreuve) :
                new ObjectParameter("epreuve", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Judoka>("GetJudokaEpreuve", mergeOption, epreuveParameter);
        }
    
        /// <summary>
        /// The only argument is the competition type, and a null one is sent as a NULL typed as
        /// int. Rows are returned as vue_combat entities.
        /// </summary>
        public virtual ObjectResult<vue_combat> ListeCombat(Nullable<int> competitiontype)
        {
            var competitiontypeParameter = competitiontype.HasValue ?
                new ObjectParameter("competitiontype", competitiontype) :
                new ObjectParameter("competitiontype", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<vue_combat>("ListeCombat", competitiontypeParameter);
        }
    
        /// <summary>
        /// Same call with an explicit merge option for vue_combat entities already tracked.
        /// </summary>
        public virtual ObjectResult<vue_combat> ListeCombat(Nullable<int> competitiontype, MergeOption mergeOption)
        {
            var competitiontypeParameter = competitiontype.HasValue ?
                new ObjectParameter("competitiontype", competitiontype) :
                new ObjectParameter("competitiontype", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<vue_combat>("ListeCombat", mergeOption, competitiontypeParameter);
        }
    
        /// <summary>
        /// Runs immediately and returns the reported affected-row count.
        /// </summary>
        public virtual int RemovePoule(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemovePoule", idParameter);
        }
    
        /// <summary>
        /// Same two-argument conversion as GetNbCombatsRestantGroupe, but it calls
        /// GetNbCombatsGroupe.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> GetNbCombatsGroupe(Nullable<int> id, Nullable<int> tapis)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            var tapisParameter = tapis.HasValue ?
                new ObjectParameter("tapis", tapis) :
                new ObjectParameter("tapis", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("GetNbCombatsGroupe", idParameter, tapisParameter);
        }
    
        /// <summary>
        /// A null licence is sent as a NULL typed as string. The id is a non-nullable int, so its
        /// value is always sent, including 0.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> GetNbCombatJudoka(string licence, int id)
        {
            var licenceParameter = licence != null ?
                new ObjectParameter("licence", licence) :
                new ObjectParameter("licence", typeof(string));
    
            var idParameter = new ObjectParameter("id", id);
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("GetNbCombatJudoka", licenceParameter, idParameter);
        }
    
        /// <summary>
        /// Same argument handling as GetNbCombatJudoka. Each returned element is a nullable int.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> GetNbPointJudoka(string licence, int id)
        {
            var licenceParameter = licence != null ?
                new ObjectParameter("licence", licence) :
                new ObjectParameter("licence", typeof(string));
    
            var idParameter = new ObjectParameter("id", id);
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("GetNbPointJudoka", licenceParameter, idParameter);
        }
    
        /// <summary>
        /// Returns GetStatsJudoka_Result rows, which this context does not track. The licence and
        /// id are passed as in GetNbCombatJudoka.
        /// </summary>
        public virtual ObjectResult<GetStatsJudoka_Result> GetStatsJudoka(string licence, int id)
        {
            var licenceParameter = licence != null ?
                new ObjectParameter("licence", licence) :
                new ObjectParameter("licence", typeof(string));
    
            var idParameter = new ObjectParameter("id", id);
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetStatsJudoka_Result>("GetStatsJudoka", licenceParameter, idParameter);
        }
    }
}
