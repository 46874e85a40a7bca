// Stand-in for chocolatey.lib, which no package registry serves: writes to a log4net logger.
namespace chocolatey.infrastructure.logging
{
    /// <summary>
    /// An <see cref="ILog"/> that writes to the log4net logger it is initialized for.
    /// </summary>
    public class Log4NetLog : ILog
    {
        private log4net.ILog logger;

        /// <summary>
        /// Writes to the log4net logger of the name <paramref name="loggerName"/>.
        /// </summary>
        public void InitializeFor(string loggerName)
        {
            logger = log4net.LogManager.GetLogger(typeof(Log4NetLog).Assembly, loggerName);
        }

        public void Info(string message)
        {
            logger.Info(message);
        }

        public void Error(string message)
        {
            logger.Error(message);
        }
    }
}
