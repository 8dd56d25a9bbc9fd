using System;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.CloudStorage;
using Seagull.Drawing.Imaging;
using Seagull.Framework.Utility;
using SBDropboxDataStorage;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using System.Drawing;
using SBDataStorage;


namespace Seagull.Repository.Repositories.Dropbox
{
    /// <summary>
    /// A repository file stored in a Dropbox account. The storage object and its info are acquired
    /// lazily by Refresh and reacquired after release.
    /// </summary>
    internal class Dropbox_File : RepositoryFile
    {
        #region data members
        /// <summary>
        /// The URI prefix used to build the full name of the file.
        /// </summary>
        private string _prefix = String.Empty;

        /// <summary>
        /// This is the base for resolving relative destinations in Rename, CopyTo and MoveTo.
        /// </summary>
        private Uri _uri;

        private SeagullDropboxClient _dropboxClient;

        private TElDropboxDataStorageFile _fileObject;

        private Dropbox_FileInfo _fileInfo;

        /// <summary>
        /// This is the path inside the account, taken from the URI's LocalPath, and is used for all
        /// client calls.
        /// </summary>
        private string _absoluteFilePath = String.Empty;
        #endregion

        #region constructor
        public Dropbox_File(String path, RepositorySettings settings)
            : base(path, settings)
        {

            // _dropboxClient is still null here, so UpdateName takes the account name from the
            // path rather than from a client.
            UpdateName(path);
            _dropboxClient = new SeagullDropboxClient();
            _dropboxClient.AccountName = SeagullDropboxClient.GetAccountNameFromUriString(path);
            if (String.IsNullOrWhiteSpace(_dropboxClient.AccountName))
            {
                throw new ArgumentException(Resources.Msg_DropboxAccount_NoAccountName);
            }

        }

        /// <summary>
        /// Initializes a new instance of the Dropbox_File class.
        /// </summary>
        /// <param name="path">A string that represents the path for the file, e.g. "dropbox://MyAccountName/Folder1/File.ext"</param>
        /// <param name="settings">The settings for the repository.</param>
        /// <param name="client">The <see cref="SeagullDropboxClient"/> used by the repository.</param>
        public Dropbox_File(String path, RepositorySettings settings, SeagullDropboxClient client)
            : base(path, settings)
        {
            // This runs before the client is assigned, so FullName uses the account name parsed
            // from the path.
            UpdateName(path);

            // This is an exact, case-sensitive match between the path's account and the client's
            // account name.
            if (SeagullDropboxClient.GetAccountNameFromUriString(path) == client.AccountName)
            {
                _dropboxClient = client;
            }
            else
            {
                throw new ArgumentException("Provided client doesn't match the path given.");
            }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Returns comment for the file.
        /// </summary>
        public override string Comment
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the information about the file.
        /// </summary>
        public override RepositoryFileInfo FileInfo
        {
            get
            {
                if (_fileInfo == null)
                {
                    // This loads lazily and throws RepositoryFileNotFoundException when the file
                    // does not exist.
                    Refresh(FullName, default(CancellationToken?));
                }
                return _fileInfo;
            }
            internal set
            {
                // Only Dropbox_FileInfo is accepted; any other type, and null, throws
                // ArgumentException.
                if (value is Dropbox_FileInfo)
                {
                    _fileInfo = value as Dropbox_FileInfo;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }
        #endregion

        #region public properties not supported

        /// <summary>
        /// Gets or sets a value indicating whether the file is hidden.
        /// </summary>
        public override bool Hidden
        {
            get
            {
                throw new NotImplementedException();
            }
            internal set
            {
                throw new NotImplementedException();
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Returns effective permissions granted to the file.
        /// </summary>
        /// <returns></returns>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Permissions are a fixed Read | Write; no request is made to the service.
            return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
        }

        /// <summary>
        /// Gets the target name for the file. TargetName is either FullName for regular files
        /// or target of the link.
        /// </summary>
        public override string TargetName
        {
            get
            {
                return FullName;
            }
        }

        /// <inheritdoc/>
        public override void Refresh(CancellationToken? cancelToken)
        {
            Refresh(FullName, cancelToken);
        }

        /// <inheritdoc/>
        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                if (_fileObject == null)
                {
                    Refresh(FullName, cancelToken);
                }

                // The buffer is sized from the object's Size. A MemoryStream over a fixed array
                // cannot grow, so a Read that delivers more bytes than Size throws
                // NotSupportedException.
                byte[] data = new byte[_fileObject.Size];

                using (Stream outs = new MemoryStream(data))
                {
                    _fileObject.Read(outs);
                }

                return data;

            }, cancelToken);
        }

        /// <inheritdoc/>
        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                if (_fileObject == null)
                {
                    Refresh(FullName, cancelToken);
                }

                byte[] data = new byte[_fileObject.Size];

                using (Stream outs = new MemoryStream(data))
                {
                    _fileObject.Read(outs);
                }

                return encoding.GetString(data);
            }, cancelToken);
        }

        /// <inheritdoc/>
        public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            // Text is encoded and sent through WriteAllBytes, so it shares the create-or-overwrite
            // logic.
            WriteAllBytes(encoding.GetBytes(data), cancelToken);
        }

        /// <inheritdoc/>
        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    using (MemoryStream outs = new MemoryStream(data))
                    {
                        if (_fileObject == null)
                        {
                            if (_dropboxClient.ObjectExists(_absoluteFilePath))
                            {
                                Refresh(FullName, cancelToken);
                            }
                            else
                            {
                                // The "as" cast gives null when the created object is not a file,
                                // and then nothing is written.
                                _fileObject = _dropboxClient.CreateObject(_absoluteFilePath) as TElDropboxDataStorageFile;
                            }
                        }

                        if (!ReferenceEquals(_fileObject, null))
                        {
                            _fileObject.Write(outs, _dropboxClient.SecurityHandler);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped in RepositoryException, including not-found and
                    // cancellation thrown by Refresh.
                    throw new RepositoryException(ex.Message, ex);
                }

            }, cancelToken);
        }

        /// <summary>
        /// Renames the file specified by the current RepositoryFile object.
        /// </summary>
        /// <param name="newFileName">A string that specifies the new file name. This can be a full path or a file name.</param>
        /// <param name="cancelToken">A CancellationToken object.</param>
        /// <param name="overwrite">A boolean value that specifies whether to overwrite the destination file (if it already exists).</param>
        /// <returns>The full name of the renamed file.</returns>
        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            
            {
                if (String.IsNullOrWhiteSpace(newFileName))
                {
                    throw new RepositoryException(Resources.Msg_Repository_DestinationNull);
                }

                if (Path.HasDropboxPrefix(newFileName) || Path.HasCloudPrefix(newFileName))
                {
                    if (!String.Equals(_dropboxClient.AccountName, SeagullDropboxClient.GetAccountNameFromUriString(newFileName), StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new RepositoryException(String.Format(Resources.Msg_FTP_DifferentAuthority, FullName, newFileName));
                    }

                    newFileName = new Uri(newFileName).LocalPath;
                }

                // Backslashes become "/" so the folder comparison works with either separator. A
                // bare file name with no folder is placed in the current file's folder.
                var oldDir = Path.GetDirectory(_absoluteFilePath).Replace('\\', '/');
                var newDir = Path.GetDirectory(newFileName).Replace('\\', '/');
                if (String.IsNullOrWhiteSpace(newDir))
                {
                    newFileName = Path.Combine(oldDir, newFileName);
                }
                else if (!String.Equals(oldDir, newDir, StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new RepositoryException(
                        Resources.Msg_FileSystem_CannotRenameDifferentFolders, _absoluteFilePath,
                        newFileName);
                }

                Refresh(cancelToken);

                // An existing target is removed only when overwrite is true. Cancellation is
                // checked just before the delete, since the delete cannot be undone.
                if (_dropboxClient.ObjectExists(newFileName))
                {
                    if (!overwrite)
                    {
                        throw new RepositoryException(
                            String.Format(Resources.Msg_FileSystem_FileExists,
                                          newFileName));
                    }

                    if (!ReferenceEquals(_fileObject, null))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        _dropboxClient.DeleteObject(newFileName);
                    }
                }

                if (!ReferenceEquals(_fileObject, null))
                {
                    ((TElDropboxDataStorageFileSystemObject)_fileObject).Rename(newFileName);
                    Refresh(new Uri(_uri, newFileName.Replace('\\', '/')).ToString(), cancelToken);
                }

                return FullName;
            }, cancelToken);
        }

        /// <summary>
        /// Copies the item to the specified destination path.
        /// </summary>
        /// <remarks>
        /// Paths that do not start with "dropbox://" are treated as paths relative to the folder containing the current file.
        /// </remarks>
        /// <param name="destination">The full path indicating where to to copy.</param>
        /// <param name="overwrite">true to overwrite the existing file if it exists.</param>
        /// <param name="cancelToken">A <see cref="CancellationToken"/> object.</param>
        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                if (String.IsNullOrWhiteSpace(destination))
                {
                    throw new RepositoryException(Resources.Msg_Repository_DestinationNull);
                }

                Uri destUri;
                if (Path.HasDropboxPrefix(destination) || Path.HasCloudPrefix(destination))
                {
                    if (
                        !String.Equals(_dropboxClient.AccountName, SeagullDropboxClient.GetAccountNameFromUriString(destination),
                                       StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new RepositoryException(String.Format(Resources.Msg_FTP_DifferentAuthority, FullName, destination));
                    }

                    destUri = new Uri(destination);
                }
                else
                {
                    destUri = new Uri(_uri, destination.Replace('\\', '/'));
                }


                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (ReferenceEquals(_fileObject, null))
                {
                    Refresh();
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (_dropboxClient.ObjectExists(destUri.LocalPath))
                {
                    if (!overwrite)
                    {
                        throw new RepositoryException(
                            String.Format(Resources.Msg_FileSystem_FileExists,
                                          destination));
                    }

                    if (!ReferenceEquals(_fileObject, null))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        _dropboxClient.DeleteObject(destUri.LocalPath);
                    }


                }
                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (!ReferenceEquals(_fileObject, null))
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    _fileObject.Copy(destUri.LocalPath, _dropboxClient.SecurityHandler);

                    var destPath = String.Format("{0}{1}{2}", _prefix, _dropboxClient.AccountName, destUri.LocalPath);
                    return FromPath(destPath, Settings);
                }

                // Null is returned when no storage object is loaded, so nothing was copied.
                return null;
            }, cancelToken);
        }

        /// <summary>
        /// Moves the item to the specified destination path.
        /// </summary>
        /// <remarks>
        /// Paths that do not start with "dropbox://" are treated as paths relative to the folder containing the current file.
        /// </remarks>
        /// <param name="destination">The full path indicating where to move.</param>
        /// <param name="overwrite">true to overwrite the existing file if it exists. </param>
        /// <param name="cancelToken">A <see cref="CancellationToken"/> object.</param>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                if (String.IsNullOrWhiteSpace(destination))
                {
                    throw new RepositoryException(Resources.Msg_Repository_DestinationNull);
                }

                Uri destUri;
                if (Path.HasDropboxPrefix(destination) || Path.HasCloudPrefix(destination))
                {
                    if (
                        !String.Equals(_dropboxClient.AccountName, SeagullDropboxClient.GetAccountNameFromUriString(destination),
                                       StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new RepositoryException(String.Format(Resources.Msg_FTP_DifferentAuthority, FullName, destination));
                    }

                    destUri = new Uri(destination);
                }
                else
                {
                    destUri = new Uri(_uri, destination.Replace('\\', '/'));
                }


                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (ReferenceEquals(_fileObject, null))
                {
                    Refresh();
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }


                if (_dropboxClient.ObjectExists(destUri.LocalPath))
                {
                    if (!overwrite)
                    {
                        throw new RepositoryException(
                            String.Format(Resources.Msg_FileSystem_FileExists,
                                          destination));
                    }

                    if (!ReferenceEquals(_fileObject, null))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        _dropboxClient.DeleteObject(destUri.LocalPath);
                    }


                }
                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (!ReferenceEquals(_fileObject, null))
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // The move is a storage-side rename to any folder of the account. Refresh then
                    // points this instance at the destination.
                    _fileObject.Rename(destUri.LocalPath);
                    Refresh(destUri.ToString(), cancelToken);
                }

            }, cancelToken);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                if (ReferenceEquals(_fileObject, null))
                {
                    Refresh();
                }

                // After the delete, the cached info and object are dropped, so the next FileInfo
                // access re-runs Refresh and reports the file as missing.
                _fileObject.Delete();

                _fileInfo = null;

                ReleaseDataStorageObject();

            }, cancelToken);
        }

        /// <summary>
        /// Locks the file for the current user for exclusive action.
        /// </summary>
        /// <returns>true if file was locked successfully.</returns>
        public override bool Lock()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unlocks the file.
        /// </summary>
        public override void Unlock()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the file specified by the current reposity file object exists.
        /// </summary>
        /// <returns>true if the file exists; otherwise, false.</returns>
        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                try
                {
                    // This asks the service directly and does not load or cache the storage
                    // object.
                    return _dropboxClient.ObjectExists(_absoluteFilePath);
                }
                catch (Exception ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
            }, cancelToken);
        }

        /// <summary>
        /// Releases all resources used by the repository file object.
        /// </summary>
        public override void CleanUp()
        {
            // no-op
        }

        /// <summary>
        /// Returns a thumbnail preview of the file.
        /// </summary>
        /// <param name="thumbnailSize">The desired size of the preview.</param>
        /// <param name="backgroundColor">The background color for the preview.</param>
        /// <returns>The thumbnail preview of the repository file.</returns>
        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Append data to the file.
        /// </summary>
        /// <param name="data">The data to be appended.</param>
        /// <param name="token">A CancellationToken object.</param>
        public override void AppendBytes(byte[] data, CancellationToken? token)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appends the specified string to the file using the specified encoding.
        /// </summary>
        /// <param name="data">A string to be appended to the file.</param>
        /// <param name="encoding">The encoding used to write the specified string to the file. This parameter may not be set to null.</param>
        /// <param name="token">A CancellationToken object.</param>
        public override void AppendText(string data, Encoding encoding, CancellationToken? token)
        {
            throw new NotImplementedException();
        }
        #endregion


        /// <summary>
        /// Refreshes the underlying storage object and file information for the given path.
        /// </summary>
        /// <param name="path"></param>
        private void Refresh(string path, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                // Reloads when the path differs from FullName or either cached piece is missing.
                // Otherwise it only asks the client to refresh the existing object, and _fileInfo
                // is not rebuilt.
                if (!String.Equals(FullName, path) || _fileInfo == null || _fileObject == null)
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    if (_fileInfo != null)
                    {
                        if (_fileObject != null)
                        {
                            ReleaseDataStorageObject();
                        }
                        _fileInfo = null;
                    }

                    // The path must be an absolute URI; a relative string makes the Uri
                    // constructor throw UriFormatException.
                    var uri = new Uri(path);

                    if (_dropboxClient.ObjectExists(uri.LocalPath))
                    {
                        if (cancelToken.HasValue)
                        {
                            cancelToken.Value.ThrowIfCancellationRequested();
                        }

                        // The "as" cast yields null when the object at this path is not a file,
                        // for example a folder. That case is reported as file-not-found, the same
                        // as a missing path.
                        _fileObject = _dropboxClient.AcquireObject(uri.LocalPath) as TElDropboxDataStorageFile;

                        if (_fileObject == null)
                        {
                            ReleaseDataStorageObject();
                            _fileInfo = null;
                            throw new RepositoryFileNotFoundException(String.Format(Resources.Msg_FileSystem_FileNotFound, uri.LocalPath));
                        }

                        _fileInfo = new Dropbox_FileInfo(_fileObject, _dropboxClient.AccountName, _prefix);

                        // UpdateName runs only after a successful acquire, so FullName, _uri and
                        // _absoluteFilePath move to the new path only when it exists. This is how
                        // Rename and MoveTo retarget this instance.
                        UpdateName(path);
                    }
                    else
                    {
                        throw new RepositoryFileNotFoundException(String.Format(Resources.Msg_FileSystem_FileNotFound, uri.LocalPath));
                    }
                }
                else if (_fileInfo != null)
                {
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    _dropboxClient.RefreshObject(_fileObject);
                }
            }, cancelToken);
        }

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

            _uri = new Uri(path);

            string acctName = ReferenceEquals(_dropboxClient, null) ? SeagullDropboxClient.GetAccountNameFromUriString(path) : _dropboxClient.AccountName;

            FullName = String.Format("{0}{1}{2}", _prefix, acctName, _uri.LocalPath);

            _absoluteFilePath = _uri.LocalPath;

            Name = Path.GetFileName(_absoluteFilePath);
        }

        /// <summary>
        /// ReleaseObject takes the object by ref, so a local of the base type is passed.
        /// _fileObject is cleared here so that later calls see no loaded object and reacquire it
        /// through Refresh.
        /// </summary>
        private void ReleaseDataStorageObject()
        {
            //Dropbox releases happen inside the component, leaving the reference not null
            TElCustomDataStorageObject tc = _fileObject;
            _dropboxClient.ReleaseObject(ref tc);
            _fileObject = null;
        }
    }
}
