/*
 * Describes an Amazon S3 account as a file system. It accepts both amazon and cloud paths, and its
 * root is the S3 prefix plus the URI-escaped account name. Two instances are the same file system
 * only when their account names are equal. The inherited Settings passes the account name on as
 * the user name.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Repository.FileTargets
{
    /// <summary>
    /// An Amazon S3 account (amazon://account/region/bucket/...).
    /// </summary>
    [Serializable]
    public class AmazonS3FileSystem : AccountNamedFileSystem
    {
        public override FileSystem Clone()
        {
            return (FileSystem)MemberwiseClone();
        }

        public override bool IsCompatiblePath(string path)
        {
            return Path.HasAmazonS3Prefix(path) || Path.HasCloudPrefix(path);
        }

        [XmlIgnore]
        public override string RootPath
        {
            // For example, the account "my acct" gives the prefix followed by "my%20acct/",
            // because UrlAccountName escapes the name.
            get { return string.Format("{0}{1}/", Path.AMAZONS3_URI_PREFIX, UrlAccountName); }
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            AmazonS3FileSystem fs = fileSystem as AmazonS3FileSystem;
            // The comparison is ordinal and case-sensitive, so names that differ only in case
            // count as different accounts.
            return fs != null && string.Equals(AccountName, fs.AccountName);
        }

        public override string ToString()
        {
            return RootPath;
        }
    }
}
