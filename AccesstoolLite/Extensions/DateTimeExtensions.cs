/*
 * Converts dates to and from byte layouts. The writer emits plain binary values, while the reader
 * expects bytes whose hex digits spell the decimal value.
 */
using System;
using System.Collections.Generic;

namespace AccesstoolLite.Extensions
{
    public static class DateTimeExtensions
    {
        public static IEnumerable<byte> GetDateBytesWithoutCompression(this DateTime instance)
        {
            // The fields are the year's last two digits, then month, day, day of week (Sunday =
            // 0), hour, minute and second, each stored as a plain binary byte.
            var list = new List<byte>
                           {
                               (byte) (instance.Year % 100),
                               (byte) instance.Month,
                               (byte) instance.Day,
                               (byte) instance.DayOfWeek,
                               (byte) instance.Hour,
                               (byte) instance.Minute,
                               (byte) instance.Second
                           };
            return list;
        }

        public static DateTime CreateDateTime(byte año, byte mes, byte dia, byte horas, byte minutos, byte segundos)
        {
            var error = false;

            int año2;
            // Each byte is formatted as hex text and then parsed as decimal, so 0x25 gives 25. A
            // byte like 0x1A gives "1A", which fails to parse and sets the error flag.
            if (!int.TryParse(año.ToString("X"), out año2) || año2 < 0 || año2 > 100)
            {
                error = true;
            }

            int mes2;
            if (!int.TryParse(mes.ToString("X"), out mes2) || mes2 < 1 || mes2 > 12)
            {
                error = true;
            }

            int dia2;
            if (!int.TryParse(dia.ToString("X"), out dia2) || dia2 < 1 || dia2 > 31)
            {
                error = true;
            }

            int horas2;
            if (!int.TryParse(horas.ToString("X"), out horas2) || horas2 < 0 || horas2 > 23)
            {
                error = true;
            }

            int minutos2;
            if (!int.TryParse(minutos.ToString("X"), out minutos2) || minutos2 < 0 || minutos2 > 59)
            {
                error = true;
            }

            int segundos2;
            if (!int.TryParse(segundos.ToString("X"), out segundos2) || segundos2 < 0 || segundos2 > 59)
            {
                error = true;
            }

            // Any out-of-range or non-decimal field yields DateTime.MinValue instead of throwing.
            // Valid years map to 2000 plus the value.
            return error ? DateTime.MinValue : new DateTime(2000 + año2, mes2, dia2, horas2, minutos2, segundos2);
        }
    }
}
