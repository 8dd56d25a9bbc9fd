/*
 * Contract that gives a Supported flag and an account name for OneDrive folder details.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface IOneDrive_FolderInfo
    {
        bool Supported { get; }
        string AccountName { get; }
    }
}
