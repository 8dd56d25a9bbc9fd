/*
 * Describes one folder level of an Amazon S3 listing: the account/region root, a bucket, or a
 * pseudo-folder backed by an object. The constructor that is called fixes _type, and each
 * overridden property switches on it to read the bucket, the object or the stored account and
 * region. The parameterless constructor leaves Supported false, so AccountName then throws, and
 * _type keeps its default of Root.
 */
using System;

using Seagull.CloudStorage.AmazonS3;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.AmazonS3
{
    public class AmazonS3_FolderInfo : RepositoryFolderInfo, IAmazonS3_FolderInfo
    {
        /// <summary>
        /// Root is the first member and therefore the default value, which is the type an instance
        /// from the parameterless constructor reports.
        /// </summary>
        private enum AmazonS3_FolderType
        {
            Root,
            Bucket,
            Psuedo_Folder
        }

        #region Fields
        private AmazonS3Bucket _bucket;
        private AmazonS3Object _object;

        private AmazonS3_FolderType _type;
        private string _accountName;
        private string _region;
        /// <summary>
        /// Only the bucket and pseudo-folder constructors assign this, so a Root folder's FullName
        /// starts with no prefix at all.
        /// </summary>
        private string _prefix = string.Empty;
        #endregion

        #region Constructors
        public AmazonS3_FolderInfo()
        {
            this.Supported = false;
        }

        public AmazonS3_FolderInfo(AmazonS3Bucket bucket, string prefix)
        {
            this._bucket = bucket;
            this._type = AmazonS3_FolderType.Bucket;
            this._accountName = bucket.AccountName;
            this._region = bucket.Region;
            this._prefix = prefix;
            this.Supported = true;
        }

        public AmazonS3_FolderInfo(AmazonS3Object s3Object, string prefix)
        {
            this._type = AmazonS3_FolderType.Psuedo_Folder;
            this._object = s3Object;
            this._accountName = s3Object.AccountName;
            this._region = s3Object.Region;
            this._prefix = prefix;
            this.Supported = true;
        }

        public AmazonS3_FolderInfo(string accountName, string region)
        {
            this._type = AmazonS3_FolderType.Root;
            this._accountName = accountName;
            this._region = region;
            this.Supported = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A bucket reports its creation date, a pseudo-folder reports its object's last-modified
        /// time, and the root falls back to the stored base value.
        /// </summary>
        public override DateTime CreationTime
        {
            get
            {
                switch (this._type)
                {
                    case AmazonS3_FolderType.Bucket:
                        return this._bucket.CreationDate;
                    case AmazonS3_FolderType.Psuedo_Folder:
                        return this._object.LastModified;
                    default:
                        return base.CreationTime;
                }
            }

            set
            {
                base.CreationTime = value;
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                // The getter mirrors CreationTime, so a pseudo-folder's write time is its object's
                // LastModified.
                return this.CreationTime;
            }

            set
            {
                base.LastWriteTime = value;
            }
        }

        public override string FullName
        {
            get
            {
                switch (this._type)
                {
                    case AmazonS3_FolderType.Root:
                        return string.Format("{0}{1}/{2}/", this._prefix, this._accountName, this._region);
                    case AmazonS3_FolderType.Bucket:
                        return string.Format("{0}{1}/{2}/{3}/", this._prefix, this._bucket.AccountName, this._bucket.Region, this.Name);
                    case AmazonS3_FolderType.Psuedo_Folder:
                        return this._object.FullPath;
                    default:
                        return base.FullName;
                }
            }

            protected set
            {
                base.FullName = value;
            }
        }

        public override string Name
        {
            get
            {
                switch (this._type)
                {
                    case AmazonS3_FolderType.Root:
                        return "/";
                    case AmazonS3_FolderType.Bucket:
                        return this._bucket.Name;
                    case AmazonS3_FolderType.Psuedo_Folder:
                        //we will return the name if the object is a psuedo folder
                        string key = this._object.Key.TrimEnd('/');

                        int lastIndexOfWhack = key.LastIndexOf('/');

                        return key.Substring(lastIndexOfWhack + 1);   //Removes the "parent" path
                    default:
                        return base.Name;
                }
            }

            protected set
            {
                base.Name = value;
            }
        }


        /// <summary>
        /// True for every constructor except the parameterless one, and it guards AccountName.
        /// </summary>
        public bool Supported
        {
            get;
            private set;
        }

        public string AccountName
        {
            get
            {
                if (!this.Supported)
                {
                    throw new NotSupportedException();
                }

                return this._accountName;
            }
        }
        #endregion
    }
}
