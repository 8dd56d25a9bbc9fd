/*
 * Contract that holds only a Supported flag for WebDAV folder details.
 */
using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface IWebDav_FolderInfo
    {
        bool Supported { get; }
    }
}
