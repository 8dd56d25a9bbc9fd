using System;

namespace Seagull.Repository.Repositories.SFTP
{
    internal static class SFTPUtilities
    {
        /// <summary>
        /// Applies the SecureBlackbox licence before the SFTP client is used. No licence key is held here
        /// (the SecureBlackbox stand-in takes none), so none is applied.
        /// </summary>
        internal static void ApplySecureBlackBoxLicense()
        {
        }

        /// <summary>
        /// The sftp:// path with the port of the connection settings when the path names none.
        /// </summary>
        internal static string NormalizePath(string path, ConnectionSettings connectionSettings)
        {
            int start = path.IndexOf("://", StringComparison.Ordinal) + 3;
            int slash = path.IndexOf('/', start);
            if (slash < 0) slash = path.Length;
            string authority = path.Substring(start, slash - start);
            if (new Uri(path).Port <= 0 && connectionSettings != null && connectionSettings.Port > 0)
                authority += ":" + connectionSettings.Port;
            return Path.SFTP_URI_PREFIX + authority + path.Substring(slash);
        }
    }
}
