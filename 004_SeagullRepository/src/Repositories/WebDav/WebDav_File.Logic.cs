using Seagull.CloudStorage;
using Seagull.Drawing.Imaging;
using Seagull.Framework;
using Seagull.Repository.Caching;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Modeling;
using System;
using System.IO;
using System.Threading;

namespace Seagull.Repository.Repositories.WebDav
{
    internal class WebDav_File : RepositoryFile
    {
        /// <summary>
        /// Cached server object for _url; null until DavObject first loads it, and null again after
        /// RefreshObject clears it.
        /// </summary>
        WebDavObject _davObject;
        WebDavClient _davClient;
        /// <summary>
        /// The http or https address used for every client call; only UpdateName sets it.
        /// </summary>
        String _url;

        public WebDav_File(string url, RepositorySettings settings)
            : base(url, settings)
        {
            // Without settings, everything comes from the URI; otherwise the URI's settings are
            // merged into the supplied object, which then becomes Settings.
            if (settings == null)
            {
                Settings = RepositorySettings.FromUri(new Uri(url));
            }
            else
            {
                settings.MergeUriSettings(new Uri(url));
                Settings = settings;
            }

            _davClient = new WebDavClient();

            // Credentials and certificate revocation checks are assigned only when the matching
            // settings section exists; otherwise the client's own values are left untouched.
            if (Settings.Authorization != null)
            {
                _davClient.Username = Settings.Authorization.UserName;
                _davClient.Password = Settings.Authorization.Password;
            }

            if (Settings.Connection != null)
            {
                _davClient.CheckCRL = Settings.Connection.CheckCRL;
                _davClient.CheckOCSP = Settings.Connection.CheckOCSP;
            }

            // Runs after Settings is assigned because converting a webdav or cloud address reads
            // Settings.Connection to choose between https and http.
            UpdateName(url);
        }

        public override string Comment
        {
            get { throw new NotSupportedException(); }
        }

        WebDav_FileInfo  _fileInfo;
        public override RepositoryFileInfo FileInfo
        {
            get {

                // The first read triggers a server fetch through Refresh; if RefreshObject fails,
                // _fileInfo is left null, so the next read tries again.
                if (_fileInfo == null)
                {
                    Refresh();
                }

                return _fileInfo; 
            }
            internal set 
            {
                // The "as" cast stores null for any value that is not a WebDav_FileInfo, so the
                // next read refreshes from the server instead.
                _fileInfo = value as WebDav_FileInfo;
            }
        }

        public override bool Hidden
        {
            get { throw new NotSupportedException(); }
            internal set { throw new NotSupportedException(); }
        }

        public override string TargetName
        {
            // Reading this loads DavObject if it is not cached yet, so it can throw
            // RepositoryFileNotFoundException.
            get { return DavObject.FullUrl; }
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    // Clears both caches, fetches the server object again and rebuilds FileInfo.
                    RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        string _prefix = String.Empty;

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<byte[]>(() =>
            {
                try
                {
                    // Returns the whole file content as one byte array.
                    return _davClient.GetFile(_url);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        public override string ReadAllText(System.Text.Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            // The full content is downloaded first and then decoded in one step with the given
            // encoding.
            return encoding.GetString(ReadAllBytes(cancelToken));
        }

        public override void WriteAllText(string data, System.Text.Encoding encoding, CancellationToken? cancelToken)
        {
            WriteAllBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    // Unlike AppendBytes, this does not reload the cached metadata after the
                    // upload.
                    _davClient.UploadFile(_url, data);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        public override void AppendText(string data, System.Text.Encoding encoding, CancellationToken? cancelToken)
        {
            AppendBytes(encoding.GetBytes(data), cancelToken);
        }

        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    _davClient.AppendData(_url, data);
                    // Reloads metadata so that FileInfo reflects the file after the append.
                    RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
            }, cancelToken);
        }

        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            // The new name goes through MoveTo, so a bare name such as "b.txt" resolves against
            // the current URL into the same folder, and the returned FullName is the cloud form of
            // the new address.
            MoveTo(newFileName, overwrite, cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (Path.HasWebDavPrefix(destination) || Path.HasCloudPrefix(destination))
            {
                destination = this.GetHttpAddressFromWebDavUri(destination);
            }

            string destinationBaseURL = WebDavClient.GetBaseURLFromURL(destination);
            string currentBaseURL = WebDavClient.GetBaseURLFromURL(_url);

            if (destinationBaseURL == null)
            {
                destination = GetFullUrlFromRelativeUrl(_url, destination);
                destinationBaseURL = WebDavClient.GetBaseURLFromURL(destination);
            }

            // Copies stay on one server; base URLs are compared ignoring case, and this check runs
            // before any request is sent.
            if (!currentBaseURL.Equals(destinationBaseURL, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new RepositoryException("Can not move to another host.");
            }

            return AsyncTaskHelper.RunFuncAsync<RepositoryFile>(() =>
            {
                try
                {
                    _davClient.CopyFile(_url, destination, overwrite);
                    // The copy comes back as a new object built with the same Settings; this
                    // object still points at the source.
                    return new WebDav_File(destination, Settings);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
                catch (IOException)
                {
                    // FileNotFoundException derives from IOException, so it must stay caught above
                    // this handler; any other IOException is reported as the destination already
                    // existing.
                    throw new RepositoryFileAlreadyExistsException(Properties.Resources.Msg_FileSystem_FileExists, destination);
                }
                catch (SeagullCloudException)
                {
                    // Passes SeagullCloudException through unchanged, because the catch-all below
                    // would otherwise replace it with a generic RepositoryException.
                    throw;
                }
                catch (Exception)
                {
                    throw new RepositoryException("Could not move file. Please make sure that the destination folder exists and is writable.");
                }
            }, cancelToken);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // Resolves the destination and enforces the single-server rule the same way CopyTo
            // does.
            if (Path.HasWebDavPrefix(destination) || Path.HasCloudPrefix(destination))
            {
                destination = this.GetHttpAddressFromWebDavUri(destination);
            }

            string destinationBaseURL = WebDavClient.GetBaseURLFromURL(destination);
            string currentBaseURL = WebDavClient.GetBaseURLFromURL(_url);

            if (destinationBaseURL == null)
            {
                destination = GetFullUrlFromRelativeUrl(_url, destination);
                destinationBaseURL = WebDavClient.GetBaseURLFromURL(destination);
            }

            if (!currentBaseURL.Equals(destinationBaseURL, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new RepositoryException("Can not move to another host.");
            }

            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    _davClient.MoveFile(_url, destination, overwrite);
                    // After a successful move, this object is repointed: UpdateName receives the
                    // http destination, sets _url and stores its cloud form in FullName, and
                    // RefreshObject then loads metadata from the new location.
                    UpdateName(destination);
                    RefreshObject();
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
                catch (IOException)
                {
                    throw new RepositoryFileAlreadyExistsException(Properties.Resources.Msg_FileSystem_FileExists, destination);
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

        public override void Delete(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                try
                {
                    // Only the server is changed here; the cached DavObject and FileInfo are kept.
                    _davClient.Delete(_url);
                }
                catch (FileNotFoundException)
                {
                    throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                }
                catch(SeagullCloudException)
                {
                    throw;
                }
            }, cancelToken);
        }

        public override bool Lock()
        {
            // Lock and Unlock act on DavObject and load it first if it is not cached.
            return DavObject.Lock();
        }

        public override void Unlock()
        {
            DavObject.UnLock();
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            try
            {
                // Existence is tested by refreshing metadata; any exception, not only a missing
                // file, gives false, and on success FileInfo is left up to date.
                Refresh(cancelToken);
                return true;
            }
            catch
            {
            }
            return false;
        }
        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            RepositoryItemPermissions flags = RepositoryItemPermissions.None;
            
            try
            {
                // Read access is tested by downloading the full file content.
                ReadAllBytes(cancelToken);
                flags |= RepositoryItemPermissions.Read;
            }
            catch
            {
            }

            try
            {
                string randomFileName = System.IO.Path.GetRandomFileName();
                string newFileUrl = new Uri(new Uri(_url), randomFileName).ToString();
                _davClient.UploadFile(newFileUrl, new byte[]{0});
                // Write is flagged before the delete, so a failed cleanup still reports write
                // access; a failure in either test just leaves that flag out.
                flags |= RepositoryItemPermissions.Write;
                _davClient.Delete(newFileUrl);
            }
            catch
            {
            }

            return flags;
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

        #region Properties

        private WebDavObject DavObject
        {
            get
            {
                // Loaded on first access and cached until RefreshObject clears it.
                if (_davObject == null)
                {
                    try
                    {
                        _davObject = _davClient.GetFileObject(_url);
                    }
                    catch(FileNotFoundException)
                    {
                        throw new RepositoryFileNotFoundException(Properties.Resources.Msg_FileSystem_FileNotFound, FullName);
                    }
                }
                return _davObject;
            }
        }

        private void RefreshObject()
        {
            // Clearing _davObject before reading DavObject forces a new fetch; if that fetch
            // throws, both caches stay null.
            _fileInfo = null;
            _davObject = null;
            _fileInfo = new WebDav_FileInfo(DavObject);
        }

        private string GetFullUrlFromRelativeUrl(string originalUrl, string relativeUrl)
        {
            Uri originalUri = new Uri(originalUrl);
            // Standard relative resolution against the file's own URL, so a plain name lands in
            // the file's folder.
            return new Uri(originalUri, relativeUrl).ToString();
        }

        private string GetHttpAddressFromWebDavUri(string webdavUri)
        {
            string prefix = Path.HasCloudPrefix(webdavUri) ? "cloud://" : "webdav://";
            if (Settings.Connection != null && Settings.Connection.UseSecureConnectionIfPossible)
            {
                return webdavUri.Replace(prefix.TrimEnd('/'), "https:");
            }
            else
            {
                return webdavUri.Replace(prefix.TrimEnd('/'), "http:");
            }
        }

        private void UpdateName(string uri)
        {
            // For webdav or cloud URIs only _url is derived; for http addresses _url is the
            // address itself and FullName becomes its cloud form.
            if (Path.HasWebDavPrefix(uri) || Path.HasCloudPrefix(uri))
            {
                if (Path.HasCloudPrefix(uri))
                {
                    _prefix = "cloud://";
                }
                else
                {
                    _prefix = "webdav://";
                }
                _url = GetHttpAddressFromWebDavUri(uri);
            }
            else if (uri.StartsWith("http"))
            {
                _url = uri;
                FullName = GetWebDavUriFromHttpAddress(uri);
            }

            Uri absUri = new Uri(uri);
            Name = Path.GetFileName(absUri.LocalPath);
        }

        #endregion
    }
}
