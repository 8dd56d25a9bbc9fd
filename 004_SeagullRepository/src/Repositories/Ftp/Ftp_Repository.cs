/*
 * Exposes an FTP location as a repository whose root folder is an Ftp_Folder created from the same
 * name and settings.
 */
using Seagull.Repository.Exceptions;

namespace Seagull.Repository.Repositories.Ftp
{
    class Ftp_Repository : Repository
    {
        internal Ftp_Repository(string name, RepositorySettings settings)
            : base(name)
        {
            _rootFolder = new Ftp_Folder(name, settings);
        }

    }
}
