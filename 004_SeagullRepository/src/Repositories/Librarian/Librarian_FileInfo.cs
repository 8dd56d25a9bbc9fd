/*
 * Presents a Librarian vault item as a repository file. Name and FullName are copied when the item
 * is set. Length, the times and the vault fields are read from the held item on each access, so
 * UpdateVaultItem changes them all at once. The Librarian facet points to this object.
 */
using System;
using Seagull.Librarian.Core;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// The information of a file in the Librarian vault, read from its vault item.
    /// </summary>
    internal class Librarian_FileInfo : RepositoryFileInfo, ILibrarian_FileInfo
    {
        private VaultItem _item;

        public Librarian_FileInfo(VaultItem item)
        {
            UpdateVaultItem(item);
            Librarian = this;
        }

        /// <summary>
        /// Only Name and FullName need copying again. The other properties read _item directly.
        /// </summary>
        internal void UpdateVaultItem(VaultItem item)
        {
            _item = item;
            Name = item.Name;
            FullName = item.Path;
        }

        public override long Length
        {
            // Taken from the item's Size on each read, so no cached value can go stale.
            get { return _item.Size; }
        }

        public override DateTime LastWriteTime
        {
            get { return _item.Modified; }
            set { base.LastWriteTime = value; }
        }

        public override DateTime CreationTime
        {
            get { return _item.Created; }
            set { base.CreationTime = value; }
        }

        public bool Supported { get { return true; } }
        public int Revision { get { return _item.Revision; } }
        public int HeadRevision { get { return _item.HeadRevision; } }
        /// <summary>
        /// A null or empty LockUser counts as unlocked, and any other user name counts as locked.
        /// </summary>
        public bool Locked { get { return !string.IsNullOrEmpty(_item.LockUser); } }
        public string Comment { get { return _item.Comment; } }
        public string DomainUserName { get { return _item.UserName; } }
        public string UserName { get { return _item.UserName; } }
        public string UserDiplayName { get { return _item.UserName; } }
        public string UserPrincpalName { get { return _item.UserName; } }
        public string Computer { get { return _item.Computer; } }
        public bool IsDeleted { get { return _item.IsDeleted; } }
        public string State { get { return _item.State; } }
        public string LockUser { get { return _item.LockUser; } }
        public int Transaction { get { return _item.Revision; } }
        public int TransactionID { get { return _item.Revision; } }
        public string TransactionPath { get { return _item.Path; } }
        public string Action { get { return _item.Action; } }
        public bool IsPublished { get { return _item.IsPublished; } }
        public int ItemID { get { return _item.ItemID; } }
        /// <summary>
        /// Always the opposite of IsPublished on the same item.
        /// </summary>
        public bool IsInDraft { get { return !_item.IsPublished; } }
        public string ConnectionString { get { return Vault.ConnectionString; } }
    }
}
