/*
 * Adds to the cached search result whether the search ran to its end and which page it had
 * reached, so a stored search can tell complete results from partial ones. The file holds the base
 * class's term and list, then the finished flag, then the page number, and Restore reads them back
 * in that order. The key is still the search term, so these files keep the .bsc naming.
 */
namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    using Seagull.Drawing.ClipArt.Collections.Cache;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    public class OpenClipArtSearchCacheItem : PictureSearchCacheItem
    {
        /// <summary>
        /// True only when PerformSearch got through its last page or stopped at an empty page;
        /// false when the results were saved after a cancel or an error.
        /// </summary>
        private bool _searchFinished;
        /// <summary>
        /// The page PerformSearch was on when it saved: one past the last page fetched for a
        /// finished search, or the page in progress when cancelled.
        /// </summary>
        private int _lastPageRetrieved;

        public OpenClipArtSearchCacheItem(string searchTerm, List<PictureCollectionItem> results, bool finished, int lastpage)
            : base(searchTerm, results)
        {
            _searchFinished = finished;
            _lastPageRetrieved = lastpage;
        }

        public OpenClipArtSearchCacheItem(string searchTerm)
            : base(searchTerm)
        {
        }

        public override string GetKey()
        {
            return base.GetKey();
        }

        public override bool Save(string file)
        {
            DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(file));
            if (!info.Exists)
            {
                info.Create();
            }
            
            IFormatter formatter = new BinaryFormatter();
            
            try
            {
                using (Stream stream = new FileStream(
                                                file,
                                                FileMode.OpenOrCreate,
                                                FileAccess.Write, FileShare.None))
                {
                    // The base fields are written first, and the two extra fields are appended
                    // only if that write succeeded.
                    if (Save(formatter, stream))
                    {
                        formatter.Serialize(stream, _searchFinished);
                        formatter.Serialize(stream, _lastPageRetrieved);

                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            {
                // Runs after any exception or a failed base write, once the stream is closed, and
                // removes the partial file.
                FileInfo info2 = new FileInfo(file);
                if (info2.Exists)
                {
                    info2.Delete();
                }
                return false;
            }
        }

        public override bool Restore(string file)
        {
            IFormatter formatter = new BinaryFormatter();
            FileInfo info = new FileInfo(file);
            if (info.Exists)
            {
                try
                {
                    using (Stream stream = new FileStream(
                                                    file,
                                                    FileMode.Open,
                                                    FileAccess.Read, FileShare.Read))
                    {
                        if (Restore(formatter, stream))
                        {
                            // Missing or mistyped values leave the defaults false and 0. A file
                            // written only by the base class ends after the list, so Deserialize
                            // throws and false is returned, although the term and list have
                            // already been set.
                            bool? finished = formatter.Deserialize(stream) as bool?;
                            int? lastPage = formatter.Deserialize(stream) as int?;
                            if (finished.HasValue)
                            {
                                _searchFinished = finished.Value;
                            }
                            if (lastPage.HasValue)
                            {
                                _lastPageRetrieved = lastPage.Value;
                            }
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
    }

}
