/*
 * Defines the abstract base for files in every repository type, along with the factory that picks
 * the concrete class from a path's prefix. FromPath checks prefixes in a fixed order, sends
 * cloud-style prefixes through an account-type lookup, and treats anything it does not recognise
 * as a local file-system path. Each token-taking abstract operation has a public overload without
 * the token that passes null, so concrete classes implement only the token form. Undelete,
 * ExistsOrReserved and GenerateDocumentInformation carry default behaviour that subclasses may
 * override.
 */
using Seagull.Framework;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Repositories.AmazonS3;
using Seagull.Repository.Repositories.Dropbox;
using Seagull.Repository.Repositories.FileSystem;
using Seagull.Repository.Repositories.Librarian;
using Seagull.Repository.Repositories.OneDrive;
using Seagull.Repository.Repositories.WebDav;
using Seagull.Services.StorageSite.Accounts;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Seagull.Repository
{
    public abstract class RepositoryFile : RepositoryItem
    {
        #region File System

        #region Factory

        public static RepositoryFile FromPath(string uriPath, RepositorySettings settings)
        {
            // Null and empty paths are both rejected, with an ArgumentNullException that names no
            // parameter.
            if (string.IsNullOrEmpty(uriPath))
            {
                throw new ArgumentNullException();
            }

            if (Path.HasFilePrefix(uriPath))
            {
                Uri u = new Uri(uriPath);
                return new FileSystem_File(u.LocalPath, settings);
            }
            if (Path.HasLibPrefix(uriPath))
            {
                return new Librarian_File(uriPath, settings);
            }
            if (Path.HasFTPPrefix(uriPath))
            {
                return new Repositories.Ftp.Ftp_File(uriPath, settings);
            }
            if (Path.HasSFTPPrefix(uriPath))
            {
                return new Repositories.SFTP.SFTP_File(uriPath, settings);
            }
            // Within this branch, the class comes from the account type resolved for the path, not
            // from which of these prefixes matched.
            if (Path.HasDropboxPrefix(uriPath) || Path.HasWebDavPrefix(uriPath) || Path.HasAmazonS3Prefix(uriPath) || Path.HasOneDrivePrefix(uriPath) || Path.HasCloudPrefix(uriPath))
            {
                StorageAccountType accountType = Repository.GetCloudAccountType(uriPath);

                switch (accountType)
                {
                    case StorageAccountType.AmazonS3:
                        return new AmazonS3_File(uriPath, settings);
                    case StorageAccountType.Dropbox:
                        return new Dropbox_File(uriPath, settings);
                    case StorageAccountType.OneDrive:
                        return new OneDrive_File(uriPath, settings);
                    case StorageAccountType.WebDav:
                        return new WebDav_File(uriPath, settings);
                    default:
                        // An account type without a case here fails, with the account name taken
                        // from the path.
                        throw new RepositoryException(Properties.Resources.Msg_UnknownCloudAccount, Repository.GetAccountNameFromUriString(uriPath));
                }
            }

            // Anything without a recognised prefix, such as "C:\data\a.txt" or a relative path, is
            // handled as a local file-system path.
            return new FileSystem_File(uriPath, settings);
        }

        #endregion

        internal RepositoryFile(string name, RepositorySettings options) : base(name, options)
        {
            // Every file created through this base starts with Reset set to true.
            this.Reset = true;
        }

        #endregion

        private bool _reset = true;

        /// <summary>
        /// Plain flag with no side effects when read or written.
        /// </summary>
        public bool Reset
        {
            get
            {
                return _reset;
            }
            set
            {
                _reset = value;
            }
        }

        #region Abstract Members

        #region Common

        public abstract string Comment
        {
            get;
        }

        /// <summary>
        /// The setter is internal, so only code inside this assembly can replace a file's cached
        /// info.
        /// </summary>
        public abstract RepositoryFileInfo FileInfo
        {
            get;
            internal set;
        }

        public abstract bool Hidden
        {
            get;
            internal set;
        }

        public abstract string TargetName
        {
            get;
        }

        #endregion

        #region Get File Info

        /// <summary>
        /// Refreshes the file's cached information; the overload below calls it with no cancel
        /// token.
        /// </summary>
        public abstract void Refresh(CancellationToken? cancelToken);

        public void Refresh()
        {
            Refresh(null);
        }

        #endregion

        #region Reading

        public abstract byte[] ReadAllBytes(CancellationToken? cancelToken);

        public byte[] ReadAllBytes()
        {
            return ReadAllBytes(null);
        }

        /// <summary>
        /// The overload below passes a null token and keeps the caller's shareRead choice, which
        /// defaults to true.
        /// </summary>
        public abstract string ReadAllText(System.Text.Encoding encoding, CancellationToken? cancelToken, bool shareRead = true);

        public string ReadAllText(System.Text.Encoding encoding, bool shareRead = true)
        {
            return ReadAllText(encoding, null, shareRead);
        }

        #endregion

        #region Writing

        public abstract void WriteAllText(string data, System.Text.Encoding encoding, CancellationToken? cancelToken);

        public void WriteAllText(string data, System.Text.Encoding encoding)
        {
            WriteAllText(data, encoding, null);
        }

        public abstract void WriteAllBytes(byte[] data, CancellationToken? cancelToken);

        public void WriteAllBytes(byte[] data)
        {
            WriteAllBytes(data, null);
        }

        public abstract void AppendText(string data, System.Text.Encoding encoding, CancellationToken? cancelToken);

        public void AppendText(string data, System.Text.Encoding encoding)
        {
            AppendText(data, encoding, null);
        }

        public abstract void AppendBytes(byte[] data, CancellationToken? cancelToken);

        public void AppendBytes(byte[] data)
        {
            AppendBytes(data, null);
        }

        public abstract string Rename(string newFileName, CancellationToken? cancelToken, bool overwrite);

        /// <summary>
        /// Convenience overload that never overwrites an existing target and passes no token.
        /// </summary>
        public string Rename(string newFileName)
        {
            return Rename(newFileName, null, false);
        }

        public abstract RepositoryFile CopyTo(string destination, bool overwrite, CancellationToken? cancelToken);

        /// <summary>
        /// Passes the caller's overwrite choice with a null token.
        /// </summary>
        public RepositoryFile CopyTo(string destination, bool overwrite)
        {
            return CopyTo(destination, overwrite, null);
        }

        public abstract void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken);

        public void MoveTo(string destination, bool overwrite)
        {
            MoveTo(destination, overwrite, null);
        }

        public abstract void Delete(CancellationToken? cancelToken);

        public void Delete()
        {
            Delete(null);
        }

        public abstract bool Lock();

        public abstract void Unlock();

        #endregion

        /// <summary>
        /// Unless a subclass overrides it, undeleting is not supported and throws.
        /// </summary>
        public virtual void Undelete(CancellationToken? cancelToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// By default this is the same as Exists; subclasses can override it to also count items
        /// that are reserved.
        /// </summary>
        public virtual bool ExistsOrReserved(CancellationToken? cancelToken)
        {
            return Exists(cancelToken);
        }
        #endregion

        #region Concrete Members

        #region Overridable Methods

        public virtual string GenerateDocumentInformation(IDocumentInformationFormatter formatter)
        {
            // A null formatter gives an empty string rather than an exception; otherwise the
            // formatter builds the text from this file.
            if (formatter != null)
            {
                return formatter.GenerateDocumentInformation(this);
            }

            return String.Empty;
        }
        #endregion

        #endregion
    }
}
