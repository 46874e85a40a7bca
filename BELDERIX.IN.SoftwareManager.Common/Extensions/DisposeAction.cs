using System;
using System.Threading;

namespace BELDERIX.IN.SoftwareManager.Common.Extensions
{
    /// <summary>
    /// Runs its action once, on the first dispose.
    /// </summary>
    public sealed class DisposeAction : IDisposable
    {
        private Action action;

        public DisposeAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref this.action, null)?.Invoke();
        }
    }
}
