/*
 * Shows clip-art search results as an observable list of images tied to the thread whose
 * dispatcher is captured at construction. Search starts a query on an ImageSearchController and
 * then empties the list. The controller's result and finish events are passed through that
 * dispatcher, so items are added, and the finish event is raised, on that thread.
 */
namespace Seagull.Drawing.ClipArt
{
    using Seagull.Drawing.ClipArt.Collections;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;

    internal class ClipArtImageCollection: ObservableCollection<ClipArtImage>
    {
        private ImageSearchController _searchController;
        private Dispatcher _dispatcher;

        public event OnFinishEventHandler OnSearchFinished;
        
        public ClipArtImageCollection()
        {
            _searchController = new ImageSearchController(null);
            _searchController.OnSearchResultUpdate += new SearchResults(_searchController_OnSearchResultUpdate);
            _searchController.OnSearchFinished += new OnFinishEventHandler(_searchController_OnSearchFinished);
            // Dispatcher.CurrentDispatcher belongs to the constructing thread, so the collection
            // must be created on the thread that owns its bindings.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        void _searchController_OnSearchFinished(object sender, OnFinishEventArgs e)
        {
            if (OnSearchFinished != null && _dispatcher != null)
            {               
                // Invoke is synchronous: the raising thread waits until subscribers have run on
                // the dispatcher thread, and they see this collection as the sender.
                _dispatcher.Invoke(OnSearchFinished, this, e);               
            }
        }

        #region Actual Search
            
        public void Search(string term)
        {
            Search(term, false);
        }

        public void Search(string term, bool refresh)
        {
            _searchController.Search(term, refresh);
            this.Clear();
        }
        
        public void StopSearch()
        {
            _searchController.StopSearches();
        }

        #endregion
                
        #region HandleResults

        private void AddClipArtItem(PictureCollectionItem item, bool refresh)
        {
            {
                ClipArtImage image = ClipArtImage.FromPictureCollectionItem(_dispatcher, item, _searchController, refresh);
                this.Add(image);
            }
        }

        private void _searchController_OnSearchResultUpdate(object sender, OnSearchResultsEventArgs e)
        {
            foreach (PictureCollectionItem item in e.ResultSet)
            {                
                // Each item gets its own synchronous Invoke, so ObservableCollection changes
                // happen only on the dispatcher thread; a batch of 20 results costs 20 round
                // trips.
                _dispatcher.Invoke(new MyCollectionDelegate(AddClipArtItem), item, e.Refreshed);                
            }
        }

        private delegate void MyCollectionDelegate(PictureCollectionItem item, bool refresh);

        #endregion
    }
}
