/*
 * Describes a Dropbox account as a file system. It accepts paths with either a Dropbox or a cloud
 * prefix, builds its root path from the account name, and treats two instances as the same only
 * when both are Dropbox systems with equal account names.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    [Serializable]
    public class DropboxFileSystem : AccountNamedFileSystem
    {

        public DropboxFileSystem()
            : base()
        {
        }

        public override string ToString()
        {
            // The display form uses the capitalised scheme and the raw AccountName, while RootPath
            // uses the lowercase scheme and UrlAccountName.
            return string.Format("Dropbox://{0}", this.AccountName);
        }

        public override FileSystem Clone()
        {
            // MemberwiseClone makes a shallow copy, so reference-typed fields are shared between
            // the original and the clone.
            DropboxFileSystem clone = (this.MemberwiseClone() as DropboxFileSystem);
            return clone;
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasDropboxPrefix(path) || Path.HasCloudPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            get
            {
                return string.Format("{0}{1}/", 
                    "dropbox://", 
                    this.UrlAccountName);
            }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            if (fileSystem is DropboxFileSystem)
            {
                DropboxFileSystem dropboxFileSystem = fileSystem as DropboxFileSystem;

                // string.Equals with one argument compares ordinally, so account names that differ
                // only in case count as different file systems.
                return this.AccountName.Equals(dropboxFileSystem.AccountName);
            }

            return false;
        }
    }
}
