namespace Seagull.Security
{
    public partial class SecurityManager
    {
        /// <summary>
        /// The file system rights asked of a file (FileSecurityQuery.requested).
        /// </summary>
        public enum FileSystemRightMask : uint
        {
            Read = FileSystemPermission.Open | FileSystemPermission.Edit
        }

        /// <summary>
        /// The simple rights read from a file's answered rights (FileSecurityQuery.allowed).
        /// </summary>
        public enum FileSystemSimpleRightMask : uint
        {
            ReadDenied = FileSystemPermission.Open,
            WriteDenied = FileSystemPermission.Edit
        }
    }
}
