using Seagull.Drawing.Imaging;

namespace Seagull.Repository
{
    /// <summary>
    /// Gives <see cref="Thumbnail"/> the documents' data from their repository.
    /// </summary>
    internal class RepositoryThumbnailGenerator : ThumbnailGenerator
    {
        public override byte[] ReadAllBytes(string fileName)
        {
            return RepositoryFile.FromPath(fileName, null).ReadAllBytes() ?? new byte[0];
        }
    }
}
