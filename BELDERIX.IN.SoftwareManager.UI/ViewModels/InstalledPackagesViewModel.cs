/*
 * Shows the installed packages and keeps counts of how many are installed and how many have a
 * newer version. Under the load lock, ResetAndLoadPackages first rebuilds the list from
 * GetInstalledPackagesAsync. It then looks up the latest server versions, writing each into the
 * package's Version before UpdateAvailable is counted. The SourcesViewModel passed in decides,
 * overall and per package source, whether prerelease versions count as latest. Only updating is
 * supported here: version lists and installs throw, and online search does nothing.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Extensions;
using BELDERIX.IN.SoftwareManager.UI.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using UI = BELDERIX.IN.SoftwareManager.UI;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public sealed class InstalledPackagesViewModel : PackagesViewModelBase
    {
        /// <summary>
        /// Read while versions load and during updates, to decide whether prereleases apply overall
        /// and for a package's source.
        /// </summary>
        private readonly SourcesViewModel sourcesViewModel;

        /// <summary>
        /// Number of installed packages from the last successful load; it keeps its old value when
        /// the fetch returns null.
        /// </summary>
        private int installedCounter;
        public int InstalledCounter
        {
            get => installedCounter;
            private set
            {
                installedCounter = value;
                OnPropertyChanged("InstalledCounter");
            }
        }

        /// <summary>
        /// Count of packages whose UpdateAvailable is true once the latest versions are written;
        /// set back to 0 at the start of each version load.
        /// </summary>
        private int outdatedCounter;
        public int OutdatedCounter
        {
            get => outdatedCounter;
            private set
            {
                outdatedCounter = value;
                OnPropertyChanged("OutdatedCounter");
            }
        }

        public override string UpdateAllSelectedButtonText => $"Aktualisieren ({SelectedPackagesCount})";
        public override string UninstallAllSelectedButtonText => $"Deinstallieren ({SelectedPackagesCount})";

        public InstalledPackagesViewModel(SourcesViewModel sourcesViewModel, UIStatus uIStatus, ILogger uILogger) : base(uIStatus, uILogger)
        {
            this.sourcesViewModel = sourcesViewModel;
            ShowUpdateAllSelectedButton = true;
            ShowUninstallAllSelectedButton = true;
            Caption = UI.Properties.Resources.UI_IPV_Name;
        }

        public override async Task ResetAndLoadPackages()
        {
            using (await loadLock.WaitAsyncReleaseOnDispose())
            {
                // The Busy check comes after the lock is taken, so an overlapping request returns
                // without touching the list.
                if (UIStatus.Busy) return;
                await LoadInstalledPackages();
                // The same clear-and-restore of Search used by AvailablePackagesViewModel, so the
                // setter sees a change and acts on the new view.
                string tmpSearch = Search;
                Search = string.Empty;
                Search = tmpSearch;
                // Runs after the list is built because it writes into that list's Package objects;
                // its bool result is not used here.
                await LoadInstalledVersions();
            }
        }

        private async Task LoadInstalledPackages()
        {
            using (UIStatus.UseSetActivity(UI.Properties.Resources.StatusLoadingInstalledPackages))
            {
                // Set to null rather than cleared, so after a failed fetch there is no list and
                // the version loop below runs zero times.
                Packages = null;
                List<Package> packages = await nuGetController.GetInstalledPackagesAsync();
                if (packages is null)
                {
                    UIStatus.GoToLog?.Invoke();
                    return;
                }
                Packages = new ObservableCollection<Package>(packages);
                PackagesView = System.Windows.Data.CollectionViewSource.GetDefaultView(Packages);
                UpdateSelectedPackagesCount();
                InstalledCounter = Packages.Count;
                OnPropertyChanged("InstalledCounter");
            }
        }

        private async Task<bool> LoadInstalledVersions()
        {
            using(UIStatus.UseSetActivity(UI.Properties.Resources.StatusLoadingUpdateInformation)) {
                // Prerelease versions are fetched only if at least one source shows prereleases;
                // otherwise only the stable lookup runs.
                bool loadPrereleases = sourcesViewModel.Sources.Any((s) => s.ShowPrereleases);
                OutdatedCounter = 0;
                // Both lookups are started before either is awaited so they run at the same time;
                // 100000 is the timeout in milliseconds passed to each call.
                Task<List<Package>> taskServerPackagesNoBeta = nuGetController.GetLatestVersionOfInstalledPackagesAsync(false, 100000);
                Task<List<Package>> taskServerPackagesWithBeta = null;
                List<Package> serverPackagesWithBeta = null;
                if (loadPrereleases)
                {
                    taskServerPackagesWithBeta = nuGetController.GetLatestVersionOfInstalledPackagesAsync(true, 100000);
                }
                List<Package> serverPackagesNoBeta = await taskServerPackagesNoBeta;
                // Either lookup returning null ends the method with false, leaving OutdatedCounter
                // at 0 and every Version as it was.
                if (serverPackagesNoBeta is null) return false;
                if (loadPrereleases)
                {
                    serverPackagesWithBeta = await taskServerPackagesWithBeta;
                    if (serverPackagesWithBeta is null) return false;
                }
                // With Packages null, the comparison i < null is false, so the body never runs.
                for (int i = 0; i < Packages?.Count; i++)
                {
                    Package package = Packages[i];
                    // Each package uses the list chosen by its own source's prerelease setting,
                    // and Ids are compared lower-cased, so installed "My.Pkg" matches server
                    // "my.pkg", while a package not found in the list gets an empty Version.
                    List<Package> relevantPackages = sourcesViewModel.ArePrereleasesActiveForSource(package.Source) ? serverPackagesWithBeta : serverPackagesNoBeta;
                    package.Version = relevantPackages.FirstOrDefault((p) => p.Id.ToLower() == package.Id.ToLower())?.Version ?? string.Empty;
                    // Example: with three packages of which one has UpdateAvailable true, the
                    // counter ends at 1.
                    OutdatedCounter += Packages[i].UpdateAvailable ? 1 : 0;
                }
                OnPropertyChanged("OutdatedCounter");
            }
            return true;
        }

		/// <summary>
		/// This view offers no version picker and no install, so these base-class hooks throw
		/// NotSupportedException if they are reached.
		/// </summary>
		protected override Task<List<Package>> GetPackageVersions(Package package)
		{
			throw new System.NotSupportedException();
		}

		protected override Task<bool> InstallPackage(Package package, string version)
		{
			throw new System.NotSupportedException();
		}

		protected override Task<bool> UpdatePackage(Package package)
		{
			// Prereleases are used only if they are active for the package's own source.
			bool loadPrereleases = sourcesViewModel.ArePrereleasesActiveForSource(package.Source);
			return nuGetController.UpdatePackageAsync(package.Id, loadPrereleases, null);
		}

		public override void QuickActionForSelected()
        {
            // The quick action updates only packages that are installed and have an update
            // available; all others are ignored.
            if (!SelectedPackage.IsInstalled || !SelectedPackage.UpdateAvailable) return;
            UpdateSelected();
        }

        /// <summary>
        /// There is no server search for installed packages, so the returned task completes without
        /// doing anything.
        /// </summary>
        public override Task SearchOnline()
        {
            return Task.Run(() => { return; });
        }

        public override Task ResetSearch()
        {
            // Clearing the text is enough, because the installed list is never replaced by search
            // results.
            Search = string.Empty;
            return Task.Run(() => { return; });
        }
    }
}
