/*
 * Holds the details of one watched change: its kind, the path and name it concerns and the
 * repository item involved, all set once by a constructor and read-only afterward.
 */
namespace Seagull.Repository
{
	using System;
	using System.IO;
	using System.Security.Permissions;

	/// <summary>
	/// Provides data for the repository event.
	/// </summary>
	public class RepositoryWatcherEventArgs : EventArgs
	{
		/// <summary>
		/// No argument is checked, so a null path, name or item is stored as given.
		/// </summary>
		public RepositoryWatcherEventArgs(WatcherChangeTypes changeTypes, string fullPath, string name, RepositoryItem item)
		{
			this.ChangeType = changeTypes;
			this.FullPath = fullPath;
			this.Name = name;
			this.RepositoryItem = item;
		}

		/// <summary>
		/// Takes change type, full path and name from the given FileSystemEventArgs and pairs them
		/// with the item.
		/// </summary>
		public RepositoryWatcherEventArgs(FileSystemEventArgs args, RepositoryItem item)
		{
			this.ChangeType = args.ChangeType;
			this.FullPath = args.FullPath;
			this.Name = args.Name;
			this.RepositoryItem = item;
		} // RepositoryWatcherEventArgs

		public WatcherChangeTypes ChangeType { get; private set; }
		public string FullPath { get; private set; }
		public string Name { get; private set; }
		public RepositoryItem RepositoryItem { get; private set; }
	} // RepositoryWatcherEventArgs
} // Seagull.Repository namespace
