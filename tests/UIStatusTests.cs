/*
 * Exercises UIStatus activities, which UseSetActivity opens and which are released by disposing
 * the returned token. Only an activity opened with the extra true argument makes the status busy.
 * The message of the latest open activity is shown.
 */
using BELDERIX.IN.SoftwareManager.UI.Extensions;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System;
using Xunit;

namespace BELDERIX.IN.SoftwareManager.Tests
{
    /// <summary>
    /// The busy and progress rules that keep operations from overlapping.
    /// </summary>
    public class UIStatusTests
    {
        [Fact]
        public void OnlyABlockingActivityMakesTheStatusBusy()
        {
            UIStatus status = new UIStatus();

            IDisposable loading = status.UseSetActivity("Laden");
            // Read before the blocking activity starts, because a plain activity alone must not
            // make the status busy.
            bool busyWhileLoading = status.Busy;
            IDisposable installing = status.UseSetActivity("Installieren", true);

            Assert.False(busyWhileLoading);
            Assert.True(status.Busy);
            Assert.True(status.ProgressIsVisible);
            installing.Dispose();
            Assert.False(status.Busy);
            // Releasing the blocking activity clears Busy, and the message of the activity still
            // open is shown again.
            Assert.Equal("Laden", status.BusyMessage);
            loading.Dispose();
            Assert.False(status.ProgressIsVisible);
            // With no activity left, the message falls back to an empty string.
            Assert.Equal(string.Empty, status.BusyMessage);
        }

        [Fact]
        public void ReleasingAnActivityTwiceDoesNothing()
        {
            UIStatus status = new UIStatus();
            IDisposable first = status.UseSetActivity("Erste", true);
            IDisposable second = status.UseSetActivity("Zweite", true);

            first.Dispose();
            // The second Dispose of the same token must not release the other activity; if it did,
            // Busy would be false below.
            first.Dispose();

            Assert.True(status.Busy);
            Assert.Equal("Zweite", status.BusyMessage);
            second.Dispose();
            Assert.False(status.Busy);
        }
    }
}
