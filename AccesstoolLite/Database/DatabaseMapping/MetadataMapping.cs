/*
 * Entity Framework configuration for Metadata, with a database-generated identity key and three
 * required columns: database version, application version and publication date.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using AccesstoolLite.Database.Model;

namespace AccesstoolLite.Database.DatabaseMapping
{
    public class MetadataMapping : EntityTypeConfiguration<Metadata>
    {
        public MetadataMapping()
        {
            this.HasKey(e => e.Id);

            this.Property(e => e.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            this.Property(e => e.VersionDatabase).IsRequired();

            this.Property(e => e.VersionAplicacion).IsRequired();

            this.Property(e => e.FechaPublicacion).IsRequired();
        }
    }
}
