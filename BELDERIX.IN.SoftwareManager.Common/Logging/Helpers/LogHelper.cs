using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;

namespace BELDERIX.IN.SoftwareManager.Common.Logging.Helpers
{
    /// <summary>
    /// Configures the system log.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object configureLock = new object();

        private static bool isConfigured = false;

        /// <summary>
        /// Configures log4net once per process to write into a log file in the user's local
        /// application data folder.
        /// </summary>
        public static void ConfigureLogger()
        {
            lock (configureLock)
            {
                if (isConfigured)
                {
                    return;
                }

                PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                layout.ActivateOptions();
                FileAppender appender = new FileAppender
                {
                    File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BELDERIX", "SoftwareManager", "SoftwareManager.log"),
                    AppendToFile = true,
                    Layout = layout
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);
                isConfigured = true;
            }
        }
    }
}
