using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository
{
    /// <summary>
    /// The properties of a repository folder; each repository's own properties are reached through its facet
    /// (<see cref="Local"/>, <see cref="Ftp"/>...), which is null for the other repositories.
    /// </summary>
    public class RepositoryFolderInfo
    {
        public virtual string Name { get; protected set; }

        public virtual string FullName { get; protected set; }

        public virtual DateTime LastWriteTime { get; set; }

        public virtual DateTime CreationTime { get; set; }

        public virtual DateTime LastAccessTime { get; set; }

        public ILocalFile_FolderInfo Local { get; protected set; }

        public IFtp_FolderInfo Ftp { get; protected set; }

        public ISftp_FolderInfo SFtp { get; protected set; }

        public IWebDav_FolderInfo WebDav { get; protected set; }

        public IDropbox_FolderInfo Dropbox { get; protected set; }

        public IOneDrive_FolderInfo OneDrive { get; protected set; }

        public IAmazonS3_FolderInfo AmazonS3 { get; protected set; }

        public ILibrarian_FolderInfo Librarian { get; protected set; }

        /// <summary>Properties that callers attach to the folder (e.g. a watcher of it).</summary>
        public CustomProperties Custom { get; } = new CustomProperties();
    }
}
