namespace Seagull.Drawing.ClipArt.Collections.Cache
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// A picture kept in the cache as a PNG file.
    /// </summary>
    public class ImageCacheItem : ICacheItem
    {
        private string _key;
        protected Image _image;

        public ImageCacheItem(string key, Image image)
        {
            _key = key;
            _image = image;
        }

        public Image CachedImage
        {
            get { return _image; }
        }

        public virtual string GetKey()
        {
            return _key;
        }

        public virtual bool Save(string file)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                _image.Save(file, ImageFormat.Png);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public virtual bool Restore(string file)
        {
            try
            {
                // read it all so that the file is not held open by the image.
                _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
