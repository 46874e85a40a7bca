/*
 * Sets up one shared world for all controller tests. It builds a temporary folder feed of five
 * packages: alpha 1.0.0, 1.1.0 and 2.0.0-beta, beta 1.0.0 and gamma 1.0.0, with languages de, de,
 * de, en and none, and tags Karten, gis and werkzeug. It writes config.xml with five servers and
 * the languages de and fr, then obtains the settings and NuGet controllers with a recording
 * logger. The ChocolateyInstall variable selects which empty install folder the chocolatey calls
 * see. Dispose removes the whole temporary root afterwards.
 */
using BELDERIX.IN.SoftwareManager.Common.Controller;
using NuGet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// NuGetController, SettingsController and Environment.ExitCode are process-wide, so every test
    /// that uses them runs in this one collection, one after another.
    /// </summary>
    [CollectionDefinition("Controllers")]
    public class ControllerCollection : ICollectionFixture<ControllerFixture>
    {
    }

    /// <summary>
    /// A folder feed of built packages, the config.xml beside the Common assembly, and the
    /// controllers as MainViewModel creates them.
    /// </summary>
    public class ControllerFixture : IDisposable
    {
        public ControllerFixture()
        {
            // A fresh GUID folder per fixture keeps runs from reading each other's feed or install
            // folders.
            Root = Path.Combine(Path.GetTempPath(), "SoftwareManagerTests", Guid.NewGuid().ToString("N"));
            Feed = Path.Combine(Root, "feed");
            Directory.CreateDirectory(Feed);
            string content = Path.Combine(Root, "readme.txt");
            // Every package carries this one file, because NuGet.Core refuses to save a package
            // with neither files nor dependencies.
            File.WriteAllText(content, "Inhalt");
            BuildPackage(content, "alpha", "1.0.0", "de", "Karten");
            BuildPackage(content, "alpha", "1.1.0", "de", "Karten");
            // The prerelease version is the newest alpha. Tests therefore get 1.1.0 without
            // prereleases and 2.0.0-beta with them.
            BuildPackage(content, "alpha", "2.0.0-beta", "de", "Karten");
            BuildPackage(content, "beta", "1.0.0", "en", "gis");
            BuildPackage(content, "gamma", "1.0.0", null, "werkzeug");

            // Both are lowercase hexadecimal MD5 digests of fixed strings, 32 characters each.
            // Fremd below carries the same digest as Vorab but in upper case.
            string prerelease = MD5Hash("Prerelease=true&ShowAllVersions=true");
            string internalHash = MD5Hash("BelderixInternal");
            // CodeBase is a file URI, so LocalPath turns it into a folder path. The file is
            // written before the controllers are obtained below.
            string configPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SettingsController).Assembly.CodeBase).LocalPath), "config.xml");
            // Only Standard points at the built feed. The v, i, f and a suffixes name folders that
            // are never created. The servers also differ in the casing of autocreate, in whether a
            // hash is given and in its casing.
            File.WriteAllText(configPath, $@"<config>
  <servers>
    <server><name>Standard</name><url>{Feed}</url><autocreate>true</autocreate></server>
    <server><name>Vorab</name><url>{Feed}v</url><autocreate>TRUE</autocreate><hash>{prerelease}</hash></server>
    <server><name>Intern</name><url>{Feed}i</url><autocreate>true</autocreate><hash>{internalHash}</hash></server>
    <server><name>Fremd</name><url>{Feed}f</url><autocreate>true</autocreate><hash>{prerelease.ToUpper()}</hash></server>
    <server><name>Aus</name><url>{Feed}a</url><autocreate>false</autocreate></server>
  </servers>
  <languages><language>de</language><language>fr</language></languages>
  <interval>0</interval>
</config>");

            // Called before the controllers exist, so their first chocolatey calls already go to
            // an empty folder.
            UseNewInstallFolder();
            Settings = SettingsController.GetInstance(Logger);
            Controller = NuGetController.GetInstance(Logger);
            Controller.Interval = Settings.Interval;
        }

        public string Root { get; }

        public string Feed { get; }

        public TestLogger Logger { get; } = new TestLogger();

        public SettingsController Settings { get; }

        public NuGetController Controller { get; }

        /// <summary>
        /// Points chocolatey at a new empty folder, so a test starts with no installed packages and
        /// no sources.
        /// </summary>
        public void UseNewInstallFolder()
        {
            // The stub reads ChocolateyInstall on every access to its install folder. Changing
            // this process-wide variable therefore redirects all later calls, which is why the
            // tests must not run in parallel.
            Environment.SetEnvironmentVariable("ChocolateyInstall", Path.Combine(Root, Guid.NewGuid().ToString("N")));
            // The logger is shared by both controllers, so clearing it here leaves each test only
            // its own messages.
            Logger.Clear();
        }

        public void Dispose()
        {
            // Removes the feed and every install folder under Root. config.xml lives beside the
            // assembly, not under Root, and stays.
            Directory.Delete(Root, true);
        }

        private void BuildPackage(string content, string id, string version, string language, string tag)
        {
            PackageBuilder builder = new PackageBuilder
            {
                Id = id,
                Version = SemanticVersion.Parse(version),
                Description = "Paket " + id,
                Language = language
            };
            builder.Authors.Add("BELDERIX");
            builder.Tags.Add(tag);
            builder.Files.Add(new PhysicalPackageFile { SourcePath = content, TargetPath = "tools/readme.txt" });
            // The folder feed finds packages by the id.version.nupkg name, for example
            // alpha.2.0.0-beta.nupkg.
            using (Stream stream = File.Create(Path.Combine(Feed, $"{id}.{version}.nupkg")))
            {
                builder.Save(stream);
            }
        }

        private static string MD5Hash(string input)
        {
            StringBuilder hash = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)))
            {
                // x2 gives two lowercase hex digits per byte, so the 16 digest bytes become 32
                // characters.
                hash.Append(b.ToString("x2"));
            }
            return hash.ToString();
        }
    }

    /// <summary>
    /// Keeps what the controllers write to the user feedback window.
    /// </summary>
    public class TestLogger : BELDERIX.API.Core.Logging.ILogger
    {
        public List<string> Informations { get; } = new List<string>();

        public List<string> Warnings { get; } = new List<string>();

        public List<string> Errors { get; } = new List<string>();

        public void WriteInformation(string message) => Informations.Add(message);

        public void WriteWarning(string message) => Warnings.Add(message);

        public void WriteError(string message) => Errors.Add(message);

        public void Clear()
        {
            Informations.Clear();
            Warnings.Clear();
            Errors.Clear();
        }
    }
}
