/*
 * Presents one Amazon S3 object as repository file info. Length, last write time, name and account
 * come straight from the wrapped AmazonS3Object, and FullName joins the prefix, account, region,
 * bucket and key into one path. The parameterless constructor leaves Supported false and wraps no
 * object. Only AccountName checks that flag, throwing NotSupportedException.
 */
using System;
using Seagull.CloudStorage.AmazonS3;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.AmazonS3
{
    /// <summary>
    /// Amazon S3 file information
    /// </summary>
    public class AmazonS3_FileInfo : RepositoryFileInfo, IAmazonS3_FileInfo
    {
        public AmazonS3_FileInfo()
        {
            Supported = false;
        }

        public AmazonS3_FileInfo(AmazonS3Object s3Object, string prefix)
        {
            _s3Object = s3Object;
            _prefix = prefix;
            Supported = true;
            AmazonS3 = this;
        }

        #region IAmazonS3_FileInfo Members

        public override long Length
        {
            get { return _s3Object.Size; }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return _s3Object.LastModified;
            }
            // The setter stores into the base property, which this getter does not read, so the S3
            // time is still returned after a set.
            set { base.LastWriteTime = value; }
        }

        public override string Name
        {
            get
            {
                return _s3Object.Key;
            }
            protected set { base.Name = value; }
        }

        public override string FullName
        {
            get
            {
                return string.Format("{0}{1}/{2}/{3}/{4}", _prefix, AccountName, _s3Object.Region, _s3Object.Bucket, _s3Object.Key);
            }
            protected set { base.FullName = value; }
        }

        public bool Supported { get; private set; }

        public string AccountName
        {
            get
            {
                if (!Supported)
                {
                    throw new NotSupportedException();
                }
                return _s3Object.AccountName;
            }
        }

        #endregion

        /// <summary>
        /// Wraps amazon S3 object
        /// </summary>
        private AmazonS3Object _s3Object;

        /// <summary>
        /// The prefix path
        /// </summary>
        private string _prefix = string.Empty;
    }
}
