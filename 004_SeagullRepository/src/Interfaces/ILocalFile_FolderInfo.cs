/*
 * Contract for a local folder's settable UTC creation, last-access and last-write times, with a
 * Supported flag; unlike the file contract, it has no directory name.
 */
using System;

using Seagull.Repository.Repositories.Ftp;
namespace Seagull.Repository.Interfaces
{
    public interface ILocalFile_FolderInfo
    {
        bool     Supported          { get; }
        DateTime CreationTimeUtc    { get; set; }
        DateTime LastAccessTimeUtc  { get; set; }
        DateTime LastWriteTimeUtc   { get; set; }
    }
}
