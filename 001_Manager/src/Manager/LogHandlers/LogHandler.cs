/*
 * Writes every message at Info level to an NLog logger named after this class.
 */
using NLog;

namespace Manager.LogHandlers
{
    public static class LogHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void Log(string content, bool telegram = false)
        {
            logger.Info(content);
        }
    }
}
