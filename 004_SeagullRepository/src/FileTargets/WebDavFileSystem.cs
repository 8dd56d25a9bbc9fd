using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Framework.Encryption;

namespace Seagull.Repository.FileTargets
{
	/// <summary>
	/// An Repository File Source
	/// </summary>
	[Serializable]
    public class WebDavFileSystem : HostedFileSystem
	{
        private const int DefaultWebDavPort = 80;

		#region File Sources
		/// <summary>
		/// Creates a shallow copy of the current <see cref="FileSystem"/>.
		/// </summary>
		/// <returns>
		/// A shallow copy of the current <see cref="FileSystem"/>.
		/// </returns>
		public override FileSystem Clone()
        {
			// MemberwiseClone carries over the Password reference as it is. If that reference is
			// null, the clone gets a new EncryptedString before the value is copied in, so the
			// clone's Password is non-null afterwards.
			WebDavFileSystem clone =  MemberwiseClone() as WebDavFileSystem;
                if (clone.Password == null)
                {
                    clone.Password = new EncryptedString();
                }
                clone.Password.Value = Password.Value;
			return clone;
		}
		#endregion

		#region Repository
        /// <summary>
        /// Built fresh on every get and excluded from XML, so it always reflects the current
        /// property values.
        /// </summary>
        [XmlIgnore]
		public override RepositorySettings Settings
		{
			get
			{
				RepositorySettings settings = new RepositorySettings();
				// A blank or whitespace user name gives an empty AuthorizationSettings, so no
				// password is passed along.
				if (!string.IsNullOrWhiteSpace(UserName))
				{
					settings.Authorization = new AuthorizationSettings
					{
						UserName = UserName,
						Password = Password
					};
				}
				else
				{
					settings.Authorization = new AuthorizationSettings();
				}

				// UseSecureConnection maps to UseSecureConnectionIfPossible. Port is not part of
				// these connection settings.
				settings.Connection = new ConnectionSettings
				{
					UseSecureConnectionIfPossible = UseSecureConnection,
					Server = Host,
                    CheckCRL = CheckCRL,
                    CheckOCSP = CheckOCSP
				};
				return settings;
			}
		}

		#endregion Repository

		#region Paths
		public override Boolean IsCompatiblePath(String path)
		{
			return Path.HasWebDavPrefix(path) || Path.HasCloudPrefix(path);
		}
        /// <summary>
        /// The root path (name part plus root folder), examples include c:\, \\servername\sharename\, or ftp://server/path 
        /// </summary>
        [XmlIgnore]
        public override String RootPath
        {
            get { return string.Format("{0}{1}/", Path.WEBDAV_URI_PREFIX, Host); }
        }

        /// <summary>
        /// Determines if the specified <see cref="FileSystem"/> is considered
        /// a part of the same file system
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <returns></returns>
        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            // All five fields below must match. Password and the CRL/OCSP flags are not compared.
            // Comparisons are case-sensitive, and a null or non-WebDAV argument returns false.
            if (fileSystem is WebDavFileSystem)
            {
                WebDavFileSystem fs = fileSystem as WebDavFileSystem;

                if (!string.Equals(AccountName, fs.AccountName, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (!string.Equals(Host, fs.Host, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (Port != fs.Port)
                {
                    return false;
                }

                if (!string.Equals(UserName, fs.UserName, StringComparison.CurrentCulture))
                {
                    return false;
                }

                if (UseSecureConnection != fs.UseSecureConnection)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

		#endregion Paths
        /// <summary>
        /// These values match the DefaultValue attributes, because XmlSerializer omits attributes
        /// equal to their default and relies on the constructor to restore them.
        /// </summary>
        public WebDavFileSystem()
        {
            UseSecureConnection = false;
            Port = DefaultWebDavPort;
            CheckCRL = true;
            CheckOCSP = true;
        }
        [XmlAttribute]
        [DefaultValue(false)]
        public bool UseSecureConnection { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool CheckOCSP { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool CheckCRL { get; set; }
        /// <summary>
        /// A string representation of the file system
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}{1}/", Path.WEBDAV_URI_PREFIX, Host); ;
        }
    }

}
