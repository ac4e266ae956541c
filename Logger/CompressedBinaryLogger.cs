/*
 * Writes log entries as a BZip2-compressed stream of binary-serialized objects into a new file
 * under the given directory. Open must come before Log, since the fields are null until then.
 * Close ends the file. The file name is taken from the current second, with a counter added when
 * that name is already taken.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.BZip2;

namespace Logger
{
    public class CompressedBinaryLogger : ILogger
    {
        private readonly string _basePath;

        private BZip2OutputStream _compressedFile;
        private FileStream _file;
        private BinaryFormatter _formatter;

        public CompressedBinaryLogger(string path)
        {
            _basePath = path;
        }

        public void Open()
        {
            _file = new FileStream(GenerateUniqueFilePath(_basePath), FileMode.OpenOrCreate);
            _compressedFile = new BZip2OutputStream(_file);
            _formatter = new BinaryFormatter();
        }

        public void Log(LogEntry entry)
        {
            _formatter.Serialize(_compressedFile, entry);
        }

        public void Close()
        {
            // The compressed stream is finished before the file is closed, so its last block
            // reaches the file.
            _compressedFile.Flush();
            _compressedFile.Close();
            _file.Close();
        }

        public string GenerateUniqueFilePath(string path)
        {
            var name = string.Format("log{0}", DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss"));
            // A logger opened in the same second as another gets a numbered name of its own.
            var filePath = Path.Combine(path, name + ".log");
            // If name.log and name-1.log both exist, the loop stops at name-2.log.
            for (var i = 1; File.Exists(filePath); i++)
            {
                filePath = Path.Combine(path, string.Format("{0}-{1}.log", name, i));
            }
            return filePath;
        }
    }
}
