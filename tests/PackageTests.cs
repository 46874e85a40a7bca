using BELDERIX.IN.SoftwareManager.Common;
using chocolatey.infrastructure.results;
using NuGet;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// The rules behind the installed and outdated counts and the search box's filter.
    /// </summary>
    [Collection("Controllers")]
    public class PackageTests
    {
        private readonly ControllerFixture fixture;

        public PackageTests(ControllerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Theory]
        [InlineData("1.0.0", "1.1.0", true)]
        [InlineData("1.1.0", "1.1.0", false)]
        [InlineData("1.1.0", "1.0.0", false)]
        [InlineData("1.1.0-beta", "1.1.0", true)]
        [InlineData("1.1.0", "1.1.0-beta", false)]
        [InlineData("1.1.0", "", false)]
        [InlineData(null, "1.1.0", false)]
        public void UpdateIsAvailableOnlyForANewerVersionOfAnInstalledPackage(string installedVersion, string version, bool expected)
        {
            Package package = CreatePackage();
            package.InstalledVersion = installedVersion;
            package.Version = version;

            Assert.Equal(expected, package.UpdateAvailable);
        }

        [Fact]
        public void FilterHoldsTheTextsAndOutdatedWhileAnUpdateIsAvailable()
        {
            Package package = CreatePackage();
            string current = package.Filter;
            package.Version = "2.0.0";

            Assert.Contains("alpha", current);
            Assert.Contains("Karten", current);
            Assert.Contains("BELDERIX", current);
            Assert.DoesNotContain("outdated", current);
            Assert.Contains("outdated", package.Filter);
        }

        private Package CreatePackage()
        {
            IPackage package = PackageRepositoryFactory.Default.CreateRepository(fixture.Feed).FindPackage("alpha", SemanticVersion.Parse("1.0.0"));
            return new Package(new PackageResult(package, fixture.Feed), fixture.Logger, true);
        }
    }
}
