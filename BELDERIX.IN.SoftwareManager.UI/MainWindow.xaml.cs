/*
 * Runs the main window of a package manager. It creates a MainViewModel as the data context,
 * builds two ContentView instances (installed and available packages) and a LogView, and swaps
 * them into showDetailsContentControl as the navigation labels are clicked. Two flags record which
 * package view is active, and the F5 and F3 hot keys, Refresh and SelectedSourceChanged check them
 * to decide what to reload or search. Adding, editing or deleting a source sets
 * suspendSelectedSourceChanged while it runs, then rebuilds the available-package view models and
 * shows the available view again. View styles are read from Settings in the constructor and window
 * bounds when the window source is initialized; both are written back when the window closes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using BELDERIX.IN.SoftwareManager.UI.Enums;
using BELDERIX.IN.SoftwareManager.UI.Properties;
using BELDERIX.IN.SoftwareManager.UI.Views;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;

namespace BELDERIX.IN.SoftwareManager.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Logger named after the declaring type, fetched once per type through reflection.
        /// </summary>
        private static ILog systemLogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set while a source is added, edited or deleted, so that SelectedSourceChanged ignores
        /// selection changes during that time.
        /// </summary>
        private bool suspendSelectedSourceChanged = false;
        /// <summary>
        /// Set by ShowInstalledPackages and cleared by ShowAvailablePackages; Refresh reloads the
        /// installed list only while it is true.
        /// </summary>
        private bool installedPackagesViewIsActive = false;
        /// <summary>
        /// True only while the available view is shown; it gates F3 searching, the available part
        /// of Refresh and SelectedSourceChanged.
        /// </summary>
        private bool availablePackagesViewIsActive = false;

        private MainViewModel mainViewModel;

        /// <summary>
        /// One ContentView per list, each created once and reused; the available one is given a new
        /// view model every time it is shown.
        /// </summary>
        private ContentView availablePackagesView, installedPackagesView;
        private LogView logView;

        /// <summary>
        /// Order matters here: the view model must exist before the views are bound to its child
        /// models, and both views must exist before ShowInstalledFirstPackages puts the installed
        /// one into the content control.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            this.mainViewModel = new MainViewModel();
            this.DataContext = mainViewModel;
            // Lets the view model switch the window to the log view; the finalizer removes this
            // subscription.
            this.mainViewModel.UIStatus.GoToLog += this.ShowLogViewer;

            // If the stored name is empty or not a known ViewStyleEnum name, TryParse fails and
            // the default is used: Grid for installed, List for available.
            ViewStyleEnum installedViewStyle = Enum.TryParse(Settings.Default.InstalledViewStyle, out ViewStyleEnum installedViewStyleFromSettings) ? installedViewStyleFromSettings : ViewStyleEnum.Grid;
            ViewStyleEnum availableViewStyle = Enum.TryParse(Settings.Default.AvailableViewStyle, out ViewStyleEnum availableViewStyleFromSettings) ? availableViewStyleFromSettings : ViewStyleEnum.List;

            this.installedPackagesView = new ContentView(installedViewStyle);
            // Only the installed view gets its model now; the available view is bound later by
            // ShowAvailablePackagesView, using whichever source is then selected.
            this.installedPackagesView.SetViewModel(mainViewModel.InstalledPackagesViewModel);
            this.availablePackagesView = new ContentView(availableViewStyle);

            logView = new LogView(mainViewModel.UILogger);

            this.ShowInstalledFirstPackages();

            // Titelbar setzen
            WindowTitleLabel.Content = Properties.Resources.genModulName;
            InfoVersionLabel.Content = this.mainViewModel.GetAssemblyVersionString;

            this.AddHotKeys();
            Loaded += Window_Loaded;
        }

        /// <summary>
        /// Package loading is deferred until the window has loaded, so the constructor itself does
        /// no loading.
        /// </summary>
        private void Window_Loaded(object sender, EventArgs e)
        {
            mainViewModel.InstalledPackagesViewModel.ResetAndLoadPackages();
            mainViewModel.LoadAvailablePackagesViewModels();
        }

        ~MainWindow()
        {
            if (mainViewModel != null)
            {
                mainViewModel.UIStatus.GoToLog -= this.ShowLogViewer;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            LoadSizeAndLocation();
        }

        /// <summary>
        /// Settings are saved before the base handler raises Closing, so they are saved on every
        /// close attempt, including one that a Closing handler then cancels.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.SaveSizeAndLocation();
            base.OnClosing(e);
        }

        /// <summary>
        /// WindowState is set after the bounds, so a window stored as maximized still has the
        /// stored normal bounds to restore to.
        /// </summary>
        private void LoadSizeAndLocation()
        {
            this.Top = Settings.Default.Top;
            this.Left = Settings.Default.Left;
            this.Height = Settings.Default.Height;
            this.Width = Settings.Default.Width;
            if (Settings.Default.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void SaveSizeAndLocation()
        {
            // don't remember maximized or minimized position
            if (WindowState != WindowState.Normal)
            {
                // In maximized or minimized state RestoreBounds holds the normal-state rectangle,
                // which is stored instead; Maximized is true only for the maximized case, so a
                // minimized window reopens in normal state.
                Settings.Default.Top = RestoreBounds.Top;
                Settings.Default.Left = RestoreBounds.Left;
                Settings.Default.Height = RestoreBounds.Height;
                Settings.Default.Width = RestoreBounds.Width;
                Settings.Default.Maximized = WindowState == WindowState.Maximized;
            }
            else
            {
                Settings.Default.Top = this.Top;
                Settings.Default.Left = this.Left;
                Settings.Default.Height = this.Height;
                Settings.Default.Width = this.Width;
                Settings.Default.Maximized = false;
            }
            // save the view styles
            Settings.Default.InstalledViewStyle = installedPackagesView.GetViewStyle().ToString();
            // These enum names are what the constructor parses back on the next start.
            Settings.Default.AvailableViewStyle = availablePackagesView.GetViewStyle().ToString();
            // Without Save the values set above would last only for the current run.
            Settings.Default.Save();
        }

        /// <summary>
        ///   Das Event übernimmt das Editieren einer Datenquelle.
        /// </summary>
        /// <param name="sender">Empfängerobjekt</param>
        /// <param name="args">Allgemeines Event</param>
        public void SourceEditContex_Click(object sender, RoutedEventArgs args)
        {
            this.EditSelectedSource();
        }

        /// <summary>
        /// A double-click on a source does the same as the edit context menu entry.
        /// </summary>
        private void SourceListBox_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.EditSelectedSource();
        }

        /// <summary>Bearbeiten der aktuell ausgewählten Datenquelle.</summary>
        private void EditSelectedSource()
        {
            // With no selection there is no source to edit, so neither the flag nor the view is
            // touched.
            if (this.sourceListBox.SelectedIndex < 0)
            {
                return;
            }

            // Suspend the changed source event, while adding and editing sources.
            this.suspendSelectedSourceChanged = true;

            // The list box's selected index is used directly as an index into
            // SourcesViewModel.Sources, so both must list the sources in the same order.
            ServerDetailsWindow editServerDetailsWindow = new ServerDetailsWindow(mainViewModel.SourcesViewModel, this.mainViewModel.UIStatus, this.mainViewModel.SourcesViewModel.Sources[this.sourceListBox.SelectedIndex], mainViewModel.UILogger);
            // ShowDialog blocks until the dialog closes, so the rebuild below sees the result of
            // the edit.
            editServerDetailsWindow.ShowDialog();

            this.mainViewModel.InitAvailablePackagesViewModelsAndSources();

            this.ShowAvailablePackagesView();

            // resume the source changed event
            this.suspendSelectedSourceChanged = false;
        }


        /// <summary>
        ///   Das Event übernimmt das Hinzufügen einer neuen Datenquelle.
        /// </summary>
        /// <param name="sender">Empfängerobjekt</param>
        /// <param name="e">Allgemeines Event</param>
        private void SourceAddLabel_Click(object sender, MouseButtonEventArgs e)
        {
            // Suspend the changed source event, while adding and editing sources.
            this.suspendSelectedSourceChanged = true;

            // While busy, no dialog opens; the flag is cleared again before returning so later
            // selection changes are not ignored.
            if (mainViewModel.UIStatus.Busy)
            {
                this.suspendSelectedSourceChanged = false;
                return;
            }

            // Unlike the edit case, this constructor receives no existing source.
            ServerDetailsWindow addServerDetailsWindow = new ServerDetailsWindow(mainViewModel.SourcesViewModel, mainViewModel.UIStatus, mainViewModel.UILogger);
            addServerDetailsWindow.ShowDialog();

            this.mainViewModel.InitAvailablePackagesViewModelsAndSources();

            this.ShowAvailablePackagesView();

            // resume the source changed event
            this.suspendSelectedSourceChanged = false;
        }

        /// <summary>
        ///   Das Event übernimmt das Löschen einer Datenquelle.
        /// </summary>
        /// <param name="sender">Empfängerobjekt</param>
        /// <param name="args">Allgemeines Event</param>
        public async void SourceDeleteContext_Click(object sender, RoutedEventArgs args)
        {
            // Suspend the changed source event, while adding and editing sources.
            this.suspendSelectedSourceChanged = true;

            // The flag stays set across the await, so selection changes raised while the removal
            // runs are ignored.
            await this.mainViewModel.SourcesViewModel.RemoveSource(this.mainViewModel.SelectedSource);
            // Calls InitAvailablePackagesViewModels rather than the
            // InitAvailablePackagesViewModelsAndSources used after adding or editing.
            this.mainViewModel.InitAvailablePackagesViewModels();

            this.ShowAvailablePackagesView();

            // resume the source changed event
            this.suspendSelectedSourceChanged = false;
        }


        private void MainWindow_Close(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the application even if other windows are open; it closes each
            // window, which raises its Closing and Closed events.
            Application.Current.Shutdown();
        }

        private void MainWindow_Minimize(object sender, RoutedEventArgs e)
        {
            System.Windows.SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// DragMove lets the custom title bar move the window; WPF requires the left mouse button
        /// to be pressed when it is called.
        /// </summary>
        private void MainWindow_Drag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Add hotkeys to the window: F5 refreshes, F3 searches online.
        /// </summary>
        private void AddHotKeys()
        {
            // Each hot key is a new RoutedCommand with one key gesture, bound on the window; an
            // exception while registering is swallowed and leaves only the bindings added before
            // it.
            try
            {
                RoutedCommand newRefreshHotKey = new RoutedCommand();
                newRefreshHotKey.InputGestures.Add(new KeyGesture(Key.F5));
                this.CommandBindings.Add(new CommandBinding(newRefreshHotKey, HotKeyF5_EventHandler));

                RoutedCommand newForceSearchHotKey = new RoutedCommand();
                newForceSearchHotKey.InputGestures.Add(new KeyGesture(Key.F3));
                this.CommandBindings.Add(new CommandBinding(newForceSearchHotKey, HotKeyF3_EventHandler));
            }
            catch
            {
                // nothing
            }
        }

        /// <summary>
        /// Force the update for the current packages
        /// </summary>
        private void HotKeyF5_EventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Refresh itself decides which list, if any, to reload.
            Refresh();
            // Marking the event handled stops it from routing any further.
            e.Handled = true;
        }

        private void HotKeyF3_EventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // F3 acts only while the available view is shown; the null-conditional call below
            // skips it when no available-package view model is selected.
            if (!availablePackagesViewIsActive) 
            {
                return;
            }

            this.mainViewModel.SelectedAvailablePackagesViewModel?.SearchOnline();
        }

        /// <summary>
        /// Show the installed packages on start up.
        /// </summary>
        private void ShowInstalledFirstPackages()
        {
            this.ShowInstalledPackages();
        }

        /// <summary>
        /// Event handler for the navigation installed packages.
        /// </summary>
        private void NavigationInstalledPackages_Click(object sender, MouseButtonEventArgs e)
        {
            this.ShowInstalledPackages();
        }

        /// <summary>
        /// Event handler for the navigation available packages.
        /// </summary>
        private void NavigationAvialablePackages_Click(object sender, MouseButtonEventArgs e)
        {
            // When no source is selected yet, the first entry is selected so the available view
            // opens with a source.
            if (this.mainViewModel.SelectedSource == null && this.sourceListBox.Items.Count > 0)
            {
                this.sourceListBox.SelectedIndex = 0;
            }

            this.ShowAvailablePackages();
        }

        /// <summary>
        /// Event handler for the navigation log view.
        /// </summary>
        private void NavigationLogView_Click(object sender, MouseButtonEventArgs e)
        {
            this.ShowLogViewer();
        }

        /// <summary>
        /// Gives the label whose Name equals the argument a 3-unit bottom border,
        /// Thickness(0,0,0,3), and sets the other two to zero; a name that matches none clears all
        /// three.
        /// </summary>
        private void HandleBorderNavigationLabels(string name)
        {
            this.navigationInstalledPackagesLabel.BorderThickness = GetBorderThickness(this.navigationInstalledPackagesLabel.Name == name);
            this.navigationAvialablePackagesLabel.BorderThickness = GetBorderThickness(this.navigationAvialablePackagesLabel.Name == name);
            this.navigationLogViewLabel.BorderThickness = GetBorderThickness(this.navigationLogViewLabel.Name == name);
        }

        private Thickness GetBorderThickness(bool isActiv)
        {
            if (isActiv)
            {
                return new Thickness(0, 0, 0, 3);
            }

            return new Thickness(0, 0, 0, 0);
        }

        private void ShowInstalledPackages()
        {
            // ShowServers is set to true only by ShowAvailablePackages; the other views set it to
            // false.
            this.mainViewModel.ShowServers = false;
            this.showDetailsContentControl.Content = this.installedPackagesView;

            this.HandleBorderNavigationLabels(this.navigationInstalledPackagesLabel.Name);

            this.installedPackagesViewIsActive = true;
            this.availablePackagesViewIsActive = false;
        }

        private void ShowAvailablePackages()
        {
            this.mainViewModel.ShowServers = true;
            // Binds the reused view to the currently selected source's view model before showing
            // it.
            this.ShowAvailablePackagesView();

            this.HandleBorderNavigationLabels(this.navigationAvialablePackagesLabel.Name);

            this.installedPackagesViewIsActive = false;
            this.availablePackagesViewIsActive = true;
        }

        private void ShowLogViewer()
        {
            // The log view clears the available flag, so F3 is ignored there; the installed flag
            // stays, so after leaving the installed view F5 still reloads that list.
            this.mainViewModel.ShowServers = false;
            this.showDetailsContentControl.Content = this.logView;

            this.HandleBorderNavigationLabels(navigationLogViewLabel.Name);

            this.availablePackagesViewIsActive = false;
        }

        /// <summary>
        /// Each guard returns early: no sources, nothing shown yet, available view not active, or a
        /// source operation in progress. Only when all of them pass is the available view rebound
        /// to the new selection.
        /// </summary>
        private void SelectedSourceChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.sourceListBox.Items.Count == 0)
            {
                return;
            }

            if (this.showDetailsContentControl.Content == null)
            {
                return;
            }

            if (!this.availablePackagesViewIsActive)
            {
                return;
            }

            if (this.suspendSelectedSourceChanged)
            {
                return;
            }

            this.ShowAvailablePackagesView();
        }

        private void ShowAvailablePackagesView()
        {
            // The current SelectedAvailablePackagesViewModel is passed as is, so the one
            // ContentView shows whichever source is selected.
            this.availablePackagesView.SetViewModel(this.mainViewModel.SelectedAvailablePackagesViewModel);
            this.showDetailsContentControl.Content = this.availablePackagesView;
        }

        /// <summary>
        /// Does nothing while busy. The show methods never leave both flags true, so at most one
        /// list is reloaded per call.
        /// </summary>
        internal void Refresh()
        {
            if (mainViewModel.UIStatus.Busy)
            {
                return;
            }

            if (installedPackagesViewIsActive)
            {
                mainViewModel.InstalledPackagesViewModel.ResetAndLoadPackages();
            }

            if (availablePackagesViewIsActive)
            {
                mainViewModel.SelectedAvailablePackagesViewModel?.ResetAndLoadPackages();
            }
        }
    }
}
