using System;
using System.IO;
using Seagull.CloudStorage;
using Seagull.CloudStorage.AmazonS3;
using Seagull.CloudStorage.OneDrive;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Framework.Utility;
using Stream = System.IO.Stream;

namespace Seagull.Repository
{
	/// <summary>
	/// Represents the location of a file, folder, or file system
    /// References: http://tools.ietf.org/html/rfc3986 
    /// http://en.wikipedia.org/wiki/URI#Uniform_Resource_Identifier
	/// </summary>
	public class Path
	{
        public const string SYSTEM_FILE_URI_PREFIX = "file://";
        public const string LIBRARIAN_URI_PREFIX = "lib://";
        public const string FTP_URI_PREFIX = "ftp://";
        public const string SFTP_URI_PREFIX = "sftp://";
        public const string DROPBOX_URI_PREFIX = "dropbox://";
        public const string WEBDAV_URI_PREFIX = "webdav://";
        public const string AMAZONS3_URI_PREFIX = "amazon://";
        public const string ONEDRIVE_URI_PREFIX = "onedrive://";
        public const string CLOUD_URI_PREFIX = "cloud://";

		private char[] _separator;
		private string[] _pathParts;
		private string _originalPath = string.Empty;


		/// <summary>
		/// A null or empty path throws ArgumentNullException. Prefixed paths split on '/', all
		/// others on the platform separator.
		/// </summary>
		public Path(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException();
			}
			_originalPath = path;
			_separator = new char[1];
			if (Path.HasLibPrefix(path) || (Path.HasFTPPrefix(path)) || (Path.HasSFTPPrefix(path))
                || Path.HasFilePrefix(path) || HasDropboxPrefix(path) || HasAmazonS3Prefix(path) || HasOneDrivePrefix(path)
                || HasWebDavPrefix(path) || HasCloudPrefix(path))
			{
				_separator[0] = System.IO.Path.AltDirectorySeparatorChar;
			}
			else
			{
				_separator[0] = System.IO.Path.DirectorySeparatorChar;
			}

			ProcessPath(path);
		}


		/// <summary>
		/// returns the number of path parts that make up this <see cref="Path"/>
		/// </summary>
		public int Length
		{
			get
			{
				return _pathParts.Length;
			}
		}

		private void ProcessPath(String path)
		{
			_pathParts = path.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
		}

		public override string ToString()
		{
			return _originalPath;
		}


		#region Compare Paths

		/// <summary>
		/// determines if the specified Parent <see cref="Path"/> is
		/// a child of the current <see cref="Path"/>
		/// </summary>
		/// <param name="possibleParentPath"></param>
		/// <returns></returns>
		public bool Contains(Path possibleParentPath)
		{
			// if the parent path length is longer
			// then it cannot be a parent to this path
			if (possibleParentPath.Length > Length)
			{
				return false;
			}

			// This is a segment-wise, culture-aware, case-insensitive prefix test. "C:\A\b"
			// contains "c:\a" and itself, but "c:\ab" does not contain "c:\a".
			for (int i = 0; i < possibleParentPath.Length; i++)
			{
				if (possibleParentPath._pathParts[i].Equals(_pathParts[i], StringComparison.CurrentCultureIgnoreCase) == false)
				{
					return false;
				}
			}
			return true;
		}



		/// <summary>
		/// Compares the original strings exactly (ordinal, case-sensitive), so "c:\a" and "c:\a\"
		/// are different paths.
		/// </summary>
		public bool Equals(Path pathA)
		{
			if (pathA == null)
			{
				return false;
			}
			return string.Equals(_originalPath, pathA._originalPath);
		}

		public bool Equals(Path pathA, StringComparison comparisonType)
		{
			if (pathA == null)
			{
				return false;
			}
			return string.Equals(_originalPath, pathA._originalPath, comparisonType);
		}

		/// <summary>
		/// A null or empty string is never equal, since no Path can hold an empty string.
		/// </summary>
		public bool Equals(string pathA)
		{
			if (string.IsNullOrEmpty(pathA))
			{
				return false;
			}
			return string.Equals(_originalPath, pathA);
		}

		public bool Equals(string pathA, StringComparison comparisonType)
		{
			if (string.IsNullOrEmpty(pathA))
			{
				return false;
			}
			return string.Equals(_originalPath, pathA, comparisonType);
		}

		#endregion Compare Paths



		/// <summary>
		/// Returns a path representing the parent directory for this path.
		/// If the current path is pointing to a file, then the path returned
		/// is the folder the file is within.  If the path is pointing to a folder
		/// then the path returned is the directory above the folder  
		/// </summary>
		/// <returns>A valid Path or null</returns>
		/// <exception cref="PathInvalidException"></exception>
		public Path ParentDirectory
		{
			get
			{
				string parentPath = Path.GetDirectory(_originalPath);

				if (string.IsNullOrEmpty(parentPath))
				{
					return null;
				}
				return new Path(parentPath);
			}
		}

		/// <summary>
		/// Returns the directory portion of a path (everything to the left of the last path separator char)
		/// </summary>
		/// <param name="path">A valid path string</param>
		/// <returns>A Path directory string, anything to left of the last Path separator char.</returns>
		/// <exception cref="PathInvalidException"></exception>
		public static String GetDirectory(string path)
		{
			// This is plain string slicing. The result has no trailing '/' except for the bare
			// prefix.
			if (HasLibPrefix(path))
			{
				if (path.Length == LIBRARIAN_URI_PREFIX.Length)
				{
					return path;
				}

				int index = path.LastIndexOf('/');

				if (index < LIBRARIAN_URI_PREFIX.Length)
				{
					return LIBRARIAN_URI_PREFIX;
				}
				return path.Substring(0, index);

			}
			if (HasFTPPrefix(path))
			{
				Uri uri = null;
				try
				{
					uri = new Uri(path);
				}
				catch (UriFormatException ex)
				{
					throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path), ex);
				}
				

				if (string.IsNullOrWhiteSpace(uri.LocalPath))
				{
					// Authority includes a non-default port, e.g. "h:2121".
					return string.Format("{0}{1}/", FTP_URI_PREFIX, uri.Authority);
				}

				// we have some sub local navigation
				int index = uri.LocalPath.LastIndexOf('/');
				if (index > 0)
				{
                    return string.Format("{0}{1}{2}", FTP_URI_PREFIX, uri.Authority, uri.LocalPath.Substring(0, index));
				}
                return string.Format("{0}{1}/", FTP_URI_PREFIX, uri.Authority);
			}
			if (HasSFTPPrefix(path))
			{
				// Unlike the FTP branch, a UriFormatException here is not wrapped.
				Uri uri = new Uri(path);

				if (string.IsNullOrWhiteSpace(uri.Authority))
				{
					throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path));
				}

				if (string.IsNullOrWhiteSpace(uri.LocalPath))
				{
					return string.Format("{0}{1}/", SFTP_URI_PREFIX, uri.Authority);
				}

				// we have some sub local navigation
				int index = uri.LocalPath.LastIndexOf('/');
				if (index > 0)
				{
					return string.Format("{0}{1}{2}", SFTP_URI_PREFIX, uri.Authority, uri.LocalPath.Substring(0, index));
				}
                return string.Format("{0}{1}/", SFTP_URI_PREFIX, uri.Authority);
			}
			if (HasDropboxPrefix(path))
			{
				Uri uri = null;
				try
				{
					uri = new Uri(path);
				}
				catch (UriFormatException ex)
				{
					throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path), ex);
				}

                // The account comes from the Dropbox helper, not from uri.Authority.
                string accountName = SeagullDropboxClient.GetAccountNameFromUriString(path);

                if (string.IsNullOrWhiteSpace(uri.LocalPath))
                {
                    return string.Format("{0}{1}/", DROPBOX_URI_PREFIX, accountName);
                }

                // we have some sub local navigation
                int index = uri.LocalPath.LastIndexOf('/');
                if (index > 0)
                {
                    return string.Format("{0}{1}{2}", DROPBOX_URI_PREFIX, accountName, uri.LocalPath.Substring(0, index));
                }
                return string.Format("{0}{1}/", DROPBOX_URI_PREFIX, accountName);
			}
            if (HasAmazonS3Prefix(path))
            {
                // Trailing slashes are removed first, so ".../bkt/" and ".../bkt" both count as
                // the bucket root.
                path = path.TrimEnd('/');
                Uri uri = null;
                try
                {
                    uri = new Uri(path);
                }
                catch (UriFormatException ex)
                {
                    throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path), ex);
                }

                string accountName = AmazonS3Client.GetAccountNameFromPath(path);
                string region = AmazonS3Client.GetRegionFromPath(path);
                string bucketName = AmazonS3Client.GetBucketNameFromPath(path);

                if (string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(region))
                {
                    throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path));
                }

                string prefixPath = string.Format(AMAZONS3_URI_PREFIX + "{0}/{1}/{2}", accountName, region, bucketName);
                if (path.Length <= prefixPath.Length)
                {
                    return prefixPath;
                }

                // we have some sub local navigation
                int index = uri.LocalPath.LastIndexOf('/');
                if (index > 0)
                {
                    return string.Format("{0}{1}{2}", AMAZONS3_URI_PREFIX, accountName, uri.LocalPath.Substring(0, index));
                }

                return prefixPath + "/";
            }
            if (HasWebDavPrefix(path) || HasCloudPrefix(path))
            {
                string prefix = HasCloudPrefix(path) ? CLOUD_URI_PREFIX : WEBDAV_URI_PREFIX;
                if (path.Length == prefix.Length) {return path;}

                int index = path.LastIndexOf('/');
                if (index < prefix.Length)
                {
                    return prefix;
                }
                return path.Substring(0, index);
            }
            // The Uri constructor is unguarded in this branch, so a malformed path throws
            // UriFormatException.
            if (HasOneDrivePrefix(path))
            {
                // onedrive://accountname/path/to/file.pdf

                string dirName = SeagullOneDriveClient.GetDirectoryName(new Uri(path).LocalPath);
                string accountName = SeagullOneDriveClient.GetAccountNameFromUriString(path);

                return string.Format(ONEDRIVE_URI_PREFIX + accountName + dirName);
            }
			if (HasFilePrefix(path))
			{
				Uri uri = new Uri(path);
				string localPath = uri.LocalPath;

				return System.IO.Path.GetDirectoryName(localPath);
			}

			// build a list of known drives
			foreach (DriveInfo info in DriveInfo.GetDrives())
			{
				// if we find a match then
				if (string.Compare(info.Name, path, true) == 0)
				{
					// then abort
					return path;
				}
			}
			// Matching a present drive name first matters because GetDirectoryName returns null
			// for a root. The root of an absent drive still reaches this line.
			return System.IO.Path.GetDirectoryName(path);
		}

		/// <summary>
		/// Returns the parent directory of the path. 
		/// If the specified path points to a file, then the parent directory of the file is returned
		/// If the specified path points to a foler, then the parent directory above the folder is returned.
		/// If the specified path points to a root folder (eg a root folder on a drive), then the paht returned should point to the root repository (eg the drive)
		/// </summary>
		/// <param name="path">A valid path string</param>
		/// <returns>A Path directory string representing the parrent directory above the specified path</returns>
		public static string GetParentDirectory(string path)
		{
			// Any exception, including one from a malformed URI, yields null, the same value used
			// for a root.
			try
			{
				if (HasLibPrefix(path))
				{
					if (path.Length == Path.LIBRARIAN_URI_PREFIX.Length) { return null; }
					return GetDirectory(path.TrimEnd('/'));
				}
				if ((HasFTPPrefix(path)) || (HasSFTPPrefix(path)))
				{
					if (path.Length == FTP_URI_PREFIX.Length) { return null; }
					if (path.Length == SFTP_URI_PREFIX.Length) { return null; }
					// ftp://hostname/foldera/foldreb/
					return GetDirectory( path.TrimEnd('/'));
				}
                if (HasOneDrivePrefix(path))
                {
                    // onedrive://accountname/path/to/file.pdf

                    string dirName = SeagullOneDriveClient.GetParentDirectoryName(new Uri(path).LocalPath);
                    string accountName = SeagullOneDriveClient.GetAccountNameFromUriString(path);

                    return string.Format(ONEDRIVE_URI_PREFIX + accountName + dirName);
                }
				if (Path.HasFilePrefix(path))
				{
                    // A drive root such as "c:\" has no parent, whereas GetDirectory would return
                    // it unchanged.
                    if (path.EndsWith(":\\")) { return null; }
					return GetDirectory( path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
				}
                if (path.EndsWith(":\\"))
                {
                    return null;
                }
                // Trimming '\' first makes "c:\a\b\" give "c:\a" rather than "c:\a\b".
                return GetDirectory(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
			}
			catch
			{
				return null;
			}
		}



		/// <summary>
		/// Returns the name of the directory for the last directory name that is regarded 
		/// as a folder (as opposed to a file name)
		/// </summary>
		/// <param name="path">valid path string</param>
		/// <returns>
		/// A string representing the folder name of the last segment of the path 
		/// regarded as a folder (as opposed to a file name), such as; \\ASDF\ASDFDA\,
		/// returns ASDFDA, ftp://server/dir/dir2/dir3/ returns dir3, or c:\dir\
		/// returns dir.
		/// </returns>
		public static string GetDirectoryName(string path)
		{
			try
			{
				if (HasLibPrefix(path) || 
                    HasFTPPrefix(path) || 
                    HasSFTPPrefix(path) ||
                    HasDropboxPrefix(path) ||
                    HasAmazonS3Prefix(path) ||
                    HasOneDrivePrefix(path) ||
                    HasWebDavPrefix(path) ||
                    HasCloudPrefix(path))
				{
					return GetFileName(path.TrimEnd('/'));
				}
				// A drive root has no folder name.
				if (path.EndsWith(":\\")) { return string.Empty; }
				
                // A relative path makes the Uri constructor throw, so it ends in the catch and
                // returns null.
                Uri uri = new Uri(path);
				if (uri.IsUnc == true)
				{
					// For "\\srv\share\dir\", AbsolutePath holds the escaped "/share/dir/", so the
					// name is unescaped after it is extracted.
					string parentPath = uri.AbsolutePath;

					// remove trailing slashes
					parentPath = parentPath.TrimEnd('/');

					// trim all slashes either end
					parentPath = parentPath.Trim('\\');

					// make sure the string ends up not being FFFF\\
					if (parentPath.Length == 0)
					{
						return null;
					}

					return Uri.UnescapeDataString(GetFileName(parentPath));
				}

				// A rooted local path such as "c:\dir\" gives "dir".
				return GetFileName(path.TrimEnd('\\'));

			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Returns the filename and extension of the specified path string.
		/// </summary>
		/// <param name="path">valid path string</param>
		/// <returns>
		/// A string representing the filename of the last segment of the path.
		/// </returns>
		public static string GetFileName(string path)
		{
			if (HasLibPrefix(path))
			{
				if (path.Length == LIBRARIAN_URI_PREFIX.Length) { return string.Empty; }
				int index = path.LastIndexOf('/');
				if (index > 4)
				{
					return path.Substring(index + 1);
				}
				return string.Empty;
			}

			if (HasFTPPrefix(path) || HasSFTPPrefix(path) || 
                HasDropboxPrefix(path) || HasAmazonS3Prefix(path) || HasOneDrivePrefix(path) || 
                HasCloudPrefix(path))
			{
				Uri uri = new Uri(path);

				return System.IO.Path.GetFileName(uri.LocalPath);
			}

			if (HasFilePrefix(path))
			{
				Uri uri = new Uri(path);
				string localPath = uri.LocalPath;

				return System.IO.Path.GetFileName(localPath);
			}
			return System.IO.Path.GetFileName(path);
		}


		/// <summary>
		/// Returns the root portion of a path
		/// </summary>
		/// <param name="path">Valid path string</param>
		/// <returns>A string representing the root portion of the specified path. If the path points to a 
		/// network path, then the root is the root folder name  \\hostname\sharename\, if the path points
		/// to a disk az:\ or if the path is an ftp path then the root is the host server name.
		/// </returns>
		public static String GetPathRoot(string path)
		{
            if (HasLibPrefix(path))
			{
                return LIBRARIAN_URI_PREFIX;
			}
			if (HasFTPPrefix(path) || HasSFTPPrefix(path))
			{
			    try
                {
					Uri uri = new Uri(path);
					if (string.IsNullOrWhiteSpace(uri.Authority))
					{
						return string.Empty;
					}
			        return uri.GetLeftPart(UriPartial.Authority) + "/";
			    }
                catch (UriFormatException ex)
                {
                    throw new InvalidRepositoryPathException(string.Format("Malformed Repository path '{0}'", path), ex);
                }
                catch
                {
                    // Errors other than a bad format give an empty root instead of throwing.
                    return string.Empty;
                }
			}
            if (HasDropboxPrefix(path))
            {
                return DROPBOX_URI_PREFIX + SeagullDropboxClient.GetAccountNameFromUriString(path) + "/";
            }
            if (HasOneDrivePrefix(path))
            {
                return ONEDRIVE_URI_PREFIX + SeagullOneDriveClient.GetAccountNameFromUriString(path) + "/";
            }
            if (HasAmazonS3Prefix(path))
            {
                // amazon://accountname/region/bucketname/folderepath/

                return AMAZONS3_URI_PREFIX + AmazonS3Client.GetAccountNameFromPath(path) + "/" + AmazonS3Client.GetRegionFromPath(path) + "/";
            }
            if (HasCloudPrefix(path))
            {
                return CLOUD_URI_PREFIX + Repository.GetAccountNameFromUriString(path) + "/";
            }
            if (HasFilePrefix(path))
            {
                Uri uri = new Uri(path);
                string localPath = uri.LocalPath;

                return System.IO.Path.GetPathRoot(localPath);
            }
			return System.IO.Path.GetPathRoot(path);
		}


		/// <summary>
		/// combines a child path to a parent path
		/// </summary>
		/// <param name="parent">A valid path string represents the parent.</param>
		/// <param name="child">A valid path string represents the child.</param>
		/// <returns>The combination of the parent and child path strings.</returns>
		/// <remarks>The only difference between the Path class's Combine function and System.IO.Path.Combine is that
		/// server Combine will also work with web repositories (ftp://)
		/// </remarks>
		public static string Combine(string parent, string child)
		{
            // For these schemes the separator is always '/', and exactly one is placed between
            // parent and child.
            if (HasLibPrefix(parent) || 
                HasFTPPrefix(parent) || 
                HasSFTPPrefix(parent) ||
                HasDropboxPrefix(parent) ||
                HasWebDavPrefix(parent) ||
                HasOneDrivePrefix(parent) ||
                HasAmazonS3Prefix(parent) ||
                HasCloudPrefix(parent))
			{
				// if the parent ends with a trailing /
				if ((parent.Equals(LIBRARIAN_URI_PREFIX) == false) && (parent.EndsWith("/")))
				{
					// trim the /
					parent = parent.TrimEnd('/');
				}
                if (parent.Equals(LIBRARIAN_URI_PREFIX))
                {
                    return string.Format("{0}{1}", parent, child.TrimStart('/'));
                }

				if (child.StartsWith("/"))
				{
					return string.Format("{0}{1}", parent, child);
				}
				return string.Format("{0}/{1}", parent, child);
			}

			if (HasFilePrefix(parent))
			{
				// get rid of leading separators
				child = child.TrimStart('\\');

				// parent is over the file protocol, try using the uri type
				Uri parentUri = new Uri(parent);
				// the local path should be file:///c:/directory
				string localPath = parentUri.LocalPath;

				return System.IO.Path.Combine(localPath, child);
			}

			// cut the child if it starts with a \
			child = child.TrimStart('\\');

			return System.IO.Path.Combine(parent, child);
		}


		/// <summary>
		/// returns the specified path with a trailing path separator character
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string AppendDirectorySeparator(string path)
		{
            if (HasFTPPrefix(path) || HasSFTPPrefix(path) || 
                HasWebDavPrefix(path) || 
                HasOneDrivePrefix(path) ||
                HasAmazonS3Prefix(path) ||
                HasDropboxPrefix(path) ||
                HasCloudPrefix(path))
			{
				return path.TrimEnd('/') + '/';
			}
			if (Path.HasLibPrefix(path))
			{
                // TrimEnd would eat the prefix's own slashes and give "lib:/", so the bare root is
                // returned as it is.
                if (path.Equals(LIBRARIAN_URI_PREFIX)) { return path; }
				return path.TrimEnd('/') + '/';
			}
            if (HasFilePrefix(path))
            {
			    return path.TrimEnd('\\') + '\\';
            }
			return path.TrimEnd('\\') + '\\';
		}


        #region Repository Prefixes


        public static bool HasLibPrefix(string path)
        {
			return path.StartsWith(LIBRARIAN_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool HasFTPPrefix(string path)
        {
			return path.StartsWith(FTP_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool HasFilePrefix(string path)
        {
			return path.StartsWith(SYSTEM_FILE_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool HasSFTPPrefix(string path)
        {
			return path.StartsWith(SFTP_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool HasDropboxPrefix(string path)
        {
			return path.StartsWith(DROPBOX_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }
		public static bool HasWebDavPrefix(string path)
		{
			return path.StartsWith(WEBDAV_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
		}
        public static bool HasAmazonS3Prefix(string path)
        {
			return path.StartsWith(AMAZONS3_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool HasOneDrivePrefix(string path)
        {
			return path.StartsWith(ONEDRIVE_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool HasCloudPrefix(string path)
        {
			return path.StartsWith(CLOUD_URI_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool HasPrefix(string path)
        {
            return HasLibPrefix(path) ||
                HasFTPPrefix(path) ||
                HasFilePrefix(path) ||
                HasSFTPPrefix(path) ||
                HasDropboxPrefix(path) ||
				HasWebDavPrefix(path) ||
                HasOneDrivePrefix(path) ||
                HasAmazonS3Prefix(path) ||
                HasCloudPrefix(path);
        }

        public static bool IsLocalFilePath(string path)
        {
            // Any string without "://" counts as local, including relative and UNC paths.
            return HasFilePrefix(path) || path.IndexOf("://") == -1;
        }

        /// <summary>
        /// Removes the file:// prefix from the path if it has one,
        /// or returns the original path if it does not have a file prefix
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RemoveFilePrefix(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) { return path; }
            if (HasFilePrefix(path))
            {
                return path.Substring(SYSTEM_FILE_URI_PREFIX.Length);
            }
            return path;
        }
        #endregion


        public static bool IsValidPath(string path)
        {
            // check the web prefixes
            bool isHttp = Path.HasDropboxPrefix(path) ||
                Path.HasFilePrefix(path) ||
                Path.HasFTPPrefix(path) ||
                Path.HasLibPrefix(path) ||
                Path.HasSFTPPrefix(path) ||
                Path.HasWebDavPrefix(path) ||
                Path.HasOneDrivePrefix(path) ||
                Path.HasAmazonS3Prefix(path) ||
                Path.HasCloudPrefix(path);

            // if it is a known file repository type, then it is valid
            if (isHttp)
            {
                // Any known prefix passes, whatever follows it.
                return true;
            }

            // if the repository path is not rooted with a full path, then ignore it
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(path, @"^([a-zA-Z]:\\.*)|(\\\\.+)", System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Accepts a drive letter followed by '\' at the start, or a double backslash. The
            // second alternative is not anchored, so the rooted check below is what rejects a
            // double backslash in mid-string. "c:/x" and "c:x" fail here.
            if (match.Success == false)
            {
                return false;
            }
            // see if it is valid path
            if (System.IO.Path.IsPathRooted(path) == false)
            {
                return false;
            }
            return true;
        }


        public static string ConvertToExistingRootedPath(string filePath, RepositoryFolder folder)
        {
            try
            {
				// if this is a network repository,
				// or we do not have a folder, or it is not a rooted path then
				// its an absolute file.
                if ((folder == null) || (string.IsNullOrWhiteSpace(folder.FullName)) || 
                    (IsLocalFilePath(folder.FullName) && (!System.IO.Path.IsPathRooted(RemoveFilePrefix(folder.FullName))))
                    )
                {
                    // Without a usable rooted local folder, nothing is resolved and the input is
                    // returned untouched.
                    return filePath;
                }

                // remove quotes
                filePath = StringUtility.RemoveEnclosingChars(filePath, '\"');
                
                // see if the filepath is empty
                if (string.IsNullOrWhiteSpace(filePath)) { return filePath; }

                // if the filePath is a repository specified with a prefix
                if (HasPrefix(filePath))
                {
                    // if this is a system file
                    if (HasFilePrefix(filePath))
                    {
                        // make sure out folder root is a system file path
                        if (!IsLocalFilePath(folder.FullName))
                        {
                            return filePath;
                        }
                        // trim the file path
                        filePath = RemoveFilePrefix(filePath);
                        
                    }
                    else
                    {
                        // we do not yet support ftp or anything else with rooted paths
                        // return the original
                        return filePath;
                    }
                }

				// don't combine a the FilePath (absolute path) to its root.  let it stay absolute.
                if (!IsLocalFilePath(folder.FullName) || !System.IO.Path.IsPathRooted(filePath))
                {
                    // Reached when the folder is remote or filePath is relative. A rooted local
                    // filePath with a local folder skips to the final return.
                    string localPath = Path.Combine(folder.FullName, filePath);
                    
                    // attempt to see if this is a mapped drive
                    if (IsLocalFilePath(localPath))
                    {
						// Mapped drive letters are turned into UNC form before the existence
						// check.
						localPath = MappedDriveResolver.ResolveToUNC(localPath);
                    }

                    // get the path relative to the current one
                    if (RepositoryFile.FromPath(localPath, folder.Settings).Exists())
                    {
                        // Returned only when the combined path exists, as checked through the
                        // repository for folder.Settings.
                        return localPath;
                    }
                }
            }
            catch
            {
            }
            return filePath;
        }
	}
}
