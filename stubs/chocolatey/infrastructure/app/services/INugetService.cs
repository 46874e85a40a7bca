// Stand-in for chocolatey.lib, which no package registry serves: the newest versions of the
// installed packages.
using chocolatey.infrastructure.app.configuration;
using chocolatey.infrastructure.results;
using System;
using System.Collections.Concurrent;

namespace chocolatey.infrastructure.app.services
{
    public interface INugetService
    {
        /// <summary>
        /// Returns, keyed by id, the newest version in the enabled sources of each installed
        /// package, with a null Package where no source has it; changes nothing.
        /// </summary>
        ConcurrentDictionary<string, PackageResult> upgrade_noop(ChocolateyConfiguration configuration, Action<PackageResult> continueAction);
    }
}
