/*
 * Base of all repository folders. FromPath picks the concrete folder type from the path's prefix,
 * and for cloud paths from the type of account the path names. The abstract members are the
 * operations each repository supplies. Every overload without a token passes null to the
 * token-taking overload.
 */
using System;
using System.Threading;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Repositories.AmazonS3;
using Seagull.Repository.Repositories.Dropbox;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Ftp;
using Seagull.Repository.Repositories.Librarian;
using Seagull.Repository.Repositories.OneDrive;
using Seagull.Repository.Repositories.SFTP;
using Seagull.Repository.Repositories.WebDav;
using Seagull.Services.StorageSite.Accounts;

namespace Seagull.Repository
{
    /// <summary>
    /// A folder of a repository.
    /// </summary>
    public abstract class RepositoryFolder : RepositoryItem
    {
        /// <summary>
        /// The folder a path names, existing or not (the folder counterpart of <see cref="RepositoryFile.FromPath"/>).
        /// </summary>
        public static RepositoryFolder FromPath(string uriPath, RepositorySettings settings)
        {
            // Both null and "" throw, and no parameter name is given.
            if (string.IsNullOrEmpty(uriPath))
                throw new ArgumentNullException();
            if (Path.HasFilePrefix(uriPath))
                return new FileSystem_Folder(new Uri(uriPath).LocalPath, settings);
            if (Path.HasLibPrefix(uriPath))
                return new Librarian_Folder(uriPath, settings);
            if (Path.HasFTPPrefix(uriPath))
                return new Ftp_Folder(uriPath, settings);
            if (Path.HasSFTPPrefix(uriPath))
                return new SFTP_Folder(uriPath, settings);
            // Any cloud-style prefix leads here, and the prefix itself does not pick the type. The
            // account's type does, so a dropbox prefix naming a WebDAV account yields a
            // WebDav_Folder.
            if (Path.HasDropboxPrefix(uriPath) || Path.HasWebDavPrefix(uriPath) || Path.HasAmazonS3Prefix(uriPath) || Path.HasOneDrivePrefix(uriPath) || Path.HasCloudPrefix(uriPath))
            {
                switch (Repository.GetCloudAccountType(uriPath))
                {
                    case StorageAccountType.AmazonS3: return new AmazonS3_Folder(uriPath, settings);
                    case StorageAccountType.Dropbox: return new Dropbox_Folder(uriPath, settings);
                    case StorageAccountType.OneDrive: return new OneDrive_Folder(uriPath, settings);
                    case StorageAccountType.WebDav: return new WebDav_Folder(uriPath, settings);
                    // An account type outside the four handled ones throws, with the account's
                    // name in the message.
                    default: throw new RepositoryException(Properties.Resources.Msg_UnknownCloudAccount, Repository.GetAccountNameFromUriString(uriPath));
                }
            }
            // A path with no recognised prefix is treated as a plain file-system path.
            return new FileSystem_Folder(uriPath, settings);
        }

        /// <summary>
        /// Internal, so only types in this assembly can derive.
        /// </summary>
        internal RepositoryFolder(string name, RepositorySettings settings)
            : base(name, settings)
        {
        }

        public abstract RepositoryFolderCollection GetFolders(CancellationToken? cancelToken);

        public RepositoryFolderCollection GetFolders()
        {
            return GetFolders(null);
        }

        public abstract RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken);

        public abstract RepositoryFileCollection GetFiles(CancellationToken? cancelToken);

        public RepositoryFileCollection GetFiles()
        {
            // The cast selects the token overload. A bare null could also match the string pattern
            // overload.
            return GetFiles((CancellationToken?)null);
        }

        /// <summary>The files whose names match a wildcard pattern (* and ?).</summary>
        public abstract RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken);

        public RepositoryFileCollection GetFiles(string searchPattern)
        {
            return GetFiles(searchPattern, null);
        }

        public abstract RepositoryFolderInfo DirectoryInfo { get; internal set; }

        public abstract void Create();

        public abstract void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken);

        public abstract void Delete(bool recursive);

        public abstract void Refresh(CancellationToken? cancelToken);

        public void Refresh()
        {
            Refresh(null);
        }
    }
}
