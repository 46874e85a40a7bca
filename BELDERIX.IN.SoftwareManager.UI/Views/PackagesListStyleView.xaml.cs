/*
 * Hosts a WPF list of packages and forwards user actions to an IPackageViewModel. SetViewModel
 * must run before user input, because every handler except the icon fallback uses the stored view
 * model without a null check. The view model also becomes the DataContext, so the XAML bindings
 * read from it. Double-clicks run a quick action only when they land on a row, checkbox toggles
 * refresh the selected count, header clicks sort, and icons that fail to load switch to a bundled
 * placeholder.
 */
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    /// <summary>
    /// Interaction logic for PackagesListStyleView.xaml
    /// </summary>
    public partial class PackagesListStyleView : UserControl, IPackageView
    {
        private IPackageViewModel packagesViewModel = null;

        public PackagesListStyleView()
        {
            this.InitializeComponent();
        }

        public void SetViewModel(IPackageViewModel packagesViewModel)
        {
            this.packagesViewModel = packagesViewModel;
            this.DataContext = this.packagesViewModel;
            // Selects the first row only if the bound list already has items; an empty list is
            // left with no selection.
            if (this.packagesListView.Items.Count > 0)
            {
                this.packagesListView.SelectedIndex = 0;
            }
        }

        private void PackagesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected package does nothing.
            if (this.packagesViewModel.SelectedPackage == null)
            {
                return;
            }

            DependencyObject dependencyObject = null;
            // GetParent throws when the original source is null or not a visual, such as a text
            // element; such clicks are ignored and the method ends without acting.
            try
            {
                dependencyObject = VisualTreeHelper.GetParent(e.OriginalSource as DependencyObject);
            }
            catch { }

            if (dependencyObject != null)
            {
                // Only a parent that is a row container, a row presenter, or a cell's
                // ContentPresenter sitting directly in a row presenter counts as a row hit; any
                // other parent is ignored.
                if (dependencyObject.GetType() == typeof(ListViewItem)
                    || dependencyObject.GetType() == typeof(GridViewRowPresenter)
                    || (dependencyObject.GetType() == typeof(ContentPresenter)
                    && VisualTreeHelper.GetParent(dependencyObject) != null
                    && VisualTreeHelper.GetParent(dependencyObject).GetType() == typeof(GridViewRowPresenter)))
                {
                    this.packagesViewModel.QuickActionForSelected();
                }
            }
        }

        /// <summary>
        /// Checking and unchecking both trigger the same recount, so the count stays correct in
        /// either direction.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UpdateSelectedPackagesCount();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UpdateSelectedPackagesCount();
        }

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

        private void Image_IconImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A relative pack URI to the placeholder image inside the application assembly.
            var imageUri = @"/BELDERIX.IN.SoftwareManager;component/Includes/packageDummy128.png";
            ((Image)sender).Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(imageUri, System.UriKind.Relative));
        }

        private void PackagesListViewSort_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader viewColumnHeader = e.OriginalSource as GridViewColumnHeader;
            // Header clicks reach this handler via ButtonBase.Click; columns without
            // DisplayMemberBinding (checkbox, icon) are not sortable, and the binding path (e.g.
            // "Title") is the sort key.
            if (viewColumnHeader != null && viewColumnHeader.Column.DisplayMemberBinding != null)
            {
                this.packagesViewModel.Sort((viewColumnHeader.Column.DisplayMemberBinding as System.Windows.Data.Binding).Path.Path);
            }
        }
    }
}
