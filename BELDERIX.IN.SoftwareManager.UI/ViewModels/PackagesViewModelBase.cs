/*
 * Backs a package list screen: it holds the packages, a filtered and sorted view over them, the
 * selected package and its loadable versions, and runs install, update and uninstall commands for
 * one package or for every ticked package. Derived classes supply the loading, version lookup,
 * install and update steps through the abstract members, and this base class wraps them in
 * UIStatus activities. Each command returns early while UIStatus.Busy is set. On success it calls
 * ReloadAll, and on failure it opens the log through GoToLog. Version loading runs off the UI
 * thread and is serialized by loadLock.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Controller;
using BELDERIX.IN.SoftwareManager.Common.Extensions;
using BELDERIX.IN.SoftwareManager.UI.Extensions;
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public abstract class PackagesViewModelBase : NotifyPropertyChanged, IPackageViewModel
    {
        /// <summary>
        /// Column and direction of the last Sort call; an empty name means nothing is sorted yet,
        /// so the first Sort on any column starts ascending.
        /// </summary>
        private string sortColumnName = string.Empty;
        private ListSortDirection sortDirection;
        /// <summary>
        /// Obtained in the constructor; uninstalls go straight through it, while install and update
        /// go through the abstract methods.
        /// </summary>
        protected NuGetController nuGetController;
        protected ILogger uILogger;
        protected ILog systemLogger;

        private ObservableCollection<Package> packages;
        private List<Package> packageVersions;
        private bool showAllVersions = false;
        private bool allVersionsInstallationEnabled = false;
        private int selectedPackagesCount = 0;
        private UIStatus uIStatus;
        private Package selectedPackage;

        public virtual string InstallAllSelectedButtonText { get; } = string.Empty;
        public virtual string UpdateAllSelectedButtonText { get; } = string.Empty;
        public virtual string UninstallAllSelectedButtonText { get; } = string.Empty;

        /// <summary>
        /// Raising PackagesView as well lets bindings to the view refresh when derived code swaps
        /// the collection; derived code sets PackagesView itself.
        /// </summary>
        public ObservableCollection<Package> Packages { get => packages; protected set { packages = value; OnPropertyChanged(nameof(Packages)); OnPropertyChanged(nameof(PackagesView)); } }
        public ICollectionView PackagesView { get; protected set; } //just set from inner code


        public List<Package> PackageVersions { get => packageVersions; protected set { packageVersions = value; OnPropertyChanged(nameof(PackageVersions)); } }

        /// <summary>
        /// A null value is ignored. Any other value becomes a case-insensitive substring filter on
        /// each Package.Filter, so an empty string matches every item because IndexOf returns 0 for
        /// it. If PackagesView is not built yet, only the text is stored and no filter is applied.
        /// </summary>
        public string Search { get => search; set { if (value == null) return; search = value; OnPropertyChanged(nameof(Search)); if (PackagesView == null) return; PackagesView.Filter = item => ((Package)item).Filter.IndexOf(search, System.StringComparison.OrdinalIgnoreCase) != -1; OnPropertyChanged(nameof(PackagesView)); } }

        /// <summary>
        /// Count 1, so only one LoadPackageVersionsAsync body runs at a time; a second call waits
        /// until the first leaves its using block.
        /// </summary>
        protected readonly SemaphoreSlim loadLock = new SemaphoreSlim(1, 1);
        private string search = string.Empty;

        public bool ShowAllVersions { get => showAllVersions; protected set { showAllVersions = value; OnPropertyChanged(nameof(ShowAllVersions)); } }
        public bool AllVersionsInstallationEnabled { get => allVersionsInstallationEnabled; protected set { allVersionsInstallationEnabled = value; OnPropertyChanged(nameof(AllVersionsInstallationEnabled)); } }
        public int SelectedPackagesCount { get => selectedPackagesCount; protected set { selectedPackagesCount = value; OnPropertyChanged(nameof(SelectedPackagesCount)); } }
        public UIStatus UIStatus { get => uIStatus; protected set { uIStatus = value; OnPropertyChanged(nameof(UIStatus)); } }

        public Package SelectedPackage
        {
            // A new selection always drops the previous package's version list first. Versions are
            // fetched again only while ShowAllVersions is on.
            get => selectedPackage; set
            {
                selectedPackage = value;
                ResetVersions();
                OnPropertyChanged(nameof(SelectedPackage));
                if (ShowAllVersions)
                    LoadPackageVersions();
            }
        }
        public Package SelectedPackageVersion { get; set; }
        public bool ShowInstallAllSelectedButton { get; protected set; } = false;
        public bool ShowUpdateAllSelectedButton { get; protected set; } = false;
        public bool ShowUninstallAllSelectedButton { get; protected set; } = false;
        public string Caption { get; protected set; }

        /// <summary>
        /// The log4net logger is keyed to PackagesViewModelBase for every derived class, because
        /// GetCurrentMethod here is the base constructor.
        /// </summary>
        public PackagesViewModelBase(UIStatus uIStatus, ILogger uILogger)
        {
            this.uILogger = uILogger;
            systemLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            UIStatus = uIStatus;
            nuGetController = NuGetController.GetInstance(this.uILogger);
        }

        /// <summary>
        /// Returns at once and does not wait for the load; the load runs on a thread pool thread.
        /// </summary>
        public void LoadPackageVersions()
        {
            Task.Run(() => LoadPackageVersionsAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// It takes the lock, then returns without doing anything if nothing is selected or a
        /// blocking activity is running. While the non-blocking activity is shown, it fetches the
        /// versions from the derived class. A null result counts as failure and opens the log. A
        /// list is published and enables installing a chosen version.
        /// </summary>
        public async void LoadPackageVersionsAsync()
        {
            using (await loadLock.WaitAsyncReleaseOnDispose())
            {
                if(SelectedPackage == null || uIStatus.Busy)
                    return;

                using (UIStatus.UseSetActivity(Properties.Resources.StatusLoadingVersions, false))
                {
                    // Cleared before the fetch so the old list is not shown while the new one
                    // loads.
                    PackageVersions = null;
                    var pv = await GetPackageVersions(SelectedPackage);
                    if(pv == null)
                    {
                        uIStatus.GoToLog?.Invoke();
                        return;
                    }
                    PackageVersions = pv;
                    AllVersionsInstallationEnabled = true;
                }
            }
        }

        /// <summary>
        /// Leaves version installation disabled until LoadPackageVersionsAsync succeeds again.
        /// </summary>
        protected void ResetVersions()
        {
            PackageVersions = null;
            AllVersionsInstallationEnabled = false;
        }

        /// <summary>
        /// Shared by the three single-package install commands. It wraps the derived InstallPackage
        /// in a blocking activity and reloads everything only after that activity's scope has been
        /// disposed.
        /// </summary>
        async void InstallPackageAndReload(Package package, string version)
        {
            if (package == null || uIStatus.Busy)
                return;

            bool success = false;
            using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusInstallingPackage, package.Title), true))
            {
                success = await InstallPackage(package, version);
            }

            if (success)
                uIStatus.ReloadAll();
            else
                uIStatus.GoToLog?.Invoke();
        }

        public void InstallPackage(string packageId)
        {
            // Looks up the first package with that exact Id; an unknown Id does nothing.
            var selected = packages.FirstOrDefault(p => p.Id == packageId);
            if (selected == null)
                return;

            InstallPackageAndReload(selected, selected.Version);
        }

        public void InstallSelected()
        {
            InstallPackageAndReload(SelectedPackage, SelectedPackage.Version);
        }

        /// <summary>
        /// An installed package may only move to a higher version. Suffixes after '-' are cut
        /// before parsing. For example, selecting "2.1.0-beta" with "2.0.5" installed compares
        /// 2.1.0 with 2.0.5 and goes on to install. Selecting "2.0.0" with "2.0.5" installed logs
        /// the remove-old-version error, opens the log and stops. A package that is not installed
        /// skips the check entirely.
        /// </summary>
        public void InstallSelectedVersion()
        {
            if (SelectedPackage.IsInstalled)
            {
                var selectedPackageVersion = SelectedPackageVersion.Version.Split('-')[0];
                var installedVersion = SelectedPackage.InstalledVersion.Split('-')[0];
                // A string that Version cannot parse, such as "1", is logged to both loggers and
                // aborts the install.
                if (!Version.TryParse(selectedPackageVersion, out Version selectedVersion))
                {
                    systemLogger.Error(string.Format(Properties.Resources.CouldNotIdentifySelectedPackageVersion, selectedPackageVersion));
                    uILogger.WriteError(string.Format(Properties.Resources.CouldNotIdentifySelectedPackageVersion, selectedPackageVersion));
                    uIStatus.GoToLog?.Invoke();
                    return;
                }
                if (!Version.TryParse(installedVersion, out Version installVersion))
                {
                    systemLogger.Error(string.Format(Properties.Resources.CouldNotIdentifySelectedPackageVersion, installedVersion));
                    uILogger.WriteError(string.Format(Properties.Resources.CouldNotIdentifySelectedPackageVersion, installedVersion));
                    uIStatus.GoToLog?.Invoke();
                    return;
                }
                if (selectedVersion <= installVersion)
                {
                    systemLogger.Error(string.Format(Properties.Resources.PackageInstallFailedRemoveOldVersion, SelectedPackage.Title));
                    uILogger.WriteError(string.Format(Properties.Resources.PackageInstallFailedRemoveOldVersion, SelectedPackage.Title));
                    uIStatus.GoToLog?.Invoke();
                    return;
                }
            }
            InstallPackageAndReload(SelectedPackage, SelectedPackageVersion.Version);
        }

        /// <summary>
        /// Installs every ticked package that is not yet installed, one after another, each in its
        /// own blocking activity. A failed install does not stop the loop, and the lists are
        /// reloaded once at the end if at least one install succeeded.
        /// </summary>
        public async void InstallAllSelected()
        {
            if (packages == null || uIStatus.Busy)
                return;

            bool installedAny = false;
            // Nothing qualifies, so the log is not opened and no activity starts.
            if (packages.Where(p => p.IsSelected && !p.IsInstalled).Count() == 0)
                return;

            // The log is opened before the loop starts, so per-package results are visible as they
            // happen.
            uIStatus.GoToLog?.Invoke();
            foreach (var package in packages)
            {
                if (!package.IsInstalled && package.IsSelected)
                    using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusInstallingPackage, package.Title), true))
                    {
                        if (await InstallPackage(package, package.Version))
                            installedAny = true;
                    }
            }

            if (installedAny)
                uIStatus.ReloadAll();
        }

        /// <summary>
        /// Runs only for a selected package that reports UpdateAvailable.
        /// </summary>
        public async void UpdateSelected()
        {
            if (selectedPackage == null || !selectedPackage.UpdateAvailable || uIStatus.Busy)
                return;

            bool success = false;
            using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusUpdatingPackage, selectedPackage.Title), true))
            {
                success = await UpdatePackage(selectedPackage);
            }

            if (success)
                uIStatus.ReloadAll();
            else
                uIStatus.GoToLog?.Invoke();
        }

        /// <summary>
        /// Like InstallAllSelected, but it picks ticked packages with UpdateAvailable and calls the
        /// derived UpdatePackage for each.
        /// </summary>
        public async void UpdateAllSelected()
        {
            if (packages == null || uIStatus.Busy)
                return;

            bool updatedAny = false;

            if (packages.Where(p => p.IsSelected && p.UpdateAvailable).Count() == 0)
                return;

            uIStatus.GoToLog?.Invoke();
            foreach (var package in packages)
            {
                if (package.UpdateAvailable && package.IsSelected)
                    using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusUpdatingPackage, package.Title), true))
                    {
                        if (await UpdatePackage(package))
                            updatedAny = true;
                    }
            }

            if (updatedAny)
                uIStatus.ReloadAll();
        }

        /// <summary>
        /// Every ticked package is uninstalled, whatever its installed state, through the
        /// controller by Id; one reload follows if any uninstall succeeded.
        /// </summary>
        public async void UninstallAllSelected()
        {
            if (packages == null || uIStatus.Busy)
                return;

            bool uninstalledAny = false;

            if (packages.Where(p => p.IsSelected).Count() == 0)
                return;

            uIStatus.GoToLog?.Invoke();
            foreach (var package in packages)
            {
                if (package.IsSelected)
                    using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusUninstallingPackage, package.Title), true))
                    {
                        if (await nuGetController.UninstallPackageAsync(package.Id))
                            uninstalledAny = true;
                    }

            }

            if (uninstalledAny)
                uIStatus.ReloadAll();
        }

        public async void UninstallSelected()
        {
            if (selectedPackage == null || uIStatus.Busy)
                return;

            bool success = false;
            using (UIStatus.UseSetActivity(string.Format(Properties.Resources.StatusUninstallingPackage, selectedPackage.Title), true))
            {
                success = await nuGetController.UninstallPackageAsync(selectedPackage.Id);
            }

            if (success)
                uIStatus.ReloadAll();
            else
                uIStatus.GoToLog?.Invoke();
        }

        /// <summary>
        /// Recounts ticked packages and raises change notices for the three virtual button texts,
        /// so bindings re-read them together with the count.
        /// </summary>
        public void UpdateSelectedPackagesCount()
        {
            if (packages == null)
                return;

            SelectedPackagesCount = packages.Where(p => p.IsSelected).Count();
            OnPropertyChanged(nameof(InstallAllSelectedButtonText));
            OnPropertyChanged(nameof(UpdateAllSelectedButtonText));
            OnPropertyChanged(nameof(UninstallAllSelectedButtonText));
            OnPropertyChanged(nameof(SelectedPackagesCount));
        }

        /// <summary>
        /// Clicking the same column flips the direction, and a different column starts ascending.
        /// For example, Title gives ascending, Title again gives descending, and Version then gives
        /// Version ascending.
        /// </summary>
        public void Sort(string columnName)
        {

            if (sortColumnName == columnName)
            {
                if (sortDirection == ListSortDirection.Ascending)
                    sortDirection = ListSortDirection.Descending;
                else
                    sortDirection = ListSortDirection.Ascending;
            }
            else
            {
                sortColumnName = columnName;
                sortDirection = ListSortDirection.Ascending;
            }

            // Clearing first keeps exactly one active sort description, so the previous column no
            // longer applies.
            PackagesView.SortDescriptions.Clear();
            var sortDescription = new SortDescription(sortColumnName, sortDirection);
            PackagesView.SortDescriptions.Add(sortDescription);
            PackagesView.Refresh();
            OnPropertyChanged(nameof(PackagesView));
        }

        #region Abstract
        public abstract Task ResetAndLoadPackages();
        /// <summary>
        /// Callers treat a null result as a failed lookup and open the log.
        /// </summary>
        protected abstract Task<List<Package>> GetPackageVersions(Package package);
        /// <summary>
        /// Callers treat true as success and then trigger ReloadAll.
        /// </summary>
        protected abstract Task<bool> InstallPackage(Package package, string version);
        protected abstract Task<bool> UpdatePackage(Package package);
        public abstract void QuickActionForSelected();
        public abstract Task SearchOnline();
        public abstract Task ResetSearch();
        #endregion

    }
}
