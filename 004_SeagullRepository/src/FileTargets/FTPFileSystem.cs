/*
 * An FTP server as a file system. It adds passive mode to the host, port and credentials of
 * HostedFileSystem. Its root includes the host and port, and only FTP-prefixed paths belong to it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// A file system on an FTP server (ftp://host/...).
    /// </summary>
    [Serializable]
    public class FTPFileSystem : HostedFileSystem
    {
        public FTPFileSystem()
        {
            // The default FTP port. Deserialization can overwrite it because Port is an XML
            // attribute.
            Port = 21;
        }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool PassiveMode { get; set; }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasFTPPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            // For example, Host "srv" and Port 21 give the FTP prefix followed by "srv:21/".
            get { return string.Format("{0}{1}:{2}/", Path.FTP_URI_PREFIX, Host, Port); }
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                RepositorySettings settings = base.Settings;
                // The base builds fresh settings with the server and credentials; only the passive
                // flag is added here.
                settings.Connection.PassiveMode = PassiveMode;
                return settings;
            }
        }
    }
}
