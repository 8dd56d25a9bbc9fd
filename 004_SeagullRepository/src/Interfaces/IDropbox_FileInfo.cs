namespace Seagull.Repository.Interfaces
{
    /// <summary>
    /// Interface for determining Dropbox file information.
    /// </summary>
    public interface IDropbox_FileInfo
    {
        /// <summary>
        /// Gets if Dropbox info is supported.
        /// </summary>
        bool Supported
        {
            // Only a getter is declared, so Dropbox file support cannot be switched here.
            get;
        }

        /// <summary>
        /// Gets the Dropbox file system account name.
        /// </summary>
        string AccountName
        {
            get;
        }
    }
}
