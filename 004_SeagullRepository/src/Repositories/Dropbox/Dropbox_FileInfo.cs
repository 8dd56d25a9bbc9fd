/*
 * Wraps a Dropbox file object from the storage library as a read-only repository file description.
 * The constructor captures the object, the account name and the URI prefix. FullName is built from
 * those three values, and Name is derived from FullName. Length and LastWriteTime read straight
 * from the wrapped object, and every setter throws NotSupportedException.
 */
using System;
using Seagull.Repository.Interfaces;
using SBDataStorage;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_FileInfo : RepositoryFileInfo, IDropbox_FileInfo
    {
        private string                  _prefix = string.Empty;
        /// <summary>
        /// Set only by the first constructor; the other members read through it.
        /// </summary>
        private TElDropboxDataStorageFile _obj  = null;

        /// <summary>
        /// Marks the info as supported and points the inherited Dropbox member at this same
        /// instance.
        /// </summary>
        public Dropbox_FileInfo(TElDropboxDataStorageFile obj, string accountName, string prefix)
        {
            _obj            = obj;
            _prefix         = prefix;
            Supported       = true;
            AccountName     = accountName;
            Dropbox         = this;
        }

        /// <summary>
        /// Leaves _obj null, Supported false and AccountName null.
        /// </summary>
        public Dropbox_FileInfo()
        {
        }

        public TElDropboxDataStorageObject RawObject
        {
            get
            {
                return _obj;
            }
        }

        public override string FullName
        {
            get
            {
                return 
                    string.Format(
                    "{0}{1}{2}",
                    _prefix,
                    AccountName,
                    _obj.PathDisplay);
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
                // Derived from the composed FullName rather than from the wrapped object's own
                // name.
                return Path.GetFileName(FullName);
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
                return _obj.Size;
            }
        }
        
        public override DateTime LastWriteTime
        {
            get 
            { 
                return _obj.ServerModified;
            }
            set 
            { 
                throw new NotSupportedException();
            }
        }

        public bool Supported               { get; private set; }
        public string AccountName           { get; private set; }
    }
}
