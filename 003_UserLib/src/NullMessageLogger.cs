/*
 * Message logger that discards every message it receives.
 */
namespace UserLib
{
    public class NullMessageLogger : IMessageLogger
    {
        public void LogMessage(string message) 
        { 

        }
    }
}
