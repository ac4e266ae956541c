/*
 * Checks MigrationManager on in-memory SQLite databases. It covers applying steps from a starting
 * version in order, restoring a backup when a step fails, and reverting applied steps newest first
 * when no backup can be made. Each test's scenario table decides which TestStep subclasses are
 * valid, and the steps log "apply" and "revert" rows that the test reads back.
 * SqliteMigrationManager makes backups by copying the whole database to and from a second
 * in-memory connection. A failed migration surfaces as an Exception whose InnerException is the
 * step's own.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using MigrationManagement;
using Xunit;

namespace Tests.Migrations
{
    /// <summary>
    /// Each step writes to the "steps" table; it is valid only for the scenario stored in the
    /// database, so the steps of one test never run in another. The manager instantiates every
    /// Migration subclass, this base too: it belongs to no scenario.
    /// </summary>
    public class TestStep : Migration
    {
        /// <summary>
        /// Null in the base class, so the base step never matches a scenario name and never runs.
        /// </summary>
        protected virtual string Scenario { get { return null; } }
        protected virtual bool Fails { get { return false; } }

        public TestStep() : this("0.0", "0.0")
        {
        }

        protected TestStep(string origin, string result)
        {
            OriginVersion = new Version(origin);
            ResultVersion = new Version(result);
        }

        public override bool IsValid(DbConnection connection)
        {
            // The comparison is against the first row of the scenario table, which Open fills with
            // a single name.
            return MigrationManagerTests.Query(connection, "SELECT name FROM scenario")[0] == Scenario;
        }

        public override void ApplyMigration(DbConnection connection)
        {
            if (Fails)
            {
                // This throws before any row is written, so a failing step leaves no apply entry
                // of its own.
                throw new InvalidOperationException("step " + OriginVersion + " failed");
            }
            MigrationManagerTests.Execute(connection, "INSERT INTO steps (text) VALUES ($text)", "apply " + OriginVersion);
        }

        public override void RevertMigration(DbConnection connection)
        {
            MigrationManagerTests.Execute(connection, "INSERT INTO steps (text) VALUES ($text)", "revert " + OriginVersion);
        }
    }

    /// <summary>
    /// The steps are declared as 0.9, 1.1, 1.0, so the manager must chain them by version rather
    /// than by declaration order.
    /// </summary>
    public class PathStep09 : TestStep { public PathStep09() : base("0.9", "1.0") { } protected override string Scenario { get { return "path"; } } }
    public class PathStep11 : TestStep { public PathStep11() : base("1.1", "1.2") { } protected override string Scenario { get { return "path"; } } }
    public class PathStep10 : TestStep { public PathStep10() : base("1.0", "1.1") { } protected override string Scenario { get { return "path"; } } }
    public class FailStep10 : TestStep { public FailStep10() : base("1.0", "1.1") { } protected override string Scenario { get { return "fail"; } } }
    public class FailStep11 : TestStep { public FailStep11() : base("1.1", "1.2") { } protected override string Scenario { get { return "fail"; } } }
    /// <summary>
    /// The fail chain runs 1.0 to 1.1 to 1.2, and the step from 1.2 throws after the first two were
    /// applied.
    /// </summary>
    public class FailStep12 : TestStep { public FailStep12() : base("1.2", "1.3") { } protected override string Scenario { get { return "fail"; } } protected override bool Fails { get { return true; } } }

    public class SqliteMigrationManager : MigrationManager
    {
        private readonly SqliteConnection _connection;
        private readonly bool _canBackup;
        private SqliteConnection _backup;

        public SqliteMigrationManager(SqliteConnection connection, bool canBackup)
        {
            _connection = connection;
            _canBackup = canBackup;
        }

        public override bool CanBackup()
        {
            return _canBackup;
        }

        public override void CreateBackup()
        {
            _backup = new SqliteConnection("Data Source=:memory:");
            _backup.Open();
            // Copies the whole live database into a new in-memory one. RestoreBackup copies it
            // back, dropping every row written since.
            _connection.BackupDatabase(_backup);
        }

        public override void RestoreBackup()
        {
            _backup.BackupDatabase(_connection);
        }
    }

    public class MigrationManagerTests
    {
        public static void Execute(DbConnection connection, string sql, string text = null)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                var parameter = command.CreateParameter();
                parameter.ParameterName = "$text";
                // Every command gets a $text parameter, and a null text is bound as DBNull so it
                // is stored as SQL NULL.
                parameter.Value = (object)text ?? DBNull.Value;
                command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
            }
        }

        public static List<string> Query(DbConnection connection, string sql)
        {
            var rows = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first column of each row is read, as a string.
                        rows.Add(reader.GetString(0));
                    }
                }
            }
            return rows;
        }

        private static SqliteConnection Open(string scenario)
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            // Both tables are created in one command. Each connection has its own in-memory
            // database, which is dropped when the connection closes.
            Execute(connection, "CREATE TABLE scenario (name TEXT); CREATE TABLE steps (id INTEGER PRIMARY KEY, text TEXT)");
            Execute(connection, "INSERT INTO scenario (name) VALUES ($text)", scenario);
            return connection;
        }

        [Fact]
        public void MigrateAppliesThePathFromTheVersionInOrder()
        {
            using (var connection = Open("path"))
            {
                new SqliteMigrationManager(connection, false).Migrate(connection, new Version(1, 0));

                // Starting at 1.0 skips the 0.9 step and ends after the 1.1 step, the last in the
                // chain.
                Assert.Equal(new[] { "apply 1.0", "apply 1.1" }, Query(connection, "SELECT text FROM steps ORDER BY id"));
            }
        }

        [Fact]
        public void FailingStepRestoresTheBackup()
        {
            using (var connection = Open("fail"))
            {
                var error = Assert.Throws<Exception>(() => new SqliteMigrationManager(connection, true).Migrate(connection, new Version(1, 0)));

                Assert.IsType<InvalidOperationException>(error.InnerException);
                // There are no rows at all, because the restored copy predates both applied steps.
                Assert.Empty(Query(connection, "SELECT text FROM steps"));
            }
        }

        [Fact]
        public void FailingStepWithoutBackupRevertsTheAppliedStepsNewestFirst()
        {
            using (var connection = Open("fail"))
            {
                var error = Assert.Throws<Exception>(() => new SqliteMigrationManager(connection, false).Migrate(connection, new Version(1, 0)));

                Assert.Equal("step 1.2 failed", error.InnerException.Message);
                // The reverts run 1.1 then 1.0, the reverse of application. The failed 1.2 step is
                // neither logged nor reverted.
                Assert.Equal(new[] { "apply 1.0", "apply 1.1", "revert 1.1", "revert 1.0" }, Query(connection, "SELECT text FROM steps ORDER BY id"));
            }
        }
    }
}
