/*
 * The Librarian vault as a file system. Only lib-prefixed paths belong to it, and its root and
 * text are the fixed Librarian prefix. No fields are declared in it or in FileSystem, so the
 * inherited type check makes any two instances the same file system.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// The Librarian vault (lib://...).
    /// </summary>
    [Serializable]
    public class LibrarianFileSystem : FileSystem
    {
        public override FileSystem Clone()
        {
            // There is no state to share, so a shallow copy is a full copy.
            return (FileSystem)MemberwiseClone();
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasLibPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return Path.LIBRARIAN_URI_PREFIX; }
        }

        public override string ToString()
        {
            return Path.LIBRARIAN_URI_PREFIX;
        }
    }
}
