using chocolatey.infrastructure.app.configuration;
using System;

namespace BELDERIX.IN.SoftwareManager.Common.Controller
{
    /// <summary>
    /// Builds the actions that configure choco for each call of the <see cref="NuGetController"/>.
    /// </summary>
    public static class NuGetConfigController
    {
        /// <summary>
        /// Lists the installed packages.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetListGetInstalledPackagesConfigAction()
        {
            return config =>
            {
                config.CommandName = "list";
                config.LocalOnly = true;
            };
        }

        /// <summary>
        /// Lists the newest version of each package of the source, at most <paramref name="numberOfPackages"/>.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetListGetServerPackageConfigAction(string source, bool includePrerelease, int numberOfPackages)
        {
            return GetListSearchServerPackagesConfigAction(null, source, includePrerelease, numberOfPackages);
        }

        /// <summary>
        /// Lists the newest version of each package of the source that matches the query, at most <paramref name="numberOfPackages"/>.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetListSearchServerPackagesConfigAction(string query, string source, bool includePrerelease, int numberOfPackages)
        {
            return config =>
            {
                config.CommandName = "list";
                config.Input = query;
                config.Sources = source;
                config.Prerelease = includePrerelease;
                config.PageSize = numberOfPackages;
            };
        }

        /// <summary>
        /// Lists every version of the package in the source.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetListGetServerPackageVersionsConfigAction(string packageId, string source, bool includePrerelease)
        {
            return config =>
            {
                config.CommandName = "list";
                config.Input = packageId;
                config.Sources = source;
                config.Prerelease = includePrerelease;
                config.Exact = true;
                config.AllVersions = true;
            };
        }

        /// <summary>
        /// Lists at most one package of the source, prereleases included.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetListTestConnectionConfigAction(string source)
        {
            return GetListSearchServerPackagesConfigAction(null, source, true, 1);
        }

        /// <summary>
        /// Sets up the no-op upgrade of all installed packages.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetOutdatedConfigAction(bool includePrerelease)
        {
            return GetUpgradeConfigAction("all", includePrerelease, null);
        }

        /// <summary>
        /// Installs the version of the package from the source; the newest where the version is empty.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetInstallConfigAction(string packageId, string version, string source)
        {
            return config =>
            {
                config.CommandName = "install";
                config.PackageNames = packageId;
                config.Version = version;
                config.Sources = source;
            };
        }

        public static Action<ChocolateyConfiguration> GetUninstallConfigAction(string packageId)
        {
            return config =>
            {
                config.CommandName = "uninstall";
                config.PackageNames = packageId;
            };
        }

        /// <summary>
        /// Upgrades the package from the sources; from every enabled source where they are null.
        /// </summary>
        public static Action<ChocolateyConfiguration> GetUpgradeConfigAction(string packageId, bool includePrerelease, string sources)
        {
            return config =>
            {
                config.CommandName = "upgrade";
                config.PackageNames = packageId;
                config.Prerelease = includePrerelease;
                config.Sources = sources;
            };
        }

        public static Action<ChocolateyConfiguration> GetSourceAddConfigAction(string name, string adress)
        {
            return GetSourceConfigAction("add", name, adress);
        }

        public static Action<ChocolateyConfiguration> GetSourceEnableConfigAction(string name)
        {
            return GetSourceConfigAction("enable", name, null);
        }

        public static Action<ChocolateyConfiguration> GetSourceRemoveConfigAction(string name)
        {
            return GetSourceConfigAction("remove", name, null);
        }

        private static Action<ChocolateyConfiguration> GetSourceConfigAction(string sourceCommand, string name, string adress)
        {
            return config =>
            {
                config.CommandName = "source";
                config.SourceCommand = sourceCommand;
                config.SourceName = name;
                config.Sources = adress;
            };
        }
    }
}
