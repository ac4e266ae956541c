/*
 * Sets up the Entity Framework mapping for Evento: an identity-generated Id key, six non-nullable
 * columns, and a required link to Device stored in a DeviceFk column.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AccesstoolLite.Database.Model;

namespace AccesstoolLite.Database.DatabaseMapping
{
    public class EventoMapping : EntityTypeConfiguration<Evento>
    {
        public EventoMapping()
        {
            // Primary Key
            HasKey(e => e.Id);

            # region Properties

            Property(e => e.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            Property(e => e.Fecha)
                .IsRequired();

            Property(e => e.AccesoConcedido)
                .IsRequired();

            Property(e => e.Codigo)
                .IsRequired();

            Property(e => e.TipoCodigo)
                .IsRequired();

            Property(e => e.Canal)
                .IsRequired();

            Property(e => e.HashCode)
                .IsRequired();

            #endregion

            # region Relationships

            // Each Evento belongs to exactly one Device and appears in that Device's Eventos.
            // Deleting a Device removes its Eventos by cascade.
            HasRequired(cf => cf.Device)
                .WithMany(p => p.Eventos)
                .Map(m => m.MapKey("DeviceFk"))
                .WillCascadeOnDelete();

            #endregion
        }
    }
}
