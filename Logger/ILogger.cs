/*
 * Contract for loggers that LogManager opens, writes to and closes.
 */
namespace Logger
{
    public interface ILogger
    {
        void Open();
        void Log(LogEntry entry);
        void Close();
        string GenerateUniqueFilePath(string path);
    }
}
