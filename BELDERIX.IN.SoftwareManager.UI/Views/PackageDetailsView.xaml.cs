using BELDERIX.IN.SoftwareManager.UI.Models;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using log4net;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    /// <summary>
    /// Interaction logic for PackageDetailsView.xaml
    /// </summary>
    public partial class PackageDetailsView : UserControl, IPackageView
    {
        /// <summary>
        /// View model behind the details view; stays null when the parameterless constructor is
        /// used and SetViewModel is never called, and then the Install click throws.
        /// </summary>
        private IPackageViewModel packageDetailsViewModel;

        public PackageDetailsView()
        {
            InitializeComponent();
        }

        public PackageDetailsView(IPackageViewModel packagesViewModel)
        {
            this.InitializeComponent();
            this.packageDetailsViewModel = packagesViewModel;
            this.DataContext = this.packageDetailsViewModel;
        }

        public void SetViewModel(IPackageViewModel packagesViewModel)
        {
            this.packageDetailsViewModel = packagesViewModel;
            this.DataContext = this.packageDetailsViewModel;

        }

        private void PackageVersionInstall_Click(object sender, RoutedEventArgs e)
        {
            this.packageDetailsViewModel.InstallSelectedVersion();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Only absolute URIs are opened, handed to the shell so the default browser or handler
            // launches them; the hyperlinks bind NavigateUri to the selected package's links, so
            // nothing opens where the package has none.
            if (e.Source is Hyperlink)
            {
                var linkSource = e.Source as Hyperlink;
                if (linkSource.NavigateUri != null)
                {
                    if (linkSource.NavigateUri.IsAbsoluteUri)
                    {
                        Process.Start(new ProcessStartInfo(linkSource.NavigateUri.AbsoluteUri));
                    }
                }
            }
        }
    }
}
