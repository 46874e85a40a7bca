/*
 * Checks the properties of Package that depend on its versions: UpdateAvailable, FooterStatus and
 * Filter. Each is read on alpha 1.0.0 from the fixture feed, and each test then changes its
 * versions. The cases include prerelease ordering and empty or null versions.
 */
using BELDERIX.IN.SoftwareManager.Common;
using chocolatey.infrastructure.results;
using NuGet;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// The rules behind the installed and outdated counts, the boxes view's footer and the search box's filter.
    /// </summary>
    [Collection("Controllers")]
    public class PackageTests
    {
        private readonly ControllerFixture fixture;

        public PackageTests(ControllerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Under semantic versioning 1.1.0-beta sorts below 1.1.0, so only beta to release counts
        /// as an update. An empty newest version or a null installed version never gives one.
        /// </summary>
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
        public void FooterStatusIsZeroForAnInstalledPackageAndOneOtherwise()
        {
            Package package = CreatePackage();
            // The package from CreatePackage counts as installed until InstalledVersion is cleared
            // on the next line.
            string installed = package.FooterStatus;
            package.InstalledVersion = null;

            Assert.Equal("0", installed);
            Assert.Equal("1", package.FooterStatus);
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
            // An exact id and version lookup in the folder feed, giving the alpha 1.0.0 package
            // built by the fixture.
            IPackage package = PackageRepositoryFactory.Default.CreateRepository(fixture.Feed).FindPackage("alpha", SemanticVersion.Parse("1.0.0"));
            return new Package(new PackageResult(package, fixture.Feed), fixture.Logger, true);
        }
    }
}
