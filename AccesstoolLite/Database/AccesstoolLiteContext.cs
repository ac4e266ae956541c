/*
 * Entity Framework context over SQLite for events, devices and metadata. It creates the database
 * when it is missing, and the mapping classes shape the tables.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using AccesstoolLite.Database.DatabaseMapping;
using AccesstoolLite.Database.Model;
using Devart.Data.SQLite.Entity.Configuration;

namespace AccesstoolLite.Database
{
    public class AccesstoolLiteContext : DbContext
    {
        public DbSet<Evento> Eventos { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<Metadata> Metadatas { get; set; }

        public AccesstoolLiteContext()
        {
            // This runs in the constructor, so it repeats for every new context. The provider
            // config is a shared singleton instance, so these settings apply to the whole process.
            System.Data.Entity.Database.SetInitializer(new CreateDatabaseIfNotExists<AccesstoolLiteContext>());
            var config = SQLiteEntityProviderConfig.Instance;
            config.Workarounds.IgnoreSchemaName = true;
            config.DmlOptions.BatchUpdates.Enabled = true;
            Configuration.LazyLoadingEnabled = true;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<EdmMetadata>().ToTable("EdmMetadata", "EdmMetadataSchema");
            // With pluralization removed, table names follow the entity class names, such as
            // Evento rather than Eventos, unless a mapping overrides them.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            modelBuilder.Configurations.Add(new EventoMapping());
            modelBuilder.Configurations.Add(new DeviceMapping());
            modelBuilder.Configurations.Add(new MetadataMapping());
        }
    }
}
