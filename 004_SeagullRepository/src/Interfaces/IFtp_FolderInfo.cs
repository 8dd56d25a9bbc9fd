/*
 * Read-only contract for FTP folder details: listing style, permission text, file code, owner,
 * group and a Supported flag.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface IFtp_FolderInfo
    {
        bool Supported { get; }
        Style FtpStyle { get; }
        string Permissions { get; }
        string FileCode { get; }
        string Owner { get; }
        string Group { get; }
    }
}
