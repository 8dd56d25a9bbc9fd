/*
 * Checks what the current user may do with a file by actually opening it, rather than by reading
 * its access control lists. A write check also needs the read-only attribute to be clear.
 */
using System;
using System.IO;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// The effective rights of the current user on a file, found by opening it.
    /// </summary>
    internal class FileSecurityRights
    {
        private readonly string _path;

        public FileSecurityRights(string path)
        {
            _path = path;
        }

        public bool CanRead()
        {
            return CanOpen(FileAccess.Read);
        }

        public bool CanWrite()
        {
            // The read-only attribute is tested first, so a read-only file gives false without
            // being opened. GetAttributes throws if the path does not exist.
            return (File.GetAttributes(_path) & FileAttributes.ReadOnly) == 0 && CanOpen(FileAccess.Write);
        }

        private bool CanOpen(FileAccess access)
        {
            try
            {
                // The broad sharing flags let the probe succeed even while others have the file
                // open, and the stream is closed at once.
                using (new FileStream(_path, FileMode.Open, access, FileShare.ReadWrite | FileShare.Delete))
                    return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Only denied access gives false. A missing file, a sharing conflict or any other
                // IO error reaches the caller as an exception.
                return false;
            }
        }
    }
}
