using System;

namespace BELDERIX.IN.SoftwareManager.UI.Models
{
    /// <summary>
    /// A running activity shown in the status bar; a blocking one keeps the UI busy.
    /// </summary>
    public class Activity
    {
        public Activity(string message, bool blocking)
        {
            Key = Guid.NewGuid().ToString();
            Message = message;
            Blocking = blocking;
        }

        /// <summary>
        /// Gets the key that is the activity's own.
        /// </summary>
        public string Key { get; private set; }

        public string Message { get; private set; }

        public bool Blocking { get; private set; }
    }
}
