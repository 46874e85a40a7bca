/*
 * xUnit tests that call NuGetController as the view models do, against the fixture's folder feed.
 * Every test starts with an empty chocolatey install folder and no chocolatey sources, because
 * xUnit builds a new instance per test and the constructor switches folders. The tests cover
 * listing installed and available packages with their newest versions, language filtering, search,
 * and concurrent failures. They also cover install, update, uninstall, source changes and the
 * connection test. The expected versions follow from the fixture's feed: alpha 1.0.0, 1.1.0 and
 * 2.0.0-beta, beta 1.0.0 and gamma 1.0.0.
 */
using BELDERIX.IN.SoftwareManager.Common;
using BELDERIX.IN.SoftwareManager.Common.Controller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// The package and source jobs, called on NuGetController as the view models call them.
    /// </summary>
    [Collection("Controllers")]
    public class NuGetControllerTests
    {
        private readonly ControllerFixture fixture;
        private readonly NuGetController controller;

        public NuGetControllerTests(ControllerFixture fixture)
        {
            this.fixture = fixture;
            this.controller = fixture.Controller;
            // Without this, packages and sources installed by an earlier test would leak into this
            // one.
            fixture.UseNewInstallFolder();
        }

        [Fact]
        public async Task InstalledPackagesAreListedWithTheirNewestVersions()
        {
            // The newest-version lookup searches only the enabled chocolatey sources. In the fresh
            // folder there are none until this one is added.
            await controller.AddSourceAsync("Standard", fixture.Feed);
            await controller.InstallPackageAsync("alpha", "1.0.0", fixture.Feed);
            await controller.InstallPackageAsync("gamma", "1.0.0", fixture.Feed);

            List<Package> installed = await controller.GetInstalledPackagesAsync();
            List<Package> latest = await controller.GetLatestVersionOfInstalledPackagesAsync(false);
            List<Package> latestWithPrereleases = await controller.GetLatestVersionOfInstalledPackagesAsync(true);

            Assert.Equal(new[] { "alpha", "gamma" }, installed.Select(p => p.Id).OrderBy(id => id));
            Package alpha = installed.Single(p => p.Id == "alpha");
            Assert.Equal("1.0.0", alpha.InstalledVersion);
            Assert.Equal(fixture.Feed, alpha.Source);
            // Copies the newest release into the installed entry, so UpdateAvailable compares
            // 1.0.0 with 1.1.0 and is true.
            alpha.Version = latest.Single(p => p.Id == "alpha").Version;
            Assert.Equal("1.1.0", alpha.Version);
            Assert.True(alpha.UpdateAvailable);
            // With prereleases allowed, 2.0.0-beta outranks 1.1.0.
            Assert.Equal("2.0.0-beta", latestWithPrereleases.Single(p => p.Id == "alpha").Version);
        }

        [Fact]
        public async Task SourcePackagesAreFilteredByLanguageAndShowTheInstalledVersion()
        {
            Source source = fixture.Settings.Sources.Single(s => s.Name == "Standard");
            // Installs without adding a chocolatey source. The installed version shown in the
            // listing therefore comes from the local install, not from a source setting.
            await controller.InstallPackageAsync("alpha", "1.0.0", fixture.Feed);

            List<Package> packages = await controller.GetPackagesAsync(source.Adress, 51, source.GetLanguages(), false);
            List<Package> prereleases = await controller.GetPackagesAsync(source.Adress, 51, source.GetLanguages(), true);
            // A page size of 1 with no languages must still yield exactly one package.
            List<Package> firstOnly = await controller.GetPackagesAsync(source.Adress, 1, new List<string>(), false);

            // beta has language en and is expected to drop out. gamma has no language and stays.
            Assert.Equal(new[] { "alpha", "gamma" }, packages.Select(p => p.Id).OrderBy(id => id));
            Package alpha = packages.Single(p => p.Id == "alpha");
            Assert.Equal("1.1.0", alpha.Version);
            Assert.Equal("1.0.0", alpha.InstalledVersion);
            Assert.Equal("2.0.0-beta", prereleases.Single(p => p.Id == "alpha").Version);
            Assert.Single(firstOnly);
        }

        [Fact]
        public async Task SearchFindsThePackagesThatMatchTheQuery()
        {
            // gis appears only in beta's tags, so a match through the tags returns beta alone.
            List<Package> found = await controller.SearchPackagesAsync("gis", fixture.Feed, 51, false);

            Assert.Equal("beta", Assert.Single(found).Id);
        }

        [Fact]
        public async Task ListsRunAtTheSameTimeReportOnlyTheirOwnFailure()
        {
            string broken = Path.Combine(fixture.Root, "broken");
            Directory.CreateDirectory(broken);
            // Text under a package file name, so reading this feed fails while the real feed
            // works.
            File.WriteAllText(Path.Combine(broken, "kaputt.1.0.0.nupkg"), "kein Paket");

            // The stub reports failures only through the logger and the process-wide
            // Environment.ExitCode. Many rounds of four failing and four working calls give the
            // calls many interleavings in which one call's failure could show up in another.
            // Failing calls must give null and working ones a list.
            for (int round = 0; round < 150; round++)
            {
                List<Task<List<Package>>> failing = Enumerable.Range(0, 4).Select(i => controller.GetServerPackageVersionsAsync("kaputt", false, broken)).ToList();
                List<Task<List<Package>>> working = Enumerable.Range(0, 4).Select(i => controller.GetServerPackageVersionsAsync("alpha", false, fixture.Feed)).ToList();
                await Task.WhenAll(failing.Concat(working));

                Assert.All(failing, task => Assert.Null(task.Result));
                Assert.All(working, task => Assert.NotNull(task.Result));
            }
        }

        [Fact]
        public async Task ChosenVersionIsInstalledOverTheInstalledOne()
        {
            List<Package> versions = await controller.GetServerPackageVersionsAsync("alpha", false, fixture.Feed);
            // Three versions with prereleases, against the two releases 1.0.0 and 1.1.0 without.
            List<Package> withPrereleases = await controller.GetServerPackageVersionsAsync("alpha", true, fixture.Feed);
            await controller.InstallPackageAsync("alpha", "1.0.0", fixture.Feed);

            // alpha is already installed, so the stub updates it in place. It keeps one lib/alpha
            // folder, which is why a single installed entry with 1.1.0 is expected.
            bool installed = await controller.InstallPackageAsync("alpha", "1.1.0", fixture.Feed);

            Assert.Equal(new[] { "1.0.0", "1.1.0" }, versions.Select(p => p.Version).OrderBy(v => v));
            Assert.Equal(3, withPrereleases.Count);
            Assert.True(installed);
            Assert.Equal("1.1.0", Assert.Single(await controller.GetInstalledPackagesAsync()).InstalledVersion);
        }

        [Fact]
        public async Task InstallInstallsThePackageAndReportsIt()
        {
            bool installed = await controller.InstallPackageAsync("beta", "1.0.0", fixture.Feed);

            Assert.True(installed);
            Assert.Equal("beta", Assert.Single(await controller.GetInstalledPackagesAsync()).Id);
            Assert.Contains(fixture.Logger.Informations, m => m.Contains("beta"));
        }

        [Fact]
        public async Task InstallOfAnIdThatNoSourceHoldsFails()
        {
            bool installed = await controller.InstallPackageAsync("missing", "1.0.0", fixture.Feed);

            Assert.False(installed);
            Assert.Contains(fixture.Logger.Errors, m => m.Contains("missing"));
            // The stub's failure path sets Environment.ExitCode to 1, so this checks that the
            // controller leaves the exit code at 0 after a failed install.
            Assert.Equal(0, Environment.ExitCode);
            Assert.Empty(await controller.GetInstalledPackagesAsync());
        }

        [Fact]
        public async Task UpdateTakesTheNewestVersionOfTheEnabledSources()
        {
            // An upgrade with no source address uses every enabled source, so the feed must be
            // registered first.
            await controller.AddSourceAsync("Standard", fixture.Feed);
            await controller.InstallPackageAsync("alpha", "1.0.0", fixture.Feed);

            bool updated = await controller.UpdatePackageAsync("alpha", false);
            string release = Assert.Single(await controller.GetInstalledPackagesAsync()).InstalledVersion;
            // The second update allows prereleases, which moves alpha from 1.1.0 to 2.0.0-beta.
            bool updatedToPrerelease = await controller.UpdatePackageAsync("alpha", true);

            Assert.True(updated);
            Assert.Equal("1.1.0", release);
            Assert.True(updatedToPrerelease);
            Assert.Equal("2.0.0-beta", Assert.Single(await controller.GetInstalledPackagesAsync()).InstalledVersion);
        }

        [Fact]
        public async Task UninstallRemovesThePackageAndFailsForOneNotInstalled()
        {
            await controller.InstallPackageAsync("beta", "1.0.0", fixture.Feed);

            bool uninstalled = await controller.UninstallPackageAsync("beta");
            // beta is gone by now, so this uninstall fails. It must report false and still leave
            // the exit code at 0.
            bool uninstalledAgain = await controller.UninstallPackageAsync("beta");

            Assert.True(uninstalled);
            Assert.Empty(await controller.GetInstalledPackagesAsync());
            Assert.False(uninstalledAgain);
            Assert.Equal(0, Environment.ExitCode);
        }

        [Fact]
        public async Task SourcesAreAddedUpdatedAndRemoved()
        {
            bool added = await controller.AddSourceAsync("Neu", fixture.Feed);
            List<string> afterAdd = controller.GetSources(fixture.Settings).Select(s => s.Name + "=" + s.Adress).ToList();
            // The rename must replace the entry rather than add a second one: afterUpdate holds
            // only Umbenannt with the new address.
            bool updated = await controller.UpdateSourceAsync("Neu", "Umbenannt", fixture.Root);
            List<string> afterUpdate = controller.GetSources(fixture.Settings).Select(s => s.Name + "=" + s.Adress).ToList();
            bool removed = await controller.RemoveSourceAsync("Umbenannt");
            // The stub fails a remove for a name it does not hold, so this must give false.
            bool removedAgain = await controller.RemoveSourceAsync("Umbenannt");

            Assert.True(added && updated && removed);
            Assert.Equal(new[] { "Neu=" + fixture.Feed }, afterAdd);
            Assert.Equal(new[] { "Umbenannt=" + fixture.Root }, afterUpdate);
            Assert.Empty(controller.GetSources(fixture.Settings));
            Assert.False(removedAgain);
        }

        [Fact]
        public async Task ConnectionTestNeedsAFeedWithPackages()
        {
            string empty = Path.Combine(fixture.Root, "empty");
            Directory.CreateDirectory(empty);

            // A folder that holds packages passes. An empty folder and a folder that does not
            // exist both fail.
            Assert.True(await controller.TestConnectionAsync(fixture.Feed));
            Assert.False(await controller.TestConnectionAsync(empty));
            Assert.False(await controller.TestConnectionAsync(Path.Combine(fixture.Root, "missing")));
        }
    }
}
