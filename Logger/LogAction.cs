/*
 * Error shares Exception's value, so the two cannot be told apart when read back.
 */
namespace Logger
{
    public enum LogAction
    {
        Created, Modified, Deleted, Exception, Error = Exception
    }
}
