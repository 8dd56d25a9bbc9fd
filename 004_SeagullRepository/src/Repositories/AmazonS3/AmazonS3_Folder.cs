/*
 * Maps a repository folder onto an S3 account, bucket or key prefix: the account root lists
 * buckets, a bucket root lists top-level keys, and a deeper folder is a key prefix ending in "/".
 * Every listing, create, move and delete goes through AmazonS3Client and is run with
 * AsyncTaskHelper using the caller's token. UpdateName derives _bucket, _folderPath and _prefix
 * from the path, and the other members depend on those fields. Refresh fills _folderInfo, and the
 * listing methods and Delete call it first when it is still null. Client errors inside the
 * listings are rethrown as RepositoryException with the original as inner exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Seagull.CloudStorage.AmazonS3;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.AmazonS3
{
	/// <summary>
	/// A Seagull Repository Folder to be placed on an AmazonS3 storage.
	/// </summary>
	internal class AmazonS3_Folder : RepositoryFolder
	{
		/// <summary>
		/// Shared with every child folder and file built here, so setting its Region in UpdateName
		/// also affects them.
		/// </summary>
		private AmazonS3Client _client;
		private Uri _uri = null;
		private AmazonS3_FolderInfo _folderInfo;
		private string _bucket = string.Empty;
		private string _region = string.Empty;
		private string _prefix = string.Empty;
		/// <summary>
		/// Key prefix inside _bucket; empty for a bucket root, otherwise ending in "/" (for example
		/// "photos/2020/").
		/// </summary>
		private string _folderPath = string.Empty;

		/// <summary>
		/// Creates a new AmazonS3 Repository instance.
		/// </summary>
		/// <param name="path">The path of the folder to get the information for.</param>
		public AmazonS3_Folder(string path, RepositorySettings settings) : base(path, settings)
		{
			var accountName = AmazonS3Client.GetAccountNameFromPath(path);
			if (String.IsNullOrWhiteSpace(accountName))
				throw new ArgumentException(Resources.Msg_DropboxAccount_NoAccountName);

			if (settings == null)
				Settings = new RepositorySettings();

			// The account taken from the path must agree with any user name already present in the
			// settings; an empty user name is filled in from the path.
			if (ReferenceEquals(Settings.Authorization, null))
				Settings.Authorization = new AuthorizationSettings() { UserName = accountName };
			else if (String.IsNullOrWhiteSpace(Settings.Authorization.UserName))
				Settings.Authorization.UserName = accountName;
			else if (!String.Equals(Settings.Authorization.UserName, accountName))
				throw new RepositoryException("Provided account name in settings differs from the URI account name");

			_client = new AmazonS3Client(accountName);

			UpdateName(path);
		}

		/// <summary>
		/// Creates a new AmazonS3 Repository instance.
		/// </summary>
		/// <param name="path">The path of the folder to get the information for.</param>
		public AmazonS3_Folder(string path, RepositorySettings settings, AmazonS3Client client) : base(path, settings)
		{
			// Used for children created during listing, which reuse the parent's client; its
			// account and region must match the path.
			if (AmazonS3Client.GetAccountNameFromPath(path) != client.AccountName)
				throw new ArgumentException("Provided client doesn't match the path given.");

			if (AmazonS3Client.GetRegionFromPath(path) != client.Region)
				throw new ArgumentException("Provided client doesn't match the path given.");

			_client = client;

			UpdateName(path);
		}

		public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
		{
			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				if (_folderInfo == null)
					Refresh(cancelToken);

				if (cancelToken != null)
					cancelToken.Value.ThrowIfCancellationRequested();

				var folders = new RepositoryFolderCollection();

				try
				{
					if (String.IsNullOrEmpty(_bucket))
					{
						// With no bucket this is the account root, so each bucket becomes a child
						// folder whose path is this FullName followed by the bucket name.
						foreach (var bucket in _client.ListBuckets())
						{
							var f = new AmazonS3_Folder($"{this.FullName}{bucket.Name}", this.Settings, _client);
							folders.Add(f);
						}
					}
					else
					{
						// Listed keys start with _folderPath, so cutting off its length leaves the
						// part relative to this folder.
						int prefixLength = _folderPath.Length;

						foreach (var o in _client.ListObjects(_bucket, _folderPath))
						{
							var objectPath = o.Key.Substring(prefixLength);

							if (objectPath.EndsWith("/"))
							{
								var trimmedPath = objectPath.TrimStart('/');

								// This is a subfolder
								if (trimmedPath.Count(c => c == '/') == 1)
								{
									var f = new AmazonS3_Folder($"{o.FullPath}", this.Settings, _client);
									folders.Add(f);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					throw new RepositoryException(e.Message, e);
				}

				return folders;
			}, cancelToken);
		}

		public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
		{
			return GetFiles(String.Empty, cancelToken);
		}

		public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
		{
			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				if (_folderInfo == null)
					Refresh(cancelToken);

				if (cancelToken != null)
					cancelToken.Value.ThrowIfCancellationRequested();

				var files = new RepositoryFileCollection();

				try
				{
					if (!String.IsNullOrEmpty(_bucket))
					{
						// Lists every key under the prefix, including nested ones;
						// IsFileOfThisFolder drops subfolder markers and files deeper down.
						foreach (var o in _client.ListObjects(_bucket, _folderPath))
						{
							if (!IsFileOfThisFolder(o.Key))
								continue;

							var f = new AmazonS3_File($"{o.FullPath}", this.Settings, _client) { FileInfo = new AmazonS3_FileInfo(o, _prefix) };

							// A null filter keeps every direct file.
							if (ReferenceEquals(filter, null) || filter.IsMatch(f))
								files.Add(f);
						}
					}
				}
				catch (Exception e)
				{
					throw new RepositoryException(e.Message, e);
				}

				return files;
			}, cancelToken);
		}

		public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
		{
			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				if (_folderInfo == null)
					Refresh(cancelToken);

				if (cancelToken != null)
					cancelToken.Value.ThrowIfCancellationRequested();

				var useFilter = false;
				Regex regex = null;

				if (!String.IsNullOrEmpty(searchPattern))
				{
					string pattern = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(searchPattern);
					regex = new Regex(pattern, RegexOptions.IgnoreCase);
					useFilter = true;
				}

				var files = new RepositoryFileCollection();

				try
				{
					if (!String.IsNullOrEmpty(_bucket))
					{
						foreach (var o in _client.ListObjects(_bucket, _folderPath))
						{
							// The wildcard regex is tested case-insensitively against the text
							// after the last '/' only, so "*.jpg" matches "photos/a.JPG" by its
							// name "a.JPG".
							if (!useFilter || regex.IsMatch(o.Key.Substring(o.Key.LastIndexOf('/') + 1)))
							{
								if (IsFileOfThisFolder(o.Key))
									files.Add(new AmazonS3_File($"{o.FullPath}", this.Settings, _client) { FileInfo = new AmazonS3_FileInfo(o, _prefix) });
							}
						}
					}
				}
				catch (Exception e)
				{
					throw new RepositoryException(e.Message, e);
				}

				return files;
			}, cancelToken);
		}

		public override RepositoryFolderInfo DirectoryInfo
		{
			get
			{
				if (_folderInfo == null)
					Refresh();

				return _folderInfo;
			}

			// The info can only be built by Refresh; assigning it throws.
			internal set { throw new NotImplementedException(); }
		}

		public override void Create()
		{
			AsyncTaskHelper.RunActionAsync(() =>
			{
				// Without a bucket the folder would be the account root, which cannot be created.
				if (String.IsNullOrEmpty(_bucket))
					throw new Exception(Resources.Msg_AmazonS3_NoBucketDefined);

				if (!_client.BucketExists(_bucket))
					_client.CreateBucket(_bucket);

				// Create all subfolders if neccesary.
				var stringBuilder = new StringBuilder();
				// A folder exists as a one-byte marker object per level: for _folderPath "a/b/"
				// the keys "a/" and then "a/b/" are checked, and any missing one is uploaded.
				foreach (var subFolder in _folderPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					stringBuilder.Append(subFolder).Append("/");

					if (!_client.ObjectExists(_bucket, stringBuilder.ToString()))
						_client.UploadObject(_bucket, stringBuilder.ToString(), new byte[1]);
				}

				// Reloads _folderInfo so that it describes the newly created marker.
				Refresh();
			});
		}

		public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
		{
			AsyncTaskHelper.RunActionAsync(() =>
			{
				destination = ResolveFolderPath(destination);

				// Moves stay within the client's account; a destination in another account is
				// refused.
				if (!string.Equals(AmazonS3Client.GetAccountNameFromPath(destination), _client.AccountName))
					throw new RepositoryException(String.Format(Resources.Msg_FTP_DifferentAuthority, FullName, destination));


				string destinationBucket = AmazonS3Client.GetBucketNameFromPath(destination);
				string destinationObject = AmazonS3Client.GetS3ObjectNameFromPath(destination);

				// Creates the destination marker first so that the destination folder exists even
				// when this folder is empty.
				if (!_client.ObjectExists(destinationBucket, destinationObject + "/"))
					_client.UploadObject(destinationBucket, destinationObject + "/", new byte[1]);

				// Any file or subfolder that cannot be moved clears this flag, so the source is
				// kept and its remaining content is not lost.
				bool deleteFolder = true;

				foreach (var file in GetFiles())
				{
					try
					{
						file.MoveTo(destination + "/" + file.Name, overwrite, cancelToken);
					}
					catch (RepositoryFileAlreadyExistsException)
					{
						deleteFolder = false;
					}
				}

				foreach (var folder in GetFolders())
				{
					try
					{
						folder.MoveTo(destination + "/" + folder.Name, overwrite, cancelToken);
					}
					catch (Exception)
					{
						deleteFolder = false;
					}
				}

				// Also keeps the source when subfolders are still listed after the moves.
				if (deleteFolder && GetFolders().Count > 0)
					deleteFolder = false; // a subfolder kept the files it could not move

				if (deleteFolder)
					Delete(true);

				// After the move this instance points at the destination path, whether or not the
				// source was deleted.
				UpdateName(destination);
				Refresh(cancelToken);
			}, cancelToken);
		}

		public override void Delete(bool recursive)
		{
			AsyncTaskHelper.RunActionAsync(() =>
			{
				if (_folderInfo == null)
					Refresh();

				// The account root has no bucket and cannot be deleted.
				if (String.IsNullOrEmpty(_bucket))
					throw new RepositoryException(Resources.Msg_AmazonS3_CannotDeleteRootFolder);

				try
				{
					// A folder prefix is deleted as a folder; a bucket root deletes the whole
					// bucket, with recursive passed through in both cases.
					if (!String.IsNullOrEmpty(_folderPath))
						_client.DeleteFolder(_bucket, _folderPath, recursive);
					else
						_client.DeleteBucket(_bucket, recursive);
				}
				catch (IOException)
				{
					// An IOException from the client is reported as the folder still containing
					// objects.
					throw new RepositoryException(String.Format(Resources.Msg_Repository_FolderContainsObjects, FullName));
				}
			});
		}

		public override bool Exists(CancellationToken? cancelToken)
		{
			return AsyncTaskHelper.RunFuncAsync(() =>
			{
				if (!String.IsNullOrEmpty(_bucket))
				{
					if (_client.BucketExists(_bucket))
					{
						// For a folder, existence is the existence of its marker key, which
						// includes the trailing "/".
						if (!String.IsNullOrEmpty(_folderPath))
							return _client.ObjectExists(_bucket, _folderPath);
						else
							return true;
					}
				}

				return false;
			}, cancelToken);
		}

		public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
		{
			// Fixed read and write rights; the store is not queried.
			return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
		}

		public override void CleanUp()
		{
			throw new NotImplementedException();
		}

		public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor)
		{
			throw new NotImplementedException();
		}

		/// <summary>True for an object key that is a file directly in this folder, not a folder or a file of a subfolder.</summary>
		private bool IsFileOfThisFolder(string key)
		{
			// With _folderPath "photos/", the key "photos/a.jpg" gives "a.jpg" (true), while
			// "photos/2020/b.jpg" gives "2020/b.jpg" (false).
			return !key.EndsWith("/") && !key.Substring(_folderPath.Length).TrimStart('/').Contains("/");
		}

		private void UpdateName(string path)
		{
			if (Path.HasCloudPrefix(path))
				_prefix = "cloud://";
			else
				_prefix = "amazon://";

			_uri = new Uri(path);

			// The client's account is preferred when a client is set; the path is used otherwise.
			var accountName = ReferenceEquals(_client, null) ? AmazonS3Client.GetAccountNameFromPath(path) : _client.AccountName;

			FullName = $"{_prefix}{accountName}{_uri.LocalPath}";
			this._bucket = AmazonS3Client.GetBucketNameFromPath(path);
			// Writes the region parsed from the path into the shared client as well as into
			// _region.
			this._region = _client.Region = AmazonS3Client.GetRegionFromPath(path);

			if (!string.IsNullOrWhiteSpace(_bucket))
			{
				this._folderPath = AmazonS3Client.GetS3ObjectNameFromPath(path);

				// Appends "/" so that _folderPath matches the marker key and serves as a listing
				// prefix.
				if (!string.IsNullOrWhiteSpace(_folderPath))
					_folderPath += "/";
			}

			this.Name = Path.GetDirectoryName(path);
		}

		public override void Refresh(CancellationToken? cancelToken)
		{
			AsyncTaskHelper.RunActionAsync(() =>
			{
				Refresh();
			}, cancelToken);
		}

		private void Refresh()
		{
			// Three cases: the account root gets an account-level info, a bucket root is looked up
			// among the listed buckets, and a folder is looked up by its marker object.
			if (String.IsNullOrEmpty(_folderPath))
			{
				if (string.IsNullOrWhiteSpace(_bucket))
					_folderInfo = new AmazonS3_FolderInfo(_client.AccountName, _client.Region);
				else
				{
					foreach (var b in _client.ListBuckets())
					{
						if (String.Equals(b.Name, _bucket))
							_folderInfo = new AmazonS3_FolderInfo(b, _prefix);
					}
				}
			}
			else
			{
				var o = _client.GetObject(_bucket, _folderPath);
				if (o != null)
					_folderInfo = new AmazonS3_FolderInfo(o, _prefix);
			}

			// A bucket that is not listed, or a missing marker object, leaves the info null and
			// ends up here.
			if (_folderInfo == null)
				throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, FullName);
		}

		private string ResolveFolderPath(string newFileName)
		{
			// A destination that already carries an amazon or cloud prefix is taken as absolute.
			if (Path.HasAmazonS3Prefix(newFileName) || Path.HasCloudPrefix(newFileName))
				return newFileName;

			var currentUri = new Uri(FullName);
			var destinationUri = new Uri(currentUri, newFileName);
			return $"{_prefix}{_client.AccountName}{destinationUri.LocalPath}";
		}
	}
}
