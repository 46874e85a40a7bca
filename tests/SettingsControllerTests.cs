/*
 * Checks the settings exposed by the shared controller fixture: four predefined sources with their
 * default, prerelease and version flags, the update interval and the language codes.
 */
using BELDERIX.IN.SoftwareManager.Common;
using System.Linq;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// Joining the Controllers collection puts these tests in one xUnit collection with the other
    /// controller tests, so they do not run in parallel with each other.
    /// </summary>
    [Collection("Controllers")]
    public class SettingsControllerTests
    {
        private readonly ControllerFixture fixture;

        public SettingsControllerTests(ControllerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ConfigXmlGivesTheDefaultServersLanguagesAndInterval()
        {
            var settings = fixture.Settings;

            Assert.Equal(new[] { "Standard", "Vorab", "Intern", "Fremd" }, settings.Sources.Select(s => s.Name));
            Assert.All(settings.Sources, s => Assert.True(s.IsDefault && s.IsBelderixSource));
            // Only the second and third sources show prereleases, and ShowAnyPrerelease is
            // expected to be true with this mix.
            Assert.Equal(new[] { false, true, true, false }, settings.Sources.Select(s => s.ShowPrereleases));
            Assert.All(settings.Sources, s => Assert.True(s.ShowAllVersions));
            Assert.True(settings.ShowAnyPrerelease);
            Assert.Equal(0, settings.Interval);
            Assert.Equal(new[] { "DE", "FR" }, settings.Sources[0].GetLanguages());
            // The same two codes the first source lists come back here as one string joined with a
            // comma and a space.
            Assert.Equal("DE, FR", settings.Languages.GetActiveLanguagesString());
        }
    }
}
