/*
 * Declares a single-method contract for passing text messages to a logger.
 */
namespace UserLib
{
    public interface IMessageLogger
    {
        void LogMessage(string message);
    }
}
