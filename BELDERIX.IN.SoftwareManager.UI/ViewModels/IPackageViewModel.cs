using BELDERIX.IN.SoftwareManager.Common;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    /// <summary>
    /// What the package views call on their view model.
    /// </summary>
    public interface IPackageViewModel
    {
        ObservableCollection<Package> Packages { get; }

        string Search { get; set; }

        Package SelectedPackage { get; }

        /// <summary>
        /// Returns a task so that callers can await the reload before they read Packages.
        /// </summary>
        Task ResetAndLoadPackages();

        void InstallAllSelected();

        void UpdateAllSelected();

        void UninstallAllSelected();

        Task SearchOnline();

        Task ResetSearch();

        void UpdateSelectedPackagesCount();

        void QuickActionForSelected();

        /// <summary>
        /// Takes the id rather than a Package, so it works for a package that is not in Packages.
        /// </summary>
        void InstallPackage(string packageId);

        void InstallSelected();

        void UpdateSelected();

        void UninstallSelected();

        void InstallSelectedVersion();

        void Sort(string columnName);
    }
}
