namespace BELDERIX.IN.SoftwareManager.Common.Model
{
    /// <summary>
    /// Which versions of a source's packages are shown.
    /// </summary>
    public class VersionVisibility
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VersionVisibility"/> class.
        /// </summary>
        /// <param name="showPrereleases">if set to <c>true</c> prerelease versions are shown.</param>
        /// <param name="showAllVersions">if set to <c>true</c> all versions of a package are shown.</param>
        public VersionVisibility(bool showPrereleases, bool showAllVersions)
        {
            this.ShowPrereleases = showPrereleases;
            this.ShowAllVersions = showAllVersions;
        }

        /// <summary>
        /// Gets a value indicating whether prerelease versions are shown.
        /// </summary>
        public bool ShowPrereleases { get; private set; }

        /// <summary>
        /// Gets a value indicating whether all versions of a package are shown.
        /// </summary>
        public bool ShowAllVersions { get; private set; }
    }
}
