namespace Seagull.Drawing.ClipArt.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// A source of clip art pictures that can be searched, e.g. openclipart.org.
    /// </summary>
    public interface IPictureCollection
    {
        event EventHandler OnCancel;
        event OnFinishEventHandler OnFinish;
        event SearchResults OnUpdateResults;

        string Name { get; }

        bool IsSearching();

        /// <summary>Searches; <paramref name="state"/> is <c>object[] { term, refresh, ImageSearchCanceler }</c>.</summary>
        void StartSearch(object state);

        void AddNewItem(PictureCollectionItem newItem, List<PictureCollectionItem> currentResultItems, List<PictureCollectionItem> totalSearchResults);

        bool IsOfCollectionItemType(PictureCollectionItem item);

        Image GetPreviewImage(PictureCollectionItem item, bool refresh, Size desiredSize);
    }
}
