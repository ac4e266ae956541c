/*
 * Checks LogManager with compressed binary loggers writing under a new temporary folder per test.
 * Entries written and closed read back complete and in order, an exception object included.
 * Separately named loggers keep separate files. DeleteOldLogs removes only old .log files. Each
 * test deletes its folder at the end.
 */
using System;
using System.IO;
using System.Linq;
using Logger;
using Xunit;

namespace Tests.Logger
{
    public class LogManagerTests
    {
        private static string NewFolder()
        {
            // A new GUID folder keeps each test from seeing another test's files.
            return Path.Combine(Path.GetTempPath(), "logtests-" + Guid.NewGuid().ToString("N"), "Logs");
        }

        [Fact]
        public void LoggedEntriesReadBackWholeAfterCloseAll()
        {
            var folder = NewFolder();
            var manager = new LogManager(folder);
            var logger = manager.GetDefaultLogger();
            logger.Log(new LogEntry(LogAction.Error, "Error al abrir el puerto", new TimeoutException("sin respuesta")));
            for (var i = 0; i < 200; i++)
            {
                logger.Log(new LogEntry(LogAction.Modified, "entrada " + i, i));
            }
            // CloseAll comes before reading so the file is complete. The default logger writes a
            // single file, which Single checks.
            manager.CloseAll();

            var file = Directory.GetFiles(folder).Single();
            var entries = LogManager.CreateReader<CompressedBinaryReader>(file).ToList();

            Assert.Equal(201, entries.Count);
            Assert.Equal(LogAction.Error, entries[0].Action);
            Assert.Equal("Error al abrir el puerto", entries[0].Message);
            // The exception comes back with its type and message, not just as text.
            Assert.Equal("sin respuesta", Assert.IsType<TimeoutException>(entries[0].ObjectToSerialize).Message);
            Assert.Equal(Enumerable.Range(0, 200), entries.Skip(1).Select(e => (int)e.ObjectToSerialize));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoggersOpenedTogetherWriteFilesOfTheirOwn()
        {
            var folder = NewFolder();
            var manager = new LogManager(folder);
            manager.CreateLogger<CompressedBinaryLogger>("Dispositivos").Log(new LogEntry(LogAction.Created, "dispositivo", 1));
            manager.CreateLogger<CompressedBinaryLogger>("Eventos").Log(new LogEntry(LogAction.Created, "evento", 2));
            // GetLogger returns the logger already created under that name, so entry 3 goes into
            // the same file as entry 2.
            manager.GetLogger("Eventos").Log(new LogEntry(LogAction.Deleted, "evento", 3));
            manager.CloseAll();

            var entries = Directory.GetFiles(folder)
                .Select(file => LogManager.CreateReader<CompressedBinaryReader>(file).Select(e => (int)e.ObjectToSerialize).ToList())
                .OrderBy(list => list.Count).ToList();

            Assert.Equal(2, entries.Count);
            Assert.Equal(new[] { 1 }, entries[0]);
            Assert.Equal(new[] { 2, 3 }, entries[1]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DeleteOldLogsKeepsNewFilesAndOtherExtensions()
        {
            var folder = NewFolder();
            var manager = new LogManager(folder);
            var oldLog = Path.Combine(folder, "old.log");
            var oldText = Path.Combine(folder, "old.txt");
            var newLog = Path.Combine(folder, "new.log");
            foreach (var file in new[] { oldLog, oldText, newLog })
            {
                // Writing straight into the folder relies on the LogManager constructor having
                // created it.
                File.WriteAllText(file, "x");
            }
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
            File.SetLastWriteTime(oldText, DateTime.Now.AddDays(-10));

            // With a 7-day limit only old.log, a .log last written 10 days ago, is removed. The
            // old .txt and the new .log stay.
            manager.DeleteOldLogs(7);

            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(oldText));
            Assert.True(File.Exists(newLog));
            Directory.Delete(folder, true);
        }
    }
}
