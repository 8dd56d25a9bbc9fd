/*
 * Names a variable whose value is the real file system. The path check, root and settings all
 * throw NotSupportedException, so callers must first call Substitute with the current variables
 * and then use the file system it returns. Two instances are the same when their variable names
 * match ignoring case. Substitute returns a clone of the variable's value, so later changes to the
 * result do not reach the variable.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Repository.Exceptions;
using Seagull.Repository.Properties;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// A file system named by a variable: <see cref="Substitute"/> gives the file system the variable holds,
    /// and it can't be used before.
    /// </summary>
    [Serializable]
    public class VariableFileSystem : FileSystem
    {
        /// <summary>The name of the variable that holds the file system.</summary>
        [XmlAttribute]
        public string Reference { get; set; } = string.Empty;

        /// <summary>
        /// Only the Reference string is copied, and strings are immutable, so a shallow copy is
        /// enough.
        /// </summary>
        public override FileSystem Clone()
        {
            return (FileSystem)MemberwiseClone();
        }

        public override bool IsCompatiblePath(string path)
        {
            throw new NotSupportedException(Resources.Msg_VariableFileSystem_NotImplemented);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { throw new NotSupportedException(Resources.Msg_VariableFileSystem_NotImplemented); }
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get { throw new NotSupportedException(Resources.Msg_VariableFileSystem_NotImplemented); }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            VariableFileSystem fs = fileSystem as VariableFileSystem;
            // Only the variable names are compared, so two references to the same variable count
            // as the same even if that variable later holds different file systems.
            return fs != null && string.Equals(Reference, fs.Reference, StringComparison.OrdinalIgnoreCase);
        }

        public override FileSystem Substitute(DynamicConcurrentDictionary variables)
        {
            object value;
            // A null dictionary, a missing variable and a value that is not a FileSystem all give
            // the same RepositoryException, which names the reference.
            if (variables == null || !variables.TryGetValue(Reference, out value) || !(value is FileSystem))
                throw new RepositoryException(Resources.Msg_VariableFileSystem_ReferenceNotFound, Reference);
            // How deep the copy goes depends on the held type; a hosted file system, for example,
            // gets its own password object.
            return ((FileSystem)value).Clone();
        }
    }
}
