/*
 * Keeps named, already opened loggers that write into one log directory, creating that directory
 * if needed. Loggers are built by reflection from a type with a constructor taking the directory
 * string. They are then opened and cached by name until closed. Readers are built the same way
 * from a file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Logger
{
    public class LogManager
    {
        private readonly string _logsPath;
        private readonly Dictionary<string, ILogger> _loggers;

        public LogManager(string logsPath)
        {
            _logsPath = logsPath;
            _loggers = new Dictionary<string, ILogger>();

            if (!Directory.Exists(_logsPath))
            {
                Directory.CreateDirectory(_logsPath);
            }
        }

        public ILogger CreateLogger<T>(string name) where T : ILogger
        {
            // A name already in use returns the existing logger, even if it is of another type
            // than T.
            ILogger logger = GetLogger(name);

            if (logger == null)
            {
                logger = (ILogger)Activator.CreateInstance(typeof(T), _logsPath);
                logger.Open();
                _loggers[name] = logger;
            }

            return logger;
        }

        public ILogger GetDefaultLogger()
        {
            if (_loggers.ContainsKey("DefaultLogger"))
            {
                return _loggers["DefaultLogger"];
            }
                
            return CreateLogger<CompressedBinaryLogger>("DefaultLogger");
        }

        public ILogger GetLogger(string name)
        {
            if (!_loggers.ContainsKey(name))
            {
                return null;
            }

            return _loggers[name];
        }

        public void CloseLogger(string name)
        {
            if (!_loggers.ContainsKey(name))
            {
                return;
            }

            _loggers[name].Close();
            _loggers.Remove(name);
        }

        public void CloseAll()
        {
            // Entries are cleared only after the loop, because removing them during enumeration
            // would throw.
            foreach (var logger in _loggers)
            {
                logger.Value.Close();
            }

            _loggers.Clear();
        }

        public void DeleteOldLogs(int daysOld)
        {
            var logDir = new DirectoryInfo(_logsPath);

            // With daysOld of 0, every .log file last written up to now is removed; the extension
            // match is case-sensitive.
            foreach (var logFile in logDir.GetFiles().Where(f => f.Extension.Equals(".log") && f.LastWriteTime <= DateTime.Now.AddDays(-daysOld)))
            {
                logFile.Delete();
            }
        }

        public static ILogReader CreateReader<T>(string path) where T : ILogReader
        {
            return (ILogReader)Activator.CreateInstance(typeof(T), path);
        }
    }
}
