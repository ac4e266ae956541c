/*
 * Wraps an Evento for display, passing its channel and code through unchanged and turning its date
 * and type code into text.
 */
using AccesstoolLite.Database.Generic;
using AccesstoolLite.Database.Model;

namespace AccesstoolLite.Database.Data
{
    /// <summary>
    /// An event as the events grid shows it.
    /// </summary>
    public class EventoItem
    {
        public Evento Evento { get; private set; }

        public EventoItem(Evento evento)
        {
            Evento = evento;
        }

        public string Fecha
        {
            // Fixed pattern with zero-padded day, month and 24-hour time, regardless of culture
            // settings.
            get { return Evento.Fecha.ToString("dd/MM/yyyy HH:mm:ss"); }
        }

        public string Tipo
        {
            get { return TipoCodigo.GetTextFromTipo(Evento.TipoCodigo); }
        }

        public int Canal
        {
            get { return Evento.Canal; }
        }

        public string Codigo
        {
            get { return Evento.Codigo; }
        }
    }
}
