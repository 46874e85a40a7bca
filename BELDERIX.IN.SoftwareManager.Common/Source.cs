using BELDERIX.IN.SoftwareManager.Common.Controller;
using chocolatey.infrastructure.app.configuration;
using System.Collections.Generic;

namespace BELDERIX.IN.SoftwareManager.Common
{
    /// <summary>
    /// A package source, stored in chocolatey or given in the config.xml.
    /// </summary>
    public class Source
    {
        private readonly SettingsController settingsController;

        /// <summary>
        /// Initializes a new instance of the <see cref="Source"/> class from a stored chocolatey source.
        /// </summary>
        public Source(ChocolateySource chocolateySource, SettingsController settingsController) : this(chocolateySource.Id, chocolateySource.Value, settingsController)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Source"/> class with the "default"
        /// visibility: no prereleases, all versions.
        /// </summary>
        public Source(string name, string adress, SettingsController settingsController)
        {
            this.Name = name;
            this.Adress = adress;
            this.settingsController = settingsController;
        }

        public string Name { get; private set; }

        public string Adress { get; private set; }

        public bool ShowPrereleases { get; set; } = false;

        public bool ShowAllVersions { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the source is one of the config.xml's servers.
        /// </summary>
        public bool IsDefault { get; set; }

        public bool IsBelderixSource { get; set; }

        /// <summary>
        /// Gets the active languages in upper case.
        /// </summary>
        public List<string> GetLanguages()
        {
            return this.settingsController.Languages.ActiveLanguages;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
