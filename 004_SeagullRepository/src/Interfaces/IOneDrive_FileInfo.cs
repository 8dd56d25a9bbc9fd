/*
 * Contract that gives a Supported flag and an account name for OneDrive file details.
 */
namespace Seagull.Repository.Interfaces
{
    public interface IOneDrive_FileInfo
    {
        bool Supported    { get; }
        string AccountName { get; }
    }
}
