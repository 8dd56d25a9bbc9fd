/*
 * Contract that holds only a Supported flag for WebDAV file details.
 */
namespace Seagull.Repository.Interfaces
{
    public interface IWebDav_FileInfo
    {
        bool Supported { get; }
    }
}
