using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

using Seagull.CloudStorage;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;


namespace Seagull.Repository.Repositories.WebDav
{
    /// <summary>
    /// Encapsulates a WebDav folder.
    /// </summary>
    internal class WebDav_Folder : RepositoryFolder
    {
        /// <summary>
        /// Cached server description of this folder. It is filled on the first read of DavObject
        /// and cleared by RefreshObject.
        /// </summary>
        private WebDavObject _davObject;
        /// <summary>
        /// One client per folder, holding the credentials and revocation options taken from the
        /// settings; every request this folder makes goes through it.
        /// </summary>
        private WebDavClient _davClient;

        /// <summary>
        /// The http or https address of the folder, ending in a slash once UpdateName has finished;
        /// every client call targets this value.
        /// </summary>
        private string _url;

        /// <summary>
        /// Cached folder details; null means not loaded yet, and the DirectoryInfo getter then
        /// loads them.
        /// </summary>
        private WebDav_FolderInfo _folderInfo;

        private string _prefix = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Seagull.Repository.Repositories.WebDav.WebDav_Folder class.
        /// </summary>
        /// <param name="uri">URI of the directory.</param>
        public WebDav_Folder(string uri, RepositorySettings settings)
            : base(uri, settings)
        {
            // Without settings, everything comes from the URI. With settings, MergeUriSettings is
            // called on the supplied object with the URI, and that same object is kept. Child
            // folders and files later receive it too.
            if (settings == null)
            {
                this.Settings = RepositorySettings.FromUri(new Uri(uri));
            }
            else
            {
                settings.MergeUriSettings(new Uri(uri));
                this.Settings = settings;
            }

            _davClient = new WebDavClient();
            // Credentials and certificate revocation options are copied only when those sections
            // exist; otherwise the client keeps its own defaults.
            if (this.Settings.Authorization != null)
            {
                _davClient.Username = this.Settings.Authorization.UserName;
                _davClient.Password = this.Settings.Authorization.Password;
            }
            if (this.Settings.Connection != null)
            {
                _davClient.CheckCRL = this.Settings.Connection.CheckCRL;
                _davClient.CheckOCSP = this.Settings.Connection.CheckOCSP;
            }

            this.UpdateName(uri);            
        }

        /// <summary>
        /// Gets the sub-folders asynchronously.
        /// </summary>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override RepositoryFolderCollection GetFolders(System.Threading.CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFolderCollection>(
                () =>
                {
                    // A client FileNotFoundException becomes a folder-not-found error,
                    // SeagullCloudException passes unchanged, and any other exception propagates
                    // as thrown.
                    try
                    {
                        // Checking existence first makes a missing folder produce a
                        // folder-not-found error instead of an empty list.
                        if (!_davClient.ObjectExists(this._url))
                        {
                            throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, _url);
                        }

                        RepositoryFolderCollection folders = new RepositoryFolderCollection();
                        List<WebDavObject> collections = _davClient.ListFolder(this._url);
                        foreach (WebDavObject obj in collections)
                        {
                            // The listing can include the folder itself, so the entry whose URL
                            // equals _url is skipped. The comparison is ordinal and
                            // case-sensitive, so both URLs must be written identically, trailing
                            // slash included.
                            if (obj.IsFolder && !obj.FullUrl.Equals(this._url))
                            {
                                // Each child receives this folder's settings object rather than a
                                // copy made here.
                                folders.Add(new WebDav_Folder(obj.FullUrl, this.Settings));
                            }
                        }
                        return folders;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, this.FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }

                }, cancelToken);
            }

        /// <summary>
        /// Gets the files in the current folder asynchronously.
        /// </summary>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override RepositoryFileCollection GetFiles(System.Threading.CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(
                () =>
                {
                        // Unlike GetFolders, no existence check is made; a missing folder is
                        // reported only if the client throws FileNotFoundException.
                        try
                    {
                        RepositoryFileCollection files = new RepositoryFileCollection();
                        List<WebDavObject> collections = _davClient.ListFolder(this._url);
                        foreach (WebDavObject obj in collections)
                        {
                            // Folder entries are left out, including any entry for the listed
                            // folder itself.
                            if (!obj.IsFolder)
                            {
                                files.Add(new WebDav_File(obj.FullUrl, this.Settings));
                            }
                        }
                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, this.FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        /// <summary>
        /// Gets the files in the current folder by applying the specified filter asynchronously.
        /// </summary>
        /// <param name="filter">The filter to apply</param>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, System.Threading.CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(
                () =>
                {
                    try
                    {
                        RepositoryFileCollection files = new RepositoryFileCollection();
                        List<WebDavObject> collections = _davClient.ListFolder(this._url);
                        foreach (WebDavObject obj in collections)
                        {
                            if (!obj.IsFolder)
                            {
                                WebDav_File file = new WebDav_File(obj.FullUrl, this.Settings);
                                // Each candidate is built as a WebDav_File before the filter sees
                                // it, so the filter can test file properties. A null filter throws
                                // NullReferenceException once the first file is listed.
                                if (filter.IsMatch(file))
                                {
                                    files.Add(file);
                                }
                            }
                        }
                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, this.FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        /// <summary>
        /// Gets the files in the current folder by applying the specified file search pattern asynchronously.
        /// </summary>
        /// <param name="searchPattern">The file search pattern</param>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override RepositoryFileCollection GetFiles(string searchPattern, System.Threading.CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFileCollection>(
                () =>
                {
                    bool applyRegEx = false;
                    Regex regex = null;

                    // A null or empty pattern turns filtering off, so every file is returned.
                    // Otherwise the wildcard is converted to a case-insensitive regex, so "*.txt"
                    // also accepts "Report.TXT".
                    if (!string.IsNullOrEmpty(searchPattern))
                    {
                        string pattern = Seagull.Framework.Utility.StringUtility.WildcardToRegexPattern(searchPattern);
                        regex = new Regex(pattern, RegexOptions.IgnoreCase);
                        applyRegEx = true;
                    }

                    try
                    {
                        RepositoryFileCollection files = new RepositoryFileCollection();
                        List<WebDavObject> collections = _davClient.ListFolder(this._url);
                        foreach (WebDavObject obj in collections)
                        {
                            if (!obj.IsFolder)
                            {
                                // The pattern is tested against the display name the server
                                // reports, not against the URL.
                                if (!applyRegEx || regex.IsMatch(obj.DisplayName))
                                {
                                    files.Add(new WebDav_File(obj.FullUrl, this.Settings));
                                }
                            }
                        }
                        return files;
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, this.FullName);
                    }
                    catch (SeagullCloudException)
                    {
                        throw;
                    }
                }, cancelToken);
        }

        /// <summary>
        /// Gets a WebDav_FolderInfo object representing information about the current directory instance.
        /// </summary>
        public override RepositoryFolderInfo DirectoryInfo
        {
            internal set
            {
                // A value of any other RepositoryFolderInfo type is ignored, and the cached value
                // stays as it was.
                if (value is WebDav_FolderInfo)
                {
                    this._folderInfo = value as WebDav_FolderInfo;
                }
            }
            get
            {
                // Loads lazily, which sends a request and throws folder-not-found if the folder no
                // longer exists.
                if (_folderInfo == null)
                {
                    this.RefreshObject();
                }
                return _folderInfo;
            }
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        public override void Create()
        {
            // Nothing happens if the full path already exists.
            if (_davClient.ObjectExists(_url))
            {
                return;
            }

            // Walks the path from the base address downward, checking each level and creating only
            // the missing ones. For a path /a/b/, it checks a/ under the base and then a/b/
            // beneath it.
            string currentUri = WebDavClient.GetBaseURLFromURL(this._url) + "/";
            Uri uri = new Uri(_url);
            string path = uri.LocalPath;
            string fullpath = path.TrimStart(new char[] { '/' });
            string[] items = fullpath.Split(new char[] { '/' });
            foreach (string foldername in items)
            {
                currentUri = string.Format("{0}{1}/", currentUri, foldername);
                if (!_davClient.ObjectExists(currentUri))
                {
                    _davClient.CreateCollection(currentUri);
                }
            }
        }

        /// <summary>
        /// Moves the folder asynchronously to a specified location.
        /// </summary>
        /// <param name="destination">The path to move to.</param>
        /// <param name="overwrite">Specify whether to overwrite if another file with the same name exists in the destination location</param>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override void MoveTo(string destination, bool overwrite, System.Threading.CancellationToken? cancelToken)
        {
            // Cloud and WebDAV addresses are converted to http or https first, so both ends can be
            // compared as web URLs.
            if (Path.HasWebDavPrefix(destination) || Path.HasCloudPrefix(destination))
            {
                destination = GetHttpAddressFromWebDavUri(destination);
            }

            string destinationBaseUri = WebDavClient.GetBaseURLFromURL(destination);
            string originalBaseUri = WebDavClient.GetBaseURLFromURL(_url);


            // Check if the destination location is relative.
            if (destinationBaseUri == null)
            {
                destination = GetFullUrlFromRelativeUrl(_url.Trim(new char[] { '/' }), destination);
                destinationBaseUri = WebDavClient.GetBaseURLFromURL(destination);
            }

            // The source and destination need to reside on the same host.
            if (!originalBaseUri.Equals(destinationBaseUri, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new RepositoryException("Can not move to another host.");
            }

            // Only the move itself goes through AsyncTaskHelper; the host checks above run first
            // and throw directly to the caller.
            AsyncTaskHelper.RunActionAsync(() =>
            {
                // Client exceptions are mapped this way: FileNotFoundException to not-found,
                // IOException to destination-exists, SeagullCloudException passed unchanged, and
                // anything else to a generic move failure.
                try
                {
                    // The destination gets a trailing slash because it names a collection. On
                    // success, UpdateName and RefreshObject point this object at the new address
                    // and reload its details.
                    this._davClient.MoveFile(_url, destination + "/", overwrite);
                    this.UpdateName(destination);
                    this.RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, this.FullName);
                }
                catch (IOException)
                {
                    throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
                }
                catch (SeagullCloudException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw new RepositoryException("Could not move file. Please make sure that the destination folder exists and is writable.");
                }
            }, cancelToken);
        }

        /// <summary>
        /// Deletes the folder.
        /// </summary>
        /// <param name="recursive">Specifies whether all files and sub-folders need to be deleted</param>
        public override void Delete(bool recursive)
        {
            // Both listings are read before any deletion, so the emptiness check and the recursive
            // loops all work from the same snapshot.
            RepositoryFileCollection files = this.GetFiles();
            RepositoryFolderCollection folders = this.GetFolders();

            // If recursive, delete all the files and folders.
            if (recursive)
            {
                foreach (RepositoryFile file in files)
                {
                    file.Delete();
                }
                foreach (RepositoryFolder folder in folders)
                {
                    // Subfolders are deleted depth-first with the same flag, after this folder's
                    // files are gone.
                    folder.Delete(recursive);
                }
            }
            else
            {
                // If not recursive, check whether there are files or subfolders and throw an exception if a file or folder is found.
                if (files.Count > 0 || folders.Count > 0)
                {
                    throw new RepositoryException(string.Format(Resources.Msg_Repository_FolderContainsObjects, FullName));
                }

            }
            // The folder itself is removed last. Clearing _folderInfo makes the next DirectoryInfo
            // read go back to the server through RefreshObject.
            this._davClient.Delete(this._url);
            _folderInfo = null;
        }

        /// <summary>
        /// Checks whether the object exists or not.
        /// </summary>
        /// <param name="cancelToken">Structure to cancel the action</param>
        public override bool Exists(System.Threading.CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<bool>(() =>
            {
                return _davClient.ObjectExists(this._url);
            }, cancelToken);
        }

        /// <summary>
        /// Gets the permissions of the current user on the current folder.
        /// </summary>
        public override RepositoryItemPermissions GetPermissions(System.Threading.CancellationToken? cancelToken)
        {
            // Permissions are probed by attempting real operations rather than read from the
            // server, and a missing folder yields None.
            RepositoryItemPermissions permissions = RepositoryItemPermissions.None;

            if (!_davClient.ObjectExists(this._url))
            {
                return permissions;
            }

            // Check if we can list files and folders
            try
            {
                // A successful listing grants Read; any failure is swallowed and leaves Read
                // unset.
                _davClient.ListFolder(this._url);
                permissions = permissions | RepositoryItemPermissions.Read;
            }
            catch
            {
            }

            
            // Check if we can create files and folders
            try
            {
                // Write is probed by uploading a one-byte file with a random name and then
                // deleting it. Because _url ends with a slash, the name resolves inside the
                // folder. Write stays granted even if the later delete fails.
                string randomFileName = System.IO.Path.GetRandomFileName();
                string newFile = new Uri(new Uri(this._url), randomFileName).ToString();
                this._davClient.UploadFile(newFile, new byte[1]);
                permissions = permissions | RepositoryItemPermissions.Write;
                this._davClient.Delete(newFile);
            }
            catch
            {
            }
            

            return permissions;
        }

        /// <summary>
        /// Fetches the folder's description on first use and caches it. A missing folder becomes a
        /// folder-not-found error, and nothing is cached.
        /// </summary>
        private WebDavObject DavObject
        {
            get
            {
                if (this._davObject == null)
                {
                    try
                    {
                        this._davObject = _davClient.GetFileObject(this._url);
                    }
                    catch (FileNotFoundException)
                    {
                        throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_FolderNotFound, this.FullName);
                    }
                }

                return this._davObject;
            }
        }


        /// <summary>
        /// Updates the internal variables to reflect the object properties.
        /// </summary>
        public override void Refresh(System.Threading.CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                this.RefreshObject();
            }, cancelToken);
        }

        /// <summary>
        /// Reads and refreshes the internal properties.
        /// </summary>
        private void RefreshObject()
        {
            // Both caches are cleared before the reload so DavObject really queries the server. If
            // the folder is gone, the exception leaves _folderInfo null.
            this._folderInfo = null;
            this._davObject = null;
            _folderInfo = new WebDav_FolderInfo(this.DavObject);
        }

        /// <summary>
        /// Uses standard URI resolution: a plain name replaces the last segment, while a value
        /// starting with "/" replaces the whole path. originalUrl must be absolute.
        /// </summary>
        private string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            Uri baseUri = new Uri(originalUrl);
            return new Uri(baseUri, relativeUrl).ToString();
        }

        private string GetHttpAddressFromWebDavUri(string webdavUri)
        {
            string prefix = string.IsNullOrEmpty(this._prefix)
                ? (Path.HasCloudPrefix(webdavUri) ? "cloud://" : "webdav://")
                : this._prefix;
            if (this.Settings.Connection != null && this.Settings.Connection.UseSecureConnectionIfPossible)
            {
                return webdavUri.Replace(prefix.TrimEnd('/'), "https:");
            }
            else
            {
                return webdavUri.Replace(prefix.TrimEnd('/'), "http:");
            }
        }

        internal static string GetWebDavUriFromHttpAddress(string httpAddress)
        {
            if (httpAddress.StartsWith("https:"))
            {
                return httpAddress.Replace("https:", "cloud:");
            }
            else
            {
                return httpAddress.Replace("http:", "cloud:");
            }
        }

        private void UpdateName(string uri)
        {
            // Prefixed addresses record their prefix before conversion, because
            // GetHttpAddressFromWebDavUri reads it. Plain http or https addresses are used as the
            // URL as they are, and FullName is set to their cloud: form.
            if (Path.HasWebDavPrefix(uri) || Path.HasCloudPrefix(uri))
            {
                if (Path.HasCloudPrefix(uri))
                {
                    this._prefix = "cloud://";
                }
                else
                {
                    this._prefix = "webdav://";
                }
            
                this._url = this.GetHttpAddressFromWebDavUri(uri);
            }
            else if (uri.StartsWith("http"))
            {
                this._url = uri;
                this.FullName = GetWebDavUriFromHttpAddress(uri);
            }

            // The trailing slash makes listings, the self-comparison in GetFolders and relative
            // URI resolution all treat _url as a collection.
            if (!this._url.EndsWith("/"))
            {
                this._url += "/";
            }

            // Name is taken from the local path of the address passed in, with the trailing slash
            // trimmed first, so "/a/b/" is handed over as "/a/b".
            Uri path = new Uri(uri);
            this.Name = Path.GetFileName(path.LocalPath.TrimEnd('/'));
        }
    }
}
