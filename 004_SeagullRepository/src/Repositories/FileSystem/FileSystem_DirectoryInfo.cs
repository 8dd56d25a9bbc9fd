/*
 * Adapts a DirectoryInfo to the repository folder-info model. Its UTC creation, access and write
 * times are exposed only through the explicit ILocalFile_FolderInfo implementation, which reads
 * and writes the wrapped DirectoryInfo directly.
 */
using System;
using System.IO;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.FileSystem
{
	/// <summary>
	/// Represents the FileSystem-specific DirectoryInfo
	/// </summary>
	internal class FileSystem_DirectoryInfo : RepositoryFolderInfo, ILocalFile_FolderInfo
	{
		private DirectoryInfo _info;
		private bool _supported;

		/// <summary>
		/// Leaves _info null and Supported false, so the timestamp members would throw until
		/// UpdateDirectoryInfo supplies an info.
		/// </summary>
		public FileSystem_DirectoryInfo()
		{
		}

		public FileSystem_DirectoryInfo(DirectoryInfo dirInfo)
		{
			if (dirInfo == null) { throw new ArgumentNullException(); }
			_info = dirInfo;
			_supported = true;
            // Points the inherited Local view at this object.
            Local = this;
		}

		internal void UpdateDirectoryInfo(DirectoryInfo info)
		{
			// A null argument is ignored and the previous info is kept.
			if (info != null)
			{
				_info = info;
			}
		}

		#region ILocalFile_FolderInfo Members

		bool ILocalFile_FolderInfo.Supported
		{
			get { return _supported; }
		}

		DateTime ILocalFile_FolderInfo.CreationTimeUtc
		{
			get
			{
				return _info.CreationTimeUtc;
			}
			// Assigning through DirectoryInfo writes the timestamp to the directory on disk.
			set
			{
				_info.CreationTimeUtc = value;
			}
		}

		DateTime ILocalFile_FolderInfo.LastAccessTimeUtc
		{
			get
			{
				return _info.LastAccessTimeUtc;
			}
			set
			{
				_info.LastAccessTimeUtc = value;
			}
		}

		DateTime ILocalFile_FolderInfo.LastWriteTimeUtc
		{
			get
			{
				return _info.LastWriteTimeUtc;
			}
			set
			{
				_info.LastWriteTimeUtc = value;
			}
		}

		#endregion
	}
}
