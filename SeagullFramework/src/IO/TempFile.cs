using System;
using System.IO;

namespace Seagull.IO
{
    public static class TempFile
    {
        /// <summary>
        /// Creates an empty file with a random name in the temporary folder and returns its path.
        /// </summary>
        /// <param name="extension">The file name extension (with or without the dot), or null for ".tmp".</param>
        public static string CreateRandomTempFile(string extension)
        {
            string ext = string.IsNullOrEmpty(extension) ? ".tmp" : (extension.StartsWith(".") ? extension : "." + extension);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            File.Create(path).Dispose();
            return path;
        }
    }
}
