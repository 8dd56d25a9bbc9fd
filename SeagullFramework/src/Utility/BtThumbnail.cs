using System.IO;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// The thumbnail information stored in a BarTender document. Its format is the maker's and has no reader
    /// here, so an existing document gives a <see cref="BtThumbnailException"/>.
    /// </summary>
    public class BtThumbnail
    {
        public BtThumbnail(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException(null, fileName);
            throw new BtThumbnailException();
        }

        /// <summary>The document's comment.</summary>
        public string Comment { get; private set; }
    }
}
