namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    /// <summary>
    /// Which pictures found on openclipart.org can be shown: those with a numeric id and a thumbnail.
    /// </summary>
    internal class OpenClipArtCollectionFilter
    {
        public bool IsValidItem(PictureCollectionItem item)
        {
            object id;
            object thumbnail;
            int number;
            return item != null
                && item.MetaData.TryGetValue("id", out id) && int.TryParse(id as string, out number)
                && item.MetaData.TryGetValue(OpenClipArtItem.ThumbnailKey, out thumbnail) && !string.IsNullOrEmpty(thumbnail as string);
        }
    }
}
