/*
 * Presents a SeagullOneDriveFile as repository file information. Name, size and both timestamps
 * are read straight from the wrapped object, and the full name joins a prefix, the account name
 * and the object's path. Setting the name, full name or last write time throws
 * NotSupportedException.
 */
using System;
using Seagull.CloudStorage.OneDrive;
using IOneDrive_FileInfo = Seagull.Repository.Interfaces.IOneDrive_FileInfo;

namespace Seagull.Repository.Repositories.OneDrive
{
    internal class OneDrive_FileInfo : RepositoryFileInfo, IOneDrive_FileInfo
    {
        private SeagullOneDriveFile _obj;
        private string _prefix = string.Empty;

        public OneDrive_FileInfo(SeagullOneDriveFile obj, string accountName, string prefix)
        {
            this._obj = obj;
            this._prefix = prefix;
            this.Supported = true;
            this.AccountName = accountName;
            // The instance registers itself as its own OneDrive view, so callers reaching that
            // member get this same object.
            this.OneDrive = this;
        }

        /// <summary>
        /// Leaves _obj null, so reading FullName, Name, Length or either timestamp throws a
        /// NullReferenceException.
        /// </summary>
        public OneDrive_FileInfo()
        {

        }
        public SeagullOneDriveFile RawObject
        {
            get { return this._obj; }
        }

        public override string FullName
        {
            get
            {
                return _prefix + this.AccountName + _obj.Path;
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        public override string Name
        {
            get
            {
                return this._obj.Name;
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        public override long Length
        {
            get
            {
                return this._obj.Size;
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return _obj.UpdatedTime;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public override DateTime CreationTime
        {
            get
            {
                return _obj.CreatedTime;
            }
            set
            {
                base.CreationTime = value;
            }
        }

        public bool Supported
        {
            get;
            private set;
        }

        public string AccountName
        {
            get;
            private set;
        }
    }
}
