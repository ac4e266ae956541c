/*
 * Defines the code types stored in Evento.TipoCodigo as byte constants and maps a number back to a
 * display label.
 */
namespace AccesstoolLite.Database.Generic
{
    public static class TipoCodigo
    {
        public const byte EMISOR = 0;
        public const byte GSM = 1;
        public const byte TAG = 2;

        /// <summary>
        /// Takes an int, so any value outside 0–2, negatives included, returns "Indefinido" instead
        /// of failing.
        /// </summary>
        public static string GetTextFromTipo(int tipoCodigo)
        {
            switch (tipoCodigo)
            {
                case EMISOR:
                    return "Emisor";
                case GSM:
                    return "GSM";
                case TAG:
                    return "Tag";
                default:
                    return "Indefinido";
            }
        }
    }
}
