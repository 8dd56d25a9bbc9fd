/*
 * Presents one S3 object through the repository file interface. UpdateName splits the path into
 * region (set on the client), bucket and key, and rebuilds FullName from the scheme prefix, the
 * client's account name and the URI path. Each remote call runs through AsyncTaskHelper with the
 * caller's cancel token. File info is fetched on first use and cleared after writes and moves, so
 * the next access fetches it again. Appending downloads, joins and re-uploads the whole object,
 * and moving is a copy followed by a delete.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Seagull.CloudStorage.AmazonS3;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Helpers;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.AmazonS3
{
    /// <summary>
    /// A file (object) in an Amazon S3 bucket: amazon://account/region/bucket/key.
    /// </summary>
    internal class AmazonS3_File : RepositoryFile
    {
        /// <summary>
        /// May be shared: CopyTo gives it to the target file, whose UpdateName sets the client's
        /// Region. CopyTo therefore first requires the destination to be in the same region, so the
        /// shared Region does not change.
        /// </summary>
        private readonly AmazonS3Client _client;
        private AmazonS3_FileInfo _info;
        private string _prefix = string.Empty;
        private string _bucket = string.Empty;
        private string _key = string.Empty;

        public AmazonS3_File(string uri, RepositorySettings settings)
            : this(uri, settings, new AmazonS3Client(AmazonS3Client.GetAccountNameFromPath(uri)))
        {
        }

        /// <summary>
        /// UpdateName throws InvalidRepositoryPathException when the path has no bucket or no key,
        /// so a bucket-root path cannot become a file.
        /// </summary>
        public AmazonS3_File(string uri, RepositorySettings settings, AmazonS3Client client)
            : base(uri, settings)
        {
            _client = client;
            UpdateName(uri);
        }

        public override string Comment
        {
            get { return string.Empty; }
        }

        public override RepositoryFileInfo FileInfo
        {
            get
            {
                // The first access makes a remote call. If the object is gone, Refresh throws
                // RepositoryFileNotFoundException here.
                if (_info == null)
                    Refresh(null);
                return _info;
            }
            internal set
            {
                // Info of any other repository type is ignored, which leaves the cached value
                // unchanged.
                if (value is AmazonS3_FileInfo)
                    _info = (AmazonS3_FileInfo)value;
            }
        }

        public override bool Hidden
        {
            get { return false; }
            internal set { }
        }

        public override string TargetName
        {
            get { return FullName; }
        }

        public override bool Exists(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() => _client.ObjectExists(_bucket, _key), cancelToken);
        }

        public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
        {
            // Fixed rights with no remote call; the object's actual access is not checked.
            return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
        }

        public override void Refresh(CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                var o = _client.GetObject(_bucket, _key);
                // A null result from GetObject is reported as the repository's not-found error for
                // this file.
                if (o == null)
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                _info = new AmazonS3_FileInfo(o, _prefix);
            }, cancelToken);
        }

        public override byte[] ReadAllBytes(CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync(() =>
            {
                // The existence check comes first, so a missing object gives
                // RepositoryFileNotFoundException. It also means every read makes two remote
                // calls.
                if (!_client.ObjectExists(_bucket, _key))
                    throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, FullName);
                return _client.DownloadObject(_bucket, _key);
            }, cancelToken);
        }

        public override string ReadAllText(Encoding encoding, CancellationToken? cancelToken, bool shareRead = true)
        {
            // The whole object is read into memory, and shareRead has no effect here. This
            // StreamReader constructor detects byte order marks, so a mark in the data takes
            // precedence over the encoding passed in.
            using (var reader = new StreamReader(new MemoryStream(ReadAllBytes(cancelToken)), encoding))
                return reader.ReadToEnd();
        }

        public override void WriteAllBytes(byte[] data, CancellationToken? cancelToken)
        {
            AsyncTaskHelper.RunActionAsync(() =>
            {
                _client.UploadObject(_bucket, _key, data);
                // Clears the cached info so FileInfo fetches the new size and date on next access.
                _info = null;
            }, cancelToken);
        }

        public override void WriteAllText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            WriteAllBytes(TextBytes(data, encoding), cancelToken);
        }

        public override void AppendBytes(byte[] data, CancellationToken? cancelToken)
        {
            // A missing object is treated as empty. An append costs an existence check, a download
            // and a full upload, and holds old and new data in memory together.
            var old = Exists(cancelToken) ? ReadAllBytes(cancelToken) : new byte[0];
            var buffer = new byte[old.Length + data.Length];
            old.CopyTo(buffer, 0);
            data.CopyTo(buffer, old.Length);
            WriteAllBytes(buffer, cancelToken);
        }

        public override void AppendText(string data, Encoding encoding, CancellationToken? cancelToken)
        {
            // When appending to an existing object, encoding.GetBytes adds no preamble, so no byte
            // order mark lands mid-file. A new object goes through TextBytes and so starts with
            // the encoding's preamble, if it has one.
            AppendBytes(Exists(cancelToken) ? encoding.GetBytes(data) : TextBytes(data, encoding), cancelToken);
        }

        public override string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite)
        {
            // A bare or relative name is resolved against this file's full name, so a rename can
            // also move the object to another folder.
            MoveTo(ResolvePath(newFileName), overwrite, cancelToken);
            return FullName;
        }

        public override RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            return AsyncTaskHelper.RunFuncAsync<RepositoryFile>(() =>
            {
                destination = ResolvePath(destination);
                // The account is compared ordinally. A copy stays within one account and, by the
                // next check, one region, because the same client is used for source and target.
                if (!string.Equals(AmazonS3Client.GetAccountNameFromPath(destination), _client.AccountName))
                    throw new RepositoryException(Resources.Msg_AmazonS3_DestinationBelongsToDifferentAccount, FullName, destination);
                if (!string.Equals(AmazonS3Client.GetRegionFromPath(destination), _client.Region))
                    throw new RepositoryException(Resources.Msg_AmazonS3_CannotCopyToDifferentRegion, FullName, destination);

                // The target uses the same client and settings, and its constructor re-reads the
                // region, bucket and key from the destination.
                var target = new AmazonS3_File(destination, Settings, _client);
                // Without overwrite, an existing target stops the copy before any data is copied.
                if (!overwrite && _client.ObjectExists(target._bucket, target._key))
                    throw new RepositoryFileAlreadyExistsException(Resources.Msg_FileSystem_FileExists, destination);
                _client.CopyObject(_bucket, _key, target._bucket, target._key);
                return target;
            }, cancelToken);
        }

        public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
        {
            // If CopyTo throws, the delete below never runs, so the source is left in place.
            var target = (AmazonS3_File)CopyTo(destination, overwrite, cancelToken);
            AsyncTaskHelper.RunActionAsync(() => _client.DeleteObject(_bucket, _key), cancelToken);
            // This instance then refers to the destination, and its cached info is cleared because
            // it described the old object.
            UpdateName(target.FullName);
            _info = null;
        }

        public override void Delete(CancellationToken? cancelToken)
        {
            // The cached info is not cleared, so FileInfo can still return the deleted object's
            // last known values.
            AsyncTaskHelper.RunActionAsync(() => _client.DeleteObject(_bucket, _key), cancelToken);
        }

        /// <summary>S3 objects can't be locked.</summary>
        public override bool Lock()
        {
            return false;
        }

        public override void Unlock()
        {
        }

        private static byte[] TextBytes(string data, Encoding encoding)
        {
            using (var stream = new MemoryStream())
            {
                // StreamWriter writes the encoding's preamble before the text. It is disposed
                // before ToArray so all text is flushed; ToArray still works after the stream is
                // closed.
                using (var writer = new StreamWriter(stream, encoding))
                    writer.Write(data);
                return stream.ToArray();
            }
        }

        private void UpdateName(string path)
        {
            _prefix = Path.HasCloudPrefix(path) ? "cloud://" : "amazon://";
            // This sets the region on the client itself, which may be shared with other files.
            _client.Region = AmazonS3Client.GetRegionFromPath(path);
            _bucket = AmazonS3Client.GetBucketNameFromPath(path);
            _key = AmazonS3Client.GetS3ObjectNameFromPath(path);
            if (string.IsNullOrEmpty(_bucket) || string.IsNullOrEmpty(_key))
                throw new InvalidRepositoryPathException(Resources.Msg_FilePath_Invalid, path);
            FullName = $"{_prefix}{_client.AccountName}{new Uri(path).LocalPath}";
            Name = Path.GetFileName(path);
        }

        private string ResolvePath(string newFileName)
        {
            // Paths that already carry an S3 or cloud prefix are used unchanged.
            if (Path.HasAmazonS3Prefix(newFileName) || Path.HasCloudPrefix(newFileName))
                return newFileName;
            // Relative names resolve like URI references. With FullName ".../bkt/dir/a.txt",
            // "b.txt" gives ".../bkt/dir/b.txt" and "../x.txt" gives ".../bkt/x.txt". The path
            // part is then rejoined with this file's prefix and account.
            var destinationUri = new Uri(new Uri(FullName), newFileName);
            return $"{_prefix}{_client.AccountName}{destinationUri.LocalPath}";
        }
    }
}
