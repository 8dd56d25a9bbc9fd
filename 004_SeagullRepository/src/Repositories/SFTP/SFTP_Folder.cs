/*
 * Represents one remote SFTP directory. Each public operation lazily opens a shared
 * TElSimpleSFTPClient and maps SFTP error code 2 to a not-found exception, wrapping every other
 * SFTP error in RepositoryException. Listing, moving, permission queries and the cancellable
 * Exists and Refresh run through AsyncTaskHelper, so a CancellationToken can end the caller's wait
 * early. The constructor parses the URI into a decoded server path (_folderPath), a display Name
 * and a normalised FullName. The client itself is created and configured only in SetupClient,
 * which is reached through OnSettingsChange. Child folders and files are built with this folder's
 * Settings object.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SBSimpleSftp;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Interfaces;
using Seagull.Repository.Properties;
using Path = System.IO.Path;
using SBSSHKeyStorage;
using SBSSHCommon;
using System.Drawing;

namespace Seagull.Repository.Repositories.SFTP
{
    internal class SFTP_Folder : RepositoryFolder
    {
        /// <summary>
        /// SFTP status code for a missing path. Every catch block turns it into a not-found
        /// exception or a false result.
        /// </summary>
        private const int SftpErrorNoSuchFile = 2;
        /// <summary>
        /// Bit flags for TElSftpFileAttributes.IncludedAttributes. Exists and MoveTo request only
        /// the size bit, and GetSftpPermissions requests only the permissions bit.
        /// </summary>
        private const int SftpAttributeSize = 1;
        private const int SftpAttributePermissions = 32;
        /// <summary>
        /// Bits for TElSimpleSFTPClient.AuthenticationTypes. SetupClient combines them, for example
        /// 4 | 16 = 20, or 22 once a key loads.
        /// </summary>
        private const int AuthTypePublicKey = 2;
        private const int AuthTypePassword = 4;
        private const int AuthTypeKeyboard = 16;

        /// <summary>
        /// Every operation dereferences this client. The only place that assigns it is SetupClient.
        /// </summary>
        private TElSimpleSFTPClient _sftpClient;
        private Uri _folderUri;
        private string _folderPath = string.Empty; //Backing field for Folder Path
        
        /// <summary>
        /// Cached folder info. Refresh fills it, and MoveTo and Delete clear it so that the next
        /// DirectoryInfo read fetches it again.
        /// </summary>
        private SFTP_FolderInfo _info;

        public SFTP_Folder(string path, RepositorySettings settings)
            : base(path, settings)
        {
            // The library licence is applied before any SecureBlackbox object is used in this
            // instance.
            SFTPUtilities.ApplySecureBlackBoxLicense();
            _folderUri = new Uri(path);
            if (settings == null)
            {
                // Without explicit settings, connection and credentials come only from the URI.
                Settings = RepositorySettings.FromUri(_folderUri);
            }
            else
            {
                // The caller's settings object is merged with values from this URI and then kept.
                // Because child folders receive this same instance, each child constructor merges
                // its own URI into the shared object.
                settings.MergeUriSettings(_folderUri);
                Settings = settings;
            }            
            // Sets _folderUri, _folderPath, FullName and Name. This must follow the Settings
            // assignment because NormalizePath reads Settings.Connection.
            SetFolderName(path);
        }

        #region Public Methods

        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFolderCollection>(() =>
                {
                    try
                    {
                        if (!_sftpClient.Active)
                        {
                            _sftpClient.Open();
                        }

                        ArrayList arrSubDirectories = new ArrayList();
                        // The trailing flags differ from those in the GetFiles calls. The result
                        // contains TElSftpFileInfo entries, which the loop below casts.
                        _sftpClient.ListDirectory(_folderPath, arrSubDirectories, "*", false, false, true);                        
                        RepositoryFolderCollection directories = new RepositoryFolderCollection();

                        foreach (SBSftpCommon.TElSftpFileInfo dirInfo in arrSubDirectories)
                        {
                            // Skips the "." and ".." entries so that a folder never lists itself
                            // or its parent as a child.
                            if (!dirInfo.Name.Equals(".") && !dirInfo.Name.Equals(".."))
                            {
                                String sftpFolderPath;
                                if ((_folderPath.Equals("/")))
                                {
                                    sftpFolderPath = string.Format("sftp://{0}//{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                                }
                                else if(_folderPath.Equals("."))
                                {
                                    sftpFolderPath = string.Format("sftp://{0}/{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                                }
                                else
                                {
                                    sftpFolderPath = string.Format("sftp://{0}/{1}/{2}", _folderUri.Authority, _folderUri.AbsolutePath, Uri.EscapeDataString(dirInfo.Name));
                                }
                                SFTP_Folder folder = new SFTP_Folder(sftpFolderPath, Settings);
                                directories.Add(folder);
                            }
                        }
                        return directories;
                    }
                    catch (SBSftpCommon.EElSFTPError error)
                    {
                        if (error.ErrorCode == SftpErrorNoSuchFile)
                        {
                            // A missing listed directory surfaces as
                            // RepositoryFolderNotFoundException. Any other SFTP failure keeps the
                            // original error as InnerException.
                            throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                        }
                        throw new RepositoryException(error.Message, error);
                    }
                }
                , cancelToken);
        }

        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // "*" selects every entry, so this returns the whole file listing.
            return GetFiles("*", cancelToken);
        }

        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(() =>
            {
                try
                {
                    if (!_sftpClient.Active)
                    {
                        _sftpClient.Open();
                    }

                    ArrayList arrSubFiles = new ArrayList();
                    // Lists with "*" and filters on the client side with filter.IsMatch. Each
                    // SFTP_File is constructed before its match is tested.
                    _sftpClient.ListDirectory(_folderPath, arrSubFiles, "*", false, true, false);
                    RepositoryFileCollection fileCollection = new RepositoryFileCollection();

                    foreach (SBSftpCommon.TElSftpFileInfo dirInfo in arrSubFiles)
                    {
                        String sftpFilePath;
                        // Builds the file URI with the same three rules as GetFolders, depending
                        // on whether the folder is "/", "." or a deeper path.
                        if ((_folderPath.Equals("/")))
                        {
                            sftpFilePath = string.Format("sftp://{0}//{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                        }
                        else if (_folderPath.Equals("."))
                        {
                            sftpFilePath = string.Format("sftp://{0}/{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                        }
                        else
                        {
                            sftpFilePath = string.Format("sftp://{0}/{1}/{2}", _folderUri.Authority, _folderUri.AbsolutePath, Uri.EscapeDataString(dirInfo.Name));
                        }

                        SFTP_File sFile = new SFTP_File(sftpFilePath, Settings);
                        if (filter.IsMatch(sFile))
                        {
                            fileCollection.Add(sFile);
                        }

                    }

                    return fileCollection;
                }
                catch (SBSftpCommon.EElSFTPError error)
                {
                    if (error.ErrorCode == SftpErrorNoSuchFile)
                    {
                        throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                    }
                    throw new RepositoryException(error.Message, error);
                }
            }
                , cancelToken);
        }
        
        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(() =>
            {
                try
                {
                    if (!_sftpClient.Active)
                    {
                        _sftpClient.Open();
                    }

                    ArrayList arrSubFiles = new ArrayList();
                    // Here the pattern is passed to the server listing itself, so no client-side
                    // filter applies.
                    _sftpClient.ListDirectory(_folderPath, arrSubFiles, searchPattern, false, true, false);
                    RepositoryFileCollection fileCollection = new RepositoryFileCollection();

                    foreach (SBSftpCommon.TElSftpFileInfo dirInfo in arrSubFiles)
                    {
                        String sftpFilePath;
                        if ((_folderPath.Equals("/")))
                        {
                            sftpFilePath = string.Format("sftp://{0}//{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                        }
                        else if (_folderPath.Equals("."))
                        {
                            sftpFilePath = string.Format("sftp://{0}/{1}", _folderUri.Authority, Uri.EscapeDataString(dirInfo.Name));
                        }
                        else
                        {
                            sftpFilePath = string.Format("sftp://{0}/{1}/{2}", _folderUri.Authority, _folderUri.AbsolutePath, Uri.EscapeDataString(dirInfo.Name));
                        }

                        SFTP_File sFile = new SFTP_File(sftpFilePath, Settings);
                        fileCollection.Add(sFile);

                    }

                    return fileCollection;
                }
                catch (SBSftpCommon.EElSFTPError error)
                {
                    if (error.ErrorCode == SftpErrorNoSuchFile)
                    {
                        throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                    }
                    throw new RepositoryException(error.Message, error);
                }
            }
                , cancelToken);
        }

        /// <summary>
        /// Loaded lazily. The first read calls the private Refresh. If the attribute request
        /// returned no attributes, _info stays null and null is returned.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_info == null)
                {
                    Refresh();
                }
                return _info;
            }
            internal set
            {
                // Folder info is produced only by Refresh, so outside assignment is refused.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Runs synchronously, without a cancellation token. It creates each missing ancestor in
        /// turn.
        /// </summary>
        public override void Create()
        {
            try
            {
                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }

                string currentPath = string.Empty;
                // Leading slashes are stripped and each segment is re-prefixed with "/". For
                // "/a/b/c" the loop checks and creates "/a", then "/a/b", then "/a/b/c".
                string noLeadingSlashes = _folderPath.TrimStart(new char[] { '/' });
                string[] folders = noLeadingSlashes.Split('/');                
                foreach (string folder in folders)
                {
                    currentPath = string.Format("{0}/{1}", currentPath, folder);
                    // The private Exists returns false for a missing path and also for a path that
                    // exists but is not a directory. In both cases MakeDirectory is attempted.
                    if (!Exists(currentPath, null))
                    {
                        _sftpClient.MakeDirectory(currentPath, new SBSftpCommon.TElSftpFileAttributes());
                    }
                }

            }
            catch (SBSftpCommon.EElSFTPError error)
            {
                if (error.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                }
                throw new RepositoryException(string.Format(Resources.Msg_Repository_ErrorCreatingFolder), error);
            }

        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
           {
               try
               {
                   
                   // Exists() goes through its own RunFuncAsync call inside this one, before any
                   // URI work.
                   if (!Exists())
                   {
                       throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, _folderPath);
                   }
                   
                   Uri destUri = new Uri(destination);
                   // A move within one server is a remote rename. A destination with a different
                   // scheme or authority is refused with NotSupportedException below.
                   if (IsSameAuthority(_folderUri, destUri))
                   {                       
                       string destPath = Uri.UnescapeDataString(destUri.AbsolutePath); //Gets the absolute path but cuts off the domain/authority

                       if (!_sftpClient.Active)
                       {
                           _sftpClient.Open();
                       }

                       // Any attribute reply means something already occupies destPath. Error 2
                       // means it is free, and every other SFTP error is rethrown to the outer
                       // handler.
                       bool exists = false;
                       try
                       {
                           if (!string.IsNullOrWhiteSpace(destPath))
                           {
                               SBSftpCommon.TElSftpFileAttributes attrs = new SBSftpCommon.TElSftpFileAttributes();
                               attrs.IncludedAttributes = SftpAttributeSize;                               
                               _sftpClient.RequestAttributes(destPath, true, attrs);
                               exists = true;
                           }
                       }
                       catch (SBSftpCommon.EElSFTPError error2)
                       {
                           if (error2.ErrorCode == SftpErrorNoSuchFile)
                           {
                               exists = false;
                           }
                           else
                           {
                               throw;
                           }
                       }
                       
                       if (exists)
                       {
                           if (overwrite)
                           {
                               // With overwrite set, the existing destination is removed
                               // recursively before the rename.
                               _sftpClient.RemoveDirectory(destPath, true);
                           }
                           else
                           {
                               throw new RepositoryFolderAlreadyExistsException(string.Format(Resources.Msg_Repository_FolderExists, destination));
                           }

                       }

                       // After the rename, the URI, path, FullName and Name are reset from the
                       // destination. _info is cleared so the next read reflects the new location.
                       _sftpClient.RenameFile(_folderPath, destPath);                       
                       SetFolderName(destination);
                       _info = null;
                   }
                   else
                   {
                       throw new NotSupportedException();
                   }
               }
               catch (SBSftpCommon.EElSFTPError error)
               {
                   if (error.ErrorCode == SftpErrorNoSuchFile)
                   {
                       throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                   }
                   throw new RepositoryException(error.Message, error);
               }
           }
            , cancelToken);
        }
        
        /// <summary>
        /// Runs synchronously. The recursive flag is passed straight to RemoveDirectory. A missing
        /// folder is reported through error code 2.
        /// </summary>
        public override void Delete(bool recursive)
        {
            try
            {
                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }

            _sftpClient.RemoveDirectory(_folderPath,recursive);
            _info = null;
            }
            catch (SBSftpCommon.EElSFTPError error)
            {
                if (error.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                }
                throw new RepositoryException(error.Message, error);
            }
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Existence is checked first so that a missing folder gives a folder-not-found error.
            // The attribute query then runs in a second cancellable call.
            if (!Exists(cancelToken))
            {
                throw new RepositoryFolderNotFoundException(
                    Resources.Msg_Repository_FolderNotFound, FullName);
            }
            return AsyncTaskHelper.RunFuncAsync<RepositoryItemPermissions>(() =>
            {
                return GetSftpPermissions();
            }
                , cancelToken);
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<bool>(() =>
            {
                // The token is passed on so that the inner Exists can also throw before it
                // connects and again after it connects.
                return Exists(_folderPath, cancelToken);
            }
                , cancelToken);
        }

        /// <summary>
        /// Closes the connection only if a client exists and is active. Any later operation reopens
        /// it on demand.
        /// </summary>
        public override void CleanUp()
        {
            if (_sftpClient != null && _sftpClient.Active)
            {
                _sftpClient.Close(false);        
            }            
        }

        public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor)
        {
            throw new NotSupportedException();
        }

        #endregion


        /// <summary>
        /// Returns true only when the server reports a directory at path. It returns false for a
        /// blank path, a missing path or a non-directory entry. Other SFTP errors become
        /// RepositoryException.
        /// </summary>
        private bool Exists(string path, CancellationToken? cancelToken)
        {
            try
            {
                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }

                if (cancelToken.HasValue)
                {
                    cancelToken.Value.ThrowIfCancellationRequested();
                }

                if (!string.IsNullOrWhiteSpace(path))
                {
                    SBSftpCommon.TElSftpFileAttributes attrs = new SBSftpCommon.TElSftpFileAttributes();
                    attrs.IncludedAttributes = SftpAttributeSize;
                     _sftpClient.RequestAttributes(path, true, attrs); //recursive = true
                     return attrs.Directory;
                }
                return false;
            }
            catch (SBSftpCommon.EElSFTPError error)
            {
                if (error.ErrorCode == SftpErrorNoSuchFile)
                {
                    return false;
                }
                throw new RepositoryException(error.Message, error);
            }        
        }

        /// <summary>
        /// Runs the private Refresh under AsyncTaskHelper so the wait can be cancelled. Refresh
        /// itself does not observe the token.
        /// </summary>
        public override void Refresh(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
                {
                    Refresh();
                    return;
                }
                , cancelToken);
        }

        /// <summary>
        /// Populates the RepositoryFileInfo and updates the lastRefresh date
        /// </summary>
        private void Refresh()
        {
            
            // A blank path cannot be queried, so this fails before any connection is opened.
            if (string.IsNullOrWhiteSpace(_folderPath))
            {
                throw new RepositoryException("Folder name is undefined.");
            }
            try
            {
                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }

                if (!string.IsNullOrWhiteSpace(_folderPath))
                {
                    SBSftpCommon.TElSftpFileAttributes attrs = new SBSftpCommon.TElSftpFileAttributes();
                    attrs.IncludedAttributes = 449;
                    _sftpClient.RequestAttributes(_folderPath, true, attrs); //recursive = true
                    // _info is replaced only when the reply carried attributes. Otherwise the
                    // previous value, possibly null, is kept.
                    if (attrs.IncludedAttributes > 0)
                    {
                        _info = (new SFTP_FolderInfo(FullName, attrs, this));
                    }                    
                }
            }
            catch (SBSftpCommon.EElSFTPError error)
            {
                if (error.ErrorCode == SftpErrorNoSuchFile)
                {
                    throw new RepositoryFolderNotFoundException(string.Format(Resources.Msg_Repository_DirectoryNotFound, _folderPath));
                }
                throw new RepositoryException(error.Message, error);
            }
            
        }

        #region Setup Methods

        /// <summary>
        /// Rebuilds the client configuration before the base handling runs. The shown code creates
        /// the client only along this path.
        /// </summary>
        internal override void OnSettingsChange()
        {
            SetupClient();
            base.OnSettingsChange();
        }

        private void SetupClient()
        {
            // The client and its key storage are created once. Later settings changes reconfigure
            // the same client, and keys loaded earlier stay in its storage.
            if (_sftpClient == null)
            {
                _sftpClient = new TElSimpleSFTPClient();
                _sftpClient.KeyStorage = new TElSSHMemoryKeyStorage();
                _sftpClient.OnKeyValidate += _sftpClient_OnKeyValidate;
                _sftpClient.ThreadSafe = true;
            }

            _sftpClient.Address = Settings.Connection.Server;
            // -1 means no port was set, so the client keeps its own default port.
            if (Settings.Connection.Port != -1)
            {
                _sftpClient.Port = Settings.Connection.Port;
            }

            //Allows password and keyboard-interactive authentication by default.
            _sftpClient.AuthenticationTypes = AuthTypePassword | AuthTypeKeyboard;

            //       First, we try public key authentication.
            if (!string.IsNullOrWhiteSpace(Settings.Authorization.PublicKeyFile))
            {
                TElSSHKey elSshKey = new TElSSHKey();
                // A return code of 0 means the key loaded. The settings password is used as the
                // key's passphrase.
                int result = elSshKey.LoadPrivateKey(Settings.Authorization.PublicKeyFile,
                    Settings.Authorization.Password.Value);

                //       Load the key. Provide a password if the key file is password-protected.
                if (result == 0)
                {
                    _sftpClient.KeyStorage.Add(elSshKey);
                    _sftpClient.Username = Settings.Authorization.UserName;
                    _sftpClient.AuthenticationTypes = _sftpClient.AuthenticationTypes | AuthTypePublicKey;

                   //       Add the key to known private key collection. The client will perform a public
                   //       key authentication if the server requests one. 
                }
                else
                {
                    // When the key fails to load, the public-key bit is cleared and the failure
                    // code is reported in the exception. The mask stays 20.
                    _sftpClient.AuthenticationTypes = _sftpClient.AuthenticationTypes & ~AuthTypePublicKey;
                    throw new RepositoryException(String.Format(Resources.Msg_SFTP_ErrorLoadingPublicKey, Settings.Authorization.PublicKeyFile, result.ToString()));
                }
            }
            //       If the key isn't provided, we're falling back to the password authentication.
            else if (!string.IsNullOrWhiteSpace(Settings.Authorization.UserName))
            {
                // Password login: the mask stays 20 (password | keyboard-interactive), and the
                // username and password come from the settings.
                _sftpClient.AuthenticationTypes = _sftpClient.AuthenticationTypes & ~AuthTypePublicKey;
                _sftpClient.Password = Settings.Authorization.Password.Value;
                _sftpClient.Username = Settings.Authorization.UserName;
            }
            else
            {
                // With neither a key file nor a user name there is no way to log in, so
                // configuration stops here.
                throw new RepositoryException(String.Format(Resources.Msg_SFTP_CouldNotConnect, Settings.Connection.Server, Resources.Msg_SFTP_EmptyUserNameOrPublicKey));
            }
        }

        private void _sftpClient_OnKeyValidate(object Sender, TElSSHKey ServerKey, ref bool Validate)
        {
            Validate = true;
        }
        #endregion


        /// <summary>
        /// Writes the given attributes to this folder's path. Unlike the other members, even error
        /// 2 is wrapped as a plain RepositoryException.
        /// </summary>
        internal void SetAttribute(SBSftpCommon.TElSftpFileAttributes attributes)
        {
            try
            {
                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }

                if (!string.IsNullOrWhiteSpace(_folderPath))
                {
                   _sftpClient.SetAttributes(_folderPath, attributes);
                }
            }
            catch (SBSftpCommon.EElSFTPError error)
            {
                throw new RepositoryException(error.Message, error);
            }
        }


        /// <summary>
        /// Compares two URI's to make sure that authority, username, password, and port are all the same. The paths may differ.
        /// </summary>
        private bool IsSameAuthority(string path1, string path2)
        {
            Uri uri1 = new Uri(path1);
            Uri uri2 = new Uri(path2);
            return IsSameAuthority(uri1, uri2);

        }

        /// <summary>
        /// Compares two URI's to make sure that authority, username, password, and port are all the same. The paths may differ.
        /// </summary>
        private bool IsSameAuthority(Uri uri1, Uri uri2)
        {
            return ((uri1.Scheme == uri2.Scheme) &&
                    (String.Compare(uri1.Authority, uri2.Authority, true) == 0) //Case-insensitive comparrison
                );
        }


        private void SetFolderName(string fullFolderPath)
        {
            // The URI is kept escaped, while _folderPath is unescaped because the client takes the
            // literal server path.
            _folderUri = new Uri(fullFolderPath);
            _folderPath = Uri.UnescapeDataString(_folderUri.AbsolutePath);
            FullName = SFTPUtilities.NormalizePath(fullFolderPath, Settings.Connection);
            // The root "/" and the "." path have no last segment, so they become the Name as they
            // are. Otherwise a trailing slash is trimmed first, so "/data/in/" gives "in".
            if (!_folderPath.Equals(".") && !_folderPath.Equals("/"))
            {
                Name = Path.GetFileName(_folderPath.TrimEnd('/'));
            }
            else
            {
                Name = _folderPath;
            }
        }

        private RepositoryItemPermissions GetSftpPermissions()
        {
            // Starts with None and adds only the owner read and write bits. A folder the owner can
            // only read yields Read.
            RepositoryItemPermissions permission = RepositoryItemPermissions.None;
            try
            {
                if (!_sftpClient.Active)
                {
                    _sftpClient.Open();
                }
                SBSftpCommon.TElSftpFileAttributes attrs = new SBSftpCommon.TElSftpFileAttributes();
                attrs.IncludedAttributes = SftpAttributePermissions;
                _sftpClient.RequestAttributes(_folderPath, true, attrs); //recursive = true

                if (attrs.UserRead)
                {
                    permission |= RepositoryItemPermissions.Read;
                }

                if (attrs.UserWrite)
                {
                    permission |= RepositoryItemPermissions.Write;
                }
            }
            catch (SBSftpCommon.EElSFTPError x)
            {
                if (x.ErrorCode == SftpErrorNoSuchFile)
                {
                    // A missing path here is reported as RepositoryFileNotFoundException, not as
                    // the folder-not-found type that GetPermissions uses.
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_FileSystem_FileNotFound, _folderPath));
                }
                throw new RepositoryException(x.Message, x);
            }
            return permission;
        }
    }
}
