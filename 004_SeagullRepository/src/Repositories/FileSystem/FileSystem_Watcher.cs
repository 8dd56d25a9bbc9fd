using System;
using System.IO;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Helpers;

namespace Seagull.Repository.Repositories.FileSystem
{
    /// <summary>
    /// Adapts a FileSystemWatcher to RepositoryWatcher. Each raw event is wrapped in repository
    /// event args and raised again through the base On* methods.
    /// </summary>
    internal class FileSystem_Watcher : RepositoryWatcher
    {
        private FileSystemWatcher _watcher;
        private bool _isDisposed;

        internal FileSystem_Watcher()
        {
            // The handlers are attached once, here. The watcher raises nothing until Path is set
            // and EnableRaisingEvents is turned on.
            _watcher = new FileSystemWatcher();
            _watcher.Changed += new FileSystemEventHandler(Watcher_Changed);
            _watcher.Created += new FileSystemEventHandler(Watcher_Created);
            _watcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
            _watcher.Error += new ErrorEventHandler(Watcher_Error);
            _watcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
        }

        #region Watcher Events

        /// <summary>
        /// Handles the Renamed event of the Watcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.RenamedEventArgs"/> instance containing the event data.</param>
        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            RepositoryItem item = null;
            try
            {
                // The item is resolved from disk when the event is handled, not when the change
                // happened. If the path has already gone again, neither branch matches and the
                // event carries a null item. A file is checked before a directory.
                if (System.IO.File.Exists(e.FullPath))
                    item = new FileSystem_File(e.FullPath, this.RepositorySettings);
                else if (System.IO.Directory.Exists(e.FullPath))
                    item = new FileSystem_Folder(e.FullPath, this.RepositorySettings);

                // Failures from building the item or from subscribers are reported through
                // OnError. They do not propagate out of the watcher's callback.
                OnRenamed(new RepositoryRenameEventArgs(e, item));
            }
            catch (Exception ex)
            {
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles the Error event of the Watcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.ErrorEventArgs"/> instance containing the event data.</param>
        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                // Subscribers get error args built without an exception. Anything they throw is
                // swallowed so the callback returns normally.
                OnError(new RepositoryWatcherErrorEventArgs());
            }
            catch
            { }
        }

        /// <summary>
        /// Handles the Deleted event of the Watcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                // A deleted path can no longer be resolved to a file or folder, so the item is
                // always null here.
                OnDeleted(new RepositoryWatcherEventArgs(e, null));
            }
            catch (Exception ex)
            {
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles the Created event of the Watcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            RepositoryItem item = null;
            try
            {
                if (System.IO.File.Exists(e.FullPath))
                    item = new FileSystem_File(e.FullPath, this.RepositorySettings);
                else if (System.IO.Directory.Exists(e.FullPath))
                    item = new FileSystem_Folder(e.FullPath, this.RepositorySettings);

                OnCreated(new RepositoryWatcherEventArgs(e, item));
            }
            catch (Exception ex)
            {
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// Handles the Changed event of the Watcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            RepositoryItem item = null;
            try
            {
                if (System.IO.File.Exists(e.FullPath))
                    item = new FileSystem_File(e.FullPath, this.RepositorySettings);
                else if (System.IO.Directory.Exists(e.FullPath))
                    item = new FileSystem_Folder(e.FullPath, this.RepositorySettings);

                OnChanged(new RepositoryWatcherEventArgs(e, item));
            }
            catch (Exception ex)
            {
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }

        #endregion

        public override string Filter
        {
            get
            {
                // With no watcher the getters fall back to empty or false, and the setters do
                // nothing.
                if (_watcher != null)
                    return _watcher.Filter;
                return String.Empty;
            }
            set
            {
                if (_watcher != null)
                    _watcher.Filter = value;
            }
        }

        public override string Path
        {
            get
            {
                if (_watcher != null)
                    return _watcher.Path;
                return String.Empty;
            }
            // The stored value is the resolved UNC form, so the getter can return a different
            // string from the one that was set.
            set
            {
                // Make sure we have a valid path, and not a mapped drive
                if (_watcher != null)
                    _watcher.Path = MappedDriveResolver.ResolveToUNC(value);
            }
        }

        public override bool EnableRaisingEvents
        {
            get
            {
                if (_watcher != null)
                    return _watcher.EnableRaisingEvents;
                return false;
            }
            set
            {
                // Path should be set before this is turned on, because the watcher has to open the
                // directory it watches.
                if (_watcher != null)
                    _watcher.EnableRaisingEvents = value;
            }
        }

        public override bool IncludeSubdirectories
        {
            get
            {
                if (_watcher != null)
                    return _watcher.IncludeSubdirectories;
                return false;
            }
            set
            {
                if (_watcher != null)
                    _watcher.IncludeSubdirectories = value;
            }
        }

        public override NotifyFilters NotifyFilter
        {
            get
            {
                if (_watcher != null)
                    return _watcher.NotifyFilter;
                else
                    throw new NotImplementedException();
            }
            set
            {
                if (_watcher != null)
                    _watcher.NotifyFilter = value;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops. The watcher is disposed only on the
            // disposing path, following the standard dispose pattern.
            if (!_isDisposed)
            {
                // Dispose managed resources
                if (disposing)
                {
                    if (_watcher != null)
                        _watcher.Dispose();
                }

                _isDisposed = true;
            }
        }
    }
}
