using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Security.Principal;
using Seagull.Librarian.Core;
using Seagull.Framework.Utility;
using FileSystemRepository = Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;
using Seagull.Security;
using System.Collections.Generic;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// RepositoryFile over a Librarian vault entry. Content is never read from the vault directly.
    /// It is fetched into a temp file, read through FileSystem_File, and the temp file is deleted.
    /// </summary>
    internal class Librarian_File : RepositoryFile
    {
        #region Private members

        /// <summary>
        /// Together with the size of _preview, this colour is the cache key for the preview.
        /// </summary>
        private Color _lastPreviewColor = _defaultBackgroundColor;
        private VaultItem _item;
        private Image _preview;
        private Librarian_FileInfo _fileInfo;

        /// <summary>
        /// With no settings, only published entries are visible.
        /// </summary>
        private bool AllowUnpublishedFiles
        {
            get
            {
                return Settings != null &&
                    Settings.Librarian != null &&
                    Settings.Librarian.AllowUnpublishedFiles;
            }
        }

        private bool AllowRevisionRead
        {
            get
            {
                // Defaults to false, so reads are not pinned to a revision.
                if (Settings != null && Settings.Librarian != null)
                    return Settings.Librarian.AllowRevisionRead;
                return false;
            }
        }

        /// <summary>
        /// Defaults to true, so with no settings Delete is always followed by Purge.
        /// </summary>
        private bool AutoPurgeAfterDelete
        {
            get
            {
                if (Settings != null && Settings.Librarian != null)
                    return Settings.Librarian.AutoPurgeAfterDelete;
                return true;
            }
        }

        /// <summary>
        /// Writes a byte array to the underlying file.
        /// </summary>
        /// <param name="data">The bytes to write to the file.</param>
        public override void WriteAllBytes(byte[] data, CancellationToken? token)
        {
            using (var ctx = new ScopedSecurityContext())
            {
                // Determine whether the file exists
                var add = !Vault.Exists(FullName, null);
                // New entries, and existing ones when revision increment is allowed, are saved
                // with Put. Otherwise the known revision is overwritten in place through Update
                // with the form "path?revision". If neither branch applies, the call returns
                // without writing.
                if (add ||
                    (Settings != null && Settings.Librarian != null && Settings.Librarian.AllowRevisionNumberIncrement))
                {
                    // If adding a new entry, make check whether parent exists
                    // and has write permission
                    if (add && !Vault.HasPermissionsForParent(FullName, FileSystemPermission.Write))
                        throw new RepositoryException(
                            String.Format(Resources.Msg_Librarian_CannotWriteFile,
                                          FullName,
                                          WindowsIdentity.GetCurrent().Name));

                    // Saves the entry
                    Vault.Put(FullName, new VaultItem { FileData = data });
                }
                else if (FileInfo != null && FileInfo.Librarian != null)
                {
                    // Saves the entry
                    Vault.Update(FullName + "?" + FileInfo.Librarian.Revision, data);
                }
            }
        }

        /// <summary>
        /// Writes the specified string to a file using the specified <see cref="System.Text.Encoding"/>.
        /// </summary>
        /// <param name="data">The string to write to the file.</param>
        /// <param name="encoding">An <see cref="System.Text.Encoding"/> that represents the character encoding applied to the string.</param>
        public override void WriteAllText(string data, System.Text.Encoding encoding, CancellationToken? token)
        {
            // GetBytes emits no preamble, so no byte order mark is written. For example, UTF-8
            // turns "é" into exactly 2 bytes.
            var buffer = encoding.GetBytes(data);
            WriteAllBytes(buffer, token);
        }

        /// <summary>
        /// Appends bytes to the file. A vault entry is written whole, so the entry gets the old data followed by the new.
        /// </summary>
        public override void AppendBytes(byte[] data, CancellationToken? token)
        {
            // A vault entry is rewritten whole, so the old content is fetched and concatenated
            // with the new. A missing entry counts as empty. For example, 10 old bytes plus 4 new
            // gives a 14-byte buffer, with the new bytes at offsets 10 to 13.
            var old = (Exists(token) ? ReadAllBytes(token) : null) ?? new byte[0];
            var buffer = new byte[old.Length + data.Length];
            old.CopyTo(buffer, 0);
            data.CopyTo(buffer, old.Length);
            WriteAllBytes(buffer, token);
        }

        /// <summary>
        /// Appends the specified string to the file using the specified <see cref="System.Text.Encoding"/>.
        /// </summary>
        public override void AppendText(string data, System.Text.Encoding encoding, CancellationToken? token)
        {
            // Each call encodes only its own text without a preamble, so appending never puts a
            // byte order mark mid-file.
            AppendBytes(encoding.GetBytes(data), token);
        }

        #endregion

        #region Constructor

        /// <param name="vaultItem">A Librarian vault item.</param>
        public Librarian_File(VaultItem vaultItem, RepositorySettings options)
            : base(vaultItem.Name, options)
        {
            // A path is required because FullName and every vault call are keyed on it.
            if (vaultItem == null)
                throw new ArgumentNullException("Vault item is null");
            if (String.IsNullOrEmpty(vaultItem.Path))
                throw new ArgumentException("The path property of the provided vault item is empty or null");
            FullName = vaultItem.Path;
            _item = vaultItem;
            // Handing over the item here means the FileInfo getter will not trigger a vault fetch.
            FileInfo = new Librarian_FileInfo(_item);
        }

        /// <summary>
        /// Repository file constructor.
        /// </summary>
        public Librarian_File(string libFilePath, RepositorySettings options)
            : base(libFilePath, options)
        {
            // This constructor leaves _item null. The first member that needs it calls Refresh,
            // which throws RepositoryFileNotFoundException if the entry cannot be fetched.
            Name = Path.GetFileName(libFilePath);
        }

        #endregion

        #region RepositoryFile Members

        /// <summary>
        /// Gets a repository file specific item info object.
        /// </summary>
        /// <value>
        /// The info object.
        /// </value>
        public override RepositoryFileInfo FileInfo
        {
            get
            {
                // On first access this fetches from the vault, and it throws if the entry is not
                // found.
                if (_fileInfo == null)
                {
                    Refresh();
                }
                return _fileInfo;
            }
            internal set
            {
                if (value != null)
                {
                    // Info objects of any other type are ignored, so _fileInfo always stays
                    // Librarian-specific.
                    if (value is Librarian_FileInfo)
                        _fileInfo = value as Librarian_FileInfo;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance exists.
        /// </summary>
        /// <value>true if this instance exists; otherwise, false.</value>
        public override bool Exists(CancellationToken? cancelToken)
        {
            using (var ctx = new ScopedSecurityContext())
            {
                // Counts only entries that are not deleted, and only published ones unless
                // unpublished files are allowed.
                var check = new VaultItem();
                check.IsDeleted = false;
                if (!AllowUnpublishedFiles)
                    check.IsPublished = true;
                return Vault.Exists(FullName, check);
            }
        }

        /// <summary>
        /// Check if a filename is either exist or already reserved.
        /// Some repository provider may need this function to prevent name conflict.
        /// </summary>
        public override bool ExistsOrReserved(CancellationToken? cancelToken)
        {
            using (var ctx = new ScopedSecurityContext())
            {
                // An empty filter matches deleted and unpublished entries too, so a name held by
                // either still reports true.
                var check = new VaultItem();
                return Vault.Exists(FullName, check);
            }
        }

        /// <summary>
        /// Gets the name of the target of a file.
        /// </summary>
        /// <returns>
        /// The name of the file.
        /// </returns>
        public override string TargetName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets a preview image for the file.
        /// </summary>
        /// <param name="thumbnailSize">Size of the thumbnail.</param>
        /// <param name="backgroundColor">Color of the background.</param>
        /// <returns>an Image object</returns>
        /// <remarks>The preview is cached so that future calls with the same size
        /// and background color no longer have to fetch the file from the Librarian site.</remarks>
        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            // The cached preview is reused only when the colour matches and the stored image's
            // size equals the requested size.
            if (_preview == null || _lastPreviewColor != backgroundColor || _preview.Size != thumbnailSize)
            {
                // Make sure VaultItem is initialized
                if (_item == null)
                    Refresh(FullName);

                // Check whether VaultItem already has preview data
                if (_item.ContainsKey(VaultItem.Property.PreviewData) &&
                    _item.PreviewData != null)
                {
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(_item.PreviewData))
                        {
                            // A Bitmap built over a stream needs that stream alive, so the resized
                            // copy is taken before both are disposed.
                            using (Bitmap bitmap = new Bitmap(ms))
                            {
                                _preview = ImageUtility.ResizeImage(bitmap, thumbnailSize, true,
                                    new SolidBrush(backgroundColor), false);
                                _lastPreviewColor = backgroundColor;
                                return _preview;
                            }
                        }
                    }
                    catch { }
                }

                // Otherwise, we should fetch the file into a temp location, and
                // create preview from it
                string tempLocation = GetLocalTempFilePath();
                try
                {
                    using (var ctx = new ScopedSecurityContext())
                    {
                        VaultItem vItem = new VaultItem();
                        if (!AllowUnpublishedFiles)
                            vItem.IsPublished = true;
                        // The fetched copy goes to the shared temp directory. It is removed in the
                        // finally block whether or not building the preview succeeds.
                        Vault.Get(_item.Path, tempLocation, vItem);
                    }

                    FileSystemRepository.FileSystem_File fsFile = 
                        new FileSystemRepository.FileSystem_File(tempLocation, Settings);
                    _preview = fsFile.GetPreview(thumbnailSize, backgroundColor);
                    _lastPreviewColor = backgroundColor;
                    return _preview;
                }
                finally
                {
                    if (File.Exists(tempLocation))
                        File.Delete(tempLocation);
                }
            }
            return _preview;
        }

        /// <summary>
        /// Gets the comment associated with the job/file.
        /// </summary>
        public override string Comment
        {
            // Every read refreshes the item and downloads the whole file, because the comment is
            // read from the local copy. Refresh also clears the cached preview.
            get 
            {
                // Make sure VaultItem is up to date
                Refresh(FullName);
                // Otherwise, we should fetch the file into a temp location, and
                // check there since we've decided we don't want to cache the entire file
                string tempLocation = GetLocalTempFilePath();
                try
                {
                    using (var ctx = new ScopedSecurityContext())
                    {
                        VaultItem vItem = new VaultItem();
                        if (!AllowUnpublishedFiles)
                            vItem.IsPublished = true;
                        Vault.Get(_item.Path, tempLocation, vItem);
                    }

                    FileSystemRepository.FileSystem_File fsFile =
                        new FileSystemRepository.FileSystem_File(tempLocation, Settings);
                    return fsFile.Comment;
                }
                finally
                {
                    if (File.Exists(tempLocation))
                        File.Delete(tempLocation);
                }
            }
        }

        /// <summary>
        /// Gets the permissions for this instance.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(System.Threading.CancellationToken? cancelToken)
        {
            // Validate file exists
            if (!Exists(cancelToken))
                throw new RepositoryFileNotFoundException(
                    Resources.Msg_FileSystem_FileNotFound,
                    new object[] { FullName });

            List<SecurityManager.FileSecurityQuery> queryAllow =
                new List<SecurityManager.FileSecurityQuery>() { 
                        new SecurityManager.FileSecurityQuery {
                            path = FullName,
                            requested = (UInt32)SecurityManager.FileSystemRightMask.Read
                        }
                    };

            VaultSecurityNoOverride securityEngine = VaultSecurityNoOverride.Instance;
            // When this check passes, both Read and Write are reported. Otherwise each right is
            // derived separately from the returned allowed bits.
            if (securityEngine.HasPermissions(null, 0, 0, queryAllow, null, null, false))
            {
                return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
            }

            var allowRead =
                (UInt32.MinValue != (queryAllow[0].allowed & (UInt32)SecurityManager.FileSystemSimpleRightMask.ReadDenied)) ? true : false;

            var allowWrite =
                (UInt32.MinValue != (queryAllow[0].allowed & (UInt32)SecurityManager.FileSystemSimpleRightMask.WriteDenied)) ? true : false;

            return
                (allowWrite ? RepositoryItemPermissions.Write : 0) |
                (allowRead ? RepositoryItemPermissions.Read : 0);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hidden].
        /// </summary>
        /// <value>true if [hidden]; otherwise, false.</value>
        public override bool Hidden
        {
            get
            {
                // Vault entries are never reported hidden. The getter only confirms existence and
                // throws when the entry is missing.
                if (Exists())
                    return false;
                throw new RepositoryFileNotFoundException("Librarian source file {0} does not exist",
                                                        new object[] { FullName });
            }
            internal set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Refreshes the information about the file.
        /// </summary>
        public override void Refresh(CancellationToken? cancelToken)
        {
            // Reset marks base-class state as stale before the entry is fetched again.
            Reset = true;
            Refresh(FullName);
        }

        public override void CleanUp()
        {
            // The preview is the only disposable resource this class holds.
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }

        /// <summary>
        /// Reads the all bytes.
        /// </summary>
        /// <returns></returns>
        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            if (_item == null)
                Refresh(FullName);

            var TempFile = GetLocalTempFilePath();

            try
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    var tmp = new VaultItem();
                    if (!AllowUnpublishedFiles)
                        tmp.IsPublished = true;
                    // When enabled, the read is pinned to the revision captured at the last
                    // Refresh. Later revisions are not seen until the item is refreshed again.
                    if (AllowRevisionRead)
                        tmp.Revision = _item.Revision;
                    Vault.Get(_item.Path, TempFile, tmp);
                }

                FileSystemRepository.FileSystem_File fsFile =
                    new FileSystemRepository.FileSystem_File(TempFile, Settings);
                return fsFile.ReadAllBytes(cancelToken);
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this still runs cleanly if the
                // fetch failed before creating it.
                File.Delete(TempFile);
            }
        }

        /// <summary>
        /// Reads all text.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public override string ReadAllText(System.Text.Encoding encoding, CancellationToken? cancelToken, bool shareRead)
        {
            if (_item == null)
                Refresh(FullName);

            // Librarian item doesn't support reading very large item because it uses Strings to do the encoding
            // so we need to handle that as a special case for the methods that are using the ReadAllText method,
            // and write the file to a temp location and do it from there
            var TempFile = GetLocalTempFilePath();

            try
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    var tmp = new VaultItem();
                    if (!AllowUnpublishedFiles)
                        tmp.IsPublished = true;
                    if (AllowRevisionRead)
                        tmp.Revision = _item.Revision;
                    Vault.Get(_item.Path, TempFile, tmp);
                }

                FileSystemRepository.FileSystem_File fsFile =
                    new FileSystemRepository.FileSystem_File(TempFile, Settings);

                return fsFile.ReadAllText(encoding, cancelToken, shareRead);
            }
            finally
            {
                File.Delete(TempFile);
            }
        }

        /// <summary>
        /// Renames / moves the item within the same directory.
        /// </summary>
        /// <param name="newFileName">Destinating file name.</param>
        /// <param name="cancelToken">Async operation cancel token.</param>
        /// <param name="overwrite">True to overwrite destinating file.</param>
        /// <remarks>
        /// Librarian_File doesn't support moving (renaming) file to another
        /// directory.
        /// </remarks>
        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            // Validate current file exists
            if (!Exists())
                throw new RepositoryFileNotFoundException(
                    "Librarian source file {0} does not exist",
                    new object[] { FullName });

            // Determine whether container directory is same
            var FileDirectory = Path.GetDirectory(FullName);
            var NewFileDirectory = Path.GetDirectory(newFileName);

            // The directory comparison ignores case. A bare file name, with an empty directory
            // part, is placed in the current directory. Any other directory throws.
            if (string.Compare(FileDirectory, NewFileDirectory, true) == 0)
            {
                newFileName = NormalizePath(newFileName);
            }
            else
            {
                if (!string.IsNullOrEmpty(NewFileDirectory))
                    throw new RepositoryException(Resources.Msg_FileSystem_CannotRenameDifferentFolders,
                        new object[] { FullName, newFileName });

                newFileName = NormalizePath(Path.Combine(FileDirectory, newFileName));
            }

            // A '?' marks a path with options, as in the "path?revision" form used by Update. Such
            // paths are refused on either side.
            if (IsPathWithOption(FullName) || IsPathWithOption(newFileName))
                throw new RepositoryException(Resources.Msg_Librarian_CannotRenameInvalidPath,
                    new object[] { FullName, newFileName });

            // The comment is read before renaming and passed to Vault.Rename. Reading it downloads
            // the file and refreshes the item.
            var comment = Comment;

            // A name that matches ignoring case skips the vault rename, but the item is still
            // refreshed below.
            if (string.Compare(FullName, newFileName, true) != 0)
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    // If overwrite is requested, delete overwrited file
                    if (overwrite)
                    {
                        // Overwrite replaces only files. An existing directory at the target is
                        // left alone, and failures to delete or purge are ignored, so Vault.Rename
                        // decides the outcome.
                        if (Vault.Exists(newFileName, null))
                        {
                            // If target file is not directory, then purge it
                            if (!Vault.Get(newFileName, VaultItem.Property.IsDirectory).IsDirectory)
                            {
                                try
                                {
                                    Vault.Delete(newFileName);
                                    Vault.Purge(newFileName);
                                }
                                catch { }
                            }
                        }
                    }

                    Vault.Rename(FullName, newFileName, comment);
                }
            }

            // Refresh repoints Name and FullName at the renamed entry, so the returned value is
            // the vault's path for it.
            Refresh(newFileName);

            return FullName;
        }

        /// <summary>
        /// Copies the file to the destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            destination = NormalizePath(destination);

            if (IsPathWithOption(FullName) || IsPathWithOption(destination))
                throw new RepositoryException(Resources.Msg_Librarian_CannotCopyInvalidPath,
                    new object[] { FullName, destination });

            if (_item == null)
                Refresh();

            var putflags = overwrite ? PutFlags.Normal : PutFlags.DontOverwrite;

            try
            {
                VaultItem item = new VaultItem();
                // Only properties present on _item are copied. Refresh requests every property, so
                // after a Refresh all of them are available here.
                if (_item.ContainsKey(VaultItem.Property.FileData))
                    item.FileData = _item.FileData;
                if (_item.ContainsKey(VaultItem.Property.Comment))
                    item.Comment = _item.Comment;
                if (_item.ContainsKey(VaultItem.Property.State))
                    item.State = _item.State;
                if (_item.ContainsKey(VaultItem.Property.PreviewData))
                    item.PreviewData = _item.PreviewData;
                using (var ctx = new ScopedSecurityContext())
                {
                    Vault.Put(destination, item, putflags);
                }
                    
            }
            catch (VaultException ex)
            {
                // Vault failures are wrapped in RepositoryException, and all other exceptions pass
                // through unchanged.
                throw new RepositoryException(ex.Message, ex);
            }

            // The returned file is not loaded and fetches its entry on first use.
            return new Librarian_File(destination, Settings);
        }

        /// <summary>
        /// Moves the file to the destination.
        /// </summary>
        /// <param name="destination"></param>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            destination = NormalizePath(destination);

            if (IsPathWithOption(FullName) || IsPathWithOption(destination))
                throw new RepositoryException(Resources.Msg_Librarian_CannotMoveInvalidPath,
                    new object[] { FullName, destination });

            // This mirrors Rename without its directory rules. The Comment read below downloads
            // the file and refreshes the current path inside the security context.
            if (string.Compare(FullName, destination, true) != 0)
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    // If overwrite is requested, delete overwrited file
                    if (overwrite)
                    {
                        if (Vault.Exists(destination, null))
                        {
                            // If target file is not directory, then purge it
                            if (!Vault.Get(destination, VaultItem.Property.IsDirectory).IsDirectory)
                            {
                                try
                                {
                                    Vault.Delete(destination);
                                    Vault.Purge(destination);
                                }
                                catch { }
                            }
                        }
                    }
                    
                    Vault.Rename(FullName, destination, this.Comment);
                }
                Refresh(destination);
            }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public override void Delete(CancellationToken? cancelToken)
        {
            // Write permission is checked on the entry itself. WriteAllBytes checks the parent
            // instead when it creates a new entry.
            if (Exists(cancelToken))
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    if (!Vault.HasPermissions(FullName, FileSystemPermission.Write))
                        throw new RepositoryException(
                            Resources.Msg_Librarian_CannotDeleteFile_NoWritePermission,
                            new object[] { FullName, WindowsIdentity.GetCurrent().Name });

                    Vault.Delete(FullName);

                    if (AutoPurgeAfterDelete)
                        Vault.Purge(FullName);
                }
            }
            else 
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound,
                    new object[] { FullName });
        }

        /// <summary>
        /// Undeletes the file.
        /// </summary>
        public override void Undelete(CancellationToken? cancelToken)
        {
            try
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    VaultItem check = new VaultItem();
                    check.IsDeleted = true;
                    // Only entries marked deleted can be undeleted.
                    if (Vault.Exists(FullName, check))
                    {
                        if (!Vault.HasPermissions(FullName, FileSystemPermission.Write))
                            throw new RepositoryException(
                                Resources.Msg_Librarian_CannotUndeleteFile_NoWritePermission,
                                new object[] { FullName, WindowsIdentity.GetCurrent().Name });

                        Vault.Undelete(FullName);

                        // The check after Undelete applies the publish filter. An entry that was
                        // restored but is unpublished is reported as a failure unless unpublished
                        // files are allowed.
                        if (!Exists(cancelToken))
                            throw new RepositoryException(
                                Resources.Msg_Librarian_CannotUndeleteFile, new object[] { FullName });
                    }
                    else
                        throw new RepositoryException(
                            Resources.Msg_Librarian_CannotUndeleteFile_NotDeletedFile, new object[] { FullName });
                }
            }
            catch (Exception ex)
            {
                // These exception types propagate unchanged. Any other exception becomes a
                // RepositoryException that carries only the message.
                if (ex is RepositoryException ||
                    ex is VaultSecurityException ||
                    ex is OperationCanceledException)
                    throw;

                throw new RepositoryException(ex.Message);
            }
        }

        /// <summary>
        /// Locks the file.
        /// </summary>
        /// <returns>
        /// bool
        /// </returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public override bool Lock()
        {
            throw new NotSupportedException("Librarian_File doesn't support Lock().");
        }

        /// <summary>
        /// Unlocks the file.
        /// </summary>
        public override void Unlock()
        {
            throw new NotSupportedException("Librarian_File doesn't support Unlock().");
        }

        #endregion

        #region Private / Static Methods

        public static string NormalizePath(string filePath)
        {
            filePath = filePath.Replace('\\', '/');

            if (!IsNormalizedPath(filePath))
                return "lib://" + filePath.TrimStart(new char[] { '/' });
            else
                return "lib://" + filePath.Substring("lib://".Length);
        }

        /// <summary>
        /// Gets the local temporary file path for the item.
        /// </summary>
        /// <returns></returns>
        private string GetLocalTempFilePath()
        {
            if (this._item == null)
                throw new RepositoryException("Item is null");

            // The temp name is only the item's name, so reads, previews and comments for the same
            // item all use the same local file.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), this._item.Name);
        }

        private static bool IsNormalizedPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return true;
            return Path.HasLibPrefix(filePath);
        }

        private static bool IsPathWithOption(string filePath)
        {
            // Path specified with option should be in the format of
            // Path?path=value&path1=value1 etc.
            return filePath.IndexOf('?') >= 0 ? true : false;
        }

        /// <summary>
        /// Refreshes the specified filename.
        /// </summary>
        /// <param name="newFileName">Name of the file.</param>
        private void Refresh(string newFileName)
        {
            // The cached preview is dropped because the entry may have changed.
            Reset = true;
            _preview = null;

            try
            {
                using (var ctx = new ScopedSecurityContext())
                {
                    var item = new VaultItem();
                    if (!AllowUnpublishedFiles)
                        item.IsPublished = true;
                    // Every VaultItem property is requested so that the later ContainsKey checks
                    // in CopyTo and GetPreview find them. Any failure here is treated as not
                    // found.
                    this._item = Vault.Get(newFileName, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property)), item);
                }
            }
            catch
            {
                this._item = null;
            }

            if (this._item == null)
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound,
                                                        new object[] { newFileName });
            // Name and FullName are taken from the vault's answer, which may differ from the path
            // that was passed in.
            this.Name = this._item.Name;
            this.FullName = this._item.Path;

            // If FileInfo doesn't exist, create one. If it exists, just update it.
            if (this._fileInfo == null)
            {
                this._fileInfo = new Librarian_FileInfo(this._item);
            }
            else
            {
                // The existing FileInfo is updated in place, so callers holding a reference to it
                // see the refreshed data.
                this._fileInfo.UpdateVaultItem(this._item);
            }
        }

        #endregion

    }
}
