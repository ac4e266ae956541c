/*
 * A source of log entries that can be enumerated, adding no members.
 */
using System.Collections.Generic;

namespace Logger
{
    public interface ILogReader : IEnumerable<LogEntry>
    {
    }
}
