/*
 * Presents a OneDrive folder as repository folder info, reading creation time, update time, name
 * and path from the wrapped folder and building FullName from the prefix, account name and folder
 * path. The parameterless constructor leaves Supported false, so every overridden getter then
 * throws NotSupportedException instead of touching the unset folder.
 */
using System;
using Seagull.CloudStorage.OneDrive;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.OneDrive
{
    internal class OneDrive_FolderInfo : RepositoryFolderInfo, IOneDrive_FolderInfo
    {
        public OneDrive_FolderInfo(SeagullOneDriveFolder folder, string account, string prefix)
        {
            _folder = folder;
            _prefix = prefix;
            AccountName = account;
            Supported = true;
            OneDrive = this;
        }
        public OneDrive_FolderInfo()
        {
            
        }

        #region IOneDrive_FolderInfo Members

        public override DateTime CreationTime
        {
            get
            {
                if (Supported)
                {
                    return _folder.CreatedTime;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            // Setters store into the base value, which these getters never read, so the folder's
            // own times are still returned whenever Supported is true.
            set { base.CreationTime = value; }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                if (Supported)
                {
                    return _folder.UpdatedTime;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            set { base.LastWriteTime = value; }
        }

        public override string Name
        {
            get
            {
                if (Supported)
                {
                    return _folder.Name;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            protected set { base.Name = value; }
        }

        public override string FullName
        {
            get
            {
                if (Supported)
                {
                    // Parts are concatenated without separators, e.g. prefix "od:", account "me"
                    // and folder path "/Labels" give "od:me/Labels".
                    return string.Format("{0}{1}{2}", _prefix, AccountName, _folder.Path);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            protected set { base.FullName = value; }
        }

        public bool Supported { get; private set; }

        /// <summary>
        /// Set only by the three-argument constructor, so it stays null after the parameterless
        /// one.
        /// </summary>
        public string AccountName { get; private set; }

        #endregion

        private SeagullOneDriveFolder _folder;
        private string _prefix = string.Empty;
    }
}
