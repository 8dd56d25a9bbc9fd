/*
 * Contract that holds only a Supported flag for SFTP file details.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface ISFtp_FileInfo
    {
        bool Supported { get; }
    }
}
