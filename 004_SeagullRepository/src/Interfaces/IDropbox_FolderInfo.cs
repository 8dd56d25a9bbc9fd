using Seagull.Repository;

namespace Seagull.Repository.Interfaces
{    
    /// <summary>
    /// Interface for determining Dropbox folder information.
    /// </summary>
    public interface IDropbox_FolderInfo
    {
        /// <summary>
        /// Gets if Dropbox info is supported.
        /// </summary>
        bool Supported
        {
            // Only a getter is declared, so Dropbox folder support cannot be switched through this
            // interface.
            get;
        }

        /// <summary>
        /// Gets the Dropbox 'file system' account name.
        /// </summary>
        string AccountName
        {
            get;
        }
    }
}
