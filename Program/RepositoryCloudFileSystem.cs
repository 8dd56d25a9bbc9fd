using System;
using Seagull.Repository.FileTargets;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using RepositoryPath = Seagull.Repository.Path;

namespace Program
{
    internal static partial class Program
    {
        /// <summary>
        /// The file system of a webdav://, amazon://, dropbox://, onedrive:// or cloud:// path, chosen by its account's type
        /// in the account store (SEAGULL_CLOUD_ACCOUNTS); null for other paths.
        /// </summary>
        private static FileSystem CloudFileSystemOf(string path)
        {
            // Checked first, so any other path gives null before it is parsed as a URI or looked
            // up in the account store.
            if (!RepositoryPath.HasWebDavPrefix(path) && !RepositoryPath.HasAmazonS3Prefix(path) && !RepositoryPath.HasDropboxPrefix(path)
                && !RepositoryPath.HasOneDrivePrefix(path) && !RepositoryPath.HasCloudPrefix(path))
                return null;
            var uri = new Uri(path);
            switch (new CloudAccountVault().GetAccountInformation(uri.Authority).AccountType)
            {
                case StorageAccountType.WebDav: return new WebDavFileSystem { Host = uri.Host, Port = uri.Port, AccountName = uri.Authority };
                case StorageAccountType.AmazonS3: return new AmazonS3FileSystem { AccountName = uri.Authority };
                case StorageAccountType.Dropbox: return new DropboxFileSystem { AccountName = uri.Authority };
                case StorageAccountType.OneDrive: return new OneDriveFileSystem { AccountName = uri.Authority };
                // An account type with no file system here gives null, just as a non-cloud path
                // does.
                default: return null;
            }
        }
    }
}
