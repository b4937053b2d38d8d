using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Data.Entity.Core.EntityClient;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Plain ADO.NET access to the FENNENOR database, over the provider connection string of the
    /// FENNENOREntities connection string: DatabaseHelper.Instance.Reader&lt;T&gt;()
    /// .WithCommand(procedure).AddParam(name, value)....Execute().
    /// </summary>
    public class DatabaseHelper
    {
        private static readonly DatabaseHelper _instance = new DatabaseHelper();

        public static DatabaseHelper Instance
        {
            get { return _instance; }
        }

        public DatabaseReader<T> Reader<T>() where T : new()
        {
            var entityConnectionString = ConfigurationManager.ConnectionStrings["FENNENOREntities"].ConnectionString;
            return new DatabaseReader<T>(new EntityConnectionStringBuilder(entityConnectionString).ProviderConnectionString);
        }

        /// <summary>
        /// Drops what a failed SaveChanges left in the context: added rows are detached, changed
        /// and deleted rows go back to their loaded values, so the next save does not retry them.
        /// </summary>
        public static void DiscardChanges(DbContext context)
        {
            foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;
                    case EntityState.Modified:
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        break;
                    case EntityState.Deleted:
                        entry.State = EntityState.Unchanged;
                        break;
                }
            }
        }
    }
}
