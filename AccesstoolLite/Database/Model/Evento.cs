/*
 * Access event record for a device. CreateEvento fills in the fields and computes a content hash
 * into HashCode. GetHashCode returns that stored value, while Equals compares Id alone.
 */
using System;

namespace AccesstoolLite.Database.Model
{
    public class Evento : IEquatable<Evento>
    {
        public int Id { get; set; }

        public Device Device { get; set; }

        public DateTime Fecha { get; set; }

        public bool AccesoConcedido { get; set; }

        public string Codigo { get; set; }

        public int TipoCodigo { get; set; }

        public int Canal { get; set; }

        /// <summary>
        /// Set only by CreateEvento within this class; an Evento created another way keeps 0 unless
        /// it is assigned.
        /// </summary>
        public int HashCode { get; set; }

        public bool IsDeleted { get; set; }

        public static Evento CreateEvento(Device device, DateTime fecha, bool accesoConcedido, string codigo, int tipoCodigo, int canal)
        {
            var evento = new Evento
            {
                Device = device,
                Fecha = fecha,
                AccesoConcedido = accesoConcedido,
                Codigo = codigo,
                TipoCodigo = tipoCodigo,
                Canal = canal,
                IsDeleted = false
            };

            evento.CalculateHashCode();

            return evento;
        }

        public override string ToString()
        {
            // In this pattern '/' is the culture's date separator and ddd is the culture's short
            // day name, so the text depends on the current culture; H is the 24-hour clock with no
            // leading zero.
            return this.Fecha.ToString("dd/MM/yy (ddd) H:mm");
        }

        public override int GetHashCode()
        {
            return this.HashCode;
        }

        /// <summary>
        /// Two events that both still have Id 0 compare equal.
        /// </summary>
        public bool Equals(Evento other)
        {
            return this.Id == other.Id;
        }

        /// <summary>
        /// Starts at 37, then for each field multiplies by 397 and XORs in that field; the first
        /// step gives 37 * 397 = 14689. A null Device or Codigo contributes 0, and AccesoConcedido
        /// and IsDeleted are not part of the hash.
        /// </summary>
        private void CalculateHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                var hashCode = 37;

                hashCode = (hashCode * 397) ^ (this.Device != null ? this.Device.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.Fecha.GetHashCode();
                hashCode = (hashCode * 397) ^ (this.Codigo != null ? this.Codigo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.TipoCodigo;
                hashCode = (hashCode * 397) ^ this.Canal;

                this.HashCode = hashCode;
            }
        }
    }
}
