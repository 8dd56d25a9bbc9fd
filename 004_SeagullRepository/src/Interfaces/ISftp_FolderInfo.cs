/*
 * Contract that holds only a Supported flag for SFTP folder details.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface ISftp_FolderInfo
    {
        bool Supported { get; }
    }
}
