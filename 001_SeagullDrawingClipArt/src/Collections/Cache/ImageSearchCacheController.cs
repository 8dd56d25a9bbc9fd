/*
 * Stores search results and preview images as files under one base directory and trims that
 * directory by age and by total size. One shared instance, reached through GetCacheController,
 * maps a collection and a cache item to a file path and lets the item save or restore itself
 * there. The disk limit is read from the registry in megabytes and guarded by a static lock,
 * because UpdateCacheLimit can change it while CleanUpProcess reads it. The search code calls
 * CleanUpSearches before a query and CleanUpProcess after it.
 */
namespace Seagull.Drawing.ClipArt.Collections.Cache
{
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Threading;

    public class ImageSearchCacheController
    {
        /// <summary>
        /// The shared instance, created on the first GetCacheController call and returned by every
        /// later call.
        /// </summary>
        private static ImageSearchCacheController _controller;
        /// <summary>
        /// Static so that the static UpdateCacheLimit and the instance method CleanUpProcess lock
        /// the same object.
        /// </summary>
        private static object _maxSizeLock = new object();

        /// <summary>
        /// Limit for PNG files, in megabytes; CleanUpProcess multiplies it by 1024*1024.
        /// </summary>
        private int _maxSizeOnDisk = 100;
        private string _baseStorageDirectory = String.Empty;
        /// <summary>
        /// A zero value makes CleanUpImages do nothing.
        /// </summary>
        private TimeSpan _imageTTL = TimeSpan.Zero;  // time to live for cache items in memory.
        private TimeSpan _searchTTL = TimeSpan.Zero;

        private ImageSearchCacheController()
        {
            // One day: CleanUpSearches deletes search result files not accessed within 24 hours.
            _searchTTL = new TimeSpan(1,0,0,0);
            // An environment variable override wins; when it is unset (null), the cache lives in a
            // fixed subfolder of the machine-wide application data folder.
            _baseStorageDirectory = Environment.GetEnvironmentVariable("SEAGULL_CLIPART_CACHE") ?? System.IO.Path.Combine(
                                                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                        @"Seagull\BarTender\PictureSearchCache");
                        
            _maxSizeOnDisk = ReadCacheLimitFromRegistry();
        }

        public static ImageSearchCacheController GetCacheController()
        {
            if (_controller == null)
            {
                _controller = new ImageSearchCacheController(); // singleton.
            }
            return _controller;
        }

        /// <summary>
        /// Re-reads the limit only for an instance that already exists; before the first
        /// GetCacheController call there is nothing to update, and the constructor reads the
        /// registry anyway.
        /// </summary>
        public static void UpdateCacheLimit()
        {
            if (_controller != null)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_maxSizeLock, ref lockTaken);
                    _controller._maxSizeOnDisk = ImageSearchCacheController.ReadCacheLimitFromRegistry();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_maxSizeLock);
                    }
                }                
            }
        }

        public string BaseStorageDirectory
        {
            get { return _baseStorageDirectory; }
        }

        public TimeSpan SearchTimeToLive
        {
            get { return _searchTTL; }
        }

        public TimeSpan ImageTimeToLive
        {
            get { return _imageTTL; }
        }

        /// <summary>
        /// The item writes itself, and nothing here catches exceptions from its Save, so they reach
        /// the caller.
        /// </summary>
        public void AddItem(IPictureCollection collection, ICacheItem item)
        {
            string fileName = GetFileName(collection, item);
            item.Save(fileName);
        }

        /// <summary>
        /// Restores into the template in place and returns that same object whether or not a file
        /// existed or the restore succeeded, so callers test the item's own data, such as non-null
        /// cached results, to detect a hit.
        /// </summary>
        public ICacheItem GetItem(IPictureCollection collection, ICacheItem templateItem)
        {
            string fileName = GetFileName(collection, templateItem);
            System.IO.FileInfo info = new FileInfo(fileName);
            if (info.Exists)
            {
                templateItem.Restore(fileName);
            }
            return templateItem;
        }

        /// <summary>
        /// Removes the whole base directory, search results and images alike; failures such as
        /// files in use are ignored and can leave part of the cache behind.
        /// </summary>
        public void FlushCache()
        {
            DirectoryInfo dirInfo = new DirectoryInfo(this.BaseStorageDirectory);
            if (dirInfo.Exists)
            {
                try
                {
                    dirInfo.Delete(true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Example: collection "OpenClipArt" with the search key "cat" gives
        /// base\OpenClipArt\cat.bsc, and an image key k gives base\OpenClipArt\ImageCache\k.png.
        /// Subclasses such as OpenClipArtSearchCacheItem match the first branch through the is
        /// test.
        /// </summary>
        private string GetFileName(IPictureCollection collection, ICacheItem item)
        {
            string collectionName = collection.Name;
            string key = item.GetKey();
            string fileName = string.Empty;

            if (item is PictureSearchCacheItem)
            {

                string searchResultsLoc = Path.Combine(this.BaseStorageDirectory, collectionName);
                fileName = System.IO.Path.Combine(searchResultsLoc, key + ".bsc");
            }
            else if (item is ImageCacheItem)
            {
                string imageCacheLoc = Path.Combine(this.BaseStorageDirectory, Path.Combine(collectionName, "ImageCache"));
                fileName = System.IO.Path.Combine(imageCacheLoc, key + ".png");
            }
            else
            {
                // we only know how to deal with search results and images right now.
                throw new NotSupportedException();
            }
            return fileName;
        }

        /// <summary>
        /// The value is in megabytes. Registry.GetValue returns null when the key is missing and
        /// the default 100 when only the value is missing; a non-integer value fails the int? cast.
        /// Each of these cases ends at 100.
        /// </summary>
        private static int ReadCacheLimitFromRegistry()    
        {
            string format = @"HKEY_LOCAL_MACHINE\Software\Seagull Scientific\BarTender\Dialog Positions\ClipArtBrowser";
            int? limit = Registry.GetValue(format, "CacheSize", 100) as int?;
            if (limit.HasValue)
            {
                return limit.Value;
            }
            return 100;
        }
        
        public void CleanUpSearches()
        {
            if (this._searchTTL != TimeSpan.Zero)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(_baseStorageDirectory);
                if (dirInfo.Exists)
                {
                    // Every *.scf file is deleted regardless of age, and delete failures are
                    // ignored.
                    FileInfo[] fileInfos = dirInfo.GetFiles("*.scf", SearchOption.AllDirectories);
                    if (fileInfos.Length > 0)
                    {
                        foreach (FileInfo info in fileInfos)
                        {
                            try
                            {
                                info.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }

                    DateTime now = DateTime.Now;

                    fileInfos = dirInfo.GetFiles("*.bsc", SearchOption.AllDirectories);
                    
                    foreach (FileInfo info in fileInfos)
                    {
                        // Age is measured from the last access time, so a recently read result
                        // survives; with the one-day TTL, a file last opened 25 hours ago is
                        // removed.
                        if (now - info.LastAccessTime > _searchTTL)
                        {
                            try
                            {
                                info.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        public void CleanUpImages()
        {
            // Same scheme as CleanUpSearches, applied to PNG images and keyed on _imageTTL.
            if (this._imageTTL != TimeSpan.Zero)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(_baseStorageDirectory);
                if (dirInfo.Exists)
                {
                    // enum all files and delete old ones...
                    DateTime now = DateTime.Now;
                    FileInfo[] fileInfos = dirInfo.GetFiles("*.png", SearchOption.AllDirectories);
                    foreach (FileInfo info in fileInfos)
                    {
                        if (now - info.LastAccessTime > _imageTTL)
                        {
                            try
                            {
                                info.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        
        public void CleanUpProcess()
        {
            long imageSize = 0;

            DirectoryInfo dirInfo = new DirectoryInfo(_baseStorageDirectory);
            if (dirInfo.Exists)
            {
                // calculate how much disk space we're using right now...
                FileInfo[] fileInfos = dirInfo.GetFiles("*.png", SearchOption.AllDirectories);
                foreach (FileInfo info in fileInfos)
                {
                    imageSize += info.Length;
                }

                long maxSize = -1;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_maxSizeLock, ref lockTaken);

                    // The 1024L literals keep the product in long. Example: a limit of 100 gives
                    // 104,857,600 bytes.
                    maxSize = (_maxSizeOnDisk * 1024L * 1024L); // convert MB to bytes.
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_maxSizeLock);
                    }
                }
                
                // A zero or negative registry limit makes maxSize non-positive and turns trimming
                // off. Example: 130 MB of images against a 100 MB limit leaves 30 MB to free.
                if (maxSize > 0 && imageSize > maxSize)
                {
                    long sizeToFree = imageSize - maxSize;

                    // Files are deleted in the comparer's order, most recently created first,
                    // until the freed bytes cover sizeToFree; a file that fails to delete is
                    // skipped and its size is not subtracted.
                    Array.Sort<FileInfo>(fileInfos, CompareFileInfosByDateDec);
                    for (int count = 0; count <= fileInfos.Length && sizeToFree > 0; count++)
                    {
                        try
                        {
                            long fileSize = fileInfos[count].Length;
                            fileInfos[count].Delete();
                            sizeToFree -= fileSize;
                        }
                        catch
                        {
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Places null entries last and orders the rest by CreationTime descending, so the most
        /// recently created file comes first.
        /// </summary>
        private static int CompareFileInfosByDateDec(FileInfo x, FileInfo y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (y == null)
                {
                    return -1;
                }
                else
                {
                    return -1*(x.CreationTime.CompareTo(y.CreationTime)); // reverse the sort order, we want descending by creation time.
                }
            }
        }
    }
}
