/*
 * Contract that holds only a Supported flag for Librarian folder details.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface ILibrarian_FolderInfo
    {
        bool Supported { get; }
    }
}
