/*
 * Builds a repository over a OneDrive location by passing the path and settings to a root
 * OneDrive_Folder. Both constructors produce the same result from either a string or a Uri.
 */
using System;
using Seagull.Repository.Interfaces;
using Seagull.Framework.Utility;

namespace Seagull.Repository.Repositories.OneDrive
{
    /// <summary>
    /// OneDrive Repository: used when accessing an OneDrive Repository.
    /// Example: Uri strUri = "onedrive://0123456789abcdef/RemoteTestFolder;
    /// </summary>
    internal class OneDrive_Repository : Repository
    {        
        internal OneDrive_Repository(String uriPath, RepositorySettings settings)
            : base(uriPath)
        {
            _rootFolder = new OneDrive_Folder(uriPath, settings);
        }

        internal OneDrive_Repository(Uri uri, RepositorySettings settings)
            : base(uri.OriginalString)
        {
            // OriginalString passes the URI text exactly as it was given, without Uri's
            // normalisation or escaping.
            _rootFolder = new OneDrive_Folder(uri.OriginalString, settings);
        }
    }
}
