/*
 * Represents one OneDrive file as a repository file, through a SeagullOneDriveClient and a lazily
 * fetched SeagullOneDriveFile. The full URI string in _path is the source of truth: UpdateName
 * derives FullName, Name, _prefix and the client-relative _referencePath from it. Most operations
 * first call Refresh when no file object is cached, then run their client work through
 * AsyncTaskHelper with the token. Moves, renames and deletes replace or clear the cached object
 * and info so that later calls stay consistent with the store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.CloudStorage.OneDrive;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using static System.String;

namespace Seagull.Repository.Repositories.OneDrive
{
	/// <summary>
	/// A Seagull Repository File to be placed on a OneDrive.
	/// </summary>
	internal class OneDrive_File : RepositoryFile
	{
		/// <summary>
		/// Either created here for a path or shared with the listing code that produced the file
		/// object.
		/// </summary>
		private SeagullOneDriveClient _oneDriveClient;
		/// <summary>
		/// Cached file handle; null until Refresh or a write fetches it, and reset to null by
		/// Delete.
		/// </summary>
		private SeagullOneDriveFile _fileObject;
		private string _path;
		private string _referencePath;
		private OneDrive_FileInfo _fileInfo;
		private string _prefix = string.Empty;
		
		public OneDrive_File(string path, RepositorySettings settings)
			: base(path, settings)
		{
			_oneDriveClient = new SeagullOneDriveClient();
			_oneDriveClient.AccountName = SeagullOneDriveClient.GetAccountNameFromUriString(path);

			// A path without an account name is rejected at construction.
			if (String.IsNullOrWhiteSpace(_oneDriveClient.AccountName))
				throw new RepositoryException(Resources.Msg_FilePath_Invalid, path);

			_path = path;
			UpdateName();
		}

		internal OneDrive_File(SeagullOneDriveFile file, string prefix, SeagullOneDriveClient client, RepositorySettings settings)
			: base(file.Name, settings)
		{
			_oneDriveClient = client;

			// A file path that already carries a scheme is kept; otherwise the scheme and the
			// account are prepended so that _path is always a full URI.
			if (Path.HasOneDrivePrefix(file.Path) || Path.HasCloudPrefix(file.Path))
				_path = file.Path;
			else
				_path = $"{prefix}{client.AccountName}{file.Path}";

			_fileObject = file;
			UpdateName();
		}

		public override RepositoryFileInfo FileInfo
		{
			get
			{
				if (_fileInfo == null)
					Refresh(_path, null);

				return _fileInfo;
			}
			internal set
			{
				// Only OneDrive infos are accepted; any other type throws ArgumentException.
				if (value is OneDrive_FileInfo)
					_fileInfo = value as OneDrive_FileInfo;
				else
					throw new ArgumentException();
			}
		}

		public override string Comment
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public override bool Hidden
		{
			get
			{
				return false;
			}
			internal set
			{
				throw new NotImplementedException();
			}
		}

		public override string TargetName
		{
			get { return _path; }
		}

		public override void Refresh(CancellationToken? cancelToken)
		{
			Refresh(_path, cancelToken);
		}

		public override byte[] ReadAllBytes(CancellationToken? cancelToken)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				// The buffer is sized from the cached object's Size, and a MemoryStream over a
				// fixed array cannot grow past it.
				byte[] data = new byte[_fileObject.Size];

				using (var stream = new MemoryStream(data))
					_fileObject.Read(stream);

				return data;
			}, cancelToken);
		}

		public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
		{
			return encoding.GetString(ReadAllBytes(cancelToken));
		}

		public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
		{
			WriteAllBytes(encoding.GetBytes(data));
		}

		public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
		{
			AsyncTaskHelper.RunActionAsync(() =>
			{
				try
				{
					if (_fileObject == null)
						_fileObject = _oneDriveClient.GetFile(_referencePath, true);

					// Null data writes an empty stream.
					using (var stream = new MemoryStream(data ?? new byte[0]))
						_fileObject.Write(stream);

					// Rebuilds the info from the written object so that the cached info reflects
					// the new content.
					_fileInfo = new OneDrive_FileInfo(_fileObject, SeagullOneDriveClient.GetAccountNameFromUriString(_path), _prefix);
				}
				catch (Exception e)
				{
					throw new RepositoryException(String.Format("Could not write the data to the target file. Details: {0}", e.Message), e);
				}
			}, cancelToken);
		}

		public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
		{
			AppendBytes(encoding.GetBytes(data));
		}

		public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			// Appending rewrites the whole file: the current content is read, the new bytes are
			// placed after it, and the result is written back.
			var originalData = ReadAllBytes(cancelToken);

			AsyncTaskHelper.RunActionAsync(() =>
			{
				// For 3 existing bytes and 2 new ones this is a 5-byte array, with the new bytes
				// copied in at offset 3.
				byte[] combinedData = new byte[originalData.LongLength + data.LongLength];
				originalData.CopyTo(combinedData, 0);
				data.CopyTo(combinedData, originalData.Length);

				using (var stream = new MemoryStream(combinedData))
					_fileObject.Write(stream);

			}, cancelToken);
		}

		public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite = false)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			string newFullName = AsyncTaskHelper.RunFuncAsync(() =>
			{
				_fileObject.Rename(newFileName, overwrite);
				// The new full name is built from the renamed object's Path, so it already
				// reflects the rename.
				return $"{_prefix}{_oneDriveClient.AccountName}{_fileObject.Path}";
			}, cancelToken);

			// Re-derives names, _referencePath and the info from the new path.
			Refresh(newFullName, cancelToken);

			return newFullName;
		}

		public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				var destinationUri = new Uri(destination);
				string destinationFile = destinationUri.LocalPath;

				// Only the local part of the destination is compared, so a destination naming this
				// same file is refused.
				if (_referencePath.Equals(destinationFile))
					throw new RepositoryException("Source file and destination file are the same object");

				try
				{
					var newFile = _oneDriveClient.CopyFileTo(_fileObject, destinationFile, overwrite);
					return new OneDrive_File(newFile, _prefix, _oneDriveClient, Settings);
				}
				catch (IOException e)
				{
					// The client signals an existing target with the message "File Exists", which
					// is mapped to RepositoryFileAlreadyExistsException; other IOExceptions are
					// wrapped.
					if (e.Message == "File Exists")
						throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
					else
						throw new RepositoryException(e.Message, e);
				}
			}, cancelToken);
		}

		public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			AsyncTaskHelper.RunActionAsync(() =>
			{
				var destinationUri = new Uri(destination);
				string destinationFile = destinationUri.LocalPath;

				if (_referencePath.Equals(destinationFile))
					throw new RepositoryException("Source file and destination file are the same object");

				try
				{
					// A move is a copy followed by a delete of the source; if the copy fails, the
					// source is left untouched.
					var newFile = _oneDriveClient.CopyFileTo(_fileObject, destinationFile, overwrite);
					_fileObject.Delete();
					_fileObject = newFile;

					// Points this instance at the new location before refreshing its names and
					// info.
					_path = $"{_prefix}{_oneDriveClient.AccountName}{_fileObject.Path}";
					Refresh(cancelToken);
				}
				catch (IOException e)
				{
					if (e.Message == "File Exists")
						throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
					else
						throw new RepositoryException(e.Message, e);
				}
			}, cancelToken);
		}

		public override void Delete(CancellationToken? cancelToken)
		{
			if (_fileObject == null)
				Refresh(cancelToken);

			AsyncTaskHelper.RunActionAsync(() =>
			{
				_fileObject.Delete();
				// Clearing both caches makes later calls fetch the file again, which then reports
				// it as not found.
				_fileObject = null;
				_fileInfo = null;

			}, cancelToken);
		}

		public override bool Lock()
		{
			throw new NotImplementedException();
		}

		public override void Unlock()
		{
			throw new NotImplementedException();
		}

		public override bool Exists(CancellationToken? cancelToken)
		{
			try
			{
				// Existence is probed by fetching the file; only not-found errors mean false, and
				// other exceptions propagate.
				_oneDriveClient.GetFile(_referencePath, false);
				return true;
			}
			catch (FileNotFoundException)
			{
				return false;
			}
			catch (DirectoryNotFoundException)
			{
				return false;
			}
		}

		public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
		{
			return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
		}

		public override void CleanUp()
		{
			throw new NotImplementedException();
		}

		public override System.Drawing.Image GetPreview(Size thumbnailSize, Color backgroundColor)
		{
			throw new NotImplementedException();
		}

		private void UpdateName()
		{
			if (Path.HasCloudPrefix(_path))
				_prefix = "cloud://";
			else
				_prefix = "onedrive://";

			FullName = _path;
			Name = Path.GetFileName(_path);

			var u = new Uri(_path);
			_referencePath = u.LocalPath;
		}

		private void Refresh(string path, CancellationToken? token)
		{
			// The path and names are updated before the lookup, so they change even when the
			// lookup then fails.
			_path = path;
			UpdateName();

			AsyncTaskHelper.RunActionAsync(() =>
			{
				if (_fileObject == null)
				{
					try
					{
						// Fetched only when nothing is cached; a cached object is reused as it is.
						_fileObject = _oneDriveClient.GetFile(_referencePath, false);
					}

					catch (FileNotFoundException e)
					{
						// A missing file and a missing parent folder are mapped to different
						// repository exceptions, with the original exception passed along.
						throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, path), new object[] { e });
					}
					catch (DirectoryNotFoundException e)
					{
						throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, path), new object[] { e });
					}
				}

				// The info is rebuilt on every refresh, using the account parsed from the given
				// path.
				_fileInfo = new OneDrive_FileInfo(_fileObject, SeagullOneDriveClient.GetAccountNameFromUriString(path), _prefix);
			}, token);


		}
	}
}
