/*
 * Database row describing one device: its versions, emitter and tag channel flags, last event sync
 * and its events. CreateDevice fills every field, keeping versions as major.minor text, and then
 * stores a hash of those values in HashCode. GetHashCode returns that stored number, while Equals
 * compares Id only. The hash is computed nowhere but CreateDevice, so later property changes leave
 * it unchanged.
 */
using System;
using System.Collections.Generic;

namespace AccesstoolLite.Database.Model
{
    public class Device : IEquatable<Device>
    {
        /// <summary>
        /// The only value Equals compares.
        /// </summary>
        public int Id { get; set; }
        
        // Device
        public string TipoDevice { get; set; }
        public string NumeroSerie { get; set; }
        public string VersionHardware { get; set; }
        public string VersionFirmware { get; set; }
        public string VersionBoot { get; set; }
        public string VersionSoftware { get; set; }
        public string Descripcion { get; set; }
        public string Credenciales { get; set; }
        public bool IsEmisorCanal1Enabled { get; set; }
        public bool IsEmisorCanal2Enabled { get; set; }
        public bool IsEmisorCanal3Enabled { get; set; }
        public bool IsEmisorCanal4Enabled { get; set; }
        public bool IsTagCanal1Enabled { get; set; }
        public DateTime? UltimaSincronizacionEventos { get; set; }
        
        /// <summary>
        /// Stored hash returned by GetHashCode; it stays 0 for instances not built by CreateDevice
        /// unless set.
        /// </summary>
        public int HashCode { get; set; }
        
        public virtual ICollection<Evento> Eventos { get; set; }

        public static Device CreateDevice(string tipoDevice, 
                                          string numeroSerie, 
                                          Version versionHardware, 
                                          Version versionFirmware, 
                                          Version versionBoot,
                                          Version versionSoftware, 
                                          string descripcion, 
                                          string credenciales,
                                          bool isEmisorCanal1Enabled, 
                                          bool isEmisorCanal2Enabled, 
                                          bool isEmisorCanal3Enabled, 
                                          bool isEmisorCanal4Enabled, 
                                          bool isTagCanal1Enabled,
                                          DateTime? ultimaSincronizacionEventos)
        {
            // Id is not set here and stays 0. ToString(2) keeps major and minor, so 1.4.2 becomes
            // "1.4", and a null version throws NullReferenceException.
            var newRow = new Device
                         {
                             TipoDevice = tipoDevice,
                             NumeroSerie = numeroSerie,
                             VersionHardware = versionHardware.ToString(2),
                             VersionFirmware = versionFirmware.ToString(2),
                             VersionBoot = versionBoot.ToString(2),
                             VersionSoftware = versionSoftware.ToString(2),
                             Descripcion = descripcion,
                             Credenciales = credenciales,
                             IsEmisorCanal1Enabled = isEmisorCanal1Enabled,
                             IsEmisorCanal2Enabled = isEmisorCanal2Enabled,
                             IsEmisorCanal3Enabled = isEmisorCanal3Enabled,
                             IsEmisorCanal4Enabled = isEmisorCanal4Enabled,
                             IsTagCanal1Enabled = isTagCanal1Enabled,
                             UltimaSincronizacionEventos = ultimaSincronizacionEventos
                         };
            // Runs after all properties are set; Eventos is still null at this point, so it adds 0
            // to the hash.
            newRow.CalculateHashCode();

            return newRow;
        }
        
        public override string ToString()
        {
            // Returns the serial number, which can be null.
            return NumeroSerie;
        }
        
        public override int GetHashCode()
        {
            return HashCode;
        }

        public bool Equals(Device other)
        {
            // Only Id matters; a null other throws NullReferenceException.
            return Id == other.Id;
        }

        private void CalculateHashCode()
        {
            unchecked
            {
                // Seeds with 37, then for each field multiplies the hash by 397 and XORs in that
                // field's hash. Nulls contribute 0, and unchecked lets overflow wrap.
                int hash = 37;
                hash = (hash * 397) ^ (TipoDevice != null ? TipoDevice.GetHashCode() : 0);
                hash = (hash * 397) ^ (NumeroSerie != null ? NumeroSerie.GetHashCode() : 0);
                hash = (hash * 397) ^ (VersionHardware != null ? VersionHardware.GetHashCode() : 0);
                hash = (hash * 397) ^ (VersionFirmware != null ? VersionFirmware.GetHashCode() : 0);
                hash = (hash * 397) ^ (VersionBoot != null ? VersionBoot.GetHashCode() : 0);
                hash = (hash * 397) ^ (VersionSoftware != null ? VersionSoftware.GetHashCode() : 0);
                hash = (hash * 397) ^ (Descripcion != null ? Descripcion.GetHashCode() : 0);
                hash = (hash * 397) ^ (Credenciales != null ? Credenciales.GetHashCode() : 0);
                hash = (hash * 397) ^ IsEmisorCanal1Enabled.GetHashCode();
                hash = (hash * 397) ^ IsEmisorCanal2Enabled.GetHashCode();
                hash = (hash * 397) ^ IsEmisorCanal3Enabled.GetHashCode();
                hash = (hash * 397) ^ IsEmisorCanal4Enabled.GetHashCode();
                hash = (hash * 397) ^ IsTagCanal1Enabled.GetHashCode();
                // A missing sync date contributes 0, like the null strings.
                hash = (hash * 397) ^ (UltimaSincronizacionEventos.HasValue ? UltimaSincronizacionEventos.Value.GetHashCode() : 0);
                hash = (hash * 397) ^ (Eventos != null ? Eventos.GetHashCode() : 0);

                HashCode = hash;
            }
        }
    }
}
