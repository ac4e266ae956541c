/*
 * Main opens the SQLite file, reads the schema version kept in a one-row SchemaVersion table,
 * hands it to SqliteMigrationManager and writes back the version that the returned migration path
 * ends at. The two Migration classes chain by version, CreateDevices from 1.0 to 1.1 and
 * AddDescripcion from 1.1 to 1.2, and each runs its SQL through Program.Execute on the connection
 * it is given. SqliteMigrationManager keeps its in-memory backup connection in a field, so
 * RestoreBackup needs CreateBackup to have run first on the same instance.
 */
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using MigrationManagement;

// Example of MigrationManagement: brings a SQLite file from any older version to 1.2.
// Usage: dotnet run --project examples/MigrationExample -- [file.db]
namespace MigrationExample
{
    public class CreateDevices : Migration
    {
        public CreateDevices()
        {
            // A file with no stored version is read as 1.0 in Main, so this is the step that
            // starts from a new, empty database.
            OriginVersion = new Version(1, 0);
            ResultVersion = new Version(1, 1);
        }

        public override bool IsValid(DbConnection connection)
        {
            return true;
        }

        public override void ApplyMigration(DbConnection connection)
        {
            Program.Execute(connection, "CREATE TABLE Device (Id INTEGER PRIMARY KEY, NumeroSerie TEXT NOT NULL)");
        }

        public override void RevertMigration(DbConnection connection)
        {
            // Dropping the table also drops every row stored in it.
            Program.Execute(connection, "DROP TABLE Device");
        }
    }

    public class AddDescripcion : Migration
    {
        public AddDescripcion()
        {
            OriginVersion = new Version(1, 1);
            ResultVersion = new Version(1, 2);
        }

        public override bool IsValid(DbConnection connection)
        {
            return true;
        }

        public override void ApplyMigration(DbConnection connection)
        {
            Program.Execute(connection, "ALTER TABLE Device ADD COLUMN Descripcion TEXT");
        }

        public override void RevertMigration(DbConnection connection)
        {
            Program.Execute(connection, "ALTER TABLE Device DROP COLUMN Descripcion");
        }
    }

    /// <summary>
    /// Backs the database up into memory before the path runs and copies it back on a failure.
    /// </summary>
    public class SqliteMigrationManager : MigrationManager
    {
        private readonly SqliteConnection _connection;
        private SqliteConnection _backup;

        public SqliteMigrationManager(SqliteConnection connection)
        {
            _connection = connection;
        }

        public override bool CanBackup()
        {
            return true;
        }

        public override void CreateBackup()
        {
            // An in-memory database lasts only while its connection is open, so _backup is kept
            // open in the field until RestoreBackup copies it back.
            _backup = new SqliteConnection("Data Source=:memory:");
            _backup.Open();
            // BackupDatabase copies the whole database from the file into the memory copy, and
            // RestoreBackup runs the same copy the other way.
            _connection.BackupDatabase(_backup);
        }

        public override void RestoreBackup()
        {
            // _backup is null until CreateBackup has run, so calling this first throws.
            _backup.BackupDatabase(_connection);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Every command gets a $value parameter, DBNull when no value is passed. The result is the
        /// first column of the first row, or null when the statement returns no rows.
        /// </summary>
        public static object Execute(DbConnection connection, string sql, object value = null)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                var parameter = command.CreateParameter();
                parameter.ParameterName = "$value";
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
                return command.ExecuteScalar();
            }
        }

        public static int Main(string[] args)
        {
            // SQLite creates the file on Open when it does not exist yet.
            var file = args.Length > 0 ? args[0] : "example.db";
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                Execute(connection, "CREATE TABLE IF NOT EXISTS SchemaVersion (Version TEXT)");
                // With no row ExecuteScalar gives null, and the as-cast also turns a value that is
                // not text into null. Both cases fall back to 1.0 below.
                var stored = Execute(connection, "SELECT Version FROM SchemaVersion") as string;
                var version = new Version(stored ?? "1.0");
                Console.WriteLine("{0}: version {1}", file, version);

                var manager = new SqliteMigrationManager(connection);
                // The path is fetched apart from Migrate so its steps can be printed, and the
                // version written back is taken from this list, not read from the database.
                var path = manager.GetMigrationPath(connection, version);
                manager.Migrate(connection, version);
                foreach (var migration in path)
                {
                    Console.WriteLine("applied {0} -> {1}", migration.OriginVersion, migration.ResultVersion);
                    // After the loop version holds the last step's result: for a path 1.0→1.1,
                    // 1.1→1.2 it ends at 1.2. An empty path leaves the stored version.
                    version = migration.ResultVersion;
                }
                // Deleting before inserting keeps the table at one row, because the SELECT above
                // reads only the first row.
                Execute(connection, "DELETE FROM SchemaVersion");
                Execute(connection, "INSERT INTO SchemaVersion (Version) VALUES ($value)", version.ToString());
                Console.WriteLine("version {0}, Device columns: {1}", version,
                    Execute(connection, "SELECT group_concat(name) FROM pragma_table_info($value)", "Device"));
            }
            return 0;
        }
    }
}
