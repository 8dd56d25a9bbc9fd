/*
 * Abstract base for repositories. CreateInstance picks a concrete subclass from the prefix of a
 * URI string, and the instance methods forward folder and file listings to the root folder that
 * each subclass sets in its constructor. The prefix checks run in a fixed order: file, lib, ftp,
 * sftp, then the cloud prefixes. A string that matches none of them is opened as a local directory
 * path. Cloud strings are resolved by taking the account name after "://" and looking up its
 * account type.
 */
using System;
using System.Threading;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Repositories.Ftp;
using Seagull.Repository.Repositories.AmazonS3;
using Seagull.Repository.Repositories.OneDrive;
using Seagull.Repository.Repositories.Dropbox;
using Seagull.Repository.Repositories.WebDav;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Librarian;
using Seagull.Repository.Repositories.SFTP;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Path = Seagull.Repository.RepositoryPath;
using System.Text.RegularExpressions;


namespace Seagull.Repository
{
    public abstract class Repository
    {
        protected RepositoryFolder _rootFolder;

        public static Repository CreateInstance(string uriString, RepositorySettings settings)
        {
            // Null and empty strings are both rejected with ArgumentNullException before any
            // prefix check.
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentNullException();
            }

            // UriString with file system uri
            if (Path.HasFilePrefix(uriString))
            {
                // File-prefixed strings are parsed as a Uri, so the repository checks the local
                // path rather than the raw text.
                Uri uri = new Uri(uriString);
                return new FileSystem_Repository(uri, settings);
            }
            // UriString with lib:// prefix
            if (Path.HasLibPrefix(uriString))
            {
                return new Librarian_Repository(uriString, settings);
            }
            // UriString with ftp:// prefix
            if (Path.HasFTPPrefix(uriString))
            {
                return new Ftp_Repository(uriString, settings);
            }
            // UriString with sftp:// prefix
            if (Path.HasSFTPPrefix(uriString))
            {
                return new SFTP_Repository(uriString, settings);
            }
            // UriString with cloud prefix
            if (Path.HasDropboxPrefix(uriString) || Path.HasWebDavPrefix(uriString) || Path.HasAmazonS3Prefix(uriString) || Path.HasOneDrivePrefix(uriString) || Path.HasCloudPrefix(uriString))
            {
                // Return the proper cloud repository
                var accountType = GetCloudAccountType(uriString);
                // The concrete cloud repository depends on the stored account type, not on which
                // prefix the string carries.
                switch (accountType)
                {
                    case Seagull.Services.StorageSite.Accounts.StorageAccountType.AmazonS3: return new AmazonS3_Repository(uriString, settings);
                    case Seagull.Services.StorageSite.Accounts.StorageAccountType.Dropbox: return new Dropbox_Repository(uriString, settings);
                    case Seagull.Services.StorageSite.Accounts.StorageAccountType.OneDrive: return new OneDrive_Repository(uriString, settings);
                    case Seagull.Services.StorageSite.Accounts.StorageAccountType.WebDav: return new WebDav_Repository(uriString, settings);
                    // An account that cannot be named, which gives StorageAccountType.None, or of
                    // any other type ends here with a RepositoryException.
                    default:
                        throw new RepositoryException("Unknown cloud account {0}", GetAccountNameFromUriString(uriString));
                }
            }
            // UriString without a URI prefix is a file
            return new FileSystem_Repository(uriString, settings);
        }

        /// <summary>
        /// Only stores the URI; the subclass constructor must set _rootFolder, or the listing
        /// methods will throw.
        /// </summary>
        internal Repository(string uri)
        {
            URI = uri;
        }

        public virtual RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
        {
            SanityCheck();
            return _rootFolder.GetFolders(cancelToken);
        }

        /// <summary>
        /// Unlike the listing methods, this getter does no SanityCheck and may return null.
        /// </summary>
        public virtual RepositoryFolder RootFolder
        {
            get
            {
                return _rootFolder;
            }
        }

        public virtual RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
        {
            SanityCheck();
            return _rootFolder.GetFiles(filter, cancelToken);
        }

        public virtual RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
        {
            SanityCheck();
            return _rootFolder.GetFiles(cancelToken);
        }

        public virtual RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
        {
            SanityCheck();
            return _rootFolder.GetFiles(searchPattern, cancelToken);
        }

        public string URI
        {
            get;
            set;
        }

        /// <summary>
        /// Returns None for a missing or blank account name without touching the vault; otherwise
        /// it reads the account type from CloudAccountVault.
        /// </summary>
        internal static StorageAccountType GetCloudAccountType(string path)
        {
            string accountName = GetAccountNameFromUriString(path);

            if (string.IsNullOrWhiteSpace(accountName))
            {
                return StorageAccountType.None;
            }

            var accountVault = new CloudAccountVault();
            var accountInfo = accountVault.GetAccountInformation(accountName);
            return accountInfo.AccountType;
        }

        /// <summary>
        /// for example uri  = cloud://account/folder/file.txt
        /// Should return account
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string GetAccountNameFromUriString(string uri)
        {
            Match match = Regex.Match(uri, @"://([^/]*)/*.*$", RegexOptions.CultureInvariant);
            if (match.Success)
                return match.Groups[1].Value;
            return null;
        }
      
        /// <summary>
        /// Guards each forwarded listing call so that a missing root fails with RepositoryException
        /// rather than a null reference.
        /// </summary>
        private void SanityCheck()
        {
            if (_rootFolder == null)
            {
                throw new RepositoryException("_root is null");
            }
        }
    }
}
