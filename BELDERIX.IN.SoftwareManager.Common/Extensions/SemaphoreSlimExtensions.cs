using System;
using System.Threading;
using System.Threading.Tasks;

namespace BELDERIX.IN.SoftwareManager.Common.Extensions
{
    /// <summary>
    /// Waits on a <see cref="SemaphoreSlim"/> for the length of a using block.
    /// </summary>
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// Waits for the semaphore and returns an <see cref="IDisposable"/> that releases it.
        /// </summary>
        public static async Task<IDisposable> WaitAsyncReleaseOnDispose(this SemaphoreSlim semaphore)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            return new DisposeAction(() => semaphore.Release());
        }

        /// <summary>
        /// Waits for the semaphore and returns an <see cref="IDisposable"/> that releases it
        /// <paramref name="interval"/> milliseconds after it is disposed, without blocking the caller.
        /// </summary>
        public static async Task<IDisposable> WaitAsyncWithDelayReleaseOnDispose(this SemaphoreSlim semaphore, int interval)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            return new DisposeAction(() => Task.Delay(interval).ContinueWith(t => semaphore.Release()));
        }
    }
}
