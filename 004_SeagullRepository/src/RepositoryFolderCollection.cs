/*
 * Typed collection that OneDrive_Folder.GetFolders returns as its folder listing.
 */
namespace Seagull.Repository
{
    public class RepositoryFolderCollection : RepositoryItemCollection<RepositoryFolder>
    {
        public RepositoryFolderCollection()
            : base()
        {
        }
    }
}
