/*
 * Presents a OneDrive folder as a repository folder. The SeagullOneDriveFolder behind it is
 * fetched lazily by Refresh, and each listing, move or refresh first ensures it exists. The work
 * then runs through AsyncTaskHelper with the caller's token while holding _lock. UpdateName keeps
 * _path, _prefix, FullName, Name and the client-side _referencePath consistent whenever the
 * location changes. A folder made from a path resolves everything on first use, while one made
 * from a listing already holds its folder object.
 */
using System;
using System.IO;
using System.Threading;

using Seagull.CloudStorage.OneDrive;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using System.Text.RegularExpressions;

namespace Seagull.Repository.Repositories.OneDrive
{
    internal class OneDrive_Folder : RepositoryFolder
    {
        #region Fields
        //Account management
        private SeagullOneDriveClient _oneDriveClient;

        //FolderObject
        private SeagullOneDriveFolder _folderObject;

        //Cache info
        private string _path;
        private string _referencePath;
        /// <summary>
        /// Built by Refresh or Create. It stays null until one of them runs or the DirectoryInfo
        /// setter supplies a value.
        /// </summary>
        private OneDrive_FolderInfo _folderInfo;

        //Thread safe
        private Object _lock = new Object();

        private string _prefix = "onedrive://";
        #endregion

        #region Constructors
        /// <summary>
        /// The account name is parsed from the path. A blank result is rejected at once, so later
        /// client calls always have an account.
        /// </summary>
        public OneDrive_Folder(string path, RepositorySettings settings)
            : base(path, settings)
        {
            this._oneDriveClient = new SeagullOneDriveClient();
            this._oneDriveClient.AccountName = SeagullOneDriveClient.GetAccountNameFromUriString(path);
            if (string.IsNullOrWhiteSpace(this._oneDriveClient.AccountName))
            {
                throw new RepositoryException(Properties.Resources.Msg_FolderPath_Invalid, path);
            }

            this.UpdateName(path);
        }

        /// <summary>
        /// The prefix, account name and folder.Path are joined with no separator added, so
        /// folder.Path supplies any leading slash the URI needs.
        /// </summary>
        internal OneDrive_Folder(SeagullOneDriveFolder folder, SeagullOneDriveClient client, RepositorySettings settings)
            : base(folder.Name, settings)
        {
            this._oneDriveClient = client;
            this._folderObject = folder;
            this.UpdateName(string.Format("{0}{1}{2}",
                                                     this._prefix,
                                                     client.AccountName,
                                                     folder.Path));
        }
        #endregion

        #region Members
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken = default(CancellationToken?))
        {
            if (this._folderObject == null)
            {
                this.Refresh(cancelToken);
            }

            // The lock serialises use of _folderObject between concurrent listings, moves and
            // refreshes on the same instance. Each child shares this folder's client and settings.
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                lock (this._lock)
                {
                    RepositoryFolderCollection folders = new RepositoryFolderCollection();

                    foreach (SeagullOneDriveFolder folderObject in this._folderObject.ListFolders())
                    {
                        folders.Add(new OneDrive_Folder(folderObject, this._oneDriveClient, this.Settings));
                    }

                    return folders;
                }
            }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken = default(CancellationToken?))
        {
            // Passing string.Empty selects the search-pattern overload with no pattern, which
            // returns every file.
            return this.GetFiles(string.Empty, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken = default(CancellationToken?))
        {
            if (this._folderObject == null)
            {
                this.Refresh(cancelToken);
            }

            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                lock (this._lock)
                {
                    RepositoryFileCollection files = new RepositoryFileCollection();

                    foreach (SeagullOneDriveFile file in this._folderObject.ListFiles())
                    {
                        OneDrive_File repositoryFile = new OneDrive_File(file, this._prefix, this._oneDriveClient, this.Settings);

                        // Each file is wrapped first and then offered to the filter, so the filter
                        // sees the same OneDrive_File objects that are returned.
                        if (filter.IsMatch(repositoryFile))
                        {
                            files.Add(repositoryFile);
                        }
                    }

                    return files;
                }
            }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken = default(CancellationToken?))
        {
            if (this._folderObject == null)
            {
                this.Refresh(cancelToken);
            }

            bool useRegex = false;
            Regex regexSearchPattern = null;
            // A null or empty pattern skips the regex and keeps all files. Otherwise the wildcard
            // is converted once, outside the loop, and matched against each file name
            // case-insensitively.
            if (!string.IsNullOrEmpty(searchPattern))
            {
                string regexText = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(searchPattern);
                regexSearchPattern = new Regex(regexText, RegexOptions.IgnoreCase);
                useRegex = true;
            }
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                lock (this._lock)
                {
                    RepositoryFileCollection files = new RepositoryFileCollection();

                    foreach (SeagullOneDriveFile file in this._folderObject.ListFiles())
                    {
                        OneDrive_File repositoryFile = new OneDrive_File(file, this._prefix, this._oneDriveClient, this.Settings);

                        if (!useRegex || regexSearchPattern.IsMatch(repositoryFile.Name))
                        {
                            files.Add(repositoryFile);
                        }
                    }

                    return files;
                }
            }, cancelToken);
        }
        #endregion

        #region Properties
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                // A missing cache triggers a Refresh without a cancellation token.
                if (this._folderInfo == null)
                {
                    this.Refresh();
                }

                return this._folderInfo;
            }

            internal set
            {
                // The 'as' cast stores null for any other folder-info type, so the next read falls
                // back to Refresh.
                this._folderInfo = value as OneDrive_FolderInfo;
            }
        }

        #endregion
        #region General
        /// <summary>
        /// Does nothing when a folder object is already held. Otherwise it creates the folder at
        /// _referencePath and builds the folder info from the new object.
        /// </summary>
        public override void Create()
        {
            //Nothing is created when the folder already exists.
            if (this._folderObject == null)
            {
                lock (this._lock)
                {
                    this._folderObject = this._oneDriveClient.CreateFolder(this._referencePath);
                    this._folderInfo = new OneDrive_FolderInfo(this._folderObject, this._oneDriveClient.AccountName, this._prefix);
                }
            }
        }

        public override void MoveTo(string destination, bool overwrite = false, CancellationToken? cancelToken = null)
        {
            if (this._folderObject == null)
            {
                this.Refresh(cancelToken);
            }

            AsyncTaskHelper.RunActionAsync(() =>
            {
                lock (this._lock)
                {
                    // The destination must be a full URI. Only its local path is compared and sent
                    // to the client, so the same path under another account or prefix still counts
                    // as identical here.
                    Uri destinationUri = new Uri(destination);
                    string destinationPath = destinationUri.LocalPath;
                    if (this._referencePath.Equals(destinationPath))
                    {
                        throw new RepositoryException("Source file and destination file are the same object");
                    }

                    this._oneDriveClient.MoveFolderTo(this._folderObject, destinationPath);
                    // Updating the name after the move makes FullName, Name, the prefix and
                    // _referencePath describe the new location.
                    this.UpdateName(destination);
                }
            }, cancelToken);
        }

        public override void Delete(bool recursive)
        {
            //Folder must be empty to be deleted.
            if (this._folderObject == null)
            {
                this.Refresh();
            }

            // When the folder holds items and recursive is false, the method returns without
            // deleting anything and without an error.
            if (this._folderObject.Count > 0 && !recursive)
            {
                return;
            }

            lock (this._lock)
            {
                this._folderObject.Delete();
            }
        }

        /// <summary>
        /// Queries the client every time rather than using the cached folder object. A
        /// DirectoryNotFoundException means the folder is absent, and any other exception reaches
        /// the caller.
        /// </summary>
        public override bool Exists(CancellationToken? cancelToken = null)
        {
            try
            {
                lock (this._lock)
                {
                    this._oneDriveClient.GetFolder(this._referencePath, false);
                    return true;
                }
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken = null)
        {
            // Every folder reports read and write access without asking the service.
            return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
        }

        #endregion

        #region private methods
        private void UpdateName(string uri)
        {
            if (Path.HasCloudPrefix(uri))
            {
                this._prefix = "cloud://";
            }
            else
            {
                this._prefix = "onedrive://";
            }

            this._path = uri;

            this.FullName = this._path;
            this.Name = Path.GetFileName(this._path);
            //convert "human-readable" URL to the path used by the client
            this._referencePath = new Uri(uri).LocalPath;
        }

        /// <summary>
        /// The folder object is fetched only when none is held, but the folder info is rebuilt on
        /// every call. The client's not-found exceptions are rethrown as the repository's file and
        /// folder not-found exceptions, keeping the original as the inner exception.
        /// </summary>
        public override void Refresh(CancellationToken? token)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                lock (this._lock)
                {
                    if (this._folderObject == null)
                    {
                        try
                        {
                            this._folderObject = this._oneDriveClient.GetFolder(this._referencePath, false);
                        }
                        catch (FileNotFoundException ex)
                        {
                            throw new RepositoryFileNotFoundException(string.Format(Properties.Resources.Msg_FileSystem_FileNotFound, this._path), ex);
                        }
                        catch (DirectoryNotFoundException ex)
                        {
                            throw new RepositoryFolderNotFoundException(string.Format(Properties.Resources.Msg_FileSystem_FileNotFound, this._path), ex);
                        }
                    }
                    this._folderInfo = new OneDrive_FolderInfo(this._folderObject, SeagullOneDriveClient.GetAccountNameFromUriString(this._path), this._prefix);
                }
            }, token);
        }
        #endregion
    }
}
