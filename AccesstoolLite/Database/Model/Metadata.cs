/*
 * Database row recording database and application versions with a publication date. CreateMetadata
 * writes four-part version strings, so a Version built with fewer parts throws ArgumentException.
 * Equals compares Id only, and ToString returns the application version.
 */
using System;

namespace AccesstoolLite.Database.Model
{
    public class Metadata : IEquatable<Metadata>
    {
        public int Id { get; set; }
        public string VersionDatabase { get; set; }
        public string VersionAplicacion { get; set; }
        public DateTime FechaPublicacion { get; set; }

        public static Metadata CreateMetadata(Version versionDatabase, Version versionAplicacion, DateTime fechaPublicacion)
        {
            var newMetadata = new Metadata
            {
                VersionDatabase = versionDatabase.ToString(4),
                VersionAplicacion = versionAplicacion.ToString(4),
                FechaPublicacion = fechaPublicacion,
            };

            return newMetadata;
        }

        public override string ToString()
        {
            return VersionAplicacion;
        }

        public bool Equals(Metadata other)
        {
            // A null other throws NullReferenceException.
            return Id == other.Id;
        }
    }
}
