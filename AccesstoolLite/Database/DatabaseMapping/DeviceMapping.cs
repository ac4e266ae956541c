/*
 * Entity Framework code-first configuration for Device. Id is a database-generated identity key
 * and the serial number is required. The version strings, description and credentials may be null,
 * and the five channel flags are required columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using AccesstoolLite.Database.Model;

namespace AccesstoolLite.Database.DatabaseMapping
{
    public class DeviceMapping : EntityTypeConfiguration<Device>
    {
        /// <summary>
        /// With an identity key, a newly added Device keeps its default Id until the insert is
        /// saved and the database assigns the value.
        /// </summary>
        public DeviceMapping()
        {
            // Primary Key
            this.HasKey(e => e.Id);

            // Id Is Database Generated
            this.Property(e => e.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Propiedades requeridas
            this.Property(e => e.NumeroSerie).IsRequired();

            // Propiedades opcionales
            this.Property(e => e.VersionHardware).IsOptional();
            this.Property(e => e.VersionFirmware).IsOptional();
            this.Property(e => e.VersionBoot).IsOptional();
            this.Property(e => e.VersionSoftware).IsOptional();
            this.Property(e => e.Descripcion).IsOptional();
            // Credentials may be stored as null, so code that reads Device.Credenciales has to
            // allow for a missing value.
            this.Property(e => e.Credenciales).IsOptional();

            // Propiedades con valores por defecto
            this.Property(e => e.IsEmisorCanal1Enabled).IsRequired();
            // For these bool flags IsRequired only makes the columns non-nullable; this mapping
            // configures no default value for them.
            this.Property(e => e.IsEmisorCanal2Enabled).IsRequired();
            this.Property(e => e.IsEmisorCanal3Enabled).IsRequired();
            this.Property(e => e.IsEmisorCanal4Enabled).IsRequired();
            this.Property(e => e.IsTagCanal1Enabled).IsRequired();
        }
    }
}
