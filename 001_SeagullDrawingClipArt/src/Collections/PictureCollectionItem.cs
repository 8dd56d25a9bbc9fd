namespace Seagull.Drawing.ClipArt.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One picture found in a picture collection; kept in the search cache.
    /// </summary>
    [Serializable]
    public class PictureCollectionItem
    {
        private string _name;
        private Dictionary<string, object> _metaData = new Dictionary<string, object>();

        public PictureCollectionItem(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>What the collection knows of the picture, e.g. "id" (an int as a string).</summary>
        public Dictionary<string, object> MetaData
        {
            get { return _metaData; }
        }
    }
}
