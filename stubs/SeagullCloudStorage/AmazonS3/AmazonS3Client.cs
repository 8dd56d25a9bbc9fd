// Stand-in for Seagull.CloudStorage.AmazonS3 (the Amazon S3 client of the cloud storage library): hands each call on to
// AWSSDK.S3 with path-style addressing. The endpoint and keys are the account's settings in the account store
// (endpoint=, accessKey=, secretKey=), else the settings SEAGULL_S3_URL, SEAGULL_S3_ACCESS_KEY and SEAGULL_S3_SECRET_KEY
// (.ci/services/moto.sh).
// A path is amazon://account/region/bucket/key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Seagull.Services.StorageSite.Client;

namespace Seagull.CloudStorage.AmazonS3
{
    public class AmazonS3Client
    {
        private Amazon.S3.AmazonS3Client _s3;
        private string _region = string.Empty;

        public AmazonS3Client(string accountName)
        {
            AccountName = accountName;
        }

        public string AccountName { get; private set; }

        public string Region
        {
            get { return _region; }
            set
            {
                if (_region != value) _s3 = null;
                _region = value ?? string.Empty;
            }
        }

        #region Paths

        private static string[] Segments(string path)
        {
            return new Uri(path).AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        }

        public static string GetAccountNameFromPath(string path)
        {
            return Uri.UnescapeDataString(new Uri(path).Host);
        }

        public static string GetRegionFromPath(string path)
        {
            return Segments(path).FirstOrDefault() ?? string.Empty;
        }

        public static string GetBucketNameFromPath(string path)
        {
            return Segments(path).Skip(1).FirstOrDefault() ?? string.Empty;
        }

        public static string GetS3ObjectNameFromPath(string path)
        {
            return string.Join("/", Segments(path).Skip(2));
        }

        #endregion

        private Amazon.S3.AmazonS3Client S3
        {
            get
            {
                if (_s3 == null)
                {
                    var account = new CloudAccountVault().GetAccountInformation(AccountName);
                    var config = new AmazonS3Config
                    {
                        ServiceURL = account.GetSetting("endpoint", Environment.GetEnvironmentVariable("SEAGULL_S3_URL")),
                        ForcePathStyle = true,
                        AuthenticationRegion = string.IsNullOrEmpty(Region) ? "us-east-1" : Region,
                    };
                    _s3 = new Amazon.S3.AmazonS3Client(account.GetSetting("accessKey", Environment.GetEnvironmentVariable("SEAGULL_S3_ACCESS_KEY") ?? "test"),
                        account.GetSetting("secretKey", Environment.GetEnvironmentVariable("SEAGULL_S3_SECRET_KEY") ?? "test"), config);
                }
                return _s3;
            }
        }

        public IEnumerable<AmazonS3Bucket> ListBuckets()
        {
            return S3.ListBuckets().Buckets.Select(b => new AmazonS3Bucket { Name = b.BucketName, CreationDate = b.CreationDate, AccountName = AccountName, Region = Region }).ToList();
        }

        public bool BucketExists(string bucket)
        {
            return ListBuckets().Any(b => b.Name == bucket);
        }

        public void CreateBucket(string bucket)
        {
            S3.PutBucket(bucket);
        }

        /// <summary>Deletes a bucket; with recursive its objects first, else an IOException when it holds any.</summary>
        public void DeleteBucket(string bucket, bool recursive)
        {
            DeleteFolder(bucket, string.Empty, recursive);
            S3.DeleteBucket(bucket);
        }

        /// <summary>Deletes the objects under a prefix; without recursive an IOException when there are others than the folder's own.</summary>
        public void DeleteFolder(string bucket, string prefix, bool recursive)
        {
            var objects = List(bucket, prefix, null);
            if (!recursive && objects.Any(o => o.Key != prefix))
                throw new IOException("The folder " + prefix + " is not empty.");
            foreach (var o in objects)
                S3.DeleteObject(bucket, o.Key);
        }

        /// <summary>The objects directly under the prefix ("folder/"), its subfolders as objects whose keys end with '/'.</summary>
        public IEnumerable<AmazonS3Object> ListObjects(string bucket, string prefix)
        {
            return List(bucket, prefix, "/");
        }

        private List<AmazonS3Object> List(string bucket, string prefix, string delimiter)
        {
            var result = new List<AmazonS3Object>();
            var request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix ?? string.Empty, Delimiter = delimiter };
            ListObjectsV2Response response;
            do
            {
                response = S3.ListObjectsV2(request);
                result.AddRange(response.S3Objects.Select(o => NewObject(bucket, o.Key, o.Size, o.LastModified)));
                result.AddRange(response.CommonPrefixes.Select(p => NewObject(bucket, p, 0, DateTime.MinValue)));
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);
            return result;
        }

        public bool ObjectExists(string bucket, string key)
        {
            return GetObject(bucket, key) != null;
        }

        /// <summary>The object, or null when there is none.</summary>
        public AmazonS3Object GetObject(string bucket, string key)
        {
            try
            {
                var metadata = S3.GetObjectMetadata(bucket, key);
                return NewObject(bucket, key, metadata.ContentLength, metadata.LastModified);
            }
            catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public byte[] DownloadObject(string bucket, string key)
        {
            using (var response = S3.GetObject(bucket, key))
            using (var stream = new MemoryStream())
            {
                response.ResponseStream.CopyTo(stream);
                return stream.ToArray();
            }
        }

        public void UploadObject(string bucket, string key, byte[] data)
        {
            S3.PutObject(new PutObjectRequest { BucketName = bucket, Key = key, InputStream = new MemoryStream(data) });
        }

        public void CopyObject(string sourceBucket, string sourceKey, string destinationBucket, string destinationKey)
        {
            S3.CopyObject(sourceBucket, sourceKey, destinationBucket, destinationKey);
        }

        public void DeleteObject(string bucket, string key)
        {
            S3.DeleteObject(bucket, key);
        }

        private AmazonS3Object NewObject(string bucket, string key, long size, DateTime lastModified)
        {
            return new AmazonS3Object { AccountName = AccountName, Region = Region, Bucket = bucket, Key = key, Size = size, LastModified = lastModified };
        }
    }

    public class AmazonS3Bucket
    {
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public string AccountName { get; set; }
        public string Region { get; set; }
    }

    public class AmazonS3Object
    {
        public string AccountName { get; set; }
        public string Region { get; set; }
        public string Bucket { get; set; }
        public string Key { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>amazon://account/region/bucket/key</summary>
        public string FullPath
        {
            get { return string.Format("amazon://{0}/{1}/{2}/{3}", AccountName, Region, Bucket, Key); }
        }
    }
}
