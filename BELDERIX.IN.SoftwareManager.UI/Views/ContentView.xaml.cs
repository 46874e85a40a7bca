/*
 * Hosts the package manager's main content: a package list shown as either a list or boxes, a
 * details pane, search with autocompletion, and buttons for bulk install, update and uninstall.
 * The constructor builds the details view and the first list view, and SetViewModel then hands one
 * shared view model to this control, the details view and the current list view. Handlers mostly
 * forward to that view model, so SetViewModel must run before any of them fire. Switching style
 * replaces the list view and re-binds it to the same view model.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Controller;
using BELDERIX.IN.SoftwareManager.UI.Enums;
using BELDERIX.IN.SoftwareManager.UI.Helpers;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELDERIX.IN.SoftwareManager.UI.Views
{
    /// <summary>
    /// Interaction logic for ContentView.xaml
    /// </summary>
    public partial class ContentView : UserControl, IPackageView
    {
        /// <summary>
        /// Shared by every handler and by each list view created later; it stays null until
        /// SetViewModel is called.
        /// </summary>
        private IPackageViewModel packagesViewModel;
        /// <summary>
        /// Replaced on each style switch, so it must not be cached elsewhere.
        /// </summary>
        private IPackageView packageListView;
        private PackageDetailsView packageDetailsView;
        /// <summary>
        /// Assigned only in SetViewModel, so text changes in the search box before that call would
        /// find it null.
        /// </summary>
        private SettingsController settingsController;
        private ViewStyleEnum viewStyle;

        public ContentView(ViewStyleEnum viewStyle)
        {
            InitializeComponent();

            // The details view is created once and survives style switches; only the list view is
            // swapped.
            this.packageDetailsView = new PackageDetailsView();
            this.showPackageDetailsContentControl.Content = this.packageDetailsView;

            // Runs before any view model exists, so the new list view is bound later by
            // SetViewModel.
            this.SetViewStyle(viewStyle);
        }

        public void SetViewModel(IPackageViewModel packagesViewModel)
        {
            this.settingsController = SettingsController.GetInstance(null);

            this.packagesViewModel = packagesViewModel;
            this.DataContext = this.packagesViewModel;

            this.packageDetailsView.SetViewModel(packagesViewModel);
            // Binds the list view current at call time; later style switches bind their new views
            // in SetViewModel's place.
            this.packageListView.SetViewModel(packagesViewModel);
        }
        private void SetViewStyle(ViewStyleEnum viewStyle)
        {
            // There is no default case, so an unlisted value keeps the previous list view, or null
            // if none was made yet.
            switch (viewStyle)
            {
                case ViewStyleEnum.List:
                    packageListView = new PackagesListStyleView();
                    break;
                case ViewStyleEnum.Boxes:
                    packageListView = new PackagesBoxesStyleView();
                    break;
            }

            this.showPackageListContentControl.Content = this.packageListView;

            // Skipped during construction, when no view model has been set yet.
            if (this.packagesViewModel != null)
            {
                this.packageListView.SetViewModel(this.packagesViewModel);
            }

            // Recorded last, so GetViewStyle reports the style just shown.
            this.viewStyle = viewStyle;
        }

        public ViewStyleEnum GetViewStyle()
        {
            return this.viewStyle;
        }
        #region RefreshPackages

        private void RefreshImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.packagesViewModel.ResetAndLoadPackages();
        }

        #endregion
        #region ButtonEvents
        private void InstallAllSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.InstallAllSelected();
        }

        private void UpdateAllSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UpdateAllSelected();
        }

        private void UninstallAllSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            this.packagesViewModel.UninstallAllSelected();
        }
        #endregion

        #region SearchEvents

        private void SearchApplyImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.packagesViewModel.SearchOnline();
        }

        private void SearchResetImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.packagesViewModel.ResetSearch();
        }

        /// <summary>
        /// Waits for the search task before refocusing, so the cursor returns to the box after
        /// results load.
        /// </summary>
        private async void SearchAndRestoreFocus(TextBox sender)
        {
            await this.packagesViewModel.SearchOnline();
            sender.Focus();
        }

        private async void ResetSearchAndRestoreFocus(TextBox sender)
        {
            await this.packagesViewModel.ResetSearch();
            sender.Focus();
        }

        #endregion
        #region List/Boxes-View-Swap



        private void SelectViewStyleListImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SetViewStyle(ViewStyleEnum.List);
        }

        private void SelectViewStyleBoxesImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SetViewStyle(ViewStyleEnum.Boxes);
        }
        #endregion

        #region SelectAll

        /// <summary>
        /// A null Search is treated as an empty string. ToList fixes the matching set before
        /// IsSelected is changed, and the count is refreshed afterwards.
        /// </summary>
        private void SelectAllImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            packagesViewModel.Packages
                .Where(p => p.Filter.Contains(packagesViewModel.Search ?? string.Empty))
                .ToList()
                .ForEach(p => p.IsSelected = true);
            Thread.Sleep(10);
            packagesViewModel.UpdateSelectedPackagesCount();
        }

        #endregion
        #region DeselectAll

        /// <summary>
        /// Mirrors select-all, clearing IsSelected on the packages that match the current search.
        /// </summary>
        private void DeselectAllImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            packagesViewModel.Packages
                .Where(p => p.Filter.Contains(packagesViewModel.Search ?? string.Empty))
                .ToList()
                .ForEach(p => p.IsSelected = false);
            Thread.Sleep(10);
            packagesViewModel.UpdateSelectedPackagesCount();
        }

        #endregion

        private void searchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape clears the search and returns focus to the box; Return runs the search
                // the same way.
                case Key.Escape:
                    e.Handled = true;
                    ResetSearchAndRestoreFocus((TextBox)sender);
                    break;
                case Key.Tab:
                    // With no suggestions shown, Tab is left unhandled; otherwise it copies the
                    // chosen suggestion into the search box.
                    if (autocompletionListBox.Items.Count == 0)
                        break;

                    e.Handled = true;
                    FilterAutocompletionHelper.ApplySelection(autocompletionListBox, searchTextBox);
                    break;
                case Key.Return:
                    e.Handled = true;
                    SearchAndRestoreFocus((TextBox)sender);
                    break;
                // Up and Down move the highlight in the suggestion list while typing continues in
                // the box.
                case Key.Down:
                    e.Handled = true;
                    FilterAutocompletionHelper.NavigateDown(autocompletionListBox);
                    break;
                case Key.Up:
                    e.Handled = true;
                    FilterAutocompletionHelper.NavigateUp(autocompletionListBox);
                    break;
            }
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds the suggestion list from the current text and the configured filter
            // suggestions.
            FilterAutocompletionHelper.FilterTextChanged(autocompletionListBox, searchTextBox, settingsController.SearchFilterSuggestions);
        }

        private void autocompletionListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FilterAutocompletionHelper.ApplySelection(autocompletionListBox, searchTextBox);
        }
    }
}
