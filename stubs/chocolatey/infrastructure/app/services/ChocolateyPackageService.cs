// Stand-in for chocolatey.lib, which no package registry serves: lists, installs, upgrades and
// uninstalls packages through NuGet.Core and keeps the sources. Its data lives in the folder that
// the environment variable ChocolateyInstall names (else chocolatey in the common application data
// folder): the sources in config/chocolatey.config, the installed packages under lib/, each with
// the address it was installed from in lib/<id>.source.
using chocolatey.infrastructure.app.configuration;
using chocolatey.infrastructure.logging;
using chocolatey.infrastructure.results;
using NuGet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace chocolatey.infrastructure.app.services
{
    /// <summary>
    /// Does the work of the commands. A failure is logged and sets Environment.ExitCode to 1.
    /// </summary>
    internal class ChocolateyPackageService : IChocolateyConfigSettingsService, INugetService
    {
        internal ILog Log { get; set; }

        private static string InstallFolder => Environment.GetEnvironmentVariable("ChocolateyInstall") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "chocolatey");

        private static string LibFolder => Path.Combine(InstallFolder, "lib");

        private static string SourcesFile => Path.Combine(InstallFolder, "config", "chocolatey.config");

        public IEnumerable<ChocolateySource> source_list(ChocolateyConfiguration configuration)
        {
            return LoadSources().Elements("source").Select(s => new ChocolateySource
            {
                Id = (string)s.Attribute("id"),
                Value = (string)s.Attribute("value"),
                Disabled = (bool?)s.Attribute("disabled") ?? false
            }).ToList();
        }

        public ConcurrentDictionary<string, PackageResult> upgrade_noop(ChocolateyConfiguration configuration, Action<PackageResult> continueAction)
        {
            var results = new ConcurrentDictionary<string, PackageResult>(StringComparer.OrdinalIgnoreCase);
            try
            {
                List<string> sources = EnabledSources();
                foreach (IPackage installed in CreateManager(LibFolder).LocalRepository.GetPackages().ToList())
                {
                    IPackage newest = FindNewest(sources, installed.Id, configuration.Prerelease, out string source);
                    PackageResult result = new PackageResult(newest, source);
                    results[installed.Id] = result;
                    continueAction?.Invoke(result);
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            return results;
        }

        /// <summary>
        /// Lists the installed packages, or the packages of a source: those that match the search
        /// term, or every version of one id, each newest version otherwise, at most the page size.
        /// </summary>
        internal List<PackageResult> List(ChocolateyConfiguration configuration)
        {
            try
            {
                if (configuration.LocalOnly)
                {
                    return CreateManager(LibFolder).LocalRepository.GetPackages().ToList().Select(p => new PackageResult(p, InstalledFrom(p.Id))).ToList();
                }
                IPackageRepository repository = PackageRepositoryFactory.Default.CreateRepository(configuration.Sources);
                IEnumerable<IPackage> packages = configuration.Exact
                    ? repository.FindPackagesById(configuration.Input)
                    : repository.Search(configuration.Input ?? string.Empty, configuration.Prerelease);
                packages = packages.ToList().Where(p => configuration.Prerelease || p.IsReleaseVersion());
                if (!configuration.AllVersions)
                {
                    packages = packages.GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderByDescending(p => p.Version).First());
                }
                return packages.Take(configuration.PageSize).Select(p => new PackageResult(p, configuration.Sources)).ToList();
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return new List<PackageResult>();
            }
        }

        /// <summary>
        /// Runs install, uninstall, upgrade or a source command.
        /// </summary>
        internal void Run(ChocolateyConfiguration configuration)
        {
            try
            {
                string id = configuration.PackageNames;
                switch (configuration.CommandName)
                {
                    case "install":
                        Install(id, configuration.Version, configuration.Sources);
                        break;
                    case "uninstall":
                        CreateManager(LibFolder).UninstallPackage(id);
                        File.Delete(SourceFileOf(id));
                        Log?.Info($"{id} uninstalled.");
                        break;
                    case "upgrade":
                        Upgrade(id, configuration.Prerelease, configuration.Sources);
                        break;
                    case "source":
                        ChangeSources(configuration.SourceCommand, configuration.SourceName, configuration.Sources);
                        break;
                    default:
                        Fail($"Unknown command {configuration.CommandName}.");
                        break;
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        private void Install(string id, string version, string source)
        {
            IPackage package = string.IsNullOrEmpty(version)
                ? FindNewest(new List<string> { source }, id, false, out _)
                : PackageRepositoryFactory.Default.CreateRepository(source).FindPackage(id, SemanticVersion.Parse(version), true, true);
            if (package == null)
            {
                Fail($"{id} {version} was not found in {source}.");
                return;
            }
            PackageManager manager = CreateManager(source);
            if (manager.LocalRepository.Exists(id))
            {
                manager.UpdatePackage(package, true, true);
            }
            else
            {
                // Only unpacks the package into lib/. Real chocolatey also runs the install script
                // a package carries, which this stub never does.
                manager.InstallPackage(package, false, true);
            }
            File.WriteAllText(SourceFileOf(id), source);
            Log?.Info($"{id} {package.Version} installed.");
        }

        private void Upgrade(string id, bool prerelease, string source)
        {
            IPackage installed = CreateManager(LibFolder).LocalRepository.FindPackage(id);
            if (installed == null)
            {
                Fail($"{id} is not installed.");
                return;
            }
            List<string> sources = string.IsNullOrEmpty(source) ? EnabledSources() : new List<string> { source };
            IPackage newest = FindNewest(sources, id, prerelease, out string from);
            if (newest == null || newest.Version <= installed.Version)
            {
                Log?.Info($"{id} {installed.Version} is the newest version available.");
                return;
            }
            CreateManager(from).UpdatePackage(newest, true, prerelease);
            File.WriteAllText(SourceFileOf(id), from);
            Log?.Info($"{id} upgraded to {newest.Version}.");
        }

        private void ChangeSources(string command, string name, string address)
        {
            XElement sources = LoadSources();
            XElement source = sources.Elements("source").FirstOrDefault(s => (string)s.Attribute("id") == name);
            switch (command)
            {
                case "add":
                    source?.Remove();
                    sources.Add(new XElement("source", new XAttribute("id", name), new XAttribute("value", address), new XAttribute("disabled", false)));
                    break;
                case "remove" when source != null:
                    source.Remove();
                    break;
                case "enable" when source != null:
                    source.SetAttributeValue("disabled", false);
                    break;
                default:
                    Fail($"Source {command} {name} failed: unknown source or command.");
                    return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SourcesFile));
            sources.Document.Save(SourcesFile);
            Log?.Info($"Source {name} {command} done.");
        }

        /// <summary>
        /// The sources element of config/chocolatey.config; the rest of the file stays as it is.
        /// </summary>
        private static XElement LoadSources()
        {
            // Without a config file the stub starts with no sources at all. Real chocolatey starts
            // from a default configuration that already holds its community source.
            XDocument document = File.Exists(SourcesFile) ? XDocument.Load(SourcesFile) : new XDocument(new XElement("chocolatey"));
            if (document.Root.Element("sources") == null)
            {
                document.Root.Add(new XElement("sources"));
            }
            return document.Root.Element("sources");
        }

        /// <summary>
        /// Finds the newest version of <paramref name="id"/> in the <paramref name="sources"/>, and
        /// the address of the source that holds it; null where none does.
        /// </summary>
        private static IPackage FindNewest(List<string> sources, string id, bool prerelease, out string from)
        {
            IPackage newest = null;
            from = null;
            foreach (string source in sources)
            {
                IPackage package = PackageRepositoryFactory.Default.CreateRepository(source).FindPackagesById(id)
                    .ToList().Where(p => prerelease || p.IsReleaseVersion()).OrderByDescending(p => p.Version).FirstOrDefault();
                if (package != null && (newest == null || package.Version > newest.Version))
                {
                    newest = package;
                    from = source;
                }
            }
            return newest;
        }

        private List<string> EnabledSources()
        {
            return source_list(null).Where(s => !s.Disabled).Select(s => s.Value).ToList();
        }

        /// <summary>
        /// A package manager that installs from <paramref name="source"/> into lib/.
        /// </summary>
        private static PackageManager CreateManager(string source)
        {
            return new PackageManager(PackageRepositoryFactory.Default.CreateRepository(source), new DefaultPackagePathResolver(LibFolder, false), new PhysicalFileSystem(LibFolder));
        }

        private static string SourceFileOf(string id)
        {
            return Path.Combine(LibFolder, id + ".source");
        }

        private static string InstalledFrom(string id)
        {
            return File.Exists(SourceFileOf(id)) ? File.ReadAllText(SourceFileOf(id)) : null;
        }

        private void Fail(string message)
        {
            Log?.Error(message);
            Environment.ExitCode = 1;
        }
    }
}
