/*
 * Builds and wires together the view models behind the main window. The constructor creates the
 * logger, the settings and NuGet controllers, one UIStatus shared by every child view model, the
 * sources, the installed list and one available-packages view model per source, keyed by source
 * name. The UIStatus events ReloadAll and RequestReloadBySource are routed to reloads of the
 * installed list plus all available lists or the matching ones. The Init methods rebuild the
 * per-source view models after sources change and then start their loads.
 */
using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Controller;
using BELDERIX.IN.SoftwareManager.UI.Logging;
using System.Collections.Generic;
using System.Linq;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public sealed class MainViewModel : NotifyPropertyChanged
    {
        private UIStatus uIStatus;
        public UILogger UILogger { get; set; }
        private SettingsController settingsController;
        private NuGetController nuGetController;

        public string GetAssemblyVersionString => settingsController.GetAssemblyVersionString();

        public InstalledPackagesViewModel InstalledPackagesViewModel { get; private set; }
        public SourcesViewModel SourcesViewModel { get; private set; }

        /// <summary>
        /// Looks up the view model by the selected source's Name and returns null when no source is
        /// selected; the source must have existed when CreateAvailablePackagesViewModels last ran,
        /// otherwise the indexer throws KeyNotFoundException.
        /// </summary>
        public AvailablePackagesViewModel SelectedAvailablePackagesViewModel
        {
            get
            {
                if (selectedSource is null) return null;
                return AvailablePackagesViewModels[selectedSource.Name];
            }
        }

        /// <summary>
        /// Keyed by Source.Name with case-sensitive matching, and replaced as a whole each time
        /// CreateAvailablePackagesViewModels runs.
        /// </summary>
        private Dictionary<string, AvailablePackagesViewModel> AvailablePackagesViewModels;

        public UIStatus UIStatus
        {
            get => uIStatus;
            private set
            {
                uIStatus = value;
                OnPropertyChanged("UIStatus");
            }
        }

        private bool showServers;
        public bool ShowServers
        {
            get => showServers;
            set
            {
                showServers = value;
                OnPropertyChanged("ShowServers");
            }
        }

        private Source selectedSource;
        public Source SelectedSource
        {
            get => selectedSource;
            set
            {
                selectedSource = value;
                OnPropertyChanged("SelectedSource");
            }
        }

        private string activeLanguagesString;
        public string ActiveLanguagesString
        {
            get => activeLanguagesString;
            private set
            {
                activeLanguagesString = value;
                OnPropertyChanged("ActiveLanguagesString");
            }
        }

        public MainViewModel()
        {
            UILogger = new UILogger();
            // The order matters. Settings come first because the NuGet interval and the active
            // languages come from them. UIStatus is created before the child view models, which
            // all share it. SourcesViewModel is created before the installed and per-source views,
            // which read its Sources.
            settingsController = SettingsController.GetInstance(UILogger);
            ActiveLanguagesString = settingsController.Languages.GetActiveLanguagesString();
            nuGetController = NuGetController.GetInstance(UILogger);
            nuGetController.Interval = settingsController.Interval;
            UIStatus = new UIStatus();
            UIStatus.ReloadAll += ReloadAll;
            UIStatus.RequestReloadBySource += RequestReloadBySource;
            SourcesViewModel = new SourcesViewModel(settingsController, UIStatus, UILogger);
            InstalledPackagesViewModel = new InstalledPackagesViewModel(SourcesViewModel, UIStatus, UILogger);
            CreateAvailablePackagesViewModels();
        }

        ~MainViewModel()
        {
            if(UIStatus != null) {
                UIStatus.ReloadAll -= ReloadAll;
                UIStatus.RequestReloadBySource -= RequestReloadBySource;
            }
        }

        internal void InitAvailablePackagesViewModels()
        {
            CreateAvailablePackagesViewModels();
            LoadAvailablePackagesViewModels();
        }

        internal void CreateAvailablePackagesViewModels()
        {
            // A fresh dictionary drops the view models of removed or renamed sources; Add throws
            // ArgumentException if two sources have exactly the same Name.
            AvailablePackagesViewModels = new Dictionary<string, AvailablePackagesViewModel>();
            foreach (Source source in SourcesViewModel.Sources)
            {
                AvailablePackagesViewModels.Add(source.Name, new AvailablePackagesViewModel(source, uIStatus, UILogger));
            }
        }

        internal void LoadAvailablePackagesViewModels()
        {
            foreach (KeyValuePair<string, AvailablePackagesViewModel> vm in AvailablePackagesViewModels)
            {
                // The returned task is not awaited, so the loads for all sources run side by side
                // and this method returns once they have started.
                vm.Value.ResetAndLoadPackages();
            }
        }

        internal void InitAvailablePackagesViewModelsAndSources()
        {
            // Sources are reloaded first so that the rebuilt view models match the current source
            // list.
            SourcesViewModel.LoadSources();
            InitAvailablePackagesViewModels();
        }

        internal void ReloadAll()
        {
            // Started without awaiting, as above; each view model's own lock and Busy check decide
            // whether it actually reloads.
            InstalledPackagesViewModel.ResetAndLoadPackages();
            AvailablePackagesViewModels.ToList().ForEach(a => a.Value.ResetAndLoadPackages());
        }

        internal void RequestReloadBySource(string source)
        {
            InstalledPackagesViewModel.ResetAndLoadPackages();
            // The Name match is exact and case-sensitive, and the installed list is reloaded
            // whichever source is named.
            AvailablePackagesViewModels.Where(a => a.Value.Source.Name == source).ToList().ForEach(a => a.Value.ResetAndLoadPackages());
        }
    }
}
