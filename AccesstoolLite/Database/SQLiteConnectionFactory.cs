using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.IO;

namespace AccesstoolLite.Database
{
    /// <summary>
    /// Gives Entity Framework a SQLite connection for each database name: a file of that name in
    /// the database folder, opened through Devart's provider by its invariant name.
    /// </summary>
    public class SQLiteConnectionFactory : IDbConnectionFactory
    {
        public const string ProviderInvariantName = "Devart.Data.SQLite";

        private readonly string _databaseFolder;
        private readonly string _baseConnectionString;

        public SQLiteConnectionFactory(string databaseFolder, string baseConnectionString)
        {
            _databaseFolder = databaseFolder;
            _baseConnectionString = baseConnectionString;
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            var connection = DbProviderFactories.GetFactory(ProviderInvariantName).CreateConnection();
            var builder = new DbConnectionStringBuilder { ConnectionString = _baseConnectionString };
            builder["Data Source"] = Path.Combine(_databaseFolder, nameOrConnectionString + ".db");
            connection.ConnectionString = builder.ConnectionString;
            return connection;
        }
    }
}
