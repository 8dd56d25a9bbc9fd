/*
 * Adapts a System.IO.FileInfo to the repository's file-info model by copying its name and full
 * path and forwarding timestamps and length to it. An instance built from a FileInfo is marked
 * supported and serves as its own Local view. A default-constructed instance has no FileInfo
 * behind it, so its overridden properties throw NotSupportedException. The explicit
 * ILocalFile_FileInfo members read and write the wrapped FileInfo without checking that flag.
 */
using System;
using System.Linq;
using Seagull.Repository.Interfaces;
using System.IO;
using Seagull.Framework.Utility;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Common;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.FileSystem
{
    internal class FileSystem_FileInfo : RepositoryFileInfo, ILocalFile_FileInfo
    {
        /// <summary>
        /// Wrapped FileInfo. It stays null after the default constructor until UpdateFileInfo
        /// assigns one.
        /// </summary>
        private FileInfo _info;
        /// <summary>
        /// Only the FileInfo constructor sets this to true. Each overridden property checks it
        /// before touching _info.
        /// </summary>
        private bool _supported;        

        #region Constructors

        /// <summary>
        /// Default constructor creating an instance that is not attached to a file.
        /// </summary>
        public FileSystem_FileInfo()
        {
            
        }

        /// <summary>
        /// Constructor for creating a FileSystem_FileInfo from a System.IO.FileInfo object
        /// </summary>
        public FileSystem_FileInfo(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                // A null FileInfo is rejected here, so a supported instance always has a non-null
                // _info.
                throw new ArgumentNullException();
            }
            _info = fileInfo;
            _supported = true;
            // Name and FullName are copied once from the FileInfo. Only UpdateFileInfo copies them
            // again.
            Name = _info.Name;
            FullName = _info.FullName;
            // set this instance as the local file info object
            this.Local = this; 
        }
        
        #endregion

        /// <summary>
        /// Replaces the wrapped FileInfo and copies its names again, but leaves _supported and
        /// Local as they were. A null argument fails with NullReferenceException when Name is read.
        /// </summary>
        internal void UpdateFileInfo(FileInfo info)
        {            
            _info = info;            
            Name = _info.Name;
            FullName = _info.FullName;
        }


        #region Public Properties
        /// <summary>
        /// The setter writes through FileInfo, so the new timestamp is applied to the file itself
        /// and not only to this object.
        /// </summary>
        public override DateTime LastAccessTime
        {
            get
            {
                if (_supported)
                {
                    return _info.LastAccessTime;
                }
                throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
            }
            set
            {
                if (_supported)
                {
                    _info.LastAccessTime = value;
                }
                else
                {
                    throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
                }
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                if (_supported)
                {
                    return _info.CreationTime;
                }
                throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
            }
            set
            {
                if (_supported)
                {
                    _info.CreationTime = value;
                }
                else
                {
                    throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
                }
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                if (_supported)
                {
                    return _info.LastWriteTime;
                }
                throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
            }
            set
            {
                if (_supported)
                {
                    _info.LastWriteTime = value;
                }
                else
                {
                    throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
                }
            }
        }

        /// <summary>
        /// Read-only. FileInfo.Length throws FileNotFoundException when the file is missing or the
        /// path is a directory.
        /// </summary>
        public override long Length
        {
            get
            {
                if (_supported)
                {
                    return _info.Length;
                }
                throw new NotSupportedException(Resources.Msg_PropertyNotSupportedInFileSystem);
            }
        }
        #endregion

        #region Explicit Instance

        /// <summary>
        /// Unlike the overridden properties, these explicit members do not check _supported. On a
        /// default-constructed instance _info is null, so they throw NullReferenceException.
        /// </summary>
        DateTime ILocalFile_FileInfo.CreationTimeUtc 
        {
            get
            {
                return _info.CreationTimeUtc; 
            }
            set
            {
                _info.CreationTimeUtc = value; 
            }
        }

        string ILocalFile_FileInfo.DirectoryName 
        {
            get
            {
                return _info.DirectoryName;                     

            }
        }

        DateTime ILocalFile_FileInfo.LastAccessTimeUtc 
        {
            get
            {
                return _info.LastAccessTimeUtc;
            }
            set
            {
                _info.LastAccessTimeUtc = value;
            }
        }

        DateTime ILocalFile_FileInfo.LastWriteTimeUtc 
        {
            get
            {
                return _info.LastWriteTimeUtc;
            }
            set
            {
                _info.LastWriteTimeUtc = value;
            }
        }

        /// <summary>
        /// Lets a caller holding the ILocalFile_FileInfo view test whether the overridden
        /// properties will work before using them.
        /// </summary>
        bool ILocalFile_FileInfo.Supported 
        {
            get
            {
                return _supported;
            }
        }        
        #endregion
    }
}
