using System;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Thrown when a document gives no thumbnail.
    /// </summary>
    public class BtThumbnailException : Exception
    {
        public BtThumbnailException() : base("The document has no readable thumbnail.")
        {
        }
    }
}
