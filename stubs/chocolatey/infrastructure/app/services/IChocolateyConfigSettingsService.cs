// Stand-in for chocolatey.lib, which no package registry serves: the stored sources.
using chocolatey.infrastructure.app.configuration;
using System.Collections.Generic;

namespace chocolatey.infrastructure.app.services
{
    public interface IChocolateyConfigSettingsService
    {
        /// <summary>
        /// Returns the stored sources.
        /// </summary>
        IEnumerable<ChocolateySource> source_list(ChocolateyConfiguration configuration);
    }
}
