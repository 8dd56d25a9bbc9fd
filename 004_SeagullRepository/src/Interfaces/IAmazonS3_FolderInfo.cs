namespace Seagull.Repository.Interfaces
{    
    /// <summary>
    /// Interface for determining Amazon S3 folder information.
    /// </summary>
    public interface IAmazonS3_FolderInfo
    {
        /// <summary>
        /// Gets if Amazon S3 info is supported.
        /// </summary>
        bool Supported
        {
            // Only a getter is declared, so S3 folder support cannot be switched here.
            get;
        }

        /// <summary>
        /// Gets the Amazon S3 'file system' account name.
        /// </summary>
        string AccountName
        {
            get;
        }
    }
}
