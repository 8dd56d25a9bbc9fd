/*
 * Watches a WebDAV folder by polling. The Path setter turns the given address into an http or
 * https URL ending in '/', and each timer tick lists that folder through a WebDavClient, diffs the
 * raw WebDavObject entries against the snapshot stored per URL in folderObjects, and raises
 * created, deleted, renamed and changed events carrying WebDav_File or WebDav_Folder objects built
 * from the entry URLs. Entries are matched by case-insensitive URL, and a vanished and a new entry
 * with equal Length and LastModified count as a rename. The timer is one-shot and rearmed by its
 * own callback; _watcherLock guards the running flag, and any exception in a round stops watching
 * and raises OnError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;

using Seagull.CloudStorage;
using Seagull.Repository.Exceptions;
using Pth = Seagull.Repository.Path;
using Rsc = Seagull.Repository.Properties.Resources;

namespace Seagull.Repository.Repositories.WebDav
{
    internal class WebDav_Watcher : RepositoryWatcher
    {
        /// <summary>
        /// Shared by the property setters and the thread-pool timer callback to read and change
        /// _watcherRunning.
        /// </summary>
        private object _watcherLock = new object();
        private bool _watcherRunning = false;
        private NotifyFilters _notifyFilter;
        private int _pollingInterval = DefaultPollingInterval;
        private NotifyFilters _validNotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
        /// <summary>
        /// Created on the first listing with credentials from RepositorySettings and reused by
        /// every later poll.
        /// </summary>
        private WebDavClient _client;
        private Timer _timer;
        /// <summary>
        /// Last listing per folder URL, holding the raw WebDavObject entries; repository item
        /// wrappers are built only when an event is raised.
        /// </summary>
        private Dictionary<string, List<WebDavObject>> folderObjects = new Dictionary<string, List<WebDavObject>>();
        /// <summary>
        /// Scheme prefix found in the last assigned path; GetHttpAddressFromWebDavUri swaps it for
        /// http or https.
        /// </summary>
        private string _prefix = string.Empty;
        /// <summary>
        /// Holds UpdateName's result, which always ends in '/'.
        /// </summary>
        private string _path = string.Empty;
        private const int DefaultPollingInterval = 3000;
        private bool _isDisposed = false;

        public override string Path
        {
            get { return _path; }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new RepositoryException(Rsc.Msg_Repository_Watcher_PathNullOrEmpty);

                lock (_watcherLock)
                {
                    // Changing the path mid-run would leave snapshots keyed by the old URL while
                    // the timer reads _path every tick.
                    if (_watcherRunning) throw new RepositoryException(Rsc.MSG_Repository_Watcher_CannotChangePath);
                }

                UpdateName(value);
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
                    // A repeated value changes nothing, so the timer isn't recreated.
                    if (_watcherRunning == value) return;

                    if (value)
                        StartPolling(0, DefaultPollingInterval);
                    else
                        StopPolling();

                    // Assigned inside the same lock that the callback takes before reading the
                    // flag.
                    _watcherRunning = value;
                }
            }
        }

        public override NotifyFilters NotifyFilter
        {
            get { return _notifyFilter; }
            // Keeps only FileName, DirectoryName, Size and LastWrite bits of the assigned value.
            set { _notifyFilter = value & _validNotifyFilters; }
        }

        private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
        {
            if (_timer != null) _timer.Dispose();

            _pollingInterval = interval;

            // One-shot timer (period Infinite) rearmed by each callback, so rounds can't overlap.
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

            // Cancellation before a round stops watching without contacting the server.
            if (CancelToken.IsCancellationRequested)
            {
                EnableRaisingEvents = false;
                return;
            }

            try
            {
                do
                {
                    lock (_watcherLock) enabled = _watcherRunning;

                    stopper.Restart();
                    PollingFolderStatus();
                    stopper.Stop();

                    // Remaining wait: interval 3000 and a 2500 ms listing give 500 ms; a 4000 ms
                    // listing gives -1000, and the loop lists again immediately while still
                    // enabled.
                    pollingTime = Math.Min(_pollingInterval - (int)stopper.Elapsed.TotalMilliseconds, _pollingInterval);

                    if (CancelToken.IsCancellationRequested)
                    {
                        EnableRaisingEvents = false;
                    }
                } while (pollingTime <= 0 && enabled != false);

                // Rearms only while the live flag is still set and the timer exists; a stop during
                // the round has cleared the flag and nulled _timer.
                lock (_watcherLock) if (_watcherRunning && _timer != null) _timer.Change(pollingTime, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                // An exception stops polling first, so the failure is reported once instead of
                // every interval.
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

        private void PollingFolderStatus()
        {
            // No flag set means no request is made and snapshots stay as they were.
            if (_notifyFilter == 0) return;

            PollFolder(_path);
        }

        /// <summary>
        /// Diffs one folder URL against its previous listing and raises events; subfolders are
        /// polled before renames and deletions here are processed.
        /// </summary>
        private void PollFolder(string uriPath)
        {
            List<WebDavObject> curFolderObjects = GetDirectoryObjects(uriPath);
            List<WebDavObject> oldFolderObjects = null;

            // The first visit to a URL stores a baseline only; oldFolderObjects stays null, so
            // both differences are empty.
            if (!folderObjects.Keys.Contains(uriPath))
            {
                folderObjects.Add(uriPath, curFolderObjects);
            }
            else
            {
                oldFolderObjects = folderObjects[uriPath];
            }

            // deletedItems are URLs no longer listed and addedItems are URLs newly listed,
            // compared case-insensitively.
            List<WebDavObject> deletedItems = SetDifference(oldFolderObjects, curFolderObjects, IsNameEqual);
            List<WebDavObject> addedItems = SetDifference(curFolderObjects, oldFolderObjects, IsNameEqual);

            if (IncludeSubdirectories)
            {
                // Polling subfolders first gives a renamed folder a baseline under its new URL
                // before its old snapshot is handled.
                foreach (WebDavObject subFolder in curFolderObjects)
                {
                    if (subFolder.IsFolder) PollFolder(subFolder.FullUrl);
                }
            }

            // Runs before the creation loop because it removes rename targets from addedItems.
            DetectDeletedOrRenamedItems(deletedItems, addedItems, uriPath);

            RepositoryItem changedItem;

            foreach (WebDavObject newFolder in addedItems)
            {
                changedItem = null;

                // Raw entries are wrapped in WebDav_Folder or WebDav_File built from their URL and
                // RepositorySettings, so handlers receive repository items.
                if (newFolder.IsFolder)
                {
                    changedItem = new WebDav_Folder(newFolder.FullUrl, this.RepositorySettings);
                }
                else
                {
                    if (NotifingFor(NotifyFilters.FileName))
                    {
                        changedItem = new WebDav_File(newFolder.FullUrl, this.RepositorySettings);
                    }
                }

                if (changedItem != null)
                    OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created, changedItem.FullName, changedItem.Name, changedItem));
            }

            // Entries present in both listings are compared only when size or write-time changes
            // are watched.
            if (NotifingFor(NotifyFilters.Size) || NotifingFor(NotifyFilters.LastWrite))
                DetectFileChanges(oldFolderObjects, curFolderObjects, uriPath);


            // Written last so the next round compares against this listing.
            folderObjects[uriPath] = curFolderObjects;
        }

        /// <summary>
        /// Items of x lacking an IsEqual match in y, in x's order; x {p, q, r} and y {q} give {p,
        /// r}, and a null list on either side gives an empty result.
        /// </summary>
        private static List<T> SetDifference<T>(List<T> x, List<T> y, Func<T, T, bool> IsEqual)
        {
            List<T> ret = new List<T>();

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return ret;

            bool isExistedItem;

            foreach(var i in x)
            {
                isExistedItem = false;

                foreach(var j in y)
                {
                    if(IsEqual(i,j))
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
        /// URL equality ignoring case under the current culture.
        /// </summary>
        private static bool IsNameEqual(WebDavObject x, WebDavObject y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            if (!x.FullUrl.Equals(y.FullUrl, StringComparison.CurrentCultureIgnoreCase)) return false;

            return true;
        }

        private List<WebDavObject> GetDirectoryObjects(string uriPath)
        {
            // Null-conditional access means missing settings or authorization give null
            // credentials instead of throwing.
            if (ReferenceEquals(_client, null)) _client = new WebDavClient { Username = RepositorySettings?.Authorization?.UserName, Password = RepositorySettings?.Authorization?.Password };
            // The trailing '/' makes the URL match the normalized form in _path and the listed
            // folder's own URL.
            if (!uriPath.EndsWith("/")) uriPath = uriPath + "/";

            List<WebDavObject> hierarchy = _client.ListFolder(uriPath);

            List<WebDavObject> ret = new List<WebDavObject>(hierarchy.Count);

            foreach (WebDavObject webdavObject in hierarchy)
            {
                // Drops the entry whose FullUrl equals the requested folder URL, so the folder
                // isn't reported as its own child; this comparison is case-sensitive, unlike
                // IsNameEqual.
                if (!webdavObject.FullUrl.Equals(uriPath, StringComparison.CurrentCulture)) 
                    ret.Add(webdavObject);
            }

            return ret;
        }

        /// <summary>
        /// Treats a vanished entry as renamed when exactly one new entry has the same Length and
        /// LastModified in the listing; otherwise it is reported as deleted.
        /// </summary>
        private void DetectDeletedOrRenamedItems(List<WebDavObject> deletedItems, List<WebDavObject> addedItems, string uriPath)
        {
            foreach (WebDavObject item in deletedItems)
            {
                List<WebDavObject> results = addedItems.FindAll(i =>
                {
                    bool isLengthEquals = i.Length == item.Length ? true : false;
                    bool isLastWriteTimeEquals = i.LastModified == item.LastModified ? true : false;

                    return isLengthEquals ? isLastWriteTimeEquals : false;
                });

                // Several candidates, such as two entries with equal length and timestamp, fall
                // through to deletion like no candidate at all.
                if (results.Count == 1)
                {
                    WebDavObject renamedItem = results[0];
                    // Removing the match keeps it from also being reported as created.
                    addedItems.Remove(renamedItem);

                    // Renamed.
                    if (renamedItem.IsFolder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        string oldPath = item.FullUrl;
                        List<WebDavObject> curFolderObjects;

                        // The old URL's snapshot is removed and moved to the new URL only if the
                        // recursion hasn't already stored one there, which also keeps Add from
                        // throwing on a duplicate key.
                        if (folderObjects.TryGetValue(oldPath, out curFolderObjects))
                        {
                            folderObjects.Remove(oldPath);
                            if (!folderObjects.ContainsKey(renamedItem.FullUrl))
                                folderObjects.Add(renamedItem.FullUrl, curFolderObjects);
                        }

                        // The old URL's trailing '/' is trimmed before Pth.GetDirectoryName is
                        // applied to it for the old-name argument.
                        RepositoryFolder folder = new WebDav_Folder(renamedItem.FullUrl, this.RepositorySettings);

                        OnRenamed(new RepositoryRenameEventArgs(
                            WatcherChangeTypes.Renamed,
                            folder.FullName,
                            folder.Name,
                            oldPath,
                            Pth.GetDirectoryName(item.FullUrl.TrimEnd('/')),
                            folder
                            ));
                    }
                    else if(!renamedItem.IsFolder && NotifingFor(NotifyFilters.FileName))
                    {
                        string oldPath = item.FullUrl;
                        RepositoryFile file = new WebDav_File(renamedItem.FullUrl, this.RepositorySettings);

                        OnRenamed(new RepositoryRenameEventArgs(
                            WatcherChangeTypes.Renamed,
                            file.FullName,
                            file.Name,
                            oldPath,
                            item.DisplayName,
                            file
                            ));
                    }
                }
                else
                {
                    RepositoryItem result = null;

                    if(item.IsFolder && NotifingFor(NotifyFilters.DirectoryName))
                    {
                        // Raises Deleted for everything cached beneath the folder and drops those
                        // snapshots before the folder's own event.
                        RemoveDirectory(item.FullUrl);

                        result = new WebDav_Folder(item.FullUrl, this.RepositorySettings);
                    }
                    else if(!item.IsFolder && NotifingFor(NotifyFilters.FileName))
                    {
                        result = new WebDav_File(item.FullUrl, this.RepositorySettings);
                    }
                    // Deleted.
                    if (result != null) OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, result.FullName, result.Name, result));
                }
            }
        }

        /// <summary>
        /// Walks the stored snapshot of a removed folder depth first, raising Deleted for each
        /// child with a null item; URLs without a snapshot are ignored.
        /// </summary>
        private void RemoveDirectory(string directoryUriPath)
        {
            if (folderObjects.Keys.Contains(directoryUriPath))
            {
                List<WebDavObject> dirObjects = folderObjects[directoryUriPath];

                foreach (WebDavObject obj in dirObjects)
                {
                    if (obj.IsFolder)
                    {
                        RemoveDirectory(obj.FullUrl);

                        // Deleted directory notification.
                        if(NotifingFor(NotifyFilters.DirectoryName))
                        {
                            // A trailing '/' is trimmed before Pth.GetDirectoryName supplies the
                            // name argument.
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, obj.FullUrl, Pth.GetDirectoryName(obj.FullUrl.TrimEnd('/')), null));
                        }
                    }
                    else
                    {
                        // Deleted file notification.
                        if(NotifingFor(NotifyFilters.FileName))
                        {
                            OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted, obj.FullUrl, obj.DisplayName, null));
                        }
                    }
                }

                folderObjects.Remove(directoryUriPath);
            }
        }
        /// <summary>
        /// Compares every old entry with every new one by case-insensitive URL; folders and files
        /// both use Length and LastModified from the listing.
        /// </summary>
        private void DetectFileChanges(List<WebDavObject> oldList, List<WebDavObject> newList, string uriPath)
        {
            if (ReferenceEquals(oldList, null) || ReferenceEquals(newList, null)) return;

            bool sizeChanged, writeTimeChanged;
            RepositoryItem changedItem;

            foreach (WebDavObject oldItem in oldList)
            {
                foreach (WebDavObject newItem in newList)
                {
                    if (oldItem.FullUrl.Equals(newItem.FullUrl, StringComparison.CurrentCultureIgnoreCase))
                    {
                        sizeChanged = false;
                        writeTimeChanged = false;

                        sizeChanged = oldItem.Length != newItem.Length;
                        writeTimeChanged = oldItem.LastModified != newItem.LastModified;

                        if (sizeChanged || writeTimeChanged)
                        {
                            if (newItem.IsFolder)
                            {
                                changedItem = new WebDav_Folder(newItem.FullUrl, this.RepositorySettings);
                            }
                            else
                            {
                                changedItem = new WebDav_File(newItem.FullUrl, this.RepositorySettings);
                            }

                            // An event needs a change on a watched attribute; a Length change with
                            // only LastWrite watched and the same LastModified raises nothing.
                            if ((sizeChanged && NotifingFor(NotifyFilters.Size)) || (writeTimeChanged && NotifingFor(NotifyFilters.LastWrite)))
                                OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed, changedItem.FullName, changedItem.Name, changedItem));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every bit of filter is set in _notifyFilter.
        /// </summary>
        private bool NotifingFor(NotifyFilters filter) => (_notifyFilter & filter) == filter;

        #region URI Converting Methods
        /// <summary>
        /// URI 값을 비교하기 쉽게 통일 시킵니다.
        /// </summary>
        private void UpdateName(string uri)
        {
            string httpAddr = string.Empty;

            if (Pth.HasWebDavPrefix(uri) || Pth.HasCloudPrefix(uri))
            {
                if (Pth.HasCloudPrefix(uri))
                {
                    _prefix = "cloud://";
                }
                else
                {
                    _prefix = "webdav://";
                }

                httpAddr = GetHttpAddressFromWebDavUri(uri);
            }
            else if (uri.StartsWith("http"))
            {
                httpAddr = uri;
            }

            // A value that has no prefix and doesn't start with "http" leaves httpAddr empty, so
            // _path becomes "/".
            if (!httpAddr.EndsWith("/")) httpAddr += "/";

            _path = httpAddr;
        }

        /// <summary>
        /// 이전 URL에서 상대 URL을 사용하여 새 전체 URL을 만듭니다.
        /// </summary>
        private string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            Uri original = new Uri(originalUrl);
            var result = new Uri(original, relativeUrl);
            return result.ToString();
        }

        /// <summary>
        /// WebDav URI를 HTTP 주소로 변화 시킵니다.
        /// </summary>
        private string GetHttpAddressFromWebDavUri(string webdavUri)
        {
            if (RepositorySettings != null
                && RepositorySettings.Connection != null
                && RepositorySettings.Connection.UseSecureConnectionIfPossible)
            {
                return webdavUri.Replace(_prefix.TrimEnd('/'), "https:");
            }
            else
            {
                return webdavUri.Replace(_prefix.TrimEnd('/'), "http:");
            }
        }

        /// <summary>
        /// HTTP 주소를 WebDav URI로 변환합니다.
        /// </summary>
        internal static string GetWebDavUriFromHttpAddress(string httpAddress)
        {
            if(httpAddress.StartsWith("https:"))
            {
                return httpAddress.Replace("https:", "cloud:");
            }
            else
            {
                return httpAddress.Replace("http:", "cloud:");
            }
        }
        #endregion URI Converting Methods 
    }
}
