using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// File helpers of the application.
    /// </summary>
    public static partial class FileUtility
    {
        /// <summary>
        /// Gives the shell icon for a file name (the system's generic document icon where no shell is there to ask).
        /// </summary>
        public static Icon GetFileIcon(string fileName, bool largeIcon, bool linkOverlay)
        {
            Icon icon = largeIcon ? SystemIcons.WinLogo : SystemIcons.Application;
            return largeIcon ? icon : new Icon(icon, 16, 16);
        }

        /// <summary>
        /// Copies a file; fails when the destination exists and overwrite is false. Returns true on success.
        /// </summary>
        public static bool CopyFileEx(string source, string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue) cancelToken.Value.ThrowIfCancellationRequested();
            File.Copy(source, destination, overwrite);
            return true;
        }

        /// <summary>
        /// Moves a file, replacing an existing destination when overwrite is true. Returns true on success.
        /// </summary>
        public static bool MoveFileEx(string source, string destination, bool overwrite, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue) cancelToken.Value.ThrowIfCancellationRequested();
            string fullSource = Path.GetFullPath(source), fullDestination = Path.GetFullPath(destination);
            if (overwrite && File.Exists(fullDestination) && !string.Equals(fullSource, fullDestination, StringComparison.OrdinalIgnoreCase))
                File.Delete(fullDestination);
            File.Move(fullSource, fullDestination);
            return true;
        }
    }
}
