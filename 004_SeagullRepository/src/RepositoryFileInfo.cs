using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository
{
    /// <summary>
    /// The properties of a repository file; each repository's own properties are reached through its facet
    /// (<see cref="Local"/>, <see cref="Ftp"/>...), which is null for the other repositories.
    /// </summary>
    public class RepositoryFileInfo
    {
        public virtual string Name { get; protected set; }

        public virtual string FullName { get; protected set; }

        public virtual DateTime LastWriteTime { get; set; }

        public virtual DateTime CreationTime { get; set; }

        public virtual DateTime LastAccessTime { get; set; }

        public virtual long Length { get; protected set; }

        public ILocalFile_FileInfo Local { get; protected set; }

        public IFtp_FileInfo Ftp { get; protected set; }

        public ISFtp_FileInfo SFtp { get; protected set; }

        public IWebDav_FileInfo WebDav { get; protected set; }

        public IDropbox_FileInfo Dropbox { get; protected set; }

        public IOneDrive_FileInfo OneDrive { get; protected set; }

        public IAmazonS3_FileInfo AmazonS3 { get; protected set; }

        public ILibrarian_FileInfo Librarian { get; protected set; }

        /// <summary>Properties that callers attach to the file.</summary>
        public CustomProperties Custom { get; } = new CustomProperties();
    }
}
