/*
 * The shared base for server file systems. It holds the host, port, user name and encrypted
 * password, and turns them into repository settings. Two instances are the same file system when
 * they have the same concrete type, host, port and user name. Both Settings and Clone make a new
 * EncryptedString from the password's value, so callers never share the password object of this
 * instance.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// A file system on a server: host, port and the credentials of the user.
    /// </summary>
    [Serializable]
    public abstract class HostedFileSystem : AccountNamedFileSystem
    {
        [XmlAttribute]
        public string Host { get; set; } = string.Empty;

        [XmlAttribute]
        public int Port { get; set; }

        [XmlAttribute]
        public string UserName { get; set; } = string.Empty;

        public EncryptedString Password { get; set; } = new EncryptedString();

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                // Built from scratch rather than from the base Settings, so AccountName is not
                // used here; UserName supplies the user name.
                RepositorySettings settings = new RepositorySettings();
                settings.Authorization.UserName = UserName;
                // A null Password becomes a new EncryptedString holding null instead of a null
                // reference, so Settings.Authorization.Password is never null.
                settings.Authorization.Password = new EncryptedString(Password == null ? null : Password.Value);
                settings.Connection.Server = Host;
                settings.Connection.Port = Port;
                return settings;
            }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            HostedFileSystem fs = fileSystem as HostedFileSystem;
            // The exact type must match, so FTP and SFTP on the same host and port differ. Host is
            // compared ignoring case; UserName is compared culture-aware and case-sensitive. The
            // password and AccountName are not compared.
            return fs != null && fs.GetType() == GetType()
                && string.Equals(Host, fs.Host, StringComparison.OrdinalIgnoreCase) && Port == fs.Port
                && string.Equals(UserName, fs.UserName, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return RootPath;
        }

        /// <summary>A copy with its own password.</summary>
        public override FileSystem Clone()
        {
            HostedFileSystem clone = (HostedFileSystem)MemberwiseClone();
            // MemberwiseClone copies the Password reference, so it is replaced to keep the clone
            // and this instance from sharing one EncryptedString.
            clone.Password = new EncryptedString(Password == null ? null : Password.Value);
            return clone;
        }
    }
}
