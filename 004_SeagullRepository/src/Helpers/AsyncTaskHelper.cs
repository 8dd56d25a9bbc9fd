using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// A Cancelleation Helper class to aid in cancelling tasks using the .Net Framework ASync pattern.
    /// Cancellation Tokens are used if provided, otherwise the caller waits until the Task completes
    /// </summary>
    internal class AsyncTaskHelper
    {
        /// <summary>
        /// Runs the Func asynchronously.
        /// </summary>
        /// <typeparam name="T"> The return type.</typeparam>
        /// <param name="function">The task.</param>
        /// <param name="cancelToken">A Nullable <see cref="System.Threading.CancellationToken"/> containing optional cancellation information.</param>
        /// <returns>A value of T.</returns>
        public static T RunFuncAsync<T>(Func<T> function, CancellationToken? cancelToken)
        {
            // Start the lengthy operation executing on another thread.
            IAsyncResult asyncResult = function.BeginInvoke(null, null);

            List<System.Threading.WaitHandle> waitHandles = new List<WaitHandle>();
            waitHandles.Add(asyncResult.AsyncWaitHandle);
            if (cancelToken.HasValue)
            {
                waitHandles.Add(cancelToken.Value.WaitHandle);
            }
            // WaitAny returns when the work finishes or the token is signalled, whichever comes
            // first. With no token it blocks until the work completes.
            WaitHandle.WaitAny(waitHandles.ToArray());

            if (cancelToken.HasValue)
            {
                // This is checked after the wait, so a signalled token throws even if the work has
                // also finished. Throwing here does not stop the delegate that is already running.
                cancelToken.Value.ThrowIfCancellationRequested();
            }

            // Finish the lengthy operation.
            return function.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Runs the Action asynchronously.
        /// </summary>
        /// <param name="action">The Action.</param>
        /// <param name="cancelToken">A Nullable <see cref="System.Threading.CancellationToken"/> containing optional cancellation information.</param>
        public static void RunActionAsync(Action action, CancellationToken? cancelToken = null)
        {
            // Start the lengthy operation executing on another thread.
            IAsyncResult asyncResult = action.BeginInvoke(null, null);

            List<System.Threading.WaitHandle> waitHandles = new List<WaitHandle>();
            waitHandles.Add(asyncResult.AsyncWaitHandle);
            if (cancelToken.HasValue)
            {
                waitHandles.Add(cancelToken.Value.WaitHandle);
            }
            // Same wait rule as RunFuncAsync: whichever comes first, completion or cancellation,
            // releases the caller.
            WaitHandle.WaitAny(waitHandles.ToArray());

            if (cancelToken.HasValue)
            {
                cancelToken.Value.ThrowIfCancellationRequested();
            }

            // Finish the lengthy operation.
            action.EndInvoke(asyncResult);
        }
    }
}
