namespace Seagull.Drawing.ClipArt.Collections.OpenClipArt
{
    using Seagull.Drawing.ClipArt.Collections.Cache;
    using System.Drawing;

    /// <summary>
    /// The preview of an openclipart.org picture at one size, kept in the cache.
    /// </summary>
    public class OpenClipArtImageCacheItem : ImageCacheItem
    {
        /// <summary>For looking up the preview of picture <paramref name="id"/> at <paramref name="size"/>.</summary>
        public OpenClipArtImageCacheItem(string name, Size size, int id)
            : base(GetKey(id, size), null)
        {
        }

        /// <summary>For storing <paramref name="image"/>, the preview of picture <paramref name="id"/>.</summary>
        public OpenClipArtImageCacheItem(string name, Image image, int id)
            : base(GetKey(id, image.Size), image)
        {
        }

        private static string GetKey(int id, Size size)
        {
            return string.Format("{0}_{1}x{2}", id, size.Width, size.Height);
        }
    }
}
