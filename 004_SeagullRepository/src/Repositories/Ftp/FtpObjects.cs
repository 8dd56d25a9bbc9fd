/*
 * Shared names for FTP listing data: string keys, each equal to its constant's name, and the Style
 * enum that IFtp_FolderInfo exposes as FtpStyle.
 */
namespace Seagull.Repository.Repositories.Ftp
{
    /// <summary>
    /// Internal, so only this assembly sees these keys; as const values, they are compiled into
    /// each caller.
    /// </summary>
    internal static class FtpFileProperties
    {
        public const string FullName      = "FullName";
        public const string LastWriteTime = "LastWriteTime";
        public const string ModifiedTime  = "ModifiedTime";
        public const string Length        = "Length";
        public const string IsDirectory   = "IsDirectory";
        public const string Timestamp     = "Timestamp";
        public const string Size          = "Size";
        public const string Name          = "Name";
        public const string Permission    = "Permission";
        public const string FileCode      = "FileCode";
        public const string Owner         = "Owner";
        public const string Group         = "Group";
    }

    /// <summary>
    /// Values are explicit; default(Style) is 0, so an unset Style field reads as Micorsoft, not
    /// Unknown.
    /// </summary>
    public enum Style
    {
        Micorsoft = 0, 
        Unix      = 1,
        Unknown   = 2
    }
}
