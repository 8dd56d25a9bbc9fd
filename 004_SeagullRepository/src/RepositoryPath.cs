/*
 * Wraps the prefix tests and helpers of Path as string extension methods. For example,
 * uri.HasFTPPrefix() returns the same as Path.HasFTPPrefix(uri). Each method only delegates.
 */
namespace Seagull.Repository
{
    /// <summary>
    /// The prefix tests of <see cref="Path"/> as string extensions.
    /// </summary>
    public static class RepositoryPath
    {
        public static bool HasFilePrefix(this string path) { return Path.HasFilePrefix(path); }
        public static bool HasLibPrefix(this string path) { return Path.HasLibPrefix(path); }
        public static bool HasFTPPrefix(this string path) { return Path.HasFTPPrefix(path); }
        public static bool HasSFTPPrefix(this string path) { return Path.HasSFTPPrefix(path); }
        public static bool HasDropboxPrefix(this string path) { return Path.HasDropboxPrefix(path); }
        public static bool HasWebDavPrefix(this string path) { return Path.HasWebDavPrefix(path); }
        public static bool HasAmazonS3Prefix(this string path) { return Path.HasAmazonS3Prefix(path); }
        public static bool HasOneDrivePrefix(this string path) { return Path.HasOneDrivePrefix(path); }
        public static bool HasCloudPrefix(this string path) { return Path.HasCloudPrefix(path); }
        public static string RemoveFilePrefix(this string path) { return Path.RemoveFilePrefix(path); }
        /// <summary>
        /// Unlike the others, this is not an extension: it has no this parameter, so it is called
        /// as RepositoryPath.GetFileName(path).
        /// </summary>
        public static string GetFileName(string path) { return Path.GetFileName(path); }
    }
}
