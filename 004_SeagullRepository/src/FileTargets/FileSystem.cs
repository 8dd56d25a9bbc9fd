using System;
using System.Xml.Serialization;
using Seagull.Framework.Collections;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// The file system a <see cref="FileTarget"/> lies in: which paths belong to it and the settings its
    /// files are reached with.
    /// </summary>
    [Serializable]
    public abstract class FileSystem
    {
        public abstract FileSystem Clone();

        public abstract bool IsCompatiblePath(string path);

        [XmlIgnore]
        public abstract string RootPath { get; }

        /// <summary>True when both are the same file system (by default: of the same kind).</summary>
        public virtual bool IsSameFileSystem(FileSystem fileSystem)
        {
            return fileSystem != null && fileSystem.GetType() == GetType();
        }

        [XmlIgnore]
        public virtual RepositorySettings Settings
        {
            get { return new RepositorySettings(); }
        }

        /// <summary>The file system to use once the variables are known (this one, unless it names a variable).</summary>
        public virtual FileSystem Substitute(DynamicConcurrentDictionary variables)
        {
            return this;
        }
    }
}
