using System.Configuration;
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
    }
}
