using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Seagull.Drawing.Imaging;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;


namespace Seagull.Repository.Repositories.FileSystem
{
    /// <summary>
    /// FileSystem file system file implementation. Do not call this class directly. Instead, use its base classes.
    /// </summary>
    internal class FileSystem_File : RepositoryFile
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">File name</param>
        /// <param name="settings">Repository settings</param>
        public FileSystem_File(string name, RepositorySettings settings)
            : base(name, settings)
        {
            // ChangeName sets FullName, Name and _realFileName. Every other member works on
            // _realFileName, so it has to be set here.
            ChangeName(name);
        }

        /// <summary>
        /// Gets the target name for the repository file
        /// </summary>
        public override string TargetName
        {
            get
            {
                return _realFileName;
            }
        }

        /// <summary>
        /// Implementation
        /// </summary>
        /// <param name="thumbnailSize"></param>
        /// <param name="backgroundColor"></param>
        /// <returns></returns>
        public override System.Drawing.Image GetPreview(System.Drawing.Size thumbnailSize, System.Drawing.Color backgroundColor)
        {
            // The preview is cached. It is rebuilt when there is none, after Refresh has set
            // Reset, or when the colour or size differs from the last successful call.
            if (_preview == null ||
                Reset ||
                _lastPreviewColor != backgroundColor ||
                _lastPreviewSize != thumbnailSize)
            {
                //we also need to reset preview if size or background color or being asked
                if (_preview != null)
                {
                    // Disposing here invalidates any image an earlier call returned, so callers
                    // must not keep it across calls that change size or colour.
                    _preview.Dispose();
                    _preview = null;
                }

                //
                //try to get btw preview
                //
                var fileExtension = System.IO.Path.GetExtension(_realFileName);
                if (fileExtension.Equals(".btw",
                                         StringComparison.CurrentCultureIgnoreCase) ||
                   fileExtension.Equals(".btbat",
                                        StringComparison.CurrentCultureIgnoreCase) ||
                   fileExtension.Equals(".BtXml",
                                        StringComparison.CurrentCultureIgnoreCase))
                {
                    Thumbnail.FileType type = Thumbnail.FileType.Binary; // btw
                    // Lower-casing matches the case-insensitive test above, so ".BTXML" reaches
                    // the Xml case and ".btw" keeps the Binary default.
                    switch (fileExtension.ToLower())
                    {
                        case ".btbat":
                            type = Thumbnail.FileType.Batch; //.btbat
                            break;
                        case ".btxml":
                            type = Thumbnail.FileType.Xml;   //.btxml
                            break;
                        default:
                            break;
                    }
                    //Get thumbnail using our new library
                    _preview = Thumbnail.Create(_realFileName,
                                                type,
                                                backgroundColor,
                                                thumbnailSize,
                                                new RepositoryThumbnailGenerator());

                    // A null result becomes an exception, so these file types never fall back to
                    // the bitmap or ThumbnailCreator paths.
                    if (_preview == null)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    //try to use linked image preview
                    try
                    {
                        // A file that is not a readable image throws here. The catch below
                        // swallows it so the ThumbnailCreator fallback runs.
                        using (var image = new System.Drawing.Bitmap(_realFileName))
                        {
                            //calculate the version to fit the thumbnail
                            var previewWidth = thumbnailSize.Width;
                            // Fits by width first and switches to fitting by height if the height
                            // would overflow. With integer division, 800x600 into 400x400 gives
                            // 400x300 at dx 0, dy 50, and 600x1200 gives 200x400 at dx 100, dy 0.
                            int previewHeight = (image.Height * thumbnailSize.Width) / image.Width;
                            if (previewHeight > thumbnailSize.Height)
                            {
                                previewWidth = (image.Width * thumbnailSize.Height) / image.Height;
                                previewHeight = thumbnailSize.Height;
                            }
                            //now create the resulting thumbnail
                            var preview = new System.Drawing.Bitmap(thumbnailSize.Width, thumbnailSize.Height);
                            using (var tatGraphics = System.Drawing.Graphics.FromImage(preview))
                            {
                                tatGraphics.FillRectangle(new System.Drawing.SolidBrush(backgroundColor),
                                    tatGraphics.ClipBounds);
                                var dx = (thumbnailSize.Width - previewWidth) / 2;
                                var dy = (thumbnailSize.Height - previewHeight) / 2;
                                //set thumbnail image
                                tatGraphics.DrawImage(image, new System.Drawing.Rectangle(dx, dy, previewWidth, previewHeight));
                            }
                            // Assigned only after drawing completes, so a failure while drawing
                            // leaves _preview null and the fallback runs.
                            _preview = preview;
                        }
                    }
                    catch
                    {
                        //ignore if the thumbnail is not created successfully
                        //the thumbnail creator below is tried instead
                    }


                    // Last resort for non-Bt files. A null thumbnail is reported as
                    // BtThumbnailException.
                    if (_preview == null)
                    {
                            var thumbnailGenerator = new global::Seagull.Librarian.Core.ThumbnailCreator {DesiredSize = thumbnailSize};
                            var thumbnail = thumbnailGenerator.GetThumbnail(_realFileName);
                            if (thumbnail != null)
                            {
                                _preview = thumbnail;
                            }
                            else
                            {
                                throw new Framework.Utility.BtThumbnailException();
                            }
                    }
                }

                //set last preview settings
                _lastPreviewColor = backgroundColor;
                // The cache keys and Reset are updated only on success, so after an exception the
                // next call tries again.
                _lastPreviewSize = thumbnailSize;
                Reset = false;
            }

            return _preview;
        }

        /// <summary>
        /// File comment
        /// </summary>
        public override string Comment
        {
            get
            {
                //cacheLocalFile comment
                if (_comment == null || Reset)
                {
                    // Refresh sets Reset and reruns Init, which throws
                    // RepositoryFileNotFoundException if the resolved path is missing.
                    Refresh(null);

                    //check if file exists
                    if (!File.Exists(_realFileName))
                    {
                        throw new RepositoryFileNotFoundException(String.Format(Resources.Msg_FileSystem_FileNotFound, FullName));
                    }

                    //limitation on path length http://msdn.microsoft.com/en-us/library/aa365247(VS.85).aspx
                    if (System.IO.Path.GetFullPath(_realFileName).Length > 260)
                    {
                        throw new PathTooLongException();
                    }

                    //get comment from thumbnail
                    if (System.IO.Path.GetExtension(_realFileName).Equals(".btw", StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            BtThumbnail thumbnail = new BtThumbnail(_realFileName);
                            _comment = thumbnail.Comment;
                        }
                        catch (BtThumbnailException)
                        {
                            // BtThumbnailException passes through unwrapped. Any other failure is
                            // wrapped in RepositoryException with the original as its inner
                            // exception.
                            throw;
                        }
                        catch (Exception e)
                        {
                            string msg = "Unable to retrieve label comment. There are several possible reasons: /n1) The label format file is not a BarTender label format file or is corrupt. /n2) Access to the label format file is denied.";
                            throw new RepositoryException(msg, e);
                        }
                    }
                    else
                    {
                        _comment = String.Empty;
                    }
                }

                return _comment;
            }
        }

        /// <summary>
        /// File properties
        /// </summary>
        public override RepositoryFileInfo FileInfo
        {
            get
            {
                // Built lazily on first access. Init throws if the file no longer exists.
                if (_fileInfo == null)
                {
                    Init(_realFileName);
                }

                return _fileInfo;
            }
            internal set
            {
                //save file properties
                if (value is FileSystem_FileInfo)
                {
                    _fileInfo = value as FileSystem_FileInfo;
                }
            }
        }

        /// <summary>
        /// Implementation
        /// </summary>
        public override bool Hidden
        {
            get
            {
                // Re-read only while Reset is set. Otherwise this returns the value last stored by
                // Init or by the setter.
                if (Reset)
                {
                    Init(_realFileName);
                }

                return _hidden;
            }
            internal set
            {
                _hidden = value;
            }
        }

        /// <summary>
        /// Returns the access rights item
        /// </summary>
        /// <param name="cancelToken">cancellation token for cancelling the operation</param>
        /// <returns></returns>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Cancellation is checked between the slow steps and returns None instead of throwing,
            // so a cancelled call looks the same as having no rights.
            RepositoryItemPermissions permissions = RepositoryItemPermissions.None;
            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }

            //Can't get security info of an unexisting file or Directory
            if (!System.IO.File.Exists(_realFileName))
            {
                // A missing file throws even though cancellation does not.
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, _realFileName);
            }

            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }

            Helpers.FileSecurityRights rightsUtil = new Helpers.FileSecurityRights(_realFileName);
            if (rightsUtil.CanRead())
            {
                permissions |= RepositoryItemPermissions.Read;
            }

            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return RepositoryItemPermissions.None;
            }

            if (rightsUtil.CanWrite())
            {
                permissions |= RepositoryItemPermissions.Write;
            }

            return permissions;
        }

        /// <summary>
        /// Checks if a file exists in the file system
        /// </summary>
        /// <param name="cancelToken">cancellation token for cancelling the operation</param>
        /// <returns>True if file exists</returns>
        public override bool Exists(CancellationToken? cancelToken)
        {
            // Checks _realFileName, which for a shortcut is its target, not the .lnk file itself.
            return File.Exists(_realFileName);
        }

        /// <summary>
        /// Reset the cached name, properties, and information
        /// </summary>
        /// <param name="cancelToken">cancellation token for cancelling the operation</param>
        public override void Refresh(CancellationToken? cancelToken)
        {
            // Setting Reset before Init makes Comment, Hidden and the preview reload on their next
            // access.
            Reset = true;
            Init(_realFileName);
        }

        /// <summary>
        /// Initialize information
        /// </summary>
        private void Init(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename can not be empty");
            }

            // Existence and attributes are read through the UNC form, so a mapped drive letter
            // resolves to the same file as the network path.
            string uncFileName = MappedDriveResolver.ResolveToUNC(fileName);
            if (System.IO.File.Exists(uncFileName))
            {
                //get information of the file
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(uncFileName);
                fileInfo.Refresh();

                // The existing info object is updated in place, so references already handed out
                // through FileInfo see the new values.
                if (_fileInfo == null)
                {
                    _fileInfo = new FileSystem_FileInfo(fileInfo);
                }
                else
                {
                    _fileInfo.UpdateFileInfo(fileInfo);
                }

                //check hidden, it has to be created since the FileAttributes.Hidden cannot be used directly on "Type"
                FileAttributes attr = System.IO.File.GetAttributes(uncFileName);
                Hidden = (attr & FileAttributes.Hidden) == FileAttributes.Hidden;
            }
            else
            {
                // The message reports the name as given, not its UNC form.
                throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, fileName);
            }
        }

        /// <summary>
        /// Frees the reference to the resources
        /// </summary>
        public override void CleanUp()
        {
            //release preview
            if (_preview != null)
            {
                // Any image returned earlier by GetPreview is disposed here and must not be used
                // afterwards.
                _preview.Dispose();
                _preview = null;
            }
        }

        /// <summary>
        /// Reads the contents of the file into an array of bytes
        /// </summary>
        /// <param name="cancelToken">cancellation token for cancelling the operation</param>
        /// <returns></returns>
        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            byte[] data;
            // Init is run first so Length reflects the file as it is now, not a cached size.
            Init(_realFileName);
            // Length is cast to int. In an unchecked context only the low 32 bits survive, so a 3
            // GiB file becomes negative and yields an empty array, just like an empty file.
            var fileSize = FileInfo != null ? (int)FileInfo.Length : -1; //warning about numeric cast to integer

            //there is no bytes to read
            if (fileSize <= 0)
            {
                return new byte[0];
            }

            data = new byte[fileSize];
            using (FileStream fs = new FileStream(_realFileName, FileMode.Open, FileAccess.Read))
            {
                if (cancelToken != null)
                {
                    // With a token, this waits for whichever comes first: read completion or
                    // cancellation.
                    var asyncResult = fs.BeginRead(data, 0, fileSize, null, null);
                    var token = cancelToken.Value;
                    WaitHandle[] handles = {
                        asyncResult.AsyncWaitHandle,
                        token.WaitHandle,  //cancellation event handler
                    };

                    //A WaitHandle that can be used to check whether the operation is completed successfully.
                    WaitHandle.WaitAny(handles);
                    // On cancellation this throws before EndRead, and the using block then closes
                    // the stream. Otherwise EndRead finishes the read and rethrows any read error.
                    token.ThrowIfCancellationRequested();
                    fs.EndRead(asyncResult);
                }
                else
                {
                    fs.Read(data, 0, fileSize);
                }
            }
            return data;
        }

        /// <summary>
        /// Reads all texts from a file
        /// </summary>
        /// <param name="encoding">Text encoding in the file</param>
        /// <param name="cancelToken">Cancellation token for cancelling the operation</param>
        /// <param name="shareRead">Share read or exclusive read. Default is true.</param>
        /// <returns>All text from the file</returns>
        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // With shareRead true, other readers may open the file at the same time. With false,
            // any other open fails while this read runs.
            using (var fs = new FileStream(_realFileName, FileMode.Open, FileAccess.Read, shareRead ? FileShare.Read : FileShare.None)) //shareRead is true means fileshareAccess is FileShare.Read
            {
                AsyncTextReaderDelegate d = () =>
                {
                    // Disposing the reader also disposes fs. The outer using then disposes it a
                    // second time.
                    using (TextReader r = new StreamReader(fs, encoding)) //owns the stream fs
                    {
                        return r.ReadToEnd();
                    }
                };

                //BeginInvoke needs a delegate type
                if (cancelToken != null)
                {
                    // Delegate BeginInvoke runs the read on a thread-pool thread. It is supported
                    // only on .NET Framework.
                    var asyncResult = d.BeginInvoke(null, null);
                    var token = cancelToken.Value;
                    WaitHandle[] handles = 
                    { 
                        asyncResult.AsyncWaitHandle,
                        token.WaitHandle,  //cancellation event handler
                    };

                    //A WaitHandle that can be used to check whether the operation is completed successfully.
                    WaitHandle.WaitAny(handles);

                    // On cancellation this throws while the read may still be running. The outer
                    // using then disposes the stream under it.
                    token.ThrowIfCancellationRequested();

                    return d.EndInvoke(asyncResult);
                }
                return d.Invoke();
            }
        }

        /// <summary>
        /// Rename file name with no overwrite
        /// </summary>
        /// <param name="newFileName">The specified new file name</param>
        /// <param name="cancelToken">Cancellation token to interrupt operation</param>
        /// <param name="overwrite">File overwrite. Default is false.</param>
        /// <returns>Returns new full name for a successful rename</returns>
        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            //It is not allowed to simply rename linked file. 
            if (IsLinkedFile(newFileName))
            {
                // A shortcut name may not be the target of a rename.
                throw new RepositoryException(Resources.Msg_Librarian_CannotRenameLinkedFile, newFileName);
            }

            //Determine whether to use current folder
            string directory = Path.GetDirectory(_realFileName);
            string newDirectory = Path.GetDirectory(newFileName);
            // A name without a folder part is placed in the file's current folder. A name with a
            // folder must match that folder, compared case-insensitively, or the rename is
            // refused, so Rename never moves a file.
            if (string.IsNullOrEmpty(newDirectory))
            {
                newFileName = Path.Combine(directory, newFileName);
            }
            else if (string.Compare(directory, newDirectory, true) != 0) //names do not match
            {
                throw new RepositoryException(Resources.Msg_FileSystem_CannotRenameDifferentFolders, _realFileName, newFileName);
            }

            MoveTo(newFileName, overwrite, cancelToken);

            //Change RepositoryFile name but keep the saved path information for this repository file
            ChangeName(newFileName);
            // Refresh throws if the renamed file cannot be found, and FullName is the full path of
            // the new name.
            Refresh(null);
            return FullName;
        }

        /// <summary>
        /// Copies an existing file to a new file. Overwriting a file of the same name is allowed.
        /// </summary>
        /// <param name="destination">File to copy to</param>
        /// <param name="overwrite">Overwrite the file if it exists</param>
        /// <param name="cancelToken">Cancellation token to interrupt operation</param>
        /// <returns>The new repository file</returns>
        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (IsLinkedFile(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotCopyToLinkedFile, destination);
            }

            //Used for relative operation
            FileSystem_File copy = null;
            // Runs with the current directory set to this file's folder, so a relative destination
            // resolves next to the source.
            InFileFolder(() =>
            {
                if (!FileUtility.CopyFileEx(_realFileName, destination, overwrite, cancelToken))
                {
                    // Throws only when the last Win32 error is non-zero.
                    ThrowIfWin32Error();
                }
                // Built inside the folder scope so the copy's GetFullPath resolves the same
                // relative destination the copy used.
                copy = new FileSystem_File(destination, Settings);
            });
            
            //Check the return target is correctly built (relative or not)
            return copy;
        }

        /// <summary>
        /// Moves a specified file to a new location, providing the option to specify a new file name. 
        /// </summary>
        /// <param name="destination">The path to move the file to, which can specify a different file name.</param>
        /// <param name="overwrite">Overwrite the file if it exists</param>
        /// <param name="cancelToken">Cancellation token to interrupt operation</param>
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (IsLinkedFile(destination))
            {
                throw new RepositoryException(Resources.Msg_Librarian_CannotMoveToLinkedFile, destination);
            }

            //Used for relative operation
            InFileFolder(() =>
            {
                if (!FileUtility.MoveFileEx(_realFileName, destination, overwrite, cancelToken))
                {
                    ThrowIfWin32Error();
                }
                // Renamed inside the folder scope for the same relative-path reason.
                ChangeName(destination);
            });

            // Throws RepositoryFileNotFoundException if nothing exists at the new path.
            Refresh(null);
        }

        /// <summary>
        /// Deletes the file
        /// </summary>
        /// <param name="cancelToken">Cancellation token to interrupt operation</param>
        public override void Delete(CancellationToken? cancelToken)
        {
            // For a shortcut, FullName is the .lnk path, so only the shortcut is deleted and its
            // target is kept. Otherwise the real file is deleted.
            if (IsLinkedFile(FullName))
            {
                System.IO.File.Delete(FullName); //delete link file
            }
            else
            {
                System.IO.File.Delete(_realFileName);
            }
        }

        /// <summary>
        /// Lock the file.
        /// </summary>
        /// <returns>True for success, false for failure.</returns>
        public override bool Lock()
        {
            // Any earlier lock is released first. Failures are swallowed, so the result is the
            // only signal.
            try
            {
                Unlock();
                // The open stream is the lock. OpenOrCreate creates an empty file if none exists.
                // Because of FileShare.None, the reads and writes in this class, which open their
                // own streams, fail while the lock is held.
                _lockTokenFileStream = System.IO.File.Open(_realFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
            }catch { }
            return _lockTokenFileStream != null;
        }

        /// <summary>
        /// Unlock the file.
        /// </summary>
        public override void Unlock()
        {
            if (_lockTokenFileStream != null)
            {
                // Closing the stream releases the handle, which ends the lock.
                _lockTokenFileStream.Close();
                _lockTokenFileStream = null;
            }
        }

        /// <summary>
        /// Performs a generic save of text or bytes.
        /// </summary>
        /// <param name="data">Data in text or bytes</param>
        /// <param name="encoding">Text encoding (only encode text data)</param>
        /// <param name="cancelToken">Cancellation token for cancelling the operation</param>
        /// <param name="mode">Create or append current file</param>
        private void SaveText(string data, Encoding encoding, CancellationToken? cancelToken, FileMode mode)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // Create truncates or creates the file, and Append writes at the end. FileShare.None
            // blocks other opens during the write.
            Action saveAction = () =>
            {
                using (FileStream fs = new FileStream(_realFileName, mode, FileAccess.Write, FileShare.None))
                using (TextWriter writer = new StreamWriter(fs, encoding))
                {
                    writer.Write(data);
                }
            };

            //BeginInvoke needs a delegate type
            if (cancelToken != null) //asynchronous returns
            {
                // Cancellation only stops the wait. The write keeps running on the pool thread and
                // may still change the file after the exception.
                var asyncResult = saveAction.BeginInvoke(null, null);
                var tokenSource = cancelToken.Value;
                WaitHandle[] handles = 
                { 
                    asyncResult.AsyncWaitHandle,
                    tokenSource.WaitHandle,  //cancellation event handler
                };

                //A WaitHandle that can be used to check whether the operation is completed successfully.
                WaitHandle.WaitAny(handles);

                tokenSource.ThrowIfCancellationRequested();

                saveAction.EndInvoke(asyncResult);
            }
            else  //synchronous
            {
                saveAction.Invoke();
            }
        }

        /// <summary>
        /// Performs a generic save of text or bytes.
        /// </summary>
        /// <param name="data">Data in text or bytes</param>
        /// <param name="cancelToken">Cancellation token for cancelling the operation</param>
        /// <param name="mode">Create or append current file</param>
        private void SaveBytes(byte[] data, CancellationToken? cancelToken, FileMode mode)
        {
            // Bytes are written as given, with no encoding.
            Action saveAction = () =>
            {
                using (FileStream fs = new FileStream(_realFileName, mode, FileAccess.Write, FileShare.None))
                {
                    fs.Write(data, 0, data.Length);
                }
            };

            //BeginInvoke needs a delegate type
            if (cancelToken != null) //asynchronous returns
            {
                // As with text, cancellation ends the wait, not the write.
                var asyncResult = saveAction.BeginInvoke(null, null);
                var tokenSource = cancelToken.Value;
                WaitHandle[] handles = 
                { 
                    asyncResult.AsyncWaitHandle,
                    tokenSource.WaitHandle,  //cancellation event handler
                };

                //A WaitHandle that can be used to check whether the operation is completed successfully.
                WaitHandle.WaitAny(handles);

                tokenSource.ThrowIfCancellationRequested();

                saveAction.EndInvoke(asyncResult);
            }
            else  //synchronous
            {
                saveAction.Invoke();
            }
        }

        /// <summary>
        /// Save a text file
        /// </summary>
        /// <param name="data">All Text to save</param>
        /// <param name="encoding">Encoding used to encode text in the file</param>
        /// <param name="token">Cancellation token to interrupt operation</param>
        public override void WriteAllText(string data, Encoding encoding, CancellationToken? token)
        {
            SaveText(data, encoding, token, FileMode.Create);
        }

        /// <summary>
        /// Save a data file
        /// </summary>
        /// <param name="data">All data to save</param>
        /// <param name="token">Cancellation token to interrupt operation</param>
        public override void WriteAllBytes(byte[] data, CancellationToken? token)
        {
            SaveBytes(data, token, FileMode.Create);
        }

        /// <summary>
        /// Append a text file
        /// </summary>
        /// <param name="data">All Text to save</param>
        /// <param name="encoding">Encoding used to encode text in the file</param>
        /// <param name="token">Cancellation token to interrupt operation</param>
        public override void AppendText(string data, Encoding encoding, CancellationToken? token)
        {
            SaveText(data, encoding, token, FileMode.Append);
        }

        /// <summary>
        /// Append a data file
        /// </summary>
        /// <param name="data">All data to save</param>
        /// <param name="token">Cancellation token to interrupt operation</param>
        public override void AppendBytes(byte[] data, CancellationToken? token)
        {
            SaveBytes(data, token, FileMode.Append);
        }

        /// <summary>
        /// Runs an operation with the current directory set to the file's folder, for relative paths, and sets it back after.
        /// </summary>
        private void InFileFolder(Action operation)
        {
            // The current directory belongs to the whole process. This lock serialises only the
            // callers of this method.
            lock (CurrentDirectoryLock)
            {
                string currentDir = System.IO.Directory.GetCurrentDirectory();
                // Uses the folder of the real path, which for a shortcut is the target's folder.
                System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(_realFileName));
                try
                {
                    operation();
                }
                finally
                {
                    // The directory is restored in finally, even when the operation throws.
                    System.IO.Directory.SetCurrentDirectory(currentDir);
                }
            }
        }

        private void ThrowIfWin32Error()
        {
            // Reads the error code left by the last failed Win32 call.
            int hr = Marshal.GetLastWin32Error();
            if( hr != 0 )
            {
                throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// Changes name for this repository file
        /// </summary>
        /// <param name="newFileName"></param>
        private void ChangeName(string newFileName)
        {
            // FullName and Name keep the name as given. For "C:\L\a.lnk" that is the shortcut,
            // while _realFileName becomes the shortcut's target.
            FullName = System.IO.Path.GetFullPath(newFileName);
            Name = System.IO.Path.GetFileName(newFileName);
            if (IsLinkedFile(newFileName))
            {
                _realFileName = SystemShortCut.GetRealFilePath(newFileName);
            }
            else
            {
                // A non-shortcut name is resolved to its UNC form and then made absolute.
                _realFileName = System.IO.Path.GetFullPath(MappedDriveResolver.ResolveToUNC(newFileName));
            }
        }

        /// <summary>
        /// Determines whether the file name follows BarTender implementation for link file naming
        /// </summary>
        private static bool IsLinkedFile(string fileName)
        {
            // Case-insensitive, so ".LNK" also counts as a shortcut.
            return string.Compare(System.IO.Path.GetExtension(fileName), ".lnk", true) == 0;
        }

        /// <summary>
        /// Remove "file://" prefix for UNC path name
        /// </summary>
        private static string RemoveFilePrefix(string path)
        {
            return Path.HasFilePrefix(path) ? path.Substring("file://".Length) : path;
        }

        /// <summary>
        /// File preview
        /// </summary>
        private System.Drawing.Image _preview;  //a System.Drawing.Image is not thread safe

        /// <summary>
        /// File comment
        /// </summary>
        private string _comment;

        /// <summary>
        /// The FileSystem file name
        /// </summary>
        private string _realFileName = string.Empty;

        /// <summary>
        /// Lock Token for locked files.
        /// </summary>
        private FileStream _lockTokenFileStream;

        /// <summary>
        /// Guards the process-wide current directory during relative operations.
        /// </summary>
        private static readonly object CurrentDirectoryLock = new object();

        /// <summary>
        /// Cached background color
        /// </summary>
        private System.Drawing.Color _lastPreviewColor = System.Drawing.Color.FromArgb(112, 112, 112); //grey
        
        /// <summary>
        /// Cached preview size
        /// </summary>
        private System.Drawing.Size _lastPreviewSize = new System.Drawing.Size(400, 400);

        /// <summary>
        /// File properties
        /// </summary>
        private FileSystem_FileInfo _fileInfo;

        /// <summary>
        /// Hidden flag
        /// </summary>
        private bool _hidden;

        /// <summary>
        /// Delegate used by BeginInvoke for reading file content asynchronously.
        /// </summary>
        /// <returns></returns>
        private delegate string AsyncTextReaderDelegate();

        #region Definitions

        /// <summary>
        /// File info property name
        /// </summary>
        private const string PropertyLastWriteTime = "LastWriteTime";

        /// <summary>
        /// File info property name
        /// </summary>
        private const string PropertyCreationTime = "CreationTime";

        /// <summary>
        /// File info property name
        /// </summary>
        private const string PropertyLastAccessTime = "LastAccessTime";

        /// <summary>
        /// File info property name
        /// </summary>
        private const string PropertyLength = "Length";

        #endregion
    }
}
