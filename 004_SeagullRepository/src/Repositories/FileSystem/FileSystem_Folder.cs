/*
 * Wraps one local file-system directory as a repository folder: it lists subfolders and files
 * through System.IO, creates, moves and deletes the directory, probes read and write access, and
 * builds a cached preview image. The private Refresh(string) is the hub. The constructor, MoveTo,
 * the DirectoryInfo getter and the cancellable Refresh overload all go through it. It disposes the
 * preview, turns the name into an absolute path passed through MappedDriveResolver, and fills the
 * cached directory info when the directory exists. The shared state is _preview with the color and
 * size it was built for, plus _directoryInfo.
 */
#region using

using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Threading;

using Seagull.Drawing.Imaging;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;

#endregion

namespace Seagull.Repository.Repositories.FileSystem
{
    class FileSystem_Folder : RepositoryFolder
    {
        /// <summary>
        /// Cached preview, valid only for _lastPreviewColor and _lastPreviewSize. It is disposed on
        /// rebuild, in CleanUp and by every Refresh.
        /// </summary>
        Image _preview;
        Color _lastPreviewColor = Color.FromArgb(112, 112, 112);
        Size _lastPreviewSize = new Size(400, 400);
        FileSystem_DirectoryInfo _directoryInfo = null;

        #region constructors
        // Create new Folder
        public FileSystem_Folder(string name, RepositorySettings settings)
            : base(name, settings)
        {
            // If the directory does not exist, Name and _directoryInfo are not set here, but
            // construction still succeeds.
            Refresh(name);
        }
        #endregion constructors

        #region public methods

        //Gets the folder under this folder
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            RepositoryFolderCollection allFolders = new RepositoryFolderCollection();

            // If FullName is missing or unreadable, GetDirectories throws and that exception
            // escapes. Only failures while wrapping a child are swallowed, and cancelToken is
            // never read.
            foreach (var folder in Directory.GetDirectories(FullName))
            {
                try
                {
                    // A subfolder whose constructor throws is left out rather than failing the
                    // whole listing.
                    allFolders.Add(new FileSystem_Folder(folder, Settings));
                }
                catch
                {
                    // we'll just ignore the folder
                    continue;
                }
            }

            return allFolders;
        }

        //Gets the file in this folder
        //by passing in NULL as the <param name="filter" /> paramter, filter is bypassed.
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            // A null filter keeps every file.
            bool containsFilter = (filter != null);
            RepositoryFileCollection allFiles = new RepositoryFileCollection();

            foreach (string file in Directory.GetFiles(FullName))
            {
                // GetFiles returns all files with shortcuts. Filter out shortcuts which point to dirs and return them as if they were a dir.
                // Windows Explorer shows shortcut icons over folder icons when files are in .lnk format.
                if (System.IO.Path.GetExtension(file) == ".lnk")
                {
                    // A shortcut whose target is a directory is dropped, and so is one whose
                    // target cannot be resolved. Shortcuts to files fall through and are returned
                    // as files.
                    try
                    {
                        string realFilePath = SystemShortCut.GetRealFilePath(file);
                        if ((File.GetAttributes(realFilePath) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            continue;
                        }
                    }
                    catch // skip shortcuts whose target cannot be read
                    {
                        continue;
                    }
                }

                // Unlike the search-pattern overload, constructing the file is not guarded here,
                // so a failure aborts the listing.
                FileSystem_File file_file = new FileSystem_File(file, Settings);

                if (containsFilter) // needs to be filtered
                {
                    if (filter.IsMatch(file_file))
                    {
                        allFiles.Add(file_file);
                    }
                }
                else // need not be filtered
                {
                    allFiles.Add(file_file);
                }
            }

            return allFiles;
        }

        // Gets the file in this folder
        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // An empty pattern sends the overload below down its unfiltered Directory.GetFiles
            // branch.
            return GetFiles(String.Empty, cancelToken);
        }

        // Gets the file in this folder
        public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            RepositoryFileCollection allFiles = new RepositoryFileCollection();

            string[] filesList;
            if (string.IsNullOrEmpty(searchPattern))
            {
                filesList = Directory.GetFiles(FullName);
            }
            else
            {
                // Uses Directory.GetFiles wildcard matching, e.g. "*.txt".
                filesList = Directory.GetFiles(FullName, searchPattern);
            }

            foreach (string file in filesList)
            {
                // One try covers both shortcut resolution and construction, so any failing entry
                // is skipped silently.
                try
                {

                    // GetFiles returns all files with shortcuts. Filter out shortcuts which point to dirs and return them as if they were a dir.
                    // Windows Explorer shows shortcut icons over folder icons when files are in .lnk format.
                    if (System.IO.Path.GetExtension(file) == ".lnk")
                    {
                        string realFilePath = SystemShortCut.GetRealFilePath(file);
                        if ((File.GetAttributes(realFilePath) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            continue;
                        }
                    }

                    FileSystem_File file_file = new FileSystem_File(file, Settings);
                    allFiles.Add(file_file);
                }
                catch // ignore attemp to add a folder as a file
                {
                }
            }

            return allFiles;
        }

        //Does this folder exist
        public override bool Exists(CancellationToken? cancelToken)
        {
            return Directory.Exists(FullName);
        }

        /// <summary>
        /// Filled lazily on first read. If the directory does not exist, Refresh leaves
        /// _directoryInfo null, so this can return null.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_directoryInfo == null)
                {
                    Refresh(this.FullName);
                }

                return _directoryInfo;
            }
            internal set
            {
                // Null values and other RepositoryFolderInfo types are ignored, keeping the
                // current cache.
                if (value != null && value is FileSystem_DirectoryInfo)
                {
                    _directoryInfo = value as FileSystem_DirectoryInfo;
                }
            }
        }

        // Create folder on file system
        public override void Create()
        {
            Directory.CreateDirectory(RemoveFilePrefix(FullName));
        }

        // Move folder to new destination
        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // ensure good path
            destination = RemoveFilePrefix(destination);

            // clear destination if 
            if (overwrite
                && Directory.Exists(destination))
            {
                // With overwrite, an existing destination is deleted recursively first, since
                // Directory.Move fails when the destination exists.
                Directory.Delete(destination, true);
            }

            // move folder
            Directory.Move(FullName, destination);

            //refresh folder to get name and directory info
            Refresh(destination);
        }

        // Delete folder
        public override void Delete(bool recursive)
        {
            // With recursive false, Directory.Delete throws on a non-empty directory.
            Directory.Delete(RemoveFilePrefix(FullName), recursive);
        }

        /// <summary>
        /// Write is granted only if a new random file can be created and written in the folder;
        /// Read is granted only if listing succeeds. A cancellation seen between steps returns None
        /// even after a successful probe.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            if (!Directory.Exists(FullName))
            {
                throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, new object[] { FullName });
            }

            RepositoryItemPermissions permission = RepositoryItemPermissions.None;

            string tempFileName = GetTempFileName(RemoveFilePrefix(FullName));
            FileStream fs = null;
            try
            {
                if (cancelToken != null
                    && cancelToken.Value.IsCancellationRequested)
                {
                    return RepositoryItemPermissions.None;
                }

                // CreateNew fails if the name appeared after the existence check. The catch then
                // simply leaves Write unset.
                fs = File.Open(tempFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                fs.WriteByte((byte)123);
                fs.Close();

                if (cancelToken != null
                    && cancelToken.Value.IsCancellationRequested)
                {
                    return RepositoryItemPermissions.None;
                }

                permission |= RepositoryItemPermissions.Write;
            }
            catch
            {
            }
            finally
            {
                // fs is still non-null after the Close above, so this closes again (a no-op on a
                // closed stream) and deletes the probe file. If File.Open threw, fs is null and
                // there is nothing to delete.
                if (fs != null)
                {
                    fs.Close();
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch
                    {
                    }
                    fs = null;
                }
            }

            try
            {
                Directory.GetFiles(FullName);

                if (cancelToken != null
                    && cancelToken.Value.IsCancellationRequested)
                {
                    return RepositoryItemPermissions.None;
                }

                permission |= RepositoryItemPermissions.Read;
            }
            catch
            {
            }
            // E.g. a writable, listable folder yields Write | Read, and a read-only one yields
            // Read alone.
            return permission;
        }

        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            // Rebuild when there is no preview or the requested key differs. E.g. a call at
            // 400x400 followed by one at 200x200 rebuilds the image.
            if (_preview == null
                || _lastPreviewColor != backgroundColor
                || _lastPreviewSize != thumbnailSize)
            {
                if (_preview != null)
                {
                    _preview.Dispose();
                    _preview = null;
                }

                // Takes at most the first three *.btw files in GetFiles order. An empty list is
                // still passed on.
                string[] filelist = Directory.GetFiles(FullName, "*.btw");
                StringCollection bitmapList = new StringCollection();
                int i;
                for (i = 0; i < 3 && i < filelist.Length; i++)
                {
                    bitmapList.Add(filelist[i]);
                }

                Image preview = Thumbnail.Create(bitmapList, backgroundColor, thumbnailSize, new RepositoryThumbnailGenerator());
                // On a null result the old preview is already disposed, so _preview stays null and
                // the next call retries.
                if (preview != null)
                {
                    _preview = preview;
                    _lastPreviewColor = backgroundColor;
                    _lastPreviewSize = thumbnailSize;
                }
            }

            return _preview;
        }

        /// <summary>
        /// Because Refresh calls this, every refresh forces the next GetPreview to rebuild.
        /// </summary>
        public override void CleanUp()
        {
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }
        #endregion

        #region public method overloads
        /// <summary>
        /// Refresh the local cache on this folder
        /// </summary>
        public override void Refresh(CancellationToken? cancelToken)
        {
            // Hands the synchronous Refresh of the current FullName to AsyncTaskHelper together
            // with the token.
            AsyncTaskHelper.RunActionAsync(() => { this.Refresh(FullName); }, cancelToken);
        }
        #endregion public method overloads

        #region private methods
        /// <summary>
        /// Refresh the local cache on this folder
        /// </summary>
        /// <param name="newFolderName">The new name for this object</param>
        private void Refresh(string newFolderName)
        {
            // cleanup
            CleanUp();

            //set the new folder name
            FullName = System.IO.Path.GetFullPath(newFolderName);
            // GetFullPath runs first so a relative name is made absolute against the current
            // directory before UNC resolution.
            FullName = MappedDriveResolver.ResolveToUNC(this.FullName);

            if (Directory.Exists(FullName))
            {
                // reset directory information
                DirectoryInfo di = new DirectoryInfo(FullName);
                // Discards any attribute data the DirectoryInfo may have cached, so Name and the
                // wrapper get current values.
                di.Refresh();

                //set the folder name
                Name = di.Name;

                //set the directory information for this folder
                if (_directoryInfo == null)
                {
                    // The first refresh creates the wrapper, while later ones update the same
                    // instance, so holders of DirectoryInfo see the new values.
                    _directoryInfo = new FileSystem_DirectoryInfo(di);
                }
                else
                {
                    _directoryInfo.UpdateDirectoryInfo(di);
                }

                // Make sure cached information valid
                Directory.GetDirectories(FullName);
            }
        }
        #endregion

        #region private static methods
        /// <summary>
        /// Loops until the random path does not already exist in folderName.
        /// </summary>
        private static string GetTempFileName(string folderName)
        {
            string tempFileName;
            do
            {
                tempFileName = System.IO.Path.Combine(folderName, System.IO.Path.GetRandomFileName());
                // E.g. a 270-character combined path is cut to 259 characters, which may trim the
                // random part. The existence check still applies to the cut name.
                if (tempFileName.Length >= 260)
                    tempFileName = tempFileName.Substring(0, 259);
            }
            while (File.Exists(tempFileName));

            return tempFileName;
        }

        private static string RemoveFilePrefix(string path)
        {
            // remove file prefix
            return path.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase) ? path.Substring("file://".Length) : path;
        }
        #endregion
    }
}
