using System;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// A file system on an SFTP server (sftp://host/...), reached with a password or a key file.
    /// </summary>
    [Serializable]
    public class SFTPFileSystem : HostedFileSystem
    {
        public SFTPFileSystem()
        {
            Port = 22;
        }

        /// <summary>The private key file; the password then unlocks it.</summary>
        [XmlAttribute]
        public string PublicKeyFile { get; set; }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasSFTPPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Format("{0}{1}:{2}/", Path.SFTP_URI_PREFIX, Host, Port); }
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                RepositorySettings settings = base.Settings;
                settings.Authorization.PublicKeyFile = PublicKeyFile;
                return settings;
            }
        }
    }
}
