/*
 * Lists the packages offered by one configured source and installs from it. The constructor fixes
 * the source and the page size. ResetAndLoadPackages takes the load lock, fetches the listing
 * through nuGetController, rebuilds Packages and PackagesView, and clears the search flag.
 * SearchOnline fills the same list with server search results and sets that flag, and ResetSearch
 * reads the flag to decide whether the full listing must be fetched again.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Extensions;
using BELDERIX.IN.SoftwareManager.UI.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using UI = BELDERIX.IN.SoftwareManager.UI;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public sealed class AvailablePackagesViewModel : PackagesViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; the server calls here read its address or prerelease flag,
        /// and MainViewModel matches reload requests on its Name.
        /// </summary>
        internal Source Source { get; private set; }
        /// <summary>
        /// True while Packages holds search results rather than the full listing, so ResetSearch
        /// reloads only when a search actually replaced the list.
        /// </summary>
        private bool searchIsActive;

        /// <summary>
        /// Default page size for the package list; sources flagged IsBelderixSource raise it to 999
        /// in the constructor.
        /// </summary>
        private readonly int numberOfPackages = 51;

        public override string InstallAllSelectedButtonText => $"Installieren ({SelectedPackagesCount})";
        public override string UninstallAllSelectedButtonText => string.Empty;

        public AvailablePackagesViewModel(Source source, UIStatus uIStatus, ILogger uILogger) : base(uIStatus, uILogger)
        {
            Source = source;
            ShowAllVersions = Source.ShowAllVersions;
            ShowInstallAllSelectedButton = true;
            Caption = UI.Properties.Resources.UI_APV_Name;

            // Belderix sources raise the count passed to both GetPackagesAsync and
            // SearchPackagesAsync from 51 to 999.
            if(Source.IsBelderixSource) {
                numberOfPackages = 999;
            }
        }

        public override async Task ResetAndLoadPackages()
        {
            using (await loadLock.WaitAsyncReleaseOnDispose())
            {
                // Checked after the lock is taken, so a call made while another activity is busy
                // returns with the list untouched.
                if (Source is null || UIStatus.Busy) return;
                ResetVersions();
                await LoadPackages();
                // Clearing and then restoring Search makes the setter see a change even when the
                // text is the same, so whatever it does with new text is done again for the
                // freshly built PackagesView.
                string tmpSearch = Search;
                Search = string.Empty;
                Search = tmpSearch;
                searchIsActive = false;
            }
        }

        private async Task LoadPackages()
        {
            using (UIStatus.UseSetActivity(string.Format(UI.Properties.Resources.StatusLoadingPackages, Source.Name)))
            {
                // Emptied first so that a failed fetch leaves an empty list rather than stale
                // packages; on null the log view is opened and nothing else changes.
                Packages?.Clear();
                List<Package> packages = await nuGetController.GetPackagesAsync(Source.Adress, numberOfPackages, Source.GetLanguages(), Source.ShowPrereleases);
                if (packages is null)
                {
                    UIStatus.GoToLog?.Invoke();
                    return;
                }
                Packages = new ObservableCollection<Package>(packages);
                // A new default view is taken because a default view belongs to one collection,
                // and the collection was just replaced.
                PackagesView = System.Windows.Data.CollectionViewSource.GetDefaultView(Packages);
                OnPropertyChanged("PackagesView");
                UpdateSelectedPackagesCount();
            }
        }

        protected override Task<List<Package>> GetPackageVersions(Package package)
        {
            return nuGetController.GetServerPackageVersionsAsync(package.Id, Source.ShowPrereleases, Source.Adress);
        }

        protected override Task<bool> InstallPackage(Package package, string version)
        {
            return nuGetController.InstallPackageAsync(package.Id, version, Source.Adress);
        }

		protected override Task<bool> UpdatePackage(Package package)
		{
            return nuGetController.UpdatePackageAsync(package.Id, Source.ShowPrereleases, null);
		}

		public override void QuickActionForSelected()
        {
            // The quick action only installs, so an already installed package gets no action.
            if (SelectedPackage.IsInstalled) return;
            InstallSelected();
        }

        public override async Task SearchOnline()
        {
            // Empty search text returns at once and the current list stays as it is.
            if (Source is null || UIStatus.Busy || string.IsNullOrEmpty(Search)) return;
            using (UIStatus.UseSetActivity(string.Format(UI.Properties.Resources.StatusLoadingPackages, Source.Name), true))
            {
                Packages?.Clear();
                // Set as soon as the full list is cleared, so a reset reloads it even after a
                // failed search.
                searchIsActive = true;

                // Results are capped by the same numberOfPackages as the full listing.
                List<Package> packages = await nuGetController.SearchPackagesAsync(Search, Source.Adress, numberOfPackages, false);
                if (packages is null)
                {
                    UIStatus.GoToLog?.Invoke();
                    return;
                }
                Packages = new ObservableCollection<Package>(packages);
                PackagesView = System.Windows.Data.CollectionViewSource.GetDefaultView(Packages);
                OnPropertyChanged("PackagesView");
                UpdateSelectedPackagesCount();
            }
        }

        public override async Task ResetSearch()
        {
            Search = string.Empty;
            // Example: a search followed by a reset fetches the full listing again, while a reset
            // with no search before it makes no server call.
            if (searchIsActive)
            {
                await ResetAndLoadPackages();
            }
        }
    }
}
