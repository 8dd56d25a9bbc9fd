namespace Seagull.Drawing.ClipArt.Collections
{
    using Seagull.Drawing.ClipArt.Collections.OpenClipArt;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;

    /// <summary>
    /// Runs searches on all picture collections on worker threads and hands on their results.
    /// </summary>
    public class ImageSearchController
    {
        private List<IPictureCollection> _collections;
        private ImageSearchCanceler _canceler;

        public event SearchResults OnSearchResultUpdate;
        public event OnFinishEventHandler OnSearchFinished;

        /// <param name="collections">The collections to search; null for all that are known.</param>
        public ImageSearchController(IEnumerable<IPictureCollection> collections)
        {
            _collections = new List<IPictureCollection>(collections ?? new IPictureCollection[] { new OpenClipArtCollection() });
            foreach (IPictureCollection collection in _collections)
            {
                collection.OnUpdateResults += (sender, e) => OnSearchResultUpdate?.Invoke(this, e);
                collection.OnFinish += (sender, e) => OnSearchFinished?.Invoke(this, e);
            }
        }

        /// <summary>Stops the searches running and starts a search of <paramref name="term"/> in every collection.</summary>
        public void Search(string term, bool refresh)
        {
            StopSearches();
            ImageSearchCanceler canceler = _canceler = new ImageSearchCanceler();
            foreach (IPictureCollection collection in _collections)
            {
                ThreadPool.QueueUserWorkItem(collection.StartSearch, new object[] { term, refresh, canceler });
            }
        }

        public void StopSearches()
        {
            if (_canceler != null)
            {
                _canceler.Cancel();
            }
        }

        /// <summary>The preview of <paramref name="item"/> at <paramref name="desiredSize"/>, from the cache or its collection.</summary>
        public Image GetPreviewImage(PictureCollectionItem item, bool refresh, Size desiredSize)
        {
            foreach (IPictureCollection collection in _collections)
            {
                if (collection.IsOfCollectionItemType(item))
                {
                    return collection.GetPreviewImage(item, refresh, desiredSize);
                }
            }
            return null;
        }
    }
}
