/*
 * Adds a JudoEntities constructor that opens the context on a connection string passed by the
 * caller, with lazy loading on and entity validation skipped at save time.
 */
using System;

using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq.Expressions;
namespace AppGestion.noyau.model
{
    public partial class JudoEntities : DbContext
    {
        public JudoEntities(String connectionString):base(connectionString)
        {
            Configuration.LazyLoadingEnabled = true;
            Configuration.ValidateOnSaveEnabled = false;
        }
    }
}
