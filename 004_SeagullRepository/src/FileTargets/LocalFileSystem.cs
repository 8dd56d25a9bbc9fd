using System;
using System.Xml.Serialization;
using Seagull.Repository.Repositories.FileSystem;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// Represents the local file system.
    /// </summary>
    [Serializable]
    public class LocalFileSystem : FileSystem
    {
        /// <summary>
        /// Initializes a new instance of the Seagull.Repository.FileTargets.LocalFileSystem class.
        /// </summary>
        public LocalFileSystem()
            : base()
        {
        }

        /// <summary>
        /// Returns "file:".
        /// </summary>
        public override string ToString()
        {
            return "file:";
        }

        /// <summary>
        /// Creates a clone of the object.
        /// </summary>
        public override FileSystem Clone()
        {
            // MemberwiseClone makes a shallow copy, so any reference-type fields inherited from
            // FileSystem are shared between the original and the clone.
            LocalFileSystem newFs = MemberwiseClone() as LocalFileSystem;
            return newFs;
        }

        /// <summary>
        /// Returns whether a path is local file path or not.
        /// </summary>
        /// <param name="path">The path to check</param>
        public override bool IsCompatiblePath(string path)
        {
            // Whether a path belongs here depends only on Path.IsLocalFilePath.
            return Path.IsLocalFilePath(path);
        }

        /// <summary>
        /// Gets the root of the repository.
        /// </summary>
        [XmlIgnore]
        public override string RootPath
        {
            get
            {
                // This is the root of the drive that holds the system folder, e.g. "C:\" when the
                // system folder is "C:\Windows\System32".
                return System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            }
        }
    }
}
