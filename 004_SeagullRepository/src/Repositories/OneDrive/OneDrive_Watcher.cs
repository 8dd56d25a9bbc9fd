#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Seagull.CloudStorage.OneDrive;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

#endregion

namespace Seagull.Repository.Repositories.OneDrive
{
	/// <summary>
	/// Polls a OneDrive folder and raises events when a directory, or file in a directory, changes.
	/// </summary>
	class OneDrive_Watcher : RepositoryWatcher
	{
		/// <summary>
		/// Target time in ms from the start of one poll to the start of the next.
		/// </summary>
		private const int DefaultPollingInterval = 3000;

		//Sync & volatile objects
		private object _watcherLock = new object();
		private volatile bool _watcherRunning;

		/// <summary>
		/// NotifierFilter valid values
		/// </summary>
		private NotifyFilters _validNotifyFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;

		/// <summary>
		/// NotifyFilters valid values: *|FileName|DirectoryName|Size|LastWrite
		/// </summary>
		private NotifyFilters _notifyFilter;
		/// <summary>
		/// Store all folder and files status
		/// </summary>
		private Dictionary<string, List<SeagullOneDriveObject>> folderObjects = new Dictionary<string, List<SeagullOneDriveObject>>();
		/// <summary>
		/// The container of watched folder
		/// </summary>
		private SeagullOneDriveFolder _rootFolder;
		/// <summary>
		/// Timer to record time out and refresh timer timeout event
		/// </summary>
		Timer _timer;
		/// <summary>
		/// Save the polling interval during pulling operation
		/// </summary>
		int _pollingInterval = DefaultPollingInterval;
		/// <summary>
		/// Indicate whether object is disposed
		/// </summary>
		private bool _isDisposed;
		/// <summary>
		/// the prefix of OneDrive path
		/// </summary>
		private string _prefix = string.Empty;
		/// <summary>
		/// The path of current OneDrive watched folder
		/// </summary>
		private string _path = string.Empty;
		/// <summary>
		/// Regular expression search pattern
		/// </summary>
		private Regex regexSearchPattern;
		/// <summary> 
		/// Creates a new watcher.
		/// </summary> 
		public OneDrive_Watcher() : base() { }

		#region properties

		/// <summary>
		/// Gets or sets the path of the OneDrive folder to watch.
		/// </summary>
		/// <exception cref="RepositoryException">The path is empty, is not a OneDrive path, or the watcher is running.</exception>
		public override string Path
		{
			get
			{
				return _path;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					//throw an exceptin
					throw new RepositoryException(Resources.Msg_Repository_Watcher_PathNullOrEmpty);
				}
				if (!Seagull.Repository.Path.HasOneDrivePrefix(value))
				{
					//throw an exceptin
					throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, value));
				}
				//Make sure the watcher is not running when change the path
				lock (_watcherLock)
				{
					if (_watcherRunning)
					{
						throw new RepositoryException(Resources.MSG_Repository_Watcher_CannotChangePath);
					}
				}

				// A new path drops the root folder and all snapshots so the next poll resolves it
				// again. Setting the same path keeps them.
				if (_path != value)
				{
					_rootFolder = null;
					folderObjects.Clear();
				}
				_path = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the component is enabled.
		/// </summary>
		/// <value>true if the component is enabled; otherwise, false. The default is false.</value>
		public override bool EnableRaisingEvents
		{
			get
			{
				lock (_watcherLock)
				{
					return _watcherRunning;
				}
			}
			set
			{
				lock (_watcherLock)
				{
					// No-op when the value is unchanged, so a repeated true does not restart the
					// timer.
					if (_watcherRunning == value)
						return;

					if (value)
						StartPolling();
					else
						StopPolling();

					// This is set while the lock is still held. A first callback started by
					// StartPolling blocks on the same lock and then sees true.
					_watcherRunning = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of changes to watch for.
		/// </summary>
		/// <value>A combination of the FileName, DirectoryName, Size and LastWrite values of System.IO.NotifyFilters; other values are ignored.</value>
		public override NotifyFilters NotifyFilter
		{
			get
			{
				return _notifyFilter;
			}
			set
			{
				// Bits outside the valid set are dropped, so Attributes|FileName keeps only
				// FileName.
				_notifyFilter = value & _validNotifyFilters;
			}
		}

		// the filter search property get & set
		public override string Filter
		{
			get
			{
				return base.Filter;
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					// The wildcard becomes a case-insensitive regex matched against item names. A
					// null or empty filter disables filtering.
					string searchPattern = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(value);
					regexSearchPattern = new Regex(searchPattern, RegexOptions.IgnoreCase);
				}
				else
				{
					regexSearchPattern = null;
				}
				base.Filter = value;
			}
		}
		#endregion properties

		#region public methods

		/// <summary>
		/// Starts the polling timer
		/// </summary>
		/// <param name="dueTime">Delay before the first poll, in milliseconds</param>
		/// <param name="interval">Polling interval, in milliseconds</param>
		private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
		{
			if (_timer != null)
			{
				_timer.Dispose();
			}

			_pollingInterval = interval;

			_timer = new System.Threading.Timer(TimerCallback);
			// One-shot timer. Each callback reschedules itself, so polls never overlap.
			_timer.Change(dueTime, Timeout.Infinite);
		}

		private void TimerCallback(object state)
		{
			// We use stop watch to determine the polling interval
			Stopwatch watch = new Stopwatch();
			int dueTime = 0;

			// Turning EnableRaisingEvents off disposes the timer through StopPolling.
			if (CancelToken.IsCancellationRequested)
			{
				// disable timer if cancellation
				EnableRaisingEvents = false;
				return;
			}

			try
			{
				bool watcherRunning;
				do
				{
					lock (_watcherLock)
					{
						watcherRunning = _watcherRunning;
					}
					if (!watcherRunning)
						break;

					// Record the start time
					watch.Restart();

					PollingFolderStatus();

					// Record the end time
					watch.Stop();
					//and then calculate the dueTime for next callback
					dueTime = Math.Min(_pollingInterval - (int)watch.Elapsed.TotalMilliseconds, _pollingInterval);

					if (CancelToken.IsCancellationRequested)
					{
						// disable timer if cancellation
						EnableRaisingEvents = false;
						return;
					}
				}
				// if callback is probably get delayed,reexec the same thing.
				while (dueTime <= 0);

				lock (_watcherLock)
				{
					watcherRunning = _watcherRunning;
				}
				if (watcherRunning)
				{
					// Trigger the next callback to be fired in dueTime milliseconds
					// Because we don't want to be invoked at a fixed rate, so set the period to infinite.
					lock (_watcherLock) if (_watcherRunning && _timer != null) _timer.Change(dueTime, Timeout.Infinite);
				}
			}
			catch (Exception ex)
			{
				// Any polling exception stops the watcher and is reported once through OnError. It
				// is not retried.
				EnableRaisingEvents = false;
				OnError(new RepositoryWatcherErrorEventArgs(ex));
			}
		}

		private void StopPolling()
		{
			lock (_watcherLock)
			{
				_watcherRunning = false;
			}

			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}
		#endregion

		#region IDispose
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					//stop polling
					StopPolling();
				}
				_isDisposed = true;
			}
		}
		#endregion

		#region polling helper functions
		/// <summary>
		/// Pull the Folder and record/compare the status
		/// </summary>
		private void PollingFolderStatus()
		{
			// With no filter bits, nothing is polled and no snapshot is taken.
			if (_notifyFilter == 0)
			{
				//if user not specified any notify filter, then do nothing
				return;
			}
			// The root is resolved once per path. The prefix chosen here is used later to build
			// every event path.
			if (_rootFolder == null)
			{
				//Create a SeagullOneDriveClient obj
				SeagullOneDriveClient Client = new SeagullOneDriveClient();
				Client.AccountName = SeagullOneDriveClient.GetAccountNameFromUriString(_path);

				//Determine the prefix
				if (Seagull.Repository.Path.HasCloudPrefix(_path))
				{
					_prefix = "cloud://";
				}
				else
				{
					_prefix = "onedrive://";
				}

				// Get the OneDrive path to watch
				Uri uriPath = new Uri(_path);

				//Get the folder SeagullOneDriveFolder object
				_rootFolder = Client.GetFolder(uriPath.LocalPath, false);
			}

			//Polling the folder recursivly
			PollFolder(_rootFolder);
		}

		/// <summary>
		/// Pulling one folder recursively
		/// </summary>
		/// <param name="folder">The folder to poll</param>
		private void PollFolder(SeagullOneDriveFolder folder)
		{
			//List subfolders and files
			List<SeagullOneDriveObject> directoryObjects = GetDirectoryObjects(folder);
			List<SeagullOneDriveObject> oldDirectoryObjects = null;
			// On a folder's first poll the old list stays null. SetDifference and
			// DetectFileChanges both return nothing for null, so no events are raised.
			if (folderObjects.Keys.Contains(folder.Path))
			{
				//if we have polled the folder, get the directory objects of last polling
				oldDirectoryObjects = folderObjects[folder.Path];
			}
			else
			{
				//first time to polling this folder, so Polling the status and save it
				folderObjects.Add(folder.Path, directoryObjects);
			}

			//get deleted or renamed objects.
			List<SeagullOneDriveObject> deletedObjects = SetDifference<SeagullOneDriveObject>(oldDirectoryObjects, directoryObjects, IsNameEqual);

			//get added objects
			List<SeagullOneDriveObject> addedObjects = SetDifference<SeagullOneDriveObject>(directoryObjects, oldDirectoryObjects, IsNameEqual);

			//if include substree, recursivly polling subfolders
			if (IncludeSubdirectories)
			{
				// Recursivly polling the status for subfolders
				foreach (var item in directoryObjects)
				{
					// Subfolders are polled before rename detection, so a renamed folder already
					// has a fresh snapshot under its new path before its old snapshot is moved
					// onto that key.
					if (item is SeagullOneDriveFolder)
					{
						PollFolder(item as SeagullOneDriveFolder);
					}
				}
			}

			//Detect deleted or renamed objects
			DetectDeletedOrRenamedItems(deletedObjects, addedObjects, folder.Path);

			//objects remained in addObjects are the newly created ones
			foreach (var item in addedObjects)
			{
				RepositoryItem rItem = null;

				if (item is SeagullOneDriveFolder && NotifingFor(NotifyFilters.DirectoryName))
				{
					rItem = new OneDrive_Folder(GetFullUriPath(item.Path),RepositorySettings);
				}
				else if (!(item is SeagullOneDriveFolder) && NotifingFor(NotifyFilters.FileName))
				{
					rItem = new OneDrive_File(GetFullUriPath(item.Path), RepositorySettings);
				}
				if (rItem != null)
				{
					OnCreated(new RepositoryWatcherEventArgs(WatcherChangeTypes.Created,
										rItem.FullName, rItem.Name, rItem));
				}
			}

			//Detect the changed & existing file objects
			if (NotifingFor(NotifyFilters.Size) || NotifingFor(NotifyFilters.LastWrite))
			{
				// Only items present in both polls are compared here. Added and deleted items were
				// handled above.
				DetectFileChanges(oldDirectoryObjects, directoryObjects, folder.Path);
			}

			//Update the folder status information
			folderObjects[folder.Path] = directoryObjects;

		}

		/// <summary>
		/// Check the changed file informaiton
		/// </summary>
		/// <param name="oldList">Objects of the previous poll</param>
		/// <param name="newList">Objects of the current poll</param>
		private void DetectFileChanges(List<SeagullOneDriveObject> oldList, List<SeagullOneDriveObject> newList, string uriPath)
		{
			if (object.ReferenceEquals(oldList, null) || object.ReferenceEquals(newList, null))
			{
				// If any argument is empty,skip the check
				return;
			}

			// Items are paired by name, ignoring case, in O(n*m) time. Folders can also raise
			// Changed.
			foreach (var oldItem in oldList)
			{
				foreach (var newItem in newList)
				{
					//Only match the object with the same name, which should be the same object
					if (oldItem.Name.Equals(newItem.Name, StringComparison.CurrentCultureIgnoreCase))
					{
						bool sizeChanged = false;
						bool timeChaned = false;

						//to ensure enough time to update, we only check whether the updateTime is still the previous value.
						//If updated time is still the same, check the file size
						sizeChanged = (oldItem.Size != newItem.Size);
						// DateTime.MinValue on either side means the time is unknown, so only size
						// decides.
						if (oldItem.UpdatedTime != DateTime.MinValue && newItem.UpdatedTime != DateTime.MinValue)
						{
							timeChaned = (oldItem.UpdatedTime != newItem.UpdatedTime);
						}

						//This is a changed item
						if (sizeChanged || timeChaned)
						{
							//raise the righ type of event
							RepositoryItem rItem;

                            if (newItem is SeagullOneDriveFolder)
							{
                                rItem = new OneDrive_Folder(GetFullUriPath(newItem.Path), RepositorySettings);
							}
							else
							{
								rItem = new OneDrive_File(GetFullUriPath(newItem.Path), RepositorySettings);
							}

							// An event is raised only when the property that changed is being
							// watched. For example, a size-only change with only LastWrite set
							// raises nothing.
							if ((sizeChanged && NotifingFor(NotifyFilters.Size)) || (timeChaned && NotifingFor(NotifyFilters.LastWrite)))
							{
								OnChanged(new RepositoryWatcherEventArgs(WatcherChangeTypes.Changed,
										rItem.FullName, rItem.Name, rItem));
							}
						}
					}
				}
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Get the difference set between two sets
		/// </summary>
		/// <param name="x">The set to take items from</param>
		/// <param name="y">The set of items to leave out</param>
		/// <param name="IsEqual">ISEqual funcion</param>
		/// <returns>The items of x that have no equal item in y</returns>
		private static List<T> SetDifference<T>(List<T> x, List<T> y, Func<T, T, bool> IsEqual)
		{
			// In order to further improve efficiency ,this function should not do too much verification of the input parameters

			// holding the difference set
			List<T> result = new List<T>();

			//If any input parameter is null,return empty result
			if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
			{
				// Null on either side gives an empty list. The first poll of a folder relies on
				// this to raise nothing.
				return result;
			}

			//Calculate difference set
			bool noMatch;
			// For x {a,b,c} and y {b}, the result is {a,c}.
			foreach (var itemX in x)
			{
				noMatch = false;
				foreach (var itemY in y)
				{
					if (IsEqual(itemX, itemY))
					{
						noMatch = true;
						break;
					}
				}

				// If there is no many in all items, this is a deleted item
				if (!noMatch)
				{
					result.Add(itemX);
				}
			}

			return result;
		}

		/// <summary>
		/// Check whether two object are with the same file name.
		/// </summary>
		private static bool IsNameEqual(SeagullOneDriveObject x, SeagullOneDriveObject y)
		{
			if (object.ReferenceEquals(x, y))
				return true;
			if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
			{
				return false;
			}

			// Names are compared ignoring case, so a rename that only changes case is seen as
			// neither deleted nor added.
			if (!x.Name.Equals(y.Name, StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get the current directories and all files of given SeagullOneDriveFolder
		/// </summary>
		private List<SeagullOneDriveObject> GetDirectoryObjects(SeagullOneDriveFolder folder)
		{
			//Get subfolder list
			List<SeagullOneDriveFolder> subfolders = folder.ListFolders();

			//Get the list of all files
			List<SeagullOneDriveFile> files = folder.ListFiles();

			List<SeagullOneDriveObject> result = new List<SeagullOneDriveObject>();
			foreach (var item in subfolders)
			{
                // The filter also applies to folders, so recursion only enters subfolders whose
                // names match.
                if (regexSearchPattern == null || regexSearchPattern.IsMatch(item.Name))
				{
					result.Add(item);
				}
			}
			foreach (var item in files)
			{
                if (regexSearchPattern == null || regexSearchPattern.IsMatch(item.Name))
                {
                    result.Add(item);
                }
			}

			return result;
		}

		/// <summary>
		/// Iterate through the deleted items, check if there is any newly added objects is exactly the same as this deleted one
		/// so we can raise the Renamed event instead of deleted and created event.
		/// </summary>
		private void DetectDeletedOrRenamedItems(List<SeagullOneDriveObject> deletedItems, List<SeagullOneDriveObject> addedItems, string uriPath)
		{
			//For all deleted items, lookup if there is any created item which is the same as the deleted one.
			//If there is exactly one, we assume it is the renamed file/folder, so raise the renamed event.
			//Otherwise, raise the deleted event.
			foreach (var item in deletedItems)
			{
				// A rename is assumed when the items have the same type and size and equal, known
				// update times. Zero or several candidates count as a delete, and the candidates
				// are reported as created.
				List<SeagullOneDriveObject> matchItem = addedItems.FindAll(i => (item.GetType() == i.GetType()) && (i.Size == item.Size) && item.UpdatedTime != DateTime.MinValue && i.UpdatedTime != DateTime.MinValue && item.UpdatedTime == i.UpdatedTime);

				//If we found the renamed item,
				if (matchItem.Count == 1)
				{
					SeagullOneDriveObject addedItem = matchItem[0];

					//Remove the renamed items from the added list
					addedItems.Remove(addedItem);

                    //Raise events
                    if (addedItem is SeagullOneDriveFolder && NotifingFor(NotifyFilters.DirectoryName))
					{
                        string oldFolderName = GetFullUriPath(item.Path);

                        //We need to change the folders return key value
                        List<SeagullOneDriveObject> objs;
                        // The old snapshot moves to the new key so the renamed folder's contents
                        // are not all reported as new. Keys of deeper subfolders keep their old
                        // paths.
                        if (folderObjects.TryGetValue(item.Path, out objs))
                        {
                            // Remove task
                            folderObjects.Remove(item.Path);
                            // Insert task
                            folderObjects[addedItem.Path] = objs;
                        }

                        RepositoryFolder folder = new OneDrive_Folder(GetFullUriPath(addedItem.Path), RepositorySettings);
                        OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed, folder.FullName, folder.Name, oldFolderName, item.Name, folder));
					}
					else if (!(addedItem is SeagullOneDriveFolder) && NotifingFor(NotifyFilters.FileName))
					{
						string oldFileName = GetFullUriPath(item.Path);
						RepositoryFile file = new OneDrive_File(GetFullUriPath(addedItem.Path), RepositorySettings);
						OnRenamed(new RepositoryRenameEventArgs(WatcherChangeTypes.Renamed, file.FullName, file.Name, oldFileName, item.Name, file));
					}
				}
				else // May be deleted item here
				{
					//raise the right event
					RepositoryItem rItem = null;
					//Raise events
					if (item is SeagullOneDriveFolder && NotifingFor(NotifyFilters.DirectoryName))
					{
						//If it is a folder,we need to remove all the status information and subfolder items under this folder!
						RemoveDirectory(item.Path);

						rItem = new OneDrive_Folder(GetFullUriPath(item.Path), RepositorySettings);
					}
					else if (!(item is SeagullOneDriveFolder) && NotifingFor(NotifyFilters.FileName))
					{
						rItem = new OneDrive_File(GetFullUriPath(item.Path), RepositorySettings);
					}

					if (rItem != null)
					{
						OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted,
							rItem.FullName, rItem.Name, rItem));
					}
				}
			}
		}

		/// <summary>
		/// Remove the directory object from folderObjects. Raise deleted event for each object. 
		/// If the deleted object is a directory, call this function recursively
		/// </summary>
		/// <param name="itemPath">Path of the removed directory</param>
		private void RemoveDirectory(string itemPath)
		{
			// Deleted is raised for every descendant in the last snapshot, deepest first, with a
			// null item. The caller then raises Deleted for the folder itself.
			if (folderObjects.Keys.Contains(itemPath))
			{
				//Recursively remove subfolders and files and raise deleted event
				List<SeagullOneDriveObject> subObjects = folderObjects[itemPath];
				foreach (var item in subObjects)
				{
					if (item is SeagullOneDriveFolder)
					{
						RemoveDirectory(item.Path);

						//Raise events
						if (NotifingFor(NotifyFilters.DirectoryName))
						{
							OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted,
								GetFullUriPath(itemPath + "/" + item.Name), item.Name, null));
						}
					}
					else if (NotifingFor(NotifyFilters.FileName))
					{
						OnDeleted(new RepositoryWatcherEventArgs(WatcherChangeTypes.Deleted,
							GetFullUriPath(itemPath + "/" + item.Name), item.Name, null));
					}
				}

				folderObjects.Remove(itemPath);
			}

		}

		/// <summary>
		/// Check if there is a NotifyFilter
		/// </summary>
		private bool NotifingFor(NotifyFilters filter)
		{
			// True only if every bit of the filter is set.
			return (_notifyFilter & filter) == filter;
		}

		private string GetFullUriPath(string itemPath)
		{
			// The result is the prefix, then the account name, then the item path. _prefix stays
			// empty until the first poll resolves the root.
			return string.Format("{0}{1}{2}", _prefix, SeagullOneDriveClient.GetAccountNameFromUriString(_path), itemPath);
		}
		#endregion

	}
}
