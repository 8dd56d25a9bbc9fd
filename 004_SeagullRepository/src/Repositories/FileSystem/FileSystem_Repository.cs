/*
 * Opens a local directory as a repository: each constructor checks that the directory exists and
 * makes it the root folder, or throws RepositoryFolderNotFoundException naming the path it
 * checked.
 */
using System;
using System.IO;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository.Repositories.FileSystem
{
    internal class FileSystem_Repository : Repository
    {
        internal FileSystem_Repository(string uriString, RepositorySettings settings)
            : base(uriString)
        {
            if (System.IO.Directory.Exists(uriString))
            {
                _rootFolder = new FileSystem_Folder(uriString, settings);
            }
            else
            {
                throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, uriString);
            }
        }

        /// <summary>
        /// The Uri form checks and opens Uri.LocalPath, but stores the original string as the
        /// repository URI.
        /// </summary>
        internal FileSystem_Repository(Uri uri, RepositorySettings settings)
            : base(uri.OriginalString)
        {
            if (System.IO.Directory.Exists(uri.LocalPath))
            {
                _rootFolder = new FileSystem_Folder(uri.LocalPath, settings);
            }
            else
            {
                throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, uri.LocalPath);
            }
        }
    }
}
