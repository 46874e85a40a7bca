/*
 * Tracks running activities by key and derives the shared busy state from them. SetActivity
 * registers an activity, shows its message and the progress indicator, and sets Busy when it is
 * blocking. SetAvailable removes it again. Busy stays set while any blocking activity remains, and
 * everything clears when none are left.
 */
using BELDERIX.IN.SoftwareManager.UI.Models;
using System.Collections.Generic;
using System.Linq;

namespace BELDERIX.IN.SoftwareManager.UI.ViewModels
{
    public class UIStatus : NotifyPropertyChanged
    {
        /// <summary>
        /// Public callbacks assigned from outside; the package view models call ReloadAll after a
        /// successful change and GoToLog after a failure.
        /// </summary>
        public System.Action ReloadAll;
        public System.Action<string> RequestReloadBySource;
        public System.Action GoToLog;

        object lockObject = new object();

        Dictionary<string, Activity> activities = new Dictionary<string, Activity>();
        bool busy = false;
        string busyMessage = string.Empty;
        bool progressIsVisible = false;
        public bool Busy { get => busy; private set { busy = value; OnPropertyChanged(nameof(Busy)); } }
        public string BusyMessage { get => busyMessage; private set { busyMessage = value; OnPropertyChanged(nameof(BusyMessage)); } }
        public bool ProgressIsVisible { get => progressIsVisible; private set { progressIsVisible = value; OnPropertyChanged(nameof(ProgressIsVisible)); } }
        public Activity SetActivity(string message, bool blocking)
        {
            if (blocking)
                Busy = true;

            var activity = new Activity(message, blocking);
            // Dictionary.Add throws ArgumentException if an activity with the same key is already
            // registered.
            activities.Add(activity.Key, activity);
            BusyMessage = message;
            ProgressIsVisible = true;

            return activity;
        }

        public void SetAvailable(Activity activity)
        {
            lock (lockObject)
            {
                // Unknown or already removed activities are ignored, so removing one twice does
                // nothing.
                if (!activities.ContainsKey(activity.Key))
                    return;

                activities.Remove(activity.Key);
                if (activities.Count == 0)
                {
                    Busy = false;
                    BusyMessage = string.Empty;
                    ProgressIsVisible = false;
                }
                else
                {
                    //show the current activity
                    if (!activities.Any(a => a.Value.Blocking))
                        Busy = false;

                    // Shows a remaining activity's message, taken from the dictionary's first
                    // entry.
                    BusyMessage = activities.First().Value.Message;
                }
            }
        }

    }
}
