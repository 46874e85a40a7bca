// Stand-in for chocolatey.lib, which no package registry serves: a stored source.
namespace chocolatey.infrastructure.app.configuration
{
    /// <summary>
    /// A package source: its name, address and whether it is disabled.
    /// </summary>
    public class ChocolateySource
    {
        public string Id { get; set; }

        public string Value { get; set; }

        public bool Disabled { get; set; }
    }
}
