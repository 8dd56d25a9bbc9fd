namespace Seagull.Repository.Repositories.Ftp
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Threading;

	using Seagull.Framework.Utility;

	using Seagull.Repository.Exceptions;
	using Seagull.Repository.Interfaces;
	using Seagull.Repository.Properties;

	/// <summary>
	/// Polling watcher. A one-shot timer lists the folder and compares it with the previous listing
	/// to raise Created, Deleted, Renamed and Changed events.
	/// </summary>
	internal class Ftp_Watcher : RepositoryWatcher
	{
		#region Constants
		/// <summary>
		/// Milliseconds between the starts of two polls.
		/// </summary>
		private const int DefaultPollingInterval = 3000;
		#endregion

		#region Fields

		/// <summary>
		/// Key under which a folder info's Custom properties hold the child watcher for that
		/// folder.
		/// </summary>
		private static readonly string WatcherItem = "WATCHER";

		private bool _isDisposed;
		private Ftp_Folder _rootFolder;
		private System.Threading.Timer _timer;
		private NotifyFilters _notifyFilter;
		private int _pollingInterval = DefaultPollingInterval;
		private Dictionary<string, RepositoryFileInfo> _savedFileCollection;
		private Dictionary<string, RepositoryFolderInfo> _savedDirectoryCollection;
		private bool _enableRaisingEvents;

		#endregion

		#region Private functions

		/// <summary>
		/// The timer is one-shot (period Infinite). TimerCallback re-arms it after each poll, so
		/// polls never overlap.
		/// </summary>
		private void StartPolling(int dueTime = 0, int interval = DefaultPollingInterval)
		{
			if (_timer != null)
			{
				_timer.Dispose();
			}

			_pollingInterval = interval;
			_timer = new System.Threading.Timer(TimerCallback);
			_timer.Change(dueTime, System.Threading.Timeout.Infinite);
		}

		private void StopPolling()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}

		#endregion

		#region Public properties overriding parent properties.

		/// <summary>
		/// Security and any other filters are dropped by the NotifyFilter setter.
		/// </summary>
		public static NotifyFilters ValidNotifyFilters
		{
			get
			{
				// Ftp does not provide a file handle when monitoring for file system changes.
				// Since Security cannot be retrieved, do not send information when the SECURITY flag is enabled.
				return NotifyFilters.FileName |
							 NotifyFilters.DirectoryName |
							 NotifyFilters.Size |
							 NotifyFilters.LastWrite;
			}
		}

		/// <summary>
		/// Sets or gets the path to the repository file system location.
		/// </summary>
		public override string Path
		{
			get
			{
				return _rootFolder.FullName;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new RepositoryException(Resources.Msg_Repository_Watcher_PathNullOrEmpty);
				}

				// A new Ftp_Folder is created only when the path changes. It takes
				// RepositorySettings as they are at that moment, so set the settings before Path.
				if (_rootFolder == null || _rootFolder.FullName != value)
				{
					_rootFolder = new Ftp_Folder(value, RepositorySettings);
				}
			}
		}


		/// <summary>
		/// Sets or gets the filters indicating the type of changes to watch for.
		/// </summary>
		public override NotifyFilters NotifyFilter
		{
			get
			{
				return _notifyFilter;
			}
			// Example: LastWrite | Security is stored as LastWrite only.
			set
			{
				// filter out any invalid bits that cannot be set
				_notifyFilter = value & ValidNotifyFilters;
			}
		}

		/// <summary>
		/// True when events are continuously being monitored otherwise false.
		/// </summary>
		public override bool EnableRaisingEvents
		{
			get
			{
				return _enableRaisingEvents;
			}
			set
			{
				// Setting the current value again does not restart polling.
				if (_enableRaisingEvents != value)
				{
					_enableRaisingEvents = value;

					if (value)
					{
						StartPolling(
								dueTime: 0,
								interval: DefaultPollingInterval);
					}
					else
					{
						StopPolling();
					}
				}
			} // EnableRaisingEvents
		}

		#endregion

		#region Public functions overriding parent functions.

		/// <summary>
		/// Releases the unmanaged resources used by the watcher and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					if (_timer != null)
					{
						_timer.Dispose();
					}
					_timer = null;
				}

				_isDisposed = true;
			}
		}

		#endregion

		#region Polling functions
		/// <summary>
		/// Returns the values of setA whose keys are missing from setB, in setA's enumeration
		/// order.
		/// </summary>
		private static List<_ValueType> SetDifference<_KeyType, _ValueType>(Dictionary<_KeyType, _ValueType> setA, Dictionary<_KeyType, _ValueType> setB)
		{
			var results = new List<_ValueType>();

			foreach (_KeyType key in setA.Keys)
			{
				if (!setB.ContainsKey(key))
				{
					results.Add(setA[key]);
				}
			}

			return results;
		}

		private string GetFullPath(string fileName)
		{
			return Seagull.Repository.Path.Combine(Path, fileName);
		}

		/// <summary>
		/// Compare the file names on disk to the file names in the cache.
		/// When the number of files on disk and in the cache match, compare the file names and
		/// raise the relevant event as needed.
		/// When the number of files on disk and in the cache do not match, raise the deleted and created event as needed.
		/// </summary>
		private void CompareFileNames(Dictionary<string, RepositoryFileInfo> fileCollection)
		{
			// The first poll only records a baseline and raises no events.
			if (_savedFileCollection == null)
			{
				return;
			}

			var deletedFiles = SetDifference(_savedFileCollection, fileCollection);
			var addedFiles = SetDifference(fileCollection, _savedFileCollection);

			foreach (var deletedFile in deletedFiles)
			{
				ThrowIfCanceled();

				var modifiedTime = deletedFile.LastWriteTime;
				var size = deletedFile.Length;

				var deletedFileName = deletedFile.Name;
				// A vanished file counts as renamed only when exactly one new file has the same
				// length and last-write time. With zero or several matches it is reported as
				// deleted, and the new files as created.
				var addedFile = addedFiles.FindAll(
						item =>
						{
							return item.Length == size && item.LastWriteTime == modifiedTime;
						});

				if (addedFile.Count == 1)
				{
					// Remove the saved files and raise rename event.
					// Removing the items here will make it faster for the subsequent iinner and outer loop.
					addedFiles.Remove(addedFile[0]);

					// Renamed actions
					var newFileName = addedFile[0].Name;
					var newFile = new Ftp_File(addedFile[0].FullName, _rootFolder.Settings);

					// Send the rename event.
					OnRenamed(new RepositoryRenameEventArgs(
							WatcherChangeTypes.Renamed,
							fullPath: GetFullPath(newFileName),
							name: newFileName,
							oldFullPath: GetFullPath(deletedFileName),
							oldName: deletedFileName,
							item: newFile));
				}
				else
				{
					// Deleted files.
					// Saved file collection contains at least 1 file that is not in the repository.
					var deletedItem = new Ftp_File(deletedFile.FullName, _rootFolder.Settings);

					// Send the deleted event.
					OnDeleted(new RepositoryWatcherEventArgs(
							changeTypes: WatcherChangeTypes.Deleted,
							fullPath: GetFullPath(deletedFileName),
							name: deletedFileName,
							item: deletedItem));
				}
			}

			// Created files.
			// Repository contains at least 1 file that is not in the saved file collection.
			foreach (var item in addedFiles)
			{
				ThrowIfCanceled();

				var name = item.Name;
				// Entries without a name raise no Created event.
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}

				var createdItem = new Ftp_File(item.FullName, _rootFolder.Settings);

				// Send the created event.
				OnCreated(new RepositoryWatcherEventArgs(
						changeTypes: WatcherChangeTypes.Created,
						fullPath: GetFullPath(name),
						name: name,
						item: createdItem));
			}
		}

		/// <summary>
		/// Compare the timestamp of the files on disk to the timestamps in the cache.
		/// Raise the changed event as needed.
		/// </summary>
		private void CompareFileChange(Dictionary<string, RepositoryFileInfo> fileCollection)
		{
			bool notifyDate = (_notifyFilter & NotifyFilters.LastWrite) != 0;
			bool notifySize = (_notifyFilter & NotifyFilters.Size) != 0;

			// Nothing happens on the first poll, or when neither LastWrite nor Size is watched.
			if (_savedFileCollection == null || (!notifyDate && !notifySize))
			{
				return;
			}

			foreach (var key in _savedFileCollection.Keys)
			{
				ThrowIfCanceled();

				// Only files present in both listings are compared here. New and vanished files
				// belong to CompareFileNames.
				if (!fileCollection.ContainsKey(key))
				{
					continue;
				}

				if (notifyDate)
				{
					// Changed event.
					var time1 = _savedFileCollection[key].LastWriteTime;
					var time2 = fileCollection[key].LastWriteTime;
					if (time2 != time1)
					{
						var changedItem = new Ftp_File(fileCollection[key].FullName, _rootFolder.Settings);

						// Send the changed event.
						OnChanged(new RepositoryWatcherEventArgs(
								changeTypes: WatcherChangeTypes.Changed,
								fullPath: GetFullPath(key),
								name: key,
								item: changedItem));
					}
				}

				// A file whose time and size both changed raises two Changed events when both
				// filters are set.
				if (notifySize)
				{
					if (_savedFileCollection[key].Length != fileCollection[key].Length)
					{
						var changedItem = new Ftp_File(fileCollection[key].FullName, _rootFolder.Settings);

						// Send the changed event.
						OnChanged(new RepositoryWatcherEventArgs(
								changeTypes: WatcherChangeTypes.Changed,
								fullPath: GetFullPath(key),
								name: key,
								item: changedItem));
					}
				}
			}
		} // CompareFileChange

		private void CompareDirectoryNames(Dictionary<string, RepositoryFolderInfo> folderCollection)
		{
			if (_savedDirectoryCollection == null)
			{
				return;
			}

			var deletedFolders = SetDifference(_savedDirectoryCollection, folderCollection);
			var addedFolders = SetDifference(folderCollection, _savedDirectoryCollection);

			foreach (var deletedFolder in deletedFolders)
			{
				ThrowIfCanceled();

				var timestamp = deletedFolder.LastWriteTime;
				var deletedFolderName = deletedFolder.Name;

				// Find the renamed file.
				var newFolderList = addedFolders.FindAll(
						item =>
						{
							// Folders are matched on last-write time alone, so two folders with
							// the same time produce Deleted and Created instead of Renamed.
							return item.LastWriteTime == timestamp;
						});

				if (newFolderList.Count == 1)
				{
					// Remove the saved files and raise rename event.
					// Removing the items here will make it faster for the subsequent iinner and outer loop.
					var newFolderName = newFolderList[0].Name;

					addedFolders.Remove(newFolderList[0]);

					// Renamed actions
					var renameItem = new Ftp_Folder(newFolderList[0].FullName, _rootFolder.Settings);

					// Send the rename event.
					OnRenamed(new RepositoryRenameEventArgs(
							WatcherChangeTypes.Renamed,
							fullPath: GetFullPath(newFolderName),
							name: newFolderName,
							oldFullPath: GetFullPath(deletedFolderName),
							oldName: deletedFolderName,
							item: renameItem));
				}
				else
				{
					// Deleted folders.
					// Saved folder collection contains at least 1 folder that is not in the repository.
					var deletedItem = new Ftp_Folder(deletedFolder.FullName, _rootFolder.Settings);

					// Send the deleted event.
					OnDeleted(new RepositoryWatcherEventArgs(
							changeTypes: WatcherChangeTypes.Deleted,
							fullPath: GetFullPath(deletedFolderName),
							name: deletedFolderName,
							item: deletedItem));
				}
			}

			// Created folders.
			// Repository contains at least 1 folder that is not in the saved folder collection.
			foreach (var item in addedFolders)
			{
				ThrowIfCanceled();

				var name = item.Name;
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}

				var createdItem = new Ftp_Folder(item.FullName, _rootFolder.Settings);

				// Send the created event.
				OnCreated(new RepositoryWatcherEventArgs(
						changeTypes: WatcherChangeTypes.Created,
						fullPath: GetFullPath(name),
						name: name,
						item: createdItem));
			}
		}

		private Ftp_Watcher FindSubfolderWatcher(RepositoryFolderInfo subFolderInfo)
		{
			var folderKey = subFolderInfo.Name;
			Ftp_Watcher childWatcher = null;
			// The child watcher from the previous poll is reused so it keeps its saved listing. A
			// new child starts without a baseline and raises nothing on its first poll.
			if (_savedDirectoryCollection != null && _savedDirectoryCollection.ContainsKey(folderKey))
			{
				childWatcher = _savedDirectoryCollection[folderKey].Custom.GetPropertyValue<Ftp_Watcher>(WatcherItem);
				if (childWatcher != null)
				{
					return childWatcher;
				}
			}

			var subFolder = new Ftp_Folder(subFolderInfo.FullName, _rootFolder.Settings);
			childWatcher = new Ftp_Watcher();
			// Settings are assigned before Path so that the child's Ftp_Folder receives them.
			childWatcher.RepositorySettings = _rootFolder.Settings;
			childWatcher.Path = subFolder.FullName;
			childWatcher.IncludeSubdirectories = true;
			childWatcher.NotifyFilter = NotifyFilter;
			childWatcher.Filter = Filter;
			// The field is set directly, bypassing the property, so the child starts no timer. The
			// parent polls it through PollingFolderStatus.
			childWatcher._enableRaisingEvents = EnableRaisingEvents;
			ChainEventsTo(childWatcher);

			return childWatcher;
		}

		/// <summary>
		/// Polls the ftp directory to determine what has been modified.
		/// </summary>
		private void PollingFolderStatus()
		{
			// With no filters nothing is listed, and the saved collections stay as they are.
			if (_notifyFilter == 0)
			{
				return;
			}

			var fileCollection = new Dictionary<string, RepositoryFileInfo>();
			var folderCollection = new Dictionary<string, RepositoryFolderInfo>();

			try
			{
				// Fill in directory lists.
				string regexPattern = Filter.WildcardToRegexPattern();
				// An empty pattern accepts every file. Matching ignores case and applies only to
				// files, never to folders.
				var regex = !string.IsNullOrEmpty(regexPattern)
					? new Regex(regexPattern, RegexOptions.IgnoreCase)
					: null;

				// One detail listing per folder per poll. The loop stops at the first empty line,
				// so entries after a blank line are not read.
				var streamReader = new StringReader(_rootFolder.GetDirectoryDetails(Path, CancelToken));
				var fileDirEntry = streamReader.ReadLine();

				while (!string.IsNullOrEmpty(fileDirEntry))
				{
					Ftp_FileInfo file = null;
					// A line the file parser supports becomes a file. Any other line is parsed
					// again as a folder.
					if ((file = new Ftp_FileInfo(fileDirEntry)).Ftp.Supported)
					{
						if (file.Ftp.FtpStyle == Style.Unknown)
						{
							// General warning to user that some files/folder could not be reviewed.
							if (EnableRaisingEvents)
							{
								var errArgs = new RepositoryWatcherErrorEventArgs(new Exception(string.Format(Resources.Msg_FilePatternFailed, fileDirEntry)));
								errArgs.IsWarning = true;
								OnError(errArgs);
							}
						}
						else
						{
							var filename = file.Name;
							if (regex == null || regex.IsMatch(filename))
							{
								var key = file.Name;
								file.FullName_Internal = GetFullPath(file.Name);
								// Keyed by bare name, so a repeated name keeps the last line.
								fileCollection[key] = file;
							}
						}
					}
					else
					{
						var dir = new Ftp_FolderInfo(fileDirEntry);
						if (dir.Ftp.FtpStyle == Style.Unknown)
						{
							// General warning to user that some files/folder could not be reviewed.
							if (EnableRaisingEvents)
							{
								var errArgs = new RepositoryWatcherErrorEventArgs(new Exception(string.Format(Resources.Msg_FilePatternFailed, fileDirEntry)));
								errArgs.IsWarning = true;
								OnError(errArgs);
							}
						}
						else if (((IFtp_FolderInfo)dir).Supported)
						{
							dir.FullName_Internal = GetFullPath(dir.Name);

							var key2 = dir.Name;
							folderCollection[key2] = dir;

							if (IncludeSubdirectories)
							{
								folderCollection[key2].Custom.Add(WatcherItem, FindSubfolderWatcher(dir));
							}
						}
					}

					// Get the next line in the stream
					fileDirEntry = streamReader.ReadLine();
				}

				// While events are disabled, the listing is still taken and kept as the next
				// baseline.
				if (EnableRaisingEvents)
				{
					// Process the file and folder lists that we have so far.
					if ((_notifyFilter & NotifyFilters.FileName) != 0)
					{
						CompareFileNames(fileCollection);
					}

					if ((_notifyFilter & NotifyFilters.DirectoryName) != 0)
					{
						CompareDirectoryNames(folderCollection);
					}

					if ((_notifyFilter & NotifyFilters.LastWrite) != 0 ||
							(_notifyFilter & NotifyFilters.Size) != 0)
					{
						CompareFileChange(fileCollection);
					}

					// Children are polled after this folder's events, recursively, inside the same
					// timer callback.
					if (IncludeSubdirectories)
					{
						// When we have subdirectories in the folder collection.
						// Recursively call the PollingFolderStatus method
						foreach (var dir in folderCollection.Values)
						{
							var subWatcher = dir.Custom.GetPropertyValue<Ftp_Watcher>(WatcherItem);
							if (subWatcher != null)
							{
								subWatcher.PollingFolderStatus();
							}
						}
					}
				}
			} // try
			catch (Exception ex)
			{
				// Cancellation reaches TimerCallback, which then disables events.
				if (ex is OperationCanceledException)
				{
					// This handler will do extra clean up
					throw;
				}

				if (EnableRaisingEvents)
				{
					// Looks like a general exception.. Pass it on.
					OnError(new RepositoryWatcherErrorEventArgs(ex));
				}
			} // catch
			finally
			{
				// Saved the polled data for later review
				_savedFileCollection = fileCollection;
				// Replaced even when listing failed part-way, so the next poll compares against
				// whatever was gathered.
				_savedDirectoryCollection = folderCollection;
			}
		}

		#endregion

		#region Timer event callback handler

		private void ThrowIfCanceled()
		{
			CancelToken.ThrowIfCancellationRequested();
		}

		private void TimerCallback(Object state)
		{
			// With no path set, the callback returns without re-arming the timer.
			if (_rootFolder == null)
			{
				return;
			}

			Stopwatch stopWatch = new Stopwatch();
			// The delay to the next poll is the interval minus the poll time. Example: a 3000 ms
			// interval and a 1200 ms poll wait 1800 ms. A poll of 3000 ms or more loops at once.
			int dueTime = 0;

			var cancelToken = CancelToken;
			if (cancelToken.IsCancellationRequested)
			{
				// The property setter disposes the timer, so polling stops.
				EnableRaisingEvents = false;
				return;
			}

			try
			{
				do
				{
					// Get the ellapted time of the time; we will subtract the polling interval by the time it took for the polling process
					// to complete his processing.
					stopWatch.Restart();
					PollingFolderStatus();
					stopWatch.Stop();

					// Reset the timer.
					dueTime = Math.Min(_pollingInterval - (int)stopWatch.Elapsed.TotalMilliseconds, _pollingInterval);

					// Check that the operation is canceled.
					if (CancelToken.IsCancellationRequested)
					{
						// Stop the polling process if the operation is canceled.
						EnableRaisingEvents = false;
					}
				} while (dueTime <= 0 && _enableRaisingEvents);

				// After polling has been switched off, _timer is null and the timer is not
				// re-armed.
				if (_enableRaisingEvents && _timer != null)
				{
					_timer.Change(dueTime, Timeout.Infinite);
				}
			}
			catch (Exception ex)
			{
				// Any failure stops polling and is reported through OnError once.
				EnableRaisingEvents = false;
				OnError(new RepositoryWatcherErrorEventArgs(ex));
			}
		}

		#endregion
	} // class Ftp_Watcher
} // namespace Seagull.Repository.Repositories.Ftp
