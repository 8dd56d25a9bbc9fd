namespace Seagull.Drawing.ClipArt.Collections
{
    using System;
    using System.Collections.Generic;

    public delegate void SearchResults(object sender, OnSearchResultsEventArgs e);

    /// <summary>
    /// Pictures found by a search; Refreshed is true when they came from the server rather than the cache.
    /// </summary>
    public class OnSearchResultsEventArgs : EventArgs
    {
        private string _searchTerm;
        private bool _refreshed;
        private List<PictureCollectionItem> _resultSet;

        public OnSearchResultsEventArgs(string searchTerm, bool refreshed, List<PictureCollectionItem> items)
        {
            _searchTerm = searchTerm;
            _refreshed = refreshed;
            _resultSet = new List<PictureCollectionItem>(items); // the sender clears its list after raising.
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
        }

        public bool Refreshed
        {
            get { return _refreshed; }
        }

        public List<PictureCollectionItem> ResultSet
        {
            get { return _resultSet; }
        }
    }
}
