/*
 * Starts the WPF application by configuring logging, then applying the theme picked from the
 * Windows mode detection, before normal startup runs.
 */
using BELDERIX.IN.SoftwareManager.Common.Logging.Helpers;
using log4net;
using System.Windows;

namespace BELDERIX.IN.SoftwareManager.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogHelper.ConfigureLogger();
            Wpf.Library.UI.ThemeLoader.LoadThemeApplication(Wpf.Library.UI.DetectWindowsMode.UseAppDarkMode());
            // Called last so Startup event handlers run with logging and the theme already set up.
            base.OnStartup(e);
        }
        private static readonly ILog log = LogManager.GetLogger(typeof(App));
    }
}
