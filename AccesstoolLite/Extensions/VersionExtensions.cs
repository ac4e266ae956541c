/*
 * Builds a Version from two bytes holding ASCII hex digits: 0x31 and 0x41 ('1' and 'A') give 1.10,
 * while any other character throws FormatException.
 */
using System;

namespace AccesstoolLite.Extensions
{
    public static class VersionExtensions
    {
        public static Version CreateVersion(byte major, byte minor)
        {
            string firstDecimal = Convert.ToChar(major).ToString();
            string secondDecimal = Convert.ToChar(minor).ToString();

            return new Version(Convert.ToInt32(firstDecimal, 16), Convert.ToInt32(secondDecimal, 16));
        }
    }
}
