using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Drawing.Imaging;
using Seagull.Repository.Exceptions;
using SBDataStorage;
using SBDropboxDataStorage;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Repository.Properties;
using Seagull.Repository.Helpers;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_Folder : RepositoryFolder
    {
        /// <summary>
        /// Set by UpdateName to the scheme prefix and reused when building child paths, so children
        /// keep the parent's scheme.
        /// </summary>
        private string                          _prefix             = string.Empty;
        
        /// <summary>
        /// Parsed from the path; also the base URI for resolving relative MoveTo destinations.
        /// </summary>
        private Uri                             _uri                = null;
        private SeagullDropboxClient            _dropboxClient      = null;
        private string                          _absoluteFolderPath = string.Empty;
        /// <summary>
        /// Acquired in Refresh; it is null before the first Refresh and after Delete or
        /// ReleaseDataStorageObject.
        /// </summary>
        private TElDropboxDataStorageFolder     _folderObject       = null;
        /// <summary>
        /// Cached info; a null value is the signal the listing methods and DirectoryInfo use to
        /// trigger Refresh.
        /// </summary>
        private Dropbox_FolderInfo              _folderInfo         = null;

        /// <summary>
        /// Creates its own client and derives the account from the path's authority. A blank
        /// account name fails with ArgumentException before any settings are touched.
        /// </summary>
        public Dropbox_Folder(string path, RepositorySettings settings)
            : base(path, settings)
        {
            UpdateName(path);

            //Establish a connection without requiring the account name to be provided manually.
            _dropboxClient                  = new SeagullDropboxClient();
            _dropboxClient.AccountName      = SeagullDropboxClient.GetAccountNameFromUriString(path);
            if (string.IsNullOrWhiteSpace(_dropboxClient.AccountName))
            {
                throw new ArgumentException(Resources.Msg_DropboxAccount_NoAccountName); 
            }

            // A null settings argument is replaced so the authorization step below always has an
            // object to write to.
            if (object.ReferenceEquals(settings, null))
            {
                Settings = new RepositorySettings();
            }

            // Either way, the authorization user name ends up equal to the account name taken from
            // the path.
            if (object.ReferenceEquals(Settings.Authorization, null))
            {
                Settings.Authorization = new AuthorizationSettings() { UserName = _dropboxClient.AccountName };
            }
            else
            {
                Settings.Authorization.UserName = _dropboxClient.AccountName;
            }
        }

        /// <summary>
        /// Reuses an existing connection, as GetFolders and GetFiles do for children. The path's
        /// account must equal the client's account exactly, because the comparison is
        /// case-sensitive.
        /// </summary>
        public Dropbox_Folder(string path, RepositorySettings settings, SeagullDropboxClient client)
            : base(path, settings)
        {
            UpdateName(path);

            //Validate client is for the dropbox account and if so use it.
            if (SeagullDropboxClient.GetAccountNameFromUriString(path) == client.AccountName)
            {
                _dropboxClient                  = client;
            }
            else
            {
                throw new ArgumentException("Provided client doesn't make the path give.");
            }

            if (object.ReferenceEquals(settings, null))
            {
                Settings = new RepositorySettings();
            }

            if (object.ReferenceEquals(Settings.Authorization, null))
            {
                Settings.Authorization = new AuthorizationSettings() { UserName = _dropboxClient.AccountName };
            }
            else
            {
                Settings.Authorization.UserName = _dropboxClient.AccountName;
            }
        }

        /// <summary>
        /// Lists the folder's direct children and keeps only subfolders. Cancellation is checked
        /// before the server listing and again before each item.
        /// </summary>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFolderCollection>(() =>
            {
                if (object.ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                RepositoryFolderCollection rfc  = new RepositoryFolderCollection();

                TElDataStorageObjectList l      = new TElDataStorageObjectList();
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                _dropboxClient.List(_absoluteFolderPath, l);

                for (int i = 0; i < l.Count; i++)
                {
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                    TElDropboxDataStorageObject obj = l.Objects[i] as TElDropboxDataStorageObject;
                    // Files and objects that are not Dropbox objects are skipped.
                    if ((!object.ReferenceEquals(obj, null)) && (obj is TElDropboxDataStorageFolder))
                    {
                        string newPath                  =
                            string.Format("{0}{1}{2}",
                            _prefix,
                            _dropboxClient.AccountName,
                            ((obj as TElDropboxDataStorageFolder) as TElDropboxDataStorageFileSystemObject).PathDisplay);
                        rfc.Add(new Dropbox_Folder(newPath, Settings, _dropboxClient));
                    }
                }

                return rfc;
            }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // Passes an empty pattern; in the pattern overload an empty pattern turns off regex
            // filtering, so every file qualifies there.
            return GetFiles(string.Empty);
        }

        /// <summary>
        /// Builds each candidate file with RepositoryFile.FromPath and keeps only those the filter
        /// accepts.
        /// </summary>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(() =>
            {
                if (object.ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                RepositoryFileCollection rfc    = new RepositoryFileCollection();

                TElDataStorageObjectList l      = new TElDataStorageObjectList();
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                _dropboxClient.List(_absoluteFolderPath, l);

                for (int i = 0; i < l.Count; i++)
                {
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                    TElDropboxDataStorageFile f = l.Objects[i] as TElDropboxDataStorageFile;
                    if (!object.ReferenceEquals(f, null))
                    {
                        string newPath                  = 
                            string.Format("{0}{1}{2}",
                            _prefix,
                            _dropboxClient.AccountName,
                            f.PathDisplay);
                        RepositoryFile file             = RepositoryFile.FromPath(newPath, Settings);
                        // A file is added only when a filter is present and matches, so a null
                        // filter yields an empty collection.
                        if ((!object.ReferenceEquals(filter, null)) && (filter.IsMatch(file)))
                        {
                            rfc.Add(file);
                        }
                    }
                }

                return rfc;
            }, cancelToken);
        }

        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(() =>
            {
                if (object.ReferenceEquals(_folderInfo, null))
                {
                    Refresh(FullName, cancelToken);
                }

                bool useRegex               = false;
                Regex rx                    = null;

                // A null or empty pattern leaves useRegex false, and every file in the listing is
                // then returned.
                if (!string.IsNullOrEmpty(searchPattern))
                {
                    //Convert the search pattern into a regular expression
                    string regExText        = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(searchPattern);
                    // Matching is case-insensitive and is applied to the file name only, not to
                    // the full path.
                    rx                      = new Regex(regExText, RegexOptions.IgnoreCase);
                    useRegex                = true;
                }

                RepositoryFileCollection rfc= new RepositoryFileCollection();

                TElDataStorageObjectList l  = new TElDataStorageObjectList();
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                _dropboxClient.List(_absoluteFolderPath, l);

                for (int i = 0; i < l.Count; i++)
                {
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                    TElDropboxDataStorageFile f = l.Objects[i] as TElDropboxDataStorageFile;

                    if (!object.ReferenceEquals(f, null))
                    {
                        //If we are using a regular expression, does it match the name?
                        if ((!useRegex) || (rx.IsMatch(f.Name)))
                        {
                            string newPath              = 
                                string.Format("{0}{1}{2}",
                                _prefix,
                                _dropboxClient.AccountName,
                                f.PathDisplay);
                            // Each result shares this folder's client instead of opening a new
                            // connection.
                            Dropbox_File tmpFile        = new Dropbox_File(newPath, Settings, _dropboxClient);
                            rfc.Add(tmpFile);
                        }
                    }
                }

                return rfc;
            }, cancelToken);
        }

        /// <summary>
        /// Lazily runs Refresh on first access; Refresh throws if the folder does not exist on the
        /// server.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (object.ReferenceEquals(_folderInfo, null))
                {
                    Refresh();
                }
                return _folderInfo;
            }
            internal set
            {
                // Any value that is not a Dropbox_FolderInfo is ignored silently.
                if (value is Dropbox_FolderInfo)
                {
                    _folderInfo = value as Dropbox_FolderInfo;
                }
            }
        }

        /// <summary>
        /// Throws when the folder already exists. Otherwise it creates the folder and then
        /// refreshes, which loads the new folder object and info.
        /// </summary>
        public override void Create()
        {
            if (_dropboxClient.FolderExists(_absoluteFolderPath))
            {
                throw new RepositoryFolderAlreadyExistsException(Resources.Msg_Repository_FolderExists);
            }

            _dropboxClient.CreateFolder(_absoluteFolderPath);
            Refresh(FullName, null);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                if (string.IsNullOrWhiteSpace(destination))
                {
                    throw new RepositoryException(Resources.Msg_Repository_DestinationNull);
                }

                Uri newUri;
                // A prefixed destination must belong to the same account; here the account
                // comparison ignores case, unlike the constructor that takes a client.
                if (Path.HasDropboxPrefix(destination) || Path.HasCloudPrefix(destination))
                {
                    //Make sure the destination is on the same account
                    if (!string.Equals(_dropboxClient.AccountName, SeagullDropboxClient.GetAccountNameFromUriString(destination), StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new RepositoryException(string.Format(Resources.Msg_FTP_DifferentAuthority, FullName, destination));
                    }

                    //We'll use the Uri class to get something WE can use
                    newUri = new Uri(destination);
                }
                else
                {
                    newUri = new Uri(_uri, destination.Replace('\\', '/'));
                }

                //Throw if required.
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }
            
                // The folder object is needed for the rename below, so it is loaded if missing.
                if (object.ReferenceEquals(_folderObject, null))
                {
                    Refresh();
                }

                //Throw if required.
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                // An existing destination fails unless overwrite is set. With overwrite, the
                // destination is deleted before the rename.
                if (_dropboxClient.FolderExists(newUri.LocalPath))
                {
                    if (!overwrite)
                    {
                        throw new RepositoryFolderAlreadyExistsException(string.Format(Resources.Msg_Repository_FolderExists, destination));
                    }
                    
                    if (!object.ReferenceEquals(_folderObject, null))
                    {
                        //Throw if required.
                        if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                        _dropboxClient.DeleteObject(newUri.LocalPath);
                    }
                }

                //Throw if required.
                if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                // The rename happens only when a folder object was acquired. The following Refresh
                // uses the new URI, so it releases the old object, reacquires one and updates the
                // names.
                if (!object.ReferenceEquals(_folderObject, null))
                {
                    //Throw if required.
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                    _folderObject.Rename(newUri.LocalPath);
                    Refresh(newUri.ToString(), cancelToken);
                }
            }, cancelToken);
        }

        /// <summary>
        /// Without recursion, a folder that has any files or subfolders is refused with
        /// RepositoryException.
        /// </summary>
        public override void Delete(bool recursive)
        {
            if (object.ReferenceEquals(_folderObject, null))
            {
                Refresh();
            }

            RepositoryFileCollection files      = GetFiles();
            RepositoryFolderCollection folders  = GetFolders();

            if (recursive)
            {
                // Deletes files first, then recurses depth-first into each subfolder before this
                // folder itself is removed.
                foreach (RepositoryFile file in files)
                {
                    file.Delete();
                }

                foreach (RepositoryFolder folder in folders)
                {
                    folder.Delete(recursive);
                }
            }
            else if((files.Count > 0) || (folders.Count > 0))
            {
                throw new RepositoryException(string.Format(Resources.Msg_Repository_FolderContainsObjects, FullName));
            }

            // After the server delete, the cached info is cleared and the storage object is
            // released, so a later access goes through Refresh again.
            _folderObject.Delete();
            _folderInfo     = null;
            ReleaseDataStorageObject();
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Returns a fixed Read | Write set without querying the server.
            return (RepositoryItemPermissions.Read | RepositoryItemPermissions.Write);
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<bool>(() =>
            {
                try
                {
                    return _dropboxClient.FolderExists(_absoluteFolderPath);
                }
                catch (Exception ex)
                {
                    // Non-repository exceptions are wrapped in RepositoryException, keeping the
                    // original as the inner exception.
                    if (ex is RepositoryException)
                    {
                        throw;
                    }
                    else
                    {
                        throw new RepositoryException(ex.Message, ex);
                    }
                }
            }, cancelToken);
        }

        public override void CleanUp()
        {
            throw new NotSupportedException();
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            throw new NotSupportedException();
        }

        //
        //Private members
        //

        private void UpdateName(string path)
        {
            if (Path.HasCloudPrefix(path))
            {
                _prefix = "cloud://";
            }
            else
            {
                _prefix = "dropbox://";
            }
            _uri                = new Uri(path);
            FullName            = path;
            _absoluteFolderPath= _uri.LocalPath;
            Name                = Path.GetDirectoryName(FullName);
        }

        private void ReleaseDataStorageObject()
        {
            // The field is copied into a local of the base type because ReleaseObject takes it by
            // reference; the field is cleared afterwards either way.
            TElCustomDataStorageObject obj  = _folderObject;
            _dropboxClient.ReleaseObject(ref obj);
            _folderObject                   = null;
        }

        private void Refresh()
        {
            // Refreshes the current path without a cancellation token.
            Refresh(FullName, null);
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            Refresh(FullName, cancelToken);
        }

        /// <summary>
        /// When the path changes or no info is cached, the old object is released, and the folder
        /// is reacquired and its info rebuilt. Otherwise, only the existing object is refreshed
        /// from the server.
        /// </summary>
        private void Refresh(string path, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                if ((!string.Equals(FullName, path)) || (_folderInfo == null))
                {
                    //Throw if required.
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }
                    
                    // The old storage object is released before a new one is acquired, so only one
                    // is held at a time.
                    if (_folderInfo != null)
                    {
                        ReleaseDataStorageObject();
                        _folderInfo             = null;
                    }

                    Uri newUri                  = new Uri(path);

                    // A path that does not exist fails with RepositoryFolderNotFoundException.
                    if (_dropboxClient.ObjectExists(newUri.LocalPath))
                    {
                        //Throw if required.
                        if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                        // The cast yields null when the path names a file rather than a folder,
                        // and that case is reported as folder-not-found.
                        _folderObject           = _dropboxClient.AcquireObject(newUri.LocalPath)                as TElDropboxDataStorageFolder;
                        if (object.ReferenceEquals(_folderObject, null))
                        {
                            ReleaseDataStorageObject();
                            _folderInfo         = null;
                            
                            throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_FolderNotFound, newUri.LocalPath));
                        }

                        _folderInfo             = new Dropbox_FolderInfo(_folderObject, _dropboxClient.AccountName, _prefix);
                        // Names are updated only after a successful acquire, so FullName and
                        // _absoluteFolderPath follow a completed move.
                        UpdateName(path);
                    }
                    else
                    {
                        throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_FolderNotFound, newUri.LocalPath));
                    }
                }
                else if (_folderInfo != null)
                {
                    //Throw if required.
                    if (cancelToken != null) { cancelToken.Value.ThrowIfCancellationRequested(); }

                    // The path is unchanged and info is already cached, so only the server-side
                    // state of the existing object is reloaded.
                    _dropboxClient.RefreshObject(_folderObject);
                }
            }, cancelToken);
        }
    }
}
