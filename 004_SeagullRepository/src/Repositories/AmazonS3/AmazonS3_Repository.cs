using System;

namespace Seagull.Repository.Repositories.AmazonS3
{
    /// <summary>
    /// Represents an AmazonS3 Repository (which makes up part of a Seagull.Repository.Path)
    /// </summary>
    class AmazonS3_Repository : Repository
    {
        internal AmazonS3_Repository(string uriPath, RepositorySettings settings)
            : base(uriPath)
        {
            _rootFolder = new AmazonS3_Folder(uriPath, settings);
        }
        /// <summary>
        /// Uses OriginalString, so the root keeps the text as given rather than the Uri's
        /// normalized form.
        /// </summary>
        internal AmazonS3_Repository(Uri uri, RepositorySettings settings)
            : base(uri.OriginalString)
        {
            _rootFolder = new AmazonS3_Folder(uri.OriginalString, settings);
        }
    }
}
