using System;
using System.IO;
using System.Threading;

namespace Seagull.Repository
{
    /// <summary>
    /// Watches a repository folder and raises events for the files and folders created, changed, deleted
    /// or renamed in it.
    /// </summary>
    public abstract partial class RepositoryWatcher : IDisposable
    {
        public event RepositoryWatcherEventHandler Created;
        public event RepositoryWatcherEventHandler Changed;
        public event RepositoryWatcherEventHandler Deleted;
        public event RepositoryWatcherRenamedEventHandler Renamed;
        public event RepositoryWatcherErrorEventHandler Error;

        public virtual string Path { get; set; }

        public virtual string Filter { get; set; } = "*.*";

        public virtual NotifyFilters NotifyFilter { get; set; } = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

        public virtual bool EnableRaisingEvents { get; set; }

        public virtual bool IncludeSubdirectories { get; set; }

        /// <summary>The settings the watched repository is reached with.</summary>
        public RepositorySettings RepositorySettings { get; set; }

        /// <summary>Stops the watching when cancelled.</summary>
        public CancellationToken CancelToken { get; set; } = CancellationToken.None;

        protected virtual void OnCreated(RepositoryWatcherEventArgs e)
        {
            Created?.Invoke(this, e);
        }

        protected virtual void OnChanged(RepositoryWatcherEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        protected virtual void OnDeleted(RepositoryWatcherEventArgs e)
        {
            Deleted?.Invoke(this, e);
        }

        protected virtual void OnRenamed(RepositoryRenameEventArgs e)
        {
            Renamed?.Invoke(this, e);
        }

        protected virtual void OnError(RepositoryWatcherErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        /// <summary>Raises the events of a child watcher (e.g. of a subfolder) as this watcher's own.</summary>
        protected void ChainEventsTo(RepositoryWatcher child)
        {
            child.Created += (sender, e) => OnCreated(e);
            child.Changed += (sender, e) => OnChanged(e);
            child.Deleted += (sender, e) => OnDeleted(e);
            child.Renamed += (sender, e) => OnRenamed(e);
            child.Error += (sender, e) => OnError(e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
