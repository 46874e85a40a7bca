using BELDERIX.API.Core.Logging;
using log4net;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Xml;
using System.IO;
using BELDERIX.IN.SoftwareManager.Common.Model;
using System.Security.Cryptography;
using System.Text;

namespace BELDERIX.IN.SoftwareManager.Common.Controller
{
    /// <summary>
    /// Singleton class for containing all global settings (stored in the file config.xml beside the assembly)
    /// </summary>
    public sealed class SettingsController
    {
        /// <summary>
        /// The singleton lock to protect the singleton
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// The logger to log all error into the log file. (not the log window)
        /// </summary>
        private ILog SystemLogger;

        /// <summary>
        /// Gets the sources.
        /// </summary>
        /// <value>The sources.</value>
        public List<Source> Sources { get; private set; }

        /// <summary>
        /// Gets the languages.
        /// </summary>
        /// <value>The languages.</value>
        public Languages Languages { get; private set; } = new Languages();

        /// <summary>
        /// Gets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public int Interval { get; private set; } = 200;

        /// <summary>
        /// Gets the search filter suggestions.
        /// </summary>
        /// <value>The search filter suggestions.</value>
        public List<string> SearchFilterSuggestions { get; private set; } = new List<string>() { "outdated", "Map3D", "BELDERIX", "BELDERIX GIS" };

        /// <summary>
        /// Gets a value indicating whether [show any prerelease].
        /// </summary>
        /// <value><c>true</c> if [show any prerelease]; otherwise, <c>false</c>.</value>
        public bool ShowAnyPrerelease { get; private set; }

        /// <summary>
        /// The single instance of the illusionary singleton object
        /// </summary>
        private static SettingsController instance = null;

        /// <summary>
        /// The config file path and name
        /// </summary>
        private readonly string configPathName = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), "config.xml");

        /// <summary>
        /// The private singleton constructor.
        /// </summary>
        private SettingsController(ILogger uILogger)
        {
            // Must be set before ReadConfig, whose catch block writes to this logger.
            this.SystemLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            this.ReadConfig(uILogger);
        }

        /// <summary>
        /// Gets the instance and creates a new settings controller if necessary.
        /// </summary>
        /// <param name="uILogger">The logger for logging (optional).</param>
        /// <returns>SettingsController.</returns>
        public static SettingsController GetInstance(ILogger uILogger = null)
        {
            // The config is read once per process. A logger passed on later calls is ignored,
            // because only the first call constructs the instance.
            lock (singletonLock)
            {
                if (instance == null)
                {
                    instance = new SettingsController(uILogger);
                }
            }

            return instance;
        }

        /// <summary>
        /// Gets the assembly version string.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetAssemblyVersionString()
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;

            return string.Format("Version: {0}.{1}.{2}", v.Major, v.Minor, v.Build);
        }


        /// <summary>
        /// Reads the config file
        /// </summary>
        private void ReadConfig(ILogger uILogger)
        {
            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                xmlDoc.Load(this.configPathName);

                // servers
                XmlNode xmlServersNode = xmlDoc.SelectSingleNode("config").SelectSingleNode("servers");
                this.LoadServers(xmlServersNode);

                // languages
                XmlNode xmlLanguagesNode = xmlDoc.SelectSingleNode("config").SelectSingleNode("languages");
                this.Languages.ActivateLanguages(xmlLanguagesNode);

                // interval
                XmlNode xmlIntervalNode = xmlDoc.SelectSingleNode("config").SelectSingleNode("interval");
                // If the node is missing or not numeric, the default 200 stays. Any int is
                // accepted, including zero or negatives.
                if (xmlIntervalNode != null && int.TryParse(xmlIntervalNode.InnerText, out int interval))
                {
                    this.Interval = interval;
                }
            }
            catch (Exception ex)
            {
                // Values set before the failure are kept. Only the message text reaches the log
                // file, not the stack trace.
                if (uILogger != null)
                {
                    uILogger.WriteError("Fehler beim Laden der config.xml");
                }

                this.SystemLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Loads the servers.
        /// </summary>
        /// <param name="xmlServersNode">The XML servers node.</param>
		private void LoadServers(XmlNode xmlServersNode)
        {
            // Assigned only here. If loading fails before this call, Sources stays null, unlike
            // Languages, which is preset.
            this.Sources = new List<Source>();

            // A missing servers node makes this throw. ReadConfig catches it, so languages and
            // interval are then not read.
            foreach (XmlNode s in xmlServersNode)
            {
                // ToLower makes "True" and "TRUE" count. Entries without autocreate, or with a
                // blank name or url, are skipped without logging.
                bool autocreate = s.SelectSingleNode("autocreate")?.InnerText.ToLower() == "true";
                string name = s.SelectSingleNode("name")?.InnerText ?? string.Empty;
                string url = s.SelectSingleNode("url")?.InnerText ?? string.Empty;

                if (autocreate && !string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(url))
                {
                    Source source = new Source(name, url, this);
                    string hash = s.SelectSingleNode("hash")?.InnerText ?? string.Empty;

                    VersionVisibility versionVisibility = this.InterpretHash(hash);
                    source.ShowPrereleases = versionVisibility.ShowPrereleases;
                    source.ShowAllVersions = versionVisibility.ShowAllVersions;

                    source.IsDefault = true;
                    source.IsBelderixSource = true;

                    if (versionVisibility.ShowPrereleases)
                    {
                        // Set once for any source with prereleases and never reset.
                        this.ShowAnyPrerelease = true;
                    }

                    this.Sources.Add(source);
                }
            }
        }

        /// <summary>
        /// Decode the source hash which encodes some default settings
        /// </summary>
        /// <param name="hash">The hash.</param>
        private VersionVisibility InterpretHash(string hash)
        {
            var hashTable = new Dictionary<string, VersionVisibility>();
            hashTable.Add("default", new VersionVisibility(false, true));
            hashTable.Add(MD5Hash("Prerelease=true&ShowAllVersions=true"), new VersionVisibility(true, true));
            hashTable.Add(MD5Hash("BelderixInternal"), new VersionVisibility(true, true));

            // Lookup is exact and case-sensitive, so a configured hash must match the 32-character
            // lowercase hex form. An empty, unknown or upper-case value falls back to "default"
            // (no prereleases, all versions shown).
            if (hashTable.TryGetValue(hash, out VersionVisibility versionVisibility))
            {
                return versionVisibility;
            }

            return hashTable["default"];
        }

        /// <summary>
        /// Calcs the MD5 hash from a string.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <returns>The hash string.</returns>
        static string MD5Hash(string input)
        {
            StringBuilder hash = new StringBuilder();
            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();

            byte[] bytes = md5Provider.ComputeHash(new UTF8Encoding().GetBytes(input));

            for (int i = 0; i < bytes.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16 MD5 bytes give a
                // 32-character string.
                hash.Append(bytes[i].ToString("x2"));
            }
            return hash.ToString();
        }

    }
}
