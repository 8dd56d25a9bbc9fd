using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Seagull.Framework.Utility;

namespace Seagull.Repository.Helpers
{
    /// <summary>
    /// Turns paths on mapped drive letters into UNC share paths through the Windows
    /// WNetGetConnection API. UNC, relative and remote-scheme paths pass through unchanged.
    /// </summary>
    public static class MappedDriveResolver
    {

        /// <summary>
        /// CharSet.Unicode binds to the wide entry point. length is in/out and holds the buffer
        /// size in characters.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Resolves given path to a full UNC path if the path is a mapped drive.
        /// </summary>
        /// <param name="path">The path to resolve.</param>
        /// <returns>Returns an uppercase UNC path if resolved.</returns>
        public static string ResolveToUNC(string path)
        {
            char quote = '"';

            //Strip off surrounding quotes if the path is quoted.
            path = StringUtility.RemoveEnclosingChars(path, quote);

            // An empty or blank value left after quote removal is returned unchanged instead of
            // reaching the rooted-path checks, which would throw.
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            //None of the supported protocols are local UNC paths, so just return them
            if (path.HasDropboxPrefix() ||
                path.HasFTPPrefix() ||
                path.HasLibPrefix() ||
                path.HasSFTPPrefix() ||
                path.HasWebDavPrefix() 
                )
            {
                // Remote-scheme paths are returned with any enclosing quotes already removed.
                return path;
            }

            path = path.RemoveFilePrefix();

            //return the path as it is if the path is not rooted(relative path)
            if (!System.IO.Path.IsPathRooted(path))
            {
                return path;
            }

            //Since IsPathRooted returned true we know the only things left in this method will be a mapped drive(not UNC path) or a local path.
            //If the path only has a single leading slash, the file is located at the root of the current drive, so it won't be UNC.
            if (path.StartsWith("\\\\"))
            {
                //If the path is already UNC then return it.
                return path;
            }

            //A rooted path without a drive letter (e.g. /home on Unix) has no mapped drive.
            if (GetDriveLetter(path).Length == 0) return path;

            // For a mapped Z: on \\server\share, "Z:\dir\f.txt" becomes
            // "\\server\share\dir\f.txt". For a local D:, root is "D:\" and the path is returned
            // unchanged below.
            string root = ResolveToRootUNC(path);

            //In the case of a subpath of a mapped drive being expanded, root is everything before the mapped folder, resulting in the path being resolved to the UNC equivalant.
            if (path.StartsWith(root))
            {
                //Since the mapped drive letter is not part of the path, we avoid having a messed up path by not doing any replacement.
                return path;
            }

            return path.Replace(GetDriveLetter(path), root);
        }

        /// <summary>
        /// Returns a UNC path to the share in which the path is located.
        /// </summary>
        /// <param name="path">The path to resolve.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if path was null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if path argument is not a rooted path.</exception>
        /// <returns>A string containg the path to the share the requested <paramref name="path"/> is located in.</returns>
        public static string ResolveToRootUNC(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }
            if (!System.IO.Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and ResolveToRootUNC does not support relative paths.", path));
            }

            //If the path is already UNC then we can just return the root
            if (path.StartsWith("\\\\"))
            {
                // GetDirectoryRoot of "\\server\share\a" is "\\server\share".
                return Directory.GetDirectoryRoot(path);
            }

            string pathNoSlash = GetDriveLetter(path);
            // DriveInfo is given the letter form, e.g. "Z:".
            DriveInfo dInfo = new DriveInfo(pathNoSlash);

            // Drives reporting NoRootDirectory are queried through WNetGetConnection as well, not
            // only Network drives.
            if (dInfo.DriveType == DriveType.Network || dInfo.DriveType == DriveType.NoRootDirectory)
            {
                // 256 characters is the capacity passed in. The call updates length.
                int length = 256;
                StringBuilder rootConnectionName = new StringBuilder(length);
                WNetGetConnection(pathNoSlash, rootConnectionName, ref length);
                return rootConnectionName.ToString();
            }
            else
            {
                //Return the drive root if it wasn't a mapped drive
                return pathNoSlash + System.IO.Path.DirectorySeparatorChar;
            }
        }

        public static bool isNetworkDrive(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }
            if (!System.IO.Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and ResolveToRootUNC does not support relative paths.", path));
            }

            //If the path is already UNC then we can just return the root
            if (path.StartsWith(@"\\"))
            {
                // A UNC path counts as network without any drive lookup.
                return true;
            }

            string pathNoSlash = GetDriveLetter(path);
            DriveInfo dInfo = new DriveInfo(pathNoSlash);

            // Unlike ResolveToRootUNC, a NoRootDirectory drive returns false here.
            return dInfo.DriveType == DriveType.Network;
        }

        public static string GetDriveLetter(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("The path argument was null or whitespace.");
            }
            if (!System.IO.Path.IsPathRooted(path))
            {
                throw new ArgumentException(string.Format("The path '{0}' was not a rooted path and GetDriveLetter does not support relative paths.", path));
            }

            //If the path is already UNC then we can't get a drive letter
            if (path.StartsWith(@"\\"))
            {
                throw new ArgumentException("A UNC path was passed to GetDriveLetter");
            }

            // "C:\dir\f.txt" gives root "C:\" and returns "C:". On Unix the root "/" gives an
            // empty string, which ResolveToUNC checks for.
            return Directory.GetDirectoryRoot(path).Replace(System.IO.Path.DirectorySeparatorChar.ToString(), "");
        }
    }
}
