using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Reflection;

namespace MigrationManagement
{
    /// <summary>
    /// Subclasses supply backup support; Migrate prefers a backup restore over reverting steps one
    /// by one.
    /// </summary>
    public abstract class MigrationManager
    {
        public abstract bool CanBackup();

        public abstract void CreateBackup();

        public abstract void RestoreBackup();
        

        /// <summary>
        /// Gets the migration path for given version
        /// </summary>
        public List<Migration> GetMigrationPath(DbConnection connection, Version originVersion)
        {
            List<Migration> migrationPath = new List<Migration>();

            //look up all migration types
            var migrationTypes = (from assembly in AppDomain.CurrentDomain.GetAssemblies().ToList()
                    from type in LoadableTypes(assembly)
                    where type.IsSubclassOf(typeof(Migration))
                    select type);

            //create instances of these types and fill the path with the valid ones
            foreach (Type migrationType in migrationTypes)
            {
                // Every Migration subclass found needs a public parameterless constructor, or
                // GetConstructor returns null and this throws.
                Migration migration = (Migration)migrationType.GetConstructor(Type.EmptyTypes).Invoke(null);
                // The filter keeps steps starting at or after originVersion, not only those
                // matching it, so gaps in the chain go undetected.
                if (migration.IsValid(connection) &&
                    migration.OriginVersion >= originVersion) migrationPath.Add(migration);
            }
            //sort migration path by origin version
            migrationPath.Sort();

            return migrationPath;
        }

        /// <summary>
        /// The types of an assembly; where some can't be loaded (such as a type of an old library
        /// that the runtime refuses), the ones that can.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Applies migration to the connection
        /// </summary>
        public void Migrate(DbConnection connection, Version originVersion)
        {
            List<Migration> migrationPath = GetMigrationPath(connection, originVersion);

            List<Migration> appliedMigrations = new List<Migration>();

            //back up only if there's a migration to apply and we can actually back up in the first place
            if (migrationPath.Count > 0 && CanBackup())
            {
                // Taken before any step runs, so a restore returns the database to its state
                // before the whole path.
                CreateBackup();
            }

            try
            {
                foreach (Migration migration in migrationPath)
                {
                    migration.ApplyMigration(connection);
                    appliedMigrations.Add(migration);
                }
            }
            catch (Exception e)
            {
                //if we can restore backup, restore it
                if (CanBackup())
                {
                    // CanBackup is asked again here and may answer differently than before; a
                    // restore is attempted even when no backup was created, such as for an empty
                    // path.
                    RestoreBackup();
                }
                else
                {
                    //else just remove the migrations that we've applied
                    appliedMigrations.Reverse();
                    // Reversed so later steps are undone before the steps they built on; the
                    // failing step is never reverted.
                    foreach (Migration revertMigration in appliedMigrations)
                    {
                        revertMigration.RevertMigration(connection);
                    }
                }
                throw new Exception("A problem was found migrating the database. The database was restored.", e);
            }


        }
    }
}
