/*
 * Builds the watcher for a folder path, choosing the type from the path's prefix. Cloud paths are
 * chosen by the type of their account. Repositories without a watcher are refused with
 * NotSupportedException before anything is built. The chosen watcher then receives the settings
 * and the path, in that order.
 */
using System;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Repositories.AmazonS3;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Ftp;
using Seagull.Repository.Repositories.OneDrive;
using Seagull.Repository.Repositories.WebDav;
using Seagull.Services.StorageSite.Accounts;
using Pth = Seagull.Repository.Path;

namespace Seagull.Repository
{
    public abstract partial class RepositoryWatcher
    {
        /// <summary>
        /// Creates the watcher of a repository folder, choosing it by the URI prefix as
        /// <see cref="Repository.CreateInstance"/> does (a cloud URI by its account's type).
        /// </summary>
        /// <exception cref="NotSupportedException">The repository (Librarian, SFTP, Dropbox) has no watcher.</exception>
        public static RepositoryWatcher CreateInstance(string path, RepositorySettings settings)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            RepositoryWatcher watcher;
            // These prefixes are refused first, so the cloud branch below never sees a dropbox
            // prefix.
            if (Pth.HasLibPrefix(path) || Pth.HasSFTPPrefix(path) || Pth.HasDropboxPrefix(path))
                throw new NotSupportedException(path);
            if (Pth.HasFTPPrefix(path))
                watcher = new Ftp_Watcher();
            else if (Pth.HasWebDavPrefix(path) || Pth.HasAmazonS3Prefix(path) || Pth.HasOneDrivePrefix(path) || Pth.HasCloudPrefix(path))
            {
                // The account type, not the prefix, decides here. A cloud-prefixed path whose
                // account is Dropbox is still refused.
                switch (Repository.GetCloudAccountType(path))
                {
                    case StorageAccountType.AmazonS3: watcher = new AmazonS3_Watcher(); break;
                    case StorageAccountType.OneDrive: watcher = new OneDrive_Watcher(); break;
                    case StorageAccountType.WebDav: watcher = new WebDav_Watcher(); break;
                    case StorageAccountType.Dropbox: throw new NotSupportedException(path);
                    // An unknown account type throws with the account's name.
                    default: throw new RepositoryException(Properties.Resources.Msg_UnknownCloudAccount, Repository.GetAccountNameFromUriString(path));
                }
            }
            else
                watcher = new FileSystem_Watcher();

            // Unrecognised prefixes reach this point with a FileSystem_Watcher.
            watcher.RepositorySettings = settings;
            // A file: URI is stored as its local path, and every other path is kept as given.
            watcher.Path = Pth.HasFilePrefix(path) ? new Uri(path).LocalPath : path;
            return watcher;
        }
    }
}
