/*
 * Checks how the sources view model combines the configured default sources with sources added
 * through the controller, and what the controller stores afterwards. The constructor calls
 * UseNewInstallFolder on the fixture before every test.
 */
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    [Collection("Controllers")]
    public class SourcesViewModelTests
    {
        private readonly ControllerFixture fixture;

        public SourcesViewModelTests(ControllerFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance of this class for each test, so this call runs before
            // every test.
            fixture.UseNewInstallFolder();
        }

        [Fact]
        public async Task ConfigDefaultsAreMergedWithTheStoredSources()
        {
            await fixture.Controller.AddSourceAsync("Eigene", fixture.Root);
            // Standard is added with Root as its address even though a default source of that name
            // already exists.
            await fixture.Controller.AddSourceAsync("Standard", fixture.Root);

            SourcesViewModel sources = new SourcesViewModel(fixture.Settings, new UIStatus(), fixture.Logger);

            // The defaults come first in their configured order, and the extra stored source
            // follows them.
            Assert.Equal(new[] { "Standard", "Vorab", "Intern", "Fremd", "Eigene" }, sources.Sources.Select(s => s.Name));
            Assert.Equal(fixture.Feed, sources.Sources[0].Adress);
            Assert.True(sources.Sources[1].ShowPrereleases);
            // Sorting makes the check independent of stored order; only Eigene and Standard
            // include their addresses, and Standard keeps the feed address rather than Root.
            Assert.Equal(new[] { "Eigene=" + fixture.Root, "Fremd", "Intern", "Standard=" + fixture.Feed, "Vorab" },
                fixture.Controller.GetSources(fixture.Settings).Select(s => s.Name == "Eigene" || s.Name == "Standard" ? s.Name + "=" + s.Adress : s.Name).OrderBy(s => s));
        }
    }
}
