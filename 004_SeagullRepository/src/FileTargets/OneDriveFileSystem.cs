using System;
using System.Xml.Serialization;
using Seagull.Framework.Utility;

namespace Seagull.Repository.FileTargets
{
	/// <summary>
	/// A OneDrive File Target
	/// </summary>
	[Serializable]
	public class OneDriveFileSystem : AccountNamedFileSystem
	{
		/// <summary>
		/// A file target used as a source for opening a file
		/// </summary>
		/// <remarks>This constructor is required for XML serialization to work.</remarks>
		public OneDriveFileSystem()
		{
		}

		/// <summary>
		/// Returns the <see cref="Url"/> for the ftp target
		/// </summary>
		/// <returns></returns>
        public override string ToString()
        {
            // Built from AccountName as stored, whereas RootPath uses UrlAccountName, so the two
            // strings are not interchangeable.
            return string.Format("{0}{1}/", Path.ONEDRIVE_URI_PREFIX, AccountName);
        }

		/// <summary>
		/// Creates a shallow copy of the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A shallow copy of the current <see cref="T:System.Object"/>.
		/// </returns>
		public override FileSystem Clone()
		{
            // MemberwiseClone copies every field, so reference-typed members stay shared with the
            // original.
            OneDriveFileSystem clone = MemberwiseClone() as OneDriveFileSystem;
			return clone;
		}


		#region Compare Paths
		public override bool IsCompatiblePath(String path)
		{
            return Path.HasOneDrivePrefix(path) || Path.HasCloudPrefix(path);
		}

        /// <summary>
        /// The root path (name part plus root folder), examples include c:\, \\servername\sharename\, onedrive://onedrivename/, or ftp://server/path 
        /// </summary>
        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Format("{0}{1}/", Path.ONEDRIVE_URI_PREFIX, UrlAccountName); }
        }



        /// <summary>
        /// Determines if the specified <see cref="FileSystem"/> is considered
        /// a part of the same file system
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <returns></returns>
        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            if (fileSystem is OneDriveFileSystem)
            {
                OneDriveFileSystem os = fileSystem as OneDriveFileSystem;

                // This is an ordinal, case-sensitive comparison, and only the account decides
                // sameness. A null AccountName on this instance throws.
                return AccountName.Equals(os.AccountName);
            }

            return false;
        }
		#endregion Compare Paths


	}

}
