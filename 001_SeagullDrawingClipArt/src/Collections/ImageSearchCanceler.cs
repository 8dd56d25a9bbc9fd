/*
 * A one-way stop flag shared by the searches started together; once Cancel sets it nothing clears
 * it, so each new search needs a new instance.
 */
namespace Seagull.Drawing.ClipArt.Collections
{
    using System;

    /// <summary>
    /// Tells the searches started together that they are to stop.
    /// </summary>
    public class ImageSearchCanceler
    {
        /// <summary>
        /// Volatile so that worker threads see a flag set on another thread.
        /// </summary>
        private volatile bool _cancellationRequested;

        public bool IsCancellationRequested
        {
            get { return _cancellationRequested; }
        }

        public void Cancel()
        {
            _cancellationRequested = true;
        }

        public void ThrowIfCancellationRequested()
        {
            if (_cancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
