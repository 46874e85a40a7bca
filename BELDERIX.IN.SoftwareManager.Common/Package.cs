using BELDERIX.API.Core.Logging;
using chocolatey.infrastructure.results;
using System;
using System.ComponentModel;
using System.Linq;

namespace BELDERIX.IN.SoftwareManager.Common
{
    /// <summary>
    /// A package of a source or an installed package, as the views show it.
    /// </summary>
    public class Package : INotifyPropertyChanged
    {
        private readonly NuGet.IPackage package;
        private string version;
        private string installedVersion;
        private bool isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="Package"/> class.
        /// </summary>
        /// <param name="packageResult">The chocolatey package result.</param>
        /// <param name="uILogger">The logger of the user feedback window.</param>
        /// <param name="isInstalled">if set to <c>true</c> the package's version is the installed version.</param>
        public Package(PackageResult packageResult, ILogger uILogger, bool isInstalled)
        {
            this.package = packageResult.Package;
            this.Source = packageResult.Source;
            if (isInstalled)
            {
                this.installedVersion = this.package.Version.ToString();
            }
            else
            {
                this.version = this.package.Version.ToString();
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id => this.package.Id;

        /// <summary>
        /// Gets the title, or the id where the package has no title.
        /// </summary>
        public string Title => string.IsNullOrEmpty(this.package.Title) ? this.package.Id : this.package.Title;

        /// <summary>
        /// Gets or sets the version of the source; for an installed package the newest version found.
        /// </summary>
        public string Version
        {
            get => this.version;
            set
            {
                this.version = value;
                this.OnVersionsChanged(nameof(this.Version));
            }
        }

        /// <summary>
        /// Gets or sets the installed version; null when the package is not installed.
        /// </summary>
        public string InstalledVersion
        {
            get => this.installedVersion;
            set
            {
                this.installedVersion = value;
                this.OnVersionsChanged(nameof(this.InstalledVersion));
            }
        }

        public bool IsInstalled => !string.IsNullOrEmpty(this.InstalledVersion);

        /// <summary>
        /// Gets the state the footer of the boxes view shows: "0" for an installed package, "1" for one that is not.
        /// </summary>
        public string FooterStatus => this.IsInstalled ? "0" : "1";

        /// <summary>
        /// Gets a value indicating whether the package is installed and <see cref="Version"/> is
        /// newer than <see cref="InstalledVersion"/>: the numbers before the first '-' are compared,
        /// and with the same numbers a release is newer than a prerelease.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                if (!this.IsInstalled || string.IsNullOrEmpty(this.Version)
                    || !System.Version.TryParse(this.Version.Split('-')[0], out Version latest)
                    || !System.Version.TryParse(this.InstalledVersion.Split('-')[0], out Version installed))
                {
                    return false;
                }
                return latest > installed || (latest == installed && !this.Version.Contains("-") && this.InstalledVersion.Contains("-"));
            }
        }

        /// <summary>
        /// Gets the address of the source the package was listed or installed from.
        /// </summary>
        public string Source { get; private set; }

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
            }
        }

        /// <summary>
        /// Gets the text the search box filters on: id, title, authors, description and tags, and
        /// "outdated" while an update is available.
        /// </summary>
        public string Filter => string.Join(" ", this.Id, this.Title, this.Authors, this.Description, this.package.Tags, this.UpdateAvailable ? "outdated" : string.Empty);

        public string Authors => string.Join(", ", this.package.Authors ?? Enumerable.Empty<string>());

        public string Description => this.package.Description;

        public string IconPath => this.package.IconUrl?.AbsoluteUri;

        public int DownloadCount => this.package.DownloadCount;

        public Uri ProjectUrl => this.package.ProjectUrl;

        public Uri LicenseUrl => this.package.LicenseUrl;

        public string ReleaseNotes => this.package.ReleaseNotes;

        private void OnVersionsChanged(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
            this.OnPropertyChanged(nameof(this.IsInstalled));
            this.OnPropertyChanged(nameof(this.FooterStatus));
            this.OnPropertyChanged(nameof(this.UpdateAvailable));
            this.OnPropertyChanged(nameof(this.Filter));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
