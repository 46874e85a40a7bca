/*
 * Shows packages as boxes in a list and passes each user action (double-click, checkbox changes,
 * install links, context menu, icon load failure) on to the view model given to SetViewModel,
 * which also becomes the DataContext for the XAML bindings. The handlers use that field without a
 * null check, so SetViewModel must run before the user can interact.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BELDERIX.IN.SoftwareManager.UI.Models;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using log4net;
using log4net.Layout.Pattern;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    /// <summary>
    /// Interaction logic for PackagesBoxesStyleView.xaml
    /// </summary>
    public partial class PackagesBoxesStyleView : UserControl, IPackageView
    {
        private IPackageViewModel packagesViewModel;

        public PackagesBoxesStyleView()
        {
            InitializeComponent();
        }

        public void SetViewModel(IPackageViewModel packagesViewModel)
        {
            this.packagesViewModel = packagesViewModel;
            this.DataContext = this.packagesViewModel;

            // Selects the first package only if the list already has items once the DataContext is
            // set; an empty list keeps its current selection.
            if (this.packagesListView.Items.Count > 0)
            {
                this.packagesListView.SelectedIndex = 0;
            }
        }

        private void PackagesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected does nothing.
            if (this.packagesViewModel.SelectedPackage == null)
            {
                return;
            }

            DependencyObject dep = null;

            // The cast or GetParent can throw when the click source is not a visual element, such
            // as text content; the error is ignored and dep stays null.
            try
            {
                dep = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
            }
            catch
            {
            }

            if (dep != null)
            {
                // Exact type match, not derived types, so the quick action runs only when the
                // clicked element's direct parent is a ListViewItem or Grid.
                if (dep.GetType() == typeof(ListViewItem) || dep.GetType() == typeof(Grid))
                {
                    this.packagesViewModel.QuickActionForSelected();
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both recount, so the selected-packages count follows every
            // change.
            this.packagesViewModel.UpdateSelectedPackagesCount();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UpdateSelectedPackagesCount();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            // The Install hyperlink's CommandParameter is bound to the package's Id.
            string packageId = (string)((Hyperlink)sender).CommandParameter;
            this.packagesViewModel.InstallPackage(packageId);
        }

        #region Context menu 

        private void InstallSelectedPackage_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.InstallSelected();
        }

        private void UpdateSelectedPackage_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UpdateSelected();
        }

        private void UninstallSelectedPackage_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UninstallSelected();
        }

        #endregion

        private void Image_IconImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // When a package icon fails to load, this relative pack URI swaps in the dummy image
            // built into the assembly.
            string imagePath = "/BELDERIX.IN.SoftwareManager;component/Includes/packageDummy128.png";
            var image = (Image)sender;
            image.Source = new BitmapImage(new Uri(imagePath, UriKind.Relative));
        }
    }
}
