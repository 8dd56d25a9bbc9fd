/*
 * Error event data for a repository watcher: it carries the exception and a flag marking it as a
 * warning rather than a failure.
 */
using System;

namespace Seagull.Repository
{
    public class RepositoryWatcherErrorEventArgs : EventArgs
    {
        public RepositoryWatcherErrorEventArgs() { }
        public RepositoryWatcherErrorEventArgs(Exception ex)
        {
            this.Exception = ex;
        }

        public Exception Exception { get; set; }
        public bool IsWarning { get; set; }
    }
}
