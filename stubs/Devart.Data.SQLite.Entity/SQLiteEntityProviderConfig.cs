// Stand-in for the commercial Devart dotConnect for SQLite provider settings, which no package
// registry here serves. It holds only the settings AccesstoolLiteContext sets; the Linux build
// uses it in place of the real assembly.
namespace Devart.Data.SQLite.Entity.Configuration
{
    public class SQLiteEntityProviderConfig
    {
        private static readonly SQLiteEntityProviderConfig _instance = new SQLiteEntityProviderConfig();

        public static SQLiteEntityProviderConfig Instance
        {
            get { return _instance; }
        }

        public WorkaroundsConfig Workarounds { get; private set; }
        public DmlOptionsConfig DmlOptions { get; private set; }

        private SQLiteEntityProviderConfig()
        {
            Workarounds = new WorkaroundsConfig();
            DmlOptions = new DmlOptionsConfig();
        }

        public class WorkaroundsConfig
        {
            public bool IgnoreSchemaName { get; set; }
        }

        public class DmlOptionsConfig
        {
            public DmlOptionsConfig()
            {
                BatchUpdates = new BatchUpdatesConfig();
            }

            public BatchUpdatesConfig BatchUpdates { get; private set; }
        }

        public class BatchUpdatesConfig
        {
            public bool Enabled { get; set; }
        }
    }
}
