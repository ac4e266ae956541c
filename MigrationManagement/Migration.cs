/*
 * Base for a versioned database migration: subclasses set origin and result versions and implement
 * check, apply and revert on a connection, while sorting orders migrations by origin version.
 */
using System;
using System.Data.Common;

namespace MigrationManagement
{
    public abstract class Migration : IComparable
    {
        public Version OriginVersion
        {
            get; protected set;
        }
        public Version ResultVersion
        {
            get; protected set;
        }

        public Migration()
        {
        }

        public abstract bool IsValid(DbConnection connection);
        public abstract void ApplyMigration(DbConnection connection);
        public abstract void RevertMigration(DbConnection connection);

        public int CompareTo(object obj)
        {
            // Orders by OriginVersion alone, so obj must be a Migration or the cast throws.
            return OriginVersion.CompareTo(((Migration)obj).OriginVersion);
        }
    }
}
