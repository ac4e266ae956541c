/*
 * A serializable record of one logged event, stamped with local time when it is constructed. Any
 * attached object must itself be serializable for a binary logger to write it.
 */
using System;

namespace Logger
{
    [Serializable]
    public class LogEntry
    {
        public DateTime Date { get; private set; }
        public LogAction Action { get; private set; }
        public string Message { get; private set; }
        public object ObjectToSerialize { get; private set; }

        public LogEntry(LogAction action, string message, object objectToSerialize)
        {
            Date = DateTime.Now;
            Action = action;
            Message = message;
            ObjectToSerialize = objectToSerialize;
        }
    }
}
