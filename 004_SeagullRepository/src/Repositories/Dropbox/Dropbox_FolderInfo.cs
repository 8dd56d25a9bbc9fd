/*
 * Wraps a Dropbox storage folder object. FullName is derived from the scheme prefix, the account
 * name and the object's display path, and Name from FullName. Both are read-only: their setters
 * throw NotSupportedException. The main constructor marks the info as supported and sets the
 * inherited Dropbox member to this instance.
 */
using System;
using Seagull.Repository.Interfaces;
using SBDropboxDataStorage;

namespace Seagull.Repository.Repositories.Dropbox
{
    /// <summary>
    /// The information of a Dropbox folder (mirrors <see cref="Dropbox_FileInfo"/>).
    /// </summary>
    internal class Dropbox_FolderInfo : RepositoryFolderInfo, IDropbox_FolderInfo
    {
        private string _prefix = string.Empty;
        private TElDropboxDataStorageFolder _obj = null;

        public Dropbox_FolderInfo(TElDropboxDataStorageFolder obj, string accountName, string prefix)
        {
            _obj = obj;
            _prefix = prefix;
            Supported = true;
            AccountName = accountName;
            // Callers that hold only the base info type reach the Dropbox members through this
            // inherited member.
            Dropbox = this;
        }

        /// <summary>
        /// Holds no folder object and leaves Supported false and the Dropbox member unset.
        /// </summary>
        public Dropbox_FolderInfo()
        {
        }

        public TElDropboxDataStorageObject RawObject
        {
            get { return _obj; }
        }

        public override string FullName
        {
            // For example, with prefix P, account "acct" and display path "/Docs/Q1", the result
            // is P followed by "acct/Docs/Q1".
            get { return string.Format("{0}{1}{2}", _prefix, AccountName, _obj.PathDisplay); }
            protected set { throw new NotSupportedException(); }
        }

        public override string Name
        {
            get { return Path.GetFileName(FullName); }
            protected set { throw new NotSupportedException(); }
        }

        public bool Supported { get; private set; }
        public string AccountName { get; private set; }
    }
}
