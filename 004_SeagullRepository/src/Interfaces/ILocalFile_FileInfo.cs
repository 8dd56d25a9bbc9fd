/*
 * Contract for a local file's directory name and its UTC creation, last-access and last-write
 * times, with setters for those times and a Supported flag.
 */
using System;

namespace Seagull.Repository.Interfaces
{
    public interface ILocalFile_FileInfo
    {
        DateTime CreationTimeUtc { get; set; }
        string   DirectoryName   { get; }
        DateTime LastAccessTimeUtc { get; set; }
        DateTime LastWriteTimeUtc { get; set; }
        bool     Supported       { get; }
    }
}
