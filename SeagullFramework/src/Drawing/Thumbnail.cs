using System.Collections;
using System.Drawing;
using System.IO;

namespace Seagull.Drawing.Imaging
{
    /// <summary>
    /// Makes thumbnails of documents and images, reading their data through a <see cref="ThumbnailGenerator"/>.
    /// </summary>
    public static class Thumbnail
    {
        /// <summary>The kind of document to make a thumbnail of.</summary>
        public enum FileType { Binary, Batch, Xml }

        /// <summary>
        /// The thumbnail of one document drawn on the background, or null when its data hold no image.
        /// </summary>
        public static Image Create(string fileName, FileType type, Color backgroundColor, Size size, ThumbnailGenerator generator)
        {
            try
            {
                using (var stream = new MemoryStream(generator.ReadAllBytes(fileName)))
                using (var image = Image.FromStream(stream))
                    return Seagull.Framework.Utility.ImageUtility.ResizeImage(image, size, true, new SolidBrush(backgroundColor), false);
            }
            catch (System.ArgumentException)
            {
                return null;   // not an image
            }
        }

        /// <summary>
        /// The thumbnails of several documents side by side, or null when none gives one.
        /// </summary>
        public static Image Create(IEnumerable fileNames, Color backgroundColor, Size size, ThumbnailGenerator generator)
        {
            var images = new System.Collections.Generic.List<Image>();
            foreach (string fileName in fileNames)
            {
                Image image = Create(fileName, FileType.Binary, backgroundColor, size, generator);
                if (image != null) images.Add(image);
            }
            if (images.Count == 0) return null;
            var result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(backgroundColor);
                int width = size.Width / images.Count;
                for (int i = 0; i < images.Count; i++)
                    using (images[i])
                        g.DrawImage(images[i], i * width, size.Height / 4, width, size.Height / 2);
            }
            return result;
        }
    }
}
