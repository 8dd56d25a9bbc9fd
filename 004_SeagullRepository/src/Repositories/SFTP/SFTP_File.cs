/*
 * Gives a file on an SFTP server the shared repository-file API by driving one SecureBlackbox SFTP
 * client. The constructor parses the full URI into settings, the file name and an unescaped remote
 * path. Each public operation runs a private ...ThreadTask method through AsyncTaskHelper with the
 * caller's cancellation token. Each task opens the client if it is not active, checks the token,
 * calls the client and turns client errors into repository exceptions. Lock and Unlock share an
 * open server handle guarded by _fileHandleLock, and CleanUp releases that handle before it closes
 * the client.
 */
using System;
using Seagull.Repository;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;
using Seagull.Repository.Exceptions;

namespace Seagull.Repository.Repositories.SFTP
{
    /// <summary>
    /// The client in _sftpClient is created only in SetupClient, which OnSettingsChange calls, so
    /// every method that uses the client relies on that having run first.
    /// </summary>
    internal class SFTP_File : RepositoryFile
    {
        /// <summary>
        /// SFTP status code for a missing path; the catch blocks map it to
        /// RepositoryFileNotFoundException, or to false in ExistsThreadTask.
        /// </summary>
        private const int SftpErrorNoSuchFile = 2;

        /// <summary>
        /// Shared by every operation on this instance; each task opens it on demand when Active is
        /// false, and CleanUp closes and disposes it.
        /// </summary>
        private SBSimpleSftp.TElSimpleSFTPClient _sftpClient;

        // used to store the uri for cross storage copy/move operations
        private Uri _fileUri;
        // used to determine if the file is locked..
        private byte[] _fileHandle;
        // the file path
        private string _filePath;
        // used to wait before closing the stream..
        private object _fileHandleLock = new object();
        
        /// <summary>
        /// Cached attributes for FileInfo; null means not loaded yet, and rename and move reset it
        /// to null so the next read fetches the new path.
        /// </summary>
        private SFTP_FileInfo _info;

        /// <summary>
        /// The license call comes before any other client type is used.
        /// </summary>
        public SFTP_File(string path, RepositorySettings settings) : base(path, settings)
        {
            SFTPUtilities.ApplySecureBlackBoxLicense();

            // With no settings, connection and authorization details come only from the URI;
            // otherwise the URI's values are merged into the given settings object, which is then
            // used.
            if (settings == null)
            {
                Settings = RepositorySettings.FromUri(new Uri(path));
            }
            else
            {
                settings.MergeUriSettings(new Uri(path));
                Settings = settings;
            }
            // Runs last because SetFileName normalizes FullName using Settings.Connection, which
            // the branches above have just assigned.
            SetFileName(path);
        }
        
        public override string Comment
        {
            get { return string.Empty; }
        }

        public override RepositoryFileInfo FileInfo
        {
            // Lazily loads the attributes. If Refresh returns early on cancellation, or gets no
            // attributes back, this can still return null.
            get
            {
                if (_info == null)
                    Refresh();
                return _info;
            }
            internal set
            {
                throw new NotImplementedException();
            }
        }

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

        /// <summary>
        /// The existence check runs before the permission read, so a missing file fails here with
        /// the repository's not-found message rather than a raw client error.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            if (!this.Exists(cancelToken))
                throw new RepositoryFileNotFoundException(Seagull.Repository.Properties.Resources.Msg_FileSystem_FileNotFound, this.FullName);

            return AsyncTaskHelper.RunFuncAsync<RepositoryItemPermissions>(() => { return GetPermissionsThreadTask(); }, cancelToken);
        }

        public override string TargetName
        {
            get
            {
                return FullName;
            }
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => RefreshThreadTask(cancelToken), cancelToken);
        }

        /// <summary>
        /// The buffer size comes from FileInfo.Length, so the result depends on the cached
        /// attributes.
        /// </summary>
        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<byte[]>(() => { return ReadAllBytesThreadTask(cancelToken); }, cancelToken);
        }

        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            return AsyncTaskHelper.RunFuncAsync<string>(() => { return ReadAllTextThreadTask(encoding, cancelToken, shareRead); }, cancelToken);
        }

        public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => WriteStringThreadTask(data, encoding, FileMode.OpenOrCreate, cancelToken), cancelToken);
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => WriteBytesThreadTask(data, FileMode.OpenOrCreate, cancelToken), cancelToken);
        }

        /// <summary>
        /// Refresh runs after the write so that the cached length used by ReadAllBytes includes the
        /// appended data.
        /// </summary>
        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(()=> 
                                           {
                                               WriteBytesThreadTask(data, FileMode.Append, cancelToken);
                                               Refresh(cancelToken);
                                           }, cancelToken);
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => 
                                           {
                                               WriteStringThreadTask(data, encoding, FileMode.Append, cancelToken);
                                               Refresh(cancelToken);
                                           }, cancelToken);
        }

        /// <summary>
        /// With overwrite the call goes through MoveTo, which may replace an existing target and
        /// allows a different folder. Without it, RenameThreadTask keeps the file in its current
        /// folder.
        /// </summary>
        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            if (overwrite)
            {
                MoveTo(newFileName, true, cancelToken);
                return FullName;
            }
            return AsyncTaskHelper.RunFuncAsync<string>(() => { return RenameThreadTask(newFileName, cancelToken); }, cancelToken);
        }

        /// <summary>
        /// The copy reads the whole file into memory and writes it back through this same
        /// connection, so only destinations on the same server are handled.
        /// </summary>
        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFile>(() => { return CopyToThreadTask(destination, overwrite, cancelToken); }, cancelToken);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(()=> MoveToThreadTask(destination, overwrite, cancelToken), cancelToken);
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() => DeleteThreadTask(cancelToken), cancelToken);
        }
        
        /// <summary>
        /// Returns true when this call opened the handle and false when this instance already held
        /// one; it does not count nested locks.
        /// </summary>
        public override bool Lock()
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                // The null test and the assignment of _fileHandle happen under one lock, so two
                // threads cannot both open a handle and lose one of them.
                lock (_fileHandleLock)
                {
                    if (_fileHandle == null)
                    {
                        // get rw handle
                        _fileHandle = _sftpClient.OpenFile(_filePath, 170, 7, new SBSftpCommon.TElSftpFileAttributes());
                        return true;
                    }
                    return false;
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Closes the handle from Lock, if there is one, and clears the field so a later Lock can
        /// open a new handle; calling it while unlocked only ensures the connection is open.
        /// </summary>
        public override void Unlock()
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                lock (_fileHandleLock)
                {
                    if (_fileHandle != null)
                    {
                        _sftpClient.CloseHandle(_fileHandle);
                        _fileHandle = null;
                    }
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }
        
        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<bool>(() => { return ExistsThreadTask(cancelToken); }, cancelToken);
        }
        
        /// <summary>
        /// Unlock is called while _fileHandleLock is already held; C# locks are re-entrant on the
        /// same thread, so Unlock's own lock on that object does not block.
        /// </summary>
        public override void CleanUp()
        {
            lock (_fileHandleLock)
            {
                if (_fileHandle != null)
                {
                    Unlock();
                }
            }

            // The client is closed and disposed only while Active; an inactive client is left as
            // it is.
            if (_sftpClient != null)
            {
                if (_sftpClient.Active)
                {
                    _sftpClient.Close(false);
                    _sftpClient.Dispose();
                }
            }
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// The client object is built once and then reconfigured on each call, so changing settings
        /// updates the address, port and credentials of the existing client.
        /// </summary>
        private void SetupClient()
        {
            if (_sftpClient == null)
            {
                _sftpClient = new SBSimpleSftp.TElSimpleSFTPClient();
                _sftpClient.KeyStorage = new SBSSHKeyStorage.TElSSHMemoryKeyStorage();
                _sftpClient.OnKeyValidate += _sftpClient_OnKeyValidate;
                _sftpClient.ThreadSafe = true;
            }

            _sftpClient.Address = Settings.Connection.Server;
            // A port of -1 means no port was given, and the client keeps its own default.
            if (Settings.Connection.Port != -1)
                _sftpClient.Port = Settings.Connection.Port;            
            // Authentication types are a bit mask; the code below sets or clears bit 2 on top of
            // this base value, depending on which credentials are used.
            _sftpClient.AuthenticationTypes = 20;
            // check if there is a public key set
            if (!string.IsNullOrWhiteSpace(Settings.Authorization.PublicKeyFile))
            {
                // create/load a key
                SBSSHKeyStorage.TElSSHKey key = new SBSSHKeyStorage.TElSSHKey();
                // The private key is loaded from the file named by PublicKeyFile, with the
                // password unlocking it; LoadPrivateKey returns 0 on success.
                var r = key.LoadPrivateKey(Settings.Authorization.PublicKeyFile, Settings.Authorization.Password.Value);
                if (r == 0)
                {
                    _sftpClient.KeyStorage.Add(key);
                    _sftpClient.Username = Settings.Authorization.UserName;
                    _sftpClient.AuthenticationTypes |= 2;
                    // On key success the method returns here, so the password assignment below is
                    // skipped, even when a user name is also set.
                    return;
                }
                else
                {
                    // The failure code r goes into the exception message so the cause of the key
                    // load failure can be seen.
                    _sftpClient.AuthenticationTypes &= ~2;
                    throw new RepositoryException(string.Format(Resources.Msg_SFTP_ErrorLoadingPublicKey, Settings.Authorization.PublicKeyFile, r.ToString()));
                }
            }            
            
            // Without a key file, a non-empty user name is required; both empty leads to the
            // could-not-connect exception.
            if (!string.IsNullOrWhiteSpace(Settings.Authorization.UserName))
            {
                _sftpClient.AuthenticationTypes &= ~2;
                _sftpClient.Password = Settings.Authorization.Password.Value;
                _sftpClient.Username = Settings.Authorization.UserName;
            }
            else
                throw new RepositoryException(string.Format(Resources.Msg_SFTP_CouldNotConnect, Settings.Connection.Server, Resources.Msg_SFTP_EmptyUserNameOrPublicKey));
        }

        /// <summary>
        /// The client is set up before the base handler runs, so anything the base class does on a
        /// settings change already sees the new connection values.
        /// </summary>
        internal override void OnSettingsChange()
        {
            SetupClient();
            base.OnSettingsChange();
        }

        /// <summary>
        /// Writes the given attributes to the server copy of this file; an empty path is skipped
        /// without error.
        /// </summary>
        internal void SetAttribute(SBSftpCommon.TElSftpFileAttributes attributes)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    _sftpClient.SetAttributes(_filePath, attributes);
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                throw new RepositoryException(e.Message, e);
            }
        }

        void _sftpClient_OnKeyValidate(object Sender, SBSSHKeyStorage.TElSSHKey ServerKey, ref bool Validate)
        {
            // keep it simple and allow all keys
            Validate = true;
        }

        /// <summary>
        /// Parses both strings as URIs; a string that is not an absolute URI makes the Uri
        /// constructor throw UriFormatException.
        /// </summary>
        private bool IsSameAuthority(string path1, string path2)
        {
            var uri1 = new Uri(path1);
            var uri2 = new Uri(path2);

            return IsSameAuthority(uri1, uri2);
        }

        private bool IsSameAuthority(Uri uri1, Uri uri2)
        {
            // the schemes must match
            // and the authority, thats the host, username/password, port if specified
            return (uri1.Scheme == uri2.Scheme && string.Compare(uri1.Authority, uri2.Authority, true) == 0);
        }

        private void SetFileName(string fullUriPath)
        {
            _fileUri = new Uri(fullUriPath);
            _filePath = Uri.UnescapeDataString(_fileUri.AbsolutePath);

            // Normalize sets FullName
            this.FullName = SFTPUtilities.NormalizePath(fullUriPath, this.Settings.Connection);
            Name = Path.GetFileName(_filePath);
        }

        /// <summary>
        /// Cancellation is checked only after the connection opens and before the stream opens, and
        /// it ends the write without error or partial data.
        /// </summary>
        private void WriteBytesThreadTask(byte[] data, FileMode writeMode, CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();
                
                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return;

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                // Both write paths start from open mode 2. OpenOrCreate adds 152 and Append adds
                // 4; any other FileMode keeps only the base value.
                int openMode = 2;
                if (writeMode == FileMode.OpenOrCreate)
                    openMode = openMode | 152;
                else if (writeMode == FileMode.Append)
                    openMode = openMode | 4;

                using (var stream = _sftpClient.OpenStream(_filePath, openMode))
                {
                    // If the stream reports it cannot write, nothing is written and no error is
                    // raised.
                    if (stream.CanWrite)
                        stream.Write(data, 0, data.Length);
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Does the same as WriteBytesThreadTask but encodes the text through a StreamWriter. This
        /// method also wraps the simple-client error type in RepositoryException.
        /// </summary>
        private void WriteStringThreadTask(string data, Encoding encoding, FileMode writeMode, CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return;

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                int openMode = 2;
                if (writeMode == FileMode.OpenOrCreate)
                    openMode = openMode | 152;
                else if (writeMode == FileMode.Append)
                    openMode = openMode | 4;
                
                using (var filestream = _sftpClient.OpenStream(_filePath, openMode))
                {
                    // Disposing the StreamWriter flushes the encoded text and disposes the SFTP
                    // stream; the outer using then disposes that stream again.
                    using (var streamWriter = new StreamWriter(filestream, encoding))
                    {
                        streamWriter.Write(data);
                    }
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                throw new RepositoryException(e.Message, e);
            }
            catch (SBSimpleSftp.EElSimpleSFTPClientError e)
            {
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Only the owner's read and write bits are used. For example an owner read-only file gives
        /// Read, and owner read-write gives Read | Write; group and other bits are ignored.
        /// </summary>
        private RepositoryItemPermissions GetPermissionsThreadTask()
        {
            var result = RepositoryItemPermissions.None;
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                // The attribute mask is set before the request, and the returned attributes are
                // written into this object.
                SBSftpCommon.TElSftpFileAttributes attribs = new SBSftpCommon.TElSftpFileAttributes { IncludedAttributes = 32 };
                _sftpClient.RequestAttributes(_filePath, true, attribs);
                if (attribs.UserRead)
                    result |= RepositoryItemPermissions.Read;
                if (attribs.UserWrite)
                    result |= RepositoryItemPermissions.Write;
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// On cancellation this returns without changing _info, and the missing-file code becomes
        /// RepositoryFileNotFoundException.
        /// </summary>
        private void RefreshThreadTask(CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return;

                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    var attribs = new SBSftpCommon.TElSftpFileAttributes();
                    attribs.IncludedAttributes = 449;
                    _sftpClient.RequestAttributes(_filePath, true, attribs);

                    if (cancelToken != null)
                        if (cancelToken.Value.IsCancellationRequested)
                            return;

                    // _info is replaced only when the server returned some attributes; otherwise
                    // the old cached value, possibly null, is kept.
                    if (attribs.IncludedAttributes > 0)
                    {
                        _info = new SFTP_FileInfo(_filePath, attribs, this);
                    }
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Returns null when cancelled or when the path is empty, so callers must accept a null
        /// array as well as a missing-file exception.
        /// </summary>
        private byte[] ReadAllBytesThreadTask(CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return null;

                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    // The size comes from FileInfo, which refreshes only if nothing is cached yet,
                    // and the buffer is allocated before the file is opened.
                    var fileData = new byte[this.FileInfo.Length];
                    var handle = _sftpClient.OpenFile(_filePath, 1, new SBSftpCommon.TElSftpFileAttributes());
                    try
                    {
                        if (cancelToken != null)
                            if (cancelToken.Value.IsCancellationRequested)
                                return null;
                        _sftpClient.Read(handle, 0, ref fileData, fileData.Length);
                    }
                    finally
                    {
                        // The handle is closed in finally, so it is released even on early
                        // cancellation return or a read error.
                        _sftpClient.CloseHandle(handle);
                    }
                    return fileData;
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
            return null;
        }

        /// <summary>
        /// Opens a stream with mode 65 and decodes the whole file with the given encoding; the
        /// shareRead argument is not used here.
        /// </summary>
        private string ReadAllTextThreadTask(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                using (var stream = _sftpClient.OpenStream(_filePath, 65))
                {
                    using (var streamReader = new StreamReader(stream, encoding))
                    {
                        return (streamReader != null ? streamReader.ReadToEnd() : string.Empty);
                    }
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Allows only a name change on the same server within the same folder. It checks the path,
        /// existence and target folder before anything is renamed on the server.
        /// </summary>
        private string RenameThreadTask(string newFileName, CancellationToken? cancelToken)
        {
            try
            {
                var destUri = new Uri(newFileName);
                if (IsSameAuthority(_fileUri, destUri))
                {
                    if (!_sftpClient.Active)
                        _sftpClient.Open();

                    if (cancelToken != null)
                        if (cancelToken.Value.IsCancellationRequested)
                            return null;

                    if (string.IsNullOrWhiteSpace(_filePath))
                        throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                    // Goes through the public Exists method, so a missing source is reported as
                    // not found before the rename is tried.
                    if (!this.Exists(cancelToken))
                        throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));

					string remoteDest = Uri.UnescapeDataString(destUri.AbsolutePath);
                    if (string.IsNullOrWhiteSpace(remoteDest))
                        throw new RepositoryException(Resources.Msg_Repository_DestinationNull);

                    // Parent folders are compared ignoring case. For example /data/a.txt to
                    // /data/b.txt passes, and /data/a.txt to /other/b.txt throws.
                    string remoteDest1 = Path.GetDirectory(Uri.UnescapeDataString(_filePath));
                    string remoteDest2 = Path.GetDirectory(Uri.UnescapeDataString(remoteDest));
                    if (string.Compare(remoteDest1, remoteDest2, true) != 0)
                        throw new RepositoryException(Resources.Msg_FileSystem_CannotRenameDifferentFolders, this.FullName, newFileName);

                    _sftpClient.RenameFile(_filePath, remoteDest);
                    // Renaming on the server does not update this object by itself, so the name
                    // and URI are reset here and the cached attributes dropped.
                    SetFileName(newFileName);
                    _info = null;

                    return this.FullName;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    // Here a missing-file error reports the requested new name, not the current
                    // path.
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, newFileName));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        private RepositoryFile CopyToThreadTask(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            try
            {
                var destUri = new Uri(destination);
                if (IsSameAuthority(_fileUri, destUri))
                {
                    if (!_sftpClient.Active)
                        _sftpClient.Open();
                    
                    if (cancelToken != null)
                        if (cancelToken.Value.IsCancellationRequested)
                            return null;

                    if (string.IsNullOrWhiteSpace(_filePath))
                        throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                    string remoteDest = Uri.UnescapeDataString(destUri.AbsolutePath);
                    if (string.IsNullOrWhiteSpace(remoteDest))
                        throw new RepositoryException(Resources.Msg_Repository_DestinationNull);

                    // A fresh repository file is built from the destination just to check whether
                    // it already exists, and only when overwrite is false.
                    if (!overwrite && RepositoryFile.FromPath(destination, this.Settings).Exists(cancelToken))
                        throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);

                    // Goes through the public ReadAllBytes, so a null result from cancellation or
                    // an empty path would reach data.Length below.
                    var data = ReadAllBytes(cancelToken);
                    // open the destination file
                    int openMode = 154;
                    using (var stream = _sftpClient.OpenStream(remoteDest, openMode))
                    {
                        if (stream.CanWrite)
                            stream.Write(data, 0, data.Length);
                    }
                    // Returns a new object for the destination; this instance still points to the
                    // source.
                    return RepositoryFile.FromPath(destination, this.Settings);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Moves by deleting any existing target and then renaming, and the target may be in
        /// another folder on the same server.
        /// </summary>
        private void MoveToThreadTask(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            try
            {
                // the file doesn't exist so we can't move it
                if (!this.Exists(cancelToken))
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, _filePath);

                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return;

                var destUri = new Uri(destination);
                if (IsSameAuthority(_fileUri, destUri))
                {
                    // WinSCP quotes the path so we need the original
                    var remoteDest = Uri.UnescapeDataString(destUri.AbsolutePath);
                    if (!_sftpClient.Active)
                        _sftpClient.Open();

                    if (cancelToken != null)
                        if (cancelToken.Value.IsCancellationRequested)
                            return;
                    // Probes the target by requesting its attributes. A missing-file error means
                    // it is absent, and any other client error is rethrown to the outer catch,
                    // which wraps it.
                    bool fileExists = false;
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(remoteDest))
                        {
                            var attribs = new SBSftpCommon.TElSftpFileAttributes();
                            attribs.IncludedAttributes = 1;
                            _sftpClient.RequestAttributes(remoteDest, true, attribs);
                            fileExists = true;
                        }
                    }
                    catch (SBSftpCommon.EElSFTPError e)
                    {
                        if (e.ErrorCode == SftpErrorNoSuchFile)
                            fileExists = false;
                        else
                            throw;
                    }
                    if (cancelToken != null)
                        if (cancelToken.Value.IsCancellationRequested)
                            return;
                    // destination already exists so remove it so we can rename, as the SFTP client does not support overwrite, duh
                    if (fileExists)
                    {
                        // The existing target is removed only when overwrite is true; otherwise
                        // the move stops before the source is touched.
                        if (overwrite)
                        {
                            _sftpClient.RemoveFile(remoteDest);
                        }
                        else
                        {
                            throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
                        }
                    }
                    _sftpClient.RenameFile(_filePath, remoteDest);
                    // Like a rename, this object now points to the destination and must reload its
                    // attributes.
                    SetFileName(destination);
                    _info = null;
                }
                else
                {
                    // Moving to a different server or scheme is rejected here with
                    // NotSupportedException, while copy and rename use NotImplementedException for
                    // the same case.
                    throw new NotSupportedException();
                }
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Cancellation before the remove returns quietly; a file that is already gone is reported
        /// as not found, not ignored.
        /// </summary>
        private void DeleteThreadTask(CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (cancelToken != null)
                    if (cancelToken.Value.IsCancellationRequested)
                        return;

                if (string.IsNullOrWhiteSpace(_filePath))
                    throw new RepositoryException(string.Format(Resources.Msg_FilePath_Invalid, _filePath));

                _sftpClient.RemoveFile(_filePath);
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _filePath));
                }
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Unlike the other tasks, cancellation here throws OperationCanceledException instead of
        /// returning a default value.
        /// </summary>
        private bool ExistsThreadTask(CancellationToken? cancelToken)
        {
            try
            {
                if (!_sftpClient.Active)
                    _sftpClient.Open();

                if (cancelToken != null)
                    cancelToken.Value.ThrowIfCancellationRequested();

                if (!string.IsNullOrWhiteSpace(_filePath))
                {
                    var attribs = new SBSftpCommon.TElSftpFileAttributes();
                    attribs.IncludedAttributes = 1;
                    _sftpClient.RequestAttributes(_filePath, true, attribs);

                    // True only for a regular file: a directory or other entry at this path gives
                    // false, and a missing path gives false through the catch below.
                    return (attribs.FileType == SBSftpCommon.TSBSftpFileType.ftFile);
                }
                return false;
            }
            catch (SBSftpCommon.EElSFTPError e)
            {
                if (e.ErrorCode == SftpErrorNoSuchFile)
                {
                    return false;
                }
                throw new RepositoryException(e.Message, e);
            }
        }
    }
}
