using BELDERIX.IN.SoftwareManager.UI.ViewModels;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    /// <summary>
    /// A view that shows a package view model.
    /// </summary>
    public interface IPackageView
    {
        void SetViewModel(IPackageViewModel packagesViewModel);
    }
}
