/*
 * Represents a folder on an FTP server and does all its work through FtpWebRequest calls built by
 * FtpUtilities. The constructor settles Settings first, then normalizes the name into _uri and
 * FullName, which every later request uses. Listing methods fetch one detailed directory listing
 * as text and parse each line into Ftp_FolderInfo or Ftp_FileInfo, keeping only entries the parser
 * accepts. Refresh finds this folder's own entry in its parent's listing to fill DirectoryInfo,
 * which the getter loads lazily on first use. MoveTo can delete a refused destination and retry
 * once when overwrite is set, and the cached preview lives until CleanUp disposes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Seagull.Framework;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;
using System.Drawing.Imaging;



namespace Seagull.Repository.Repositories.Ftp
{
    internal class Ftp_Folder : RepositoryFolder
    {
        #region data members

        /// <summary>
        /// Cached preview bitmap, reused by GetPreview while the requested size and background
        /// color still match; disposed and cleared by CleanUp.
        /// </summary>
        private Image _preview;

        /// <summary>
        /// Background color _preview was last rendered with; GetPreview compares against it to
        /// decide whether to render again.
        /// </summary>
        private Color _lastPreviewColor = RepositoryItem._defaultBackgroundColor;

        /// <summary>
        /// Normalized folder URI; the base for resolving relative destinations in MoveTo and for
        /// the host and user check, and replaced after a successful move.
        /// </summary>
        private Uri _uri;

        /// <summary>
        /// Filled by Refresh through the DirectoryInfo setter; null means not yet loaded.
        /// </summary>
        private RepositoryFolderInfo _directoryInfo;

        #endregion

        #region constructor

        internal Ftp_Folder(string name, RepositorySettings settings) : base(name, settings)
        {
            // Parsed up front, so a relative or malformed name throws here before Settings or
            // FullName are assigned.
            var uri = new Uri(name);

            if (settings == null)
            {
                // With no settings given, all connection settings come from the URI alone.
                Settings = RepositorySettings.FromUri(uri);
            }
            else
            {
                settings.MergeUriSettings(uri);
                // The caller's settings object is kept as-is, and the same instance is passed on
                // to every child folder and file this folder creates.
                Settings = settings;
            }

            // Normalization reads Settings.Connection, so it has to come after Settings is
            // assigned above.
            _uri = new Uri(FtpUtilities.NormalizePath(name, Settings.Connection));
            FullName = _uri.ToString();
            Name = Path.GetDirectoryName(FullName);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets a list of <see cref="RepositoryFolder">RepositoryFolders</see> that matches the
        /// current directory.
        /// </summary>
        /// <returns></returns>
        public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            // Checked first so a missing folder raises a not-found exception rather than a failed
            // listing request.
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(String.Format("{0} does not exist", FullName));
            }

            RepositoryFolderCollection folders = new RepositoryFolderCollection();

            // A single detailed-listing request; reading stops at the end of the text or at the
            // first empty line, whichever comes first.
            using (StringReader reader = new StringReader(GetDirectoryDetails(FullName, cancelToken)))
            {
                string data = reader.ReadLine();
                while (!String.IsNullOrEmpty(data))
                {
                    Ftp_FolderInfo dir = new Ftp_FolderInfo(data);
                    // Only entries whose parsed info reports Supported become child folders; all
                    // other lines are skipped.
                    if (dir.Supported)
                    {
                        String targetPath = Path.Combine(FullName, dir.Name);
                        folders.Add(new Ftp_Folder(targetPath, Settings));
                    }
                    data = reader.ReadLine();
                }
            }
            return folders;
        }

        /// <summary>
        /// Gets a list of <see cref="RepositoryFile">RepositoryFiles</see> that matches the
        /// current directory.
        /// </summary>
        /// <returns></returns>
        public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            // An empty pattern means the wildcard overload applies no filtering.
            return GetFiles(String.Empty, cancelToken);
        }

        /// <summary>
        /// Gets a list of <see cref="RepositoryFile">RepositoryFiles</see> that matches the
        /// current directory and filter.
        /// </summary>
        /// <returns></returns>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            RepositoryFileCollection files = new RepositoryFileCollection();
            // GetFilesInfo throws for a missing folder, so this overload gets the same existence
            // check.
            foreach (Ftp_FileInfo file in GetFilesInfo(cancelToken))
            {
                string filename = file.Name;
                string targetPath = Path.Combine(FullName, filename);

                // A failure while building or filtering one file is swallowed, so that entry is
                // left out and the rest of the listing is still returned.
                try
                {
                    // Info parsed from the listing is attached to the file when it is created.
                    Ftp_File repoFile = new Ftp_File(targetPath, Settings) { FileInfo = file };
                    if (filter == null || filter.IsMatch(repoFile))
                    {
                        files.Add(repoFile);
                    }
                }
                catch
                {
                }
            }

            return files;
        }

        /// <summary>
        /// Gets a list of <see cref="RepositoryFile">RepositoryFiles</see> that matches the
        /// current directory and wild character pattern.
        /// </summary>
        /// <param name="wildCharPattern">A string that specifies the wildcard pattern, such as "*.*".</param>
        /// <returns></returns>
        public override RepositoryFileCollection GetFiles(String wildCharPattern, CancellationToken? cancelToken)
        {
            RepositoryFileCollection files = new RepositoryFileCollection();

            // Null when no pattern is given, which lets every file through; otherwise the wildcard
            // is converted once and matched case-insensitively against the bare file name, not the
            // full path.
            Regex patternRegex = !String.IsNullOrEmpty(wildCharPattern)
                ? new Regex(StringUtility.WildcardToRegexPattern(wildCharPattern), RegexOptions.IgnoreCase)
                : null;

            foreach (Ftp_FileInfo file in GetFilesInfo(cancelToken))
            {
                string filename = file.Name;

                if (patternRegex == null || patternRegex.IsMatch(filename))
                {
                    string targetPath = Path.Combine(FullName, filename);
                    // Unlike the filter overload, an exception while building a file here
                    // propagates to the caller.
                    files.Add(new Ftp_File(targetPath, Settings) { FileInfo = file });
                }
            }

            return files;
        }

        /// <summary>
        /// Builds the whole list before returning, so the listing request is finished before
        /// callers start iterating.
        /// </summary>
        public IEnumerable<Ftp_FileInfo> GetFilesInfo(CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(String.Format("{0} does not exist", FullName));
            }

            List<Ftp_FileInfo> files = new List<Ftp_FileInfo>();
            using (StringReader reader = new StringReader(GetDirectoryDetails(FullName, cancelToken)))
            {
                string data = reader.ReadLine();
                while (!String.IsNullOrEmpty(data))
                {
                    Ftp_FileInfo file = new Ftp_FileInfo(data);
                    // Lines whose listing style is not recognised, or that the parser marks
                    // unsupported, are dropped.
                    if ((file.Ftp.FtpStyle != Style.Unknown) && file.Ftp.Supported)
                    {
                        files.Add(file);
                    }

                    data = reader.ReadLine();
                }
            }

            return files;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the information about the directory and each file/folder inside.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            get
            {
                if (_directoryInfo == null)
                {
                    // First access runs Refresh, which throws RepositoryFolderNotFoundException if
                    // the folder's entry cannot be found; later reads return the cached value.
                    Refresh(default(CancellationToken?));
                }
                return _directoryInfo;
            }
            internal set
            {
                _directoryInfo = value;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Creates the folder in the specified location.
        /// </summary>
        public override void Create()
        {
            // Sends a make-directory request and closes the response at once; it passes no
            // cancellation token, so this call cannot be cancelled.
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.MakeDirectory, Settings );
            FtpUtilities.SendFTPRequest(request, default(CancellationToken?)).Close();
        }

        /// <summary>
        /// Moves the folder to the specified destination.
        /// </summary>
        /// <param name="destination">The target path to which the folder should be moved to.</param>
        /// <param name="overwrite">true to overwrite the existing file if it exists.</param>
        public override void MoveTo(String destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (!Exists(cancelToken))
            {
                throw new RepositoryFileNotFoundException(String.Format("{0} does not exist", FullName));
            }

            var destUri = new Uri(_uri, destination.Replace('\\', '/'));
            // The rename is one request on this server, so a destination on another host or with
            // different user info is rejected here.
            ThrowIfDifferentAuthority(destUri);

            bool retryWithDelete = false;
            do
            {
                try
                {
                    SendMoveDirectoryRequest(FullName, _uri.MakeRelativeUri(destUri).ToString(), cancelToken);
                    if (cancelToken.HasValue)
                    {
                        cancelToken.Value.ThrowIfCancellationRequested();
                    }

                    // rename successful; no delete needed
                    retryWithDelete = false;

                    // Identity is updated only after the rename succeeds; it is normalized from
                    // the raw destination string, not from destUri, and Refresh then reloads
                    // DirectoryInfo for the new location.
                    _uri = new Uri(FtpUtilities.NormalizePath(destination, Settings.Connection));
                    FullName = _uri.ToString();
                    Name = Path.GetFileName(_uri.AbsolutePath);
                    Refresh(cancelToken);
                }
                catch (WebException ex)
                {
                    FtpWebResponse resp = ex.Response as FtpWebResponse;
                    // Errors that carry no FTP response, such as network failures, are rethrown
                    // unchanged.
                    if (resp == null)
                    {
                        throw;
                    }

                    switch (resp.StatusCode)
                    {
                        // For this refusal with overwrite set, the existing destination folder is
                        // deleted recursively and the rename is retried; clearing overwrite means
                        // a second refusal throws instead of looping.
                        case FtpStatusCode.ActionNotTakenFilenameNotAllowed:
                            if (overwrite)
                            {
                                new Ftp_Folder(destUri.ToString(), Settings).Delete(true);
                                overwrite = false;
                                retryWithDelete = true;
                            }
                            else
                            {
                                throw;
                            }
                            break;
                        default:
                            throw;
                    }
                }
            } while (retryWithDelete);
        }

        /// <summary>
        /// Deletes the current folder.
        /// </summary>
        /// <param name="recursive">true if you want to recursively delete
        /// all subdirectories; otherwise false.</param>
        public override void Delete(bool recursive)
        {
            if (recursive)
            {
                // A recursive delete empties the folder first, files and then subfolders
                // depth-first, so the directory is already empty when the remove request is sent.
                RepositoryFileCollection files = GetFiles();
                foreach (RepositoryFile file in files)
                {
                    file.Delete();
                }

                RepositoryFolderCollection folders = GetFolders();
                foreach (RepositoryFolder folder in folders)
                {
                    folder.Delete(recursive);
                }
            }

            // Sent directly when not recursive, with no cancellation token.
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.RemoveDirectory, Settings);
            FtpUtilities.SendFTPRequest(request, default(CancellationToken?)).Close();
        }

        /// <summary>
        /// Returns effective permissions that are granted to the folder.
        /// </summary>
        /// <returns></returns>
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Permissions are found by trying real operations rather than reading attributes, so
            // the result is None, Read, Write or both.
            RepositoryItemPermissions permissions = RepositoryItemPermissions.None;

            // try to create a random filename under the folder and see if permitted
            string tempFileInFolder = Path.Combine(FullName, System.IO.Path.GetRandomFileName());
            try
            {
                FtpWebRequest req = FtpUtilities.CreateFTPWebRequest(tempFileInFolder, WebRequestMethods.Ftp.UploadFile, Settings);
                // Opening and closing an upload stream creates an empty file with a random name;
                // getting this far counts as write permission.
                using (FtpUtilities.GetRequestStream(req, cancelToken))
                { }
                permissions |= RepositoryItemPermissions.Write;
            }
            catch
            {
                // test failed. Do nothing.
            }
            finally
            {
                // remove the temp file created
                try
                {
                    // Runs whether or not the upload worked, so a probe file that was created gets
                    // removed; any error from the delete is ignored.
                    FtpWebRequest fileReq = FtpUtilities.CreateFTPWebRequest(tempFileInFolder, WebRequestMethods.Ftp.DeleteFile,
                        Settings);
                    FtpUtilities.SendFTPRequest(fileReq, cancelToken).Close();
                }
                catch
                {
                    // do nothing
                }
            }

            // try to list the current directory and see if permitted
            try
            {
                FtpWebRequest req = FtpUtilities.CreateFTPWebRequest(FullName, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);
                FtpWebResponse response = FtpUtilities.SendFTPRequest(req, cancelToken);
                response.Close();

                // A listing that succeeds counts as read permission.
                permissions |= RepositoryItemPermissions.Read;
            }
            catch { /* test failed */ }

            return permissions;
        }

        /// <summary>
        /// Releases all resources used by the repository folder object.
        /// </summary>
        public override void CleanUp()
        {
            if (_preview != null)
            {
                _preview.Dispose();
                _preview = null;
            }
        }

        /// <summary>
        /// Returns a thumbnail preview of the folder.
        /// </summary>
        /// <param name="thumbnailSize">The desired size of the preview.</param>
        /// <param name="backgroundColor">The background color for the preview.</param>
        /// <returns>The thumbnail preview of the repository folder.</returns>
        public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
        {
            // Renders again when nothing is cached, the size differs, or the background color
            // differs.
            if (_preview == null || thumbnailSize != _preview.Size || backgroundColor != _lastPreviewColor)
            {
                Icon specialSystemIcon = ImageUtility.GetSpecialFolderLargeIcon(Environment.SpecialFolder.System);
                if (specialSystemIcon == null)
                {
                    // With no system folder icon available, null is returned and nothing is
                    // cached.
                    return null;
                }
                if (thumbnailSize.Equals(specialSystemIcon.Size))
                {
                    // At the icon's own size the bitmap is used as it is, so no resize happens and
                    // the background color has no effect.
                    _preview = specialSystemIcon.ToBitmap();
                }
                else
                {
                    _preview = ImageUtility.ResizeImage(specialSystemIcon.ToBitmap(), thumbnailSize, true,
                                                        new SolidBrush(backgroundColor), false);
                }
                _lastPreviewColor = backgroundColor;
            }

            return _preview;
        }

        /// <summary>
        /// Determines whether the directory specified by the current reposity directory object exists.
        /// </summary>
        /// <returns>true if the directory exists; otherwise, false.</returns>
        public override bool Exists(CancellationToken? cancelToken)
        {
            try
            {
                return DirectoryExists(FullName, cancelToken);
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    // Connection failures and cancellation propagate; any other error, such as a
                    // refused listing, is read as "does not exist".
                    throw;
                }

                return false;
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                return false;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sends request to the FTP server to move the source folder to the destination.
        /// </summary>
        /// <param name="sourceFolder">The full ftp path indicating the target folder to move.</param>
        /// <param name="targetFolder">The target path to which the folder should be moved to.</param>
        private void SendMoveDirectoryRequest(string sourceFolder,
                                              string targetFolder, CancellationToken? cancelToken)
        {
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(sourceFolder, WebRequestMethods.Ftp.Rename, Settings);
            request.RenameTo = targetFolder;
            FtpUtilities.GetResponse(request, cancelToken);
        }

        private void ThrowIfDifferentAuthority(Uri targetUri)
        {
            // Host, port and scheme are compared by FtpUtilities; user info is checked separately
            // by IsSameUserInfo.
            if (!FtpUtilities.IsSameAuthority(_uri, targetUri) || !IsSameUserInfo(targetUri))
            {
                throw new RepositoryException(Resources.Msg_FTP_DifferentAuthority, targetUri.OriginalString, FullName);
            }
        }

        private bool IsSameUserInfo(Uri targetUri)
        {
            var settingIsEmpty = Settings == null || Settings.Authorization == null || String.IsNullOrWhiteSpace(Settings.Authorization.UserName);

            // Builds the user info these settings would put in a URI: user "alice" with password
            // "pw" gives "alice:pw", while a user with an empty password gives just "alice".
            var settingUriUser = settingIsEmpty
                                     ? null
                                     : (Settings.Authorization.Password.SecureValue.Length != 0 &&
                                        !String.IsNullOrEmpty(Settings.Authorization.UserName))
                                           ? String.Format("{0}:{1}", Settings.Authorization.UserName, Settings.Authorization.Password.Value)
                                           : Settings.Authorization.UserName;

            // A target with no user info, or settings with no user name, always counts as the same
            // user; otherwise the strings must match exactly.
            return (String.IsNullOrEmpty(targetUri.UserInfo)) || (settingIsEmpty) || (targetUri.UserInfo == settingUriUser);
        }

        /// <summary>
        /// Returns the raw text of a detailed listing for any path; callers parse it one line at a
        /// time.
        /// </summary>
        internal String GetDirectoryDetails(String path, CancellationToken? cancelToken)
        {
            FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);

            using (System.IO.StreamReader reader = new System.IO.StreamReader(FtpUtilities.GetResponseStream(request, cancelToken)))
            {
                return reader != null ? reader.ReadToEnd() : String.Empty;
            }
        }

        private bool DirectoryExists(string folder, CancellationToken? cancelToken)
        {
            // A path without a trailing slash that exists as a file is reported as not a folder.
            if (!folder.EndsWith("/") && new Ftp_File(folder, Settings).Exists(cancelToken))
            {
                return false;
            }
            else
            {
                if (!folder.EndsWith("/"))
                {
                    folder = folder + "/";
                }

                
                FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(folder, WebRequestMethods.Ftp.ListDirectory, Settings);
                // A name-list request on the slash-terminated path; success means the folder
                // exists, and a failure throws, which Exists turns into false.
                FtpUtilities.GetResponseString(request, cancelToken);
                return true;
            }
        }

        /// <summary>
        /// Asks the server for a modification time; any failure gives null instead of an exception.
        /// </summary>
        public DateTime? TryGetFileTimestamp(string path, CancellationToken? cancelToken)
        {
            try
            {
                FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path, WebRequestMethods.Ftp.GetDateTimestamp, Settings);

                using (FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken))
                {
                    return response.LastModified;
                }
            }
            catch
            {
                return null;
            }
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            int lastSlashIndex = FullName.LastIndexOf('/');

            string dirName = lastSlashIndex < 6 ? "" : FullName.Substring(lastSlashIndex + 1);

            Ftp_FolderInfo ftpdir = null;
            if (!String.IsNullOrEmpty(dirName))
            {
                string path = FullName.TrimEnd(new Char[] { '/' }) + "/..";
                FtpWebRequest request = FtpUtilities.CreateFTPWebRequest(path, WebRequestMethods.Ftp.ListDirectoryDetails, Settings);
                FtpWebResponse response = FtpUtilities.SendFTPRequest(request, cancelToken);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string data = reader.ReadLine();
                    while (!String.IsNullOrEmpty(data))
                    {
                        ftpdir = new Ftp_FolderInfo(data);
                        // Names are compared case-insensitively, and lines with an unrecognised
                        // style are skipped.
                        if (Style.Unknown != ftpdir.FtpStyle && String.Compare(dirName, ftpdir.Name, true) == 0)
                        {
                            ftpdir.FullName_Internal = FullName;

                            //Can throw a FormatException when trying to get .LastWriteTime
                            //We'll try to catch it, and then try using the LastModified
                            //approach used in TryGetFileTimestamp
                            
                            try
                            {
                                // Reading LastWriteTime forces the listing date to be parsed; on
                                // failure the server's modification time is used instead, and if
                                // that also fails the time stays unset.
                                var lwtTest = ftpdir.LastWriteTime;
                            }
                            catch(RepositoryException)
                            {
                                DateTime? timestamp = TryGetFileTimestamp(FullName, cancelToken);
                                if (timestamp.HasValue)
                                {
                                    ftpdir.LastWriteTime_Internal = timestamp.Value;
                                }
                            }

                            
                            
                            // Stops at the first matching entry. If nothing matches, ftpdir still
                            // holds the last parsed line, whose FullName was never set by this
                            // method.
                            break;
                        }
                        data = reader.ReadLine();
                    }
                }
            }
            else if (DirectoryExists(FullName, cancelToken))
            {
                // Root and trailing-slash case: an empty entry with only FullName set, created
                // once the folder is known to exist.
                ftpdir = new Ftp_FolderInfo(String.Empty);
                ftpdir.FullName_Internal = FullName;
            }

            if (ftpdir == null || String.IsNullOrWhiteSpace(ftpdir.FullName))
            {
                throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, FullName);
            }

            // Stored through the setter into _directoryInfo, so later DirectoryInfo reads skip
            // Refresh.
            DirectoryInfo = ftpdir;
        }
        #endregion
    }
}
