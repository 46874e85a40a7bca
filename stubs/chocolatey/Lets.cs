// Stand-in for chocolatey.lib, which no package registry serves: only the members that the
// project calls, written from its callers. The package work is handed to NuGet.Core.
namespace chocolatey
{
    /// <summary>
    /// The entry point that hands out the chocolatey object.
    /// </summary>
    public static class Lets
    {
        /// <summary>
        /// Returns a new <see cref="chocolatey.GetChocolatey"/>.
        /// </summary>
        public static GetChocolatey GetChocolatey()
        {
            return new GetChocolatey();
        }
    }
}
