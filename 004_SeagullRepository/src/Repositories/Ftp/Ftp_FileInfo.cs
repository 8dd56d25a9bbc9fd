/*
 * Presents one FTP LIST line as a repository file by wrapping an FtpListLine. It passes on the
 * line's fields and sets the Ftp facet to itself. LastWriteTime is parsed from the line's
 * timestamp only when first read, and the result is cached. The internal setters let code in the
 * assembly replace the full name and the time after construction.
 */
using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Ftp
{
    /// <summary>
    /// The information of a file on an FTP server, read from its LIST line.
    /// </summary>
    internal class Ftp_FileInfo : RepositoryFileInfo, IFtp_FileInfo
    {
        private readonly FtpListLine _line;
        /// <summary>
        /// Stays null until LastWriteTime is first read or set.
        /// </summary>
        private DateTime? _lastWriteTime;

        public Ftp_FileInfo(string listLine)
        {
            _line = new FtpListLine(listLine);
            Name = _line.Name;
            // A LIST line holds only the entry's name, so FullName starts as that name until
            // FullName_Internal replaces it.
            FullName = _line.Name;
            Ftp = this;
        }

        public bool Supported
        {
            // True only for a recognised line that is neither a directory nor a link.
            get { return _line.Style != Style.Unknown && !_line.IsDirectory && !_line.IsLink; }
        }

        public Style FtpStyle { get { return _line.Style; } }
        public string Permissions { get { return _line.Permissions; } }
        public string FileCode { get { return _line.FileCode; } }
        public string Owner { get { return _line.Owner; } }
        public string Group { get { return _line.Group; } }

        public override long Length
        {
            get { return _line.Length; }
        }

        /// <summary>The time the LIST line gives, parsed when first asked (<see cref="FtpUtilities.ParseDateTimeString"/>).</summary>
        public override DateTime LastWriteTime
        {
            // The first read stores the parsed time. A value set earlier through either setter is
            // returned without any parsing.
            get { return _lastWriteTime ?? (_lastWriteTime = FtpUtilities.ParseDateTimeString(_line.Timestamp)).Value; }
            set { _lastWriteTime = value; }
        }

        internal string FullName_Internal
        {
            set { FullName = value; }
        }

        internal DateTime LastWriteTime_Internal
        {
            set { _lastWriteTime = value; }
        }
    }
}
