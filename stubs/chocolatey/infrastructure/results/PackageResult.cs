// Stand-in for chocolatey.lib, which no package registry serves: a listed package.
using NuGet;

namespace chocolatey.infrastructure.results
{
    /// <summary>
    /// A package and the address of the source it was listed or installed from.
    /// </summary>
    public class PackageResult
    {
        public PackageResult(IPackage package, string source)
        {
            Package = package;
            Source = source;
        }

        public IPackage Package { get; private set; }

        public string Source { get; private set; }
    }
}
