// Stand-in for chocolatey.lib, which no package registry serves: only the settings that the
// project sets and the stand-in reads.
namespace chocolatey.infrastructure.app.configuration
{
    /// <summary>
    /// The settings of one operation.
    /// </summary>
    public class ChocolateyConfiguration
    {
        /// <summary>
        /// list, install, uninstall, upgrade or source.
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// The package id of install, uninstall and upgrade.
        /// </summary>
        public string PackageNames { get; set; }

        /// <summary>
        /// The version to install; empty for the newest.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The source address; for upgrade, empty means every enabled source.
        /// </summary>
        public string Sources { get; set; }

        /// <summary>
        /// The search term of list, or the package id when <see cref="Exact"/> is set.
        /// </summary>
        public string Input { get; set; }

        public bool Prerelease { get; set; }

        /// <summary>
        /// The most packages that list returns.
        /// </summary>
        public int PageSize { get; set; } = int.MaxValue;

        public bool Exact { get; set; }

        public bool AllVersions { get; set; }

        /// <summary>
        /// Lists the installed packages instead of a source's.
        /// </summary>
        public bool LocalOnly { get; set; }

        /// <summary>
        /// add, remove or enable, with <see cref="SourceName"/> and the address in <see cref="Sources"/>.
        /// </summary>
        public string SourceCommand { get; set; }

        public string SourceName { get; set; }
    }
}
