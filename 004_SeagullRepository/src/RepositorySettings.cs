using System;
using Seagull.Framework.Encryption;

namespace Seagull.Repository
{
    /// <summary>
    /// What a repository is reached with: credentials, connection and Librarian options.
    /// </summary>
    public class RepositorySettings
    {
        public RepositorySettings()
        {
            Authorization = new AuthorizationSettings();
            Connection = new ConnectionSettings();
            Librarian = new LibrarianSettings();
        }

        public AuthorizationSettings Authorization { get; set; }

        public ConnectionSettings Connection { get; set; }

        public LibrarianSettings Librarian { get; set; }

        /// <summary>New settings holding the user, password, host and port of the URI.</summary>
        public static RepositorySettings FromUri(Uri uri)
        {
            var settings = new RepositorySettings();
            settings.MergeUriSettings(uri);
            return settings;
        }

        /// <summary>
        /// Takes the user, password, host and port that the URI names into these settings, and leaves
        /// Authorization, its Password and Connection non-null.
        /// </summary>
        public void MergeUriSettings(Uri uri)
        {
            if (Authorization == null) Authorization = new AuthorizationSettings();
            if (Authorization.Password == null) Authorization.Password = new EncryptedString();
            if (Connection == null) Connection = new ConnectionSettings();
            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                string[] parts = uri.UserInfo.Split(new[] { ':' }, 2);
                Authorization.UserName = Uri.UnescapeDataString(parts[0]);
                if (parts.Length == 2) Authorization.Password = new EncryptedString(Uri.UnescapeDataString(parts[1]));
            }
            if (!string.IsNullOrEmpty(uri.Host)) Connection.Server = uri.Host;
            if (uri.Port > 0) Connection.Port = uri.Port;
        }
    }
}
