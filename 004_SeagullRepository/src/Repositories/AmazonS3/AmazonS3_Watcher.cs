/*
 * Watches an Amazon S3 folder by polling. Enabling events starts a one-shot timer whose callback
 * lists the folder, compares the listing with the snapshot kept per folder path in folderObjects,
 * and rearms the timer for whatever is left of the polling interval. Each poll first pairs
 * vanished and new names to report renames (equal length and last write time) or deletions, then
 * reports the remaining new items as created and compares same-named items for size or write-time
 * changes. The first poll of any path only records a baseline. _watcherLock guards the running
 * flag shared by the property setters and the timer thread, and an exception during a round stops
 * watching and is reported through OnError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;

using Seagull.Repository.Exceptions;
using Pth = Seagull.Repository.Path;
using Rsc = Seagull.Repository.Properties.Resources;

namespace Seagull.Repository.Repositories.AmazonS3
{
    internal class AmazonS3_Watcher : RepositoryWatcher
    {
        /// <summary>
        /// Guards _watcherRunning and timer rearming, which are touched both by callers and by the
        /// timer callback running on a thread-pool thread.
        /// </summary>
        private object _watcherLock = new object();
        private bool _watcherRunning = false;
        private NotifyFilters _notifyFilter;
        /// <summary>
        /// Set from the interval passed to StartPolling; each round subtracts its own duration from
        /// it to schedule the next tick.
        /// </summary>
        private int _pollingInterval = DefaultPollingInterval;
        /// <summary>
        /// The only flags this watcher acts on; NotifyFilter masks every assigned value with these.
        /// </summary>
        private NotifyFilters _validNotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
        private Timer _timer;
        /// <summary>
        /// Last listing seen for each polled folder path, keyed by FullName; it is the previous
        /// side of the next diff and is pruned when a folder is deleted or renamed.
        /// </summary>
        private Dictionary<string, List<RepositoryItem>> folderObjects = new Dictionary<string, List<RepositoryItem>>();
        private string _path = string.Empty;
        private const int DefaultPollingInterval = 3000;
        private bool _isDisposed = false;
        /// <summary>
        /// Reused while consecutive polls ask for the same path; with subdirectories enabled the
        /// recursion replaces it whenever a different path is listed.
        /// </summary>
        private AmazonS3_Folder _watchedFolder;

        public override string Path
        {
            get { return _path; }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new RepositoryException(Rsc.Msg_Repository_Watcher_PathNullOrEmpty);

                lock (_watcherLock)
                {
                    // The path can't change while polling runs, because the timer reads _path on
                    // every tick and the snapshots are keyed by the old path.
                    if (_watcherRunning) throw new RepositoryException(Rsc.MSG_Repository_Watcher_CannotChangePath);
                }

                _path = value;
            }
        }

        public override bool EnableRaisingEvents
        {
            get
            {
                lock (_watcherLock) return _watcherRunning;
            }

            set
            {
                lock (_watcherLock)
                {
                    // Assigning the current value again is a no-op, so a second true doesn't
                    // recreate the timer.
                    if (_watcherRunning == value) return;

                    // Starting fires the first poll immediately (due time 0) with the default 3000
                    // ms interval.
                    if (value)
                        StartPolling(0, DefaultPollingInterval);
                    else
                        StopPolling();

                    // Set inside the same lock, so a callback that fires at once blocks at its
                    // first read of _watcherRunning until this assignment is done and then sees
                    // true.
                    _watcherRunning = value;
                }
            }
        }

        public override NotifyFilters NotifyFilter
        {
            get { return _notifyFilter; }
            // Unsupported flags are dropped; for example FileName | Attributes is stored as
            // FileName.
            set { _notifyFilter = value & _validNotifyFilters; }
        }

        private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
        {
            // Disposing any earlier timer keeps a single polling chain.
            if (_timer != null) _timer.Dispose();

            _pollingInterval = interval;

            // Created unscheduled and armed one-shot (period Infinite); each callback rearms it,
            // so rounds never overlap even when a poll runs longer than the interval.
            _timer = new Timer(
                new TimerCallback(TimerCallback)
                );

            _timer.Change(dueTime, Timeout.Infinite);
        }

        private void TimerCallback(object state)
        {
            Stopwatch stopper = new Stopwatch();
            int pollingTime = 0;
            bool enabled = false;

            // A cancellation seen before polling stops watching without listing the folder.
            if (CancelToken.IsCancellationRequested)
            {
                EnableRaisingEvents = false;
                return;
            }

            try
            {
                do
                {
                    // Captured each round so a stop requested meanwhile ends the catch-up loop.
                    lock (_watcherLock) enabled = _watcherRunning;

                    stopper.Restart();
                    PollingFolderStatus();
                    stopper.Stop();

                    // Time left until the next poll: with interval 3000, a 1200 ms poll gives
                    // 1800, while a 3500 ms poll gives -500, which makes the loop poll again at
                    // once instead of scheduling.
                    pollingTime = Math.Min(_pollingInterval - (int)stopper.Elapsed.TotalMilliseconds, _pollingInterval);

                    if (CancelToken.IsCancellationRequested)
                    {
                        // Stopping here disposes and nulls the timer and clears the running flag,
                        // so the rearm check below does nothing.
                        EnableRaisingEvents = false;
                    }
                } while (pollingTime <= 0 && enabled != false);

                lock (_watcherLock)
                {
                    // StopPolling may have disposed and nulled _timer during the round, so all
                    // three conditions are checked under the lock before rearming.
                    if (enabled && _watcherRunning && _timer != null) _timer.Change(pollingTime, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the round stops polling before it is reported, so a
                // failing listing isn't retried every interval.
                EnableRaisingEvents = false;
                OnError(new RepositoryWatcherErrorEventArgs(ex));
            }
        }

        private void StopPolling()
        {
            lock (_watcherLock) _watcherRunning = false;

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Releases only the timer; repeated calls are ignored through _isDisposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    if (_timer != null) _timer.Dispose();
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// True only when every bit of filter is set; with FileName | Size, NotifingFor(Size) is
        /// true and NotifingFor(LastWrite) is false.
        /// </summary>
        private bool NotifingFor(NotifyFilters filter) => (_notifyFilter & filter) == filter;

        private void PollingFolderStatus()
        {
            // With no flag set nothing is listed, so snapshots aren't refreshed while all
            // notifications are off.
            if (_notifyFilter == 0) return;

            PollFolder(_path);
        }

        private List<RepositoryItem> GetDirectoryObjects(string uriPath)
        {
            // The cached folder object is rebuilt only when the requested path differs from its
            // FullName.
            if (ReferenceEquals(_watchedFolder, null) || _watchedFolder.FullName != uriPath)
                _watchedFolder = new AmazonS3_Folder(uriPath, RepositorySettings);

            RepositoryFolderCollection directories = _watchedFolder.GetFolders();
            RepositoryFileCollection files = _watchedFolder.GetFiles();

            List<RepositoryItem> list = new List<RepositoryItem>();

            list.AddRange(directories);
            list.AddRange(files);

            return list;
        }
        /// <summary>
        /// Diffs one folder against its previous snapshot by FullName and raises events; subfolders
        /// are polled before this folder's renames and deletions are handled.
        /// </summary>
        private void PollFolder(string uriPath)
        {
            List<RepositoryItem> currentFolderObjects = GetDirectoryObjects(uriPath);
            List<RepositoryItem> previousFolderObjects = null;

            // A path seen for the first time only gets a baseline: previousFolderObjects stays
            // null, so both differences are empty and no events are raised, also for the contents
            // of a folder that just appeared.
            if (!folderObjects.Keys.Contains(uriPath))
            {
                folderObjects.Add(uriPath, currentFolderObjects);
            }
            else
            {
                previousFolderObjects = folderObjects[uriPath];
            }

            // diffLeft holds names that vanished and diffRight names that are new; previous {a, b}
            // and current {b, c} give diffLeft {a} and diffRight {c}.
            List<RepositoryItem> diffLeft = SetDifference(previousFolderObjects, currentFolderObjects, IsNameEqual);
            List<RepositoryItem> diffRight = SetDifference(currentFolderObjects, previousFolderObjects, IsNameEqual);

            if (IncludeSubdirectories)
            {
                // Because subfolders are polled first, a renamed subfolder already has a baseline
                // under its new path when DetectDeletedOrRenamedItems handles its old snapshot.
                foreach (AmazonS3_Folder subFolder in currentFolderObjects.OfType<AmazonS3_Folder>())
                {
                    PollFolder(subFolder.FullName);
                }
            }

            // Must run before the creation loop, because it removes rename targets from diffRight
            // so they aren't also reported as created.
            DetectDeletedOrRenamedItems(diffLeft, diffRight, uriPath);

            RepositoryItem changedItem;

            foreach (RepositoryItem newItem in diffRight)
            {
                changedItem = null;

                if (newItem is RepositoryFolder && NotifingFor(NotifyFilters.DirectoryName))
                {
                    changedItem = newItem;
                }
                else if(NotifingFor(NotifyFilters.FileName))
                {
                    changedItem = newItem;
                }

                if (changedItem != null)
                    OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created, changedItem.FullName, changedItem.Name, changedItem));
            }

            // Only items present in both listings are compared; on a first poll
            // previousFolderObjects is null and nothing is checked.
            if (NotifingFor(NotifyFilters.Size) || NotifingFor(NotifyFilters.LastWrite))
                DetectFileChanges(previousFolderObjects, currentFolderObjects, uriPath);


            // Written last, so the next round diffs against this listing.
            folderObjects[uriPath] = currentFolderObjects;
        }

        /// <summary>
        /// Pairs each vanished item with a new one to tell renames from deletions; addedItems is
        /// the caller's diffRight list, and matched entries are removed from it.
        /// </summary>
        private void DetectDeletedOrRenamedItems(List<RepositoryItem> deletedItems, List<RepositoryItem> addedItems, string uriPath)
        {
            foreach (RepositoryItem item in deletedItems)
            {
                List<RepositoryItem> results = addedItems.FindAll(i =>
                {
                    // The isrc values come from the new candidate i and the itarget values from
                    // the vanished item; folder lengths stay 0, so folders match on write time
                    // alone.
                    long isrcLen = 0, itargetLen = 0;
                    DateTime isrcDate, itargetDate;

                    if (i is AmazonS3_File)
                    {
                        AmazonS3_File isrcFile = i as AmazonS3_File;
                        isrcLen = isrcFile.FileInfo.Length;
                        isrcDate = isrcFile.FileInfo.LastWriteTime;
                    }
                    else
                    {
                        AmazonS3_Folder isrcFolder = i as AmazonS3_Folder;
                        isrcDate = isrcFolder.DirectoryInfo.LastWriteTime;
                    }

                    // Reading the vanished item's info can throw not-found exceptions, which count
                    // as no match for this candidate.
                    try
                    {
                        if (item is AmazonS3_File)
                        {
                            AmazonS3_File itargetFile = item as AmazonS3_File;
                            itargetLen = itargetFile.FileInfo.Length;
                            itargetDate = itargetFile.FileInfo.LastWriteTime;
                        }
                        else
                        {
                            AmazonS3_Folder itargetFolder = item as AmazonS3_Folder;
                            itargetDate = itargetFolder.DirectoryInfo.LastWriteTime;
                        }
                    }
                    catch (RepositoryFileNotFoundException)
                    {
                        return false;
                    }
                    catch (RepositoryFolderNotFoundException)
                    {
                        return false;
                    }

                    bool isLengthEquals = isrcLen == itargetLen ? true : false;
                    bool isLastWriteTimeEquals = isrcDate == itargetDate ? true : false;

                    return isLengthEquals ? isLastWriteTimeEquals : false;
                });

                // Only a single match counts as a rename; no match, or several candidates such as
                // two 10-byte files written at the same moment, falls through to deletion.
                if (results.Count == 1)
                {
                    RepositoryItem renamedItem = results[0];
                    addedItems.Remove(renamedItem);

                    // Renamed.
                    if (renamedItem is AmazonS3_Folder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        string oldPath = item.FullName;
                        List<RepositoryItem> curFolderObjects;

                        // The old path's snapshot is dropped and moved to the new path only if
                        // none is stored there yet, which also keeps Add from throwing on a
                        // duplicate key.
                        if (folderObjects.TryGetValue(oldPath, out curFolderObjects))
                        {
                            folderObjects.Remove(oldPath);
                            if (!folderObjects.ContainsKey(renamedItem.FullName)) folderObjects.Add(renamedItem.FullName, curFolderObjects);
                        }

                        RepositoryFolder folder = renamedItem as RepositoryFolder;

                        OnRenamed(new RepositoryRenameEventArgs(
                            WatcherChangeTypes.Renamed,
                            folder.FullName,
                            folder.Name,
                            oldPath,
                            Pth.GetDirectoryName(item.FullName),
                            folder
                            ));
                    }
                    else if (renamedItem is RepositoryFile && NotifingFor(NotifyFilters.FileName))
                    {
                        string oldPath = item.FullName;
                        RepositoryFile file = renamedItem as RepositoryFile;

                        OnRenamed(new RepositoryRenameEventArgs(
                            WatcherChangeTypes.Renamed,
                            file.FullName,
                            file.Name,
                            oldPath,
                            item.Name,
                            file
                            ));
                    }
                }
                else
                {
                    RepositoryItem result = null;

                    if (item is RepositoryFolder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        // Before the folder's own event, Deleted is raised for everything cached
                        // beneath it and those snapshots are removed.
                        RemoveDirectory(item.FullName);

                        result = item;
                    }
                    else if (NotifingFor(NotifyFilters.FileName))
                    {
                        result = item;
                    }
                    // Deleted.
                    if (result != null) OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, result.FullName, result.Name, result));
                }
            }
        }

        /// <summary>
        /// Compares every old item with every new one by case-insensitive FullName; folders compare
        /// only LastWriteTime, files compare length and LastWriteTime.
        /// </summary>
        private void DetectFileChanges(List<RepositoryItem> oldList, List<RepositoryItem> newList, string uriPath)
        {
            if (ReferenceEquals(oldList, null) || ReferenceEquals(newList, null)) return;

            bool sizeChanged, writeTimeChanged;
            RepositoryItem changedItem;

            foreach (RepositoryItem oldItem in oldList)
            {
                foreach (RepositoryItem newItem in newList)
                {
                    if (oldItem.FullName.Equals(newItem.FullName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        sizeChanged = false;
                        writeTimeChanged = false;

                        if (oldItem is RepositoryFolder)
                        {
                            RepositoryFolder oldFolder = oldItem as RepositoryFolder;
                            RepositoryFolder newFolder = newItem as RepositoryFolder;

                            writeTimeChanged = oldFolder.DirectoryInfo.LastWriteTime != newFolder.DirectoryInfo.LastWriteTime;
                        }
                        else
                        {
                            RepositoryFile oldFile = oldItem as RepositoryFile;
                            RepositoryFile newFile = newItem as RepositoryFile;

                            sizeChanged = oldFile.FileInfo.Length != newFile.FileInfo.Length;
                            writeTimeChanged = oldFile.FileInfo.LastWriteTime != newFile.FileInfo.LastWriteTime;
                        }

                        if (sizeChanged || writeTimeChanged)
                        {
                            changedItem = newItem;

                            // A change must touch a watched attribute: a size change with only
                            // LastWrite watched and an unchanged time raises nothing.
                            if ((sizeChanged && NotifingFor(NotifyFilters.Size)) || (writeTimeChanged && NotifingFor(NotifyFilters.LastWrite)))
                                OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed, changedItem.FullName, changedItem.Name, changedItem));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises Deleted for the cached contents of a removed folder, depth first, with each
        /// subfolder's contents before the subfolder itself; a path without a snapshot does
        /// nothing.
        /// </summary>
        private void RemoveDirectory(string directoryUriPath)
        {
            if (folderObjects.Keys.Contains(directoryUriPath))
            {
                List<RepositoryItem> dirObjects = folderObjects[directoryUriPath];

                foreach (RepositoryItem obj in dirObjects)
                {
                    if (obj is RepositoryFolder)
                    {
                        RemoveDirectory(obj.FullName);

                        // Deleted directory notification.
                        if (NotifingFor(NotifyFilters.DirectoryName))
                        {
                            // These events carry no item object, only the path and a name taken
                            // from the snapshot.
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, obj.FullName, Pth.GetDirectoryName(obj.FullName), null));
                        }
                    }
                    else
                    {
                        // Deleted file notification.
                        if (NotifingFor(NotifyFilters.FileName))
                        {
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, obj.FullName, obj.Name, null));
                        }
                    }
                }

                folderObjects.Remove(directoryUriPath);
            }
        }

        /// <summary>
        /// Returns the items of x with no IsEqual match in y, in x's order; a null list on either
        /// side gives an empty result, which is how a first poll yields no events.
        /// </summary>
        private static List<T> SetDifference<T>(List<T> x, List<T> y, Func<T, T, bool> IsEqual)
        {
            List<T> ret = new List<T>();

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return ret;

            bool isExistedItem;

            foreach (var i in x)
            {
                isExistedItem = false;

                foreach (var j in y)
                {
                    if (IsEqual(i, j))
                    {
                        isExistedItem = true;
                        break;
                    }
                }

                if (!isExistedItem) ret.Add(i);
            }

            return ret;
        }

        /// <summary>
        /// Matches by FullName ignoring case under the current culture, so a change of casing alone
        /// is neither a rename nor a new item.
        /// </summary>
        private static bool IsNameEqual(RepositoryItem x, RepositoryItem y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            if (!x.FullName.Equals(y.FullName, StringComparison.CurrentCultureIgnoreCase)) return false;

            return true;
        }
    }
}
