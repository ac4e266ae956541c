using System;

namespace AccesstoolLite.Extensions
{
    public static class VersionExtensions
    {
        public static Version CreateVersion(byte mayor, byte minor)
        {
            string firstDecimal, secondDecimal;

            // Each byte is read as a character code and that character is parsed as one hex digit:
            // bytes 0x31 and 0x41 give characters '1' and 'A', so the version is 1.10.
            char mayorChar = Convert.ToChar(mayor);
            firstDecimal = mayorChar.ToString();

            char minorChar = Convert.ToChar(minor);
            secondDecimal = minorChar.ToString();

            // A byte whose character is not a hex digit makes Convert.ToInt32 throw a
            // FormatException.
            return new Version(Convert.ToInt32(firstDecimal, 16), Convert.ToInt32(secondDecimal, 16));
        }
    }
}
