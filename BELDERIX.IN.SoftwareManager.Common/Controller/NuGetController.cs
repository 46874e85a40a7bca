using chocolatey;
using chocolatey.infrastructure.app.configuration;
using chocolatey.infrastructure.app.services;
using chocolatey.infrastructure.logging;
using chocolatey.infrastructure.results;
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common.Extensions;
using BELDERIX.IN.SoftwareManager.Common.Logging.Helpers;
using BELDERIX.IN.SoftwareManager.Common.Properties;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BELDERIX.IN.SoftwareManager.Common.Controller
{
    /// <summary>
    /// A process-wide single instance that wraps one shared choco object. Every choco call is
    /// serialised through chocoLock because choco holds one mutable configuration.
    /// </summary>
    public sealed class NuGetController
    {
        /// <summary>
        /// The singleton instance of <see cref="NuGetController"/>.
        /// </summary>
        private static NuGetController instance = null;

        /// <summary>
        /// A lock that ensures only one <see cref="Task"/> is using chocolateys ILogger at a time.
        /// </summary>
        private static SemaphoreSlim chocoLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The lock that makes sure there is only a single <see cref="NuGetController"/> instance.
        /// </summary>
        private static readonly object singletonLock = new object();

        /// <summary>
        /// The <see cref="ILogger"/> to raise log events to and display them with in the UI.
        /// </summary>
        private static ILogger uILogger;

        /// <summary>
        /// The log4net logger to write to the system log.
        /// </summary>
        private static log4net.ILog systemLogger;

        /// <summary>
        /// The <see cref="GetChocolatey"/> instance to use.
        /// </summary>
        private GetChocolatey choco;

        /// <summary>
        /// The <see cref="IChocolateyConfigSettingsService"/> instance to use.
        /// </summary>
        private IChocolateyConfigSettingsService configSettingsService;

        /// <summary>
        /// The milliseconds that chocoLock stays held after each choco call.
        /// </summary>
        public int Interval { private get; set; } = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetController"/> class.
        /// </summary>
        private NuGetController()
        {
            // Chocolatey's logging is routed into log4net through Log4NetLog after the log
            // configuration is applied, so choco output reaches the same system log.
            systemLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            choco = Lets.GetChocolatey();
            LogHelper.ConfigureLogger();
            Log4NetLog chocoLogger = new Log4NetLog();
            chocoLogger.InitializeFor(MethodBase.GetCurrentMethod().DeclaringType.ToString());
            this.choco.SetCustomLogging(chocoLogger);
            // The settings service comes from choco's own container, so source listing uses the
            // same configuration as the rest of the calls.
            configSettingsService = choco.Container().GetInstance<IChocolateyConfigSettingsService>();
        }

        /// <summary>
        /// Gets the singleton instance of the <see cref="NuGetController"/> class and sets the UI logger to use.
        /// </summary>
        public static NuGetController GetInstance(ILogger uILogger)
        {
            // The lock only guards creating the instance. The UI logger is swapped afterwards
            // without the lock, and because it is static, the last caller's logger receives
            // messages from every operation in progress.
            lock (singletonLock)
            {
                if (instance == null)
                {
                    instance = new NuGetController();
                }
            }
            NuGetController.uILogger = uILogger;
            return instance;
        }

        /// <summary>
        /// Gets the currently installed packages from the <see cref="Package"/> source in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        public async Task<List<Package>> GetInstalledPackagesAsync()
            => await Task.Run(() => { return GetInstalledPackages(); }).ConfigureAwait(false);

        /// <summary>
        /// Gets the currently installed packages from the <see cref="Package"/> source with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        private async Task<List<Package>> GetInstalledPackages()
        {
            List<Package> packageList = new List<Package>();

            // make the chocolatey call
            List<PackageResult> packages;
            try
            {
                // The lock covers configuring choco, the whole list call and reading the exit
                // code, because choco keeps a single shared configuration that the next Set would
                // overwrite and the exit code is process-wide. The extension's Interval argument
                // is the delay applied around release.
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetListGetInstalledPackagesConfigAction());
                    packages = (await choco.ListAsync<PackageResult>().ConfigureAwait(false)).ToList();
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(Resources.UnableToLoadInstalledPackageList);
                        uILogger.WriteError(Resources.UnableToLoadInstalledPackageList);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(Resources.UnableToLoadInstalledPackageList);
                return null;
            }

            // foreach package result transform it to a package class
            foreach (PackageResult packageResult in packages)
            {
                packageList.Add(new Package(packageResult, uILogger, true));
            }
            return packageList;
        }

        /// <summary>
        /// Gets the server packages that fit the specified filter criteria in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="source">The selected data source.</param>
        /// <param name="numberOfPackages">The maximum number of packages that will be returned.</param>
        /// <param name="languages">The choosen languages.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prerelase package versions.</param>
        public async Task<List<Package>> GetPackagesAsync(string source, int numberOfPackages, List<string> languages, bool includePrerelease) => await Task.Run(() => { return GetPackages(source, numberOfPackages, languages, includePrerelease); }).ConfigureAwait(false);

        /// <summary>
        /// Gets the server packages that fit the specified filter criteria with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="source">The selected data source.</param>
        /// <param name="numberOfPackages">The maximum number of packages that will be returned.</param>
        /// <param name="languages">The choosen languages.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prerelase package versions.</param>
        private async Task<List<Package>> GetPackages(string source, int numberOfPackages, List<string> languages, bool includePrerelease)
        {
            List<Package> packageList = await GetServerPackages(source, numberOfPackages, languages, includePrerelease).ConfigureAwait(false);
            if (packageList == null)
            {
                return null;
            }
            return await GetInstalledPackagesVersion(packageList).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the installed version onto each matching server package, matched by id, and
        /// returns the same list instance.
        /// </summary>
        private async Task<List<Package>> GetInstalledPackagesVersion(List<Package> packageList)
        {
            // fill installedVersion
            List<Package> installedPackages = await GetInstalledPackagesAsync().ConfigureAwait(false);
            // Ids are used as keys, so a package id that appears twice in the installed list makes
            // Add throw. If the installed list fails to load, packages keep no installed version
            // and the result is still returned.
            var installedPackagesDict = new Dictionary<string, Package>();
            if (installedPackages != null)
            {
                foreach (Package package in installedPackages)
                {
                    installedPackagesDict.Add(package.Id, package);
                }
            }
            for (int i = 0; i < packageList.Count; i++)
            {
                Package package = packageList[i];
                if (installedPackagesDict.ContainsKey(package.Id))
                {
                    Package installedPackage = installedPackagesDict[package.Id];
                    package.InstalledVersion = installedPackage.InstalledVersion;
                }
            }
            return packageList;
        }

        /// <summary>
        /// Returns null on any failure so callers can tell an error apart from an empty result.
        /// </summary>
        private async Task<List<Package>> GetServerPackages(string sources, int numberOfPackages, List<string> languages, bool includePrerelease)
        {
            List<Package> packageList = new List<Package>();

            // make the chocolatey call
            List<PackageResult> packages;
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetListGetServerPackageConfigAction(sources, includePrerelease, numberOfPackages));
                    packages = (await choco.ListAsync<PackageResult>().ConfigureAwait(false)).ToList();
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToLoadPackageList, sources));
                        uILogger.WriteError(string.Format(Resources.UnableToLoadPackageList, sources));
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToLoadPackageList, sources));
                return null;
            }

            // foreach package result transform it to a package class
            if (packages != null)
            {
                foreach (PackageResult package in packages)
                {
                    // Languages are compared in upper case, so the entries in languages must
                    // already be upper case to match. Packages without a language always pass the
                    // filter.
                    string packageLanguage = package.Package?.Language?.ToUpper() ?? string.Empty;
                    // An empty or null languages list means no filtering, so every package is
                    // kept.
                    if (languages == null || languages.Count == 0 || string.IsNullOrEmpty(packageLanguage) || languages.Contains(packageLanguage))
                    {
                        packageList.Add(new Package(package, uILogger, false));
                    }
                }
            }
            return packageList;
        }

        /// <summary>
        /// Gets the latest versions of installed packages in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        /// <param name="timeoutMs">The function timeout in milliseconds.</param>
        /// <returns></returns>
        public async Task<List<Package>> GetLatestVersionOfInstalledPackagesAsync(bool includePrerelease, int timeoutMs = 100000) => await Task.Run(() => { return GetLatestVersionOfInstalledPackages(includePrerelease, timeoutMs); }).ConfigureAwait(false);

        /// <summary>
        /// Gets the latest versions of installed packages with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        /// <param name="timeoutMs">The function timeout in milliseconds.</param>
        private async Task<List<Package>> GetLatestVersionOfInstalledPackages(bool includePrerelease, int timeoutMs = 100000)
        {
            List<Package> packageList = new List<Package>();

            // make the chocolatey call
            ConcurrentDictionary<string, PackageResult> packages;
            try
            {
                // For example, with the default 100000 this cancels after 100 seconds. The source,
                // and with it its timer, is disposed when the try block ends.
                using var cancellationToken = new CancellationTokenSource();
                // The timer starts before the lock is awaited, so time spent waiting for the lock
                // counts against timeoutMs. A cancel before Task.Run starts ends in
                // OperationCanceledException.
                cancellationToken.CancelAfter(timeoutMs);
                // Here the lock covers reading the configuration, resolving the service, the whole
                // run and reading the exit code, so the config passed to upgrade_noop is the one
                // just set and the exit code belongs to this run.
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetOutdatedConfigAction(includePrerelease));
                    var config = choco.GetConfiguration();
                    var nugetService = choco.Container().GetInstance<INugetService>();

                    // upgrade_noop runs on its own task. The token only stops the task if it has
                    // not started yet, and the await never gives up after it starts, so a
                    // hanging call can still block past timeoutMs.
                    packages = await Task.Run(() => { return nugetService.upgrade_noop(config, null); }, cancellationToken.Token).ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(Resources.UnableToReadPackageServerVersions);
                        uILogger.WriteError(Resources.UnableToReadPackageServerVersions);
                        return null;
                    }
                }

                if (packages == null)
                {
                    systemLogger.Warn(Resources.UnableToReadPackageServerVersions);
                    uILogger.WriteWarning(Resources.UnableToReadPackageServerVersions);
                    return null;
                }
            }
            catch (OperationCanceledException e)
            {
                systemLogger.Warn(e.Message);
                uILogger.WriteWarning(Resources.UnableToReadPackageServerVersions);
                return null;
            }
            catch (Exception e)
            {
                systemLogger.Warn(e.Message);
                uILogger.WriteWarning(Resources.UnableToReadPackageServerVersions);
                return null;
            }

            // foreach package result transform it to a package class
            foreach (PackageResult packageResult in packages.Values)
            {
                if (packageResult.Package != null)
                {
                    packageList.Add(new Package(packageResult, uILogger, false));
                }
            }
            return packageList;
        }

        /// <summary>
        /// Gets the server available versions of the specified installed package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be updated.</param>
        /// <param name="source">The selected data source.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        public async Task<List<Package>> GetServerPackageVersionsAsync(string packageId, bool includePrerelease, string source = null) => await Task.Run(() => { return GetServerPackageVersions(packageId, includePrerelease, source); }).ConfigureAwait(false);

        /// <summary>
        /// Gets the server available versions of the specified installed package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be updated.</param>
        /// <param name="source">The selected data source.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        private async Task<List<Package>> GetServerPackageVersions(string packageId, bool includePrerelease, string source = null)
        {
            List<Package> packageList = new List<Package>();

            // make the chocolatey call
            List<PackageResult> packages;
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetListGetServerPackageVersionsConfigAction(packageId, source, includePrerelease));
                    packages = (await choco.ListAsync<PackageResult>().ConfigureAwait(false)).ToList();
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToReadPackageVersions, packageId));
                        uILogger.WriteError(string.Format(Resources.UnableToReadPackageVersions, packageId));
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToReadPackageVersions, packageId));
                return null;
            }

            // foreach package result transform it to a package class
            if (packages != null)
            {
                foreach (PackageResult package in packages)
                {
                    packageList.Add(new Package(package, uILogger, false));
                }
            }
            return packageList;
        }

        /// <summary>
        /// Searches in server packages that fit the specified parameters in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="query">The query with which all information should be searched for.</param>
        /// <param name="source">The selected data source.</param>
        /// <param name="numberOfPackages">The maximum number of packages that will be returned.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prerelase package versions.</param>
        public async Task<List<Package>> SearchPackagesAsync(string query, string source, int numberOfPackages, bool includePrerelease) => await Task.Run(() => { return SearchPackages(query, source, numberOfPackages, includePrerelease); }).ConfigureAwait(false);

        /// <summary>
        /// Searches in server packages that fit the specified parameters with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="query">The query with which all information should be searched for.</param>
        /// <param name="source">The selected data source.</param>
        /// <param name="numberOfPackages">The maximum number of packages that will be returned.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prerelase package versions.</param>
        private async Task<List<Package>> SearchPackages(string query, string source, int numberOfPackages, bool includePrerelease)
        {
            List<Package> packageList = await SearchServerPackages(query, source, numberOfPackages, includePrerelease).ConfigureAwait(false);
            if (packageList == null)
            {
                return null;
            }
            return await GetInstalledPackagesVersion(packageList).ConfigureAwait(false);
        }

        private async Task<List<Package>> SearchServerPackages(string query, string source, int numberOfPackages, bool includePrerelease)
        {
            List<Package> packageList = new List<Package>();

            // make the chocolatey call
            List<PackageResult> packages = null;
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetListSearchServerPackagesConfigAction(query, source, includePrerelease, numberOfPackages));
                    packages = (await choco.ListAsync<PackageResult>().ConfigureAwait(false)).ToList();
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToLoadPackageList, source));
                        uILogger.WriteError(string.Format(Resources.UnableToLoadPackageList, source));
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToLoadPackageList, source));
                return null;
            }

            // foreach package result transform it to a package class
            if (packages != null)
            {
                foreach (PackageResult package in packages)
                {
                    packageList.Add(new Package(package, uILogger, false));
                }
            }
            return packageList;
        }

        /// <summary>
        /// Installs the specified package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be installed.</param>
        /// <param name="version">The specific version of the package to install, including a Pre-Release version.</param>
        /// <param name="source">The selected data source.</param>
        public async Task<bool> InstallPackageAsync(string packageId, string version, string source) => await Task.Run(() => { return InstallPackage(packageId, version, source); }).ConfigureAwait(false);

        /// <summary>
        /// Installs the specified package with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be installed.</param>
        /// <param name="version">The specific version of the package to install, including a Pre-Release version.</param>
        /// <param name="source">The selected data source.</param>
        private async Task<bool> InstallPackage(string packageId, string version, string source)
        {
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetInstallConfigAction(packageId, version, source));
                    // The lock is held until the whole run finishes, because install changes
                    // machine state and the exit code belongs to this run.
                    await choco.RunAsync().ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnabletoInstallPackage, packageId, version));
                        uILogger.WriteError(string.Format(Resources.UnabletoInstallPackage, packageId, version));
                        return false;
                    }
                    else
                    {
                        systemLogger.Info(string.Format(Resources.InstalledPackage, packageId, version));
                        uILogger.WriteInformation(string.Format(Resources.InstalledPackage, packageId, version));
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnabletoInstallPackage, packageId, version));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uninstalls the speciefied package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be uninstalled.</param>
        public async Task<bool> UninstallPackageAsync(string packageId) => await Task.Run(() => { return UninstallPackage(packageId); }).ConfigureAwait(false);

        /// <summary>
        /// Uninstalls the speciefied package with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be uninstalled.</param>
        private async Task<bool> UninstallPackage(string packageId)
        {
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetUninstallConfigAction(packageId));
                    await choco.RunAsync().ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToUninstallPackage, packageId));
                        uILogger.WriteError(string.Format(Resources.UnableToUninstallPackage, packageId));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToUninstallPackage, packageId));
                return false;
            }
            systemLogger.Info(string.Format(Resources.UninstalledPackage, packageId));
            uILogger.WriteInformation(string.Format(Resources.UninstalledPackage, packageId));
            return true;
        }

        /// <summary>
        /// Updates the speciefied package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be updated.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        /// <param name="sources">The selected data source.</param>
        public async Task<bool> UpdatePackageAsync(string packageId, bool includePrerelease, string sources = null) => await Task.Run(() => { return UpdatePackage(packageId, includePrerelease, sources); }).ConfigureAwait(false);

        /// <summary>
        /// Updates the speciefied package in an async manner with exceptions handled by adding messages to the user feedback windows with log entries.
        /// </summary>
        /// <param name="packageId">The id of the package to be updated.</param>
        /// <param name="includePrerelease">if set to <c>true</c> the retrieved package list also includes prelease package versions.</param>
        /// <param name="sources">The selected data source.</param>
        private async Task<bool> UpdatePackage(string packageId, bool includePrerelease, string sources = null)
        {
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetUpgradeConfigAction(packageId, includePrerelease, sources));
                    await choco.RunAsync().ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToUpdatePackage, packageId));
                        uILogger.WriteError(string.Format(Resources.UnableToUpdatePackage, packageId));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToUpdatePackage, packageId));
                return false;
            }
            systemLogger.Info(string.Format(Resources.UpdatedPackage, packageId));
            uILogger.WriteInformation(string.Format(Resources.UpdatedPackage, packageId));
            return true;
        }

        /// <summary>
        /// Returns a list of all configured sources.
        /// </summary>
        public List<Source> GetSources(SettingsController configuration)
        {
            List<Source> sourcesList = new List<Source>();

            // make the chocolatey call
            var sources = GetChocolateySources();

            // foreach source transform it to a source class
            if (sources != null)
            {
                foreach (ChocolateySource source in sources)
                {
                    sourcesList.Add(new Source(source, configuration));
                }
            }
            return sourcesList;
        }

        /// <summary>
        /// Returns a list of all configured choco sources.
        /// </summary>
        private List<ChocolateySource> GetChocolateySources()
        {
            // This reads choco's current configuration without taking chocoLock, so it can see a
            // configuration that another operation has just set.
            return configSettingsService.source_list(choco.GetConfiguration()).ToList();
        }

        /// <summary>
        /// Adds a source with the specified properties in an async manner.
        /// </summary>
        public async Task<bool> AddSourceAsync(string name, string adress) => await Task.Run(() => { return AddSource(name, adress); }).ConfigureAwait(false);

        private async Task<bool> AddSource(string name, string adress)
        {
            // The lock is held across both the add and the enable, so no other call can change
            // choco's configuration in between.
            using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
            {
                try
                {
                    // configure the add made
                    choco.Set(NuGetConfigController.GetSourceAddConfigAction(name, adress));
                    await choco.RunAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    systemLogger.Error(e.Message);
                    uILogger.WriteError(string.Format(Resources.UnableToAddSource, name));
                    return false;
                }
                // if exitcode is not zero, there has been an error
                if (Environment.ExitCode != 0)
                {
                    Environment.ExitCode = 0;
                    systemLogger.Error(string.Format(Resources.UnableToAddSource, name));
                    uILogger.WriteError(string.Format(Resources.UnableToAddSource, name));
                    return false;
                }

                // Enabling only runs after a successful add. A failure here returns false even
                // though the source has already been added.
                try
                {
                    // configure the enable made
                    choco.Set(NuGetConfigController.GetSourceEnableConfigAction(name));
                    await choco.RunAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    systemLogger.Warn(e.Message);
                    uILogger.WriteWarning(string.Format(Resources.UnableToActivateSource, name));
                    return false;
                }

                // if exitcode is not zero, there has been an error
                if (Environment.ExitCode != 0)
                {
                    Environment.ExitCode = 0;
                    systemLogger.Error(string.Format(Resources.UnableToActivateSource, name));
                    uILogger.WriteError(string.Format(Resources.UnableToActivateSource, name));
                    return false;
                }
            }
            systemLogger.Info(string.Format(Resources.AddedSource, name));
            uILogger.WriteInformation(string.Format(Resources.AddedSource, name));
            return true;
        }

        /// <summary>
        /// Updates a source with the specified properties in an async manner.
        /// </summary>
        public async Task<bool> UpdateSourceAsync(string idOld, string idNew, string adressNew) => await Task.Run(() => { return UpdateSource(idOld, idNew, adressNew); }).ConfigureAwait(false);

        /// <summary>
        /// Not atomic: if the add fails after the remove succeeded, the old source stays removed.
        /// </summary>
        private async Task<bool> UpdateSource(string idOld, string idNew, string adressNew)
        {
            // remove old source
            if (await RemoveSourceAsync(idOld).ConfigureAwait(false) == false)
            {
                return false;
            }

            // add new source
            if (await AddSourceAsync(idNew, adressNew).ConfigureAwait(false) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes a source with the specified name in an async manner.
        /// </summary>
        public async Task<bool> RemoveSourceAsync(string name) => await Task.Run(() => { return RemoveSource(name); }).ConfigureAwait(false);

        private async Task<bool> RemoveSource(string name)
        {
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the remove made
                    choco.Set(NuGetConfigController.GetSourceRemoveConfigAction(name));
                    await choco.RunAsync().ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        systemLogger.Error(string.Format(Resources.UnableToRemoveSource, name));
                        uILogger.WriteError(string.Format(Resources.UnableToRemoveSource, name));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                systemLogger.Error(e.Message);
                uILogger.WriteError(string.Format(Resources.UnableToRemoveSource, name));
                return false;
            }
            systemLogger.Info(string.Format(Resources.RemovedSource, name));
            uILogger.WriteInformation(string.Format(Resources.RemovedSource, name));
            return true;
        }

        /// <summary>
        /// Returns if connection to specified source is opened or not in an async manner without any logging.
        /// </summary>
        public async Task<bool> TestConnectionAsync(string source) => await Task.Run(() => { return TestConnection(source); }).ConfigureAwait(false);

        private async Task<bool> TestConnection(string source)
        {
            ICollection<PackageResult> packages = null;
            try
            {
                using (await chocoLock.WaitAsyncWithDelayReleaseOnDispose(Interval).ConfigureAwait(false))
                {
                    // configure the get made
                    choco.Set(NuGetConfigController.GetListTestConnectionConfigAction(source));
                    packages = await choco.ListAsync<PackageResult>().ConfigureAwait(false);
                    // if exitcode is not zero, there has been an error
                    if (Environment.ExitCode != 0)
                    {
                        Environment.ExitCode = 0;
                        return false;
                    }
                }
                if (packages == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            // The test-connection configuration is expected to return exactly one package when the
            // feed responds. Zero or several results count as not connected.
            return packages.Count == 1;
        }
    }
}
