using System;

namespace Seagull.Repository
{
    /// <summary>
    /// Flags used with repository item watchers.
    /// </summary>
    [Flags]
    public enum RepositoryNotifyFilters
    {
        /// <summary>
        /// The name of the filename.
        /// </summary>
        FileName = 1,

        /// <summary>
        /// The name of the directory.
        /// </summary>
        DirectoryName = 2,

        /// <summary>
        /// (Defined, but not implemented) The attributes.
        /// </summary>
        Attributes = 4,

        /// <summary>
        /// (Defined, but not implemented) The size.
        /// </summary>
        Size = 8,

        /// <summary>
        /// The last time the file was changed.
        /// </summary>
        LastWrite = 16,

        /// <summary>
        /// (Defined, but not implemented) The last time the file was opened.
        /// </summary>
        LastAccess = 32,

        /// <summary>
        /// (Defined, but not implemented) the creation of the file.
        /// </summary>
        CreationTime = 64,
        
        /// <summary>
        /// The security settings of the file or folder.
        /// </summary>
        Security = 256
    }

    /// <summary>
    /// Permissions for items.
    /// </summary>
    [Flags]
    public enum RepositoryItemPermissions
    {
        /// <summary>
        /// Denies all access.
        /// </summary>
        None = 0x0,
        
        /// <summary>
        /// Read permission.
        /// </summary>
        Read = 0x1,
        
        /// <summary>
        /// Write/modify permisssion.
        /// </summary>
        Write = 0x2,
    }
}
