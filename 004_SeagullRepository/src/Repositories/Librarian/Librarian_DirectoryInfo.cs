/*
 * Presents a Librarian vault item as a repository folder. Name and FullName are copied from the
 * item when it is set, while the two times are read from the held item on each access. The
 * Librarian facet points to this object.
 */
using System;
using Seagull.Librarian.Core;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Librarian
{
    /// <summary>
    /// The information of a folder in the Librarian vault, read from its vault item.
    /// </summary>
    internal class Librarian_DirectoryInfo : RepositoryFolderInfo, ILibrarian_FolderInfo
    {
        private VaultItem _item;

        public Librarian_DirectoryInfo(VaultItem item)
        {
            UpdateVaultItem(item);
            Librarian = this;
        }

        /// <summary>
        /// Swapping the item changes the times returned from then on. Name and FullName are copied
        /// again here because they are stored, not read live.
        /// </summary>
        internal void UpdateVaultItem(VaultItem item)
        {
            _item = item;
            Name = item.Name;
            FullName = item.Path;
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

        /// <summary>
        /// Every vault folder counts as supported.
        /// </summary>
        public bool Supported { get { return true; } }
    }
}
