namespace Seagull.Drawing.Imaging
{
    /// <summary>
    /// Gives <see cref="Thumbnail"/> the data of the documents it makes thumbnails of (e.g. from a repository).
    /// </summary>
    public abstract class ThumbnailGenerator
    {
        /// <summary>The bytes of the named document.</summary>
        public abstract byte[] ReadAllBytes(string fileName);
    }
}
