using System;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// A file system reached through a named account (cloud storage).
    /// </summary>
    [Serializable]
    public abstract class AccountNamedFileSystem : FileSystem
    {
        [XmlAttribute]
        public string AccountName { get; set; } = string.Empty;

        /// <summary>The account name as it stands in a URI.</summary>
        [XmlIgnore]
        public string UrlAccountName
        {
            get { return Uri.EscapeDataString(AccountName ?? string.Empty); }
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get
            {
                RepositorySettings settings = new RepositorySettings();
                settings.Authorization.UserName = AccountName;
                return settings;
            }
        }
    }
}
