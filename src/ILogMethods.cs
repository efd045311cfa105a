/*
 * A logging contract in which LogContext differs from LogMessage only by its extra ctx argument.
 */
namespace Libs
{
    public interface ILogMethods
    {
        void LogContext(string msg, string ctx, PLogFileLevel logLevel);
        void LogMessage(string msg, PLogFileLevel logLevel);
    }
}
