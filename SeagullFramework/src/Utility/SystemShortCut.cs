using System;
using System.IO;
using System.Text;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Reads Windows shell links (.lnk files).
    /// </summary>
    public static class SystemShortCut
    {
        /// <summary>
        /// Gives the path a .lnk file points to (the local base path of its link information), or the path itself
        /// when it is no shell link.
        /// </summary>
        public static string GetRealFilePath(string linkPath)
        {
            if (!File.Exists(linkPath)) return linkPath;
            byte[] data = File.ReadAllBytes(linkPath);
            // A link header is 0x4C bytes long and its first field holds that size, so a shorter
            // file or any other value is not a shell link.
            if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C) return linkPath;
            int flags = BitConverter.ToInt32(data, 0x14);
            int offset = 0x4C;
            // The ID list starts with its size in 2 bytes, and that size does not count those 2
            // bytes.
            if ((flags & 0x1) != 0) offset += 2 + BitConverter.ToUInt16(data, offset);  // LinkTargetIDList
            if ((flags & 0x2) == 0) return linkPath;                                     // no LinkInfo
            // This offset counts from the start of the LinkInfo block.
            int localBasePathOffset = BitConverter.ToInt32(data, offset + 0x10);
            if (localBasePathOffset == 0) return linkPath;                             // no local base path
            int start = offset + localBasePathOffset, end = start;
            while (end < data.Length && data[end] != 0) end++;
            // An empty path gives the link path back. The bytes are read with Encoding.Default,
            // which is the ANSI code page on .NET Framework.
            return end > start ? Encoding.Default.GetString(data, start, end - start) : linkPath;
        }
    }
}
