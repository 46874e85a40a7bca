using BELDERIX.IN.SoftwareManager.Common.Extensions;
using BELDERIX.IN.SoftwareManager.UI.Models;
using BELDERIX.IN.SoftwareManager.UI.ViewModels;
using System;

namespace BELDERIX.IN.SoftwareManager.UI.Extensions
{
    public static class UIStatusExtensions
    {
        /// <summary>
        /// Sets the activity now and the status available again when the returned object is disposed.
        /// </summary>
        public static IDisposable UseSetActivity(this UIStatus uIStatus, string message, bool blocking = false)
        {
            Activity activity = uIStatus.SetActivity(message, blocking);
            return new DisposeAction(() => uIStatus.SetAvailable(activity));
        }
    }
}
