/*
 * Loads every entry of a compressed binary log into memory when it is constructed, then serves
 * them through the list or by enumeration. The file is not touched afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.BZip2;

namespace Logger
{
    public class CompressedBinaryReader : ILogReader, IEnumerable<LogEntry>
    {
        public List<LogEntry> Entries { get; private set; }

        public CompressedBinaryReader(string path)
        {
            Entries = new List<LogEntry>();

            var file = new FileStream(path, FileMode.Open);
            try
            {
                var compressedFile = new BZip2InputStream(file);
                var formatter = new BinaryFormatter();

                // Deserializes one entry per pass until the decompressed stream's position reaches
                // its reported length.
                while (compressedFile.Position < compressedFile.Length)
                {
                    Entries.Add((LogEntry)formatter.Deserialize(compressedFile));
                }

                compressedFile.Close();
            }
            finally
            {
                // The file is closed even when deserializing throws; in that case the constructor
                // fails and no reader is returned.
                file.Close();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        public IEnumerator<LogEntry> GetEnumerator()
        {
            return Entries.GetEnumerator();
        }
    }
}
