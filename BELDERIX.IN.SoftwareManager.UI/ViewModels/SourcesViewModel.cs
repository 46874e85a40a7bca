using BELDERIX.API.Core.Logging;
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Controller;
using BELDERIX.IN.SoftwareManager.UI.Extensions;
using BELDERIX.IN.SoftwareManager.UI.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public class SourcesViewModel : NotifyPropertyChanged
    {
        private UIStatus uIStatus;
        private ObservableCollection<Source> sources;
        private SettingsController configuration;

        private NuGetController nuGetController;

        public ObservableCollection<Source> Sources
        {
            get => sources;
            set { sources = value; OnPropertyChanged(nameof(Sources)); }
        }

        public UIStatus UIStatus { get => uIStatus; private set { uIStatus = value; OnPropertyChanged(nameof(UIStatus)); } }

        public SourcesViewModel(SettingsController configuration, UIStatus uIStatus, ILogger uILogger)
        {
            this.configuration = configuration;
            UIStatus = uIStatus;
            this.nuGetController = NuGetController.GetInstance(uILogger);
            LoadSources();
        }

        internal void LoadSources()
        {
            // A missing configured list is treated as empty, so only the sources found locally are
            // shown.
            var defaultSources = configuration.Sources;
            if (defaultSources == null)
                defaultSources = new List<Source>();

            var locals = nuGetController.GetSources(configuration);

            //there is no way to set the prerelease flag as a default, we do this manually by finding one connection matching the default and applying the prerelease flag
            foreach (var defaultSource in defaultSources)
            {
                // An exact match on name and address is replaced by the configured entry, because
                // the configured entry carries the prerelease flag that the stored source cannot
                // hold.
                var local = locals.FirstOrDefault(s => s.Adress == defaultSource.Adress && s.Name == defaultSource.Name);
                //the source already exists, replace it with the default source
                if (local != null)
                {
                    locals.Remove(local);//remove it, so we dont add it again below
                    locals.Add(defaultSource);
                }
                else//there is no source with this exact name and adress
                {
                    //check if there is a source with the same name
                    var sameName = locals.FirstOrDefault(s => s.Name == defaultSource.Name);
                    if (sameName != null)
                    {
                        //remove it and add it again. Nuget Packman has no function to update a nuget source
                        nuGetController.RemoveSourceAsync(sameName.Name).Wait();
                        locals.Remove(sameName);
                    }

                    //add the new default
                    nuGetController.AddSourceAsync(defaultSource.Name, defaultSource.Adress).Wait();
                    locals.Add(defaultSource);
                }
            }

            // Default sources are listed first; apart from that, the order is not set here.
            Sources = new ObservableCollection<Source>(locals.OrderByDescending(s => s.IsDefault));
        }

        /// <summary>
        /// This function returns whether or not ANY source with specified adress has prereleases set to show
        /// </summary>
        /// <param name="sourceAdress"></param>
        /// <returns></returns>
        internal bool ArePrereleasesActiveForSource(string sourceAdress)
        {
            if (string.IsNullOrEmpty(sourceAdress))
                return false;

            // Several entries can share one address, so one entry with prereleases on is enough.
            return Sources.Count(s => s.Adress == sourceAdress && s.ShowPrereleases) > 0;
        }

        internal async Task RemoveSource(Source selectedSource)
        {
            if (selectedSource == null || UIStatus.Busy)
                return;

            using (UIStatus.UseSetActivity(string.Format(Resources.RemovingServer, selectedSource.Name), true))
            {
                await nuGetController.RemoveSourceAsync(selectedSource.Name);
                // Reloads while still busy, so the list is rebuilt before the blocking state ends.
                LoadSources();
            }
        }

        internal async Task AddSource(string serverName, string serverAdress)
        {
            using (UIStatus.UseSetActivity(Resources.StatusSavingServerSettings, true))
            {
                await nuGetController.AddSourceAsync(serverName, serverAdress);
                LoadSources();
            }
        }

        internal async Task UpdateSource(string serverNameOld, string serverNameNew, string serverAdress)
        {
            using (UIStatus.UseSetActivity(Resources.StatusSavingServerSettings, true))
            {
                await nuGetController.UpdateSourceAsync(serverNameOld, serverNameNew, serverAdress);
                LoadSources();
            }
        }

        internal async Task<bool> TestConnection(string serverAdress)
        {
            using (UIStatus.UseSetActivity(Resources.StatusTestServerConnection, true))
            {
                if (await nuGetController.TestConnectionAsync(serverAdress))
                    return true;
                else
                    return false;
            }
        }
    }
}
